/*
 * Lets a user log a call against a client and an employee. The constructor fills in the current
 * date and time, then sends three server requests whose callbacks fill the client, employee and
 * call-type pickers from the returned rows. Each picker's items are added in row order, so a
 * picker's SelectedIndex indexes straight into its row array. Save_Tapped reads those arrays by
 * index and sends every field encrypted. It also stores the chosen client and employee ids in
 * application properties, so the next load of the page preselects them.
 */
using System;
using Xamarin.Forms;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Linq;

namespace Care_Logger.Views
{
    public partial class calllog : ContentPage
    {
        /// <summary>
        /// Rows of client data: column 0 is the display text and column 1 is the id. The array
        /// stays null until HandleReturn receives a non-null reply.
        /// </summary>
        private string[][] szClientRows;
        private string[][] szEmpRows;
        private string[][] szTypeRows;
        /// <summary>
        /// Static references to this page's pickers; each new instance overwrites them.
        /// </summary>
        public static Picker m_cbEmployees;
        public static Picker m_cbClients;

        public calllog()
        {
            InitializeComponent();
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            BrandPage();

            m_cbEmployees = cbEmployees;
            m_cbClients = cbClients;

            // Set current dates
            DateTime now = DateTime.Now;
            DateFrom.Date = now;
            // Only hours, minutes and seconds are copied, so the picker starts without fractional
            // seconds.
            FromTime.Time = new TimeSpan(now.Hour, now.Minute, now.Second);

            // Get data records
            string szAreas = "'";
            foreach (string s in App.mp.selectedAreas)
            {
                szAreas = szAreas + s + "','";
            }

            if (szAreas.Length > 2)
            {
                szAreas = szAreas.Substring(0, szAreas.Length - 2);
            }

            // The three requests are independent, so their callbacks may arrive in any order.
            App.mp.CallServerFunctionRetry(this, "AndroidDataInArea?szAreas=" + szAreas, HandleReturn, HandleFail, true);
            App.mp.CallServerFunctionRetry(this, "AndroidStaffDataInArea?szAreas=" + szAreas, HandleReturnEmp, HandleFail, true);
            App.mp.CallServerFunctionRetry(this, "GetSQLData?TID=60089&szSQL=" + App.Encrypt("select CallLogCodeDescription from TEMPLATE_60089 order by CallLogCodeDescription"), HandleType, HandleFail, true);
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnReport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnReport.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            // A picker only has a selection after its callback has filled it, which also means its
            // row array is no longer null.
            if ((cbEmployees.SelectedIndex >= 0) && (cbClients.SelectedIndex >= 0) && (cbType.SelectedIndex >= 0))
            {
                // The id is remembered so that HandleReturn can preselect this client next time.
                Application.Current.Properties["Client"] = szClientRows [cbClients.SelectedIndex] [1];
                Application.Current.Properties["Employee"] = szEmpRows [cbEmployees.SelectedIndex] [1];
                // The TimeSpan "c" format gives hh:mm:ss here, so 9h 5m 30s becomes 09:05:30 after
                // the date and a space.
                string dtDate = DateFrom.Date.ToString("yyyy-MM-dd ")+FromTime.Time.ToString("c");
                string logDate = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                string szActioned = "0";
                if (swActioned.IsToggled)
                {
                    szActioned = "1";
                }
                App.mp.CallServerFunctionRetryOff(this, "MultiInsertCallLog?client=" + App.Encrypt(szClientRows[cbClients.SelectedIndex][0]) + "&clientid=" + App.Encrypt(szClientRows[cbClients.SelectedIndex][1]) + "&staff=" + App.Encrypt(szEmpRows[cbEmployees.SelectedIndex][0]) + "&staffid=" + App.Encrypt(szEmpRows[cbEmployees.SelectedIndex][1]) + "&dtOccurred=" + App.Encrypt(dtDate) + "&dtLogged=" + App.Encrypt(logDate) + "&note=" + App.Encrypt(tbNotes.Text) + "&actioned=" + App.Encrypt(szActioned) + "&user=" + App.Encrypt(App.mp.m_szLastUser) + "&type=" + App.Encrypt(szTypeRows[cbType.SelectedIndex][0]), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", false);
            }
        }   

        void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void Report_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new calllogreport());
        }
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleSave(string szIn)
        {
            // Success means the reply starts with OK. The length check stops Substring from
            // throwing on a reply shorter than two characters.
            if ((szIn.Length >= 2) && (szIn.Substring(0, 2) == "OK"))
            {
                DisplayAlert("Call Log", "Entry Saved Successfully", "OK");
            }
            else
            {
                DisplayAlert("Call Log", "Entry Not Saved - Please try again", "OK");
            }
            return true;
        }
        public bool HandleReturn(string szIn)
        {
            // On a null reply the picker stays empty and szClientRows stays null.
            if (szIn != null)
            {
                // Split returned rows into array                
                szClientRows = App.mp.getReturnedRows(szIn);

                int i = 0;
                string szFoundClient = "";
                if (Application.Current.Properties.ContainsKey("Client"))
                {
                    szFoundClient = Application.Current.Properties["Client"] as string;
                }
                foreach (string[] rsl in szClientRows)
                {
                    cbClients.Items.Add(rsl [0]);
                    // Matches on the id column. If several rows match, the last one wins.
                    if (szFoundClient == rsl [1])
                    {
                        cbClients.SelectedIndex = i;
                    }
                    i++;
                }
                // Falls back to the first client when no remembered id matched.
                if ((cbClients.Items.Count > 0) && (cbClients.SelectedIndex < 0))
                {
                    cbClients.SelectedIndex = 0;
                }
            }
            return true;
        }

        public bool HandleReturnEmp(string szIn)
        {
            if (szIn != null)
            {
                // Split returned rows into array                
                szEmpRows = App.mp.getReturnedRows(szIn);

                int i = 0;
                string szFoundEmp = "";
                if (Application.Current.Properties.ContainsKey("Employee"))
                {
                    szFoundEmp = Application.Current.Properties["Employee"] as string;
                }
                foreach (string[] rsl in szEmpRows)
                {
                    cbEmployees.Items.Add(rsl [0]);
                    if (szFoundEmp == rsl [1])
                    {
                        cbEmployees.SelectedIndex = i;
                    }
                    i++;
                }
                // Same fallback as for clients: the first employee is selected when no stored id
                // matched.
                if ((cbEmployees.Items.Count > 0) && (cbEmployees.SelectedIndex < 0))
                {
                    cbEmployees.SelectedIndex = 0;
                }
            }
            return true;
        }

        public bool HandleType(string szIn)
        {
            if (szIn != null)
            {
                // Split returned rows into array                
                szTypeRows = App.mp.getReturnedRows(szIn);

                int i = 0;
                foreach (string[] rsl in szTypeRows)
                {
                    cbType.Items.Add(rsl [0]);
                    i++;
                }
                // Defaults to the first type, so once rows arrive Save always has a type selected.
                if ((cbType.Items.Count > 0) && (cbType.SelectedIndex < 0))
                {
                    cbType.SelectedIndex = 0;
                }
            }
            return true;
        }
    }
}
