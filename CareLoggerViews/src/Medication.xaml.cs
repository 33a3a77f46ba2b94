/*
 * Shows and edits an incident's medication section: a medication-error toggle with details and a
 * PRN toggle with details. The constructor stores the instance in a static field so other code can
 * reach it, fill it from a row array with SetValues, and collect its entries with GetValues, which
 * appends column/value pairs to IncidentDetails' lists. Save defers to IncidentDetails.SaveData
 * and leaves the page only when that succeeds; the remaining buttons push the signing, follow-up
 * and comments pages.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Medication : ContentPage
    {
        /// <summary>
        /// Holds the most recently constructed page; each new Medication replaces it.
        /// </summary>
        public static Medication m_Medication;
        
        public Medication()
        {
            InitializeComponent();
            m_Medication = this;
            // An ID of -1 makes the panel editable with only save allowed; any other ID locks the
            // panel and disables save, leaving comments, sign and follow-up enabled.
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
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        public void BrandPage()
        {
            // Both colours come from hex strings on App.mp, so each must be a format Color.FromHex
            // accepts.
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
        /// Reads indices 29 to 32, so the array needs at least 33 entries; only the exact string
        /// "1" turns a toggle on, and any other value, including null, turns it off.
        /// </summary>
        public void SetValues(string[] In)
        {
            tbMedicationErrorDetails.Text = In[30];
            tbPRNDetails.Text = In[32];
            if (In[29] == "1")
            {
                cbMedicationError.IsToggled = true;
            }
            else
            {
                cbMedicationError.IsToggled = false;
            }
            if (In[31] == "1")
            {
                cbPRN.IsToggled = true;
            }
            else
            {
                cbPRN.IsToggled = false;
            }
        }

        public bool GetValues()
        {
            // Every column name is followed by exactly one value, keeping szCols and szVals
            // aligned by index; the toggles are written as "1" or "0".
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentMedicationError");
            if(cbMedicationError.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentMedicationErrorDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbMedicationErrorDetails.Text);
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentMedicationPRN");
            if (cbPRN.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentMedicationPRNDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbPRNDetails.Text);
            return true;
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            // If SaveData returns false the page stays open with its entries intact.
            if (IncidentDetails.m_IncidentDetails.SaveData())
            {
                Navigation.PopAsync();
            }
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Sign_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Signing());
        }

        void FollowUp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FollowUps());
        }

        void Comments_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WitnessComments());
        }
    }
}
