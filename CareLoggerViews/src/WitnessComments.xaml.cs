/*
 * Lets staff add a witness comment to the current incident and view the earlier ones. The
 * constructor starts three server queries, for follow-ups, existing witness comments and current
 * staff. Their callbacks fill fu, areas (bound to cbFollow) and the cbName picker, and they may
 * finish in any order, so Save_Tapped uses whatever has arrived by then. Saving encodes the form
 * as key:::value;;; pairs and builds an HTML email body that shows the new comment first, then the
 * earlier comments and follow-ups by date. The request is then queued in application properties
 * when offline, or sent. Tapping a listed comment loads it into the form with saving disabled
 * until Clear resets it.
 */
using System;
using System.Collections.Generic;
using System.Net;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Media.Abstractions;
using Plugin.Media;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WitnessComments : ContentPage
    {
        /// <summary>
        /// Rows from the staff query, each holding DOC_ID, surname and first name. HandleReturn1006
        /// fills it, and Clear_Tapped reads it to rebuild the name picker.
        /// </summary>
        string[][] szEmployeeDetails;
        public WitnessComments()
        {
            InitializeComponent();
            DateTime dtCurrent = DateTime.Now;
            DateOccurred.Date = dtCurrent;
            // Subtracting midnight leaves the time of day as a TimeSpan, so 14:35 becomes a
            // 14:35:00 span for the time picker.
            TimeOccurred.Time = dtCurrent - dtCurrent.Date;

            // Follow-ups come newest DOC_ID first. Save_Tapped re-sorts them by date anyway, so
            // this order only affects ties.
            string szSQL = "select IncidentFollowUpDate, IncidentFollowUpEmployee, IncidentFollowUpStaffGrade, IncidentFollowUpAdviceGiven, IncidentFollowUpAction from template_60109 where IncidentFollowUpRefId=" + IncidentDetails.m_nID.ToString() + " order by DOC_ID desc ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60090&szSQL=" + App.Encrypt(szSQL), HandleReturnFollowUp, HandleFail, true,null,IncidentDetails.m_bOffline);

            szSQL = "select WitnessCommentsDate, WitnessCommentsStaffName, WitnessCommentsComments from template_60116 where WitnessCommentsRefId=" + IncidentDetails.m_nID.ToString() + " order by DOC_ID ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60116&szSQL=" + App.Encrypt(szSQL), HandleReturn, HandleFail, true,null,IncidentDetails.m_bOffline);

            szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), HandleReturn1006, HandleFail, true,null,IncidentDetails.m_bOffline);

            // The constructor disables dtStack and Pad20 here, and nothing in this class enables
            // them again.
            dtStack.IsEnabled = false; Pad20.IsEnabled = false;
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();

        }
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
        /// Shared failure callback for the three loading queries. It only alerts the user, and
        /// whatever list the query would have filled stays empty.
        /// </summary>
        public bool HandleFail(FailData fd)
        {

            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        private class FollowUp
        {
            public string Date = "";
            public string Name = "";
            public string Grade = "";
            public string AdviceGiven = "";
            public string Action = "";

        }
        List<FollowUp> fu = new List<FollowUp>();
        /// <summary>
        /// Rebuilds fu from the returned rows, where each row holds date, name, grade, advice and
        /// action at indexes 0 to 4. A null reply leaves the old list untouched, while a reply with
        /// no rows empties it.
        /// </summary>
        public bool HandleReturnFollowUp(string szIn)
        {

            if (szIn != null)
            {
                string[][] szWork = App.mp.getReturnedRows(szIn);
                fu.Clear();
                if (szWork != null)
                    for (int nI = 0; nI < szWork.Length; nI++)
                    {
                        FollowUp followUp = new FollowUp();
                        followUp.Date = szWork[nI][0];
                        followUp.Name = szWork[nI][1];
                        followUp.Grade = szWork[nI][2];
                        followUp.AdviceGiven = szWork[nI][3];
                        followUp.Action = szWork[nI][4];
                        fu.Add(followUp);

                    }
            }
            return true;
        }
        void Save_Tapped(object sender, EventArgs e)
        {
            string szParams = "";
            // The date is written as yyyy-MM-dd and the TimeSpan as hh\:mm, so a 14:35 pick ends
            // with "14:35". The escaped colon is required because TimeSpan formats treat an
            // unescaped ':' as invalid.
            szParams += "WitnessCommentsDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString("hh\\:mm") + ";;;";
            // With no staff selected, a single space is sent as the name so the key still carries
            // a value.
            if (cbName.SelectedIndex > -1)
                szParams += "WitnessCommentsStaffName:::" + cbName.Items[cbName.SelectedIndex] + ";;;";
            else
                szParams += "WitnessCommentsStaffName::: ;;;";

            szParams += "WitnessCommentsComments:::" + tbWitnessComments.Text + ";;;";
            szParams += "WitnessCommentsRefId:::" + IncidentDetails.m_nID.ToString() + ";;;";
            string szSQL = "";
            szSQL += "AddWitnessComments?szSQL=" + App.Encrypt(szParams);

            // The email body starts with the new comment, so it always stays at the top whatever
            // the dates of the rows added below it.
            string emHtml = "<tr>";
            emHtml += "<td>Witness Comments:";
            emHtml += "</td>";
            emHtml += "<td>" + WebUtility.HtmlEncode(tbWitnessComments.Text);
            emHtml += "</td>";
            emHtml += "</tr>";
            emHtml += "<tr>";
            emHtml += "<td>Staff Name:";
            emHtml += "</td>";
            emHtml += "<td>";
            if (cbName.SelectedIndex > -1)
                emHtml += WebUtility.HtmlEncode(cbName.Items[cbName.SelectedIndex]);
            emHtml += "</td>";
            emHtml += "</tr>";
            emHtml += "<tr>";
            emHtml += "<td>Date:<p></p>";
            emHtml += "</td>";
            emHtml += "<td>" + DateOccurred.Date.ToString("dd/MM/yyyy ") + TimeOccurred.Time.ToString("hh\\:mm") + "<p></p>";
            emHtml += "</td>";
            emHtml += "</tr>";
            // areas holds rows in ascending DOC_ID order, and reversing it puts the most recently
            // stored comment first before the follow-ups are merged in.
            areas.Reverse();
            List<emailOrder> emOrder = new List<emailOrder>();
            foreach (AreaDisplay areaD in areas)
            {
                string emHtml1 = "";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Witness Comments:";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(areaD.Comments);
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Staff Name:";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(areaD.Name);
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Date:<p></p>";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(areaD.Date) + "<p></p>";
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emailOrder order = new emailOrder();
                // Every stored date must parse with DateTime.Parse, or the save stops here with a
                // FormatException.
                order.dt = DateTime.Parse(areaD.Date);
                order.hHtml = emHtml1;
                emOrder.Add(order);
            }
            // The shown list goes back to its own order.
            areas.Reverse();
            foreach (FollowUp followUp in fu)
            {
                string emHtml1 = "";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Advice Given:";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(followUp.AdviceGiven);
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Action:";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(followUp.Action);
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Staff Name:";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(followUp.Name);
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                emHtml1 += "<tr>";
                emHtml1 += "<td>Date:<p></p>";
                emHtml1 += "</td>";
                emHtml1 += "<td>" + WebUtility.HtmlEncode(followUp.Date) + "<p></p>";
                emHtml1 += "</td>";
                emHtml1 += "</tr>";
                // Each follow-up goes in front of the first entry with an earlier date, so a
                // descending list stays descending. For example, with entries dated the 10th and
                // the 5th, a follow-up dated the 7th lands at index 1. An entry with an equal date
                // stays ahead of the follow-up, and if no entry is earlier the follow-up is
                // appended at the end.
                DateTime dt = DateTime.Parse(followUp.Date);
                bool bInserted = false;
                for (int nI = 0; nI < emOrder.Count; nI++)
                {
                    if (emOrder[nI].dt < dt)
                    {
                        emailOrder order = new emailOrder();
                        order.dt = DateTime.Parse(followUp.Date);
                        order.hHtml = emHtml1;
                        emOrder.Insert(nI, order);
                        bInserted = true;
                        break;
                    }
                }
                if (!bInserted)
                {
                    emailOrder order = new emailOrder();
                    order.dt = DateTime.Parse(followUp.Date);
                    order.hHtml = emHtml1;
                    emOrder.Add(order);
                }
            }
            for(int nI=0;nI<emOrder.Count;nI++)
            {
                emHtml += emOrder[nI].hHtml;
            }
            // The HTML built for the email is passed on here, and its returned text plus an empty
            // ":::;;;" pair is appended to the request.
            szSQL += IncidentDetails.m_IncidentDetails.SendIncidentEmailsFollowUp(emHtml) + ":::;;;";

            // When offline, the request is added to any requests already queued under
            // "AddIncident" and the page stays open. Online, the page closes only after the server
            // replies or fails.
            if (Incidents.m_bOffline)
            {
                string szExisting = "";
                if (Application.Current.Properties.ContainsKey("AddIncident"))
                    szExisting = Application.Current.Properties["AddIncident"] as string;
                szExisting += szSQL;
                Application.Current.Properties["AddIncident"] = szExisting;
                return;
            }
            else
                App.mp.CallServerFunctionRetryOff(this, szSQL, HandleSave60116, HandleSendFail, true, "SavedRecord",IncidentDetails.m_bOffline);

        }
        /// <summary>
        /// A failed send is stored in App.fds and saved with SaveFailData so it can be resent
        /// later. The user is then told this on the main page and the form is closed.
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
        public bool HandleSave60116(string szIn)
        {

            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Fills cbName as "Surname, First name" and selects the row whose DOC_ID matches the
        /// logged-in user. If no row matches but there are rows, the first one is selected instead.
        /// </summary>
        public bool HandleReturn1006(string szIn)
        {
            szEmployeeDetails = App.mp.getReturnedRows(szIn);
            int nPos = 0;
            foreach (string[] s in szEmployeeDetails)
            {
                string szName = s[1] + ", " + s[2];
                cbName.Items.Add(szName);
                if (s[0] == App.mp.szLogID.ToString())
                {
                    cbName.SelectedIndex = nPos;
                }
                nPos++;
            }
            if ((szEmployeeDetails.Length != 0) && (cbName.SelectedIndex == -1))
                cbName.SelectedIndex = 0;

            return true;
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// Rebuilds areas from rows holding date, name and comment. The list and its CustomCell
        /// template are bound to cbFollow only when rows came back.
        /// </summary>
        public bool HandleReturn(string szIn)
        {

            if (szIn != null)
            {
                string[][] szWork = App.mp.getReturnedRows(szIn);
                areas.Clear();
                DataTemplate dt = new DataTemplate(typeof(CustomCell));
                if (szWork != null)
                {
                    for (int nI = 0; nI < szWork.Length; nI++)
                    {
                        AreaDisplay areaD = new AreaDisplay();
                        areaD.Date = szWork[nI][0];
                        areaD.Name = szWork[nI][1];
                        areaD.Comments = szWork[nI][2];
                        areas.Add(areaD);
                    }
                    // The same list instance is bound each time, so Save_Tapped and this view
                    // always share one list.
                    cbFollow.ItemsSource = areas;
                    cbFollow.ItemTemplate = dt;
                }

            }
            return true;
        }
        void cbJobSheet_SelectionChanged(System.Object sender, System.EventArgs e)
        {
            // The event args are cast to ItemTappedEventArgs, so this handler expects to be wired
            // to an item-tapped event.
            AreaDisplay areaD = (AreaDisplay)((ItemTappedEventArgs)e).Item;
            try
            {
                // A date that will not parse is ignored, and the pickers keep their previous
                // values.
                DateTime dt = (DateTime.Parse(areaD.Date));
                DateOccurred.Date = dt;
                TimeOccurred.Time = dt - dt.Date;
            }
            catch { }
            int nPos = 0;
            // Names are matched by their display text. If two staff share a name, the later one
            // wins, and if none match, the current selection is kept.
            foreach (string s in cbName.Items)
            {
                if (s == areaD.Name)
                {
                    cbName.SelectedIndex = nPos;
                }
                nPos++;
            }
            tbWitnessComments.Text = areaD.Comments;

            // An existing comment is shown for reading only. Save stays disabled until
            // Clear_Tapped is used.
            btnSave.IsEnabled = false;
        }
        /// <summary>
        /// Resets the form for a new entry. The name list is rebuilt from the stored staff rows, or
        /// left empty if they have not arrived yet.
        /// </summary>
        void Clear_Tapped(object sender, EventArgs e)
        {
            btnSave.IsEnabled = true;
            DateTime dtCurrent = DateTime.Now;
            DateOccurred.Date = dtCurrent;
            TimeOccurred.Time = dtCurrent - dtCurrent.Date;
            cbName.Items.Clear();
            foreach (string[] s in szEmployeeDetails ?? new string[0][])
            {
                string szName = s[1] + ", " + s[2];
                cbName.Items.Add(szName);
                if (App.mp.szLogID.ToString() == s[0])
                {
                    // The logged-in user's name is selected and the picker is locked. If the user
                    // is not found, nothing is selected and the picker's enabled state is left as
                    // it was.
                    cbName.SelectedItem = szName;
                    cbName.IsEnabled = false;
                }
            }
            tbWitnessComments.Text = "";
        }
        /// <summary>
        /// Pairs a block of email rows with its parsed date so that comments and follow-ups can be
        /// merged by date in Save_Tapped.
        /// </summary>
        private class emailOrder
        {
            public DateTime dt;
            public string hHtml = "";
        }
        /// <summary>
        /// Backing list for cbFollow. HandleReturn fills it and Save_Tapped reads it.
        /// </summary>
        List<AreaDisplay> areas = new List<AreaDisplay>();
        /// <summary>
        /// List row showing one AreaDisplay in three equal columns, bound to its Date, Name and
        /// Comments properties.
        /// </summary>
        private class CustomCell : ViewCell
        {
            Label dateText;
            Label nameText;
            Label commentsText;
            public CustomCell()
            {
                dateText = new Label();
                dateText.TextColor = Color.Black;

                dateText.VerticalTextAlignment = TextAlignment.Center;
                dateText.HorizontalTextAlignment = TextAlignment.Center;
                dateText.SetBinding(Label.TextProperty, "Date");
                nameText = new Label();
                nameText.TextColor = Color.Black;

                nameText.VerticalTextAlignment = TextAlignment.Center;
                nameText.HorizontalTextAlignment = TextAlignment.Center;
                nameText.SetBinding(Label.TextProperty, "Name");
                commentsText = new Label();
                commentsText.TextColor = Color.Black;

                commentsText.VerticalTextAlignment = TextAlignment.Center;
                commentsText.HorizontalTextAlignment = TextAlignment.Center;
                commentsText.SetBinding(Label.TextProperty, "Comments");
                Grid sl = new Grid();
                sl.RowDefinitions.Add(new RowDefinition());
                sl.ColumnDefinitions.Add(new ColumnDefinition());
                sl.ColumnDefinitions.Add(new ColumnDefinition());
                sl.ColumnDefinitions.Add(new ColumnDefinition());
                sl.Children.Add(dateText, 0, 0);
                sl.Children.Add(nameText, 1, 0);
                sl.Children.Add(commentsText, 2, 0);
                this.View = sl;
            }
        }
        /// <summary>
        /// One witness comment as returned by the server. Its date stays a string and is parsed
        /// only where it is needed.
        /// </summary>
        private class AreaDisplay
        {
            public string Date { get; set; }
            public string Name { get; set; }
            public string Comments { get; set; }

        }
    }

}
