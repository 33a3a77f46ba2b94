/*
 * Lets staff enter a fluid reading for one record ID and send it, with the current time and the
 * encrypted last user name, to the server function AndroidSaveFluid. The constructor stores the ID
 * and offline flag before InitializeComponent, and BrandPage then colours both buttons. HandleSave
 * is passed as the reply callback and shows a success alert when the reply starts with "OK".
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Fluids : ContentPage
    {
        bool m_bOffline;
        string m_szID = "";

        public Fluids(string szID, string szSite, bool bOffline)
        {
            m_szID = szID;
            m_bOffline = bOffline;
            InitializeComponent();
            lblSite.Text = szSite;
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        public bool HandleSave(string szIn)
        {
            // A reply shorter than two characters skips Substring and gets the failure alert,
            // while a reply such as "OK;1" counts as saved.
            if (szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
                DisplayAlert("Fluid", "Record Saved Successfully", "OK");
            else
                DisplayAlert("Fluid", "Record Not Saved - Please try again", "OK");
            // The result is true whichever alert was shown.
            return true;
        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {
            App.mp.CallServerFunctionRetryOff(this, "AndroidSaveFluid?nID=" + m_szID + "&Reading=" + tbAmount.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
    }
}
