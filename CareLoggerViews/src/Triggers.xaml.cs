/*
 * A Xamarin.Forms page that shows two lists of selected items and two free-text detail fields, and
 * feeds them into the shared IncidentDetails instance. The Fill methods build each list from a
 * full lookup table and a selection table. GetValues and OfflineData then read those lists back:
 * GetValues appends column/value pairs and validates them, while OfflineData builds encrypted
 * offline records. IncidentDetails.m_nID decides whether the page opens editable or read-only. The
 * lists must be filled before GetValues or OfflineData run, because both loop over each list's
 * ItemsSource.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Essentials;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Triggers : ContentPage
    {
        /// <summary>
        /// Set to the most recently constructed instance, so other code can reach the live page
        /// through this static field.
        /// </summary>
        public static Triggers m_Triggers;

        /// <summary>
        /// Each row holds an id at index 0 and a display name at index 1. Tapping a list passes
        /// this table to SelectMultiple.
        /// </summary>
        private string[][] szTriggerAntecedentFull;
        private string[][] szDeescalationTechniquesFull;
        private string[][] szTriggerAntecedentSelected;
        private string[][] szDeescalationTechniquesSelected;

        public Triggers()
        {
            m_Triggers = this;

            InitializeComponent();

            // With an ID of -1 the panel is editable and Comments, Sign and Follow-up are
            // disabled. Any other ID makes the panel read-only and disables Save.
            if (IncidentDetails.m_nID == -1)
            {
                mainPanel.IsEnabled = true;
                btnComments.IsEnabled = false;
                btnSign.IsEnabled = false;
                btnFollowUp.IsEnabled = false;
            }
            else
            {
                mainPanel.IsEnabled = false;
                btnSave.IsEnabled = false;
            }

            // Disable left arrow
            NavigationPage.SetHasBackButton(this, false);

            BrandPage();
        }
        /// <summary>
        /// Applies App.mp's background and text hex colours to all five buttons.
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
        /// In must have at least 14 elements, because the two detail texts are read from indexes 12
        /// and 13.
        /// </summary>
        public void SetValues(string[] In)
        {
            tbAntecedentDetails.Text = In[12];
            tbDeescalationDetails.Text = In[13];
        }
        /// <summary>
        /// Returns false if either list still holds the ID -1 placeholder or either detail text is
        /// null or empty. The four column/value pairs are appended whatever the outcome, so a
        /// second call appends them again. The two agreed-practice columns are always written as
        /// "No" and an empty string.
        /// </summary>
        public bool GetValues()
        {
            bool bRet = true;

            // If the matching Fill method has not set ItemsSource yet, this foreach throws.
            foreach (ClientDisplay c in cbTriggerAntecedent.ItemsSource)
            {
                if (c.ID == -1)
                    bRet = false;
            }

            foreach (ClientDisplay c in cbDeescalationTechniques.ItemsSource)
            {
                if (c.ID == -1)
                    bRet = false;
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentAntecedentDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbAntecedentDetails.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentDeescalationDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbDeescalationDetails.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentTriggerAgreedPractice");
            IncidentDetails.m_IncidentDetails.szVals.Add("No");

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentTriggerAgreedPracticeReasons");
            IncidentDetails.m_IncidentDetails.szVals.Add("");

            // The text checks run only after the values are appended, so an invalid page has still
            // added its four pairs.
            if (tbDeescalationDetails.Text != null && tbDeescalationDetails.Text.Length > 0
                && tbAntecedentDetails.Text != null && tbAntecedentDetails.Text.Length > 0)
                return bRet;
            else
                return false;
        }
        private void TriggerAntecedent_Tapped(object sender, EventArgs e)
        {
            // SelectMultiple receives the full table and this list view.
            Navigation.PushAsync(new SelectMultiple(szTriggerAntecedentFull, cbTriggerAntecedent, 0));
        }
        private void DeescalationTechniques_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SelectMultiple(szDeescalationTechniquesFull, cbDeescalationTechniques, 0));
        }
        /// <summary>
        /// For each selected row, the name comes from matching szSelected[i][1] against each full
        /// row's index 0. If several rows match, the last one wins, and with no match Name is left
        /// unset. For example, full [["3","Noise"]] and selected [["x","3"]] give one entry with
        /// Name "Noise" and ID 3. A null szFull leaves the list's ItemsSource unchanged.
        /// </summary>
        public void FillTriggerAntecedentXRef(string[][] szFull, string[][] szSelected)
        {
            szTriggerAntecedentFull = szFull;
            szTriggerAntecedentSelected = szSelected;

            ObservableCollection<ClientDisplay> Entries = new ObservableCollection<ClientDisplay>();
            var datatemplate = new DataTemplate(typeof(CustomCell));

            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();

                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                            cd.Name = szFull[j][1];
                    }

                    // The ID comes from column 1 of the selected row, the same value used for the
                    // name lookup.
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);

                    Entries.Add(cd);
                }

                // An empty selection gets one placeholder row with ID -1. GetValues treats this
                // row as incomplete and OfflineData skips it.
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    Entries.Add(cd);
                }

                cbTriggerAntecedent.ItemsSource = Entries;
                cbTriggerAntecedent.ItemTemplate = datatemplate;
            }
        }
        /// <summary>
        /// Works like FillTriggerAntecedentXRef, but for the de-escalation list and its tables.
        /// </summary>
        public void FillDeescalationTechniquesXRef(string[][] szFull, string[][] szSelected)
        {
            szDeescalationTechniquesFull = szFull;
            szDeescalationTechniquesSelected = szSelected;

            ObservableCollection<ClientDisplay> Entries = new ObservableCollection<ClientDisplay>();
            var datatemplate = new DataTemplate(typeof(CustomCell));

            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();

                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                            cd.Name = szFull[j][1];
                    }

                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);

                    Entries.Add(cd);
                }

                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    Entries.Add(cd);
                }

                cbDeescalationTechniques.ItemsSource = Entries;
                cbDeescalationTechniques.ItemTemplate = datatemplate;
            }
        }
        /// <summary>
        /// The page closes only when the shared SaveData returns true, so a failed save leaves it
        /// open.
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e)
        {
            if (IncidentDetails.m_IncidentDetails.SaveData())
                Navigation.PopAsync();
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Each entry with an ID above 0 adds one segment: a ":::60105szSQL=" or ":::60106szSQL="
        /// prefix followed by its App.Encrypt'ed key:::value;;; text. The name field is written as
        /// fixed text rather than a real name. For example, antecedent IDs 4 and 7 give two 60105
        /// segments back to back. Placeholders add nothing, and if no list has such an entry the
        /// result is an empty string.
        /// </summary>
        public string OfflineData()
        {
            string Out = "";

            foreach (ClientDisplay c in cbTriggerAntecedent.ItemsSource)
            {
                if (c.ID > 0)
                {
                    string szR = "";

                    szR += "TriggerAntecedentXRefRefId:::" + c.ID.ToString() + ";;;";
                    szR += "TriggerAntecedentXRefNameId:::%%%;;;";

                    Out += ":::60105szSQL=" + App.Encrypt(szR);
                }
            }
            foreach (ClientDisplay c in cbDeescalationTechniques.ItemsSource)
            {
                if (c.ID > 0)
                {
                    string szR = "";

                    szR += "DeescalationTechniquesXRefRefId:::" + c.ID.ToString() + ";;;";
                    szR += "DeescalationTechniquesXRefNameId:::%%%;;;";

                    Out += ":::60106szSQL=" + App.Encrypt(szR);
                }
            }

            return Out;
        }
        public bool HandleSave60105(string szIn)
        {
            return true;
        }

        public bool HandleSave60106(string szIn)
        {
            return true;
        }
        /// <summary>
        /// The constructor disables this button, like Follow-up and Comments, when m_nID is -1.
        /// </summary>
        private void Sign_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Signing());
        }
        private void FollowUp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FollowUps());
        }
        private void Comments_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WitnessComments());
        }
        /// <summary>
        /// The row template for both lists, showing each entry's bound Name in a black label.
        /// </summary>
        class CustomCell : ViewCell
        {
            public CustomCell()
            {
                var lblCategory = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center };
                lblCategory.SetBinding(Label.TextProperty, "Name");

                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        lblCategory,
                    }
                };
            }
        }
    }
}
