/*
 * Lists incident reports for one referenced client and opens a detail page when one is tapped or
 * added. The (string, string, bool) constructor stores the reference, name and offline flag in
 * static fields, colours the buttons and sends a server SQL query. HandleReturn turns the returned
 * rows into IncidentDisplay items, which are bound to cbIncidents and drawn by CustomCell.
 * AddIncident appends one item to whatever collection is already bound. Both constructors set
 * m_Incidents to the page just built.
 */
using System;
using System.Collections.ObjectModel;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Incidents : ContentPage
	{
		/// <summary>
		/// Set by the tap handler to the ID of the tapped incident before its detail page is
		/// pushed.
		/// </summary>
		public static int m_nID = -1;
		public static string m_nRefID = "-1";
		public static string m_Name = "";
		/// <summary>
		/// Each row follows the query's column order: staff at index 0, DOC_ID at 1 and date at 2.
		/// </summary>
		private string[][] szIncidentRows;
		public static Incidents m_Incidents = null;
		int lastItemIndex = -1;
		public static bool m_bOffline = false;



		/// <summary>
		/// Row model for the list; the property names must match the binding paths set in
		/// CustomCell.
		/// </summary>
		private class IncidentDisplay
		{
			public string Staff { set; get; }
			public int ID { set; get; }
			public string Date { set; get; }
		}

		public Incidents()
		{
			InitializeComponent();
			m_Incidents = this;
		}

/// <summary>
/// Reads the hex colour strings from App.mp, so it can only run after InitializeComponent has
/// created the buttons.
/// </summary>
public void BrandPage()
{
			btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnAdd.TextColor = Color.FromHex(App.mp.m_szTextColour);
			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
		}


		public Incidents(string nID, string szName, bool bOffline)
		{
			InitializeComponent();
			m_nRefID = nID;
			m_Incidents = this;
			m_Name = szName;
			m_bOffline = bOffline;
			BrandPage();

			NavigationPage.SetHasBackButton(this, false);
			lblClient.Text = szName;
			// Selects reports for this reference, newest first, and leaves out any report whose
			// DOC_ID appears as NotificationSigningRefId in template_60111.
			string szSQL = "select SpIncidentReportingStaff, DOC_ID, SpIncidentDate from Template_60090 where SpIncidentRefId=" + nID + " and DOC_ID not in (select TEMPLATE_60090.DOC_ID from TEMPLATE_60090, template_60111 where template_60111.NotificationSigningRefId = TEMPLATE_60090.DOC_ID)  order by SpIncidentDate desc";
			App.mp.CallServerFunctionRetryOff(this, "GetSQLData?TID=" + 60090 + "&szSQL=" + App.Encrypt(szSQL), HandleReturn, HandleFail, true, null, bOffline);
		}

		public bool HandleFail(FailData fd)
		{
			DisplayAlert("Communications Problem", "Server not found", "Close");
			return (true);
		}

		private void Back_Tapped(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		private void Add_Tapped(object sender, EventArgs e)
		{
			Navigation.PushAsync(new IncidentDetails(-1, m_bOffline));
		}

		public bool HandleReturn(string szIn)
		{

			// A null reply leaves the current list unchanged, and the method returns true either
			// way.
			if (szIn != null)
			{
				szIncidentRows = App.mp.getReturnedRows(szIn);
				ObservableCollection<IncidentDisplay> listItems = new ObservableCollection<IncidentDisplay>();
				DataTemplate dataTemplate = new DataTemplate(typeof(CustomCell));

				if(szIncidentRows != null)
				{
					for (int loop = 0; loop < szIncidentRows.Length; loop++)
					{
						IncidentDisplay item = new IncidentDisplay();

						item.Staff = szIncidentRows[loop][0];
						try
						{
							// A date that cannot be parsed shows as an empty string, so one bad
							// row does not stop the rest of the list from loading.
							item.Date = DateTime.Parse(szIncidentRows[loop][2].ToString()).ToString("dd/MM/yyyy HH:mm");
						}
						catch { item.Date = ""; };
						item.ID = App.mp.Int32Parse(szIncidentRows[loop][1]);
						listItems.Add(item);
					}

					// The list is replaced only when rows came back, and an empty row array binds
					// an empty list.
					cbIncidents.ItemsSource = listItems;
					cbIncidents.ItemTemplate = dataTemplate;
				}
			}
			return (true);
		}

		void cbIncidents_SelectionChanged(object sender, EventArgs e)
		{
			// The cast expects ItemTappedEventArgs whose Item is an IncidentDisplay.
			m_nID = ((IncidentDisplay)((ItemTappedEventArgs)e).Item).ID;
			Navigation.PushAsync(new IncidentDetails(m_nID, m_bOffline));
		}

		public void AddIncident(string name, int ID, string date)
		 {
			// Reuses the bound collection so the new item goes after the existing ones, which puts
			// it below the newest-first order from the query; a new collection is made only when
			// nothing is bound yet.
			ObservableCollection<IncidentDisplay> listItems = (ObservableCollection<IncidentDisplay>)cbIncidents.ItemsSource ?? new ObservableCollection<IncidentDisplay>();
			IncidentDisplay item = new IncidentDisplay();

			item.Staff = name;
			item.ID = ID;
			item.Date = date;
			listItems.Add(item);

			cbIncidents.ItemsSource =  listItems;
		}

		/// <summary>
		/// Three equal columns in one row: the date on the left, the ID in the middle and the staff
		/// name on the right.
		/// </summary>
		private class CustomCell : ViewCell
		{
			public CustomCell()
			{
				Label staffText = new Label();
				staffText.TextColor = Color.Black;
				staffText.VerticalTextAlignment = TextAlignment.Center;
				staffText.HorizontalTextAlignment = TextAlignment.Start;

				Label idText = new Label();
				idText.TextColor = Color.Black;
				idText.VerticalTextAlignment = TextAlignment.Center;
				idText.HorizontalTextAlignment = TextAlignment.Center;


				Label dateText = new Label();
				dateText.TextColor = Color.Black;
				dateText.VerticalTextAlignment = TextAlignment.Center;
				dateText.HorizontalTextAlignment = TextAlignment.End;

				staffText.SetBinding(Label.TextProperty, "Staff");
				idText.SetBinding(Label.TextProperty, "ID");
				dateText.SetBinding(Label.TextProperty, "Date");
				Grid grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.ColumnDefinitions.Add(new ColumnDefinition());
				grid.Children.Add(dateText, 0, 0);
				grid.Children.Add(idText, 1, 0);
				grid.Children.Add(staffText, 2, 0);
				View = grid;
			}
		}
	}
}
