/*
 * A master-detail shell whose detail pane starts on the main view and is replaced by a fresh,
 * colour-themed navigation page whenever a menu item is picked or ResetPage is called.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Care_Logger;


namespace Care_Logger
{
    class MyNavigationPage : NavigationPage
    {
        public MyNavigationPage(Page mn) : base(mn)
        {
            // Both colours are read as hex strings from App.mp, so App.mp must be set before any
            // of these pages is built.
            BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
            BarTextColor = Color.FromHex(App.mp.m_szTextColour);
        }
    }


    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPageCS : MasterDetailPage
    {
        /// <summary>
        /// Holds the most recently constructed instance.
        /// </summary>
        public static MainPageCS mpc;
        public MainPageCS()
        {
            mpc = this;
            InitializeComponent();
            Detail = new MyNavigationPage(new Care_Logger.Views.main());
            // Runs after InitializeComponent, which creates masterPage.
            masterPage.listView.ItemSelected += ListView_ItemSelected;
        }

        public void ResetPage()
        {
            Detail = new MyNavigationPage(new Care_Logger.Views.main());
        }

        void ListView_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var item = e.SelectedItem as MasterPageItem;
            if (item != null)
            {
                // TargetType needs a public parameterless constructor and must derive from Page,
                // or activation or the cast throws.
                Detail = new MyNavigationPage((Page)Activator.CreateInstance(item.TargetType));
                // Clearing the selection lets the same item be picked again; the resulting null
                // selection event is skipped by the check above.
                masterPage.listView.SelectedItem = null;
            }
        }
    }
    public class MasterPageItem
    {
        public string Title { get; set; }

        public string IconSource { get; set; }

        public Type TargetType { get; set; }
    }
}
