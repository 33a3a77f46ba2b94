/*
 * Shows the attachment descriptions for one record as buttons and opens the chosen attachment on
 * the device. The constructor requests the descriptions, and HandleReturn turns each returned row
 * into a button. A tap sends that button's description and the record id to the server, or to
 * offline storage when the offline flag is set. HandleImage then decodes the returned hex text
 * with LoadImage, writes the bytes to the app's local data folder and hands the file to the
 * platform launcher. HandleFail is the failure handler for both requests.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.IO;

using Xamarin.Essentials;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class raattachments : ContentPage
    {
        /// <summary>
        /// Replaced in the constructor before any request is made; it is sent as the id parameter
        /// of the attachment request, and of the description request on newer services.
        /// </summary>
        string m_szID = "0";
        bool m_bOffline;

        public raattachments(string szSite, string szID, bool bOffline)
        {
            InitializeComponent();
            BrandPage();
            m_szID = szID;
            m_bOffline = bOffline;
            lblClient.Text = szSite;

            NavigationPage.SetHasBackButton(this, false);

            // Services above version 1028 get a description request filtered by this record's id,
            // while older services get the unfiltered call with no id.
            if (App.mp.Int32Parse(App.m_szServiceVer) > 1028)
            {
                App.mp.CallServerFunctionRetry(this, "RAAttachmentsDescriptions2?id=" + m_szID, HandleReturn, HandleFail, true);
            }
            else
            {
                App.mp.CallServerFunctionRetry(this, "RAAttachmentsDescriptions", HandleReturn, HandleFail, true);
            }
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // Clearing first keeps buttons from being duplicated if this handler runs more
                // than once.
                cbAreas.Children.Clear();

                foreach (string[] szRow in App.mp.getReturnedRows(szIn))
                {
                    MyButton bt = new MyButton();
                    bt.Text = szRow[0];
                    bt.HorizontalOptions = LayoutOptions.Fill;
                    bt.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                    bt.TextColor = Color.FromHex(App.mp.m_szTextColour);
                    // Only the first column of each row is used; it is both the label and the desc
                    // value sent when the button is tapped.
                    bt.szTag = szRow[0];
                    bt.Clicked += Bt_Clicked;
                    cbAreas.Children.Add(bt);
                }
            }
            return true;
        }

        /// <summary>
        /// Turns each pair of characters into one byte, high nibble first, so "4F" gives 4*16+15 =
        /// 79; only digits and uppercase A to F are read, and a trailing odd character is dropped.
        /// </summary>
        public byte[] LoadImage(string Img)
        {
            int i;
            byte[] imgbytes = new byte[Img.Length / 2];

            for (i = 0; i < Img.Length / 2; i++)
            {
                uint x = Img[i * 2];
                uint y = Img[i * 2 + 1];
                uint z = 0;

                // An unrecognised first character leaves the high nibble at 0.
                if (x >= 'A' && x <= 'F')
                    z = (x - 'A' + 10) * 16;
                else
                    if (x >= '0' && x <= '9')
                        z = (x - '0') * 16;
                    else
                        z = 0;

                // An unrecognised second character sets the whole byte to 0, discarding the high
                // nibble already worked out.
                if (y >= 'A' && y <= 'F')
                    z = z + y - 'A' + 10;
                else
                    if (y >= '0' && y <= '9')
                        z = z + y - '0';
                    else
                        z = 0;

                imgbytes[i] = (byte)z;
            }

            return imgbytes;
        }

        public bool HandleImage(string szIn)
        {
            try
            {
                if (szIn != null)
                {
                    string[][] szRowData = App.mp.getReturnedRows(szIn);

                    if (szRowData.Length > 0)
                    {
                        if (szRowData[0].Length > 1)
                        {
                            // Column 0 of the first row holds the hex content and column 1 a
                            // stored path whose file name follows the last backslash; with no
                            // backslash the index is -1, and the check below rejects the row.
                            int IndexOfBackSlash = szRowData[0][1].LastIndexOf("\\");
                            string szFileName = Path.GetFileName(szRowData[0][1].Substring(IndexOfBackSlash + 1, szRowData[0][1].Length - (IndexOfBackSlash + 1)));

                            // Rejecting empty, "." and ".." names keeps the write from landing on
                            // the folder itself or its parent.
                            if (IndexOfBackSlash >= 0 && !string.IsNullOrEmpty(szFileName) && szFileName != "." && szFileName != "..")
                            {
                                string szPath = "";

                                // Both branches place the file directly in LocalApplicationData,
                                // and WriteAllBytes replaces any earlier file with the same name.
                                if (Device.RuntimePlatform == Device.iOS)
                                    szPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData) + "/" + szFileName;
                                else
                                    szPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.LocalApplicationData), szFileName);

                                File.WriteAllBytes(szPath, LoadImage(szRowData[0][0]));

                                Launcher.OpenAsync(new OpenFileRequest
                                {
                                    File = new ReadOnlyFile(szPath)
                                });
                            }
                            else
                            {
                                DisplayAlert("Risk Assessment", "File name cannot be found", "Close");
                            }

                        }
                        else
                        {
                            DisplayAlert("Risk Assessment", "File cannot be found", "Close");
                        }

                    }
                    else
                        DisplayAlert("Risk Assessment", "File does not exist", "Close");

                }
                else
                    DisplayAlert("Risk Assessment", "Server returned an error", "Close");
            }
            catch (Exception Ex)
            {
                // Exceptions from parsing, decoding or writing are reported here with their
                // message, and the method still returns true.
                DisplayAlert("Risk Assessment", "An error has occurred when trying to open the file - " + Ex.Message, "Close");
            }

            return true;
        }

        private void Bt_Clicked(object sender, EventArgs e)
        {
            MyButton bt = (MyButton)sender;

            // The description goes into the query string escaped, and m_bOffline chooses between
            // the server and offline storage.
            App.mp.CallServerFunctionRetryOff(this, "RiskAssessmentAttachments?id=" + m_szID + "&desc=" + Uri.EscapeDataString(bt.szTag), HandleImage, HandleFail,true,"",m_bOffline);
        }

        /// <summary>
        /// Called from the constructor after InitializeComponent, because the labels and button
        /// only exist once the XAML has loaded.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        /// <summary>
        /// The navigation bar's back button is hidden in the constructor, so this tap handler is
        /// the page's way back.
        /// </summary>
        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }



    }
}
