/*
 * Code-behind for an incident details form: it fills pickers and multi-select lists from row
 * arrays supplied by other code, and turns the form state back into column/value pairs,
 * linked-record arrays or an offline string. Callers first run the Fill methods to populate the
 * service, staff, location and duration pickers and the witness, type and factor lists. GetValues
 * then appends named columns and their values to the shared IncidentDetails object and reports
 * whether the required fields are valid. The static m_Details, m_szDate and m_szStaff let other
 * pages reach the current form and the last values GetValues read.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Details : ContentPage
    {
        /// <summary>
        /// Set to the most recently constructed page, so static access always reaches the newest
        /// instance, not necessarily the one on screen.
        /// </summary>
        public static Details m_Details;
        /// <summary>
        /// Both values are written only by GetValues and are cleared to empty only when no
        /// reporting staff is selected.
        /// </summary>
        public static string m_szDate = "";
        public static string m_szStaff = "";
        /// <summary>
        /// Each Full/Selected pair keeps the arrays last passed to its Fill method; the Full array
        /// is later handed to the multi-select page when that list is tapped.
        /// </summary>
        string[][] szWitnessesFull;
        string[][] szWitnessesSelected;
        string[][] szTypesFull;
        string[][] szTypesSelected;
        string[][] szAutismSpecificFactorFull;
        string[][] szAutismSpecificFactorSelected;

        public Details()
        {
            InitializeComponent();
            m_Details = this;

            // An incident ID of -1 gives an editable form with today's date and empty time boxes,
            // but the comments, sign and follow-up buttons and Pad31 are disabled; any other ID
            // locks the main panel and disables Save.
            if (IncidentDetails.m_nID == -1)
            {
                DateTime dtNow = System.DateTime.Now;
                DateOccurred.Date = dtNow;
                HourOccurred.Text = "";
                MinuteOccurred.Text = "";
                mainPanel.IsEnabled = true;
                Pad31.IsEnabled = false;
                btnComments.IsEnabled = false;
                btnSign.IsEnabled = false;
                btnFollowUp.IsEnabled = false;
            }
            else
            {
                mainPanel.IsEnabled = false;
                btnSave.IsEnabled = false;
            }

            // The back button is hidden, so leaving the page goes through the Save or Cancel
            // handlers, which pop the page themselves.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        /// <summary>
        /// Every action button takes its background and text colour from the hex strings held on
        /// App.mp, so those strings must be valid hex colours when the page is built.
        /// </summary>
        public void BrandPage()
        {
            btnComments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnComments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSign.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSign.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnFollowUp.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFollowUp.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        /// <summary>
        /// Returns the picker's current item text, or an empty string when nothing is selected
        /// (SelectedIndex is -1).
        /// </summary>
        public string GetServiceName()
        {
            if (cbServiceName.SelectedIndex >= 0)
            {
                return cbServiceName.Items[cbServiceName.SelectedIndex].ToString();
            }
            return "";
        }

        public string GetStaffName()
        {
            if (cbReportingStaff.SelectedIndex >= 0)
            {
                return cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString();
            }
            return "";
        }

        /// <summary>
        /// Combines the picked date with the hour and minute boxes, each parsed and padded to two
        /// digits; an hour of "7" and a minute of "5" give a time part of "07:05". The trailing
        /// space in the date format separates the date from the time.
        /// </summary>
        public string GetDate()
        {
            return DateOccurred.Date.ToString("dd/MM/yyyy ")
                + App.mp.Int32Parse(HourOccurred.Text).ToString("00") + ":" 
                + App.mp.Int32Parse(MinuteOccurred.Text).ToString("00");
        }

        /// <summary>
        /// The date is formatted day first, unlike the year-first form GetValues stores.
        /// </summary>
        public string GetDateOnly()
        {
            return DateOccurred.Date.ToString("dd/MM/yyyy");
        }

        public string GetTimeOnly()
        {
            return App.mp.Int32Parse(HourOccurred.Text).ToString("00") + ":"
                + App.mp.Int32Parse(MinuteOccurred.Text).ToString("00");
        }

        /// <summary>
        /// Returns the full month name in the current culture.
        /// </summary>
        public string GetMonthOnly()
        {
            return DateOccurred.Date.ToString("MMMM");
        }

        /// <summary>
        /// Only the row's date (column 1), member of public (column 7) and staff count (column 8)
        /// are copied into the form.
        /// </summary>
        public void SetValues(string[] In)
        {
            DateTime dtDate = System.DateTime.Parse(In[1]);
            DateOccurred.Date = dtDate;
            // Subtracting the midnight of the same day leaves the time of day; a value at 14:30
            // gives Hours 14 and Minutes 30, shown as "14" and "30".
            System.TimeSpan time = dtDate - dtDate.Date;
            HourOccurred.Text = time.Hours.ToString("00");
            MinuteOccurred.Text = time.Minutes.ToString("00");
            tbNoofStaff.Text = In[8];
            tbMemberofPublic.Text = In[7];
        }

        /// <summary>
        /// The checks run first, but every column/value pair is still appended even when the result
        /// will be false, so callers receive the pairs either way.
        /// </summary>
        public bool GetValues()
        {
            bool bRet = true;

            // A row with ID -1 is the "<No selection>" placeholder the Fill methods add for an
            // empty selection, so an empty type or factor list fails validation; the witness list
            // is not checked here.
            ObservableCollection<ClientDisplay> ocTypes = (ObservableCollection<ClientDisplay>)(cbType.ItemsSource);
            foreach (ClientDisplay d in ocTypes)
            {
                if (d.ID == -1)
                {
                    bRet = false;
                }
            }

            ObservableCollection<ClientDisplay> ocFactors = (ObservableCollection<ClientDisplay>)(cbAutismSpecificFactor.ItemsSource);
            foreach (ClientDisplay d in ocFactors)
            {
                if (d.ID == -1)
                {
                    bRet = false;
                }
            }

            // Each column name is added immediately before its value, which keeps szCols and
            // szVals index-aligned; adding to one list without the other would shift every later
            // pair.
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentLoggedTime");
            IncidentDetails.m_IncidentDetails.szVals.Add(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

            // The stored value uses a sortable year-first format, while m_szDate below keeps the
            // day-first display form of the same moment.
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentDate");
            IncidentDetails.m_IncidentDetails.szVals.Add(DateOccurred.Date.ToString("yyyy-MM-dd ")
                + App.mp.Int32Parse(HourOccurred.Text).ToString("00") + ":"
                + App.mp.Int32Parse(MinuteOccurred.Text).ToString("00"));
            m_szDate = DateOccurred.Date.ToString("dd/MM/yyyy ")
                + App.mp.Int32Parse(HourOccurred.Text).ToString("00") + ":"
                + App.mp.Int32Parse(MinuteOccurred.Text).ToString("00");

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentMemberofPublic");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbMemberofPublic.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentNoofStaff");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbNoofStaff.Text);

            // Reporting staff, service name and duration are required and make the result false
            // when unselected, while an unselected location only stores an empty string.
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentReportingStaff");
            if (cbReportingStaff.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString());
                m_szStaff = cbReportingStaff.Items[cbReportingStaff.SelectedIndex].ToString();
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
                m_szStaff = "";
                bRet = false;
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentLocation");
            if (cbLocation.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbLocation.Items[cbLocation.SelectedIndex].ToString());
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentNameOfService");
            if (cbServiceName.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbServiceName.Items[cbServiceName.SelectedIndex].ToString());
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
                bRet = false;
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentDuration");
            if (cbDuration.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbDuration.Items[cbDuration.SelectedIndex].ToString());
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
                bRet = false;
            }
            
            // Staff count, hour and minute must all be non-empty; if any is empty the method
            // returns false whatever bRet holds.
            if (tbNoofStaff.Text != null
                && tbNoofStaff.Text.Length > 0
                && HourOccurred.Text.Length > 0
                && MinuteOccurred.Text.Length > 0)
            {
                int nHours = App.mp.Int32Parse(HourOccurred.Text);
                int nMinutes = App.mp.Int32Parse(MinuteOccurred.Text);
                // A time outside 00:00 to 23:59 returns false directly, regardless of the other
                // checks.
                if (nHours < 0 || nHours > 23
                    || nMinutes < 0 || nMinutes > 59)
                {
                    return false;
                }
                return bRet;
            }

            return false;
        }

        /// <summary>
        /// Each employee row is shown as column 1, a comma and column 2; the row whose joined text
        /// equals szItem becomes selected, and if several match the last one wins.
        /// </summary>
        public void FillEmployees(string[][] szEmployeeDetails, string szItem)
        {
            int i = 0;
            foreach (string[] item in szEmployeeDetails)
            {
                string szFullName = item[1] + ", " + item[2];
                cbReportingStaff.Items.Add(szFullName);
                if (szItem == szFullName)
                {
                    cbReportingStaff.SelectedIndex = i;
                }
                i++;
            }
        }

        /// <summary>
        /// Same display text as the other overload, but selection matches column 0 against the
        /// given number's text form.
        /// </summary>
        public void FillEmployees(string[][] szEmployeeDetails, int nDID)
        {
            int i = 0;
            foreach (string[] item in szEmployeeDetails)
            {
                string szFullName = item[1] + ", " + item[2];
                cbReportingStaff.Items.Add(szFullName);
                if (item[0] == nDID.ToString())
                {
                    cbReportingStaff.SelectedIndex = i;
                }
                i++;
            }
        }

        /// <summary>
        /// Only the client's name label is set here; a row matches when its column 0 equals szItem.
        /// The counter i is incremented but not read.
        /// </summary>
        public void FillClients(string[][] szClientDetails, string szItem)
        {
            int i = 0;
            foreach (string[] item in szClientDetails)
            {
                string szFullName = item[1];
                if (szItem == item[0])
                {
                    lblName.Text = szFullName;
                }
                else
                {
                    // With no szItem, the row whose column 1 equals Incidents.m_Name sets the
                    // label instead, and its column 2 is used to choose a service when none is
                    // selected yet.
                    if (szItem == "" && Incidents.m_Name == item[1])
                    {
                        lblName.Text = szFullName;
                        // This lookup only works if FillAreas has already filled cbServiceName;
                        // the loop does not stop at a match, so the last equal entry stays
                        // selected.
                        if (cbServiceName.SelectedIndex == -1)
                        {
                            int j = 0;
                            foreach (string szTeamDetail in cbServiceName.Items)
                            {
                                if (szTeamDetail == item[2])
                                {
                                    cbServiceName.SelectedIndex = j;
                                    // For one particular customer setting the service area is also
                                    // locked once a service has been chosen this way.
                                    if (App.m_szCustomer == "Obvivo")
                                    {
                                        Pad3.IsEnabled = false;
                                    }
                                }
                                j++;
                            }
                        }
                    }
                }
                i++;
            }
        }
        /// <summary>
        /// FillAreas, FillLocations and FillDuration all add column 1 of each row and select the
        /// row whose column 1 equals szItem; items are appended, so calling one twice duplicates
        /// its entries.
        /// </summary>
        public void FillAreas(string[][] szAreasDetails, string szItem)
        {
            int i = 0;
            foreach (string[] item in szAreasDetails)
            {
                cbServiceName.Items.Add(item[1]);
                if (szItem == item[1])
                {
                    cbServiceName.SelectedIndex = i;
                }
                i++;
            }
        }
        public void FillLocations(string[][] szLocationsDetails, string szItem)
        {
            int i = 0;
            foreach (string[] item in szLocationsDetails)
            {
                cbLocation.Items.Add(item[1]);
                if (szItem == item[1])
                {
                    cbLocation.SelectedIndex = i;
                }
                i++;
            }
        }
        public void FillDuration(string[][] szDurationDetails, string szItem)
        {
            int i = 0;
            foreach (string[] item in szDurationDetails)
            {
                cbDuration.Items.Add(item[1]);
                if (szItem == item[1])
                {
                    cbDuration.SelectedIndex = i;
                }
                i++;
            }
        }

        /// <summary>
        /// The stored full list is passed to the selection page, so FillEmployeesWitnesses must
        /// have run first or a null list is passed.
        /// </summary>
        private void Witness_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new SelectMultiple(this.szWitnessesFull, cbWitnesses, 1));
        }

        /// <summary>
        /// Builds one display row per selected entry, looking its name up in the full list by
        /// matching full column 0 to selected column 1.
        /// </summary>
        public void FillEmployeesWitnesses(string[][] szFull, string[][] szSelected)
        {
            szWitnessesFull = szFull;
            szWitnessesSelected = szSelected;

            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();

            DataTemplate dt = new DataTemplate(typeof(CustomCell));
            // When szFull is null the list's ItemsSource and template are left unchanged.
            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                        {
                            // Names join columns 1 and 2 with a comma; if no full row matches, the
                            // row keeps its default name but still gets the ID.
                            cd.Name = szFull[j][1] + ", " + szFull[j][2];
                        }
                    }
                    // The ID comes from the selected row rather than the matched full row, so it
                    // is set even when the lookup fails.
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    oc.Add(cd);
                }
                // An empty selection yields a single "<No selection>" row with ID -1, which the ID
                // > 0 filters elsewhere skip.
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                cbWitnesses.ItemsSource = oc;
                cbWitnesses.ItemTemplate = dt;
            }
        }

        private void Incident_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new SelectMultiple(this.szTypesFull, cbType, 0));
        }

        /// <summary>
        /// Works like FillEmployeesWitnesses, except the display name is column 1 alone.
        /// </summary>
        public void FillIncidentType(string[][] szFull, string[][] szSelected)
        {
            szTypesFull = szFull;
            szTypesSelected = szSelected;

            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();

            DataTemplate dt = new DataTemplate(typeof(CustomCell));
            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                        {
                            cd.Name = szFull[j][1];
                        }
                    }
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    oc.Add(cd);
                }
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                cbType.ItemsSource = oc;
                cbType.ItemTemplate = dt;
            }
        }

        private void AutismSpecificFactor_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new SelectMultiple(this.szAutismSpecificFactorFull, cbAutismSpecificFactor, 0));
        }

        /// <summary>
        /// Same construction as FillIncidentType, applied to the autism specific factor list.
        /// </summary>
        public void FillAutismSpecificFactorXRef(string[][] szFull, string[][] szSelected)
        {
            szAutismSpecificFactorFull = szFull;
            szAutismSpecificFactorSelected = szSelected;

            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();

            DataTemplate dt = new DataTemplate(typeof(CustomCell));
            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                        {
                            cd.Name = szFull[j][1];
                        }
                    }
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    oc.Add(cd);
                }
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                cbAutismSpecificFactor.ItemsSource = oc;
                cbAutismSpecificFactor.ItemTemplate = dt;
            }
        }

        /// <summary>
        /// The page is popped only when SaveData reports success, so a failed save leaves the user
        /// on the form.
        /// </summary>
        private void Save_Tapped(Object sender, EventArgs e)
        {
            if (IncidentDetails.m_IncidentDetails.SaveData() == true)
            {
                this.Navigation.PopAsync();
            }
        }

        private void Cancel_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PopAsync();
        }

        /// <summary>
        /// Returns one row per selected type holding the type name and the given ID as text.
        /// </summary>
        public string[][] GetProblems(int nID)
        {
            ObservableCollection<ClientDisplay> oc = (ObservableCollection<ClientDisplay>)(cbType.ItemsSource);
            // The array is sized to every list row but only rows with ID > 0 are filled in order,
            // so unused trailing slots stay null; a list holding just the placeholder gives an
            // array of one null entry.
            int nCount = oc.Count;
            string[][] szTypes = new string[nCount][];
            int i = 0;
            foreach (ClientDisplay cd in oc)
            {
                if (cd.ID > 0)
                {
                    szTypes[i] = new string[2];
                    szTypes[i][0] = cd.Name;
                    szTypes[i][1] = nID.ToString();
                    i++;
                }
            }
            return szTypes;
        }

        /// <summary>
        /// Unlike GetProblems, each row stores the witness ID rather than the name, paired with the
        /// given ID; trailing slots stay null in the same way.
        /// </summary>
        public string[][] GetWitnesses(int nID)
        {
            ObservableCollection<ClientDisplay> oc = (ObservableCollection<ClientDisplay>)(cbWitnesses.ItemsSource);
            int nCount = oc.Count;
            string[][] szWitnesses = new string[nCount][];
            int i = 0;
            foreach (ClientDisplay cd in oc)
            {
                if (cd.ID > 0)
                {
                    szWitnesses[i] = new string[2];
                    szWitnesses[i][0] = cd.ID.ToString();
                    szWitnesses[i][1] = nID.ToString();
                    i++;
                }
            }
            return szWitnesses;
        }

        /// <summary>
        /// Produces one segment per selected witness, type and factor, each made of a ":::"
        /// separator, a numeric code, "szSQL=" and an encrypted payload; with nothing selected the
        /// result is an empty string.
        /// </summary>
        public string OfflineData()
        {
            string szOffline = "";
            ObservableCollection<ClientDisplay> oc;

            oc = (ObservableCollection<ClientDisplay>)(cbWitnesses.ItemsSource);
            foreach (ClientDisplay cd in oc)
            {
                if (cd.ID > 0)
                {
                    string szUpdate = "";
                    // The payload is a list of "key:::value;;;" pairs; the "%%%" value is written
                    // literally here and filled in by whatever reads the string.
                    szUpdate += "WitnessesRefId:::" + cd.ID.ToString() + ";;;";
                    szUpdate += "WitnessesNameId:::%%%;;;";
                    // Two witnesses with IDs 4 and 9 add two segments with this code, one per
                    // encrypted payload.
                    szOffline += ":::60091szSQL=" + App.Encrypt(szUpdate);
                }
            }

            oc = (ObservableCollection<ClientDisplay>)(cbType.ItemsSource);
            foreach (ClientDisplay cd in oc)
            {
                if (cd.ID > 0)
                {
                    string szUpdate = "";
                    szUpdate += "IncidentTypeRefId:::" + cd.ID.ToString() + ";;;";
                    szUpdate += "IncidentTypeNameId:::%%%;;;";
                    szOffline += ":::60093szSQL=" + App.Encrypt(szUpdate);
                }
            }

            oc = (ObservableCollection<ClientDisplay>)(cbAutismSpecificFactor.ItemsSource);
            foreach (ClientDisplay cd in oc)
            {
                if (cd.ID > 0)
                {
                    string szUpdate = "";
                    szUpdate += "AutismSpecificFactorXRefRefId:::" + cd.ID.ToString() + ";;;";
                    szUpdate += "AutismSpecificFactorXRefNameId:::%%%;;;";
                    szOffline += ":::60104szSQL=" + App.Encrypt(szUpdate);
                }
            }

            return szOffline;
        }

        /// <summary>
        /// Each of these three handlers returns true whatever string it receives.
        /// </summary>
        public bool HandleSave60091(string szIn)
        {
            return true;
        }
        public bool HandleSave60093(string szIn)
        {
            return true;
        }
        public bool HandleSave60104(string szIn)
        {
            return true;
        }

        /// <summary>
        /// Sign, follow-up and comments open their own pages; all three buttons start disabled on a
        /// new incident.
        /// </summary>
        private void Sign_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new Signing());
        }

        private void FollowUp_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new FollowUps());
        }

        private void Comments_Tapped(Object sender, EventArgs e)
        {
            this.Navigation.PushAsync(new WitnessComments());
        }
    }
}
