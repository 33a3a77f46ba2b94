/*
 * Plain data holders with no behaviour: a User carries AreaPermission entries, each holding its
 * own JobFunctionPermission list, plus a separate top-level JobFunctionPermission list and
 * per-feature integer fields that callers read and set directly.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Care_Logger.Views
{
    public class JobFunctionPermission
    {
        public int ID;
        public String Name = "";
        public int State;
    }

    public class AreaPermission
    {
        /// <summary>
        /// Created empty so entries can be added without a null check.
        /// </summary>
        public List<JobFunctionPermission> JF = new List<JobFunctionPermission>();
        public String Name = "";
        public bool State;
    }

    public class User
    {
        public List<AreaPermission> Area = new List<AreaPermission>();
        public List<JobFunctionPermission> JF = new List<JobFunctionPermission>();
        public int Alarms;
        public int BodyMap;
        public int CarePlans;
        public int Clients;
        public int DID;
        public int DCM;
        public int Evaluations;
        public int HealthAssessments;
        public int ID;
        public int Messages;
        public int Optimised;
        public int Readings;
        public int Rota;
        public int RiskAssessments;
        public int SocialCare;
        public int StaffDetails;
        public String Name = "";
        public String SETID = "";
        public String szArea = "";
        public String szJF = "";
        public String Online = "";
        /// <summary>
        /// Starts as the string "0" rather than empty, unlike the other string fields.
        /// </summary>
        public String Password = "0";
    }
}
