/*
 * Lets the user pick from another page's picker by copying its items into a local picker, where
 * typing text jumps to the first item containing it, ignoring case. Select writes the chosen index
 * back to the caller's picker and closes the page, while Back closes it without changing the
 * caller's picker.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class pickersearch : ContentPage
    {
        /// <summary>
        /// The caller's picker, whose items seed this page and whose selection Select_Tapped
        /// overwrites.
        /// </summary>
        Picker m_cbIn;


        public pickersearch(Picker cbIn)
        {
            InitializeComponent();
            m_cbIn = cbIn;
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);
            foreach (string x in m_cbIn.Items)
            {
                cbPick.Items.Add(x);
            }
            cbPick.SelectedIndex = m_cbIn.SelectedIndex;
        }

        public void BrandPage()
        {
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSelect.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSelect.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();

        }
        void Select_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
            m_cbIn.SelectedIndex = cbPick.SelectedIndex;

        }
        void tbID_TextChanged(object sender, TextChangedEventArgs e)
        {
            int index = 0;
            foreach (string x in cbPick.Items)
            {
                // Text "ab" picks the first item containing "ab" in any case, while empty text
                // picks index 0. When nothing matches, the selection stays as it was.
                if (x.ToLower().IndexOf(tbID.Text.ToLower()) != -1)
                {
                    cbPick.SelectedIndex = index;
                    return;
                }
                index++;
            }
        }
    }
}
