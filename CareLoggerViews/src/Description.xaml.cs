/*
 * Shows and edits the events description of an incident, and lets the user move on to comments,
 * signing and follow-ups. The constructor stores the page in a static field and enables controls
 * according to IncidentDetails.m_nID. GetValues hands the description text to
 * IncidentDetails.m_IncidentDetails as a column/value pair. Save asks that object to persist its
 * data.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Description : ContentPage
    {        
        /// <summary>
        /// Each constructor call overwrites this, so it holds the most recently built page.
        /// </summary>
        public static Description m_Description = null;
        public static string m_szDescription = "";

        public Description()
        {
            InitializeComponent();

            m_Description = this;
            

            // When m_nID is -1, only Pad35 and Save are usable. For any other ID, Pad35 and Save
            // are disabled and the comment, sign and follow-up buttons stay enabled.
            if (IncidentDetails.m_nID == -1)
            {
                Pad35.IsEnabled = true;

                btnComments.IsEnabled = false;
                btnSign.IsEnabled = false;
                btnFollowUp.IsEnabled = false;
            }
            else
            {
                Pad35.IsEnabled = false;
           
                btnSave.IsEnabled = false;
            }
            
            
            NavigationPage.SetHasBackButton(this, false);

            BrandPage();

        }
        public void BrandPage()
        {
            // Both colours are hex strings read from App.mp and applied alike to all five buttons.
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
        public String GetDescription()
        {
            return tbEventsDescription.Text;
        }
        public void SetValues(string[] In)
        {
            // Only In[0] is read, so an empty array throws IndexOutOfRangeException.
            tbEventsDescription.Text = In[0];
        }

        public Boolean GetValues()
        {
            // The column and its value are added together so the two lists stay index-aligned.
            // Each call appends again, even when the text is empty.
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentEventsDescription");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbEventsDescription.Text);
            m_szDescription = tbEventsDescription.Text;

            if ((tbEventsDescription.Text != null) && (tbEventsDescription.Text.Length > 0))
                return true;
            return false;
        }


        private void Save_Tapped(object sender, EventArgs e)
        {
            
            // If SaveData returns false, the page stays open.
            if (IncidentDetails.m_IncidentDetails.SaveData())
            {
                // save is successful, go back
                Navigation.PopAsync();
            }
            
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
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

    }
}
