/*
 * Brands an about screen from the settings held in App.mp (name, button colours, logo and ID text)
 * and lets the user open the PIN or import page; the constructor records the instance statically,
 * applies branding, then hides the back button.
 */
using Plugin.Media.Abstractions;
using System;
using System.IO;
using System.Net.Http;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AboutPage : ContentPage
    {
        /// <summary>
        /// Each new instance overwrites this with itself.
        /// </summary>
        public static AboutPage ap;
        public AboutPage()
        {
            ap = this;
            InitializeComponent();

            // Must follow InitializeComponent, which creates the named controls BrandPage sets.
            BrandPage();
            NavigationPage.SetHasBackButton(this, false);
        }

        public ImageSource LoadImage()
        {
            // The string must be valid base64, or FormatException is thrown.
            var imageBytes = Convert.FromBase64String(App.mp.m_szImage);

            // Bytes are decoded once; each stream request gets a fresh MemoryStream over them.
            return ImageSource.FromStream(() => new MemoryStream(imageBytes));
        }

        public void BrandPage()
        {
            // Branding....
            lblCompany.Text = App.mp.m_szName;
            btnSetting.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSetting.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnImport.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnImport.TextColor = Color.FromHex(App.mp.m_szTextColour);
            // An empty image string falls back to the bundled logo file.
            if (App.mp.m_szImage != "")
            {

                img.Source = LoadImage();
            }
            else
            {
                img.Source = ImageSource.FromFile("SytaVan_transp160x80.png");

            }
            lblVer.Text = App.mp.m_szID;
        }

        void Settings_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new PIN());

        }

        void Import_Tapped(object sender, EventArgs e)
        {
            Navigation.PushAsync(new import());

        }
    }
}
