/*
 * Front page that brands itself from the settings in App.mp and offers log-in and upload of
 * offline records. The constructor publishes the instance through App.ip and the static ip, then
 * starts Waiter.run on a background task. ActivityOccurred stamps the last-action time and, once
 * the logout flag is raised, returns to the root page and clears the login ID.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class main : ContentPage
    {
        public bool m_bLogOut = false;
        public DateTime m_dtLastAction = DateTime.Now;
		/// <summary>
		/// Static handle to the most recently constructed page, assigned in the constructor.
		/// </summary>
		public static main ip;
		public main()
		{
			InitializeComponent();


            App.ip = this;

            ip = this;

            BrandPage();

            NavigationPage.SetHasBackButton(this, false);
            m_bLogOut = false;

            System.Threading.Tasks.Task.Factory.StartNew(() => Waiter.run());
        }


        public ImageSource LoadImage()
        {
            // Text of three characters or fewer counts as no image, so null is returned and the
            // image view is hidden.
            if (App.mp.m_szfrontimage.Length > 3)
            {

                byte[] imgByte = System.Convert.FromBase64String(App.mp.m_szfrontimage);
                // The factory opens a fresh stream over the decoded bytes each time the source is
                // read.
                return ImageSource.FromStream(() => new MemoryStream(imgByte));
            }

            return null;
        }
 
       

        public void BrandPage() 
        {
            lblCompany.Text = App.mp.m_szName;
            lblCompany.HorizontalOptions = LayoutOptions.End;

            btnLogIn.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnLogIn.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnDownload.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnDownload.TextColor = Color.FromHex(App.mp.m_szTextColour);

            if(LoadImage() != null)
            {
                img.Source = LoadImage();
                img.IsVisible = true;
            }
            else
            {
                img.IsVisible = false;
            }

            if (App.mp.m_szfronttext.Length > 3)
            {
                lblText.Text = App.mp.m_szfronttext;
                lblText.IsVisible = true;
            }
            else
            {
                lblText.IsVisible = false;
            }

        }

        public void ActivityOccurred()
        {
            // Clearing the flag here makes one raised flag cause one logout; later activity only
            // updates the timestamp.
            if (m_bLogOut)
            {   
                Navigation.PopToRootAsync();
                App.mp.m_nLoginID = 0;
                m_bLogOut = false;
            }

            m_dtLastAction = DateTime.Now;
        }



        private void btnDownload_Clicked(object sender, EventArgs e)
        {
                // Stored failed records are loaded before being sent.
                App.mp.LoadFailData();
                App.mp.SendFailData();
        }

        public void WriteMessage(int newMessage)
        {
            // Only message code 0 updates the label; any other value leaves it unchanged.
            if (newMessage == 0)
             {
                 if (App.fds.Count > 0)
                 {
                     lblMessage.Text = App.fds.Count.ToString() + " offline records to be downloaded";
                     lblMessage.TextColor = Color.Red;
                 }
                 else
                 {
                     lblMessage.Text = "No records to be downloaded";
                     lblMessage.TextColor = Color.Green;
                 }
             }
        }

        private void btnLogIn_Clicked(object sender, EventArgs e)
        {
			Navigation.PushAsync(new login(false));
        }
    }
}
