/*
 * Main menu page that shows navigation buttons to the app's other pages, coloured with the
 * branding values held on App.mp. The constructor stores the offline flag before calling
 * BrandPage, because BrandPage reads it to disable buttons and mark the header. It then hides
 * buttons according to the first login row's permissions, the reported service version and the
 * customer value. Each tap handler pushes a new page, and only the service users and policies
 * pages receive the offline flag.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Care_Logger.Views;
using System.Threading.Tasks;


namespace Care_Logger
{

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MainControl : ContentPage
	{
		/// <summary>
		/// Set once by the constructor; true disables the buttons for areas, messages, handover,
		/// call log and alarms.
		/// </summary>
		bool m_bOffline=false;

		public MainControl(bool bOffline)
		{
			m_bOffline = bOffline;

			// Must run before BrandPage and the visibility checks, since it creates the buttons
			// and labels they touch.
			InitializeComponent ();

			BrandPage();

			NavigationPage.SetHasBackButton (this, false);

			// The Length check keeps an empty UserRows array from throwing on index 0. A zero in a
			// permission field hides the matching button.
			if((login.UserRows.Length>0) && (login.UserRows[0].Clients==0))
			{
				btnServiceUsers.IsVisible = false;
			}

			if ((login.UserRows.Length > 0) && (login.UserRows[0].Messages == 0))
			{
				btnMessages.IsVisible = false;
                btnCallLog.IsVisible = false;
            }

			if ((login.UserRows.Length > 0) && (login.UserRows[0].Alarms == 0))
			{
				btnAlarms.IsVisible = false;
			}

			// Policies stay hidden when the parsed service version is 1027 or lower.
			if (App.mp.Int32Parse(App.m_szServiceVer) <= 1027)
			{
				btnPolicies.IsVisible = false;
			}

            if(App.m_szCustomer == "Obvivo")
            {
                btnMessages.IsVisible = false;
                btnHandover.IsVisible = false;
                btnCallLog.IsVisible = false;
                btnAlarms.IsVisible = false;

                // Removing and re-adding the policies button moves it to a Grid cell spanning
                // columns 1 to 3 in row 3.
                Main.Children.Remove(btnPolicies);
                Main.Children.Add(btnPolicies, 1, 3, 3, 4);
            }

        }

		/// <summary>
		/// Colours every button from the hex strings on App.mp, so those strings must be valid hex
		/// colours.
		/// </summary>
		public void BrandPage()
		{

			this.lblCompany.Text = App.mp.m_szName;
			this.btnAreas.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnAreas.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnServiceUsers.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnServiceUsers.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnMessages.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnMessages.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnHandover.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnHandover.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnCallLog.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnCallLog.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnLogOut.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnLogOut.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnAlarms.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnAlarms.TextColor = Color.FromHex(App.mp.m_szTextColour);
			this.btnPolicies.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			this.btnPolicies.TextColor = Color.FromHex(App.mp.m_szTextColour);

			if (m_bOffline)
			{
				btnAreas.IsEnabled = false;
				btnMessages.IsEnabled = false;
				btnHandover.IsEnabled = false;
				btnCallLog.IsEnabled = false;
				btnAlarms.IsEnabled = false;
				lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";
				// Appends the last sync time only when the "UsersTime" property has been stored.
				if(Application.Current.Properties.ContainsKey("UsersTime") == true)
				lblCompany.Text += " Last Sync: " + Application.Current.Properties["UsersTime"]?.ToString();
				lblCompany.TextColor = Color.Red;
				
    		}
		}

		void Areas_Tapped(object sender, EventArgs e)
		{
			this.Navigation.PushAsync (new area());
		}

		void ServiceUsers_Tapped(object sender, EventArgs e)
		{
			this.Navigation.PushAsync (new clients(m_bOffline));
		}

		void Reports_Tapped(object sender, EventArgs e)
		{
			this.Navigation.PushAsync (new reports());
		}

		void Messages_Tapped(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new messages(App.mp.szLogID, App.mp.m_szLastUser));
		}

		void Handover_Tapped(object sender, EventArgs e)
		{
			// Builds a quoted, comma-joined list of the selected areas. Since szFilter starts as
			// "'", areas A and B give "'','A','B'".
			string szFilter = "'";

			foreach (string sz in App.mp.selectedAreas)
			{
				if (szFilter.Length > 0)
				{
					szFilter += "','" + sz;
				}
				else
				{
					szFilter = sz;
				}
			}
			szFilter += "'";

			this.Navigation.PushAsync (new handover( szFilter));
		}

		void CallLog_Tapped(object sender, EventArgs e)
		{
			this.Navigation.PushAsync (new calllog());
		}

		Task<bool> PopToRootAsync()
		{
			// The pop is started without being awaited, and the login ID is cleared at once.
			this.Navigation.PopToRootAsync();
			App.mp.m_nLoginID = 0;
			return Task.FromResult (true);

		}

		async void LogOut_Tapped(object sender, EventArgs e)
		{
			await PopToRootAsync ();

		}

		void btnAlarms_Clicked(object sender, EventArgs e)
		{
			string szFilter = "'";

			foreach (string sz in App.mp.selectedAreas)
			{
				if (szFilter.Length > 0)
				{
					szFilter+= "','" + sz;
				}
				else
				{
					szFilter = sz;
				}
			}
			szFilter += "'";

			this.Navigation.PushAsync(new alarms(szFilter));
		}

		void btnPolicies_Clicked(object sender, EventArgs e)
		{
			this.Navigation.PushAsync(new ppattachments(m_bOffline));
		}
	}
}
