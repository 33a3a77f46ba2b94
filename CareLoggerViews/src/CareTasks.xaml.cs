/*
 * Fetches check rows from the server for one ID and shows them in two lists, with a cancel button
 * styled from app colours. The constructor stores the page in a static field, styles the button
 * and starts the first fetch. HandleReturn is the reply callback: it parses rows into szRows and
 * splits them by whether the first column contains today's date in dd/MM/yyyy form. Tapping a
 * first-list entry uses its stored Row to read columns from szRows and open an action page. Plain
 * holder classes follow, where Control and _JSonObjects can nest inside each other.
 */
using System;
using System.IO.Compression;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin;

using Rg.Plugins.Popup.Extensions;

using Newtonsoft.Json.Linq;

using Plugin.Media;
using Xamarin.Essentials;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CareTasks : ContentPage
	{
		bool m_bOffline = false;
		/// <summary>
		/// Replaced on each reply, and read later by row index when an entry is tapped, so it must
		/// match the rows currently listed.
		/// </summary>
		string[][] szRows;

		private class CustomCell : ViewCell
		{
			private Label DescriptionText;

			public CustomCell()
			{
				DescriptionText = new Label();
				DescriptionText.TextColor = Color.Black;
				DescriptionText.VerticalTextAlignment = TextAlignment.Center;
				DescriptionText.HorizontalTextAlignment = TextAlignment.Start;

				// The binding path must match the AreaDisplay property name, because cells are
				// created from the template with AreaDisplay items.
				DescriptionText.SetBinding(Label.TextProperty, new Binding("Description"));

				Grid grid = new Grid();
				grid.RowDefinitions.Add(new RowDefinition());
				var col2 = new ColumnDefinition();
				col2.Width = new GridLength(1, GridUnitType.Star);
				grid.ColumnDefinitions.Add(col2);
				grid.Children.Add(DescriptionText, 0, 0);
				View = grid;
			}
		}

		private class AreaDisplay
		{
			public string Description {get;set;}
			/// <summary>
			/// Index of the reply row this entry came from, used to look up the row's other columns
			/// in szRows.
			/// </summary>
			public int Row {get;set;}
		}


		/// <summary>
		/// Static and overwritten by each new page, so it refers only to the most recently
		/// constructed one.
		/// </summary>
		public static CareTasks m_ct = null;

		List<AreaDisplay> areas = new List<AreaDisplay>();
		List<AreaDisplay> areas2 = new List<AreaDisplay>();

		string m_szSite = "";
		string m_szID = "";

		public CareTasks(string szID, string szSite, bool bOffline)
		{
			m_ct = this;
			m_szID = szID;
			m_szSite = szSite;
			m_bOffline = bOffline;

			InitializeComponent();

			NavigationPage.SetHasBackButton(this, false);

			BrandPage();

			Refresh();
		}

		public void Refresh()
		{
			// The ID is sent as the nID query value. HandleReturn receives the reply, and
			// HandleFail runs on failure.
			App.mp.CallServerFunctionRetry(this, "AndroidChecks?nID=" + m_szID, HandleReturn, HandleFail, true);
		}

		public void BrandPage()
		{
			btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
		}

		public bool HandleFail(FailData fd)
		{
			DisplayAlert("Communications Problem", "Server not found", "Close");
			return true;
		}

		public bool HandleReturn(string szIn)
		{
			// A null reply leaves the lists and szRows as they were.
			if (szIn != null)
			{
				szRows = App.mp.getReturnedRows(szIn);

				// Clearing first keeps repeated refreshes from adding the same rows twice.
				areas.Clear();
				areas2.Clear();

				DataTemplate cellTemplate = new DataTemplate(typeof(CustomCell));


				// With no parsed rows, both lists are emptied but the views' ItemsSource is not
				// set again.
				if (szRows != null)
				{

					for (int iLoop = 0; iLoop < szRows.Length; iLoop++)
					{
						AreaDisplay ad = new AreaDisplay();

						ad.Description = szRows[iLoop][0];
						ad.Row = iLoop;

						String szDate = DateTime.Today.ToString("dd/MM/yyyy");

						// Today's date must appear after the first character. For example, "Check
						// " plus today's date gives index 6 and goes to areas, but a description
						// that starts with the date gives index 0 and goes to areas2.
						if (ad.Description.IndexOf(szDate) > 0)
						{
							areas.Add(ad);
						}
						else
						{
							areas2.Add(ad);
						}

					}

					cbToday.ItemsSource = areas;
					cbToday.ItemTemplate = cellTemplate;

					cbTomorrow.ItemsSource = areas2;
					cbTomorrow.ItemTemplate = cellTemplate;
				}
			}
			return (true);
		}

		public bool HandleSave(string szIn)
		{
			// The length check guards Substring, so a null, one-character or other reply takes the
			// failure message.
			if ((szIn != null) && (szIn.Length >= 2) && (szIn.Substring(0, 2) == "OK"))
			{
				DisplayAlert("Reading", "Record Saved Successfully", "OK");
			}
			else
			{
				DisplayAlert("Reading", "Record Not Saved - Please try again", "OK");
			}

			// The list is fetched again after either outcome.
			Refresh();
			return (true);
		}

		private void btnCancel_Clicked(object sender, EventArgs e)
		{
			Navigation.PopAsync();
		}

		private void cbToday_ItemTapped(object sender, ItemTappedEventArgs e)
		{
			// The tapped entry keeps the index of its reply row. Each row used here must have at
			// least nine columns, since columns 1, 4, 5 and 8 are read from it.
			int nRow = ((AreaDisplay)e.Item).Row;
			Navigation.PushAsync(new CareTaskAction(m_szID, m_szSite, m_bOffline, szRows[nRow][1], szRows[nRow][4], szRows[nRow][5], szRows[nRow][8]));
			return;
		}
	}

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class MyImage : Image
	{
		public Plugin.Media.Abstractions.MediaFile mf;
		public byte[] bts;

		public MyImage()
		{
		}
	}

	public class MyPicker : Picker
	{
		public Object obj;
		public List<string> Note = new List<string>();
	}

	public class Control
	{
		public string Name;
		public string Type;
		public string Table;
		public string RefId;
		public string EditOnly;
		public string EditCriteria;
		public Object obj;
		public List<string> Data = new List<string>();
		public List<string> Note = new List<string>();
		public List<int> IDs = new List<int>();
		public List<_JSonObjects> ListColumns = new List<_JSonObjects>();
		public string MustComplete = "";
	}

	public class _JSonObjects
	{
		public string __DOC_ID = "";
		/// <summary>
		/// Control.ListColumns holds _JSonObjects and each _JSonObjects holds Controls, so control
		/// definitions can nest to any depth.
		/// </summary>
		public List<Control> controls = new List<Control>();
		public List<JSonObjects> __Data = new List<JSonObjects>();
	}

	public class JSonObjects
	{
		public string __DOC_ID = "";
		public List<string> Names = new List<string>();
	}
}
