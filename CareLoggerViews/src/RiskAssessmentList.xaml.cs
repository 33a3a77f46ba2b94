/*
 * Shows a list of assessment names for one client and opens the one that is tapped. The
 * constructor chooses the risk or health assessments request depending on whether risk is zero.
 * The server reply arrives in HandleReturn, which keeps the parsed rows and fills the list with
 * the first field of each row. A tap finds the same row by its position in the list, so the list
 * order must match the row order. The second field of that row is passed as the evaluation ID to
 * the detail page, together with the stored client, site, offline flag and risk values.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RiskAssessmentList : ContentPage
	{
		/// <summary>
		/// Stored so that the tapped item can hand the same settings on to the detail page.
		/// </summary>
		bool m_bOffline;
		int m_risk;
		/// <summary>
		/// Rows from the last server reply: field 0 is the assessment name and field 1 is the
		/// evaluation ID.
		/// </summary>
		string[][] szRows;
		public RiskAssessmentList (string szID, string szSite, bool bOffline, int risk)
		{
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
			InitializeComponent (); 
			lblSite.Text = szSite;
			m_risk = risk;
			// Zero selects risk assessments and any other value selects health assessments, and
			// each has its own cache key built from the client ID.
			if (risk == 0)
                App.mp.CallServerFunctionRetryOff(this, "AndroidRiskAssessmentsWithFilter?clientId=" + szID, HandleReturn, HandleFail, true, "RiskAssessments"+szID, carepage.m_bOffline);
			else
                App.mp.CallServerFunctionRetryOff(this, "AndroidHealthAssessmentsWithFilter?clientId=" + szID, HandleReturn, HandleFail, true, "HealthAssessments"+szID, carepage.m_bOffline);
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);
            BrandPage();
        }
		#region Page Events
		public void BrandPage()
		{
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
		}
		#endregion

        #region Callbacks
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
		/// <summary>
		/// Returns true in both cases, and a null reply leaves the current list as it was.
		/// </summary>
		public bool HandleReturn(string szIn)
		{
			if (szIn != null)
			{
				szRows = App.mp.getReturnedRows (szIn);
                // Cleared before refilling, so a second reply does not add duplicate entries.
                areas.Clear();

                DataTemplate listTemplate = new DataTemplate(typeof(CustomCell));

                if (szRows != null)
                {
                    for (int i = 0; i < szRows.Length; i++)
                    {
                        AreaDisplay display = new AreaDisplay() { Name = szRows[i][0] };
                        areas.Add(display);
                    }

                    // Set as the ListView's source
                    cbAssessments.ItemsSource = areas;
                    cbAssessments.ItemTemplate = listTemplate;
                }
			}
			return true;
		}
		#endregion

		/// <summary>
		/// A cell with one label, bound to the Name of each AreaDisplay, that fills a single
		/// star-sized column.
		/// </summary>
		class CustomCell : ViewCell
        {
            Label nameText; 
            public CustomCell()
            {
                nameText = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.Center,
                    HorizontalTextAlignment = TextAlignment.Start,
                    FontSize = 20,
                };
                nameText.SetBinding(Label.TextProperty, "Name");

                Grid grid = new Grid();
                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Star });
                grid.Children.Add(nameText, 0, 0);
                View = grid;
            }
        }
        
        class AreaDisplay
        {
            public string Name { get; set; }
        }

        string m_szSite = "";
        List<AreaDisplay> areas = new List<AreaDisplay>();
        string m_szID = "";
		#region Events
		void btnBack_Clicked(object sender, EventArgs e)
		{
            Navigation.PopAsync();
		}

		void cbAssessments_ItemTapped(object sender, ItemTappedEventArgs e)
		{
            // e.ItemIndex indexes szRows directly, which works because areas was built from szRows
            // in the same order; for example, tapping the third item parses szRows[2][1] as the
            // evaluation ID.
            Navigation.PushAsync(new RiskAssessments(m_szID, m_szSite, m_bOffline, m_risk, App.mp.Int32Parse(szRows[e.ItemIndex][1]), szRows[e.ItemIndex][0]));
		}
		#endregion
	}
}
