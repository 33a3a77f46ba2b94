/*
 * Fetches a list of policy and procedure descriptions from the server, shows each as a branded
 * button, and on a tap requests that document, turns its hex text into bytes, saves it in local
 * application data and opens it with the platform file launcher. The constructor brands the page,
 * keeps the offline flag and starts the list request with HandleReturn and HandleFail as
 * callbacks. Bt_Clicked then asks for one document, passing the stored flag, and HandleImage
 * writes and opens what comes back. HandleFail serves both requests.
 */
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ppattachments : ContentPage
    {
        /// <summary>
        /// Set once in the constructor and passed with every document request from Bt_Clicked.
        /// </summary>
        bool m_bOffline;
        public ppattachments( bool bOffline)
        {
            InitializeComponent();
            // Must come after InitializeComponent, because BrandPage sets the label and back
            // button that it creates.
            BrandPage();
            m_bOffline = bOffline;
            // The navigation bar's back arrow is hidden, so Back_Tapped is the page's own way
            // back.
            NavigationPage.SetHasBackButton(this, false);
            App.mp.CallServerFunctionRetry(this, "PoliciesAndProceduresDescriptions", HandleReturn, HandleFail, true);
        }

        public bool HandleFail(FailData fd)
        {
            // The alert is not awaited; returning true goes straight back to the caller.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        public bool HandleReturn(string szIn)
        {
            // On a null reply the buttons already shown are left unchanged.
            if (szIn != null)
            {
                cbAreas.Children.Clear();
                foreach (String[] s in App.mp.getReturnedRows(szIn))
                {
                    MyButton bt = new MyButton();
                    // Column 0 of each row is both the shown text and the tag later sent to the
                    // server, so a row must have at least one column.
                    bt.Text = s[0];
                    bt.HorizontalOptions = LayoutOptions.Fill;
                    bt.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                    bt.TextColor = Color.FromHex(App.mp.m_szTextColour);
                    bt.szTag = s[0];
                    bt.Clicked += Bt_Clicked;
                    cbAreas.Children.Add(bt);
                }
            }
            return true;
        }

        public byte[] LoadImage(String Img)
        {
            // Reads the string as pairs of hex characters; with an odd length the last character
            // is ignored. For "4F", '4' gives 4 * 16 = 64 and 'F' gives 15, so the byte is 79.
            byte[] img = new byte[Img.Length / 2];

            for (int i = 0; i < Img.Length /2; i ++)
            {
                uint c1, c2, cc;
                c1 = (uint)Img[i * 2];
                c2 = (uint)Img[i * 2 + 1];
                cc = 0;
                // Only upper-case A to F and digits count; any other first character adds 0 to the
                // byte.
                if (c1 >= 'A' && c1 <= 'F')
                {
                    cc = ((c1 - 'A') + 10) * 16;
                }
                else if (c1 >= '0' && c1 <= '9')
                {
                    cc = (c1 - '0') * 16;
                }
                else
                    cc = 0;
                if (c2 >= 'A' && c2 <= 'F')
                {
                    cc += ((c2 - 'A') + 10);
                }
                else if (c2 >= '0' && c2 <= '9')
                {
                    cc += (c2 - '0');
                }
                else
                    cc = 0;
                img[i] = (Byte)cc;
            }
            return img;
        }

        public bool HandleImage(string szIn)
        {
            try
            {
                if (szIn != null)
                {
                    // Row 0 holds the hex file data in column 0 and the source path in column 1.
                    String[][] str = App.mp.getReturnedRows(szIn);
                    if (str.Length > 0)
                    {
                        if (str[0].Length > 1)
                        {
                            // Column 1 holds a path with backslash separators. Only the file name
                            // after the last backslash is kept as the local file name, so the file
                            // stays in the app's folder; a name with no backslash is reported as not
                            // found.
                            int x = str[0][1].LastIndexOf("\\");
                            if (x >= 0)
                            {
                                String sz = "";
                                // iOS paths use a forward slash; every other platform takes its own
                                // separator.
                                if (Device.RuntimePlatform == Device.iOS)
                                    sz = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/" + System.IO.Path.GetFileName(str[0][1].Substring(x + 1, str[0][1].Length - x - 1));
                                else
                                    sz = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), System.IO.Path.GetFileName(str[0][1].Substring(x + 1, str[0][1].Length - x - 1)));
                                // WriteAllBytes replaces a file of the same name left by an
                                // earlier open.
                                System.IO.File.WriteAllBytes(sz, LoadImage(str[0][0]));

                                // OpenAsync is not awaited, so the method returns before the file
                                // opens, and an error raised inside that task is not caught below.
                                Launcher.OpenAsync(new OpenFileRequest()
                                {
                                    File = new ReadOnlyFile(sz)
                                });
                            }
                            else
                                DisplayAlert("Policies and Prodedures", "File name cannot be found", "Close");
                        }
                        else
                            DisplayAlert("Policies and Prodedures", "File cannot be found", "Close");
                    }
                    else
                        DisplayAlert("Policies and Prodedures", "File does not exist", "Close");

                }
                else
                    DisplayAlert("Policies and Prodedures", "Server returned an error", "Close");
            }
            catch (Exception e)
            {
                // Covers failures in decoding, writing the file or starting the launch.
                DisplayAlert("Policies and Prodedures", "An error has occurred when trying to open the file - " + e.Message, "Close");
            }
            return true;

        }

        private void Bt_Clicked(object sender, EventArgs e)
        {
            MyButton bt = (MyButton)sender;
            // The tag is the button text, escaped for the query string. The offline flag from
            // construction is passed through with each request.
            App.mp.CallServerFunctionRetryOff(this, "PoliciesAndProcedures?desc=" + Uri.EscapeDataString(bt.szTag), HandleImage, HandleFail, true, "", m_bOffline);
        }

        public void BrandPage()
        {
            // Name and colours come from App.mp, so every page built from them shares the same
            // branding.
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            // Not awaited; the page returns at once while the pop runs.
            Navigation.PopAsync();
        }

    }
}
