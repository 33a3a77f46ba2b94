/*
 * Shows a care-notes form for one person. It fetches the list of evaluations, builds an input row
 * for each item of the chosen evaluation, and posts the answers back to the server. Control runs
 * through server callbacks: the constructor requests evaluations, HandleReturn fills
 * cbEvaluations, a selection change requests the item XML, HandleGeneral builds the rows and then
 * requests care plans, and HandlePlan stores them for Save. The items list, the evaluation rows
 * and the children of mainPanel must stay in step, because Save and DropOpts_SelectedIndexChanged
 * find each item's control by its position in mainPanel. Saving first opens a carecomments page
 * when comments are enabled and otherwise calls Save directly. Its reply is handled by HandleSave,
 * and a failed send is queued by HandleSendFail.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Xml.Linq;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class carenotes : ContentPage
	{
        /// <summary>
        /// Person ID sent as nID and nNameID in every request and joined into the keys passed with
        /// the server calls.
        /// </summary>
        String m_szID = "";
        /// <summary>
        /// Evaluation ID fixed by the caller. An empty string lets the user choose, and a match in
        /// HandleReturn locks the picker to that evaluation.
        /// </summary>
        String m_szEval = "";
        /// <summary>
        /// Passed unchanged as the last argument of every server call made from this page.
        /// </summary>
        bool m_bOffline;
        /// <summary>
        /// Rows from the evaluations reply. Column 0 is the shown name and column 1 the evaluation
        /// ID; columns 3, 5, 6 and 7, when present, hold the flags read in
        /// cbEvaluations_SelectedIndexChanged.
        /// </summary>
        string[][] szEvaluationsRows;
        /// <summary>
        /// Care plan rows stored by HandlePlan. Save reads columns 3 and 4 of the first row to pick
        /// nPlanID, and sends "0" while this is null.
        /// </summary>
        string[][] szPlans;
        public string notestaken;
        /// <summary>
        /// Set when evaluation column 6 is "1": choice controls then start with nothing selected
        /// instead of the last saved option.
        /// </summary>
        bool bClearDD;
        /// <summary>
        /// Set when evaluation column 7 is "1": text entries then start empty instead of showing
        /// the last saved text.
        /// </summary>
        bool bClearText;
        /// <summary>
        /// False while HandleGeneral rebuilds the form and true once it has finished; read by
        /// DropOpts_SelectedIndexChanged.
        /// </summary>
        bool init;
        /// <summary>
        /// When true, Save_Tapped opens carecomments before saving. Evaluation column 5 holding
        /// anything other than "1" turns it off.
        /// </summary>
        bool m_bComments;
        /// <summary>
        /// One evaluation item parsed from an ITEM element. All items are kept in items, but only
        /// those whose evalid matches the selected evaluation get a row in mainPanel.
        /// </summary>
        private class insp
        {
            /// <summary>
            /// Options in the order they were added to the item's Picker, so pp.SelectedIndex
            /// indexes this list. It stays empty when the item is shown as buttons.
            /// </summary>
            public List<opts> options;
            /// <summary>
            /// Position of this item's Grid among mainPanel.Children. It is assigned in
            /// HandleGeneral and used by Save and DropOpts_SelectedIndexChanged to find the item's
            /// control.
            /// </summary>
            public int myID;
            public String description = "";
            /// <summary>
            /// Value of LASTSELECTION: the option text to preselect, or the text to prefill an
            /// Entry with.
            /// </summary>
            public String lastOption = "";
            /// <summary>
            /// "1" gives the item option buttons or a Picker; any other value gives a free-text
            /// Entry.
            /// </summary>
            public String dropDown = "";
            public String selectedOption = "";
            public String id = "";
            /// <summary>
            /// Compared with column 1 of the selected evaluation row to decide whether the item is
            /// shown and saved.
            /// </summary>
            public String evalid = "";
        }

        /// <summary>
        /// Replaced with a new list on every HandleGeneral reply that contains the closing ITEMS
        /// tag.
        /// </summary>
        List<insp> items = new List<insp>();

        /// <summary>
        /// Opens the page with no fixed evaluation, so the user picks one or the last used one is
        /// restored.
        /// </summary>
        public carenotes (String szID, String szSite, bool bOffline ){
            carenotesIn(szID, szSite, bOffline, "");
        }

         public carenotes (String szID, String szSite, bool bOffline, String szEval)
		{
            carenotesIn(szID, szSite, bOffline, szEval);
        }
        /// <summary>
        /// Shared body of both constructors. The reply to the final request goes to HandleReturn,
        /// which fills the evaluation picker.
        /// </summary>
        public void carenotesIn(String szID, String szSite, bool bOffline, String szEval)
        {
            m_bOffline = bOffline;
            // Must run before BrandPage and the label assignments below, since those controls are
            // created here.
            InitializeComponent();
            BrandPage();
            m_szID = szID;
            m_szEval = szEval;
            lblSite.Text = szSite;
            // The date pickers and the date labels both start at the moment the page opens. When
            // an evaluation hides the pickers (column 3 is "0"), the labels are shown instead.
            // Save still reads the pickers, so the record keeps this opening time unless the
            // pickers were changed while they were visible.
            DateTime datetime = DateTime.Now;
            this.DateFrom.Date = datetime;
            this.FromTime.Time = new TimeSpan(datetime.Hour, datetime.Minute, datetime.Second);
            lblDateFrom.Text = datetime.ToString("dd/MM/yyyy");
            lblFromTime.Text = datetime.ToString("HH:mm");

            // The navigation bar back button is hidden, so the page's own Back button
            // (Back_Tapped) is what pops it.
            NavigationPage.SetHasBackButton(this, false);
            m_bComments = true;
            // "Evaluations" plus the ID is passed as the key for this call, and failures go to
            // HandleFail.
            App.mp.CallServerFunctionRetryOff(this, "HCAndroidEvaluations?nID=" + szID, HandleReturn, HandleFail, true, "Evaluations" + szID, m_bOffline);
        }
        public void BrandPage()
        {
            // Company name and text colour come from App.mp. Both buttons get a transparent
            // background with that colour as their text colour.
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.Transparent;
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.Transparent;
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        /// <summary>
        /// Only shows an alert and returns true to the server-call helper.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        
        /// <summary>
        /// Fills cbEvaluations from the evaluations reply and picks a starting entry. A null reply
        /// leaves the picker empty.
        /// </summary>
        public bool HandleReturn(String szIn)
        {
            if (szIn != null)
            {

                // Stored before any item is added or selected, because setting SelectedIndex
                // raises cbEvaluations_SelectedIndexChanged, which reads these rows.
                szEvaluationsRows = App.mp.getReturnedRows(szIn);

                int nCount = 0;
                String sLast = "";
                // The last evaluation ID chosen, written by cbEvaluations_SelectedIndexChanged
                // into the application properties.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Evaluations"))
                {
                    sLast = Xamarin.Forms.Application.Current.Properties["Evaluations"] as String;
                }
                lblEval.IsVisible = false;
                foreach (String[] row in szEvaluationsRows) { 
                    cbEvaluations.Items.Add(row[0]);
                    // A fixed evaluation is selected, and the picker is replaced by a read-only
                    // label showing its name.
                    if (m_szEval == row[1] && m_szEval != "")
                    {
                        cbEvaluations.SelectedIndex = nCount;
                        cbEvaluations.IsVisible = false;
                        lblEval.Text = row[0];
                        lblEval.IsVisible = true;                        
                    }
                    else if (m_szEval == "" && sLast == row[1])
                    {
                        // Without a fixed evaluation, the last chosen one is restored if it is
                        // still in the list. Example: sLast "12" with rows whose IDs are "10" and
                        // "12" selects index 1.
                        cbEvaluations.SelectedIndex = nCount;
                    }
                    nCount++;
                }
                // Falls back to the first evaluation when neither rule matched, so a non-empty
                // list always ends with a selection.
                if (cbEvaluations.Items.Count > 0 && cbEvaluations.SelectedIndex < 0)
                {
                    cbEvaluations.SelectedIndex = 0;
                }
                
            }            
            return true;
        }

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// When comments are enabled, the carecomments page receives this page; otherwise Save runs
        /// at once with an empty comment.
        /// </summary>
        async void Save_Tapped(object sender, EventArgs e)
        {
            if (m_bComments)
            {
                await Navigation.PushAsync(new carecomments(this));
            }
            else
            {
                
                Save("");
            }
        }
        /// <summary>
        /// Passes comment text through to Save, which sends it as szComment.
        /// </summary>
        public void SaveComments(String szComments)
        {
            
            Save(szComments);

        }

        /// <summary>
        /// Collects the answer to every shown item, builds the save query and sends it. Returns
        /// true once the request is issued.
        /// </summary>
        public Boolean Save(String szComments)
        {
            // Without an evaluation chosen there is nothing to save.
            if (szEvaluationsRows == null || cbEvaluations.SelectedIndex < 0)
                return false;
            String arr = "";
            // Items of other evaluations are skipped, so only the rows currently in mainPanel are
            // saved.
            foreach (insp iss in items)
            {

                if (iss.evalid == this.szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                {

                    String selection = "";
                    String sNote = "";
                    int nCount = 0;
                    // nCount counts every child of mainPanel. Since HandleGeneral adds only item
                    // Grids, it equals the myID of the Grid being looked at.
                    foreach (View vv in mainPanel.Children)
                    {
                        if (vv.GetType() == typeof(Grid) && iss.myID == nCount)
                        {
                            foreach (View vvv in ((Grid)vv).Children)
                            {
                                if (vvv.GetType() == typeof(StackLayout))
                                {
                                    // The StackLayout holds one control: an Entry, a Picker or a
                                    // Grid of NotesButtons. Each kind sets selection in its own
                                    // way.
                                    foreach (View vvvv in ((StackLayout)vvv).Children)
                                    {
                                        if (vvvv.GetType() == typeof(Entry))
                                        {
                                            selection = ((Entry)vvvv).Text;
                                        }
                                        if (vvvv.GetType() == typeof(Picker))
                                        {
                                            Picker pp = (Picker)vvvv;
                                            // The picker's item text includes the "*" alarm suffix
                                            // when the option had one.
                                            selection = (String)pp.SelectedItem;
                                            if (selection == null)
                                            {
                                                selection = "";
                                            }

                                            // A note is taken only when the chosen option is
                                            // flagged for notes, since options and picker items
                                            // share indexes.
                                            if (iss.options.Count > pp.SelectedIndex && pp.SelectedIndex != -1)
                                            {
                                                if (iss.options[pp.SelectedIndex].note)
                                                {
                                                    sNote = iss.options[pp.SelectedIndex].notes;
                                                }
                                            }
                                        }
                                        if (vvvv.GetType() == typeof(Grid))
                                        {
                                            foreach (View vvvvv in ((Grid)vvvv).Children)
                                            {
                                                if (vvvvv.GetType() == typeof(NotesButton))
                                                {
                                                    NotesButton bb = (NotesButton)vvvvv;
                                                    // A button whose background is not white is the
                                                    // selected one, as set by Button_Clicked or by
                                                    // HandleGeneral's preselection. If none is
                                                    // highlighted, the selection stays empty.
                                                    if (bb.BackgroundColor != Color.White)
                                                    {
                                                        selection = bb.Text;
                                                        sNote = "";
                                                        if (bb.note != null)
                                                        {
                                                            sNote = bb.note.notes;
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        nCount++;
                    }
                    // Each item adds one record of four encrypted fields joined by ":::" and ended
                    // by ";;;". Example: two saved items give
                    // "d1:::s1:::i1:::n1;;;d2:::s2:::i2:::n2;;;", with each field encrypted.
                    arr = arr + App.Encrypt(iss.description) + ":::" + App.Encrypt(selection) + ":::" + App.Encrypt(iss.id) + ":::" + App.Encrypt(sNote) + ";;;";
                }
            }
            // Only the first care plan row is examined because of the break below. If its column 4
            // is not "0", its column 3 becomes the plan ID; otherwise "0" is sent.
            String nPlanID = "0";
            for (int i = 0; szPlans != null && i < szPlans.Length; i++)
            {
                if (szPlans[i][4] != "0")
                {
                    nPlanID = szPlans[i][3];
                }
                break;
            }
            String mydate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Date of DateFrom plus the hours and minutes of FromTime, with seconds always 00.
            // Example: a time of 9:05:41 gives "09:05:00" after the date.
            String pdate = DateFrom.Date.ToString("yyyy-MM-dd ") + FromTime.Time.Hours.ToString("D2") + ":" + FromTime.Time.Minutes.ToString("D2") + ":00";
            // The user name, evaluation name and comment pass through App.Encrypt. The evaluation
            // ID comes from column 1 and the name from column 0 of the selected row, and nOptID is
            // always 0.
            String szIn = "HCAndroidSaveEvalCommentDate?phonetime=" + pdate +"&nNameID=" + m_szID + "&name=" + App.Encrypt(App.mp.m_szLastUser) + "&nEvalID=" + szEvaluationsRows[cbEvaluations.SelectedIndex][1] + "&eval=" + App.Encrypt(szEvaluationsRows[cbEvaluations.SelectedIndex][0]) + "&nOptID=0" + "&EvalItems=" + arr + "&nPlanID=" + nPlanID + "&szComment=" + App.Encrypt(szComments) + "&actualtime=" + mydate;
            // The reply goes to HandleSave, and a failed send goes to HandleSendFail, which keeps
            // the data for later sending.
            App.mp.CallServerFunctionRetryOff(this, szIn, HandleSave, HandleSendFail, true, "SavedRecord", m_bOffline);

            return true;
        }
        

        /// <summary>
        /// Applies the selected evaluation's flags, remembers the evaluation and requests its
        /// items. Every flag is reset first, so a shorter row leaves the defaults in place.
        /// </summary>
        private void cbEvaluations_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (szEvaluationsRows != null && szEvaluationsRows.Length > 0)
            {
                if (cbEvaluations.SelectedIndex >= 0)
                {
                    this.DateFrom.IsVisible = true;
                    this.FromTime.IsVisible = true;
                    lblDateFrom.IsVisible = false;
                    lblFromTime.IsVisible = false;
                    bClearDD = false;
                    bClearText = false;
                    m_bComments = true;
                    // The length checks guard against short rows. Example: an 8-column row with
                    // "0" at 3, "0" at 5 and "1" at 6 and 7 shows the date labels, turns comments
                    // off, clears both kinds of input and hides lblLast.
                    if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 4)
                    {
                        if (szEvaluationsRows[cbEvaluations.SelectedIndex][3] == "0")
                        {
                            this.DateFrom.IsVisible = false;
                            this.FromTime.IsVisible = false;
                            lblDateFrom.IsVisible = true;
                            lblFromTime.IsVisible = true;
                        }
                    }
                    if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 6)
                    {
                        if (szEvaluationsRows[cbEvaluations.SelectedIndex][5] != "1")
                        {
                            m_bComments = false;
                        }
                    }
                    if (szEvaluationsRows[cbEvaluations.SelectedIndex].Length >= 8)
                    {

                        if (szEvaluationsRows[cbEvaluations.SelectedIndex][6] == "1")
                        {
                            bClearDD = true;
                        }
                        if (szEvaluationsRows[cbEvaluations.SelectedIndex][7] == "1")
                        {
                            bClearText = true;
                        }
                    }

                    // The last-entry line is hidden only when both choices and text are cleared,
                    // since then nothing from the last record is shown.
                    if (bClearDD && bClearText)
                    {
                        lblLast.IsVisible = false;
                    }
                    else
                    {
                        lblLast.IsVisible = true;
                    }


                    // Remembered for HandleReturn, so the next page opens on the same evaluation
                    // when no evaluation is fixed.
                    Xamarin.Forms.Application.Current.Properties["Evaluations"] = szEvaluationsRows[cbEvaluations.SelectedIndex][1];

                    // The items reply goes to HandleGeneral. The key joins the person ID and the
                    // evaluation ID with ":::".
                    App.mp.CallServerFunctionRetryOff(this, "HCEvaluationsItemsFilled?nID=" + m_szID + "&nEvalID=" + this.szEvaluationsRows[cbEvaluations.SelectedIndex][1], HandleGeneral, HandleFail, true, "EvaluationItem" + m_szID + ":::" + szEvaluationsRows[cbEvaluations.SelectedIndex][1], m_bOffline);
                    
                }
            }
        }

        /// <summary>
        /// Queues the failed save in App.fds, persists it through SaveFailData, tells the user
        /// through main.ip and leaves the page. The record is sent later from the home page.
        /// </summary>
        public bool HandleSendFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            
            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Reports the outcome from the first two characters of the reply, where "OK" means
        /// success. A null reply, or one shorter than two characters, shows nothing.
        /// </summary>
        public bool HandleSave(String szIn)
        {
            if (szIn != null)
            {
                if (szIn.Length >= 2)
                {
                    if (szIn.Substring(0, 2) == "OK")
                    {
                        DisplayAlert("Save", "Record successfully saved", "Close");
                        Navigation.PopAsync();
                           
                    }
                    else
                    {
                        
                        DisplayAlert("Communications Problem", "Record was not saved", "Close");
                        
                    }
                    
                }
                
            }
            // The item request is repeated whatever the outcome, so the form is rebuilt from the
            // server's answer for the selected evaluation.
            if (szEvaluationsRows != null && szEvaluationsRows.Length > 0)
            {
                if (cbEvaluations.SelectedIndex >= 0)
                {
                    App.mp.CallServerFunctionRetryOff(this, "HCEvaluationsItemsFilled?nID=" + m_szID + "&nEvalID=" + this.szEvaluationsRows[cbEvaluations.SelectedIndex][1], HandleGeneral, HandleFail, true, "EvaluationItem" + m_szID + ":::" + szEvaluationsRows[cbEvaluations.SelectedIndex][1], m_bOffline);
                }
            }
            return true;
        }


        /// <summary>
        /// Makes the NotesButtons in one Grid act as a single choice. All siblings turn white and
        /// the clicked one takes the brand colours, which is what Save reads as selected.
        /// </summary>
        private void Button_Clicked(object sender, EventArgs e)
        {
            NotesButton myButton = (NotesButton)sender;

            foreach (View vv in ((Grid)myButton.Parent).Children)
            {
                if (vv.GetType() == typeof(NotesButton))
                {
                    ((NotesButton)vv).BackgroundColor = Color.White;
                    ((NotesButton) vv).TextColor = Color.Black;
                }
            }
            myButton.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            myButton.TextColor = Color.FromHex(App.mp.m_szTextColour);
            // Buttons for options flagged for notes carry an opts object, which is handed to
            // carecomments; Save later reads its notes field.
            if (myButton.note != null)
            {
               Navigation.PushAsync(new carecomments(myButton.note));
            }
            

        }


        /// <summary>
        /// Builds one input row for each item of the selected evaluation from the items XML, then
        /// requests the care plans. It relies on an evaluation being selected, which both of its
        /// callers check first.
        /// </summary>
        public bool HandleGeneral(String szIn)
        {
            init = false;
            
            if (szIn != null)
            {
                // The panel is cleared only for a non-null reply. For a null reply the old rows
                // stay, and the care plan request below still runs.
                mainPanel.Children.Clear();
                // Text after the closing tag is cut off before parsing; the 8 added to the index
                // is the length of "</ITEMS>". Example: "<ITEMS>..</ITEMS>xyz" keeps everything up
                // to and including the tag.
                int nIndex = szIn.IndexOf("</ITEMS>");
                if (nIndex != -1)
                {
                    szIn = szIn.Substring(0, nIndex + 8);
                    
                    // The first descendant of the document is its root element.
                    XElement xmlIn = XDocument.Parse(szIn).Descendants().ElementAt<XElement>(0);
                    
                    // All descendants are walked, including OPTIONS and OPTION elements, but only
                    // ITEM elements create items.
                    IEnumerable<XElement> myenList = xmlIn.Descendants();
                    items = new List<insp>();
                    
                    String szLastDate = "";
                    String szLastPerson = "";
                    int nGroup = 0;
                    foreach (XElement en in myenList)
                    {
                        // LASTDATE and LASTSTAFF are read from the root element, so every pass
                        // reads the same values; they form lblLast below.
                        foreach (XAttribute xa in xmlIn.Attributes())
                        {
                            if (xa.Name == "LASTDATE")
                            {
                                szLastDate = xa.Value;
                            }
                            if (xa.Name == "LASTSTAFF")
                            {
                                szLastPerson = xa.Value;
                            }
                        }

                        if (en.Name == "ITEM")
                        {
                            insp iss = new insp();
                            iss.options = new List<opts>();
                            // Every ITEM is added to items, including those of other evaluations.
                            // Those get no row and keep myID 0, and Save and DropOpts filter them
                            // out by evalid.
                            items.Add(iss);
                            foreach (XAttribute xa in en.Attributes())
                            {
                                if (xa.Name == "DESCRIPTION")
                                {
                                    iss.description = xa.Value;
                                }
                                if (xa.Name == "ID")
                                {
                                    iss.id = xa.Value;
                                }
                                if (xa.Name == "EVALID")
                                {
                                    iss.evalid = xa.Value;
                                }
                                if (xa.Name == "DROPDOWN")
                                {
                                    iss.dropDown = xa.Value;
                                }
                                if (xa.Name == "LASTSELECTION")
                                {
                                    iss.lastOption = xa.Value;
                                }

                            }
                            
                            if (iss.evalid == this.szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                            {
                                // Each item's Grid has one column and two equal rows: the
                                // description label in row 0 and a StackLayout holding the input
                                // control in row 1.
                                Grid ll = new Grid();
                                ll.Margin = new Thickness(0);
                                ll.ColumnSpacing = 0;
                                for (int i = 0; i < 2; i++)
                                {
                                    RowDefinition rd = new RowDefinition();
                                    rd.Height = new GridLength(1, GridUnitType.Star);
                                    ll.RowDefinitions.Add(rd);
                                }

                                ColumnDefinition cd = new ColumnDefinition();
                                cd.Width = new GridLength(1, GridUnitType.Star);
                                ll.ColumnDefinitions.Add(cd);

                                Label lb = new Label();
                                lb.TextColor = Color.Black;
                                lb.VerticalTextAlignment = TextAlignment.Center;
                                lb.HorizontalTextAlignment = TextAlignment.Start;
                                lb.Text = iss.description;
                                lb.FontSize = 20;
                                lb.Margin = new Thickness(5, 0, 5, 0);
                                ll.Children.Add(lb, 0, 0);

                                StackLayout ss = new StackLayout();
                                ss.Margin = new Thickness(5, 0, 5, 0);
                                ss.Padding = new Thickness(0);
                                ss.BackgroundColor = Color.Black;
                                ll.Children.Add(ss, 0, 1);
                                if (iss.dropDown == "1")
                                {
                                    int nCount = 0;
                                    Picker pp = new Picker();
                                    pp.TextColor = Color.Black;
                                    pp.BackgroundColor = Color.White;
                                    // Subscribed before any preselection. While the Picker is
                                    // being filled it is not yet in mainPanel, so the handler
                                    // finds no match and opens no notes page.
                                    pp.SelectedIndexChanged += DropOpts_SelectedIndexChanged;
                                    Grid myGrid = new Grid();
                                    myGrid.Margin = new Thickness(0);
                                    myGrid.ColumnSpacing = 0;
                                    myGrid.HorizontalOptions = LayoutOptions.CenterAndExpand;

                                    RowDefinition rdd = new RowDefinition();
                                    rdd.Height = new GridLength(1, GridUnitType.Star);
                                    myGrid.RowDefinitions.Add(rdd);

                                    for (int i = 0; i < nCount; i++)
                                    {
                                        ColumnDefinition cdd = new ColumnDefinition();
                                        if (i == 0)
                                        {
                                            cdd.Width = new GridLength(1, GridUnitType.Star);
                                        }
                                        else
                                        {
                                            cdd.Width = new GridLength(1, GridUnitType.Auto);
                                        }
                                        myGrid.ColumnDefinitions.Add(cdd);
                                    }

                                    // The first pass only counts OPTION elements, because the
                                    // count decides between a Picker and buttons before any option
                                    // is added.
                                    foreach (XElement xe in en.Descendants())
                                    {
                                        if (xe.Name == "OPTIONS")
                                        {
                                            foreach (XElement xx in xe.Descendants())
                                            {
                                                if (xx.Name == "OPTION")
                                                {
                                                    nCount++;
                                                }
                                            }
                                        }

                                    }


                                    int myCount = 0;
                                    foreach (XElement xe in en.Descendants())
                                    {
                                        if (xe.Name == "OPTIONS")
                                        {
                                            foreach (XElement xx in xe.Descendants())
                                            {
                                                if (xx.Name == "OPTION")
                                                {
                                                    String szDesc = "";
                                                    String szAlarm = "";
                                                    Boolean bNote = false;

                                                    // DESCRIPTION gives the text, ALARM "1" adds a "*"
                                                    // suffix, and RELEVANT "1" marks the option as
                                                    // needing a note.
                                                    foreach (XAttribute xa in xx.Attributes())
                                                    {
                                                        if (xa.Name == "DESCRIPTION")
                                                        {
                                                            szDesc = xa.Value;
                                                        }
                                                        if (xa.Name == "ALARM" && xa.Value == "1")
                                                        {
                                                            szAlarm = "*";
                                                        }

                                                        if (xa.Name == "RELEVANT" && xa.Value == "1")
                                                        {
                                                            bNote = true;
                                                        }
                                                       
                                                    }

                                                    // More than three options use a Picker; three or
                                                    // fewer use buttons. Example: four options fill a
                                                    // Picker, while three give buttons in columns 0, 1
                                                    // and 2 of myGrid.
                                                    if (nCount > 3)
                                                    {
                                                        pp.Items.Add(szDesc + szAlarm);
                                                        opts oo = new opts();
                                                        
                                                        // Preselection compares the last selection with the
                                                        // text without its alarm suffix. It is skipped when
                                                        // choices are cleared for this evaluation.
                                                        if (iss.lastOption == szDesc && szDesc != "" && bClearDD == false)
                                                        {
                                                            pp.SelectedItem = szDesc + szAlarm;
                                                            
                                                        }

                                                        oo.note = bNote;
                                                        // Added for every Picker item, so the index in
                                                        // iss.options matches the Picker's index.
                                                        iss.options.Add(oo);

                                                    }
                                                    else
                                                    {
                                                        NotesButton bb = new NotesButton();
                                                        opts oo = new opts();
                                                        // Only note options keep an opts object on the
                                                        // button. Save and Button_Clicked treat a null note
                                                        // as no note.
                                                        if (bNote)
                                                        {
                                                            bb.note = oo;
                                                        }
                                                        else
                                                        {
                                                            bb.note = null;
                                                        }
                                                        bb.BackgroundColor = Color.White;
                                                        bb.TextColor = Color.Black;
                                                        // The last selected option starts highlighted, and
                                                        // Save treats it as chosen even if the user does not
                                                        // tap it.
                                                        if (iss.lastOption == szDesc && szDesc != "" && bClearDD == false)
                                                        {
                                                            bb.BackgroundColor = Color.FromHex(App.mp.m_szColour);
                                                            bb.TextColor = Color.FromHex(App.mp.m_szTextColour);
                                                           
                                                        }
                                                        bb.Text = szDesc + szAlarm;
                                                        bb.HorizontalOptions = LayoutOptions.FillAndExpand;
                                                        bb.WidthRequest = 1000;
                                                        bb.BorderWidth = 1;
                                                        bb.BorderColor = Color.Black;
                                                        bb.Clicked += Button_Clicked;

                                                        myGrid.Children.Add(bb, myCount, 0);
                                                        myCount++;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    if (nCount > 3)
                                    {
                                        ss.Children.Add(pp);
                                    }
                                    else
                                    {
                                        ss.Children.Add(myGrid);
                                    }


                                }
                                else
                                {
                                    // Items that are not dropdowns get a text Entry, prefilled
                                    // with the last text unless text clearing is on.
                                    Entry ee = new Entry();
                                    if (bClearText)
                                    {
                                        ee.Text = "";
                                    }
                                    else
                                    {
                                        ee.Text = iss.lastOption;
                                    }

                                    ee.BackgroundColor = Color.White;
                                    ee.TextColor = Color.Black;
                                    ss.Children.Add(ee);
                                }


                                // The row is added before myID is set to nGroup, so myID is the
                                // Grid's index in mainPanel.
                                mainPanel.Children.Add(ll);
                                iss.myID = nGroup;
                                nGroup++;
                            }
                        }

                    }
                    // Example: LASTDATE "x" and LASTSTAFF "y" show "x - y". Missing attributes
                    // leave empty parts on either side of the dash.
                    lblLast.Text = szLastDate + " - " + szLastPerson;
                }
            }

            
            
            String sp = "";
            
            // Each '/' in the evaluation name is replaced by '_' before the name is used as the
            // szProblem value (escaped for the query string) and in the stored-call key for the
            // care plan request.
            for (int ii = 0; ii < this.szEvaluationsRows[cbEvaluations.SelectedIndex][0].Length; ii++)
            {
                if (szEvaluationsRows[cbEvaluations.SelectedIndex][0][ii] == '/')
                {
                    sp = sp + "_";
                }
                else
                {
                    sp = sp + this.szEvaluationsRows[cbEvaluations.SelectedIndex][0][ii];
                }
            }
            
            // The care plan reply goes to HandlePlan, which fills szPlans for Save's nPlanID.
            App.mp.CallServerFunctionRetryOff(this, "AndroidCarePlans?nID=" + m_szID + "&szProblem=" + Uri.EscapeDataString(sp), HandlePlan, HandleFail, true, "CarePlan" + m_szID + ":::" + sp, m_bOffline);
            // Marks the form as built, for DropOpts_SelectedIndexChanged.
            init = true;
            
            return true;
            
        }

        /// <summary>
        /// Opens carecomments when the user picks a Picker option flagged for notes. It passes that
        /// option's opts object so its note can be filled in.
        /// </summary>
        private void DropOpts_SelectedIndexChanged(object sender, EventArgs e)
        {
            View input = (View)sender;
            String arr = "";
            foreach (insp iss in items)
            {
                // The sender is found by walking the item Grids in mainPanel; only the Picker that
                // raised the event matches input.
                if (iss.evalid == this.szEvaluationsRows[cbEvaluations.SelectedIndex][1])
                {
                    String selection = "";
                    int nCount = 0;
                    foreach (View vv in mainPanel.Children)
                    {

                        if (vv.GetType() == typeof(Grid))
                        {
                            if (iss.myID == nCount)
                            {



                                foreach (View vvv in ((Grid)vv).Children)
                                {
                                    if (vvv.GetType() == typeof(StackLayout))
                                    {
                                        foreach (View vvvv in ((StackLayout)vvv).Children)
                                        {
                                            if (vvvv == input)
                                            {
                                                if (vvvv.GetType() == typeof(Picker))
                                                {
                                                    Picker pp = (Picker)vvvv;
                                                    // iss.options has one entry per Picker item, so the
                                                    // selected index finds the option's flags.
                                                    if (iss.options.Count > pp.SelectedIndex)
                                                    {
                                                        if (iss.options[pp.SelectedIndex] != null)
                                                        {
                                                            if (iss.options[pp.SelectedIndex].note)
                                                            {
                                                                Navigation.PushAsync(new carecomments(iss.options[pp.SelectedIndex]));
                                                            }
                                                        }
                                                    }

                                                }
                                            }

                                        }
                                    }
                                }

                            }

                        }
                        nCount++;
                    }

                    arr = arr + App.Encrypt(iss.description) + ":::" + App.Encrypt(selection) + ":::" + App.Encrypt(iss.id) + ";;;";
                }
            }
            if (init)
            {
                String sa = (String)((Picker)sender).SelectedItem;
            }
        }

        /// <summary>
        /// Stores care plan rows for Save. A null reply keeps the rows already held.
        /// </summary>
        public bool HandlePlan(String szIn)
        {

            if (szIn != null)
            {
                szPlans = App.mp.getReturnedRows(szIn);
            }
            return true;

        }
    }
}
