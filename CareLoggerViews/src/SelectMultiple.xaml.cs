/*
 * Shows a page listing rows as name and switch pairs, and keeps a parent ListView's
 * ObservableCollection<ClientDisplay> in step with which switches are on. The constructor turns
 * each row into an AreaDisplay and pre-selects it when its name is already in the parent
 * collection. It then stores the page, the parent list and the type in static fields so that
 * cells, which hold no reference to the page, can reach them. Toggling a switch adds or removes a
 * ClientDisplay, and a "<No selection>" entry with ID -1 fills the collection whenever it would be
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using Plugin.Media;
using Plugin.Media.Abstractions;
using System.Diagnostics;
using Switch = Xamarin.Forms.Switch;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SelectMultiple : ContentPage
    {
        /// <summary>
        /// Each row is a string array: column 0 is parsed as the ID, column 1 is the name, and
        /// column 2 is added after a comma when the type is 1.
        /// </summary>
        string[][] m_szAllRows;

        public SelectMultiple()
        {
            InitializeComponent();

            // Records this page in the static field; without rows, toggle handling only manages
            // the placeholder entry.
            ar = this;
        }

        public SelectMultiple(string[][] szAllRows, ListView cbParent, int nType)
        {
            InitializeComponent();

            // These static fields must be set before any cell toggles, since CustomCell reads
            // them; they always refer to the most recently built page.
            ar = this;
            cbPublic = cbParent;
            m_szAllRows = szAllRows;
            m_nType = nType;

            List<AreaDisplay> lads = new List<AreaDisplay> { };
            DataTemplate customCell = new DataTemplate(typeof(CustomCell));
            // The parent list's ItemsSource must be an ObservableCollection<ClientDisplay>, or
            // this cast throws.
            ObservableCollection<ClientDisplay> od = (ObservableCollection<ClientDisplay>)cbPublic.ItemsSource;

            if (szAllRows != null)
            {
                for (int i = 0; i < szAllRows.Length; i++)
                {
                    AreaDisplay ad = new AreaDisplay();

                    // For example, the row {"7", "Smith", "Ann"} with type 1 shows as "Smith,
                    // Ann", and with any other type as "Smith".
                    if (m_nType == 1)
                        ad.Name = szAllRows[i][1] + ", " + szAllRows[i][2];
                    else
                        ad.Name = szAllRows[i][1];

                    ad.Selected = false;

                    // Pre-selection matches on display name alone, so any parent entry with the
                    // same name turns this switch on.
                    for (int j = 0; j < od.Count; j++)
                    {
                        if (od[j].Name == ad.Name)
                        {
                            ad.Selected = true;
                        }
                    }
                    lads.Add(ad);
                }

                cbSelect.ItemsSource = lads;
                cbSelect.ItemTemplate = customCell;
            }

            // The system back button is hidden, so btnBack is the way off this page.
            NavigationPage.SetHasBackButton(this, false);

            BrandPage();
        }

        public void BrandPage()
        {
            // Hex colour strings from App.mp brand the back button.
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        private static SelectMultiple ar;
        private static ListView cbPublic;
        static int m_nType;
        /// <summary>
        /// Each cell puts a Label bound to Name in the left column and a Switch bound to Selected
        /// in the right column.
        /// </summary>
        private class CustomCell : ViewCell
        {
            private Label nameText;
            private Switch selectedText;

            public void cbSelect_SelectionChanged(object sender, EventArgs e)
            {
                // The new state of the switch: true adds the row, false removes it.
                bool bEvent = ((ToggledEventArgs)e).Value;

                ObservableCollection<ClientDisplay> od = (ObservableCollection<ClientDisplay>)cbPublic.ItemsSource;

                for (int j = 0; j < od.Count; j++)
                {
                    ClientDisplay cd = od[j];

                    // The placeholder is removed first so that it never sits beside real entries.
                    if (cd.Name == "<No selection>")
                    {
                        od.Remove(cd);
                        break;
                    }
                }

                if (ar.m_szAllRows != null)
                {
                    // Rebuilds each display name the same way the constructor does, to find the
                    // row whose name equals this cell's label.
                    for (int i = 0; i < ar.m_szAllRows.Length; i++)
                    {
                        string szText = ar.m_szAllRows[i][1];

                        if (m_nType == 1)
                            szText = ar.m_szAllRows[i][1] + ", " + ar.m_szAllRows[i][2];

                        if (szText == nameText.Text)
                        {
                            if (bEvent)
                            {
                                ClientDisplay cd = new ClientDisplay();
                                cd.Name = szText;
                                cd.ID = App.mp.Int32Parse(ar.m_szAllRows[i][0]);
                                od.Add(cd);
                            }
                            else
                            {
                                // Only the first entry with a matching name is removed.
                                for (int j = 0; j < od.Count; j++)
                                {
                                    ClientDisplay cd = od[j];

                                    if (cd.Name == nameText.Text)
                                    {
                                        od.Remove(cd);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }

                // When nothing is left, the placeholder with ID -1 is added back, so the parent
                // list is never empty.
                if (od.Count == 0)
                {
                    ClientDisplay cd = new ClientDisplay();
                    cd.Name = "<No selection>";
                    cd.ID = -1;
                    od.Add(cd);
                }

                cbPublic.ItemsSource = od;
            }

            public CustomCell()
            {
                nameText = new Label();
                nameText.TextColor = Color.Black;
                nameText.VerticalTextAlignment = TextAlignment.Center;
                nameText.HorizontalTextAlignment = TextAlignment.Center;
                nameText.SetBinding(Label.TextProperty, "Name");

                selectedText = new Switch();
                selectedText.Toggled += cbSelect_SelectionChanged;
                selectedText.SetBinding(Switch.IsToggledProperty, "Selected");

                var grid = new Grid();

                grid.RowDefinitions.Add(new RowDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());
                grid.ColumnDefinitions.Add(new ColumnDefinition());

                grid.Children.Add(selectedText, 1, 0);
                grid.Children.Add(nameText, 0, 0);

                View = grid;
            }
        }

        private class AreaDisplay
        {
            public string Name { get; set; }
            public bool Selected { get; set; }
        }
    }
}
