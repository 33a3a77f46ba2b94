/*
 * Shows the follow-ups recorded against the incident whose id is in IncidentDetails.m_nID, and
 * lets the user add a new one. The constructor sends three queries. Their callbacks fill,
 * separately, the witness list, the follow-up list bound to cbFollow, and the staff-name picker.
 * Tapping a listed follow-up copies it into the form and disables Save; Clear empties the form for
 * a new entry. Saving encrypts the field list into an AddFollowUp call and builds an HTML email
 * body: the new entry first, then earlier follow-ups and witness comments merged by date. The call
 * is then queued under the "AddIncident" property when offline, or sent to the server.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FollowUps : ContentPage
	{
        /// <summary>
        /// Staff rows as [DOC_ID, surname, first name], kept so Clear_Tapped can rebuild the name
        /// picker without querying again.
        /// </summary>
        string[][] szEmployeeDetails;
        /// <summary>
        /// Existing follow-ups in DOC_ID order; the same list is the ItemsSource of cbFollow and
        /// the source of the earlier entries in the email.
        /// </summary>
        List<AreaDisplay> areas = new List<AreaDisplay>();

        /// <summary>
        /// One witness comment row for this incident; fields hold the query's columns as text, with
        /// Date parsed only when the email is built.
        /// </summary>
        private class Witness
        {
            public string Date = "";
            public string Name = "";
            public string Comments = "";
        }
        /// <summary>
        /// Filled by HandleReturnWitness and read only by Save_Tapped, so a save made before that
        /// reply arrives sends no witness rows.
        /// </summary>
        List<Witness> wt = new List<Witness>();

        /// <summary>
        /// One block of email rows paired with the date used to place it in the merged list.
        /// </summary>
        private class emailOrder
        {
            public DateTime dt;
            public string hHtml = "";
        }

        /// <summary>
        /// Sets the form to the current date and time, starts the three lookups, fills the fixed
        /// grade choices and hides the back button so the page is left through Cancel, Save or a
        /// send failure.
        /// </summary>
        public  FollowUps ()
		{
			InitializeComponent ();

            DateTime dt_n = DateTime.Now;
            DateOccurred.Date = dt_n;
            // TimePicker holds a TimeSpan, so the time of day is the current moment minus
            // midnight, e.g. 14:30:12 gives 14:30:12 since midnight.
            TimeOccurred.Time = dt_n - dt_n.Date;

            // Witness comments come back newest DOC_ID first; Save_Tapped re-sorts them by their
            // date anyway.
            String szSQL = "select WitnessCommentsDate, WitnessCommentsStaffName, WitnessCommentsComments from template_60116 where WitnessCommentsRefId=" + IncidentDetails.m_nID.ToString() + " order by DOC_ID desc ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60116&szSQL=" + App.Encrypt(szSQL), this.HandleReturnWitness, this.HandleFail, true, null, IncidentDetails.m_bOffline);

            szSQL = "select IncidentFollowUpDate, IncidentFollowUpEmployee, IncidentFollowUpStaffGrade, IncidentFollowUpAdviceGiven, IncidentFollowUpAction from template_60109 where IncidentFollowUpRefId=" + IncidentDetails.m_nID.ToString() + " order by DOC_ID ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60090&szSQL=" + App.Encrypt(szSQL), this.HandleReturn, this.HandleFail, true, null, IncidentDetails.m_bOffline);

            // Only current staff (CARERSFormerResident=0) with a positive DOC_ID, sorted by
            // surname then first name, which is also the order they appear in cbName.
            szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), this.HandleReturn1006, this.HandleFail, true, null, IncidentDetails.m_bOffline);

            cbGrade.Items.Add("Registered Manager");
            cbGrade.Items.Add("Deputy Manager");
            cbGrade.Items.Add("On Call Manager");
            cbGrade.Items.Add("Member of the PBS Team");

            // Index 0 is "Registered Manager", the default grade for a new follow-up.
            cbGrade.SelectedIndex = 0;

            dtStack.IsEnabled = false;
            Pad23.IsEnabled = false;

            NavigationPage.SetHasBackButton(this, false);

            BrandPage();
        }

        /// <summary>
        /// Colours the three buttons with the app-wide hex colour strings held in App.mp.
        /// </summary>
        public void BrandPage()
        {
            btnClear.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnClear.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        /// <summary>
        /// Rebuilds wt from the returned rows; a null reply leaves the previous list untouched,
        /// while a reply with no rows empties it.
        /// </summary>
        public bool HandleReturnWitness(string szIn)
        {
            if (szIn != null)
            {
                String[][] szWitness_Details = App.mp.getReturnedRows(szIn);
                wt.Clear();

                if (szWitness_Details != null)
                {
                    for (int i = 0; i < szWitness_Details.Length; i++)
                    {
                        Witness w = new Witness();
                        w.Date = szWitness_Details[i][0];
                        w.Name = szWitness_Details[i][1];
                        w.Comments = szWitness_Details[i][2];
                        wt.Add(w);
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// Field list is "name:::value;;;" pairs, encrypted and passed as the szSQL argument of
        /// AddFollowUp, with the email recipients' part appended after it.
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e)
        {
            string szSQL = "";
            // Date and time go in as "yyyy-MM-dd hh:mm"; the TimeSpan "hh" gives 00–23, so 9:05 pm
            // becomes "21:05".
            szSQL += "IncidentFollowUpDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString("hh\\:mm") + ";;;";

            if (cbName.SelectedIndex > -1)
            {
                szSQL += "IncidentFollowUpEmployee:::" + cbName.Items[cbName.SelectedIndex] + ";;;";
            }
            else
            {
                // With no selection the value is a single space rather than empty.
                szSQL += "IncidentFollowUpEmployee::: ;;;";
            }

            if (cbGrade.SelectedIndex > -1)
            {
                szSQL += "IncidentFollowUpStaffGrade:::" + cbGrade.Items[cbGrade.SelectedIndex] + ";;;";
            }
            else
            {
                szSQL += "IncidentFollowUpStaffGrade::: ;;;";
            }
            szSQL += "IncidentFollowUpAdviceGiven:::" + tbAdviceGiven.Text + ";;;";
            szSQL += "IncidentFollowUpAction:::" + tbAction.Text + ";;;";
            szSQL += "IncidentFollowUpRefId:::" + IncidentDetails.m_nID.ToString() + ";;;";

            String szFunction = "";

            szFunction += "AddFollowUp?szSQL=" + App.Encrypt(szSQL);

            // Rows for the entry being saved come first in the email body, ahead of every earlier
            // follow-up and witness comment.
            string HtmlBody = "<tr>";
            HtmlBody += "<td>Advice Given:";
            HtmlBody += "</td>";
            HtmlBody += "<td>" + tbAdviceGiven.Text;
            HtmlBody += "</td>";
            HtmlBody += "</tr>";
            HtmlBody += "<tr>";
            HtmlBody += "<td>Action:";
            HtmlBody += "</td>";
            HtmlBody += "<td>" + tbAction.Text;
            HtmlBody += "</td>";
            HtmlBody += "</tr>";
            HtmlBody += "<tr>";
            HtmlBody += "<td>Staff Name:";
            HtmlBody += "</td>";
            HtmlBody += "<td>";
            if (cbName.SelectedIndex > -1)
            {
                HtmlBody += cbName.Items[cbName.SelectedIndex];
            }
            HtmlBody += "</td>";
            HtmlBody += "</tr>";
            HtmlBody += "<tr>";
            HtmlBody += "<td>Date:<p></p>";
            HtmlBody += "</td>";
            HtmlBody += "<td>" + DateOccurred.Date.ToString("dd/MM/yyyy ") + TimeOccurred.Time.ToString("hh\\:mm")  + "<p></p>";
            HtmlBody += "</td>";
            HtmlBody += "</tr>";

            // areas is in ascending DOC_ID order, so reversing puts the most recently stored
            // follow-up first before the witness rows are merged in.
            areas.Reverse();

            List<emailOrder> alHtml = new List<emailOrder>();
            foreach (AreaDisplay ad in areas)
            {
                String HtmlBody1 = "";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Advice Given:";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + ad.AdviceGiven;
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Action:";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + ad.Action;
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Staff Name:";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + ad.Name;
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Date:<p></p>";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + ad.Date + "<p></p>";
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";

                emailOrder eo = new emailOrder();
                // Date text from the server must parse here; it becomes the sort key for the merge
                // below.
                eo.dt = DateTime.Parse(ad.Date);
                eo.hHtml = HtmlBody1;
                alHtml.Add(eo);
            }
            // The shown list goes back to its own order.
            areas.Reverse();
            foreach (Witness w in wt)
            {
                String HtmlBody1 = "";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Witness Comments:";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + w.Comments;
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Staff Name:";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + w.Name;
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";
                HtmlBody1 += "<tr>";
                HtmlBody1 += "<td>Date:<p></p>";
                HtmlBody1 += "</td>";
                HtmlBody1 += "<td>" + w.Date + "<p></p>";
                HtmlBody1 += "</td>";
                HtmlBody1 += "</tr>";

                DateTime dt = DateTime.Parse(w.Date);
                bool bPast = false;

                // Inserts the witness block before the first entry dated earlier than it, and
                // appends it if none is. Example: entries dated the 10th and 5th with a witness on
                // the 7th: the 10th is not earlier, the 5th is, so it goes at index 1, giving
                // 10th, 7th, 5th. Entries with equal dates keep the witness after them.
                for (int i = 0; i < alHtml.Count; i++)
                {
                    if (alHtml[i].dt < dt)
                    {
                        emailOrder eo = new emailOrder();
                        eo.dt = DateTime.Parse(w.Date);
                        eo.hHtml = HtmlBody1;
                        alHtml.Insert(i, eo);
                        bPast = true;
                        break;
                    }
                }
                if (!bPast)
                {
                    emailOrder eo = new emailOrder();
                    eo.dt = DateTime.Parse(w.Date);
                    eo.hHtml = HtmlBody1;
                    alHtml.Add(eo);
                }
            }

            // Concatenates the merged blocks after the new entry's rows to form the full table
            // body.
            for (int i = 0; i < alHtml.Count; i++)
            {
                HtmlBody += alHtml[i].hHtml;
            }
            // The value returned for this HTML is appended to the function string, closed with
            // ":::;;;" like the field pairs.
            szFunction += IncidentDetails.m_IncidentDetails.SendIncidentEmailsFollowUp( HtmlBody) + ":::;;;";

            // Offline saves are queued instead of sent; nothing is popped here, so the page stays
            // open.
            if (Incidents.m_bOffline)
            {

                // Calls are concatenated onto any earlier queued text under "AddIncident", so one
                // stored string can hold several pending calls back to back.
                var szExisting = ""; ;
                if (Application.Current.Properties.ContainsKey("AddIncident"))
                    szExisting = Application.Current.Properties["AddIncident"] as string;

                szExisting += szFunction;

                Application.Current.Properties["AddIncident"] = szExisting;
            }
            else
            {
                // On success HandleSave60109 closes the page; on failure HandleSendFail stores the
                // call for a later resend.
                App.mp.CallServerFunctionRetryOff(this, szFunction, this.HandleSave60109, this.HandleSendFail, true, "SavedRecord", IncidentDetails.m_bOffline);
            }
        }

        /// <summary>
        /// Adds the failed call to App.fds and persists it, tells the user how to resend it from
        /// the home page, then closes this page.
        /// </summary>
        public bool HandleSendFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            this.Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// The server reply is not inspected; any success simply returns to the previous page.
        /// </summary>
        public bool HandleSave60109(string szIn)
        {
            this.Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Fills cbName as "Surname, First name" and selects the row whose DOC_ID equals the
        /// logged-in user's id; if several match the last wins, and if none does the first name is
        /// chosen.
        /// </summary>
        public bool HandleReturn1006(string szIn)
        {
            szEmployeeDetails = App.mp.getReturnedRows(szIn);
            int n = 0;
            foreach (string[] row in szEmployeeDetails)
            {
                string szName = row[1] + ", " + row[2];
                cbName.Items.Add(szName);
                if (row[0] == App.mp.szLogID.ToString())
                {
                    cbName.SelectedIndex = n;
                }
                n++;
            }

            // With no rows, nothing is selected and SelectedIndex stays -1, so Save sends a blank
            // employee.
            if (szEmployeeDetails.Length > 0)
            {
                if (cbName.SelectedIndex == -1)
                {
                    cbName.SelectedIndex = 0;
                }
            }

            return true;
        }

        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();

        }
        /// <summary>
        /// Rebuilds areas from the follow-up rows and binds it to cbFollow, each row drawn with
        /// CustomCell; a null reply or null rows leave the list as it was.
        /// </summary>
        public bool HandleReturn(String szIn)
        {
            if (szIn != null)
            {
                String[][] szReturnDetails = App.mp.getReturnedRows(szIn);
                areas.Clear();
                if (szReturnDetails != null)
                {
                    for (int i = 0; i < szReturnDetails.Length; i++)
                    {
                        AreaDisplay ad = new AreaDisplay();
                        ad.Date = szReturnDetails[i][0];
                        ad.Name = szReturnDetails[i][1];
                        ad.Grade = szReturnDetails[i][2];
                        ad.AdviceGiven = szReturnDetails[i][3];
                        ad.Action = szReturnDetails[i][4];
                        areas.Add(ad);
                    }
                    cbFollow.ItemsSource = areas;
                    cbFollow.ItemTemplate = new DataTemplate(typeof(CustomCell));
                }
            }
            return true;
        }

        /// <summary>
        /// Runs on a tap in cbFollow, so e is an ItemTappedEventArgs whose Item is an AreaDisplay.
        /// It copies that follow-up into the form and disables Save so a shown record is not stored
        /// again until Clear is pressed.
        /// </summary>
        void cbJobSheet_SelectionChanged(object sender, EventArgs e)
        {
            AreaDisplay ad = (AreaDisplay)((ItemTappedEventArgs)e).Item;
            try
            {
                // A date that will not parse is ignored and the pickers keep their current values.
                DateTime dt = DateTime.Parse(ad.Date);
                DateOccurred.Date = dt;
                TimeOccurred.Time = dt - dt.Date;
            }
            catch
            {
            }

            // Name and grade are matched by exact text; no match keeps the current selection, and
            // the last match wins.
            int i = 0;
            foreach (string sz in cbName.Items)
            {
                if (sz == ad.Name)
                {
                    cbName.SelectedIndex = i;
                }
                i++;
            }
            tbAdviceGiven.Text = ad.AdviceGiven;
            tbAction.Text = ad.Action;
            i = 0;
            foreach (string sz in cbGrade.Items)
            {
                if (sz == ad.Grade)
                {
                    cbGrade.SelectedIndex = i;
                }
                i++;
            }
            btnSave.IsEnabled = false;
        }



        /// <summary>
        /// Used for the three lookups; shows an alert and leaves the page as it is.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        /// <summary>
        /// Resets the form for a new entry and re-enables Save after viewing an existing follow-up.
        /// </summary>
        private void Clear_Tapped(object sender, EventArgs e)
        {

            btnSave.IsEnabled = true;
            DateTime dt_n = DateTime.Now;
            DateOccurred.Date = dt_n;
            TimeOccurred.Time = dt_n - dt_n.Date;
            cbName.Items.Clear();
            // When the logged-in user is in the staff rows they are selected and the name picker
            // is locked; otherwise nothing is selected and the picker keeps its enabled state.
            if (szEmployeeDetails != null)
            {
                foreach (string[] row in szEmployeeDetails)
                {
                    string szName = row[1] + ", " + row[2];
                    cbName.Items.Add(szName);
                    if (App.mp.szLogID.ToString() == row[0])
                    {
                        cbName.SelectedItem = szName;
                        cbName.IsEnabled = false;
                    }
                }
            }
            tbAdviceGiven.Text = "";
            tbAction.Text = "";
            // Back to the default grade, "Registered Manager".
            cbGrade.SelectedIndex = 0;
        }
        /// <summary>
        /// Row template for cbFollow: five centred black labels bound by name to the AreaDisplay
        /// properties.
        /// </summary>
        private class CustomCell : ViewCell
        {
            private Label dateText;
            private Label nameText;
            private Label gradeText;
            private Label adviceText;
            private Label actionText;

            public CustomCell()
            {

                dateText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                dateText.SetBinding(Label.TextProperty, "Date");
                nameText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center};
                nameText.SetBinding(Label.TextProperty, "Name");
                gradeText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                gradeText.SetBinding(Label.TextProperty, "Grade");
                adviceText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center};
                adviceText.SetBinding(Label.TextProperty, "AdviceGiven");
                actionText = new Label { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center};
                actionText.SetBinding(Label.TextProperty, "Action");


                // One row and five equal star-sized columns, so date, name, grade, advice and
                // action each take a fifth of the width.
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());


                grid.Children.Add(dateText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                grid.Children.Add(gradeText, 2, 0);
                grid.Children.Add(adviceText, 3, 0);
                grid.Children.Add(actionText, 4, 0);

                View = grid;
            }
        }

        /// <summary>
        /// One follow-up row as text, used both for list binding and for rebuilding the email; Date
        /// must parse with DateTime.Parse when saving.
        /// </summary>
        private class AreaDisplay
        {
            public string Date { get; set; }
            public string Name { get; set; }
            public string Grade { get; set; }
            public string AdviceGiven { get; set; }
            public string Action { get; set; }
        }
    }
}
