/*
 * A report setup page: it takes its company label and button colours from App.mp, starts both date
 * pickers on today with one report type selected, and on Create joins App.mp.selectedAreas into
 * one string of quoted, comma-separated values.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json.Converters;
using Plugin.Media;
using Plugin.Media.Abstractions;

namespace Care_Logger.Views
{
    // Learn more about making custom code visible in the Xamarin.Forms previewer
    // by visiting https://aka.ms/xamarinforms-previewer
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class reports : ContentPage
    {
        public reports()
        {
            InitializeComponent();
            // With the back button hidden, btnBack and its PopAsync are the way off this page.
            NavigationPage.SetHasBackButton(this, false);
            BrandPage();
            // Using .Date drops the time of day, so both pickers start at midnight today.
            DateFrom.Date = DateTime.Now.Date;
            DateTo.Date = DateTime.Now.Date;

            cbReport.Items.Add("Carer v Client");
            cbReport.SelectedIndex = 0;
        }
  

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        private void Create_Tapped(object sender, EventArgs e)
        {
            string szAreas = "";

            foreach (string s in App.mp.selectedAreas)
            {
                // Each area is quoted and followed by a comma, so A and B give 'A','B',.
                szAreas += "'" + s + "',";
            }
            // With no areas selected the string stays empty, and this check stops Substring from
            // getting a length of -1.
            if (szAreas.Length > 0)
            {
                szAreas = szAreas.Substring(0, szAreas.Length - 1);
            }
        }
    }
}
