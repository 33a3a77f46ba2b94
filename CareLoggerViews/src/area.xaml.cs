/*
 * Lets the user pick which areas the device works with, then pulls reference data from the server.
 * The page shows each name in App.szAreaRows as a row with a label and a switch. Toggling a
 * switch, or tapping select all or deselect all, updates the shared App.mp.selectedAreas list and
 * writes the same choice to Application.Current.Properties["Areas"] as a ';;;'-delimited string.
 * Synchronise shows a wait popup, issues a fixed set of server calls without awaiting them and
 * counts the replies in nSyncCount. HandleReturn closes the popup when that count reaches zero,
 * and HandleFail shows the error and closes it.
 */
using System;
using System.Collections.Generic;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Forms;

using Xamarin.Forms.Xaml;
using System.Threading.Tasks;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class area : ContentPage
	{
        /// <summary>
        /// Row model for the list: each instance is bound to one CustomCell, with Name going to the
        /// label and Selected to the switch.
        /// </summary>
        private class AreaDisplay
        {
            public string Name { get; set; }
            public bool Selected { get; set; }
        }
        /// <summary>
        /// List cell laid out as a one-row grid, with the area name in column 0 and its switch in
        /// column 1.
        /// </summary>
        class CustomCell : ViewCell
        {
            Label areaText;
            Switch selectedText;
            /// <summary>
            /// Runs on every switch toggle, including one raised when the Selected binding sets the
            /// switch. It brings App.mp.selectedAreas in line with the switch, then rewrites the
            /// stored "Areas" string from that list.
            /// </summary>
            public void cbAreas_SelectionChanged(object sender, EventArgs e)
            {
                bool selectedValue = ((ToggledEventArgs)e).Value;
                bool bNotFound = true;

                // Turning a switch off removes only the first matching entry, then stops the loop.
                for (int n = 0; n < App.mp.selectedAreas.Count; n++)
                {
                    if (App.mp.selectedAreas[n] == areaText.Text && selectedText.IsToggled == false)
                    {
                        App.mp.selectedAreas.RemoveAt(n);
                        bNotFound = false;
                        break;
                    }
                }

                // Turning a switch on adds the name unless the removal branch ran; a null or empty
                // label text is never added.
                if (bNotFound && areaText.Text != null && areaText.Text != "" && selectedText.IsToggled == true)
                {
                    App.mp.selectedAreas.Add(areaText.Text);
                }

                // The string starts and ends with ";;;", so each name sits between two delimiters:
                // selecting A then B gives ";;;A;;;B;;;", and selecting nothing gives ";;;".
                string szAreas = ";;;";

                for (int n = 0; n < App.mp.selectedAreas.Count; n++)
                {
                    string a = App.mp.selectedAreas[n];
                    bool bInAreaRows = false;
                    // Checks the name against the current area rows; names no longer offered are
                    // dropped from the list below.
                    for (int m = 0; m < App.szAreaRows.Count; m++)
                    {
                        if (App.szAreaRows[m] == a)
                        {
                            bInAreaRows = true;
                        }
                    }

                    if (bInAreaRows)
                    {
                        // Searching for ";;;name;;;" keeps each name only once in the string, even
                        // if the list holds it more than once.
                        if (szAreas.IndexOf(";;;" + a + ";;;") == -1) szAreas += a + ";;;";
                    }
                    else
                    {
                        App.mp.selectedAreas.Remove(a);
                        // Remove shifts later items down, so the index steps back to examine the
                        // item that now sits at n.
                        n--;
                    }
                }

                // Written on every toggle into the Xamarin.Forms application property dictionary.
                Application.Current.Properties["Areas"] = szAreas;

            }
            public CustomCell()
            {
                //instantiate each of our views
                areaText = new Label();
                areaText.VerticalTextAlignment = TextAlignment.Center;
                areaText.HorizontalTextAlignment = TextAlignment.Center;
                areaText.TextColor = Color.Black;
                // Binding paths are the AreaDisplay property names; a renamed property leaves the
                // label blank without an error.
                areaText.SetBinding(Label.TextProperty, "Name");

                selectedText = new Switch();
                // Toggled fires on any change of IsToggled, not only on user taps, so binding a
                // row whose Selected is true also runs this handler.
                selectedText.Toggled += cbAreas_SelectionChanged;
                selectedText.SetBinding(Switch.IsToggledProperty, "Selected");


                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.Children.Add(selectedText, 1, 0);
                grid.Children.Add(areaText, 0, 0);
                View = grid;
            }
        }

        /// <summary>
        /// Holds the most recently constructed page; it is set in the constructor.
        /// </summary>
        static area ar;

        /// <summary>
        /// Number of server replies still outstanding during a synchronisation; Synchronise sets it
        /// and HandleReturn decrements it.
        /// </summary>
        int nSyncCount = 0;

        /// <summary>
        /// Builds the list from App.szAreaRows and marks a row as selected when its name appears in
        /// App.mp.selectedAreas. If szAreaRows is null, the list gets neither items nor a template.
        /// The navigation back button is hidden, so btnBack is the way out of the page.
        /// </summary>
        public area ()
		{
			InitializeComponent ();

            ar = this;
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);

            List<AreaDisplay> areas = new List<AreaDisplay>();

            var dataTemplate = new DataTemplate(typeof(CustomCell));

            if (App.szAreaRows != null)
            {
                for (int n = 0; n < App.szAreaRows.Count; n++)
                {
                    AreaDisplay ws = new AreaDisplay();
                    ws.Name = App.szAreaRows[n];
                    ws.Selected = false;

                    // Matching is exact, case-sensitive string equality.
                    foreach (string area in App.mp.selectedAreas)
                    {
                        if (area == App.szAreaRows[n])
                        {
                            ws.Selected = true;
                        }
                    }
                    areas.Add(ws);
                }

                cbAreas.ItemsSource = areas;
                cbAreas.ItemTemplate = dataTemplate;
            }
        }

        /// <summary>
        /// Colours come from hex strings in App.mp: m_szColour sets the background and
        /// m_szTextColour the text of all four buttons.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnSelectAll.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSelectAll.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnDeselectAll.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnDeselectAll.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnSynchronise.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSynchronise.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }

        void Back_Tapped(object sender, EventArgs e)
        {

            // Not awaited, so the handler returns before the pop finishes.
            Navigation.PopAsync();
            
        }

        /// <summary>
        /// Replaces the selection with every area row and rebuilds the list so that every switch
        /// shows on. For rows A and B it stores ";;;A;;;B;;;". When szAreaRows is null, the
        /// selection ends up empty and the list gets an empty source.
        /// </summary>
        void SelectAll_Tapped(object sender, EventArgs e)
        {
            cbAreas.ItemsSource = null;
            App.mp.selectedAreas.Clear();

            string szAreas = ";;;";

            List<AreaDisplay> areas = new List<AreaDisplay>();

            var dataTemplate = new DataTemplate(typeof(CustomCell));

            if (App.szAreaRows != null)
            {
                for (int n = 0; n <  App.szAreaRows.Count; n++)
                {
                    AreaDisplay ws = new AreaDisplay();
                    ws.Name = App.szAreaRows[n];
                    ws.Selected = true;
                    App.mp.selectedAreas.Add(App.szAreaRows[n]);
                    areas.Add(ws);
                    szAreas += App.szAreaRows[n] + ";;;";
                }
            }

            cbAreas.ItemsSource = areas;
            cbAreas.ItemTemplate = dataTemplate;
            Application.Current.Properties["Areas"] = szAreas;
        }

        /// <summary>
        /// Empties the selection, rebuilds every row switched off and stores the bare ";;;", the
        /// same value the toggle handler writes when nothing is selected.
        /// </summary>
        void DeselectAll_Tapped(object sender, EventArgs e)
        {

            App.mp.selectedAreas.Clear();

            List<AreaDisplay> areas = new List<AreaDisplay>();

            var dataTemplate = new DataTemplate(typeof(CustomCell));

            if (App.szAreaRows != null)
            {
                for (int n = 0; n < App.szAreaRows.Count; n++)
                {
                    AreaDisplay ws = new AreaDisplay();
                    ws.Name = App.szAreaRows[n];
                    ws.Selected = false;
                    areas.Add(ws);
                }
            }

            cbAreas.ItemsSource = areas;
            cbAreas.ItemTemplate = dataTemplate;

            string szAreas = ";;;";
            Application.Current.Properties["Areas"] = szAreas;
        }

        /// <summary>
        /// Being async void, this cannot be awaited by callers, and a null page is ignored. The
        /// Rg.Plugins.Popup extension removes every popup on the page's popup stack, which here is
        /// the WaitPopup.
        /// </summary>
        async void PopAllPopupAsync(Page pg)
        {
            if (pg != null)
            {
                await pg.Navigation.PopAllPopupAsync();
            }
        }

        /// <summary>
        /// Failure callback for each sync call. It does not decrement nSyncCount, so after any
        /// failure the count cannot reach zero and the completion message does not appear for that
        /// run.
        /// </summary>
        public bool HandleFail(FailData fd)
        {

            this.DisplayAlert("Communications Problem", fd.error, "Close");
            PopAllPopupAsync(this);

            return true;
        }

        /// <summary>
        /// Success callback. The reply text is not read here; each reply only counts down. The
        /// popup closes and the completion alert appears on the reply that brings the count to
        /// zero.
        /// </summary>
        public bool HandleReturn(string szIn)
        {
            nSyncCount--;

            if (nSyncCount == 0)
            {
                this.DisplayAlert("Synchronisation", "Synchronisation Complete", "OK");
                PopAllPopupAsync(this);
            }

            return true;
        }

        /// <summary>
        /// Shows the wait popup first, then issues each server call without awaiting it. The method
        /// therefore finishes once the calls are issued, and completion is reported only through
        /// the callbacks.
        /// </summary>
        public async Task Synchronise()
        {
            await Navigation.PushPopupAsync(new WaitPopup());

            // Must equal the number of calls issued below. Three calls always go out (version,
            // users, clients), plus thirteen GetSQLData calls when m_nCLIncidents is 1, giving 16.
            // Adding or removing a call needs this count changed too.
            nSyncCount = App.mp.m_nCLIncidents == 1 ? 16 : 3;

            App.mp.CallServerFunctionRetryOff(null, "GetVersion", HandleReturn, HandleFail, true, "Version" );
            // The user name passes through App.Encrypt before it goes into the query string.
            App.mp.CallServerFunctionRetryOff(null, "W8NFCUsersByName?szName=" + App.Encrypt(App.mp.m_szLastUser), HandleReturn, HandleFail, true, "Users" );

            // Builds a quoted, comma-separated list with embedded single quotes doubled. Because
            // szMap starts as "'", the first branch runs for every name: areas A and O'B give
            // "'','A','O''B'", and no areas give "''".
            string szMap = "'";
            foreach (string sz in App.mp.selectedAreas)
            {
                if (szMap.Length > 0) { 
                    szMap += "','"+sz.Replace("'", "''");
                }
                else
                {
                    szMap = sz.Replace("'", "''");
                }
            }
            szMap += "'";

            // The area list goes into the query string as built, without App.Encrypt.
            App.mp.CallServerFunctionRetryOff(null, "ClientDataInAreaSync?szAreas=" + szMap, HandleReturn, HandleFail, true, "Clients");

            // Selects rows of template_1006 with CARERSFormerResident 0 and DOC_ID above 0,
            // ordered by surname then first name.
            string szSQL = "select DOC_ID, CARERSSurname, CARERSFirstName, CARERSPOVA from template_1006 where CARERSFormerResident=0 and DOC_ID>0 order by CARERSSurname, CARERSFirstName ";

            // The thirteen table reads run only when m_nCLIncidents is 1, and each SQL string is
            // encrypted before it is sent.
            if (App.mp.m_nCLIncidents == 1)
            {
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=1006&szSQL=" + App.Encrypt(szSQL), HandleReturn, HandleFail, true, "T1006");

                string szRMSQL = "select DOC_ID, CAREROOMSName, CAREROOMSSensor from template_1005 where CAREROOMSFormerResident=0 and DOC_ID>0 order by CAREROOMSName ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=1005&szSQL=" + App.Encrypt(szRMSQL), HandleReturn, HandleFail, true, "T1005");

                string szLocSQL = "select DOC_ID, LocationDescription from template_20021 order by LocationDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=20021&szSQL=" + App.Encrypt(szLocSQL), HandleReturn, HandleFail, true, "T20021");

                string szAreasSQL = "select DOC_ID, AREASDESCRIPTION from template_1004 order by AREASDESCRIPTION ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=1004&szSQL=" + App.Encrypt(szAreasSQL), HandleReturn, HandleFail, true, "T1004");

                string szSQL_60097 = "select DOC_ID, IncidentDurationDescription from template_60097 order by IncidentDurationDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60097&szSQL=" + App.Encrypt(szSQL_60097), HandleReturn, HandleFail, true, "T60097");

                string szSQL_20036 = "select DOC_ID, EmotionalProblemsDescription from template_20036 order by EmotionalProblemsDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=20036&szSQL=" + App.Encrypt(szSQL_20036), HandleReturn, HandleFail, true, "T20036");

                string szSQL_60099 = "select DOC_ID, AutismSpecificFactorDescription from template_60099 order by AutismSpecificFactorDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60099&szSQL=" + App.Encrypt(szSQL_60099), HandleReturn, HandleFail, true, "T60099");

                string szSQL_60100 = "select DOC_ID, TriggerAntecedentDescription from template_60100 order by TriggerAntecedentDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60100&szSQL=" + App.Encrypt(szSQL_60100), HandleReturn, HandleFail, true, "T60100");

                string szSQL_60101 = "select DOC_ID, DeescalationTechniquesDescription from template_60101 order by DeescalationTechniquesDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60101&szSQL=" + App.Encrypt(szSQL_60101), HandleReturn, HandleFail, true, "T60101");

                string szSQL_60102 = "select DOC_ID, InterventionTechniquesDescription from template_60102 order by InterventionTechniquesDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60102&szSQL=" + App.Encrypt(szSQL_60102), HandleReturn, HandleFail, true, "T60102");

                string szSQL_60103 = "select DOC_ID, StatutoryNotificationsDescription from template_60103 order by StatutoryNotificationsDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60103&szSQL=" + App.Encrypt(szSQL_60103), HandleReturn, HandleFail, true, "T60103");

                string szSQL_60117 = "select DOC_ID, IncidentInformDescription from template_60117 order by IncidentInformDescription ";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60117&szSQL=" + App.Encrypt(szSQL_60117), HandleReturn, HandleFail, true, "T60117");

                // Unlike the other queries, this one selects no DOC_ID column and has no ordering.
                string szSQL_60029 = "select AlarmsEmailSettingType, AlarmsEmailSettingAlarm, AlarmsEmailSettingArea, AlarmsEmailSettingTo from template_60029";
                App.mp.CallServerFunctionRetryOff(null, "GetSQLData?TID=60029&szSQL=" + App.Encrypt(szSQL_60029), HandleReturn, HandleFail, true, "TSetting");
            }
        }

        /// <summary>
        /// Async void event handler; an exception thrown by Synchronise is not caught here.
        /// </summary>
        async void btnSynchronise_Clicked(object sender, EventArgs e)
        {
            await Synchronise();
        }
    }
}
