/*
 * Shows one item's life-story questions, lets the user edit the answers and sends them back to the
 * server. The constructor requests the rows, and HandleReturn builds the screen from them: a
 * heading and a two-column grid for each section, with question text on the left and either an
 * image or an editable Entry on the right. Save_Tapped copies each Entry's text back into the
 * cached rows by matching ClassId, then posts the answers to the save function, with HandleSave
 * reporting the server's reply. The szLifeStoryRows field is shared by both steps, so saving is
 * blocked until rows have arrived.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class lifestorysections : ContentPage
    {
        /// <summary>
        /// Rows from the last successful load, indexed by column: 1 is the section, 2 a type code,
        /// 3 the question ID, 4 the question text, 5 the answer, 7 a timestamp. Save_Tapped writes
        /// edited answers into column 5.
        /// </summary>
        string[][] szLifeStoryRows;

        string m_szID = "";
        string m_szItemID = "";
        string m_szSite = "";
        string m_szItem = "";

        /// <summary>
        /// Only stores the arguments, labels and styles the page, and starts the load; no rows
        /// exist until HandleReturn runs.
        /// </summary>
        public lifestorysections(string szID,string szSite,string szItemID,string szItem)
        {
            InitializeComponent();
            m_szID = szID;
            m_szItemID = szItemID;
            m_szSite = szSite;
            m_szItem = szItem;
            lblServiceUser.Text = m_szSite + " - " + m_szItem;
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);

            // The last string argument is built from both IDs, e.g. szID "7" and szItemID "3" give
            // "LifeStorySection7:::3".
            App.mp.CallServerFunctionRetryOff(this, "AndroidSocialCareClientSections?nID=" + szID + "&nItemID=" + szItemID, HandleReturn, HandleFail, true, "LifeStorySection" + szID + ":::" + szItemID, carepage.m_bOffline);

            // Users whose SocialCare level is below 2 can still view and edit fields but cannot
            // press Save.
            if (login.UserRows[0].SocialCare < 2)
            {
                btnSave.IsEnabled = false;

            }
        }
        /// <summary>
        /// Colours come from the hex strings held on App.mp.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Xamarin.Forms.Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Xamarin.Forms.Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Xamarin.Forms.Color.FromHex(App.mp.m_szTextColour);
        }
        /// <summary>
        /// Always returns true after the alert.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return (true);
        }
        /// <summary>
        /// A null reply leaves the page empty and szLifeStoryRows unchanged.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                // Starting value for the newest row timestamp; it stays at this value if no row
                // has a parsable date.
                DateTime dtMax = new DateTime(1900, 1, 1);
                szLifeStoryRows = (App.mp.getReturnedRows(szIn));
                string szSection = "";
                Grid gr = new Grid();
                int i = 0;
                foreach (string[] ar in szLifeStoryRows)
                {
                    // A new heading and grid are created whenever the section differs from the
                    // previous row's, so rows must arrive grouped by section. A section that comes
                    // back after another one gets a second heading.
                    if (szSection != ar[1])
                    {
                        Label lbl = new Label();
                        lbl.TextColor = Color.Black;
                        lbl.Text = ar[1];
                        slQuestions.Children.Add(lbl);
                        gr = new Grid();
                        gr.HorizontalOptions = LayoutOptions.FillAndExpand;
                        RowDefinition rd = new RowDefinition();
                        gr.RowDefinitions.Add(rd);
                        ColumnDefinition cd = new ColumnDefinition();
                        cd.Width = new GridLength(1, GridUnitType.Star);
                        gr.ColumnDefinitions.Add(cd);
                        cd = new ColumnDefinition();
                        cd.Width = new GridLength(1, GridUnitType.Star);
                        gr.ColumnDefinitions.Add(cd);
                        slQuestions.Children.Add(gr);
                        // Each grid numbers its rows from zero.
                        i = 0;
                    }
                    Label l = new Label();
                    l.TextColor = Color.Black;
                    l.Text = ar[4];
                    gr.Children.Add(l, 0, i);
                    // Rows with type code "1000" show column 5 as a Base64 image and get no Entry.
                    // Bad Base64 is caught and leaves the answer cell empty.
                    if (ar[2] == "1000")
                    {
                        try
                        {
                            Image img = new Image();
                            var bytes = Convert.FromBase64String(ar[5]);
                            img.Source =
                           ImageSource.FromStream(() => new System.IO.MemoryStream(bytes));
                            gr.Children.Add(img, 1, i);

                        }
                        catch { }
                    }
                    else
                    {
                        StackLayout sl = new StackLayout();
                        sl.VerticalOptions = LayoutOptions.StartAndExpand;
                        sl.Padding = new Thickness(1);
                        sl.BackgroundColor = Color.Black;
                        gr.Children.Add(sl, 1, i);
                        Entry e = new Entry();
                        e.BackgroundColor = Color.White;
                        e.TextColor = Color.Black;
                        e.Text = ar[5];
                        // The question ID is stored on the Entry so Save_Tapped can find which row
                        // it belongs to.
                        e.ClassId = ar[3];
                        sl.Children.Add(e);
                    }
                    szSection = ar[1];
                    // Values of two characters or fewer, such as "" or "-", are skipped, and so
                    // are values that fail to parse.
                    if (ar[7].Length > 2)
                    {
                        try
                        {
                            DateTime dtIn = DateTime.Parse(ar[7]);
                            if (dtIn > dtMax)
                                dtMax = dtIn;
                        }
                        catch { }
                    }
                    i++;
                }
                // The newest timestamp is added to the header only when it is later than the 1971
                // cut-off, so the 1900 starting value is never shown.
                if (dtMax > new DateTime(1971, 1, 1))
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem + " - " + dtMax.ToString("dd/MM/yyyy HH:mm");

                }
                else
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem;
                }

            }
            return (true);
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Any reply not starting with "OK" shows the failure alert; a null reply or one shorter
        /// than two characters shows nothing.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if (szIn != null)
            {
                if (szIn.Length >= 2)
                {
                    if (szIn.Substring(0, 2) == "OK")
                    {
                        DisplayAlert("Life Story", "Life Story successfully downloaded", "Close");
                    }
                    else
                    {
                        DisplayAlert("Communications Problem", "Life Story download failed", "Close");
                    }
                }

            }
            return (true);

        }

        /// <summary>
        /// Each answer is sent as "questionID:::answer:::user:::time;;;", and every row in a save
        /// uses the same time.
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e)
        {
            string szToday = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string szReturn = "";

            if (szLifeStoryRows == null)
            {
                DisplayAlert("LifeStory","No Data to Save","OK");
                return;
            }

            // Every Entry on the page is checked for every row. If several Entries share a
            // ClassId, the last one found sets column 5.
            foreach (string[] ar in szLifeStoryRows)
            {
                foreach (View v in slQuestions.Children)
                {
                    if (v.GetType() == typeof(Grid))
                    {
                        foreach (View t in ((Grid)v).Children)
                        {
                            if (t.GetType() == typeof(StackLayout))
                            {
                                foreach (View t2 in ((StackLayout)t).Children)
                                {
                                    if (t2.GetType() == typeof(Entry))
                                    {
                                        if (((Entry)t2).ClassId == ar[3])
                                        {

                                            ar[5] = ((Entry)t2).Text;
                                        }
                                    }
                                }
                            }

                        }
                    }
                }

                // Image rows are left out of the payload, so a page with only image rows reaches
                // the "No Data to Save" check below.
                if (ar[2] != "1000")
                {
                    szReturn = szReturn + ar[3] + ":::" + ar[5] + ":::" + App.mp.m_szLastUser + ":::" + szToday + ";;;";
                }
            }
            // The joined answers are passed through App.Encrypt before they go into the query
            // string.
            string szUrl = "AndroidSocialCareSave?nID=" + m_szID + "&szAnswers=" + App.Encrypt(szReturn);
            if(szReturn=="")
            {
                DisplayAlert("LifeStory","No Data to Save","OK");
                return;
            }
            App.mp.CallServerFunctionRetryOff(this, szUrl, HandleSave, App.mp.HandleSendFail, true, "SavedRecord", carepage.m_bOffline);

        }
    }
}
