/*
 * Shows a list of life story items fetched from the server and opens a detail page for the one
 * tapped. The constructor stores the ID and client name, publishes the instance in the static lfs,
 * brands the page and requests the items. HandleReturn turns each returned row into a
 * LifeStoryDisplay and binds them to cbOptions using CustomCell. A cell's tap handler reaches back
 * through lfs for the page's IDs and navigation.
 */
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;
using PCLCrypto;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class lifestory : ContentPage
    {
        /// <summary>
        /// Holds the most recently constructed page, so taps in any CustomCell navigate from, and
        /// pass the IDs of, whichever lifestory was built last.
        /// </summary>
        public static lifestory lfs;
        private string m_szID = "";
        private string m_szClient = "";
        public lifestory(string szID, string szSite)
        {
            InitializeComponent();
            m_szID = szID;
            m_szClient = szSite;
            // Set before the request is made, so lfs already points at this page by the time any
            // CustomCell exists.
            lfs = this;
            lblServiceUser.Text = szSite;
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);
            // HandleReturn receives the reply and HandleFail handles a failed request;
            // carepage.m_bOffline is passed straight through.
            App.mp.CallServerFunctionRetryOff(this, "AndroidSocialCareItems", HandleReturn, HandleFail, true, "LifeStory", carepage.m_bOffline);
        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            // A null reply leaves the list untouched and shows nothing.
            if (szIn != null)
            {
                string[][] rep = App.mp.getReturnedRows(szIn);
                if (rep.Length != 0)
                {
                    ObservableCollection<LifeStoryDisplay> oStringData = new ObservableCollection<LifeStoryDisplay>();
                    DataTemplate cellTemp = new DataTemplate(typeof(CustomCell));

                    // Each row must have at least two columns: column 0 is the description and
                    // column 1 the numeric ID.
                    foreach (string[] oRow in rep)
                    {
                        LifeStoryDisplay oText = new LifeStoryDisplay();
                        oText.ID = App.mp.Int32Parse(oRow[1]);
                        oText.Description = oRow[0];
                        oStringData.Add(oText);
                    }
                    // Replacing ItemsSource swaps out any earlier list entirely.
                    cbOptions.ItemsSource = oStringData;
                    cbOptions.ItemTemplate = cellTemp;
                }
                else
                {
                    DisplayAlert("Rota", "No calls for this period", "Close");
                }
            }
            return true;
        }

        private void Back_Tapped( object sender, EventArgs e)
        {
            // The returned task is discarded, so the handler returns before the pop finishes.
            _ = Navigation.PopAsync();
        }

        class CustomCell : ViewCell
        {
            public CustomCell()
            {
                Label oLabel = new Label
                {
                    TextColor = Color.Black,
                    VerticalTextAlignment = TextAlignment.End
                };
                oLabel.SetBinding(Label.TextProperty, "Description");

                // Create the Grid and add it to the Custom Cell
                Grid oGrid = new Grid();
                // Add the Tapped event to the Grid
                var oTapGestureRecognizer = new TapGestureRecognizer();
                oTapGestureRecognizer.Tapped += (sender, e) =>
                {
                    // The grid inherits the cell's binding context, which is the LifeStoryDisplay
                    // item this cell shows.
                    int iid = ((LifeStoryDisplay)((Grid)sender).BindingContext).ID;
                    string iDesc = ((LifeStoryDisplay)((Grid)sender).BindingContext).Description;

                    // The item ID is passed as a string.
                    lifestory.lfs.Navigation.PushAsync(new Care_Logger.Views.lifestorysections(lifestory.lfs.m_szID, lifestory.lfs.m_szClient, iid.ToString(), iDesc));
                };
                oGrid.GestureRecognizers.Add(oTapGestureRecognizer);
                // A single row and column make the label fill the grid, so a tap anywhere on the
                // grid fires the recognizer.
                RowDefinition MyRepeatedRow = new RowDefinition();
                oGrid.RowDefinitions.Add(MyRepeatedRow);
                ColumnDefinition MyRepeatedColumn = new ColumnDefinition();
                oGrid.ColumnDefinitions.Add(MyRepeatedColumn);

                oGrid.Children.Add(oLabel, 0, 0);

                View = oGrid;
            }
        }
    }
}
