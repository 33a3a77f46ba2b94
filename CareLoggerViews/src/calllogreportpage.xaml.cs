/*
 * Shows a call-log report fetched from the server for a set of areas, a date range, an employee
 * and a client. The constructor brands the page, fills the range and criteria labels, and starts a
 * server call that reports back through HandleReturn on success or HandleFail on failure.
 * HandleReturn takes the returned HTML up to its closing body tag and parses it as XML. It turns
 * each table element into a Grid of white labels on a black background, replacing whatever
 * mainPanel held. The Back button pops this page off the navigation stack.
 */
namespace Care_Logger.Views {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using Xamarin.Forms;
    
    
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class calllogreportpage : global::Xamarin.Forms.ContentPage {
        
        /// <summary>
        /// range and criteria are only shown on the page; they are not part of the server request.
        /// </summary>
        public calllogreportpage(string areas, string from, string to, string empid, string clientid, string range, string criteria) {
            this.InitializeComponent();

            // With the navigation bar's back button hidden, the page's own btnBack, handled by
            // Back_Tapped, is what navigates back.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            lblRange.Text = range;
            lblCriteria.Text = criteria;

            // area, from and to pass through App.Encrypt before joining the query string, while
            // empid and clientid are appended as given.
            App.mp.CallServerFunctionRetry(this, "MultiCallLogWithAreaClientEmp?area=" + App.Encrypt(areas) + "&from=" + App.Encrypt(from) + "&to=" + App.Encrypt(to) + "&empid=" + empid + "&clientid=" + clientid, HandleReturn, HandleFail, true);
        }

        /// <summary>
        /// Takes the name and colours from App.mp; Color.FromHex expects both colour strings to
        /// hold hex colour values.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Every failure gets the same alert whatever the FailData holds, and the alert is not
        /// awaited.
        /// </summary>
        public Boolean HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// Leaves mainPanel untouched when szIn is null or contains no "&lt;/body&gt;", and returns
        /// true on every path.
        /// </summary>
        public Boolean HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szhtml = szIn;
                int ix2 = szhtml.IndexOf("</body>");
                if (ix2 != -1)
                {
                    // Keeps text up to and including the 7-character "</body>": with the tag at
                    // index 40, Substring(0, 47). The kept text must be well-formed XML or
                    // XDocument.Parse throws.
                    szhtml = szhtml.Substring(0, ix2 + 7);
                    // The first of the document's Descendants is its root element, and that root's
                    // Descendants reach every nested element, so tables at any depth are found.
                    XElement xelement = XDocument.Parse(szhtml).Descendants().ElementAt(0);
                    IEnumerable<XElement> bodyele = xelement.Descendants();

                    // Clearing before the loop makes each response replace earlier tables rather
                    // than add to them.
                    mainPanel.Children.Clear();

                    foreach (XElement xele in bodyele)
                    {
                        if (xele.Name == "table")
                        {
                            int rowcount = 0;
                            Grid grid = new Grid();
                            // The black background shows through the 2-unit spacing and 1-unit
                            // padding around the white cells, so it draws the cell borders.
                            grid.BackgroundColor = Color.Black;
                            grid.Margin = new Thickness(0);
                            grid.RowSpacing = 2;
                            grid.ColumnSpacing = 2;
                            grid.Padding = new Thickness(1);
                            grid.HorizontalOptions = LayoutOptions.Start;
                            foreach (XElement xele2 in xele.Descendants())
                            {
                                if (xele2.Name == "tr")
                                {
                                    // Each tr adds one equal star-height row, and rowcount is the
                                    // index its cells are placed in.
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

                                    int colcount = 0;
                                    foreach (XElement xele3 in xele2.Descendants())
                                    {
                                        if (xele3.Name == "td")
                                        {
                                            StackLayout slCell = new StackLayout();
                                            Label label = new Label();
                                            slCell.BackgroundColor = Color.White;
                                            label.TextColor = Color.Black;
                                            label.BackgroundColor = Color.White;
                                            label.Margin = new Thickness(2);
                                            foreach (XAttribute attr in xele3.Attributes()) {
                                                // Only a td whose Column attribute has the value
                                                // "Column" is shown in bold.
                                                if (attr.Name == "Column" && attr.Value == "Column")
                                                {
                                                    label.FontAttributes = FontAttributes.Bold;
                                                }
                                            }

                                            // Column widths come from the first row alone: column
                                            // 6 is 300 units and every other column is 100, so a
                                            // seven-cell first row gives 6 × 100 + 300 = 900
                                            // units.
                                            if (rowcount == 0) { 
                                                if (colcount == 0)
                                                {
                                                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                                                }
                                                else if (colcount == 1)
                                                {
                                                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                                                }
                                                else if (colcount == 6)
                                                {
                                                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(300, GridUnitType.Absolute) });
                                                }
                                                else
                                                {
                                                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(100, GridUnitType.Absolute) });
                                                }
                                            }
                                            label.VerticalTextAlignment = TextAlignment.Center;
                                            label.HorizontalTextAlignment = TextAlignment.Start;
                                            label.HorizontalOptions = LayoutOptions.FillAndExpand;
                                            label.VerticalOptions = LayoutOptions.FillAndExpand;
                                            // XElement.Value joins all text inside the td,
                                            // including text of any nested elements.
                                            label.Text = xele3.Value;
                                            slCell.Children.Add(label);

                                            // Grid.Children.Add(view, left, top) puts the cell at
                                            // column colcount and row rowcount.
                                            grid.Children.Add(slCell, colcount, rowcount);
                                            colcount++;
                                        }
                                    }
                                    rowcount++;
                                }
                            }

                            mainPanel.Children.Add(grid);
                        }
                    }
                }
            }
            return true;
        }

        private String GetHtmlShell()
        {
            return "<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\"><html xmlns=\"http://www.w3.org/1999/xhtml\" ><head>    <title>Timesheet Report</title></head></html>";
        }
    }
}
