/*
 * Lets one staff member compose a general message or holiday request to another and post it to the
 * server. The constructor fills the type picker, and choosing a type in OnType requests a
 * recipient list. HandleReturn1006 turns that reply into picker entries and keeps the raw rows in
 * szEmployeeDetails. Save_Tapped maps the chosen name back to a recipient ID and sends everything
 * as one query string. On success the parent messages list is refreshed and the page is popped; on
 * a send failure the request is stored for later resending.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class addmessage : ContentPage
    {
        messages m_msgs;
        string m_szID = "-1";
        string m_szName = "";
        /// <summary>
        /// Rows from the last recipient reply: index 0 is the ID, 1 the surname and 2 the first
        /// name. It stays null until a reply arrives, and while null Save_Tapped does nothing.
        /// </summary>
        string[][] szEmployeeDetails;
        public addmessage()
        {
            InitializeComponent();
        }
        public addmessage(String szID, String szName, messages msgs)
        {
            InitializeComponent();
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);

            m_szID = szID;
            m_szName = szName;
            m_msgs = msgs;
            lblStaffName.Text = szName;

             // General Message is left out only when the customer setting equals one particular
             // name, in which case Holiday Request is the sole entry at index 0.
             if (App.m_szCustomer != "Brightwell Homes")
                cbType.Items.Add("General Message");
            cbType.Items.Add("Holiday Request");
            cbType.SelectedIndex = 0;
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        public bool HandleReturn1006(String szIn)
        {
            if (szIn != null)
            {
                cbRecipient.Items.Clear();
                szEmployeeDetails = App.mp.getReturnedRows(szIn);
                cbRecipient.Items.Add("<Select Employee>");
                String szLast = "";
                foreach (String[] x in szEmployeeDetails)
                {
                    // Only adjacent repeats are skipped, so this relies on the rows arriving
                    // sorted by surname then first name. For example, two consecutive "Smith, Ann"
                    // rows yield one entry.
                    if (szLast != (x[1] + ", " + x[2]))
                    {
                        cbRecipient.Items.Add(x[1] + ", " + x[2]);
                        szLast = x[1] + ", " + x[2];
                    }

                }
                // Index 0 is the placeholder, which Save_Tapped rejects because it needs
                // SelectedIndex above 0.
                cbRecipient.SelectedIndex = 0;
            }
            return true;
        }
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        void Save_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (szEmployeeDetails != null)
                {
                    if (cbRecipient.SelectedIndex > 0)
                    {
                        // The recipient ID comes from matching the displayed "surname, first name"
                        // text back against the rows, and First picks the earliest match. Text
                        // values go through App.Encrypt. Both dates are always sent, even for a
                        // general message where their pickers are hidden. If no row matches, First
                        // throws and the catch below shows the error.
                        App.mp.CallServerFunctionRetryOff(this, "AndroidSendMessage?nID=" + m_szID + "&szSender=" + App.Encrypt(m_szName) + "&nRecipientID=" + szEmployeeDetails.First(x => x[1] + ", " + x[2] == cbRecipient.Items[cbRecipient.SelectedIndex])[0] + "&szRecipient=" + App.Encrypt(cbRecipient.Items[cbRecipient.SelectedIndex]) + "&szType=" + App.Encrypt(cbType.Items[cbType.SelectedIndex]) + "&szNotes=" + App.Encrypt(Notes.Text) + "&dtFrom=" + HolidayFrom.Date.ToString("yyyy-MM-dd HH:mm:ss") + "&dtTo=" + HolidayTo.Date.ToString("yyyy-MM-dd HH:mm:ss") + "&TimeLogged=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), HandleReturn, HandleSendFail, true, "SavedRecord", false);
                    }
                    else
                        DisplayAlert("Problem sending message", "Please select an employee", "Close");
                }

            }
            catch (Exception ex)
            {
                DisplayAlert("Problem sending message", ex.Message, "Close");
            }

        }
        public bool HandleSendFail(FailData fd)
        {
            // The failed request is added to App.fds and saved, so it can be resent later from the
            // home page.
            App.fds.Add(fd);
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            Navigation.PopAsync();
            return true;
        }
        public bool HandleReturn(String szIn)
        {
            // Only the literal reply "Error" counts as failure; any other text is treated as
            // success.
            if (szIn != "Error")
            {
                m_msgs.FindMessages();
                Navigation.PopAsync();
            }
            else
            {
                DisplayAlert("Communications Problem", "Web Service Error", "Close");
            }
            return true;
        }

        private void DateTo_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // Keeps From no later than To. For example, with From on the 10th, choosing the 8th
            // for To moves From back to the 8th.
            if (HolidayTo.Date < HolidayFrom.Date )
                HolidayFrom.Date = HolidayTo.Date;
        }

        private void DateFrom_DateSelected(object sender, Xamarin.Forms.DateChangedEventArgs e)
        {
            // Mirror of the To handler: a From later than To drags To forward to match it.
            if (HolidayTo.Date < HolidayFrom.Date)
                HolidayTo.Date = HolidayFrom.Date;
        }

        private void OnType(object sender, EventArgs e)
        {
            if (cbType.Items[cbType.SelectedIndex] == "General Message")
            {
                HolidayFrom.IsVisible = false;
                HolidayTo.IsVisible = false;
                hfrom.IsVisible = false;
                hto.IsVisible = false;
                // Lists current staff other than this employee, sorted by name so that the
                // duplicate check in HandleReturn1006 works.
                String szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 and DOC_ID<>"+ App.mp.Int32Parse(m_szID)+" order by CARERSSurname, CARERSFirstName ";
                App.mp.CallServerFunctionRetry(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), HandleReturn1006, HandleFail, true);
            }
            else
            {
                HolidayFrom.IsVisible = true;
                HolidayTo.IsVisible = true;
                hfrom.IsVisible = true;
                hto.IsVisible = true;
                // get proper manager tos
                if (App.mp.Int32Parse(App.m_szServiceVer) > 1018)
                {
                    App.mp.CallServerFunctionRetry(this, "GetManagerTo?empID=" + m_szID, HandleReturn1006, HandleFail, true);
                    return;
                }
                
                    String szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName from template_1006 where CARERSFormerResident=0 and DOC_ID>0 and DOC_ID<>" + App.mp.Int32Parse(m_szID) + " order by CARERSSurname, CARERSFirstName ";
                    App.mp.CallServerFunctionRetry(this, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), HandleReturn1006, HandleFail, true);
                
            }
        }
    }
}
