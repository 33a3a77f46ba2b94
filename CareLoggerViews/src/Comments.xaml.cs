/*
 * Shows and edits the notification part of an incident: who was told, whether on-call staff, a
 * manager and others were informed, and extra notes. The constructor reads IncidentDetails.m_nID
 * to choose between an editable form and a read-only one. Other code fills the two staff pickers
 * and the other-staff list, then loads saved values with SetValues. On save, GetValues adds
 * column/value pairs to the shared IncidentDetails lists, and OfflineData turns the selected other
 * staff into encrypted records. The static m_Comments points to the page built most recently.
 */
using System;
using System.Collections.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Comments : ContentPage
    {
        /// <summary>
        /// Each constructor sets this to the page it just built, so a later instance replaces an
        /// earlier one.
        /// </summary>
        public static Comments m_Comments;

        string[][]   szStatutoryNotificationsFull = null, szStatutoryNotificationsSelected = null;
        /// <summary>
        /// FillIncidentInformXRef stores both tables here, and the full table is passed to
        /// SelectMultiple when the other-staff list is tapped.
        /// </summary>
        string[][]   szOtherStaffFull = null, szOtherStaffSelected = null;

        public Comments()
        {
            InitializeComponent();
            m_Comments = this;
            // An ID of -1 opens an editable form where Save is the only action button. Any other
            // ID locks the main panel and turns Save off, leaving the comments, signing and
            // follow-up buttons.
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
            // Without a back button the page is left through Save or Cancel, and both pop it.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }

        /// <summary>
        /// Gives all five buttons the app-wide hex colours held by App.mp. Color.FromHex takes
        /// strings such as "#1E90FF".
        /// </summary>
        public void BrandPage()
        {
            btnComments.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnComments.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSign.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSign.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnFollowUp.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFollowUp.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        /// <summary>
        /// Returns the text shown for the chosen entry. When nothing is picked (SelectedIndex -1),
        /// it returns an empty string.
        /// </summary>
        public string GetOnCallStaff()
        {
            if(cbOnCallStaff.SelectedIndex >= 0)
            {
                return cbOnCallStaff.Items[cbOnCallStaff.SelectedIndex].ToString();
            }
            else
            {
                return "";
            }
        }

        public string GetManager()
        {
            if (cbManagerStaff.SelectedIndex >= 0)
            {
                return cbManagerStaff.Items[cbManagerStaff.SelectedIndex].ToString();
            }
            else
            {
                return "";
            }
        }


        /// <summary>
        /// Adds one "employee[1], employee[2]" entry per row, so each row needs at least three
        /// elements. Items are added without clearing, so a second call lists everyone twice. For
        /// example, the row {"7","Smith","Ann"} becomes "Smith, Ann" and is selected when szItem is
        /// "Smith, Ann". If two entries match, the later one wins.
        /// </summary>
        public void FillOnCallStaff(string[][] szEmployeeDetails, string szItem)
        {
            int j = 0;
            foreach (string[] employee in szEmployeeDetails)
            {
                String s;
                s = employee[1] + ", " + employee[2];
                cbOnCallStaff.Items.Add(s);
                if(szItem == s)
                {
                    cbOnCallStaff.SelectedIndex = j;
                }
                j++;                
            }
        }

        /// <summary>
        /// Works like FillOnCallStaff, but fills the manager picker.
        /// </summary>
        public void FillManagerStaff(string[][] szEmployeeDetails, string szItem)
        {
            int j = 0;
            foreach (string[] employee in szEmployeeDetails)
            {
                String s;
                s = employee[1] + ", " + employee[2];
                cbManagerStaff.Items.Add(s);
                if (szItem == s)
                {
                    cbManagerStaff.SelectedIndex = j;
                }
                j++;
            }
        }


        /// <summary>
        /// Reads a row by fixed position, so the array needs at least 44 elements. Index 34 is the
        /// person informed, and 38, 41 and 43 are free text. For the flags at 36, 39 and 42, only
        /// the exact string "1" turns a switch on; any other value, null included, leaves it off.
        /// </summary>
        public void SetValues(string[] In)
        {
            tbPersonInformed.Text = In[34];

            if (In[36] == "1")
            {
                cbOnCallInformed.IsToggled = true;
            }
            else
            {
                cbOnCallInformed.IsToggled = false;
            }
            tbOnCallAdditional.Text = In[38];

            if (In[39] == "1")
            {
                cbManagerInformed.IsToggled = true;
            }
            else
            {
                cbManagerInformed.IsToggled = false;
            }
            tbManagerAdditional.Text = In[41];

            if (In[42] == "1")
            {
                cbOtherPeopleInformed.IsToggled = true;
            }
            else
            {
                cbOtherPeopleInformed.IsToggled = false;
            }
            tbOtherStaffAdditional.Text = In[43];
        }

        /// <summary>
        /// Every name added to szCols is followed by exactly one value added to szVals, which keeps
        /// szCols[i] paired with szVals[i] across the nine pairs. Nothing here clears the lists.
        /// The method always returns true.
        /// </summary>
        public bool GetValues()
        {
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentPersonInformed");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbPersonInformed.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentOnCallInformed");
            // Switches are saved as "1" or "0", the same strings SetValues reads back.
            if(cbOnCallInformed.IsToggled )
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentOnCallStaff");
            // Saves the picker's display text, not an ID. An empty string is saved when nothing is
            // chosen.
            if (cbOnCallStaff.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbOnCallStaff.Items[cbOnCallStaff.SelectedIndex].ToString());
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
            }
            

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentOnCallAdditional");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbOnCallAdditional.Text);

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentManagerInformed");
            if (cbManagerInformed.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentManagerStaff");
            if (cbManagerStaff.SelectedIndex > -1)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add(cbManagerStaff.Items[cbManagerStaff.SelectedIndex].ToString());
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("");
            }

            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentManagerAdditional");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbManagerAdditional.Text);




            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentOtherPeopleInformed");
            if (cbOtherPeopleInformed.IsToggled)
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("1");
            }
            else
            {
                IncidentDetails.m_IncidentDetails.szVals.Add("0");
            }
            
            IncidentDetails.m_IncidentDetails.szCols.Add("spIncidentOtherPeopleAdditional");
            IncidentDetails.m_IncidentDetails.szVals.Add(tbOtherStaffAdditional.Text);


            return true;
        }



        /// <summary>
        /// Opens the multi-select page with the full other-staff table and the list it fills.
        /// </summary>
        void OtherStaff_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PushAsync(new SelectMultiple(szOtherStaffFull, cbOtherStaff, 0));
        }




        /// <summary>
        /// Each selected row's ID comes from szSelected[i][1], and its name from the szFull row
        /// whose column 0 holds the same string. If no row matches, Name stays unset; if several
        /// match, the last one wins. For example, selected {"x","12"} with full {"12","Jones"}
        /// gives ID 12 and Name "Jones". An empty selection adds one "&lt;No selection&gt;" entry
        /// with ID -1, which OfflineData skips. A null szFull leaves the list as it was.
        /// </summary>
        public void FillIncidentInformXRef(string[][] szFull, string[][] szSelected)
        {

            szOtherStaffFull = szFull;
            szOtherStaffSelected = szSelected;

            ObservableCollection<ClientDisplay> items = new ObservableCollection<ClientDisplay>();

            DataTemplate cellTemplate = new DataTemplate(typeof(CustomCell));

            if (szFull != null)
            {
                // szSelected is read only inside this check, so it must be non-null whenever
                // szFull is.
                for (int i = 0; i < szSelected.Length; i++)
                {
                    ClientDisplay cd = new ClientDisplay();
                    for (int j = 0; j < szFull.Length; j++)
                    {
                        if (szFull[j][0] == szSelected[i][1])
                        {
                            cd.Name = szFull[j][1];
                        }
                    }
                    cd.ID = App.mp.Int32Parse(szSelected[i][1]);
                    items.Add(cd);
                }

                if (szSelected.Length == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    items.Add(cd);
                }

                cbOtherStaff.ItemsSource = items;
                cbOtherStaff.ItemTemplate = cellTemplate;
            }
        }


        /// <summary>
        /// The page is popped only when SaveData reports success. On failure it stays open with the
        /// entered values.
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e)
        {
            if (IncidentDetails.m_IncidentDetails.SaveData() == true)
            {
                Navigation.PopAsync();
            }
        }


        private void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }


        public string OfflineData()
        {
            string szData = "";

            // Only entries with a positive ID become records, which leaves out the placeholder.
            // Each record is the marker ":::60118szSQL=" followed by the encrypted key/value text.
            // For ID 12, the text before encryption is
            // "IncidentInformXRefRefId:::12;;;IncidentInformXRefNameId:::%%%;;;". Nothing is
            // written when no one is selected, or when the list never loaded.
            foreach (ClientDisplay cd in cbOtherStaff.ItemsSource ?? new ObservableCollection<ClientDisplay>())
            {
                if (cd.ID > 0)
                {
                    string szTemp = "";
                    szTemp += "IncidentInformXRefRefId:::" + cd.ID.ToString() + ";;;";
                    szTemp += "IncidentInformXRefNameId:::%%%;;;";
                    // Records are joined with nothing between them but the marker, so two staff
                    // give ":::60118szSQL=<a>:::60118szSQL=<b>".
                    szData += ":::60118szSQL=" + App.Encrypt(szTemp);
                }
            }

            return szData;

        }


        public bool HandleSave60118(string szIn)
        {
            return true;
        }

        public bool HandleSave60108(string szIn)
        {
            return true;
        }

        private void Sign_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new Signing());
        }

        private void FollowUp_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new FollowUps());
            
        }

        private void Comments_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new WitnessComments());

        }

        /// <summary>
        /// Row template for the other-staff list: one black label, bound to the Name property of
        /// each ClientDisplay.
        /// </summary>
        private class CustomCell : ViewCell
        {
            public CustomCell()
            {
                Label label = new Label();
                label.TextColor = Color.Black;
                label.VerticalTextAlignment = TextAlignment.Center;
                label.SetBinding(Label.TextProperty, "Name");

                StackLayout cellWrapper = new StackLayout { Orientation = StackOrientation.Horizontal };
                cellWrapper.Children.Add(label);
                View = cellWrapper;
            }
        }
    }
}
