/*
 * Shows handover notes for a chosen set of areas, with four tabs (alarms, evaluations, falls, call
 * log) that each send a different server query filtered by the same area string. The constructor
 * stores the area string, applies branding and loads the alarms view. Each tab handler then sends
 * its own query, passing HandleReturnEvaluations as the success callback and HandleFail as the
 * failure callback. Results appear as plain text in lblNotes, and the one disabled button marks
 * the tab currently shown.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class handover : ContentPage
    {
        /// <summary>
        /// Area filter passed in at construction; it is kept so each tab handler can send the same
        /// szAreas value again, appended to the query as given.
        /// </summary>
        string m_selectedareas;
        public handover(string selectedareas)
        {

            m_selectedareas = selectedareas;
            InitializeComponent();
            BrandPage();
            // The navigation bar back button is hidden, so btnBack, through Back_Tapped, is the
            // way off this page.
            NavigationPage.SetHasBackButton(this, false);

            // Alarms starts as the active tab, so its button is disabled and the others are
            // enabled, the same state that btnAlarms_Clicked sets.
            btnAlarms.IsEnabled = false;
            btnEvaluations.IsEnabled = true;
            btnFalls.IsEnabled = true;
            btnCallLog.IsEnabled = true;

            // Alarms are loaded only when the parsed service version is above 1025; for example
            // "1025" shows the alert and loads nothing, while "1026" sends the request.
            if (App.mp.Int32Parse(App.m_szServiceVer) <= 1025)
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
            else
            {
                App.mp.CallServerFunctionRetry(this, "AndroidAlarmsWithArea?szAreas=" + selectedareas, HandleReturnEvaluations, HandleFail, true);
            }
        }

        /// <summary>
        /// Failure callback shared by every request on this page; it shows the same alert whatever
        /// the FailData holds and returns true.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturnEvaluations(string szIn)
        {

            // A null reply leaves the label's previous text in place.
            if (szIn != null)
            {
                lblNotes.Text = "";
                var v = App.mp.getReturnedRows(szIn);

                var szOut = "";
                // Only the first column of each returned row is shown, and rows whose first column
                // is blank after trimming are skipped; for rows "A", " " and "B" the label gets A
                // and B on separate lines, each followed by CRLF.
                for (int i = 0; i < v.Length; i++)
                {
                    var s = v[i];
                    if (s[0].Trim() != "")
                    {
                        szOut += s[0] + "\r\n";
                    }
                }


                lblNotes.Text = szOut;

            }

            return true;
        }



        public bool HandleReturnFalls(string szIn)
        {

            if (szIn != null)
            {
                lblNotes.Text = "";
                var v = App.mp.getReturnedRows(szIn);


                FormattedString fs = new FormattedString();
                foreach (var s in v)
                {
                    if (s[0].Trim() != "")
                    {
                        Span sSpan = new Span();
                        sSpan.FontAttributes = FontAttributes.None;
                        sSpan.FontSize = 12;
                        sSpan.Text = s[0] + "\r\n";
                        fs.Spans.Add(sSpan);

                    }
                }


            }
            return true;
        }

        public bool HandleReturnCallLog(string szIn)
        {

            if (szIn != null)
            {
                lblNotes.Text = "";
                var v = App.mp.getReturnedRows(szIn);


                FormattedString fs = new FormattedString();
                foreach (var s in v)
                {
                    if (s[0].Trim() != "")
                    {
                        Span sSpan = new Span();
                        sSpan.FontAttributes = FontAttributes.None;
                        sSpan.FontSize = 12;
                        sSpan.Text = s[0] + "\r\n";
                        fs.Spans.Add(sSpan);

                    }
                }


            }
            return true;
        }


        /// <summary>
        /// Colours are parsed from hex strings held on App.mp, so every button shares one
        /// background and text colour pair, and lblCompany shows App.mp.m_szName.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAlarms.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAlarms.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnEvaluations.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnEvaluations.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnFalls.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnFalls.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCallLog.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCallLog.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }


        private void Back_Tapped(object sender, EventArgs e)
        {
            // PopAsync is not awaited, so this handler returns before the page is removed.
            Navigation.PopAsync();
        }

        private void Evaluations_Tapped(object sender, EventArgs e)
        {
            // The evaluations tab queries the handover endpoint, and the buttons are switched
            // whatever the reply, since HandleFail does not restore them.
            App.mp.CallServerFunctionRetry(this, "AndroidHandoverWithArea?szAreas=" + m_selectedareas, HandleReturnEvaluations, HandleFail, true);
            btnAlarms.IsEnabled = true;
            btnEvaluations.IsEnabled = false;
            btnFalls.IsEnabled = true;
            btnCallLog.IsEnabled = true;
        }

        private void Falls_Tapped(object sender, EventArgs e)
        {
            App.mp.CallServerFunctionRetry(this, "AndroidFallsWithArea?szAreas=" + m_selectedareas, HandleReturnEvaluations, HandleFail, true);
            btnAlarms.IsEnabled = true;
            btnEvaluations.IsEnabled = true;
            btnFalls.IsEnabled = false;
            btnCallLog.IsEnabled = true;
        }

        private void CallLog_Tapped(object sender, EventArgs e)
        {
            App.mp.CallServerFunctionRetry(this, "AndroidCallLogWithArea?szAreas=" + m_selectedareas, HandleReturnEvaluations, HandleFail, true);
            btnAlarms.IsEnabled = true;
            btnEvaluations.IsEnabled = true;
            btnFalls.IsEnabled = true;
            btnCallLog.IsEnabled = false;
        }

        private void btnAlarms_Clicked(object sender, EventArgs e)
        {
            btnAlarms.IsEnabled = false;
            btnEvaluations.IsEnabled = true;
            btnFalls.IsEnabled = true;
            btnCallLog.IsEnabled = true;
            // Repeats the constructor's version check; the buttons are switched first, so with a
            // service version of 1025 or lower the alarms tab is marked active although nothing is
            // loaded.
            if (App.mp.Int32Parse(App.m_szServiceVer) <= 1025)
            {
                DisplayAlert("Version", "Your web service is not compatible with the app version. Please contact sytaVan", "Close");
            }
            else
            {
                App.mp.CallServerFunctionRetry(this, "AndroidAlarmsWithArea?szAreas=" + m_selectedareas, HandleReturnEvaluations, HandleFail, true);
            }
        }
    }
}
