/*
 * Injury section of an incident record, shown editable or read-only depending on the incident ID
 * in IncidentDetails. SetValues fills the switches and text boxes from a fixed-position row.
 * GetValues appends column/value pairs to the szCols and szVals lists shared on
 * IncidentDetails.m_IncidentDetails, whose SaveData is what Save calls. The two Fill methods turn
 * selected ID rows into display lists for the injured-person and staff lists. OfflineData later
 * reads those lists back to build encrypted records.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Essentials;
using Rg.Plugins.Popup.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Net.Security;
using System.Collections.ObjectModel;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class Injuries : ContentPage
    {
        /// <summary>
        /// Set by the constructor to the most recently built page; the shown code never clears it.
        /// </summary>
        public static Injuries m_Injuries = null;
        /// <summary>
        /// Rows of the full lookup list: column 0 is an ID matched against column 1 of the selected
        /// rows, and column 1 (plus column 2 for staff) gives the display name.
        /// </summary>
        string[][] szInjuredPersonFull = null;
        string[][] szInjuredPersonSelected = null;
        string[][] szStaffInjuredFull = null;
        string[][] szStaffInjuredSelected = null;

        public Injuries()
        {
            InitializeComponent();
            m_Injuries = this;

            // At -1 the fields are editable and only Save is offered among the action buttons; any
            // other ID shows the data read-only and disables Save while comments, signing and
            // follow-up stay enabled.
            if (IncidentDetails.m_nID == -1)
            {
                mainPanel.IsEnabled = true;

                btnComments.IsEnabled = false;
                btnSign.IsEnabled = false;
                btnFollowUp.IsEnabled = false;
            }
            else
            {
                mainPanel.IsEnabled = false;

                btnSave.IsEnabled = false;
            }
            // With the back button hidden, the page is left through Save or Cancel, both of which
            // pop it.
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        public void BrandPage()
        {
            // Each colour comes from a hex string on App.mp, so every action button matches the
            // app's branding.
            btnComments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnComments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSign.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSign.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnFollowUp.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFollowUp.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBodyMap.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBodyMap.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        /// <summary>
        /// Reads by fixed index, so In needs at least 36 entries; a flag at 16, 17 or 18 turns its
        /// switch on only when it is exactly "1".
        /// </summary>
        public void SetValues(string[] In)
        {
            tbInjuryDetails.Text = In[19];
            tbOtherPerson.Text = In[35];

            if (In[16] == "1")
            {
                cbInjuryCaused.IsToggled = true;
            }
            else
            {
                cbInjuryCaused.IsToggled = false;
            }
            if (In[17] == "1")
            {
                cbInjuryPhysicalIntervention.IsToggled = true;
            }
            else
            {
                cbInjuryPhysicalIntervention.IsToggled = false;
            }
            if (In[18] == "1")
            {
                cbAccidentBookCompleted.IsToggled = true;
            }
            else
            {
                cbAccidentBookCompleted.IsToggled = false;
            }
        }

        /// <summary>
        /// Appends five pairs without clearing, so szCols and szVals stay index-aligned only if
        /// they were aligned before; each call adds five more pairs and the method always returns
        /// true.
        /// </summary>
        public bool GetValues()
        {
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentInjuryCaused");
            // Switches are stored as "1" or "0", the same encoding SetValues reads back.
            if (cbInjuryCaused.IsToggled == true)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentInjuryDueToStaff");
            if (cbInjuryPhysicalIntervention.IsToggled == true)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentAccidentBookCompleted");
            if (cbAccidentBookCompleted.IsToggled == true)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentInjuryDetails");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbInjuryDetails.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentIncidentOtherInjured");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbOtherPerson.Text);


            return true;
        }

        void InjuredPerson_Tapped(object sender, EventArgs e)
        {
            // The full list goes to the picker along with the list view it fills; the last
            // argument is 0 here and 1 for staff.
            Navigation.PushAsync(new SelectMultiple(szInjuredPersonFull, cbInjuredPerson, 0));
        }

        void StaffInjured_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new SelectMultiple(szStaffInjuredFull, cbStaffInjured, 1));
        }

        /// <summary>
        /// Stores both arrays, then builds one display entry per selected row; szSelected must be
        /// non-null whenever szFull is.
        /// </summary>
        public void FillIncidentServiceUser(string[][] szFull, string[][] szSelected)
        {
            szInjuredPersonFull = szFull;
            szInjuredPersonSelected = szSelected;

            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();

            var template = new DataTemplate(typeof(CustomCell));

            if (szFull != null)
            {
                // Example: szFull [["7","A"]] and szSelected [["x","7"]] give Name "A" and ID 7.
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int y = 0; y < szFull.Length; y++)
                    {
                        // If no full row matches, Name stays unset but the ID is still parsed. If
                        // several match, the last one wins.
                        if (szFull[y][0] == szSelected[i][1])
                        {
                            cd.Name = szFull[y][1];
                        }
                    }
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    oc.Add(cd);
                }

                // An empty selection becomes a single placeholder with ID -1, which OfflineData
                // skips because it writes only IDs above 0.
                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                // When szFull is null, the list keeps whatever source it had before.
                cbInjuredPerson.ItemsSource = oc;
                cbInjuredPerson.ItemTemplate = template;
            }
        }

        public void FillIncidentStaffInjured(string[][] szFull, string[][] szSelected)
        {
            szStaffInjuredFull = szFull;
            szStaffInjuredSelected = szSelected;

            ObservableCollection<ClientDisplay> oc = new ObservableCollection<ClientDisplay>();

            var template = new DataTemplate(typeof(CustomCell));

            if (szFull != null)
            {
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int y = 0; y < szFull.Length; y++)
                    {
                        if (szFull[y][0] == szSelected[i][1])
                        {
                            // Staff names join columns 1 and 2, so ["3","B","C"] shows as "B, C".
                            cd.Name = szFull[y][1] + ", " + szFull[y][2];
                        }
                    }
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    oc.Add(cd);
                }

                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    oc.Add(cd);
                }

                cbStaffInjured.ItemsSource = oc;
                cbStaffInjured.ItemTemplate = template;
            }
        }

        void Save_Tapped(object sender, EventArgs e)
        {
            // The page closes only when the shared save reports success, so a failed save leaves
            // the user here with the entered values.
            if ((IncidentDetails.m_IncidentDetails.SaveData()) == true)
            {
                Navigation.PopAsync();
            }
        }

        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Returns an empty string when neither list holds an ID above 0. Otherwise each record is
        /// added with a prefix naming its kind.
        /// </summary>
        public string OfflineData()
        {
            string szOfflineData = "";

            // If FillIncidentServiceUser never set ItemsSource, there is nothing to write.
            foreach (ClientDisplay cd in (ObservableCollection<ClientDisplay>)cbInjuredPerson.ItemsSource ?? new ObservableCollection<ClientDisplay>())
            {
                if (cd.ID > 0)
                {
                    string szSQL = "";

                    // Fields are "key:::value;;;" pairs. For ID 12 this builds
                    // "IncidentClientsInjuredRefId:::12;;;IncidentClientsInjuredNameId:::%%%;;;"
                    // before encryption.
                    szSQL += "IncidentClientsInjuredRefId:::" + cd.ID.ToString() + ";;;";

                    szSQL += "IncidentClientsInjuredNameId" + ":::" + "%%%" + ";;;";

                    // Only the field string is encrypted; the ":::60094szSQL=" prefix stays
                    // readable and separates one record from the next.
                    szOfflineData += ":::60094szSQL=" + App.Encrypt(szSQL);
                }
            }
            // Staff records follow the same format under their own keys and the 60095 prefix,
            // after all injured-person records.
            foreach (ClientDisplay cd in (ObservableCollection<ClientDisplay>)cbStaffInjured.ItemsSource ?? new ObservableCollection<ClientDisplay>())
            {
                if (cd.ID > 0)
                {
                    string szSQL = "";

                    szSQL += "IncidentStaffInjuredRefId:::" + cd.ID.ToString() + ";;;";

                    szSQL += "IncidentStaffInjuredNameId" + ":::" + "%%%" + ";;;";

                    szOfflineData += ":::60095szSQL=" + App.Encrypt(szSQL);
                }
            }

            return szOfflineData;
        }

        /// <summary>
        /// Returns true without reading szIn.
        /// </summary>
        public bool HandleSave60095(string szIn)
        {
            return true;
        }

        /// <summary>
        /// Like HandleSave60095, it accepts any input and reports success.
        /// </summary>
        public bool HandleSave60094(string szIn)
        {
            return true;
        }

        void Sign_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Signing());
        }
        void FollowUp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FollowUps());
        }
        void Comments_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WitnessComments());
        }

        void btnBodyMap_Clicked(object sender, System.EventArgs e)
        {
            // The body map opens for the reference ID and name held statically on Incidents, not
            // for anything stored on this page.
            Navigation.PushAsync(new bodymap(Incidents.m_nRefID, Incidents.m_Name));
        }


        /// <summary>
        /// Row template for both lists: a single black label bound to the Name property of each
        /// ClientDisplay, so the ID is never shown.
        /// </summary>
        private class CustomCell : ViewCell
        {
            public CustomCell()
            {
                var lblName = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center
                };
                lblName.SetBinding(Label.TextProperty, "Name");

                View = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children =
                    {
                        lblName
                    }
                };
            }
        }
    }

}
