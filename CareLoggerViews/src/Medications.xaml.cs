/*
 * Shows a site's medications in a picker and lists every field of the chosen medication row in a
 * notes label. The constructor passes HandleReturn and HandleFail as callbacks to
 * App.mp.CallServerFunctionRetryOff. HandleReturn fills the picker from szMedicationRows and calls
 * SelectItem. Choosing a medication stores its name in Application.Current.Properties and calls
 * SelectItem again to refresh the notes.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Pages;

using PCLCrypto;
using static PCLCrypto.WinRTCrypto;


using Plugin.Media;
using Plugin.Media.Abstractions;

using Rg.Plugins.Popup.Extensions;

using Xamarin.Essentials;

namespace Care_Logger.Views
{
	// Learn more about making custom code visible in the Xamarin.Forms previewer
	// by visiting https://aka.ms/xamarinforms-previewer
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Medications : ContentPage
    {
        private string m_szSite = "";
        private string m_szID = "";
        bool m_bOffline;
        /// <summary>
        /// Row i backs picker item i, and each row's first element is the displayed name; it stays
        /// null until HandleReturn receives data.
        /// </summary>
        String[][] szMedicationRows;

        public Medications ( string szID , string szSite , bool bOffline)
        {
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;


            // The XAML controls used below are only created here, so this call must come before
            // they are touched.
            InitializeComponent ();


            lblSite.Text = szSite;

            // The "Medication"+szID string and the offline flag go to the server helper along with
            // both callbacks.
            App.mp.CallServerFunctionRetryOff(this, "WindowsCEMedication?nID="+szID, this.HandleReturn, this.HandleFail, true, "Medication"+szID, m_bOffline);

            NavigationPage.SetHasBackButton(this, false);

            BrandPage();


        }
        public void BrandPage()
        {
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        public bool HandleReturn(string szIn)
        {

            // A null reply leaves the picker empty and szMedicationRows null.
            if (szIn == null)
            {//You are offline so just go ahead
                return true;
            }

            szMedicationRows = App.mp.getReturnedRows(szIn);
            // Clearing first keeps picker indices aligned with szMedicationRows when data arrives
            // again.
            cbMedications.Items.Clear();

            foreach (String[] row in szMedicationRows)
            {
                cbMedications.Items.Add(row[0]);
            }
            SelectItem();

            return true;
        }

        private void SelectItem()
        {
            int i = 0;
            string szSelected = "";
            if (Application.Current.Properties.ContainsKey("Medications"))
            {
                szSelected = Application.Current.Properties["Medications"] as string;
            }
            // If several rows share the saved name, the last one wins, e.g. rows A, B, A with A
            // saved selects index 2.
            foreach (String[] row in szMedicationRows)
            {
                if (szSelected == row[0])
                {
                    // Picker only raises SelectedIndexChanged when the index actually changes, so
                    // the handler's repeat call to SelectItem ends here.
                    cbMedications.SelectedIndex = i;
                    String txt = "";
                    foreach (String s in row)
                    {
                        txt = txt + s + "\r\n";
                    }

                    lblNotes.Text = txt;
                }
                i++;
            }

            // With no saved name or no match, the first row is chosen and its name becomes the
            // saved one through the change handler.
            if ( (cbMedications.Items.Count > 0)&& (cbMedications.SelectedIndex < 0))
            {
                cbMedications.SelectedIndex = 0;
                String txt = "";
                foreach (String s in szMedicationRows[0])
                {
                    txt = txt + s + "\r\n";
                }

                lblNotes.Text = txt;
            }

        }

        private void cbMedications_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (cbMedications.SelectedIndex >= 0)
            {
                Application.Current.Properties["Medications"] = szMedicationRows[cbMedications.SelectedIndex][0];
                SelectItem();
            }
        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            // This is the page's only exit, because the constructor hides the navigation back
            // button.
            Navigation.PopAsync();
        }
    }

    [XamlCompilation(XamlCompilationOptions.Compile)]
    internal class MyButton : Button
    {
        public String szTag = "";
        public String szType = "";
        public Object obj;
    }
}
