/*
 * Presents a menu of one client's record sections and opens an editor for the section chosen. Most
 * buttons ask App.mp for a data template, using a query that names a section type and the client
 * ID held in m_szID. The matching Handle method then deserializes the reply into _JSonObjects and
 * pushes a ClientEdit page titled with the section name and m_pagename. Other Addresses and
 * External Services make no server call and push a clientlistcontrol directly. Every server
 * request shares HandleFail as its failure callback.
 */
using System;
using Xamarin.Essentials;
using Care_Logger;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class clienteditpage : ContentPage
	{
		/// <summary>
		/// Passed to every server call and to every page pushed from here, so all of these pages
		/// follow the same offline choice.
		/// </summary>
		private bool m_bOffline = false;
		/// <summary>
		/// Client ID. It is concatenated unescaped into each template query as DID and handed to
		/// each child page.
		/// </summary>
		private String m_szID = "0";
		/// <summary>
		/// Only the Main section uses this, passing its Refresh method to ClientEdit. The other
		/// sections pass null, so a null parent throws only when a Main reply arrives.
		/// </summary>
		clients m_parent;
		/// <summary>
		/// Used as the suffix of every child page title, e.g. "Contact 1 - " + m_pagename.
		/// </summary>
		string m_pagename = "";

		public clienteditpage (string szID, bool bOffline, clients parent, string pagename)
		{
			m_bOffline = bOffline;
			m_szID = szID;
			m_parent = parent;
			m_pagename = pagename;
			// The fields are set first, then InitializeComponent creates the named controls.
			// lblInfo and the buttons used in BrandPage would still be null if touched before this
			// call.
			InitializeComponent ();

			lblInfo.Text = pagename;

			BrandPage();
		}

		/// <summary>
		/// Applies the App.mp colour pair to the back button and each section button, and the
		/// company name to lblCompany. A button added to the XAML needs its own two lines here to
		/// match the others.
		/// </summary>
		public void BrandPage()
		{
			lblCompany.Text = App.mp.m_szName;

			btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnMain.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnMain.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnPicture.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnPicture.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnContact1.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnContact1.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnContact2.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnContact2.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnContact3.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnContact3.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnPrevious.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnPrevious.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnLeaving.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnLeaving.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnOtherAddresses.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnOtherAddresses.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnProfessionals.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnProfessionals.TextColor = Color.FromHex(App.mp.m_szTextColour);

			btnExternalServices.BackgroundColor = Color.FromHex(App.mp.m_szColour);
			btnExternalServices.TextColor = Color.FromHex(App.mp.m_szTextColour);
		}

		void Back_Tapped(object sender, EventArgs e)
		{
				// The pop is not awaited, so the tap handler returns at once while the pop runs.
				Navigation.PopAsync ();
			}

		/// <summary>
		/// This is the failure callback for every request on this page. It shows the same alert
		/// whatever fd holds and returns true.
		/// </summary>
		public bool HandleFail(FailData fd)
		{
			DisplayAlert ("Communications Problem", "Server not found", "Close");
			return true;
		}

		public bool HandleMain(string szIn)
		{
			// A null reply pushes nothing and leaves the user on this menu, but the method still
			// returns true.
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				// Main is the only section that uses the "clients" type and hands a callback from
				// the parent page to ClientEdit.
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, m_parent.Refresh, "clients", "Main - " + m_pagename, false));
			}
			return true;
		}

		private void btnMain_Clicked(object sender, EventArgs e)
		{
			// For Main the query is szType=clients, former=0, DID=m_szID and userID=1. HandleMain
			// is passed as the reply callback and HandleFail as the failure callback.
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clients&former=0&DID=" + m_szID + "&userID=1", HandleMain, HandleFail, true, "", m_bOffline);
		}

		public bool HandlePicture(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				// From here on each section follows the Main pattern with its own szType and
				// title, but passes null instead of a refresh callback.
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientpicture", "Picture - " + m_pagename, false));
			}
			return true;
		}

		private void btnPicture_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientpicture&former=0&DID=" + m_szID + "&userID=1", HandlePicture, HandleFail, true, "", m_bOffline);
		}

		public bool HandleContact1(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientcontact1", "Contact 1 - " + m_pagename, false));
			}
			return true;
		}

		private void btnContact1_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientcontact1&former=0&DID=" + m_szID + "&userID=1", HandleContact1, HandleFail, true, "", m_bOffline);
		}

		public bool HandleContact2(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientcontact2", "Contact 2 - " + m_pagename, false));
			}
			return true;
		}

		private void btnContact2_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientcontact2&former=0&DID=" + m_szID + "&userID=1", HandleContact2, HandleFail, true, "", m_bOffline);
		}

		public bool HandleContact3(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientcontact3", "Contact 3 - " + m_pagename, false));
			}
			return true;
		}

		private void btnContact3_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientcontact3&former=0&DID=" + m_szID + "&userID=1", HandleContact3, HandleFail, true, "", m_bOffline);
		}

		public bool HandlePrevious(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientprevious", "Previous Address - " + m_pagename, false));
			}
			return true;
		}

		private void btnPrevious_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientprevious&former=0&DID=" + m_szID + "&userID=1", HandlePrevious, HandleFail, true, "", m_bOffline);
		}

		public bool HandleLeaving(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientleaving", "Leaving Address - " + m_pagename, false));
			}
			return true;
		}

		private void btnLeaving_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientleaving&former=0&DID=" + m_szID + "&userID=1", HandleLeaving, HandleFail, true, "", m_bOffline);
		}

		private void btnOtherAddresses_Clicked(object sender, EventArgs e)
		{
			// No template request is made here. The list page receives the ID, the offline flag,
			// the title and the section key "clientotheraddresses".
			Navigation.PushAsync (new clientlistcontrol (m_szID, m_bOffline, "Other Addresses - " + m_pagename, "clientotheraddresses", true));
		}

		public bool HandleProfessionals(string szIn)
		{
			if (szIn != null)
			{
				_JSonObjects jsoutput = JsonConvert.DeserializeObject<_JSonObjects>(szIn);
				Navigation.PushAsync (new ClientEdit (jsoutput, m_szID, "0", m_bOffline, null, "clientprofessionals", "Professionals - " + m_pagename, false));
			}
			return true;
		}

		private void btnProfessionals_Clicked(object sender, EventArgs e)
		{
			App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clientprofessionals&former=0&DID=" + m_szID + "&userID=1", HandleProfessionals, HandleFail, true, "", m_bOffline);
		}

		private void btnExternalServices_Clicked(object sender, EventArgs e)
		{
			// Works like Other Addresses but uses the section key "clientexternalservices".
			Navigation.PushAsync (new clientlistcontrol (m_szID, m_bOffline, "External Services - " + m_pagename, "clientexternalservices", true));
		}
	}
}
