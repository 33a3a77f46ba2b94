/*
 * Shows the care menu for one client site and opens the detail page for whichever feature button
 * is tapped. The constructor stores the ID and site, applies branding through BrandPage, then
 * enables, disables, hides or moves buttons from the logged-in user's permission levels, the web
 * service version and the customer name. Each tap handler pushes a new page, passing on the stored
 * ID, site and, for most pages, the offline flag. The offline flag must be set before BrandPage
 * runs, because BrandPage reads it. Later steps in the constructor only turn buttons off or hide
 * them, apart from the attachments button, so a button that one check disables stays disabled.
 */
using System;
using Rg.Plugins.Popup.Services;

using Xamarin.Forms;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;

using Plugin.Media;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carepage : ContentPage
    {
        /// <summary>
        /// Static, so every instance shares one value. Each constructor overwrites it, and the tap
        /// handlers read it when they pass it to child pages.
        /// </summary>
        public static bool m_bOffline;
        /// <summary>
        /// Most child pages take this as their first argument. The attachments page takes it
        /// second.
        /// </summary>
        string m_szID = "";
        string m_szSite = "";

        public carepage (string szID,string szSite,bool bOffline)
		{
            // The XAML buttons and labels are created here, so none of the code below can touch
            // them until this has run.
            InitializeComponent ();
            m_szID = szID;
            m_szSite = szSite;
            lblClient.Text = szSite;
            // Assigned before BrandPage, because BrandPage reads it to disable Report and Care
            // Tasks when offline.
            m_bOffline = bOffline;
            BrandPage();

            
            // Evaluations works as a level, read from the first user row. Below 2 disables the
            // seven recording buttons, and 0 also disables Report. For example, a value of 1
            // leaves only Report usable among these.
            if (login.UserRows[0].Evaluations < 2)
            {
                btnNotes.IsEnabled = false;
                btnIncidents.IsEnabled = false;
                btnMedication.IsEnabled = false;
                btnReadings.IsEnabled = false;
                btnCareTasks.IsEnabled = false;
                btnAccident.IsEnabled = false;
                btnFluids.IsEnabled = false;

            }
            if (login.UserRows[0].Evaluations == 0)
            {
                btnReport.IsEnabled = false;

            }
            
            

            // Two separate checks apply to Life Story. A SocialCare value of 0 disables it, and a
            // service version below 1008 hides it whatever the permission is. For example, version
            // "1007" hides the button.
            if (login.UserRows[0].SocialCare == 0)
            {
                btnLifeStory.IsEnabled = false;
            }
            if (App.mp.Int32Parse(App.m_szServiceVer) < 1008)
            {
                btnLifeStory.IsVisible = false;
            }

            // Body Map follows the same pattern with its own permission flag and a minimum service
            // version of 1009.
            if (login.UserRows[0].BodyMap == 0)
            {
                btnBodyMap.IsEnabled = false;
            }
            if (App.mp.Int32Parse(App.m_szServiceVer) < 1009) 
            {
                btnBodyMap.IsVisible = false;
            }

            // When this setting is 0, Incidents is hidden, even if the Evaluations level left it
            // enabled.
            if(App.mp.m_nCLIncidents == 0)
            {
                btnIncidents.IsVisible = false;
            }

            // The attachments button is shown and enabled only for two named customers. For every
            // other customer it is hidden and disabled. Under the customer check further down, the
            // Risk Assessments handler opens the attachments page instead.
            if ((App.m_szCustomer == "MELDAREL Care") || (App.m_szCustomer == "Helping Hands Healing Hooves"))
            {
                btnRAAttachments.IsVisible = true;
                btnRAAttachments.IsEnabled = true;

            }
            else
            {
                btnRAAttachments.IsVisible = false;
                btnRAAttachments.IsEnabled = false;
            }

            // Health and risk assessments each need level 2 or above. Level 1 leaves the button
            // visible but disabled.
            if (login.UserRows[0].HealthAssessments < 2)
            {
                btnHealthAssessments.IsEnabled = false;
            }

            if (login.UserRows[0].RiskAssessments < 2)
            {
                btnRiskAssessments.IsEnabled = false;
            }

            // For this customer, buttons hidden here stay hidden whatever the permission checks
            // above decided. Any button still left on the grid keeps its earlier enabled state.
            if (App.m_szCustomer == "Obvivo")
            {
                btnMedication.IsVisible = false;
                btnReadings.IsVisible = false;
                btnCareTasks.IsVisible = false;
                btnAccident.IsVisible = false;
                btnFluids.IsVisible = false;
                btnHealthAssessments.IsVisible = false;
                btnLifeStory.IsVisible = false;

                // Obvivo drops seven feature buttons so Risk Assessments and Incidents move up
                // into row 3, beside Life Story's old slot. Children.Add with (column,row) sets
                // the position, so the button must be removed first or it would be added twice.
                MainGrid.Children.Remove(btnMedication);
                MainGrid.Children.Remove(btnReadings);
                MainGrid.Children.Remove(btnCareTasks);
                MainGrid.Children.Remove(btnAccident);
                MainGrid.Children.Remove(btnFluids);
                MainGrid.Children.Remove(btnHealthAssessments);
                MainGrid.Children.Remove(btnLifeStory);
                MainGrid.Children.Remove(btnRiskAssessments);
                MainGrid.Children.Add(btnRiskAssessments, 1, 3);
                MainGrid.Children.Remove(btnIncidents);
                MainGrid.Children.Add(btnIncidents,0, 3);





            }



            // Without a back button, this page is left through the Cancel button, which pops it
            // off the stack.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            
        }

        /// <summary>
        /// Every button gets the same background and text colours, parsed as hex strings from
        /// App.mp. When offline, it disables Report and Care Tasks. It never re-enables a button,
        /// so calling it again cannot undo a restriction.
        /// </summary>
        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;
            btnNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnNotes.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnLifeStory.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLifeStory.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBodyMap.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBodyMap.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReport.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnIncidents.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnIncidents.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnMedication.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnMedication.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnReadings.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReadings.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCareTasks.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCareTasks.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAccident.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAccident.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnHealthAssessments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnHealthAssessments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnRiskAssessments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRiskAssessments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnRAAttachments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnRAAttachments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnFluids.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFluids.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
            if (m_bOffline)
            {
                btnReport.IsEnabled = false;
                btnCareTasks.IsEnabled = false;
            }


        }


        /// <summary>
        /// Needs a service version above 1012, so 1013 or higher. At 1012 or below, only the alert
        /// is shown. PushAsync is not awaited, so the handler returns at once.
        /// </summary>
        void Notes_Tapped(System.Object sender, System.EventArgs e)
        {

            if (App.mp.Int32Parse(App.m_szServiceVer) > 1012)
            {
                Navigation.PushAsync(new carenotes(m_szID, m_szSite, m_bOffline));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }

        }

        /// <summary>
        /// Life Story and Body Map are given no offline flag. Whether they can be reached at all is
        /// decided in the constructor.
        /// </summary>
        void LifeStory_Tapped(System.Object sender, System.EventArgs e)
        {

            Navigation.PushAsync(new lifestory(m_szID, m_szSite));


        }

        void BodyMap_Tapped(System.Object sender, System.EventArgs e)
        {

            Navigation.PushAsync(new bodymap(m_szID, m_szSite));


        }


        /// <summary>
        /// Reports need a service version above 1025, so 1026 or higher. Even then, the offline
        /// branding step may already have disabled the button.
        /// </summary>
        void Reports_Tapped(System.Object sender, System.EventArgs e)
        {
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1025)
            {
                Navigation.PushAsync(new carereportsmain(m_szID, m_szSite, m_bOffline));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }

        }


        /// <summary>
        /// Pops this page, taking the user back to the page that pushed it.
        /// </summary>
        void Cancel_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void btnIncidents_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Incidents(m_szID, m_szSite, m_bOffline));
        }

        private void btnMedication_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Medications(m_szID, m_szSite, m_bOffline));
        }

        private void btnReadings_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Readings(m_szID, m_szSite, m_bOffline));
        }

        private void btnCareTasks_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new CareTasks(m_szID, m_szSite, m_bOffline));
        }

        private void btnAccident_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Accidents(m_szID, m_szSite, m_bOffline));
        }

        /// <summary>
        /// Health assessments reuse the risk assessment list page. The final argument is 1 here and
        /// 0 in the Risk Assessments handler.
        /// </summary>
        private void btnHealthAssessments_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new RiskAssessmentList(m_szID, m_szSite, m_bOffline,1));
        }

        private void btnRiskAssessments_Clicked(object sender, EventArgs e)
        {

            // For Obvivo the Risk Assessments button opens the attachments page instead, since
            // the separate Risk Attachments button is hidden for that customer. Note raattachments
            // takes the site before the ID, the reverse of the other pages.
            if (App.m_szCustomer == "Obvivo")
            {
                Navigation.PushAsync(new raattachments(m_szSite, m_szID, m_bOffline));
            }
            else
            {
                Navigation.PushAsync(new RiskAssessmentList(m_szID, m_szSite, m_bOffline,0));
            }
        }

        private void btnFluids_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Fluids(m_szID, m_szSite, m_bOffline));
        }

        /// <summary>
        /// Shows the same alert and returns true whatever failure is passed in. The fd argument is
        /// not read.
        /// </summary>
        public bool HandleFail(FailData fd)
        {

            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// Opens the same page the Risk Assessments handler opens for its special customer, with
        /// the site passed before the ID.
        /// </summary>
        private void btnRAAttachments_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new raattachments(m_szSite, m_szID, m_bOffline));
        }
    }
}
