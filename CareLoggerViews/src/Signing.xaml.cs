/*
 * Runs a page that records which staff member signed off an incident's statutory notifications and
 * lists the signings already stored for it. The constructor starts two server queries without
 * waiting. The staff reply fills the name picker. The notification-type reply resets the
 * notification list and then asks for the incident's signings, whose reply asks for their
 * notification cross-references, so the signature list is only built at the end of that chain.
 * Tapping a listed signing copies it into the pickers and blocks saving until Clear resets the
 * form, while Save either sends the form as key:::value;;; pairs or appends it to a stored offline
 * queue.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;




namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Signing : ContentPage
	{
		/// <summary>
		/// Notification types from the template_60103 query as (DOC_ID, description);
		/// SelectMultiple receives this array and HandleReturn60115 looks descriptions up in it by
		/// DOC_ID.
		/// </summary>
		string[][] szStatutoryNotificationsFull;
		/// <summary>
		/// The same notification rows, kept so Clear_Tapped can reset the notification list without
		/// another query.
		/// </summary>
		string[][] szStatutoryNotifications;
		/// <summary>
		/// Signing rows in the column order of the template_60111 query: date, staff name, grade,
		/// DOC_ID; HandleReturn fills it and HandleReturn60115 reads it.
		/// </summary>
		string[][] szRows;
		/// <summary>
		/// Staff rows as (DOC_ID, surname, first name), kept so Clear_Tapped can rebuild the name
		/// picker locally.
		/// </summary>
		string[][] szEmployeeDetails;
        /// <summary>
        /// Row template for the notification list: one label bound to the item's Name.
        /// </summary>
        class CustomCell2 : ViewCell
        {
            public CustomCell2()
            {
                Label Name = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center };
                Name.SetBinding(Label.TextProperty, "Name");
                var stack = new StackLayout() { Orientation = StackOrientation.Horizontal };
                stack.Children.Add(Name);
                View = stack;
            }
        }
        /// <summary>
        /// Row template for the signature list: a single-row grid whose four columns, all with the
        /// default width, show Date, Name, Grade and Notifications in that order.
        /// </summary>
        class CustomCell : ViewCell
        {

            Label dateText;
            Label nameText;
            Label gradeText;
            Label notificationsText;
            public CustomCell()
            {



                //instantiate each of our views
               dateText = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                dateText.SetBinding(Label.TextProperty, "Date");
                nameText = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                nameText.SetBinding(Label.TextProperty, "Name");
               gradeText = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                gradeText.SetBinding(Label.TextProperty, "Grade");
                notificationsText = new Label() { TextColor = Color.Black, VerticalTextAlignment = TextAlignment.Center, HorizontalTextAlignment = TextAlignment.Center };
                notificationsText.SetBinding(Label.TextProperty, "Notifications");
                var grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                grid.Children.Add(dateText, 0, 0);
                grid.Children.Add(nameText, 1, 0);
                grid.Children.Add(gradeText, 2, 0);
                grid.Children.Add(notificationsText, 3, 0);
                View = grid;

            }
        }
        /// <summary>
        /// One row of the signature list; ID holds the signing's DOC_ID so cross-reference rows can
        /// be matched to it, and Notifications is a comma-and-space joined list of descriptions.
        /// </summary>
        class AreaDisplay
        {
            public string ID { get; set; }
            public string Date { get; set; }

            public string Name { get; set; }

            public String Grade { get; set; }
            public string Notifications { get; set; }
        }
        public Signing()
		{
            InitializeComponent();

            // TimeOccurred takes a TimeSpan, so the time of day is expressed as the offset from
            // midnight of the same date.
            DateTime now = DateTime.Now;
            DateOccurred.Date = now;
            TimeOccurred.Time = now - now.Date;


            // Only staff who are not former residents and have a positive DOC_ID are listed,
            // sorted by surname and then first name; the reply goes to HandleReturn1006.
            string szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL),
                          HandleReturn1006,
                          HandleFail, true, null, IncidentDetails.m_bOffline);

            // This reply starts the chain HandleReturn60103, then HandleReturn, then
            // HandleReturn60115, which ends by filling the signature list.
            szSQL = "select DOC_ID, StatutoryNotificationsDescription from template_60103 order by StatutoryNotificationsDescription ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60103&szSQL=" + App.Encrypt(szSQL),
                          HandleReturn60103,
                          HandleFail, true, null, IncidentDetails.m_bOffline);

            // Fixed grade choices; the first is preselected here and again by Clear_Tapped.
            cbGrade.Items.Add("Registered Manager");
            cbGrade.Items.Add("Deputy Manager");
            cbGrade.Items.Add("On Call Manager");
            cbGrade.SelectedIndex = 0;


            // Both controls start disabled and nothing in this class enables them again.
            dtStack.IsEnabled = false;
            Pad23.IsEnabled = false;

            // With the back button hidden, the page is left through Cancel, a successful save or
            // the send-failure handler, each of which calls PopAsync.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        /// <summary>
        /// Colours the three buttons from the app-wide hex strings, so those strings must parse as
        /// hex colours when the page is built.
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
        void Save_Tapped(object sender, EventArgs e)
        {
            string szIn = "";
            // The TimeSpan is formatted as two-digit hours and minutes after the date and a space,
            // so 9 h 5 min gives "09:05".
            szIn += "NotificationSigningDate:::" + DateOccurred.Date.ToString("yyyy-MM-dd ") + TimeOccurred.Time.ToString(@"hh\:mm") + ";;;";
            if (cbName.SelectedIndex > -1)
            {
                szIn += "NotificationSigningStaffName:::" + cbName.Items[cbName.SelectedIndex] + ";;;";
            }
            else
            {
                // With no selection a single space is sent, so the key is still present in the
                // record.
                szIn += "NotificationSigningStaffName::: ;;;";
            }
            if (cbGrade.SelectedIndex > -1)
            {
                szIn += "NotificationSigningStaffGrade:::" + cbGrade.Items[cbGrade.SelectedIndex] + ";;;";
            }
            else
            {
                szIn += "NotificationSigningStaffGrade::: ;;;";
            }
            // Ties the signing to the incident currently open in IncidentDetails.
            szIn += "NotificationSigningRefId:::" + IncidentDetails.m_nID.ToString() + ";;;";
            

            string szSQL = "";
            szSQL += "AddSigning?szSQL=" + App.Encrypt(szIn);


            // Appends one encrypted cross-reference entry per chosen notification, then the
            // closing separator.
            szSQL += OfflineData() + ":::;;;";
                

            // Offline, the request text is appended to anything already queued under "AddIncident"
            // rather than replacing it, so several saves can build up.
            if (Incidents.m_bOffline)
            {
                string szExisting = "";

                if (Application.Current.Properties.ContainsKey("AddIncident"))
                {
                    szExisting = Application.Current.Properties["AddIncident"] as String;
                }
                szExisting += szSQL;

                Application.Current.Properties["AddIncident"] = szExisting;
            }
            else
            {

                // The reply goes to HandleSave60111, which closes the page; failures go to
                // HandleSendFail.
                App.mp.CallServerFunctionRetryOff(this, szSQL,
                                             HandleSave60111,
                                             HandleSendFail, true, "SavedRecord", IncidentDetails.m_bOffline);

            }
        }
        /// <summary>
        /// Keeps the failed request in App.fds and persists it, tells the user how to resend it
        /// later, and closes the page.
        /// </summary>
        public Boolean HandleSendFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            Navigation.PopAsync();
            return true;
        }
        public bool HandleSave60111(string szIn)
        {
            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Fills the name picker with "Surname, First" entries and selects the entry whose DOC_ID
        /// matches the logged-in user's ID.
        /// </summary>
        public bool HandleReturn1006(string szIn)
        {
            szEmployeeDetails = App.mp.getReturnedRows(szIn);
            int i = 0;
            foreach (string[] szRow in szEmployeeDetails)
            {
                string szName = szRow[1] + ", " + szRow[2];
                cbName.Items.Add(szName);
                if (szRow[0] == App.mp.szLogID.ToString() )
                {
                    cbName.SelectedIndex = i;
                }
                i++;
            }

            // When no row matches the logged-in user, the first staff member is chosen, but only
            // if the list has any rows.
            if ((szEmployeeDetails.Length > 0)&&(cbName.SelectedIndex == -1))
            {
                cbName.SelectedIndex = 0;
            }
        
            return true;
        }
     
        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
            
        }
        
        /// <summary>
        /// Stores the incident's signing rows and then asks for their notification
        /// cross-references; a null reply starts no further query, so the signature list stays
        /// empty.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szIDs = "";
                szRows = App.mp.getReturnedRows(szIn);
                if (szRows != null)
                {
                    for (int i = 0; i < szRows.Length; i++)
                    {
                        if (i == 0)
                        {
                            // Column 3 is the signing DOC_ID; three rows with IDs 4, 7 and 9 give
                            // "4,7,9" for the IN clause below.
                            szIDs += szRows[i][3];
                        }
                        else
                        {
                            szIDs += "," + szRows[i][3];
                        }
                    }
                }
                string szSQL = "select DOC_ID, StatutoryNotificationsSigningXRefRefId, StatutoryNotificationsSigningXRefNameId from template_60115 where StatutoryNotificationsSigningXRefNameId in (" + szIDs + ")";
                App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60115&szSQL=" + App.Encrypt(szSQL),
                                              HandleReturn60115,
                                              HandleFail, true, null, IncidentDetails.m_bOffline);


            }
            return true;
        }
        /// <summary>
        /// Shared by every load query in this page; it only shows an alert and reports the failure
        /// as handled.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        void StatutoryNotifications_Tapped(object sender, EventArgs e)
        {
            // The multi-select page gets the full notification list and the list control it is
            // meant to write its choice back into.
            Navigation.PushAsync(new SelectMultiple(szStatutoryNotificationsFull, cbStatutoryNotifications, 0));
        }
        /// <summary>
        /// Stores the notification rows for later lookups and, when they are present, resets the
        /// list to a single "&lt;No selection&gt;" item with ID -1.
        /// </summary>
        public void FillStatutoryNotificationsXRef(string[][] szFull)
       {
            szStatutoryNotificationsFull = szFull;
            ObservableCollection<ClientDisplay> Source = new ObservableCollection<ClientDisplay>();


            DataTemplate it = new DataTemplate(typeof(CustomCell2));
            if (szFull != null)
            {
                ClientDisplay cd = new ClientDisplay();
                cd.Name = "<No selection>";
                cd.ID = -1;
                // The ID of -1 keeps this placeholder out of the cross-references built by
                // OfflineData, which only takes IDs above zero.
                Source.Add(cd);

                cbStatutoryNotifications.ItemsSource = Source;
                cbStatutoryNotifications.ItemTemplate = it;
            }
        }
        /// <summary>
        /// Builds the signature list from szRows and joins in notification names, so it depends on
        /// both szRows and szStatutoryNotificationsFull being set beforehand.
        /// </summary>
        public bool HandleReturn60115(string szIn)
        {
            List<AreaDisplay> Source = new List<AreaDisplay>();


            DataTemplate it = new DataTemplate(typeof(CustomCell));
            if (szRows != null)
            {
                for (int i = 0; i < szRows.Length; i++)
                {
                    AreaDisplay ad = new AreaDisplay();
                    ad.ID = szRows[i][3];
                    ad.Date = szRows[i][0];
                    ad.Name = szRows[i][1];
                    ad.Grade = szRows[i][2];
                    ad.Notifications = "";
                    Source.Add(ad);
                }
            

                // With a null reply, every signing is still listed but its notification text stays
                // empty.
                if (szIn != null)
                {
                    string[][] szRows60115 = App.mp.getReturnedRows(szIn);
                    foreach (AreaDisplay ad in Source)
                    {
                        foreach (string[] x60115 in szRows60115)
                        {
                            // Joins three tables: a cross-reference row belongs to this signing
                            // when its NameId (column 2) equals the signing's DOC_ID, and its
                            // RefId (column 1) selects the notification whose description is
                            // appended.
                            if (ad.ID == x60115[2])
                            {
                                foreach (string[] szNotification in szStatutoryNotificationsFull)
                                {
                                    if (szNotification[0] == x60115[1])
                                    {
                                        if (ad.Notifications == "")
                                        {
                                            // The first name is added bare and later ones after ",
                                            // ", giving text such as "A, B".
                                            ad.Notifications += szNotification[1];
                                        }
                                        else
                                        {
                                            ad.Notifications += ", " + szNotification[1];
                                        }
                                   }
                                }
                            }
                        }
                    }
                }

                cbSignatures.ItemsSource = Source;
                cbSignatures.ItemTemplate = it;
            }
            return true;
        }
       
        public bool HandleReturn60103(string szIn)
        {
            if (szIn != null)
            {
                szStatutoryNotifications = App.mp.getReturnedRows(szIn);
                FillStatutoryNotificationsXRef(szStatutoryNotifications);
             
            }
            // The signatures' notifications are named from this list, so they are asked for after it.
            string szSQL = "select NotificationSigningDate, NotificationSigningStaffName, NotificationSigningStaffGrade, DOC_ID from template_60111 where NotificationSigningRefId=" + IncidentDetails.m_nID.ToString() + " order by NotificationSigningDate ";
            App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=60111&szSQL=" + App.Encrypt(szSQL),
                           HandleReturn,
                           HandleFail, true, null, IncidentDetails.m_bOffline);
            return true;
        }


        /// <summary>
        /// Builds one ":::60115szSQL=" entry per listed notification with an ID above zero, each
        /// encrypting a RefId and a NameId of "%%%"; a null ItemsSource is treated as an empty
        /// list.
        /// </summary>
        public string OfflineData()
        {

            string szRep = "";
            foreach (ClientDisplay check in (ObservableCollection<ClientDisplay>)cbStatutoryNotifications.ItemsSource ?? new ObservableCollection<ClientDisplay>())
            {
                // Placeholder items and items loaded from a tapped signing carry ID -1, so they
                // produce no entry here.
                if (check.ID > 0)
                {
                    string szIn = "";
                    szIn += "StatutoryNotificationsSigningXRefRefId:::" + check.ID.ToString() + ";;;";
                    szIn += "StatutoryNotificationsSigningXRefNameId:::%%%;;;";
                    szRep += ":::60115szSQL=" + App.Encrypt(szIn);

                }
            }
            return szRep;

        }
        /// <summary>
        /// Closes the page once the cross-reference save reports back.
        /// </summary>
        public bool HandleSave60115(string szIn)
        {
            Navigation.PopAsync();
            return true;
        }

        /// <summary>
        /// Shows a tapped signing in the form, so the event arguments must be ItemTappedEventArgs
        /// carrying an AreaDisplay.
        /// </summary>
        void cbJobSheet_SelectionChanged(object sender, System.EventArgs e)
        {
            
            AreaDisplay ad = (AreaDisplay)((ItemTappedEventArgs)e).Item;
            try
            {
                // If the stored date text does not parse, the exception is swallowed and the date
                // and time pickers keep their current values.
                DateTime dt = DateTime.Parse(ad.Date);
                DateOccurred.Date = dt;
                TimeOccurred.Time = dt - dt.Date;
            }
            catch { }

            // Every match is assigned, so with duplicate names the last matching index is the one
            // selected; with no match the selection stays unchanged.
            int i = 0;
           foreach (string szDet in cbName.Items)
            {
                if (szDet == ad.Name)
                {
                    cbName.SelectedIndex = i;
                }
                i++;
            }

            i = 0;
            foreach (string szDet in cbGrade.Items)
            {
                if (szDet == ad.Grade)
                {
                    cbGrade.SelectedIndex = i;
                }
                i++;
            }


            ObservableCollection<ClientDisplay> Source = new ObservableCollection<ClientDisplay>();
            DataTemplate it = new DataTemplate(typeof(CustomCell2));
            // Splits the joined text back into names, so "A, B" becomes the items "A" and "B"
            // after trimming; empty text gives one item with an empty name.
            foreach (string szDet in ad.Notifications.Split(','))
            {
                ClientDisplay cd = new ClientDisplay();
                cd.Name = szDet.Trim();
                cd.ID = -1;
                Source.Add(cd);

                cbStatutoryNotifications.ItemsSource = Source;
                cbStatutoryNotifications.ItemTemplate = it;
            }

            // Saving is blocked while a stored signing is displayed; Clear_Tapped enables it
            // again.
            btnSave.IsEnabled = false;
        }

        /// <summary>
        /// Resets the form for a new signing from the cached staff and notification rows, with no
        /// server calls.
        /// </summary>
        void Clear_Tapped(object sender, EventArgs e)
        {

            btnSave.IsEnabled = true;
            DateTime now = DateTime.Now;
            DateOccurred.Date = now;
            TimeOccurred.Time = now - now.Date;
            cbName.Items.Clear();
            // A null staff array, for example before HandleReturn1006 has run, is treated as
            // empty.
            foreach (string[] szRow in szEmployeeDetails ?? new string[0][])
            {
                string szName = szRow[1] + ", " + szRow[2];
                cbName.Items.Add(szName);
                if (App.mp.szLogID.ToString() == szRow[0])
                {
                    cbName.SelectedItem = szName;
                    // The logged-in user is selected and the name picker is locked, unlike the
                    // first load, which leaves it editable.
                    cbName.IsEnabled = false;
                }
            }
            // Restores the single "<No selection>" item, removing any notifications shown from a
            // tapped signing.
            FillStatutoryNotificationsXRef(szStatutoryNotifications);
            cbGrade.SelectedIndex = 0;

        }
    }
}
