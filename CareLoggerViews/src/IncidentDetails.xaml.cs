/*
 * Loads one incident record into a set of tab pages, then fetches lookup lists and linked rows and
 * hands each to the tab that shows it. Later it saves the edited incident together with a queue of
 * notification emails. Control runs as a chain of server callbacks. The constructor requests the
 * incident row, and HandleReturn spreads that row over the tabs and requests the lookup tables.
 * Several lookup handlers store their list in a field before requesting the linked rows whose
 * handler needs that list. State is shared through private arrays, static fields and the static
 * instances of the tab pages. SaveData collects column/value pairs from the tabs, encodes them
 * with ":::" and ";;;" separators, appends each tab's offline data and the encoded emails, and
 * posts it all in one call.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IncidentDetails : TabbedPage
    {
        /// <summary>
        /// Static handle to the most recently constructed page. SaveData writes its pairs through
        /// this handle, so a save always works on whichever instance was built last.
        /// </summary>
        public static IncidentDetails m_IncidentDetails;
        /// <summary>
        /// Rows returned by the constructor's query. Row 0 holds its 49 columns in select order:
        /// index 2 is spIncidentReportingStaff, 3 spIncidentRefId, 4 location, 5 name of service, 6
        /// duration, 37 on-call staff and 40 manager staff. The lookup handlers read it to choose
        /// the current selection, so HandleReturn must set it before it issues them.
        /// </summary>
        private string[][] szIncidentDetails;
        /// <summary>
        /// Employee rows: DOC_ID, surname, first name, and a fourth column that the email code uses
        /// as the address. Set in HandleReturn1006 and read by the witness, staff-injured,
        /// witness-name and email code.
        /// </summary>
        private string[][] szEmployeeDetails;
        /// <summary>
        /// Client rows from template_1005. Set in HandleReturn1005 before that handler requests the
        /// clients-injured rows that are matched against it.
        /// </summary>
        private string[][] szClientDetails;
        private string[][] szAreaDetails;
        private string[][] szLocationDetails;
        private string[][] szDurationDetails;
        /// <summary>
        /// The lookup lists from here down to szOtherPeople are not shown directly. Each is kept
        /// until its linked-row handler pairs it with that incident's selections.
        /// </summary>
        private string[][] szFactorDetails;
        private string[][] szTypeDetails;
        private string[][] szTriggerAntecedent;
        private string[][] szDeescalationTechniques;
        private string[][] szInterventionTechniques;
        private string[][] szStatutoryNotifications;
        private string[][] szOtherPeople;
        /// <summary>
        /// Rows from template_60029: type, alarm, area, recipient. It stays null until that reply
        /// arrives, and the email builders then loop over an empty array instead.
        /// </summary>
        private string[][] szSettings;
        /// <summary>
        /// szProblem and szWitness are refreshed from Details at the start of each email method.
        /// The body builders and GetWitnessNames read them.
        /// </summary>
        private string[][] szProblem;
        private string[][] szWitness;

        /// <summary>
        /// Parallel lists: entry i of szCols names the column whose value is entry i of szVals.
        /// SaveData rebuilds them on every save.
        /// </summary>
        public List<string> szVals;
        public List<string> szCols;

        /// <summary>
        /// Set by the two-argument constructor. Every linked-row query filters on it, and the email
        /// methods pass it to Details.
        /// </summary>
        public static int m_nID;
        /// <summary>
        /// Passed unchanged as the last argument of every server call this page makes.
        /// </summary>
        public static bool m_bOffline;
        /// <summary>
        /// This constructor starts no loading. It leaves m_nID and m_bOffline at whatever an
        /// earlier construction set.
        /// </summary>
        public IncidentDetails()
        {
            InitializeComponent();

            m_IncidentDetails = this;

            szVals = new List<string>();
            szCols = new List<string>();
        }

        /// <summary>
        /// The ID and offline flag go into statics because the later callbacks read the statics,
        /// not these parameters.
        /// </summary>
        public IncidentDetails(int nID, bool bOffline)
        {
            m_nID = nID;
            m_IncidentDetails = this;
            m_bOffline = bOffline;

            InitializeComponent();

            szVals = new List<string>();
            szCols = new List<string>();

            // For this customer value the Triggers tab is hidden and removed. HandleReturn,
            // SaveData and the trigger lookups skip Triggers under the same test, so all these
            // checks must change together.
            if(App.m_szCustomer=="Obvivo")
            {
                Views.Triggers.m_Triggers.IsVisible = false;
                Children.Remove(Views.Triggers.m_Triggers);
            }

            // The bar colours are parsed from hex strings held on App.mp.
            BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
            BarTextColor = Color.FromHex(App.mp.m_szTextColour);
            // The order of the columns in this select fixes every index read from
            // szIncidentDetails[0]. Inserting a column before spIncidentOnCallStaff, for example,
            // would move it from index 37 to 38 and break HandleReturn1006.
            string szSQL = "select spIncidentEventsDescription, spIncidentDate, spIncidentReportingStaff, spIncidentRefId, spIncidentLocation, spIncidentNameOfService, " +
                "spIncidentDuration, spIncidentMemberofPublic, spIncidentNoofStaff, spIncidentDeviation, spIncidentAgreedPracticeFollowed, spIncidentRestraintDuration, spIncidentAntecedentDetails, " +
                "spIncidentDeescalationDetails, spIncidentTriggerAgreedPractice, spIncidentTriggerAgreedPracticeReasons, spIncidentInjuryCaused, spIncidentInjuryDueToStaff, " +
                "spIncidentAccidentBookCompleted, spIncidentInjuryDetails, spIncidentPhysicalIntervention, spIncidentInterventionDetails, spIncidentNonPBMProcedure, " +
                "spIncidentNonPBMProcedureJustification, spIncidentNonStandardContent, spIncidentRestriction, spIncidentRestrictionJustification, spIncidentRestrictionActionPoints, " +
                "spIncidentRestrictionFutureAvoidance, spIncidentMedicationError, spIncidentMedicationErrorDetails, spIncidentMedicationPRN, spIncidentMedicationPRNDetails, " +
                "spIncidentWitnessComments, spIncidentPersonInformed, spIncidentIncidentOtherInjured, spIncidentOnCallInformed, spIncidentOnCallStaff, spIncidentOnCallAdditional, " +
                "spIncidentManagerInformed, spIncidentManagerStaff, spIncidentManagerAdditional, spIncidentOtherPeopleInformed, " +
                "spIncidentOtherPeopleAdditional, spIncidentInterventionJustification, spIncidentRestrictionDetails, spIncidentSeclusion, spIncidentSeclusionJustification, spIncidentSeclusionDetails " +
                "from template_60090 where DOC_ID=" + nID.ToString();
            // Starts the load chain. The SQL text is encrypted before it goes into the query
            // string. HandleReturn runs on a reply and HandleFail on failure. This call passes
            // null where the lookup calls pass keys such as "T1004".
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60090&szSQL=" + App.Encrypt(szSQL), HandleReturn, HandleFail,
                                true, null, m_bOffline);


            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Shared failure handler for every load request. It only shows an alert and returns true.
        /// Later requests are issued only from success handlers, so the chain stops at the step
        /// that failed.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// Runs once the incident row arrives. It gives row 0 to each tab, then requests every
        /// lookup whether or not the reply was null. Replies come back independently, so only the
        /// parent-and-child pairs chained inside the handlers below have a fixed order.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                szIncidentDetails = App.mp.getReturnedRows(szIn);
                // Only the first row is used. With zero rows the tabs keep their defaults, and
                // each lookup handler takes its empty-string branch.
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.SetValues(szIncidentDetails[0]);
                    Description.m_Description.SetValues(szIncidentDetails[0]);
                    if (App.m_szCustomer != "Obvivo")
                    {
                        Views.Triggers.m_Triggers.SetValues(szIncidentDetails[0]);
                    }
                    Injuries.m_Injuries.SetValues(szIncidentDetails[0]);
                    Intervention.m_Intervention.SetValues(szIncidentDetails[0]);
                    Medication.m_Medication.SetValues(szIncidentDetails[0]);
                    Comments.m_Comments.SetValues(szIncidentDetails[0]);
                }
            }
            // Areas come first in the chain: HandleReturn1004 then requests clients, and
            // HandleReturn1005 then requests the injured clients.
            string szSQL = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1004&szSQL=" + App.Encrypt(szSQL), HandleReturn1004, HandleFail,
                               true, "T1004", m_bOffline);
            // Employees with CARERSFormerResident=0 and DOC_ID>0, sorted by surname and then first
            // name. Its handler issues the witness and staff-injured queries, which need this
            // list.
            string szSQL1006 = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL1006), HandleReturn1006, HandleFail,
                               true, "T1006", m_bOffline);
            string szSQL20021 = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=20021&szSQL=" + App.Encrypt(szSQL20021), HandleReturn20021, HandleFail,
                               true, "T20021", m_bOffline);
            string szSQL60097 = "select DOC_ID, IncidentDurationDescription from template_60097 order by IncidentDurationDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60097&szSQL=" + App.Encrypt(szSQL60097), HandleReturn60097, HandleFail,
                               true, "T60097", m_bOffline);
            string szSQL20036 = "select DOC_ID, EmotionalProblemsDescription from template_20036 order by EmotionalProblemsDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=20036&szSQL=" + App.Encrypt(szSQL20036), HandleReturn20036, HandleFail,
                               true, "T20036", m_bOffline);
            string szSQL60099 = "select DOC_ID, AutismSpecificFactorDescription from template_60099 order by AutismSpecificFactorDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60099&szSQL=" + App.Encrypt(szSQL60099), HandleReturn60099, HandleFail,
                               true, "T60099", m_bOffline);
            // The trigger and de-escalation lists are requested only when the Triggers tab was
            // kept, matching the check in the constructor.
            if (App.m_szCustomer != "Obvivo")
            {
                string szSQL60100 = "select DOC_ID, TriggerAntecedentDescription from template_60100 order by TriggerAntecedentDescription ";
                App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60100&szSQL=" + App.Encrypt(szSQL60100), HandleReturn60100, HandleFail,
                                   true, "T60100", m_bOffline);
                string szSQL60101 = "select DOC_ID, DeescalationTechniquesDescription from template_60101 order by DeescalationTechniquesDescription ";
                App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60101&szSQL=" + App.Encrypt(szSQL60101), HandleReturn60101, HandleFail,
                                   true, "T60101", m_bOffline);
            }
            string szSQL60102 = "select DOC_ID, InterventionTechniquesDescription from template_60102 order by InterventionTechniquesDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60102&szSQL=" + App.Encrypt(szSQL60102), HandleReturn60102, HandleFail,
                               true, "T60102", m_bOffline);
            string szSQL60117 = "select DOC_ID, IncidentInformDescription from template_60117 order by IncidentInformDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60117&szSQL=" + App.Encrypt(szSQL60117), HandleReturn60117, HandleFail,
                               true, "T60117", m_bOffline);

            // The email settings are not shown on any tab. They are used only when saving, by
            // SendIncidentEmails and SendIncidentEmailsFollowUp.
            string szSQL60029 = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60029&szSQL=" + App.Encrypt(szSQL60029), HandleReturn60029, HandleFail,
                                true, "TSetting", m_bOffline);
            return true;
        }

        /// <summary>
        /// Fills three staff pickers from one employee list, choosing the current value from index
        /// 2 (reporting staff), 37 (on-call) and 40 (manager). With no incident row, the reporting
        /// staff picker gets the parsed szLogID through the int overload, and the other two get "".
        /// </summary>
        public bool HandleReturn1006(string szIn)
        {
            if (szIn != null)
            {
                szEmployeeDetails = App.mp.getReturnedRows(szIn);
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.FillEmployees(szEmployeeDetails, szIncidentDetails[0][2]);
                }
                else
                {
                    Details.m_Details.FillEmployees(szEmployeeDetails, App.mp.Int32Parse(App.mp.szLogID));
                }
                if (szIncidentDetails.Length > 0)
                {
                    Comments.m_Comments.FillOnCallStaff(szEmployeeDetails, szIncidentDetails[0][37]);
                }
                else
                {
                    Comments.m_Comments.FillOnCallStaff(szEmployeeDetails, "");
                }
                if (szIncidentDetails.Length > 0)
                {
                    Comments.m_Comments.FillManagerStaff(szEmployeeDetails, szIncidentDetails[0][40]);
                }
                else
                {
                    Comments.m_Comments.FillManagerStaff(szEmployeeDetails, "");
                }
            }
            // These requests are issued only after szEmployeeDetails is stored above, because
            // HandleReturn60091 and HandleReturn60095 pass that list on.
            string szSQL = "select DOC_ID, WitnessesRefId, WitnessesNameId from template_60091 where WitnessesNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60091&szSQL=" + App.Encrypt(szSQL), HandleReturn60091, HandleFail,
                               true, "null", m_bOffline);
            string szSQL60095 = "select DOC_ID, IncidentStaffInjuredRefId, IncidentStaffInjuredNameId from template_60095 where IncidentStaffInjuredNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60095&szSQL=" + App.Encrypt(szSQL60095), HandleReturn60095, HandleFail,
                               true, "null", m_bOffline);
            return true;
        }

        /// <summary>
        /// Client picker; its current value comes from index 3 (spIncidentRefId) of the incident
        /// row, or "" when there is none.
        /// </summary>
        public bool HandleReturn1005(string szIn)
        {
            if (szIn != null)
            {
                szClientDetails = App.mp.getReturnedRows(szIn);
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.FillClients(szClientDetails, szIncidentDetails[0][3]);
                }
                else
                {
                    Details.m_Details.FillClients(szClientDetails, "");
                }
            }

            // The clients-injured query runs only after szClientDetails is set, because
            // HandleReturn60094 matches against it.
            string szSQL = "select DOC_ID, IncidentClientsInjuredRefId, IncidentClientsInjuredNameId from template_60094 where IncidentClientsInjuredNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60094&szSQL=" + App.Encrypt(szSQL), HandleReturn60094, HandleFail,
                               true, null, m_bOffline);

            return true;
        }

        /// <summary>
        /// Area picker; its current value comes from index 5 (spIncidentNameOfService). This
        /// handler then requests the client list, so clients always load after areas.
        /// </summary>
        public bool HandleReturn1004(string szIn)
        {
            if (szIn != null)
            {
                szAreaDetails = App.mp.getReturnedRows(szIn);
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.FillAreas(szAreaDetails, szIncidentDetails[0][5]);
                }
                else
                {
                    Details.m_Details.FillAreas(szAreaDetails, "");
                }
            }

            string szSQL = "select DOC_ID, CAREROOMSName, CAREROOMSSENSOR from template_1005 where CAREROOMSFormerResident=0 and DOC_ID>0 order by CAREROOMSName ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1005&szSQL=" + App.Encrypt(szSQL), HandleReturn1005, HandleFail,
                               true, "T1005", m_bOffline);
            return true;
        }

        /// <summary>
        /// Location picker; its current value comes from index 4 (spIncidentLocation).
        /// </summary>
        public bool HandleReturn20021(string szIn)
        {
            if (szIn != null)
            {
                szLocationDetails = App.mp.getReturnedRows(szIn);
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.FillLocations(szLocationDetails, szIncidentDetails[0][4]);
                }
                else
                {
                    Details.m_Details.FillLocations(szLocationDetails, "");
                }
            }
            return true;
        }

        /// <summary>
        /// Duration picker; its current value comes from index 6 (spIncidentDuration).
        /// </summary>
        public bool HandleReturn60097(string szIn)
        {
            if (szIn != null)
            {
                szDurationDetails = App.mp.getReturnedRows(szIn);
                if (szIncidentDetails.Length > 0)
                {
                    Details.m_Details.FillDuration(szDurationDetails, szIncidentDetails[0][6]);
                }
                else
                {
                    Details.m_Details.FillDuration(szDurationDetails, "");
                }
            }
            return true;
        }

        /// <summary>
        /// Only stores the factor list. Details receives it in HandleReturn60104, together with
        /// this incident's selected factors, from the request made below.
        /// </summary>
        public bool HandleReturn60099(string szIn)
        {
            if (szIn != null)
            {
                szFactorDetails = App.mp.getReturnedRows(szIn);
            }
            string szSQL = "select DOC_ID, AutismSpecificFactorXRefRefId, AutismSpecificFactorXRefNameId from template_60104 where AutismSpecificFactorXRefNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60104&szSQL=" + App.Encrypt(szSQL), HandleReturn60104, HandleFail,
                               true, null, m_bOffline);

            return true;
        }

        /// <summary>
        /// Only stores the type list. HandleReturn60093 passes it to Details together with this
        /// incident's selected types.
        /// </summary>
        public bool HandleReturn20036(string szIn)
        {
            if (szIn != null)
            {
                szTypeDetails = App.mp.getReturnedRows(szIn);
            }
            string szSQL = "select DOC_ID, IncidentTypeRefId, IncidentTypeNameId from template_60093 where IncidentTypeNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60093&szSQL=" + App.Encrypt(szSQL), HandleReturn60093, HandleFail,
                               true, null, m_bOffline);

            return true;
        }

        /// <summary>
        /// Witness rows (DOC_ID, ref id, name id) for this incident go to Details along with the
        /// full employee list.
        /// </summary>
        public bool HandleReturn60091(string szIn)
        {
            if (szIn != null)
            {
                string[][] szWitnessDetails = App.mp.getReturnedRows(szIn);
                Details.m_Details.FillEmployeesWitnesses(szEmployeeDetails, szWitnessDetails);
            }
            return true;
        }

        /// <summary>
        /// Injured-client rows for this incident go to the Injuries tab along with the client list
        /// kept by HandleReturn1005.
        /// </summary>
        public bool HandleReturn60094(string szIn)
        {
            if (szIn != null)
            {
                string[][] szClientsInjured = App.mp.getReturnedRows(szIn);
                Injuries.m_Injuries.FillIncidentServiceUser(szClientDetails, szClientsInjured);
            }
            return true;
        }

        /// <summary>
        /// Injured-staff rows go to the Injuries tab along with the employee list.
        /// </summary>
        public bool HandleReturn60095(string szIn)
        {
            if (szIn != null)
            {
                string[][] szStaffInjured = App.mp.getReturnedRows(szIn);
                Injuries.m_Injuries.FillIncidentStaffInjured(szEmployeeDetails, szStaffInjured);
            }
            return true;
        }

        /// <summary>
        /// Pairs the type list from HandleReturn20036 with this incident's type selections.
        /// </summary>
        public bool HandleReturn60093(string szIn)
        {
            if (szIn != null)
            {
                string[][] szIncidentTypes = App.mp.getReturnedRows(szIn);
                Details.m_Details.FillIncidentType(szTypeDetails, szIncidentTypes);
            }
            return true;
        }

        /// <summary>
        /// Pairs the factor list from HandleReturn60099 with this incident's factor selections.
        /// </summary>
        public bool HandleReturn60104(string szIn)
        {
            if (szIn != null)
            {
                string[][] szAutismSpecificFactorXRef = App.mp.getReturnedRows(szIn);
                Details.m_Details.FillAutismSpecificFactorXRef(szFactorDetails, szAutismSpecificFactorXRef);
            }
            return true;
        }

        /// <summary>
        /// Stores the trigger list, then requests this incident's trigger selections. Their handler
        /// needs this list.
        /// </summary>
        public bool HandleReturn60100(string szIn)
        {
            if (szIn != null)
            {
                szTriggerAntecedent = App.mp.getReturnedRows(szIn);
            }

            string szSQL = "select DOC_ID, TriggerAntecedentXRefRefId, TriggerAntecedentXRefNameId from template_60105 where TriggerAntecedentXRefNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60105&szSQL=" + App.Encrypt(szSQL), HandleReturn60105, HandleFail,
                               true, null, m_bOffline);
            return true;
        }

        /// <summary>
        /// Stores the de-escalation list, then requests this incident's selections for
        /// HandleReturn60106.
        /// </summary>
        public bool HandleReturn60101(string szIn)
        {
            if (szIn != null)
            {
                szDeescalationTechniques = App.mp.getReturnedRows(szIn);
            }
            string szSQL = "select DOC_ID, DeescalationTechniquesXRefRefId, DeescalationTechniquesXRefNameId from template_60106 where DeescalationTechniquesXRefNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60106&szSQL=" + App.Encrypt(szSQL), HandleReturn60106, HandleFail,
                               true, null, m_bOffline);

            return true;
        }

        /// <summary>
        /// Stores the intervention list, then requests this incident's selections for
        /// HandleReturn60107.
        /// </summary>
        public bool HandleReturn60102(string szIn)
        {
            if (szIn != null)
            {
                szInterventionTechniques = App.mp.getReturnedRows(szIn);
            }

            string szSQL = "select DOC_ID, InterventionTechniquesXRefRefId, InterventionTechniquesXRefNameId from template_60107 where InterventionTechniquesXRefNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60107&szSQL=" + App.Encrypt(szSQL), HandleReturn60107, HandleFail,
                               true, null, m_bOffline);

            return true;
        }

        /// <summary>
        /// Hands the trigger list and this incident's selections to the Triggers tab.
        /// </summary>
        public bool HandleReturn60105(string szIn)
        {
            if (szIn != null)
            {
                string[][] szTriggerAntecedentXRef = App.mp.getReturnedRows(szIn);
                Views.Triggers.m_Triggers.FillTriggerAntecedentXRef(szTriggerAntecedent, szTriggerAntecedentXRef);
            }
            return true;
        }

        /// <summary>
        /// Hands the de-escalation list and selections to the Triggers tab.
        /// </summary>
        public bool HandleReturn60106(string szIn)
        {
            if (szIn != null)
            {
                string[][] szDeescalationTechniquesXRef = App.mp.getReturnedRows(szIn);
                Views.Triggers.m_Triggers.FillDeescalationTechniquesXRef(szDeescalationTechniques, szDeescalationTechniquesXRef);
            }
            return true;
        }

        /// <summary>
        /// Hands the intervention list and selections to the Intervention tab.
        /// </summary>
        public bool HandleReturn60107(string szIn)
        {
            if (szIn != null)
            {
                string[][] szInterventionTechniquesXRef = App.mp.getReturnedRows(szIn);
                Intervention.m_Intervention.FillInterventionTechniquesXRef(szInterventionTechniques, szInterventionTechniquesXRef);
            }
            return true;
        }

        /// <summary>
        /// Stores the list of people who can be informed, then requests this incident's selections
        /// for HandleReturn60118.
        /// </summary>
        public bool HandleReturn60117(string szIn)
        {
            if (szIn != null)
            {
                szOtherPeople = App.mp.getReturnedRows(szIn);
            }
            string szSQL = "select DOC_ID, IncidentInformXRefRefId, IncidentInformXRefNameId from template_60118 where IncidentInformXRefNameId=" + m_nID.ToString();
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60118&szSQL=" + App.Encrypt(szSQL), HandleReturn60118, HandleFail,
                               true, null, m_bOffline);
            return true;
        }

        /// <summary>
        /// Hands the informed-people list and selections to the Comments tab.
        /// </summary>
        public bool HandleReturn60118(string szIn)
        {
            if (szIn != null)
            {
                string[][] szOtherPeopleInformXRef = App.mp.getReturnedRows(szIn);
                Comments.m_Comments.FillIncidentInformXRef(szOtherPeople, szOtherPeopleInformXRef);
            }
            return true;
        }


        /// <summary>
        /// Returns true once the save request has been issued, not when the server confirms it. It
        /// returns false after showing an alert when a tab refuses its values.
        /// </summary>
        public bool SaveData()
        {
           
            // Reset so that a second save does not append every pair twice.
            szVals = new List<string>();
            szCols = new List<string>();

            // The ref ID and client are always the first two pairs. The tabs' pairs follow them,
            // so the positional reads szVals[6] and szVals[8] in the email bodies depend on this
            // order.
            m_IncidentDetails.szCols.Add("spIncidentRefId");
            m_IncidentDetails.szVals.Add(Incidents.m_nRefID.ToString());

            m_IncidentDetails.szCols.Add("spIncidentClient");
            m_IncidentDetails.szVals.Add(Incidents.m_Name);

            // The && stops at the first false, so later tabs' GetValues are skipped. Intervention
            // is called into its own variable, so it always runs and can fill sz with its own
            // message.
            bool bAllSaved = true;
            bAllSaved = bAllSaved && Details.m_Details.GetValues();
            bAllSaved = bAllSaved && Description.m_Description.GetValues();
            if (App.m_szCustomer != "Obvivo")
            {
                bAllSaved = bAllSaved && Views.Triggers.m_Triggers.GetValues();
            }
            bAllSaved = bAllSaved && Injuries.m_Injuries.GetValues();
            string sz = "";
            bool bIntervention = Intervention.m_Intervention.GetValues(ref sz);
            bAllSaved = bAllSaved && bIntervention;
            bAllSaved = bAllSaved && Medication.m_Medication.GetValues();
            bAllSaved = bAllSaved && Comments.m_Comments.GetValues();

            if (bAllSaved)
            {
                string szSQL = "";
                // Each pair becomes "column:::value;;;". For example, cols [spIncidentRefId,
                // spIncidentClient] with vals ["12", "N"] give
                // "spIncidentRefId:::12;;;spIncidentClient:::N;;;".
                for (int i = 0; i < szCols.Count; i++)
                {
                    szSQL += szCols[i] + ":::" + szVals[i] + ";;;";
                }
                string szURL = "";
                // The URL is the encrypted pairs, then each tab's OfflineData in a fixed order,
                // then the encoded emails and a closing ":::;;;". Triggers is again skipped under
                // the customer test.
                szURL += "AddIncidentEx?szSQL=" + App.Encrypt(szSQL);
                szURL += Details.m_Details.OfflineData();
                
                if (App.m_szCustomer != "Obvivo")
                {
                    szURL += Views.Triggers.m_Triggers.OfflineData();
                }
                szURL += Injuries.m_Injuries.OfflineData();
                szURL += Intervention.m_Intervention.OfflineData();
                szURL += Comments.m_Comments.OfflineData();
                szURL += SendIncidentEmails() + ":::;;;";
                // On success HandleSave adds the row to the incident list. Failures go to
                // App.mp.HandleSendFail, not to this page's HandleFail.
                App.mp.CallServerFunctionRetryOff(this, szURL, HandleSave, App.mp.HandleSendFail,
                        false, "SavedRecord", m_bOffline);

                return true;
            }
            else if(sz=="")
            {
                DisplayAlert("Unable to save", "All red fields must be completed", "OK");
            }
            else
            {
                DisplayAlert("Unable to save", sz, "OK");
            }
            return false;
        }

        /// <summary>
        /// Builds the HTML body for interested-party emails. "%%%" is left where the ID goes, and
        /// nothing on this page replaces it. Service and reporting staff are read by position from
        /// szVals, so this is only meaningful after SaveData has collected the tab values. Types
        /// are the first column of each szProblem row, joined with &lt;br/&gt;.
        /// </summary>
        private string InterestedParty()
        {
            string szReturn = "An incident has been submitted:<br/><br/>";
            szReturn += "<table>";
            szReturn += "<tr>";
            szReturn += "<td>ID:";
            szReturn += "</td>";
            szReturn += "<td>%%%";
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Service User:";
            szReturn += "</td>";
            szReturn += "<td>" + Incidents.m_Name;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Name of Service:";
            szReturn += "</td>";
            szReturn += "<td>" + szVals[8];
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Reporting Staff:";
            szReturn += "</td>";
            szReturn += "<td>" + szVals[6];
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Witnesses:";
            szReturn += "</td>";
            szReturn += "<td>" + GetWitnessNames();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Type of Incident:";
            szReturn += "</td>";
            string szProblemText = "";
            foreach (string[] szRow in szProblem)
            {
                szProblemText += szRow[0] + "<br/>";
            }
            szReturn += "<td>" + szProblemText;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Date / Time of Incident:";
            szReturn += "</td>";
            szReturn += "<td>" + Details.m_szDate;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Factual Description of Events:";
            szReturn += "</td>";
            szReturn += "<td>" + Description.m_szDescription;
            szReturn += "</td>";
            szReturn += "</tr>";


            szReturn += "</table>";

            return szReturn;
        }


        /// <summary>
        /// The same table as InterestedParty, with a different opening line and a closing paragraph
        /// asking the reader to comment. Like InterestedParty, it reads szVals by position.
        /// </summary>
        private string InvolvedParty()
        {
            string szReturn = "You've been named as an involved party for the following incident:<br/><br/>";
            szReturn += "<table>";
            szReturn += "<tr>";
            szReturn += "<td>ID:";
            szReturn += "</td>";
            szReturn += "<td>%%%";
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Service User:";
            szReturn += "</td>";
            szReturn += "<td>" + Incidents.m_Name;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Name of Service:";
            szReturn += "</td>";
            szReturn += "<td>" + szVals[8];
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Reporting Staff:";
            szReturn += "</td>";
            szReturn += "<td>" + szVals[6];
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Witnesses:";
            szReturn += "</td>";
            szReturn += "<td>" + GetWitnessNames();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Type of Incident:";
            szReturn += "</td>";
            string szProblemText = "";
            foreach (string[] szRow in szProblem)
            {
                szProblemText += szRow[0] + "<br/>";
            }
            szReturn += "<td>" + szProblemText;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Date / Time of Incident:";
            szReturn += "</td>";
            szReturn += "<td>" + Details.m_szDate;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Factual Description of Events:";
            szReturn += "</td>";
            szReturn += "<td>" + Description.m_szDescription;
            szReturn += "</td>";
            szReturn += "</tr>";


            szReturn += "</table>";
            szReturn += "<br/><br/>Please read and if required comment on Easylog. Non comment will be taken as agreement to the contents of the Factual Description of Events.<br/><br/>";
            return szReturn;
        }

        /// <summary>
        /// Reads service, staff, date and description through the Details and Description getters
        /// instead of szVals, so it works without SaveData having run. The followup text is
        /// inserted inside the table, just before &lt;/table&gt;.
        /// </summary>
        private string FollowUp(string followup)
        {
            string szReturn = "A Witness Comment or Follow Up comment has been added to an incident that you were involved in/have an interest in:<br/><br/>";
            szReturn += "<table>";
            szReturn += "<tr>";
            szReturn += "<td>ID:";
            szReturn += "</td>";
            szReturn += "<td>%%%";
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Service User:";
            szReturn += "</td>";
            szReturn += "<td>" + Incidents.m_Name;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Name of Service:";
            szReturn += "</td>";
            szReturn += "<td>" + Details.m_Details.GetServiceName();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Reporting Staff:";
            szReturn += "</td>";
            szReturn += "<td>" + Details.m_Details.GetStaffName();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Witnesses:";
            szReturn += "</td>";
            szReturn += "<td>" + GetWitnessNames();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Type of Incident:";
            szReturn += "</td>";
            string szProblemText = "";
            foreach (string[] szRow in szProblem)
            {
                szProblemText += szRow[0] + "<br/>";
            }
            szReturn += "<td>" + szProblemText;
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Date / Time of Incident:";
            szReturn += "</td>";
            szReturn += "<td>" + Details.m_Details.GetDate();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += "<tr>";
            szReturn += "<td>Factual Description of Events:";
            szReturn += "</td>";
            szReturn += "<td>" + Description.m_Description.GetDescription();
            szReturn += "</td>";
            szReturn += "</tr>";
            szReturn += followup;


            szReturn += "</table>";
            szReturn += "<br/><br/>Please log in to EasyLog to view the comments, and check if any further action is required.<br/><br/>";
            return szReturn;
        }

        /// <summary>
        /// For each non-null witness row, it takes the first employee whose DOC_ID equals the
        /// witness's first column and adds "surname, first name". Names are joined with "; ", so
        /// two witnesses give "A, B; C, D". Witnesses with no matching employee are left out.
        /// </summary>
        private string GetWitnessNames()
        {
            string szWitnessName = "";
            foreach (string[] szWitnessRow in szWitness)
            {
                if (szWitnessRow != null)
                {
                    foreach (string[] szEmployeeRow in szEmployeeDetails)
                    {
                        if (szEmployeeRow[0] == szWitnessRow[0])
                        {
                            if (szWitnessName == "")
                            {
                                szWitnessName = szEmployeeRow[1] + ", " + szEmployeeRow[2];
                            }
                            else
                            {
                                szWitnessName += "; " + szEmployeeRow[1] + ", " + szEmployeeRow[2];
                            }
                            break;
                        }
                    }
                }
            }
            return szWitnessName;
        }

        /// <summary>
        /// Overwrites AttachmentContents with a CSV of 11 quoted columns: a header line and one
        /// data row. The ID column holds "%%%" and the four blank columns are empty. Only the
        /// description has its quotes doubled, so a"b becomes a""b.
        /// </summary>
        public static void AddIncidentAttachment ( ref EmailQueue emq )
        {
            emq.AttachmentContents = "\"Date of Incident\",\"Time of Incident\",\"ID\",\"Month\",\"Service User\",\"Blank Column\",\"Blank Column\",\"Reporting Staff\",\"Blank Column\",\"Blank Column\",\"Factual Description of Events\"\r\n";
            emq.AttachmentContents += "\"" + Details.m_Details.GetDateOnly() + "\",\"" + Details.m_Details.GetTimeOnly() + "\",\"%%%\",\"" + Details.m_Details.GetMonthOnly() + "\",\"" + Incidents.m_Name + "\",\"\",\"\",\"" + Details.m_Details.GetStaffName() + "\",\"\",\"\",\"" + Description.m_Description.GetDescription().Replace("\"", "\"\"") + "\"\r\n";
        }



        /// <summary>
        /// Returns the encoded email block that SaveData appends to the save URL. The block is
        /// empty when no settings row enables incident emails.
        /// </summary>
        public string SendIncidentEmails()
        {
            string szSQL = "";
            List<EmailQueue> emq = new List<EmailQueue>();
            szProblem = Details.m_Details.GetProblems(m_nID);
            szWitness = Details.m_Details.GetWitnesses(m_nID);

            bool bFound = false;
            // A row with an empty type and the alarm "Incident Sheet" switches on the
            // involved-party emails. Each type-2 row whose area equals szVals[8] adds an
            // interested-party email to its fourth column. For example, {"2", x, "Area A", addr}
            // with szVals[8] == "Area A" queues one email to addr.
            foreach (string[] szRow in szSettings ?? new string[0][])
            {
                if (szRow[0].Length == 0)
                {
                    if (szRow[1] == "Incident Sheet")
                    {
                        bFound = true;
                    }
                    continue;
                }
                if (App.mp.Int32Parse(szRow[0]) == 2)
                {
                    if (szRow[2] == szVals[8])
                    {
                        EmailQueue emqRow = new EmailQueue();
                        emqRow.To = szRow[3];
                        emqRow.Status = "New";
                        emqRow.Subject = "Incident Submission - interested party";
                        emqRow.Body = InterestedParty();
                        emqRow.Date = DateTime.Now;
                        emq.Add(emqRow);
                        AddIncidentAttachment(ref emqRow);
                    }
                }

            }
            // SendEmail is called only inside this block. Without the switch row, even the
            // interested-party emails queued above are dropped.
            if (bFound)
            {
                EmailQueue emqRow = new EmailQueue();
                // The on-call staff member is matched by the text "surname, first name" against
                // the Comments selection. The loop does not break, so the last match wins. The
                // email is queued only when an address was found.
                foreach (string[] szRow in szEmployeeDetails)
                {
                    string szName = szRow[1] + ", " + szRow[2];
                    if (szName == Comments.m_Comments.GetOnCallStaff())
                    {
                        emqRow.To = szRow[3];
                    }
                }
                
                emqRow.Status = "New";
                emqRow.Subject = "Incident Submission - involved party";
                emqRow.Body = InvolvedParty();
                emqRow.Date = DateTime.Now;
                if (emqRow.To != null && emqRow.To != "")
                {
                    emq.Add(emqRow);
                    AddIncidentAttachment(ref emqRow);
                }
                // On Call / Manager email

                
                emqRow = new EmailQueue();
                // The same lookup and check as above, for the manager chosen on the Comments tab.
                foreach (string[] szRow in szEmployeeDetails)
                {
                    string szName = szRow[1] + ", " + szRow[2];
                    if (szName == Comments.m_Comments.GetManager())
                    {
                        emqRow.To = szRow[3];
                    }
                }

                emqRow.Status = "New";
                emqRow.Subject = "Incident Submission - involved party";
                emqRow.Body = InvolvedParty();
                emqRow.Date = DateTime.Now;
                if (emqRow.To != null && emqRow.To != "")
                {
                    emq.Add(emqRow);
                    AddIncidentAttachment(ref emqRow);
                }
                // Each non-null witness row gets its own email, addressed to the employee whose
                // DOC_ID matches the witness's first column.
                foreach (string[] szWitnessRow in szWitness)
                {
                    if (szWitnessRow != null)
                    {
                        emqRow = new EmailQueue();
                        foreach (string[] szRow in szEmployeeDetails)
                        {
                            if (szRow[0] == szWitnessRow[0])
                            {
                                emqRow.To = szRow[3];
                            }
                        }
                        emqRow.Status = "New";
                        emqRow.Subject = "Incident Submission - involved party";
                        emqRow.Body = InvolvedParty();
                        emqRow.Date = DateTime.Now;
                        emq.Add(emqRow);
                        AddIncidentAttachment(ref emqRow);
                    }
                }
                szSQL += SendEmail(emq);
            }
            return szSQL;
        }


        /// <summary>
        /// Same structure as SendIncidentEmails, but areas are matched against
        /// Details.GetServiceName() and FollowUp bodies are used. No attachment is built. It also
        /// returns an empty string unless the switch row exists.
        /// </summary>
        public string SendIncidentEmailsFollowUp(string followup)
        {
            string szSQL = "";
            List<EmailQueue> emq = new List<EmailQueue>();
            szProblem = Details.m_Details.GetProblems(m_nID);
            szWitness = Details.m_Details.GetWitnesses(m_nID);

            bool bFound = false;
            foreach (string[] szRow in szSettings ?? new string[0][])
            {
                if (szRow[0].Length == 0)
                {
                    if (szRow[1] == "Incident Sheet")
                    {
                        bFound = true;
                    }
                    continue;
                }
                if (App.mp.Int32Parse(szRow[0]) == 2)
                {
                    if (szRow[2] == Details.m_Details.GetServiceName())
                    {
                        EmailQueue emqRow = new EmailQueue();
                        emqRow.To = szRow[3];
                        emqRow.Status = "New";
                        emqRow.Subject = "Incident Submission - Follow Up";
                        emqRow.Body = FollowUp(followup);
                        emqRow.Date = DateTime.Now;
                        emq.Add(emqRow);
                    }
                }

            }
            if (bFound)
            {
                EmailQueue emqRow = new EmailQueue();
                foreach (string[] szRow in szEmployeeDetails)
                {
                    string szName = szRow[1] + ", " + szRow[2];
                    if (szName == Comments.m_Comments.GetOnCallStaff())
                    {
                        emqRow.To = szRow[3];
                    }
                }

                emqRow.Status = "New";
                emqRow.Subject = "Incident Submission - Follow Up";
                emqRow.Body = FollowUp(followup);
                emqRow.Date = DateTime.Now;
                if (emqRow.To != null && emqRow.To != "")
                {
                    emq.Add(emqRow);
                }
                // On Call / Manager email

                
                emqRow = new EmailQueue();
                foreach (string[] szRow in szEmployeeDetails)
                {
                    string szName = szRow[1] + ", " + szRow[2];
                    if (szName == Comments.m_Comments.GetManager())
                    {
                        emqRow.To = szRow[3];
                    }
                }

                emqRow.Status = "New";
                emqRow.Subject = "Incident Submission - Follow Up";
                emqRow.Body = FollowUp(followup);
                emqRow.Date = DateTime.Now;
                if (emqRow.To != null && emqRow.To != "")
                {
                    emq.Add(emqRow);
                }
                foreach (string[] szWitnessRow in szWitness)
                {
                    if (szWitnessRow != null)
                    {
                        emqRow = new EmailQueue();
                        foreach (string[] szRow in szEmployeeDetails)
                        {
                            if (szRow[0] == szWitnessRow[0])
                            {
                                emqRow.To = szRow[3];
                            }
                        }
                        emqRow.Status = "New";
                        emqRow.Subject = "Incident Submission - Follow Up";
                        emqRow.Body = FollowUp(followup);
                        emqRow.Date = DateTime.Now;
                        emq.Add(emqRow);
                    }
                }
                szSQL += SendEmail(emq);
            }
            return szSQL;
        }


        /// <summary>
        /// Stores the settings for the email builders. A null reply leaves any earlier settings in
        /// place.
        /// </summary>
        public bool HandleReturn60029(string szIn)
        {
            if (szIn != null)
            {
                szSettings = App.mp.getReturnedRows(szIn);
            }
            return true;
        }


        /// <summary>
        /// Each email becomes ":::60119szSQL=" followed by its own encrypted "column:::value;;;"
        /// pairs. Two emails therefore give two such segments joined with nothing in between.
        /// </summary>
        public string SendEmail(List<EmailQueue> eql)
        {
            string szSQL = "";
            string szSQL1 = "";
            foreach (EmailQueue eq in eql)
            {
                szSQL1 = "";
                // The date is formatted as year-month-day with a 24-hour time, so it does not
                // depend on the device's culture.
                szSQL1 += "EmailQueueDate" + ":::" + eq.Date.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
                szSQL1 += "EmailQueueTo" + ":::" + eq.To + ";;;";
                szSQL1 += "EmailQueueSubject" + ":::" + eq.Subject + ";;;";
                szSQL1 += "EmailQueueBody" + ":::" + eq.Body + ";;;";
                szSQL1 += "EmailQueueStatus" + ":::" + eq.Status + ";;;";
                szSQL1 += "EmailQueueAttachmentContents" + ":::" + eq.AttachmentContents + ";;;";
                szSQL += ":::60119szSQL=" + App.Encrypt(szSQL1);
            }
            return szSQL;
        }

        /// <summary>
        /// Parses the server reply as an integer and passes it, with the staff and date held in
        /// Details statics, to the incident list.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            Incidents.m_Incidents.AddIncident(Details.m_szStaff, App.mp.Int32Parse(szIn), Details.m_szDate);
            return true;
        }

        public bool HandleSaveEmail(string szIn)
        {
            return true;
        }
    }
}
