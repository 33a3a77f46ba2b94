/*
 * Xamarin.Forms page for the intervention part of an incident record. The constructor stores the
 * instance in the static m_Intervention and makes the fields editable only when
 * IncidentDetails.m_nID is -1. SetValues fills the controls from a positional string array.
 * GetValues writes column and value pairs into the shared lists on
 * IncidentDetails.m_IncidentDetails and then checks the fields. FillInterventionTechniquesXRef
 * builds the techniques list, which the SelectMultiple page edits and which GetValues and
 * OfflineData later read. Save goes through IncidentDetails.SaveData, and Save and Cancel both pop
 * the page.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Collections.ObjectModel;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Intervention : ContentPage
    {
        /// <summary>
        /// Static handle to the most recently constructed page, set in the constructor;
        /// constructing another page replaces it.
        /// </summary>
        public static Intervention m_Intervention;

        /// <summary>
        /// Full techniques table passed to FillInterventionTechniquesXRef, where each row's [0] is
        /// matched as an ID and its [1] is used as the name; it is handed to SelectMultiple when
        /// the list is tapped.
        /// </summary>
        private string[][] szTechniquesEmployedFull;
        /// <summary>
        /// Selected technique rows, whose [1] is the ID that is looked up in the full table's [0].
        /// </summary>
        private string[][] szTechniquesEmployedSelected;

        public Intervention()
        {
            InitializeComponent();
            m_Intervention = this;

            // An ID of -1 marks a new incident: the fields are editable and only Save and Cancel
            // are active. For an existing incident the panel is read-only and Save is disabled,
            // leaving comments, signing and follow-ups.
            if (IncidentDetails.m_nID == -1)
            { 
                 // new
                mainPanel.IsEnabled = true;
                btnComments.IsEnabled = false;
                btnSign.IsEnabled = false;
                btnFollowUp.IsEnabled = false;
            }
            else
            { 
                // existing
                mainPanel.IsEnabled = false;
                btnSave.IsEnabled = false;
            }

            // Hides the navigation bar's back button; the Save and Cancel handlers pop the page
            // themselves.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        /// <summary>
        /// Applies the brand colour and text colour, held as hex strings on App.mp, to all five
        /// buttons.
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
        /// The array is positional, so it needs at least 49 entries or indexing throws. The flags
        /// at 20, 22, 25 and 46 turn a switch on only for "1"; any other value, including null,
        /// leaves it off.
        /// </summary>
        public void SetValues(string [] In)
        {

            tbInterventionDetails.Text = In[21];
            tbJustifyNonPBMProcedure.Text = In[23];
            tbContentofNonStandardIntervention.Text = In[24];
            tbJustificationforRestriction.Text = In[26];
            tbActionPoints.Text = In[27];
            tbRestrictionFutureAvoidance.Text = In[28];

            if (In[20] == "1")
            {
                cbPhysicalIntervention.IsToggled = true;
            }
            else
            {
                cbPhysicalIntervention.IsToggled = false;
            }

            if (In[22] == "1")
            {
                cbNonPBMProcedure.IsToggled = true;
            }
            else
            {
                cbNonPBMProcedure.IsToggled = false;
            }
            if (In[25] == "1")
            {
                cbRestriction.IsToggled = true;
            }
            else
            {
                cbRestriction.IsToggled = false;
            }

            if (In[46] == "1")
            {
                cbSeclusion.IsToggled = true;
            }
            else
            {
                cbSeclusion.IsToggled = false;
            }
            // Index 11 fills tbRestraintDescription, which GetValues writes back under
            // spIncidentRestraintDuration and checks as the duration.
            tbRestraintDescription.Text = In[11];
            tbRestrictionDetails.Text = In[45];
            tbSeclusionDetails.Text = In[48];
            tbInterventionJustification.Text = In[44];

        }

        /// <summary>
        /// Adds columns to szCols and values to szVals in matching order, so the nth column pairs
        /// with the nth value. Every pair is added before any check runs, so a false return still
        /// leaves all of them in the lists. The first failed rule sets message and returns false.
        /// </summary>
        public bool GetValues(ref string message)
        {
            // Each switch is stored as "1" when on and "0" when off.
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentPhysicalIntervention");
            if (cbPhysicalIntervention.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentInterventionDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbInterventionDetails.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentNonPBMProcedure");
            if (cbNonPBMProcedure.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentNonPBMProcedureJustification");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbJustifyNonPBMProcedure.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentNonStandardContent");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbContentofNonStandardIntervention.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestriction");
            if (cbRestriction.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestrictionJustification");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbJustificationforRestriction.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestrictionActionPoints");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbActionPoints.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestrictionFutureAvoidance");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbRestrictionFutureAvoidance.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestraintDuration");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbRestraintDescription.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentInterventionJustification");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbInterventionJustification.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentRestrictionDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbRestrictionDetails.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentSeclusion");
            if (cbSeclusion.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentSeclusionJustification");
            // The seclusion justification is always sent as an empty string because the page has
            // no field for it.
            IncidentDetails.m_IncidentDetails.szVals.Add("");
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentSeclusionDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbSeclusionDetails.Text);

            // If any of the four switches is on, the duration must be filled in. Both null and ""
            // fail this check, but whitespace passes because only Length is tested.
            if ((cbPhysicalIntervention.IsToggled) || (cbNonPBMProcedure.IsToggled) || (cbRestriction.IsToggled) || (cbSeclusion.IsToggled))
            {
                if (tbRestraintDescription.Text == null || tbRestraintDescription.Text.Length == 0)
                {
                    message = "If an intervention or a non-Studio 3 procedure or a restriction or a seclusion is selected, the duration must be filled in.";
                    return false;
                }
            }
            if (cbPhysicalIntervention.IsToggled)
            {
                if (tbInterventionJustification.Text == null || tbInterventionJustification.Text.Length == 0)
                {
                    message = "If an intervention is selected, the justification must be filled in.";
                    return false;
                }
            }
            // Reads the list built by FillInterventionTechniquesXRef. A single entry with ID -1 is
            // the "<No selection>" placeholder, which means no techniques were chosen.
            ObservableCollection<ClientDisplay> ocTechniques = (ObservableCollection<ClientDisplay>)cbTechniquesEmployed.ItemsSource;
            if ((cbPhysicalIntervention.IsToggled) && (ocTechniques.Count == 1) && (ocTechniques[0].ID == -1))
            {
                message = "If an intervention is selected, the techniques used must be filled in.";
                return false;
            }
            if (cbPhysicalIntervention.IsToggled)
            {
                if (tbInterventionDetails.Text == null || tbInterventionDetails.Text.Length == 0)
                {
                    message = "If an intervention is selected, the details must be filled in.";
                    return false;
                }
            }
            if (cbNonPBMProcedure.IsToggled)
            {
                if (tbJustifyNonPBMProcedure.Text == null || tbJustifyNonPBMProcedure.Text.Length == 0)
                {
                    message = "If a non-Studio 3 procedure is selected, the justification must be filled in.";
                    return false;
                }
            }
            if (cbNonPBMProcedure.IsToggled)
            {
                if (tbContentofNonStandardIntervention.Text == null || tbContentofNonStandardIntervention.Text.Length == 0)
                {
                    message = "If a non-Studio 3 procedure is selected, the content must be filled in.";
                    return false;
                }
            }
            if (cbRestriction.IsToggled)
            {
                if (tbJustificationforRestriction.Text == null || tbJustificationforRestriction.Text.Length == 0)
                {
                    message = "If a restriction is selected, the justification must be filled in.";
                    return false;
                }
            }
            if (cbRestriction.IsToggled)
            {
                if (tbRestrictionDetails.Text == null || tbRestrictionDetails.Text.Length == 0)
                {
                    message = "If a restriction is selected, the details must be filled in.";
                    return false;
                }
            }
            if (cbSeclusion.IsToggled)
            {
                if (tbSeclusionDetails.Text == null || tbSeclusionDetails.Text.Length == 0)
                {
                    message = "If a seclusion is selected, the details must be filled in.";
                    return false;
                }
            }
            // Reaching this point means every conditional rule passed. The result is true only
            // when the future-avoidance text is non-empty, and that false return leaves message
            // unchanged. For example, with all switches off and future avoidance empty, the method
            // returns false and sets no message.
            if (tbRestrictionFutureAvoidance.Text != null &&  tbRestrictionFutureAvoidance.Text.Length > 0)
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Adds one segment for each technique with a positive ID, so the -1 placeholder is
        /// skipped. Each segment is ":::60107", then "szSQL=", then the App.Encrypt output. With a
        /// null list or no qualifying IDs, the result is "".
        /// </summary>
        public String OfflineData()
        {
            String szRetVal;
            szRetVal = "";

            ObservableCollection<ClientDisplay> ocTechniques = (ObservableCollection<ClientDisplay>)cbTechniquesEmployed.ItemsSource ?? new ObservableCollection<ClientDisplay>();
            foreach (ClientDisplay t in ocTechniques)
            {
                if (t.ID > 0)
                {
                    {
                        String szSQL = "";

                        // Fields are written as name:::value and each ends with ";;;". For
                        // example, ID 12 gives
                        // "InterventionTechniquesXRefRefId:::12;;;InterventionTechniquesXRefNameId:::%%%;;;"
                        // before encryption.
                        szSQL = szSQL + "InterventionTechniquesXRefRefId:::" + t.ID.ToString() + ";;;";
                        szSQL = szSQL + "InterventionTechniquesXRefNameId:::%%%" + ";;;";
                        szRetVal = szRetVal + ":::60107" +
                        "szSQL=" + App.Encrypt(szSQL);
                    }
                }
            }
            return szRetVal;
        }
        /// <summary>
        /// Returns true whatever szIn holds.
        /// </summary>
        public bool HandleSave107(string szIn)
        {
            return true;
        }
        private void TechniquesEmployed_Tapped(System.Object sender, System.EventArgs e)
        {
            // Opens the multi-select page on the stored full table and the live list view.
            Navigation.PushAsync(new SelectMultiple(szTechniquesEmployedFull, cbTechniquesEmployed, 0));
        }
        /// <summary>
        /// Both arrays are stored first, even when szFull is null; in that case the list view is
        /// left untouched. For each selected row, the full table is searched for a row whose [0]
        /// equals the selected [1], and that row's [1] becomes the name. The last match wins, and
        /// with no match Name is left unset. For example, szFull {{"3","Guide"},{"5","Hold"}} with
        /// szSelected {{"x","5"}} gives one item with Name "Hold" and ID 5.
        /// </summary>
        public void FillInterventionTechniquesXRef(string[][] szFull, string[][] szSelected)
        {
            szTechniquesEmployedFull = szFull;
            szTechniquesEmployedSelected = szSelected;
            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();
            DataTemplate dt = new DataTemplate(typeof(CustomCell));
            if (szFull != null)
            {
                for (int nCounter = 0; nCounter < szSelected.Length; nCounter++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[nCounter][1])
                        {
                            cd.Name = szFull[j][1];
                        }
                    }
                    // The ID comes from the selected row even when no name was found, and it is
                    // parsed by App.mp.Int32Parse.
                    cd.ID = App.mp.Int32Parse(szSelected[nCounter][1]);
                    oc.Add(cd);
                }
                // An empty selection yields the single -1 placeholder that GetValues tests for and
                // OfflineData skips.
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                cbTechniquesEmployed.ItemsSource = oc;
                cbTechniquesEmployed.ItemTemplate = dt;
            }
        }

        /// <summary>
        /// Saves the whole incident through IncidentDetails and pops only when SaveData returns
        /// true; otherwise the page stays open.
        /// </summary>
        void Save_Tapped(System.Object sender, System.EventArgs e)
        {
            if ( IncidentDetails.m_IncidentDetails.SaveData() )
            {
                Navigation.PopAsync();
            }
        }
        /// <summary>
        /// Pops without saving; the page's values are not written anywhere.
        /// </summary>
        void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Signing, follow-ups and comments each push a new page; their buttons are enabled only
        /// for existing incidents.
        /// </summary>
        private void Sign_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new Signing());
        }
        private void FollowUp_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new FollowUps());
        }
        private void Comments_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new WitnessComments());
        }
    }
}
