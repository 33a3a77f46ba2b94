/*
 * Gates the settings page behind a PIN. The constructor brands the label and buttons from App.mp
 * and hides the back arrow. Login compares the typed PIN with App.mp.m_szPIN and either opens
 * settings or alerts and returns to the previous page.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PIN : ContentPage
    {
        public PIN()
        {
            InitializeComponent();

            BrandPage();

            // Hiding the back arrow leaves btnBack or a failed PIN as the only ways off this page.
            NavigationPage.SetHasBackButton(this, false);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Login_Tapped(object sender, EventArgs e)
        {
            // The returned task is not awaited, so this handler returns before the alert or
            // navigation completes.
            LoginTapped();
        }

        async System.Threading.Tasks.Task LoginTapped()
        {
            string szPIN = "";
            // A null Text is treated as an empty string.
            if (tbPIN.Text != null)
            {
                szPIN = tbPIN.Text;
            }
            else
            {
                szPIN = "";
            }

            // An exact ordinal string match, so surrounding spaces make the PIN fail.
            if (App.mp.m_szPIN == szPIN)
            {
                await Navigation.PushAsync(new settings());
            }
            else
            {
                await DisplayAlert("PIN Authority", "PIN incorrect", "OK");
                // After the alert is dismissed, the page is popped, so a wrong PIN allows no retry
                // here.
                await Navigation.PopAsync();
            }
        }
    }
}
