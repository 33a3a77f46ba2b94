/*
 * Shows a menu of care report options for one client site, styled in the app's brand colours, and
 * opens either a report page or a care plan attachment. The report buttons check the web service
 * version, then push a carereports page with the stored ID, the site and a per-button mode number.
 * The attachment path sends a CarePlanAttachments request through App.mp, with HandleImage and
 * HandleFail as callbacks. HandleImage turns the first returned row's hex text into bytes with
 * LoadImage, writes them to the app's local data folder and hands the file to the platform
 * launcher. Customer checks in the constructor and in one tap handler decide which buttons appear
 * and which path the latest plan button takes.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;
using Xamarin.Essentials;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class carereportsmain : ContentPage
    {
        /// <summary>
        /// Static, so each new page overwrites the value for every instance; it is passed as the
        /// offline flag to every server call here.
        /// </summary>
        public static bool m_bOffline;

        /// <summary>
        /// Client ID from the constructor, used by every report page and attachment request on this
        /// page.
        /// </summary>
        private String m_szID = "";
        private String m_szSite = "";

        /// <summary>
        /// Stores the arguments before BrandPage and the visibility checks run, then hides the
        /// navigation bar back button, leaving btnCancel to pop the page.
        /// </summary>
        public carereportsmain(String szID, String szSite, bool bOffline)
        {
            InitializeComponent();

            m_szID = szID;
            m_szSite = szSite;
            lblClient.Text = szSite;
            m_bOffline = bOffline;

            BrandPage();

            // One customer hides the plan report button entirely.
            if (App.m_szCustomer == "Obvivo")
            {
                btnPlanReport.IsVisible = false;
            }

            // The attachments button is shown only for two customers and hidden for all others.
            if (App.m_szCustomer == "QuadeTix" || App.m_szCustomer == "AlviRen")
            {
                btnAttachments.IsVisible = true;
            }
            else
            {
                btnAttachments.IsVisible = false;
            }
            NavigationPage.SetHasBackButton(this, false);
        }

        /// <summary>
        /// Reads App.mp's name and colour strings each time it runs; Color.FromHex parses both
        /// colour strings, so they must hold hex colour text.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnEvalReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnEvalReport.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnEvalReportLatest.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnEvalReportLatest.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnPlanReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPlanReport.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnPlanReportLatest.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPlanReportLatest.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAttachments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAttachments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void EvalReports_Tapped(object sender, EventArgs e)
        {
            // The version text is parsed to an integer and compared, so a parsed 1026 opens the
            // page while 1025 shows the alert instead.
            if (App.mp.Int32Parse(App.m_szServiceVer)>1025)
            {
                // Each report button passes its own mode number: 2 here, then 3, 4 and 5 for the
                // other buttons.
                Navigation.PushAsync(new carereports(m_szID, m_szSite, 2));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void EvalReportsLatest_Tapped(object sender, EventArgs e)
        {
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1025)
            {
                Navigation.PushAsync(new carereports(m_szID, m_szSite, 3));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void PlanReports_Tapped(object sender, EventArgs e)
        {
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1025)
            {
                Navigation.PushAsync(new carereports(m_szID, m_szSite, 4));
            }
            else
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
        }

        void PlanReportsLatest_Tapped(object sender, EventArgs e)
        {
            // For one customer this button downloads the attachment exactly as
            // btnAttachments_Clicked does, with no version check, instead of opening a report
            // page.
            if (App.m_szCustomer == "Obvivo")
            {
                App.mp.CallServerFunctionRetryOff(this, "CarePlanAttachments?id=" + m_szID, HandleImage, HandleFail, true, "", m_bOffline);
            }
            else
            {
                if (App.mp.Int32Parse(App.m_szServiceVer) > 1025)
                {
                    Navigation.PushAsync(new carereports(m_szID, m_szSite, 5));
                }
                else
                {
                    DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
                }
            }
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Shows the same message whatever the FailData holds, and returns true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        /// <summary>
        /// Decodes hex text two characters at a time into a byte array of Img.Length/2, so a
        /// trailing odd character is ignored. Example: for "4F", '4' is 52, giving (52-48)*16 = 64,
        /// and 'F' is 70, adding (70-65)+10 = 15, so the byte is 79. Only digits and uppercase A to
        /// F are read as hex values.
        /// </summary>
        public byte[] LoadImage(String Img)
        {
            int i;
            byte [] temp = new byte[Img.Length/2];
            for (i=0;i<Img.Length/2;i++)
            {
                uint a = Img[i * 2];
                uint b = Img[(i * 2)+1];
                uint c;
                if (a>=65 && a<=70)
                {
                    c = ((a - 65) + 10) * 16;
                }
                else if (a>=48 && a<=57)
                {
                    c = (a - 48) * 16;
                }
                else
                {
                    // A first character outside those ranges adds nothing to the high half.
                    c = 0;
                }
                if (b >= 65 && b <= 70)
                {
                    c += ((b - 65) + 10);
                }
                else if (b >= 48 && b <= 57)
                {
                    c += (b - 48);
                }
                else
                {
                    c = 0;
                }
                temp[i] = (byte)c;
            }
            return temp;
        }
        /// <summary>
        /// Callback for the CarePlanAttachments reply: row 0 must hold the hex file content in
        /// column 0 and a backslash-separated path in column 1. Each branch either shows an alert
        /// or opens the file, and it returns true in every case.
        /// </summary>
        public bool HandleImage(String szIn)
        {
            try
            {
                if (szIn != null)
                {
                    String[][] vals = App.mp.getReturnedRows(szIn);
                    if (vals.Length > 0)
                    {
                        if (vals[0].Length > 1)
                        {
                            // Only the file name after the last backslash is kept as the local
                            // file name, so the file stays in the app's folder; a name with no
                            // backslash is reported as not found rather than used as is.
                            int i = vals[0][1].LastIndexOf("\\");
                            if (i >= 0)
                            {
                                String fn = "";
                                // iOS paths need a forward slash; other platforms take their own
                                // separator.
                                if (Device.RuntimePlatform == Device.iOS)
                                {
                                    // The substring after index i drops the directory part; for
                                    // "X\plan.pdf", i is 1 and Substring(2, 8) gives "plan.pdf".
                                    fn = System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + Path.GetFileName(vals[0][1].Substring(i + 1, vals[0][1].Length - i - 1));
                                }
                                else
                                {
                                    fn = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Path.GetFileName(vals[0][1].Substring(i + 1, vals[0][1].Length - i - 1)));
                                }
                                // WriteAllBytes replaces any file of the same name already in the
                                // folder, and the file must exist before the launcher is asked to
                                // open it.
                                File.WriteAllBytes(fn, LoadImage(vals[0][0]));
                                Launcher.OpenAsync(new OpenFileRequest { File = new ReadOnlyFile(fn) });
                            }
                            else
                            {
                                DisplayAlert("Care Plan", "File name cannot be found", "Close");
                            }
                        }
                        else
                        {
                            DisplayAlert("Care Plan", "File cannot be found", "Close");
                        }
                    }
                    else
                    {
                        DisplayAlert("Care Plan", "File does not exist", "Close");
                    }
                }
                else
                {
                    DisplayAlert("Care Plan", "Server returned an error", "Close");
                }
            }
            catch(Exception er)
            {
                // Any exception from parsing rows, decoding, writing or launching ends here, and
                // its message is shown to the user.
                DisplayAlert("Care Plan", "An error has occurred when trying to open the file - " + er.Message, "Close");
            }
            return true;
        }

        void btnAttachments_Clicked(object sender, EventArgs e)
        {
            // Sends the client ID as the id query value; HandleImage gets the reply text and
            // HandleFail is called on failure.
            App.mp.CallServerFunctionRetryOff(this, "CarePlanAttachments?id=" + m_szID, HandleImage, HandleFail, true, "", m_bOffline);
        }
    }
}
