/*
 * Fetches a care report for one client and date range from the server and rebuilds the returned
 * HTML tables as native grids on the page. Create_Tapped sends the encrypted query through
 * App.mp.CallServerFunctionRetry with HandleReturn and HandleFail as callbacks. HandleReturn trims
 * and cleans the reply, parses it as XML and refills mainPanel with one Grid per table, grouped
 * into stacked sections. Report types 3 and 5 hide the date pickers, though their default dates
 * are still sent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml.Serialization;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    public partial class carereports : ContentPage
    {
        /// <summary>
        /// Sent unchanged as the type query parameter; the values 3 and 5 also hide the date
        /// controls in the constructor.
        /// </summary>
        private int m_type;
        /// <summary>
        /// Client ID, encrypted before it goes into the query string.
        /// </summary>
        private string m_szID = "";
        private bool sendMail;
        private string[][] szEmailRows;

        public carereports(string szID, string szSite, int type)
        {
            this.InitializeComponent();

            m_szID = szID;
            m_type = type;
            lblSite.Text = szSite;

            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            // The default range covers seven days including today: if today is the 10th, From is
            // the 4th and To is the 10th, both at midnight because of .Date.
            DateFrom.Date = DateTime.Now.Date.AddDays(-6);
            DateTo.Date = DateTime.Now.Date;

            // Only the date controls are hidden, so Create_Tapped still sends the default
            // seven-day range for these types.
            if ((type == 3) || (type == 5))
            {
                lblFrom.IsVisible = false;
                lblTo.IsVisible = false;
                dfStack.IsVisible = false;
                dtStack.IsVisible = false;
            }

        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            // Color.FromHex parses the branding strings held on App.mp, so they must be valid hex
            // colour text.
            btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        public bool HandleFail(FailData fd)
        {
            // The alert is not awaited, so the method returns true while the alert is still
            // showing.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public string RemoveControlCharacters(string inString)
        {
            // Null input gives null output rather than an empty string.
            if (inString == null) return null;

            var newString = new StringBuilder();
            foreach (char c in inString)
            {
                if (!char.IsControl(c))
                    newString.Append(c);
                else if (c == '\r')
                    newString.Append(c);
                else if (c == '\n')
                    newString.Append(c);
                else if (c == '\t')
                    newString.Append(c);
            }
            return newString.ToString();
        }

        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szInLcl = szIn;
                // If the reply has no closing body tag, the page is left unchanged, and only
                // sendMail is reset.
                int nStart = szInLcl.IndexOf("</body>");
                if (nStart != -1)
                {
                    // Adding 7, the length of "</body>", keeps the tag itself and drops anything
                    // after it.
                    szInLcl = szInLcl.Substring(0, nStart + 7);

                    szInLcl = RemoveControlCharacters(szInLcl);

                    // The first descendant is the root element, and its Descendants cover every
                    // nested element at any depth, so tables are found however deeply they sit.
                    IEnumerable<System.Xml.Linq.XElement> allElements =
                        System.Xml.Linq.XDocument.Parse(szInLcl).Descendants().ElementAt(0).Descendants();

                    mainPanel.Children.Clear();

                    // slMain is the section currently being filled; heading cells close it and
                    // start a new one.
                    StackLayout slMain = new StackLayout
                    {
                        Margin = new Thickness(2),
                        Padding = new Thickness(0),
                        BackgroundColor = Color.White,
                    };

                    foreach (System.Xml.Linq.XElement e in allElements)
                    {
                        if (e.Name == "table")
                        {
                            int numRow = 0;

                            Grid g = new Grid
                            {
                                BackgroundColor = Color.White,
                                Margin = new Thickness(0),
                                Padding = new Thickness(0),
                                RowSpacing = 0,
                                ColumnSpacing = 0,

                            };
                            foreach (System.Xml.Linq.XElement er in e.Descendants())
                            {
                                if (er.Name == "tr")
                                {
                                    g.RowDefinitions.Add(new RowDefinition
                                    {
                                        Height = new GridLength(1, GridUnitType.Auto)
                                    });

                                    int numCol = 0;

                                    foreach (System.Xml.Linq.XElement dt in er.Descendants())
                                    {
                                        if (dt.Name == "td")
                                        {
                                            // A cell reading "Evaluation" or containing "Care
                                            // Plan:" adds the current section to the panel and
                                            // opens a new one. The table being built is added at
                                            // the end to whichever section is current then, which
                                            // is the new one.
                                            if ((dt.Value == "Evaluation") || (dt.Value.IndexOf("Care Plan:") >= 0))
                                            {
                                                mainPanel.Children.Add(slMain);

                                                slMain = new StackLayout
                                                {
                                                    Margin = new Thickness(2),
                                                    Padding = new Thickness(0),
                                                    BackgroundColor = Color.White,
                                                };

                                            }
                                            Label l = new Label
                                            {
                                                TextColor = Color.Black,
                                                Padding = new Thickness(0),
                                                Margin = new Thickness(0),
                                            };

                                            foreach (System.Xml.Linq.XAttribute attr in dt.Attributes())
                                            {
                                                // A cell is bold only when its Column attribute has
                                                // the value "Column".
                                                if (attr.Name == "Column")
                                                {
                                                    if (attr.Value == "Column")
                                                    {
                                                        l.FontAttributes = FontAttributes.Bold;
                                                    }
                                                }
                                            }
                                            // Column widths come from the first row only: a
                                            // "Comments" column gets twice the star share, so
                                            // headers Date, Time, Comments give widths of a
                                            // quarter, a quarter and a half.
                                            if (numRow == 0)
                                            {
                                                ColumnDefinition cd = new ColumnDefinition();

                                                if (dt.Value == "Comments")
                                                    cd.Width = new GridLength(2, GridUnitType.Star);
                                                else
                                                    cd.Width = new GridLength(1, GridUnitType.Star);

                                                g.ColumnDefinitions.Add(cd);
                                            }

                                            l.VerticalTextAlignment = TextAlignment.Center;
                                            l.HorizontalTextAlignment = TextAlignment.Start;
                                            l.Text = dt.Value;

                                            // Places the label at column numCol and row numRow;
                                            // numCol restarts at 0 for every row.
                                            g.Children.Add(l, numCol, numRow);
                                            numCol++;
                                        }
                                    }
                                    numRow++;
                                }
                            }
                            slMain.Children.Add(g);
                        }
                    }
                    // Adds the last open section, which any later heading cell never closed.
                    mainPanel.Children.Add(slMain);
                }
            }
            sendMail = false;

            return true;
        }

        private string GetHtmlShell()
        {
            // A fixed XHTML document shell that has only a head and a title.
            string szReport = "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">" +
              "<html xmlns=\"http://www.w3.org/1999/xhtml\" >" +
              "<head>    <title>Timesheet Report</title></head></html>";

            return szReport;
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            // Pops this page without awaiting the navigation.
            Navigation.PopAsync();
        }


        void Create_Tapped(object sender, EventArgs e)
        {
            sendMail = false;

            // Each date is formatted as yyyy-MM-dd HH:mm:ss, so the time part is always midnight,
            // then encrypted along with the client ID. The type is sent in plain text.
            // HandleReturn and HandleFail are the callbacks for the reply and for a failed call.
            App.mp.CallServerFunctionRetry(this, "GetCarePlanReport?dateFrom=" +
                App.Encrypt(DateFrom.Date.ToString("yyyy-MM-dd HH:mm:ss")) + "&dateTo=" +
               App.Encrypt(DateTo.Date.ToString("yyyy-MM-dd HH:mm:ss")) +
               "&clientID=" + App.Encrypt(m_szID) + "&type=" + m_type.ToString(), HandleReturn, HandleFail, true);
        }
    }
}
