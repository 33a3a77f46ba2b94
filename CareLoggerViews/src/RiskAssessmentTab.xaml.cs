/*
 * Shows one risk-assessment area as a list in which each line can be switched on, given a score
 * from a picker and, when enabled, a comment. The constructor stores the area data and brands the
 * buttons. FillList then parses the newline-separated lines into AreaDisplay rows, pre-fills them
 * from the client's saved answers, and binds them to the list view through one of two cell
 * templates. The switch, picker and entry bind two-way by default, so edits land back in the
 * AreaDisplay objects, and GetItems turns those objects into one delimited string. Saving sends a
 * server request whose reply goes to HandleSave, or to HandleSendFail, which stores the data for a
 * later send.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentTab : ContentPage
    {
        /// <summary>
        /// One list row; the cell templates bind to these properties by name, so renaming one
        /// breaks its binding without a compile error.
        /// </summary>
        class AreaDisplay
        {
            public string ID { get; set; }
            /// <summary>
            /// Set when a saved client answer matched, or when the user toggles the switch or picks
            /// a score from a picker with more than one option; GetItems writes only checked rows.
            /// </summary>
            public bool Checked { get; set; }
            public string Name { get; set; }

            /// <summary>
            /// Option texts with any trailing colour word removed; ScoreColour holds the matching
            /// colour at the same index.
            /// </summary>
            public List<string> Score { get; set; }
            public List<Color> ScoreColour { get; set; }
            /// <summary>
            /// Index into Score, or -1 when nothing is chosen, in which case GetItems writes a
            /// single space for the score.
            /// </summary>
            public int ScoreIndex { get; set; }
            public string Comments { get; set; }
            public bool CommentVisible { get; set; }
        }

        String m_szSite = "";
        String m_szID = "";
        /// <summary>
        /// When true, the assessment button is disabled and the flag is passed to the server call
        /// on save.
        /// </summary>
        Boolean m_bOffline;
        /// <summary>
        /// A value of 1 hides the assessment button.
        /// </summary>
        int m_risk;
        int m_nEvalID;
        /// <summary>
        /// Element 0 is the page title, 1 holds the newline-separated lines, 2 is "1" when comments
        /// are shown, and 3 is the ID written into every row and matched against saved client rows.
        /// </summary>
        string[] m_szItems;
        string m_szProblem = "";
        /// <summary>
        /// Saved answers: from index 1 on, columns 0 to 3 are the ID, the line description, the
        /// chosen score text and the comment.
        /// </summary>
        string[][] m_szClientItems;
        /// <summary>
        /// Only handed on to AssessmentText; when it is null or empty the assessment button is
        /// disabled.
        /// </summary>
        string[][] m_szAssessmentItems;

        /// <summary>
        /// Picker that also carries one colour per option, bound from AreaDisplay.ScoreColour, so
        /// the selected-index handlers can colour the text of the chosen option.
        /// </summary>
        class MyPicker : Picker
        {
            /// <summary>
            /// One-way binding, so colours flow only from the row to the picker.
            /// </summary>
            public static readonly BindableProperty ColourProperty =
            BindableProperty.Create("ColourProperty", typeof(List<Color>), typeof(List<Color>), null, defaultBindingMode: BindingMode.OneWay);

            public List<Color> clr
            {
                get { return (List<Color>)GetValue(ColourProperty); }
                set { SetValue(ColourProperty, value); }
            }
        }
        /// <summary>
        /// Backing list for the list view; FillList rebuilds it and GetItems reads it.
        /// </summary>
        List<AreaDisplay> areas = new List<AreaDisplay>();

        /// <summary>
        /// The arrays are stored by reference. szItems needs at least four elements because this
        /// constructor and FillList read indices 0 to 3.
        /// </summary>
        public RiskAssessmentTab(string szID, string szSite, bool bOffline, int risk, int nEvalID, string[] szItems, string[][] szClientItems, string[][] szAssessmentItems, string szProblem)
        {
            InitializeComponent();
            this.m_szID = szID;
            this.m_szSite = szSite;
            this.m_bOffline = bOffline;
            this.m_risk = risk;
            this.m_nEvalID = nEvalID;
            this.m_szItems = szItems;
            this.m_szProblem = szProblem;
            this.m_szClientItems = szClientItems;
            this.m_szAssessmentItems = szAssessmentItems;
            this.Title = szItems[0];

            // With no back button, the page is left through btnBack or after a save.
            NavigationPage.SetHasBackButton(this, false);
            // BrandPage reads m_risk, m_bOffline and m_szAssessmentItems, so the assignments above
            // must come first.
            BrandPage();
            FillList();
        }

        /// <summary>
        /// Colours the three buttons from the hex strings on App.mp, then sets the state of the
        /// assessment button. The three checks are independent, so any one of them is enough to
        /// hide or disable it.
        /// </summary>
        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAssessment.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAssessment.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

            if (m_risk == 1)
            {
                btnAssessment.IsVisible = false;
            }

            if (m_szAssessmentItems == null || m_szAssessmentItems.Length == 0)
            {
                btnAssessment.IsEnabled = false;
            }

            if (m_bOffline)
            {
                btnAssessment.IsEnabled = false;
            }
        }

        /// <summary>
        /// Splits one line of the form "description,rest" into the description and a list of picker
        /// options with colours. Options are separated by ';'. A trailing word Green, Red, Orange
        /// or Black after an option's last space sets that option's colour and is cut from its
        /// text; any other last word stays and the colour is black. Example: "Falls,Score=Low
        /// Green;High Red" gives desc "Falls", options "Low" and "High", and colours green and red.
        /// A line without a comma leaves all four outputs unchanged.
        /// </summary>
        public void SplitText(string szIn, ref string desc, ref string score, ref List<string> src, ref List<Color> clr)
        {
            if (szIn.Split(',').Length > 1)
            {
                desc = szIn.Substring(0, szIn.IndexOf(","));
                // The substring starts at the comma, so the comma is kept unless an '=' follows.
                // For example, "Falls,Low Green" yields the option ",Low" in green.
                score = szIn.Substring(szIn.IndexOf(","));
                
                if (score.IndexOf("=") > -1)
                {
                    if (score.Split('=').Length < 2)
                    {
                        score = "";
                    }
                    else
                    {
                        // Only the text between the first and second '=' is kept.
                        score = score.Split('=')[1];
                    }
                }

                if (score.IndexOf(';') > -1)
                {
                    string[] a = score.Split(';');

                    // New lists are built on every call, so each row gets its own Score and
                    // ScoreColour objects even though FillList reuses the same variables.
                    src = new List<string>();
                    clr = new List<Color>();
                    for (int i = 0; i < a.Length; i++)
                    {
                        src.Add(a[i]);
                        clr.Add(Color.Black);
                        
                        int pp1 = a[i].LastIndexOf(" ");
                        if (pp1 != -1)
                        {
                            // pp2 is the text after the last space; a trailing space makes it
                            // empty, so the colour stays black.
                            string pp2 = a[i].Substring(pp1 + 1, a[i].Length - pp1 - 1);
                            if (pp2 == "Green" || pp2 == "Red" || pp2 == "Orange" || pp2 == "Black")
                            {
                                src[i] = a[i].Substring(0, pp1);
                            }
                            clr[i] = Color.Black;
                            if (pp2 == "Green")
                            {
                                clr[i] = Color.Green;
                            }
                            if (pp2 == "Red")
                            {
                                clr[i] = Color.Red;
                            }
                            if (pp2 == "Orange")
                            {
                                clr[i] = Color.Orange;
                            }
                        }

                    }
                }
                else
                {
                    // Without a ';' the whole remaining text becomes a single option.
                    src = new List<string>();
                    clr = new List<Color>();
                    src.Add(score);
                    clr.Add(Color.Black);

                    int pp1 = score.LastIndexOf(" ");
                    if (pp1 != -1)
                    {
                        string pp2 = score.Substring(pp1 + 1, score.Length - pp1 - 1);
                        if (pp2 == "Green" || pp2 == "Red" || pp2 == "Orange" || pp2 == "Black")
                        {
                            src[0] = score.Substring(0, pp1);
                        }
                        clr[0] = Color.Black;
                        if (pp2 == "Green")
                        {
                            clr[0] = Color.Green;
                        }
                        if (pp2 == "Red")
                        {
                            clr[0] = Color.Red;
                        }
                        if (pp2 == "Orange")
                        {
                            clr[0] = Color.Orange;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Creates one AreaDisplay per line of m_szItems[1] that has text before a comma, fills in
        /// saved answers, and binds the rows to cbItems. Does nothing when m_szItems is null.
        /// </summary>
        public void FillList()
        {
            List<String> src = new List<string>();
            List<Color> clr = new List<Color>();
            areas.Clear();
            if (m_szItems != null)
            {
                string[] szItems = m_szItems[1].Split('\n');

                bool bCommentVisible = false;
                foreach (string sz in szItems)
                {
                    string szDesc = "";
                    string szScore = "";
                    // src and clr are replaced with new lists only for lines containing a comma.
                    // Only those lines can pass the length check below, so no kept row shares the
                    // lists of a dropped one.
                    SplitText(sz, ref szDesc, ref szScore, ref src, ref clr);
                    
                    AreaDisplay area = new AreaDisplay();
                    area.ID = m_szItems[3];
                    area.Checked = false;
                    area.Name = szDesc;
                    area.Score =  src;
                    area.ScoreIndex = -1;
                    area.ScoreColour = clr;
                    int b = 0;
                    
                    // An option is chosen when a saved row with the same ID and description
                    // contains its text anywhere in the score column. Later options win: with
                    // options "High" and "Very High" and a saved score of "Very High", both match
                    // and ScoreIndex ends at 1.
                    foreach (string s in src)
                    {
                        if (m_szClientItems != null)
                        {
                            // Index 0 of m_szClientItems is never examined.
                            for (int i = 1; i < m_szClientItems.Length; i++)
                            {
                                string[] szRAItems = m_szClientItems[i];
                                if (m_szItems[3] == szRAItems[0] && szDesc == szRAItems[1])
                                {
                                    if (szRAItems[2].IndexOf(s) != -1)
                                    {
                                        area.ScoreIndex = b;
                                        area.Checked = true;
                                    }
                                }
                            }
                        }
                        // A single option is preselected at index 0 without checking the row, so
                        // it is not saved unless the user switches it on.
                        if (src.Count == 1)
                        {
                            area.ScoreIndex = 0;
                        }
                        b++;
                    }

                    // Comments appear only when m_szItems[2] is "1"; if several saved rows match,
                    // the last one's comment is used.
                    if (m_szItems[2] == "1")
                    {
                        area.CommentVisible = true;
                        if (m_szClientItems != null)
                        {
                            for (int i = 1; i < m_szClientItems.Length; i++)
                            {
                                string[] szRAItems = m_szClientItems[i];
                                if (m_szItems[3] == szRAItems[0] && szDesc == szRAItems[1])
                                {
                                    area.Comments = szRAItems[3];
                                }
                            }
                        }
                    }
                    else
                    {
                        area.CommentVisible = false;
                    }
                    // The value depends only on m_szItems[2], so it is the same for every line,
                    // and the last line's value decides the template below.
                    bCommentVisible = area.CommentVisible;

                    // Lines with no comma, or with nothing before it, leave szDesc empty and are
                    // dropped.
                    if (szDesc.Length > 0)
                    {
                        areas.Add(area);
                    }
                }

                if (bCommentVisible == false)
                {
                    DataTemplate dataTemplate = new DataTemplate(typeof(CustomCell));
                    this.cbItems.ItemsSource = areas;
                    this.cbItems.ItemTemplate = dataTemplate;
                }
                else
                {
                    DataTemplate dataTemplate = new DataTemplate(typeof(CustomCellComments));
                    this.cbItems.ItemsSource = areas;
                    this.cbItems.ItemTemplate = dataTemplate;
                }
            }
        }
        /// <summary>
        /// Leaves the page without saving.
        /// </summary>
        private void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Shows a server-not-found alert without waiting for it to close, and returns true.
        /// </summary>
        public Boolean HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// The reply counts as success only when it starts with "OK". The alert is not awaited, so
        /// on success the page is popped while the alert is showing.
        /// </summary>
        public Boolean HandleSave(string szIn)
        {
            if (szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
            {
                DisplayAlert("Review", "Record Saved Successfully", "OK");
                Navigation.PopAsync();
            }
            else
            {
                DisplayAlert("Review", "Record Not Saved - Please try again", "OK");
            }
            return true;
        }
        public Boolean HandleSendFail(FailData fd)
        {
            //save record data and bounce back to home page
            App.fds.Add(fd);
            // The FailData is appended to App.fds and persisted before the message is shown, so
            // the record can be sent later from the home page, as the alert tells the user.
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            Navigation.PopAsync();
            return true;
        }
        /// <summary>
        /// Builds the save request. The items string comes from RiskAssessments.GetItems, which
        /// also fills szComments through ref. Every value except nID and CardRef passes through
        /// App.Encrypt, and the date is local time in yyyy-MM-dd HH:mm:ss. The reply goes to
        /// HandleSave, and a send failure goes to HandleSendFail.
        /// </summary>
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            string szComments = "";
            string szData = RiskAssessments.GetItems(ref szComments);
            App.mp.CallServerFunctionRetryOff(this, "AndroidRASave?nID=" + m_szID + "&CardName=" + App.Encrypt(m_szProblem) + "&CardRef=" + m_nEvalID.ToString() + "&StaffName=" + App.Encrypt(App.mp.m_szLastUser) + "&Date=" + App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "&Items=" + App.Encrypt(szData) + "&Comment=" + App.Encrypt(szComments), this.HandleSave, this.HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        /// <summary>
        /// Serialises checked rows as "ID:::Name:::Score:::Comments;;;". For a checked row with ID
        /// "7", Name "Falls", ScoreIndex 1 of ["Low","High"] and null Comments, the result is
        /// "7:::Falls:::High:::;;;", because a null string concatenates as empty. With no checked
        /// rows the result is "".
        /// </summary>
        public string GetItems()
        {
            string str = "";
            foreach (AreaDisplay area in areas)
            {
                if (area.Checked == true)
                {
                    str += area.ID + ":::";
                    str += area.Name + ":::";
                    if (area.ScoreIndex >= 0)
                    {
                        str += area.Score[area.ScoreIndex] + ":::";
                    }
                    else
                    {
                        str += " :::";
                    }
                    str += area.Comments + ";;;";
                }
            }
            return str;
        }

        /// <summary>
        /// Opens AssessmentText with the raw assessment rows; BrandPage hides or disables this
        /// button in the cases it checks.
        /// </summary>
        private void btnAssessment_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AssessmentText(m_szAssessmentItems));
        }

        /// <summary>
        /// Cell used when comments are off: the switch, name and score picker sit in one grid row
        /// with column widths in the ratio 1:2:2.
        /// </summary>
        private class CustomCell : ViewCell
        {
            Switch checkedText;
            Label nameText;
            MyPicker scoreText;
            Label ID;
            public CustomCell()
            {
                ID = new Label();
                ID.TextColor = Color.Black;
                ID.SetBinding(Label.TextProperty, "ID", BindingMode.Default);

                checkedText = new Switch();
                // Switch.IsToggled binds two-way by default, so toggling writes back to Checked,
                // which GetItems reads.
                checkedText.SetBinding(Switch.IsToggledProperty, "Checked", BindingMode.Default);

                nameText = new Label();
                nameText.TextColor = Color.Black;
                nameText.VerticalTextAlignment = TextAlignment.Center;
                nameText.HorizontalTextAlignment = TextAlignment.Start;
                nameText.FontSize = 20;
                nameText.SetBinding(Label.TextProperty, "Name", BindingMode.Default);

                scoreText = new MyPicker();
                scoreText.TextColor = Color.Black;
                scoreText.BackgroundColor = Color.White;
                scoreText.VerticalTextAlignment = TextAlignment.Center;
                scoreText.HorizontalTextAlignment = TextAlignment.Start;
                scoreText.FontSize = 20;
                scoreText.SetBinding(Picker.ItemsSourceProperty, "Score", BindingMode.Default);
                scoreText.SetBinding(MyPicker.ColourProperty, "ScoreColour", BindingMode.Default);
                // Picker.SelectedIndex binds two-way by default, so the user's choice is written
                // back to ScoreIndex.
                scoreText.SetBinding(Picker.SelectedIndexProperty, "ScoreIndex", BindingMode.Default);
                scoreText.SelectedIndexChanged += ScoreText_SelectedIndexChanged;

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(2, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(2, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);

                grid.Children.Add(checkedText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                grid.Children.Add(scoreText, 2, 0);
                View = grid;
            }

            /// <summary>
            /// Sets the picker text to the chosen option's colour. p.clr has one entry per option
            /// because SplitText fills both lists in step. A picker with more than one option also
            /// switches the row on, which makes choosing a score enough for the row to be saved. A
            /// one-option picker never toggles the switch.
            /// </summary>
            private void ScoreText_SelectedIndexChanged(object sender, EventArgs e)
            {
                MyPicker p = (MyPicker)sender;
                // SelectedIndex is -1 when the selection is cleared, and then there is no colour.
                if (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count)
                {
                    p.TextColor = p.clr[p.SelectedIndex];
                }
                if (p.Items.Count > 1)
                {
                    checkedText.IsToggled = true;
                }
            }
        }

        /// <summary>
        /// Cell used when comments are on: it adds a comment entry in a fourth column (widths
        /// 1:2:2:2). The picker and the entry each sit inside a black StackLayout with padding 1,
        /// which draws a one-unit black border around them.
        /// </summary>
        private class CustomCellComments : ViewCell
        {
            Switch checkedText;
            Label nameText;
            MyPicker scoreText;
            Entry commentText;
            Label ID;
            public CustomCellComments()
            {
                ID = new Label();
                ID.TextColor = Color.Black;
                ID.SetBinding(Label.TextProperty, "ID", BindingMode.Default);

                checkedText = new Switch();
                checkedText.SetBinding(Switch.IsToggledProperty, "Checked", BindingMode.Default);

                nameText = new Label();
                nameText.TextColor = Color.Black;
                nameText.VerticalTextAlignment = TextAlignment.Center;
                nameText.HorizontalTextAlignment = TextAlignment.Start;
                nameText.FontSize = 20;
                nameText.SetBinding(Label.TextProperty, "Name", BindingMode.Default);

                scoreText = new MyPicker();
                scoreText.TextColor = Color.Black;
                scoreText.BackgroundColor = Color.White;
                scoreText.VerticalTextAlignment = TextAlignment.Center;
                scoreText.HorizontalTextAlignment = TextAlignment.Start;
                scoreText.FontSize = 20;
                scoreText.SetBinding(Picker.ItemsSourceProperty, "Score", BindingMode.Default);
                scoreText.SetBinding(MyPicker.ColourProperty, "ScoreColour", BindingMode.Default);
                scoreText.SetBinding(Picker.SelectedIndexProperty, "ScoreIndex", BindingMode.Default);
                scoreText.SelectedIndexChanged += ScoreText_SelectedIndexChanged;

                commentText = new Entry();
                commentText.TextColor = Color.Black;
                commentText.BackgroundColor = Color.White;
                commentText.VerticalTextAlignment = TextAlignment.Center;
                commentText.HorizontalTextAlignment = TextAlignment.Start;
                commentText.FontSize = 20;
                // Entry.Text binds two-way by default, so typed text goes back to Comments, which
                // GetItems writes out.
                commentText.SetBinding(Entry.TextProperty, "Comments", BindingMode.Default);
                // Rows with CommentVisible false hide the entry while keeping the column.
                commentText.SetBinding(Entry.IsVisibleProperty, "CommentVisible", BindingMode.Default);

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                ColumnDefinition cd = new ColumnDefinition();
                cd.Width = new GridLength(1, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(2, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(2, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                cd = new ColumnDefinition();
                cd.Width = new GridLength(2, GridUnitType.Star); grid.ColumnDefinitions.Add(cd);
                grid.Children.Add(checkedText, 0, 0);
                grid.Children.Add(nameText, 1, 0);

                StackLayout parent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(1),
                    BackgroundColor = Color.Black
                };
                grid.Children.Add(parent, 2, 0);
                parent.Children.Add(scoreText);

                parent = new StackLayout()
                {
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    Padding = new Thickness(1),
                    BackgroundColor = Color.Black
                };
                grid.Children.Add(parent, 3, 0);
                parent.Children.Add(commentText);
                View = grid;
            }

            /// <summary>
            /// Same behaviour as CustomCell's handler: it colours the chosen option and switches
            /// the row on when there is more than one option.
            /// </summary>
            private void ScoreText_SelectedIndexChanged(object sender, EventArgs e)
            {
                MyPicker p = (MyPicker)sender;
                if (p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count)
                {
                    p.TextColor = p.clr[p.SelectedIndex];
                }
                if (p.Items.Count > 1)
                {
                    checkedText.IsToggled = true;
                }
            }

        }
    }
}
