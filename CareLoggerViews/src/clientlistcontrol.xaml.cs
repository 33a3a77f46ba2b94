/*
 * Shows a server-supplied list of records as a tappable grid and opens an edit page for a chosen
 * row or a new one. The constructor stores the page settings, brands the page and calls Refresh,
 * which asks the server for the list template. The reply arrives in HandleListReply, or HandleFail
 * if the server can't be reached. HandleListReply rebuilds the grid and keeps the last column
 * template in m_jsno, which the Add button needs. Edit pages get Refresh as a callback so they can
 * reload this list.
 */
using System;
using Xamarin.Forms;
using static Care_Logger.App;
using Xamarin.Forms.Xaml;
using System.Net.Http;
using Newtonsoft.Json;
using Plugin.Media;
using Plugin.Media.Abstractions;
using PCLCrypto;


namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]

    public partial class clientlistcontrol : ContentPage
    {
        /// <summary>
        /// Passed through to the server call and to every ClientEdit page.
        /// </summary>
        bool m_bOffline = false;
        string m_szID = "0";
        /// <summary>
        /// Column template from the last ListControl in the latest reply. It stays null until such
        /// a reply arrives, and while it is null the Add button does nothing.
        /// </summary>
        _JSonObjects m_jsno = null;
        _JSonObjects m_clnts = null;
        string m_pagename = "";
        string m_descriptor = "";
        /// <summary>
        /// Sent to ClientEdit when an existing row is opened. A new record always gets false.
        /// </summary>
        bool m_bDelete = true;

        public clientlistcontrol(string szID, bool bOffline, string pagename, string descriptor, bool bDelete)
        {
            m_bOffline = bOffline;
            m_szID = szID;
            m_pagename = pagename;
            m_descriptor = descriptor;

            // Must run before lblInfo is set and before BrandPage, since both use controls created
            // from the XAML.
            InitializeComponent();

            lblInfo.Text = pagename;

            m_bDelete = bDelete;

            BrandPage();
            Refresh();
        }

        /// <summary>
        /// On a null reply nothing on the page changes. The result is true in every case.
        /// </summary>
        public bool HandleListReply(string szIn)
        {

            if (szIn != null)
            {
                // Clears the old grid first, so a Refresh replaces the list instead of adding a
                // second copy.
                mainPanel.Children.Clear();

                _JSonObjects jsno = JsonConvert.DeserializeObject<_JSonObjects>(szIn);


                Grid main = new Grid();
                main.BackgroundColor = Color.White;
                main.Margin = new Thickness(0);
                main.RowSpacing = 2;
                main.ColumnSpacing = 2;
                main.Padding = new Thickness(1);
                main.HorizontalOptions = LayoutOptions.Start;

                // Add last row with no data for padding
                JSonObjects jso = new JSonObjects();
                jso.__DOC_ID = "0";
               
                m_clnts = jsno;

                // Gives the padding row one empty name for each control of the outer object.
                foreach (Control c in jsno.controls)
                {
                    jso.Names.Add("");
                }
                jsno.__Data.Add(jso);


                foreach (Control c in jsno.controls)
                {
                    // Only ListControl entries become grids. Each of their ListColumns templates
                    // adds star-width columns and a header at row 0.
                    if (c.Type == "ListControl")
                    {
                        foreach (_JSonObjects jso1 in c.ListColumns)
                        {
                            int col = 0;
                            // Keeps the template that the Add button passes to ClientEdit. With
                            // more than one template, the last one wins.
                            m_jsno = jso1;

                            RowDefinition rd;
                            rd = new RowDefinition();
                            rd.Height = new GridLength(1, GridUnitType.Auto);
                            main.RowDefinitions.Add(rd);

                            foreach (Control c1 in jso1.controls)
                            {
                                // Ignore any fields that are set to be controlled internal
                                // IE user ids, tenancy ids and other fields the user should not see
                                if (c1.EditOnly != "Yes")
                                {
                                    ColumnDefinition cd;
                                    cd = new ColumnDefinition();
                                    // Star width gives every visible column an equal share of the
                                    // grid width.
                                    cd.Width = new GridLength(1, GridUnitType.Star);
                                    main.ColumnDefinitions.Add(cd);

                                    // Wrap in a stacklayout so there is space around entry item
                                    StackLayout cp1 = new StackLayout();
                                    cp1.BackgroundColor = Color.White;

                                    Label l1 = new Label();
                                    l1.TextColor = Color.Black;
                                    l1.BackgroundColor = Color.White;
                                    l1.FontAttributes = FontAttributes.Bold;
                                    l1.Margin = new Thickness(2);
                                    l1.VerticalTextAlignment = TextAlignment.Center;
                                    l1.HorizontalTextAlignment = TextAlignment.Start;
                                    l1.HorizontalOptions = LayoutOptions.FillAndExpand;
                                    l1.VerticalOptions = LayoutOptions.FillAndExpand;
                                    // Header text swaps underscores for spaces, so "First_Name"
                                    // shows as "First Name".
                                    l1.Text = c1.Name.Replace("_", " ");

                                    cp1.Children.Add(l1);
                                    main.Children.Add(cp1, col, 0);
                                    col++;
                                }
                            }

                            // Row 0 holds the headers, so data starts at row 1.
                            int row = 1;
                            foreach (JSonObjects jso2 in jso1.__Data)
                            {
                                RowDefinition rd1;
                                rd1 = new RowDefinition();
                                rd1.Height = new GridLength(1, GridUnitType.Auto);
                                main.RowDefinitions.Add(rd1);

                                // col counts only visible columns. A row's Names list must
                                // therefore line up with the visible columns and hold at least
                                // that many entries, or Names[col] throws.
                                col = 0;
                                foreach (Control c1 in jso1.controls)
                                {
                                    // Ignore any fields that are set to be controlled internal
                                    // IE user ids, tenancy ids and other fields the user should not see
                                    if (c1.EditOnly != "Yes")
                                    {
                                        // Wrap in a stacklayout so there is space around entry item
                                        StackLayout cp1 = new StackLayout();
                                        cp1.BackgroundColor = Color.White;

                                        MyLabel l1 = new MyLabel();
                                        l1.TextColor = Color.Black;
                                        l1.BackgroundColor = Color.White;
                                        l1.Margin = new Thickness(2);
                                        l1.VerticalTextAlignment = TextAlignment.Center;
                                        l1.HorizontalTextAlignment = TextAlignment.Start;
                                        l1.HorizontalOptions = LayoutOptions.FillAndExpand;
                                        l1.VerticalOptions = LayoutOptions.FillAndExpand;
                                        l1.Text = jso2.Names[col];

                                        // ID of line
                                        l1.DID = jso2.__DOC_ID;

                                        // JSon-o of line
                                        l1.jso = jso1;

                                        var tgr1 = new TapGestureRecognizer();
                                        tgr1.NumberOfTapsRequired = 1;
                                        tgr1.Tapped += Tgr1_Tapped;
                                        l1.GestureRecognizers.Add(tgr1);


                                        cp1.Children.Add(l1);
                                        // Each cell is placed in the column of its header and the
                                        // row of its record.
                                        main.Children.Add(cp1, col, row);
                                        col++;
                                    }
                                }
                                row++;
                            }
                        }
                    }
                }

                // The grid is added only after every row is built.
                mainPanel.Children.Add(main);
            }

            return true;
        }

        public bool HandleFail(FailData fd)
        {
            // Catch the call back and tell the user the server could not be reached
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }


        public bool Refresh()
        {
            // Asks for the template of type m_descriptor under base ID m_szID. The reply goes to
            // HandleListReply and a failure to HandleFail.
            App.mp.CallServerFunctionRetryOff(this, "GetListControlTemplate?szType=" + m_descriptor + "&former=0&baseID=" + m_szID + "&userID=1", HandleListReply, HandleFail, true, "", m_bOffline);
            return true;
        }

        private void Tgr1_Tapped(object sender, EventArgs e)
        {
            MyLabel l = (MyLabel)sender;
            // Opens the tapped record by its document ID with base ID "0", and passes Refresh so
            // the list can reload.
            Navigation.PushAsync(new ClientEdit(l.jso, l.DID, "0", m_bOffline, Refresh, m_descriptor, m_pagename, m_bDelete));
        }


        public void BrandPage()
        {
            // The name and hex colour strings come from the shared mp object, so every page is
            // branded the same way.
            lblCompany.Text = mp.m_szName;


            // Colors

            btnBack.BackgroundColor = Color.FromHex(mp.m_szColour);
            // Color.FromHex needs both strings in hex colour form.
            btnBack.TextColor = Color.FromHex(mp.m_szTextColour);

            btnAdd.BackgroundColor = Color.FromHex(mp.m_szColour);
            btnAdd.TextColor = Color.FromHex(mp.m_szTextColour);
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            // Returns to the page that pushed this one.
            Navigation.PopAsync();
        }

        void btnAdd_Clicked(System.Object sender, System.EventArgs e)
        {
            if (m_jsno != null)
            {
                // Opens a new record with ID "0", linked to this page's base ID. Delete is always
                // off for a new record.
                Navigation.PushAsync(new ClientEdit(m_jsno, "0", m_szID, m_bOffline, Refresh, m_descriptor, m_pagename, false));
            }
        }

    }
}
