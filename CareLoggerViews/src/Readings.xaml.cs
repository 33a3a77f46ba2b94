/*
 * Shows a client's latest readings and saves new ones. The constructor asks the server for the
 * latest readings of the given ID, and HandleReturn splits each reading into the page's text
 * boxes. Each save button rebuilds one reading from its boxes and sends it with the stored ID, the
 * local time and the encoded last user; HandleSave reports the reply. The ID and offline flag
 * stored by the constructor are shared by every later call.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.NetworkInformation;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Readings : ContentPage
    {
        /// <summary>
        /// Passed unchanged to every server call, both the initial load and each save.
        /// </summary>
        bool m_bOffline;
        string[][] szReadingRows;
        string m_szSite = "";
        string m_szID = "";

        public Readings (string szID,string szSite,bool bOffline)
		{
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;

            // InitializeComponent runs before the load call so the named controls exist when
            // HandleReturn writes to them.
            InitializeComponent ();
            App.mp.CallServerFunctionRetryOff(this, "WindowsCELatestReadings?nID=" + szID, HandleReturn, HandleFail,true,null, m_bOffline);
            // The navigation bar's back button is hidden, leaving btnCancel as the on-page way
            // back.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }
        public void BrandPage()
        {
            // All six buttons take the same background and text colours, parsed from hex strings
            // held on App.mp.
            btnSaveBP.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSaveBP.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSaveBS.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSaveBS.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSaveP.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSaveP.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSaveT.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSaveT.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSaveW.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSaveW.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
 
        }
        /// <summary>
        /// Shows the same alert for any failure and ignores fd; it returns true whatever happened.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        // Process our return - all values in one string
        public bool HandleReturn(string szIn)
        {
            // Convert to array for easer processing
            if (szIn != null)
            {
                // Needs at least five rows, read in order as pulse, blood pressure, sugar,
                // temperature and weight, each from the first column; with fewer rows no box is
                // filled.
                szReadingRows = App.mp.getReturnedRows(szIn);
                if (szReadingRows.Length >= 5)
                {
                    P1.Text = szReadingRows[0][0];
                    // "120/80" gives BP1 "120" and BP2 "80". A value without exactly one
                    // separator, such as "37" or "1.2.3", leaves both boxes as they were.
                    string[] szField = szReadingRows[1][0].Split('/');
                    if (szField.Length==2)
                    {
                        BP1.Text = szField[0];
                        BP2.Text = szField[1];
                    }
                    // "36.6" gives "36" and "6"; the same split on '.' is used for sugar,
                    // temperature and weight.
                    szField = szReadingRows[2][0].Split('.');
                    if (szField.Length == 2)
                    {
                        BS1.Text = szField[0];
                        BS2.Text = szField[1];
                    }
                    szField = szReadingRows[3][0].Split('.');
                    if (szField.Length == 2)
                    {
                        T1.Text = szField[0];
                        T2.Text = szField[1];
                    }
                    szField = szReadingRows[4][0].Split('.');
                    if (szField.Length == 2)
                    {
                        W1.Text = szField[0];
                        W2.Text = szField[1];
                    }
                }


            }
            return true;
        }
        public bool HandleSave(string szIn)
        {
            // The length test keeps Substring from throwing on replies shorter than two
            // characters. "OK" or "OK:12" counts as saved, while "" or "ERR" does not.
            if (szIn.Length>=2 && szIn.Substring(0,2)=="OK")
            {
                DisplayAlert("Reading", "Record Saved Successfully", "OK");
            }
            else
            {
                DisplayAlert("Reading", "Record Not Saved - Please try again", "OK");
            }

            return true;
        }



        private void btnSaveBP_Clicked(object sender, EventArgs e)
        {
            // The two boxes are joined with "/", so "120" and "80" send "120/80". The time is the
            // device's local clock.
            App.mp.CallServerFunctionRetryOff(this, "AndroidSaveBP?nID=" + m_szID + "&Reading=" + BP1.Text + "/" + BP2.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        private void btnSaveBS_Clicked(object sender, EventArgs e)
        {
            // The boxes are joined with ".", so "5" and "4" send "5.4", while an empty second box
            // sends "5.".
            App.mp.CallServerFunctionRetryOff(this, "AndroidSaveSugar?nID=" + m_szID + "&Reading=" + BS1.Text + "." + BS2.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        private void btnSaveP_Clicked(object sender, EventArgs e)
        {
            // Pulse is a single box, sent as typed.
            App.mp.CallServerFunctionRetryOff(this, "AndroidSavePulse?nID=" + m_szID + "&Reading=" + P1.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        private void btnSaveT_Clicked(object sender, EventArgs e)
        {
            App.mp.CallServerFunctionRetryOff(this, "AndroidSaveTemperature?nID=" + m_szID + "&Reading=" + T1.Text + "." + T2.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        private void btnSaveW_Clicked(object sender, EventArgs e)
        {
            App.mp.CallServerFunctionRetryOff(this, "AndroidSaveWeight?nID=" + m_szID + "&Reading=" + W1.Text + "." + W2.Text + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
        }


        private void btnCancel_Clicked(object sender, EventArgs e)
        {
            // Leaves the page without sending anything.
            Navigation.PopAsync();
        }
    }
}
