/*
 * Shows one staff member's messages as a table and lets the user mark messages as actioned or
 * cleared through a web service. The two-argument constructor brands the page, stores the staff ID
 * and name, and at once requests the list. FindMessages and FindMessagesAndCheck both build a
 * query string for App.mp.CallServerFunctionRetry, passing HandleReturn and HandleFail as
 * callbacks. HandleReturn rebuilds the whole grid from the returned rows. The Action and Clear
 * buttons it creates call FindMessagesAndCheck again, so each action ends with a fresh redraw
 * driven by the shared m_szID.
 */
using System;

using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.AndroidSpecific;

using Newtonsoft.Json;

namespace Care_Logger.Views
{
	public partial class messages : ContentPage
	{
		/// <summary>
		/// The "-1" default fails the ID &gt; 0 test in FindMessages and FindMessagesAndCheck, so a
		/// page built with the parameterless constructor shows a warning instead of requesting.
		/// </summary>
		string m_szID = "-1";
		string m_szName = "";

        //*******************************************************************************
        public messages()
		{
			InitializeComponent();
		}
        //*******************************************************************************
        public messages(string szID, string szName)
		{	
			InitializeComponent ();

            //Brand page
            BrandPage();

            // Hides the navigation bar's back arrow, so the page is left through Back_Tapped.
            NavigationPage.SetHasBackButton(this, false);

            m_szID = szID;
			m_szName = szName;

			lblStaffName.Text = szName;

			// Must run after m_szID is assigned, because both the ID check and the request URL use
			// it.
			FindMessages ();
		}
        //*******************************************************************************
        public void BrandPage()
        {
            // Company name and colour strings come from App.mp, and Color.FromHex reads the colour
            // strings as hex.
            lblCompany.Text = App.mp.m_szName;
            btnSearch.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSearch.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAdd.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        //*******************************************************************************
        public bool HandleFail(FailData fd)
        {
            // Shows the same alert whatever fd holds, then returns true.
            this.DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }
        //*******************************************************************************
        void Back_Tapped(System.Object sender, System.EventArgs e)
		{
			Navigation.PopAsync();
		}
		//*******************************************************************************
		public void FindMessages()
		{          
			// Both checks must pass before any request is sent. The ID must parse above zero and
			// the service version above 1015; for example, version "1015" gets the warning, while
			// "1016" sends WindowsCEAllMessages.
			if (App.mp.Int32Parse(m_szID) > 0)
			{
				//first check service version
				if (App.mp.Int32Parse(App.m_szServiceVer) > 1015)
				{
					//get messages
					App.mp.CallServerFunctionRetry(this,
						  "WindowsCEAllMessages?nID=" + m_szID, HandleReturn, HandleFail, true);
				}
				else
				{
					this.DisplayAlert("Warning", "The web service does not contain the functionality you require - Contact sytaVan", "Close");
				}
			}
			else
			{
				this.DisplayAlert("Warning", "An employee name is not attached to this user", "Close");
			}
		}
		//*******************************************************************************
		private void FindMessagesAndCheck(string messid, int act, int clr)
		{
			// Same gating as FindMessages. act and clr go out as bCheck and bClear, so the Action
			// button sends 1 and 0 and the Clear button sends 0 and 1. The reply goes to
			// HandleReturn, which redraws the list.
			if (App.mp.Int32Parse(m_szID) > 0)
			{
				//first check service version
				if (App.mp.Int32Parse(App.m_szServiceVer) > 1015)
				{
					//get messages
					App.mp.CallServerFunctionRetry(this,
						  "WindowsCEMessagesAndCheck?nID=" + m_szID +
						  "&nMessID=" + messid +
						  "&bCheck=" + act.ToString() +
						  "&bClear=" + clr.ToString(),
						  HandleReturn, HandleFail, true);
				}
				else
				{
					this.DisplayAlert("Warning", "The web service does not contain the functionality you require - Contact sytaVan", "Close");
				}
			}
			else
			{
				this.DisplayAlert("Warning", "An employee name is not attached to this user", "Close");
			}
		}
		//*******************************************************************************
		private void Search_Tapped(System.Object sender, System.EventArgs e)
		{
			FindMessages();
		}
		//*******************************************************************************
		private void Add_Tapped(System.Object sender, System.EventArgs e)
		{
			// Hands this page to addmessage along with the staff ID and name.
			Navigation.PushAsync(new addmessage(m_szID, m_szName, this));
		}
		//*******************************************************************************
		public bool HandleReturn(string szIn)
		{
			// Clears before looking at the input, so a null reply or zero rows leaves an empty
			// panel instead of stale rows.
			mainPanel.Children.Clear();

			if (szIn != null)
			{
				string[][] szRows = App.mp.getReturnedRows(szIn);
				if (szRows.Length > 0)
				{
					int i = 1;

					// The black background shows through the 2-unit spacing between white cells
					// and forms the grid lines.
					Grid gOut = new Grid();
					gOut.BackgroundColor = Color.Black;
					gOut.Margin = new Thickness(0);
					gOut.RowSpacing = 2; gOut.ColumnSpacing = 2;
					gOut.Padding = new Thickness(1);

					RowDefinition rd = new RowDefinition();
					rd.Height = new GridLength(1, GridUnitType.Star);
					gOut.RowDefinitions.Add(rd);

					// Seven data columns plus the Action and Clear button columns; the loop below
					// adds one star-width column for each.
					string[] szColumns = { "Time Logged", "Description", "Type", "Notes", "Actioned", "From", "To", "Action", "Clear" };
					for (int j = 0; j < 9; j++)
					{
						StackLayout slOut = new StackLayout();
						slOut.BackgroundColor = Color.White;

						Label ob = new Label();

						ob.TextColor = Color.Black;                  
                        ob.Margin = new Thickness(1);
						ob.BackgroundColor = Color.White;

						ColumnDefinition cd = new ColumnDefinition();
						cd.Width = new GridLength(1, GridUnitType.Star);
						gOut.ColumnDefinitions.Add(cd);

						ob.VerticalTextAlignment = TextAlignment.Center;
						ob.FontAttributes = FontAttributes.Bold;
						ob.HorizontalTextAlignment = TextAlignment.Start;

						ob.HorizontalOptions = LayoutOptions.FillAndExpand;

						ob.Text = szColumns[j];

						slOut.Children.Add(ob);

						gOut.Children.Add(slOut, j, 0);
					}

					// i starts at 1 because row 0 holds the headers.
					foreach (String[] szRow in szRows)
					{
						rd = new RowDefinition();
						rd.Height = new GridLength(1, GridUnitType.Star);
						gOut.RowDefinitions.Add(rd);

						// k indexes the fields of the server row, while l counts visible grid
						// columns and only advances for fields that are drawn.
						int k = 0;
						int l = 0;

						String szAct = "No";
						String szMessID = "0";
						String szWho = "0";
						String szType = "General Message";

						foreach (String szWord in szRow)
						{
							StackLayout slOut = new StackLayout();
							slOut.BackgroundColor = Color.White;

							Label ob = new Label();
							ob.TextColor = Color.Black;
                            ob.Margin = new Thickness(1);
							ob.BackgroundColor = Color.White;
							ob.VerticalTextAlignment = TextAlignment.Center;
							ob.HorizontalTextAlignment = TextAlignment.Start;
							ob.HorizontalOptions = LayoutOptions.FillAndExpand;

							// Fields 1 (sender ID) and 6 (message ID) are kept for logic but never
							// drawn, and l is not advanced for them. The resulting mapping is:
							// field 0 to column 0, 2 to 1, 3 to 2, 4 to 3, 5 to 4, 7 to 5 and 8 to
							// 6.
							if (k == 1)
							{
								k++;
								szWho = szWord;
							}
							else if (k == 6)
							{
								k++;
								szMessID = szWord;
							}
							else
							{
								if (k == 0)
								{
									String szDay = "";
									try
									{
										// DateTime.Parse uses the current culture. A parse
										// failure, or a date not later than 1 Jan 1971, leaves the
										// cell blank; otherwise only the day is shown, as
										// dd/MM/yyyy.
										DateTime d = DateTime.Parse(szWord);
										if (d > new DateTime(1971, 1, 1))
										{
											szDay = d.ToString("dd/MM/yyyy");
										}
									}
									catch
									{
										szDay = "";
									}

									ob.Text = szDay;
								}
								else if (k == 5)
								{

									try
									{
										// "1", "2" and "3" become Yes, Authorised and Disallowed;
										// any other value stays "No", which the Action button test
										// below relies on.
										if (szWord == "1")
										{
											szAct = "Yes";
										}
										else if (szWord == "2")
										{
											szAct = "Authorised";
										}
										else if (szWord == "3")
										{
											szAct = "Disallowed";
										}
									}
									catch
									{
										szAct = "No";
									}

									ob.Text = szAct;
								}
								else if (k == 7)
								{
									// When the current user sent the message, the From cell is
									// blanked and the To cell (field 8) is filled; for messages
									// from others it is the reverse.
									if (szWho == m_szID)
									{
										ob.Text = "";
									}
									else
									{
										ob.Text = szWord;
									}
								}
								else if (k == 8)
								{
									if (szWho == m_szID)
									{
										ob.Text = szWord;
									}
									else
									{
										ob.Text = "";
									}
								}
								else
								{
									if (k == 3)
									{
										// szType is later read by both button handlers to refuse
										// Holiday Request messages.
										szType = szWord;
									}
									ob.Text = szWord;
								}

								slOut.Children.Add(ob);

								gOut.Children.Add(slOut, l, i);

								k++;
								l++;
							}
						}

						//add in action button
						StackLayout si = new StackLayout();
						si.BackgroundColor = Color.White;

						MyButton op;
						op = new MyButton();

						// The tag carries the message ID sent as nMessID. It stays "0" if the row
						// had fewer than seven fields.
						op.szTag = szMessID;
						op.szType = szType;

						op.Text = "Action";

						op.HorizontalOptions = LayoutOptions.FillAndExpand;
						op.VerticalOptions = LayoutOptions.FillAndExpand;
						// The handler reads szTag and szType from the pressed button itself, so
						// each button keeps its own row's values.
						op.Pressed += (sender, args) =>
						{
							if (((MyButton)sender).szType == "Holiday Request")
							{
								this.DisplayAlert("Messaging", "You cannot action this type of message from the app", "Close");
							}
							else
							{
								FindMessagesAndCheck(((MyButton)sender).szTag, 1, 0);
							}
						};

						// Action is offered only for unactioned messages from someone else. The
						// empty cell is still added so the columns stay aligned.
						if (szAct == "No" && szWho != m_szID)
						{
							si.Children.Add(op);
						}

						gOut.Children.Add(si, l, i);

						k++;
						l++;

						//add in clear button
						si = new StackLayout();
						si.BackgroundColor = Color.White;

						op = new MyButton();

						op.szTag = szMessID;
						op.szType = szType;

						op.Text = "Clear";

						op.HorizontalOptions = LayoutOptions.FillAndExpand;
						op.VerticalOptions = LayoutOptions.FillAndExpand;
						op.Pressed += (sender, args) =>
						{
							if (((MyButton)sender).szType == "Holiday Request")
							{
								this.DisplayAlert("Messaging", "You cannot clear this type of message from the app", "Close");
							}
							else
							{
								FindMessagesAndCheck(((MyButton)sender).szTag, 0, 1);
							}
						};

						// Clear is offered for every message not sent by the current user, whether
						// or not it has been actioned.
						if (szWho != m_szID)
						{
							si.Children.Add(op);
						}

						gOut.Children.Add(si, l, i);

						k++;
						l++;

                        i++;
					}

					mainPanel.Children.Add(gOut);
				}
			}

			// Returns true in every case, including null input.
			return true;
		}
        //*******************************************************************************
    }
}
