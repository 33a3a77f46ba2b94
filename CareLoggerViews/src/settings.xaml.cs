/*
 * Shows the connection settings held on the shared App.mp object (server, project number, PIN,
 * timeout) and styles the page with App.mp's name and colours. Back copies the edited text back
 * onto App.mp and into the application's Properties store. Cancel leaves without saving.
 */
using System;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class settings : ContentPage
    {
        /// <summary>
        /// Set in the constructor to the most recently built instance.
        /// </summary>
        static public settings m_this;

        public settings()
        {
            InitializeComponent();
            m_this = this;

            // Runs after InitializeComponent, because the named controls it styles exist only
            // after that call.
            BrandPage();
            tbIP.Text = App.mp.m_szServer;
            tbProduct.Text = App.mp.m_nProject.ToString();
            tbPIN.Text = App.mp.m_szPIN;
            tbTimeOut.Text = App.mp.m_nTimeOut.ToString();

            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            App.SetMainPage();
            App.mp.m_szServer = tbIP.Text;
            // App.mp keeps the project and timeout as parsed integers, but Properties keeps the
            // raw box text.
            App.mp.m_nProject = App.mp.Int32Parse(tbProduct.Text);
            App.mp.m_nTimeOut = App.mp.Int32Parse(tbTimeOut.Text);
            App.mp.m_szPIN = tbPIN.Text;

            Xamarin.Forms.Application.Current.Properties["IPAddress"] = App.mp.m_szServer;
            Xamarin.Forms.Application.Current.Properties["Project"] = tbProduct.Text;
            Xamarin.Forms.Application.Current.Properties["PIN"] = tbPIN.Text;
            Xamarin.Forms.Application.Current.Properties["TimeOut"] = tbTimeOut.Text;
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        private void Cancel_Tapped(object sender, EventArgs e)
        {
            // The text boxes are not copied anywhere, so edits are discarded.
            Navigation.PopToRootAsync();
        }
    }
}
