/*
 * Runs the sign-in screen: it checks a typed name and password against a user list fetched from
 * the server and, on a match, opens the main page. The work is a chain of server calls, each
 * handing its result to the next handler: the Login button requests the licence (HandleLicence),
 * then the version (HandleVer), then the users for the typed name (HandleReturn). Completing the
 * password entry, or choosing offline mode, starts at the version step. GetData turns the returned
 * XML into the static UserRows array and fills App.szAreaRows with area names. Every request is
 * given HandleFail, which shows a server alert and turns the inputs back on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using System.Xml.Linq;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    // XAML item
    public partial class login : ContentPage
    {
        /// <summary>
        /// Shared by every instance of the page and replaced on each GetData call, so it holds only
        /// the users from the latest reply.
        /// </summary>
        public static User[] UserRows;
        /// <summary>
        /// Passed on every server call and to MainControl; LoginOffline_Tapped can switch it to
        /// true after construction.
        /// </summary>
        bool m_bOffline = false;

        public login(bool bOffline)
        {
            // Set before anything else so that any request started from this page carries the
            // caller's mode.
            m_bOffline = bOffline;
            InitializeComponent();
            BrandPage();

            // Hides the back arrow; the page offers its own Back button instead (Back_Tapped).
            NavigationPage.SetHasBackButton(this, false);

            // "User" is saved by HandleReturn after a successful sign-in, so the name box is
            // pre-filled with the last user who signed in on this device.
            if (Application.Current.Properties.ContainsKey("User"))
            {
                App.mp.m_szLastUser = Application.Current.Properties["User"] as String;
            }
            tbName.Text = App.mp.m_szLastUser;

            // Completing the password entry skips the licence request and starts straight at the
            // version step.
            tbPassword.Completed += (sender, e) =>
            {
                // Area names from the previous attempt are dropped before GetData adds this
                // login's names.
                App.szAreaRows = new List<string>();
                // The inputs stay disabled until HandleFail or a failed match in HandleReturn
                // turns them back on.
                tbName.IsEnabled = false;
                tbPassword.IsEnabled = false;
                btnLogin.IsEnabled = false;

                App.mp.CallServerFunctionRetryOff(this, "GetVersion", HandleVer, HandleFail, true, "Version", m_bOffline);
            };
        }
        /// <summary>
        /// Applies the branding strings held on App.mp; the colour strings must be in a form
        /// Color.FromHex accepts.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnLogin.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogin.TextColor = Color.FromHex(App.mp.m_szTextColour);
            // The offline button uses fixed colours so that it looks different from the branded
            // buttons.
            btnLoginOffline.BackgroundColor = Color.LightGray;
            btnLoginOffline.TextColor = Color.Red;
        }
        private void Back_Tapped(object sender, System.EventArgs e)
        {

            // The returned task is not awaited, so the handler returns before the pop finishes.
            Navigation.PopAsync();
        }

        /// <summary>
        /// Accepts the typed password by either of two tests, checked in turn: a direct match
        /// against the decrypted stored value, or a position-weighted character sum compared with
        /// the stored string.
        /// </summary>
        private Boolean checkPassword(string txtPassword, string dbPassword)
        {
            // A null entry is treated as an empty string, so the sum below becomes 0 and matches
            // only a stored "0".
            if (txtPassword != null)
            {
                txtPassword = txtPassword.Trim();
            }
            else
            {
                txtPassword = "";
            }
            string szDecrypt = App.mp.Decrypt(dbPassword);

            // The direct match is tried only for typed passwords longer than 8 characters;
            // trailing NUL characters are cut from the decrypted value before comparing. Shorter
            // passwords, and longer ones that do not match, fall through to the sum test.
            if (txtPassword.Length > 8 && txtPassword == szDecrypt.TrimEnd('\0'))
            {
                return true;
            }

            // Each character code is multiplied by its 1-based position and added up. Example:
            // "ab" gives 97×1 + 98×2 = 293, so it passes if the stored string is exactly "293".
            int nTotal = 0;

            for (int i = 0; i < txtPassword.Length; i++)
            {
                char c = txtPassword[i];
                nTotal += (c * (i + 1));
            }

            if (nTotal.ToString() == dbPassword)
            {
                return true;
            }

            return false;
        }

        public void SetMainPage()
        {
            // The page is pushed rather than replaced, and it keeps the current offline flag.
            // Device.OnPlatform takes the iOS value first, so the icon is set on iOS only.
            Navigation.PushAsync(new MainControl(m_bOffline) { Title = "Main", Icon = Device.OnPlatform("tab_feed.png", null, null) });
            return;
        }

        private void Login_Tapped(object sender, System.EventArgs e)
        {
            // Starts the full chain at the licence step; the current licence ID goes into the
            // query string, and HandleLicence receives the reply.
            App.mp.CallServerFunctionRetryOff(this, "GetLicenceID?Product=CareLogger&ID=" + App.mp.m_szLicenceID, HandleLicence, HandleFail, true, "Licence", m_bOffline);
        }

        /// <summary>
        /// Lets the user continue with synchronised data after confirming; from then on the page
        /// passes true as the offline flag.
        /// </summary>
        private async void LoginOffline_Tapped(object sender, System.EventArgs e)
        {
            // This alert does not stop the method: after it closes, the action sheet is still
            // shown.
            if (App.mp.m_szLicenceID == "0")
            {
                await DisplayAlert("Licence", "Licence ID unavailable", "Close");
            }

            // Only the "Cancel" text aborts. Any other result, including "OK", goes on to offline
            // sign-in.
            var action = await Application.Current.MainPage.DisplayActionSheet("Off-line mode is limited. Use latest synchronised data?", "Cancel", "OK");
            if (action == "Cancel")
            {
                return;
            }

            // Set before the request below so that the version call, and later the user call and
            // MainControl, all get offline mode.
            m_bOffline = true;
            App.szAreaRows = new List<string>();
            tbName.IsEnabled = false;
            tbPassword.IsEnabled = false;
            btnLogin.IsEnabled = false;

            App.mp.CallServerFunctionRetryOff(this, "GetVersion", HandleVer, HandleFail, true, "Version", m_bOffline);
        }

        /// <summary>
        /// Stores the licence reply and, if it is usable, moves on to the version step. A null
        /// reply does nothing, and the inputs are left as they were.
        /// </summary>
        public Boolean HandleLicence(string szIn)
        {
            if (szIn != null)
            {
                // The reply passes through Int32Parse and back to a string, so it is stored in the
                // same text form as the "0" comparison below.
                App.mp.m_szLicenceID = App.mp.Int32Parse(szIn).ToString();
                // Saved in the application property store so the value is available again on a
                // later run.
                Application.Current.Properties["LicenceID"] = App.mp.m_szLicenceID;

                // A licence of "0" is treated as unavailable; the chain stops here with an alert
                // and the inputs stay enabled.
                if (App.mp.m_szLicenceID != "0")
                {
                    // Reset before the version request, since GetData adds to this list later in
                    // the same chain.
                    App.szAreaRows = new List<string>();
                    App.mp.CallServerFunctionRetryOff(this, "GetVersion", HandleVer, HandleFail, true, "Version", m_bOffline);

                    tbName.IsEnabled = false;
                    tbPassword.IsEnabled = false;
                    btnLogin.IsEnabled = false;
                }
                else
                {
                    DisplayAlert("Licence", "Licence ID unavailable", "Close");
                }
            }
            return true;
        }
        /// <summary>
        /// Reads the version and customer from a reply split by ";;;" markers, then requests the
        /// users for the typed name. Example: "x;;;5;;;C1;;;" puts the first marker at 1 and the
        /// second at 5, so the version is the 1 character from 4 ("5"); the third marker is at 10,
        /// so the customer is the 2 characters from 8 ("C1").
        /// </summary>
        public Boolean HandleVer(string szIn)
        {
            if (szIn != null)
            {
                int nStartVer = szIn.IndexOf(";;;");
                // Without at least two markers nothing is stored and no user request is made, so
                // the chain ends silently with the inputs still disabled.
                if (nStartVer >= 0)
                {
                    int nStartCus = szIn.IndexOf(";;;", nStartVer + 3);
                    if (nStartCus >= 0)
                    {
                        App.m_szServiceVer = szIn.Substring(nStartVer + 3, nStartCus - nStartVer - 3);
                        Application.Current.Properties["Ver"] = App.m_szServiceVer;

                        // The name is trimmed and lower-cased before Encrypt, which matches the
                        // trimmed, lower-case comparison in HandleReturn.
                        App.mp.CallServerFunctionRetryOff(this, "W8NFCUsersByName?szName=" + App.Encrypt(tbName.Text.Trim().ToLower()), HandleReturn, HandleFail, true, "Users", m_bOffline);

                        // The customer needs a third marker; if it is missing, App.m_szCustomer
                        // keeps its old value, but the user request has already been sent.
                        int nEndCust = szIn.IndexOf(";;;", nStartCus + 3);
                        if (nEndCust >= 0)
                        {
                            App.m_szCustomer = szIn.Substring(nStartCus + 3, nEndCust - nStartCus - 3);
                        }
                    }
                }
            }
            return true;
        }
        /// <summary>
        /// The shared failure handler for every request on this page. It turns the inputs back on
        /// so the user can try again.
        /// </summary>
        public Boolean HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;
            return true;
        }
        /// <summary>
        /// Checks the typed credentials against the user list and opens the main page on the first
        /// user whose name and password both match. Any other outcome shows one generic alert.
        /// </summary>
        public Boolean HandleReturn(string szIn)
        {
            if (szIn != null)
            {
                string szTrimmed = szIn;

                // Cuts the reply just after the closing USERS tag (8 characters long), so any text
                // that follows does not reach XDocument.Parse. A reply without the tag counts as a
                // failed sign-in.
                var stringOffset = szTrimmed.IndexOf("</USERS>");
                if (stringOffset != -1)
                {
                    szTrimmed = szTrimmed.Substring(0, stringOffset + 8);
                    XDocument xd = XDocument.Parse(szTrimmed);
                    // GetData replaces UserRows and fills App.szAreaRows before the matching
                    // below.
                    GetData(xd);
                    if (UserRows != null)
                    {
                        foreach (User ur in UserRows)
                        {
                            // Names are compared trimmed and case-insensitively. If several users
                            // share a name, each one's password is tried in array order.
                            if (ur.Name.Trim().ToLower() == tbName.Text.Trim().ToLower())
                            {
                                if (checkPassword(tbPassword.Text, ur.Password))
                                {
                                    // Session details are stored on App.mp and in the property
                                    // store before navigation, and the password box is cleared.
                                    App.mp.szLogID = ur.DID.ToString();
                                    App.mp.m_szLastUser = ur.Name;
                                    App.mp.m_nLoginID = ur.ID;
                                    Application.Current.Properties["User"] = ur.Name;
                                    tbPassword.Text = "";

                                    Waiter.start();
                                    tbName.IsEnabled = false;
                                    tbPassword.IsEnabled = false;
                                    btnLogin.IsEnabled = false;
                                    SetMainPage();
                                    return true;
                                }
                            }
                        }
                    }
                }
            }

            // Reached for a null reply, a missing USERS tag, no matching name or a wrong password;
            // all of these get the same message.
            DisplayAlert("Password Authority", "Either your username or password has not been recognised - Please check your details are correct and try again", "OK");
            tbName.IsEnabled = true;
            tbPassword.IsEnabled = true;
            btnLogin.IsEnabled = true;

            return true;
        }

        /// <summary>
        /// Returns 0 for any input Int32.Parse rejects, including null, text that is not a number
        /// and values outside the int range. So missing or bad attributes become 0.
        /// </summary>
        private int Int32Parse(String szIn)
        {
            int nVal;
            try
            {
                nVal = Int32.Parse(szIn);
            }
            catch
            {
                return 0;
            }
            return nVal;
        }

        /// <summary>
        /// Builds UserRows from the parsed reply and attaches set permissions to each user, then
        /// updates the selected areas. ElementAt(0) on Descendants is the root element, and its
        /// Descendants reach every nesting level, not only direct children.
        /// </summary>
        private void GetData(XDocument xd)
        {
            List<string> dataRow = new List<string>();

            int j = 0;

            var users = xd.Descendants().ElementAt(0).Descendants();
            int numUsers = 0;
            // The first pass only counts USER elements, so the array can be sized exactly before
            // the second pass fills it in the same order.
            foreach (var users1 in users)
            {
                if (users1.Name == "USER") numUsers++;
            }
            UserRows = new User[numUsers];
            numUsers = 0;
            foreach (var users1 in users)
            {
                if (users1.Name == "USER")
                {
                    User u1 = new User();
                    UserRows[numUsers] = u1;
                    // Only the listed attribute names are read; any other attributes are ignored.
                    // Numeric fields fall back to 0 through Int32Parse.
                    foreach (XAttribute attr in users1.Attributes())
                    {
                        if (attr.Name == "NAME")
                        {
                            UserRows[numUsers].Name = attr.Value;
                            bool bListed = false;
                            for (int i = 0; i < dataRow.Count; i++)
                                if (UserRows[numUsers].Name.CompareTo(dataRow[i]) < 0)
                                {
                                    dataRow.Insert(i, attr.Value);
                                    bListed = true;
                                    break;
                                }
                            if (!bListed)
                                dataRow.Add(attr.Value);
                            j++;
                        }
                        else if (attr.Name == "PASSWORD")
                        {
                            UserRows[numUsers].Password = attr.Value;
                        }
                        else if (attr.Name == "ID")
                        {
                            UserRows[numUsers].ID = Int32Parse(attr.Value);
                        }
                        else if (attr.Name == "SETID")
                        {
                            UserRows[numUsers].SETID = attr.Value;
                        }
                        else if (attr.Name == "DID")
                        {
                            UserRows[numUsers].DID = Int32Parse(attr.Value);
                        }
                        else if (attr.Name == "Online")
                        {
                            UserRows[numUsers].Online = attr.Value;
                        }
                    }
                    numUsers++;
                }


            }
            // For each SET element's ID, every user whose comma-separated SETID list contains that
            // number gets the set's permissions. Both sides go through Int32Parse, so "3" matches
            // " 3" or "03".
            foreach (var sets in users)
            {
                if (sets.Name == "SET")
                {
                    foreach (XAttribute setAttr in sets.Attributes())
                    {
                        if (setAttr.Name == "ID")
                        {
                            string setID = setAttr.Value;
                            for (int num = 0; num < UserRows.Length; num++)
                            {
                                string[] setArray = UserRows[num].SETID.Split(',');
                                for (int a = 0; a < setArray.Length; a++)
                                {
                                    if (Int32Parse(setArray[a]) == Int32Parse(setID))
                                    {
                                        // Because Descendants walks all levels, an element nested
                                        // inside another one of these kinds is seen here as well.
                                        // For example, a JOBFUNCTION inside an AREA is handled by
                                        // the JOBFUNCTION branch below, too.
                                        foreach (var areas in sets.Descendants())
                                        {
                                            if (areas.Name == "AREA")
                                            {
                                                foreach (var area1 in areas.Descendants())
                                                {
                                                    if (area1.Name == "PERMISSION")
                                                    {
                                                        string name = "";
                                                        string value = "";
                                                        foreach (XAttribute attr in area1.Attributes())
                                                        {
                                                            if (attr.Name == "NAME")
                                                            {
                                                                name = attr.Value;
                                                            }
                                                            if (attr.Name == "VALUE")
                                                            {
                                                                value = attr.Value;
                                                            }
                                                        }
                                                        // Area permissions are removed as duplicates by name
                                                        // per user, so the first set to define a name wins
                                                        // for that user.
                                                        bool bFound = false;
                                                        for (int i = 0; i < UserRows[num].Area.Count; i++)
                                                        {
                                                            if (UserRows[num].Area[i].Name == name)
                                                            {
                                                                bFound = true;
                                                            }
                                                        }
                                                        if (!bFound)
                                                        {
                                                            AreaPermission p1 = new AreaPermission();
                                                            UserRows[num].Area.Add(p1);
                                                            p1.Name = name;
                                                            // Only the exact text "true", ignoring case and
                                                            // surrounding spaces, enables an area. Each enabled
                                                            // area is added to App.szAreaRows once per user who
                                                            // receives it, so the list can repeat a name.
                                                            if (value.ToLower().Trim() == "true")
                                                            {
                                                                p1.State = true;
                                                                App.szAreaRows.Add(name);
                                                            }
                                                            else
                                                            {
                                                                p1.State = false;
                                                            }
                                                            // Job-function permissions found under this area
                                                            // permission are attached to it, again removing
                                                            // duplicates by name within that permission's JF
                                                            // list.
                                                            foreach (var area2 in area1.Descendants())
                                                            {
                                                                if (area2.Name == "JOBFUNCTION")
                                                                {
                                                                    foreach (var area3 in area2.Descendants())
                                                                    {
                                                                        if (area3.Name == "PERMISSION")
                                                                        {
                                                                            string name1 = "";
                                                                            string value1 = "";
                                                                            string id1 = "";
                                                                            foreach (XAttribute attr in area3.Attributes())
                                                                            {
                                                                                if (attr.Name == "NAME")
                                                                                {
                                                                                    name1 = attr.Value;
                                                                                }
                                                                                if (attr.Name == "VALUE")
                                                                                {
                                                                                    value1 = attr.Value;
                                                                                }
                                                                                if (attr.Name == "ID")
                                                                                {
                                                                                    id1 = attr.Value;
                                                                                }
                                                                            }
                                                                            bool bFound1 = false;
                                                                            for (int i = 0; i < p1.JF.Count; i++)
                                                                            {
                                                                                if (p1.JF[i].Name == name1)
                                                                                {
                                                                                    bFound1 = true;
                                                                                }
                                                                            }
                                                                            if (!bFound1)
                                                                            {
                                                                                JobFunctionPermission p2 = new JobFunctionPermission();
                                                                                p1.JF.Add(p2);
                                                                                p2.Name = name1;
                                                                                p2.State = Int32Parse(value1);
                                                                                p2.ID = Int32Parse(id1);
                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }

                                            // Job-function permissions at the set level go to the
                                            // user's own JF list. The user's first entry for each
                                            // name is kept.
                                            if (areas.Name == "JOBFUNCTION")
                                            {
                                                foreach (var area1 in areas.Descendants())
                                                {
                                                    if (area1.Name == "PERMISSION")
                                                    {
                                                        string name1 = "";
                                                        string value1 = "";
                                                        string id1 = "";
                                                        foreach (XAttribute attr in area1.Attributes())
                                                        {
                                                            if (attr.Name == "NAME")
                                                            {
                                                                name1 = attr.Value;
                                                            }
                                                            if (attr.Name == "VALUE")
                                                            {
                                                                value1 = attr.Value;
                                                            }
                                                            if (attr.Name == "ID")
                                                            {
                                                                id1 = attr.Value;
                                                            }
                                                        }
                                                        bool bFound1 = false;
                                                        for (int i = 0; i < UserRows[num].JF.Count; i++)
                                                        {
                                                            if (UserRows[num].JF[i].Name == name1)
                                                            {
                                                                bFound1 = true;
                                                            }
                                                        }
                                                        if (!bFound1)
                                                        {
                                                            JobFunctionPermission p2 = new JobFunctionPermission();
                                                            UserRows[num].JF.Add(p2);
                                                            p2.Name = name1;
                                                            p2.State = Int32Parse(value1);
                                                            p2.ID = Int32Parse(id1);
                                                        }
                                                    }
                                                }
                                            }
                                            // Known PDA permission names set the matching numeric
                                            // field on the user, and unknown names are ignored. A
                                            // later PERMISSION with the same name overwrites an
                                            // earlier one.
                                            if (areas.Name == "PDA")
                                            {
                                                foreach (var area1 in areas.Descendants())
                                                {
                                                    if (area1.Name == "PERMISSION")
                                                    {
                                                        string name = "";
                                                        string value = "";
                                                        foreach (XAttribute attr in area1.Attributes())
                                                        {
                                                            if (attr.Name == "NAME")
                                                            {
                                                                name = attr.Value;
                                                            }
                                                            if (attr.Name == "VALUE")
                                                            {
                                                                value = attr.Value;
                                                            }
                                                        }
                                                        if (name == "Care Plans")
                                                        {
                                                            UserRows[num].CarePlans = Int32Parse(value);
                                                        }
                                                        if (name == "Risk Assessments")
                                                        {
                                                            UserRows[num].RiskAssessments = Int32Parse(value);
                                                        }
                                                        if (name == "Health Assessments")
                                                        {
                                                            UserRows[num].HealthAssessments = Int32Parse(value);
                                                        }
                                                        if (name == "Body Map")
                                                        {
                                                            UserRows[num].BodyMap = Int32Parse(value);
                                                        }
                                                        if (name == "Life Story")
                                                        {
                                                            // The "Life Story" permission is stored in the
                                                            // SocialCare field.
                                                            UserRows[num].SocialCare = Int32Parse(value);
                                                        }
                                                        if (name == "Readings")
                                                        {
                                                            UserRows[num].Readings = Int32Parse(value);
                                                        }
                                                        if (name == "Staff Details")
                                                        {
                                                            UserRows[num].StaffDetails = Int32Parse(value);
                                                        }
                                                        if (name == "DCM")
                                                        {
                                                            UserRows[num].DCM = Int32Parse(value);
                                                        }
                                                        if (name == "Rota")
                                                        {
                                                            UserRows[num].Rota = Int32Parse(value);
                                                        }
                                                        if (name == "Evaluations")
                                                        {
                                                            UserRows[num].Evaluations = Int32Parse(value);
                                                        }
                                                        if (name == "Messages")
                                                        {
                                                            UserRows[num].Messages = Int32Parse(value);
                                                        }
                                                        if (name == "Optimised")
                                                        {
                                                            UserRows[num].Optimised = Int32Parse(value);
                                                        }
                                                        if (name == "Clients")
                                                        {
                                                            UserRows[num].Clients = Int32Parse(value);
                                                        }
                                                        if (name == "Alarms")
                                                        {
                                                            UserRows[num].Alarms = Int32Parse(value);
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

                }
            }

            // Previously selected areas that this login did not enable are dropped, so the
            // selection only ever holds areas found in App.szAreaRows.
            App.mp.selectedAreas.RemoveAll(s => !App.szAreaRows.Contains(s));

            // If nothing is left selected, every enabled area is selected and the list is saved as
            // one string that starts with ";;;" and puts ";;;" after each name. Example: areas "A"
            // and "B" give ";;;A;;;B;;;".
            if (App.mp.selectedAreas.Count == 0)
            {
                string szSet = ";;;";
                for (int a = 0; a < App.szAreaRows.Count; a++)
                {
                    App.mp.selectedAreas.Add(App.szAreaRows[a]);
                    szSet += App.szAreaRows[a] + ";;;";
                }
                Application.Current.Properties["Areas"] = szSet;

            }
        }
    }
}
