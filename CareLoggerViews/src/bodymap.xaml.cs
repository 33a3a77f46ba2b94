/*
 * Shows a tappable body map for one record over an image, tinting each area by whether it has
 * notes. The constructor requests the area rows, HandleReturn then requests the notes for m_szID,
 * and HandleReturnNotes rebuilds a 16-row by 15-column grid that initGrid fills with one
 * bodymapobject per area. Areas with notes are tinted red, the rest green, and tapping an area
 * opens a bodymapnotes page for it. RefreshNotes re-runs only the notes request and rebuild,
 * reusing the area rows already held.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class bodymap : ContentPage
    {
        /// <summary>
        /// Record id from the constructor; it is appended to the notes query and its cache key and
        /// passed to each bodymapnotes page.
        /// </summary>
        String m_szID = "";
        /// <summary>
        /// Holds the constructor's szSite value, which is passed on to bodymapnotes pages.
        /// </summary>
        String m_szClient = "";
        /// <summary>
        /// One bodymapobject per area row, in row order; initGrid replaces the list on every
        /// rebuild.
        /// </summary>
        List<bodymapobject> dots = new List<bodymapobject>();
        /// <summary>
        /// Set in the constructor, so it always refers to the most recently constructed page.
        /// </summary>
        public static bodymap bdm;
        /// <summary>
        /// Area rows: column 0 is the display name and column 1 the area id as text.
        /// </summary>
        string[][] szBodyMapAreas;
        /// <summary>
        /// Note rows: column 0 is the note text, column 1 the area id it belongs to, and column 3 a
        /// further integer passed to NoteItem.
        /// </summary>
        string[][] szBodyMapNotes;

        public bodymap(string szID,string szSite)
        {
            InitializeComponent();
            m_szID = szID;
            m_szClient = szSite;

            bdm = this;

            lblServiceUser.Text = szSite;

            BrandPage();
            NavigationPage.SetHasBackButton(this, false);
            // First step of the load chain; the notes are only requested once HandleReturn has the
            // area rows.
            App.mp.CallServerFunctionRetryOff(this, "AndroidBodyMapAreas", HandleReturn,HandleFail,true, "BodyMapAreas",carepage.m_bOffline);
        }

        public void BrandPage()
        {

            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

        }

        public bool HandleFail(FailData fd)
        {
            // The alert is not awaited, and returning true is the only result the callback gives.
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturn(String szIn)
        {
            // A null response does nothing and shows no alert.
            if (szIn != null)
            {
                szBodyMapAreas = App.mp.getReturnedRows(szIn);
                // With zero area rows the notes are never requested, so the grid is never built.
                if (szBodyMapAreas.Length == 0)
                {
                    DisplayAlert("Rota", "Cannot get body map data", "Close");
                }
                else
                {
                    // Requested only after the areas are stored, because initGrid indexes
                    // szBodyMapAreas while placing each area.
                    App.mp.CallServerFunctionRetryOff(this, "AndroidBodyMapNotes?nID=" + m_szID, HandleReturnNotes, HandleFail, true, "BodyMapNotes"+m_szID,carepage.m_bOffline);
                }
            }
            return true;
        }

        public void RefreshNotes()
        {
            // Rebuilds the grid from the existing szBodyMapAreas, so it relies on the area rows
            // having been loaded first.
            App.mp.CallServerFunctionRetryOff(this, "AndroidBodyMapNotes?nID=" + m_szID, HandleReturnNotes, HandleFail, true, "BodyMapNotes" + m_szID, carepage.m_bOffline);
        }

        public bool HandleReturnNotes(String szIn)
        {

            if (szIn != null)
            {
                szBodyMapNotes = App.mp.getReturnedRows(szIn);
                // An empty notes result is not treated as a failure; getNotes then returns empty
                // lists and every area is drawn green.
                if (szBodyMapNotes == null)
                {
                    DisplayAlert("Rota", "Cannot get body map notes", "Close");
                }
                else
                {
                    // Scales the grid to the image, with 577 as the reference height; an image
                    // 1154 high gives div 2 and a grid of 1250 by 1120.
                    double div = imgBodyMap.Height / 577;
                    grdBodyMap.HeightRequest = div * 560d;
                    grdBodyMap.WidthRequest = div * 625d;

                    // Children, definitions and dots are cleared so a refresh does not stack a
                    // second set of areas on top of the first.
                    grdBodyMap.Children.Clear();
                    grdBodyMap.RowDefinitions.Clear();
                    grdBodyMap.ColumnDefinitions.Clear();
                    dots.Clear();

                    // Default row and column definitions are star-sized, so the 16 rows and 15
                    // columns split the grid evenly and the placements in initGrid map to fixed
                    // fractions of the image.
                    for (int i = 0; i < 16; i++)
                    {
                        RowDefinition details = new RowDefinition();
                         grdBodyMap.RowDefinitions.Add(details);
                    }

               
                    for (int i = 0; i < 15; i++)
                    {
                        ColumnDefinition details = new ColumnDefinition();
                        grdBodyMap.ColumnDefinitions.Add(details);
                    }

                    initGrid();
                }
            }

            return true;
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }



        /// <summary>
        /// Reapplies the same image-height scaling on every layout pass, so the overlay follows the
        /// image when the page is resized.
        /// </summary>
        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);

            double div = imgBodyMap.Height / 577;

            grdBodyMap.HeightRequest = div * 560d;
            grdBodyMap.WidthRequest = div * 625d;

         
        }

        /// <summary>
        /// Matches on the exact area-id text in column 1 before any parsing; it returns an empty
        /// list when there are no notes or none match.
        /// </summary>
        private List<NoteItem> getNotes(String areaId)
        {
            List<NoteItem> notes = new List<NoteItem>();
   
            if (szBodyMapNotes==null || szBodyMapNotes.Length == 0)
            {
                return notes;
            }

            for (int i = 0; i < szBodyMapNotes.Length; i++)
            {
                if (areaId == szBodyMapNotes[i][1])
                {
                    notes.Add(new NoteItem(App.mp.Int32Parse(szBodyMapNotes[i][1]), szBodyMapNotes[i][0],App.mp.Int32Parse(szBodyMapNotes[i][3])));
                }
            }

            return notes;

        }

        /// <summary>
        /// x is the column, y the row, width the column span and height the row span, all in grid
        /// cells.
        /// </summary>
        private void setBodyMapObject(int x,int y,int width,int height,bodymapobject img,int areaId,List<NoteItem>notes,String areaName)
        {
            img.setAreaId(areaId);
            img.setNoteItems(notes);
            img.setEnable(true);
            img.setAreaName(areaName);

            if (notes.Count>0)
            {
                // The 0.4 alpha keeps the tint translucent so the image below stays visible.
                img.BackgroundColor = Color.FromRgba(255, 0, 0, .4);
            }
            else
            {
                img.BackgroundColor = Color.FromRgba(0, 255, 0, .4);
            }
            img.Margin = 0;

            // A new recognizer is created for each area; the sender is the tapped bodymapobject,
            // which carries its id, name and notes to the notes page.
            var areaTapped = new TapGestureRecognizer();
            areaTapped.Tapped += (s, e) => {
                Navigation.PushAsync(new bodymapnotes(m_szID,m_szClient,(bodymapobject)s));
            };
            img.GestureRecognizers.Add(areaTapped);

            grdBodyMap.Children.Add(img, x, y);
            Grid.SetRowSpan(img, height);
            Grid.SetColumnSpan(img, width);

        }

        private void initGrid()
        {
            // Replaces the list cleared in HandleReturnNotes, sized to the number of area rows.
            dots = new List<bodymapobject>(szBodyMapAreas.Length);

            for (int i = 0; i < szBodyMapAreas.Length; i++)
            {
                bodymapobject img = new bodymapobject(i);
                dots.Add(img);

                // The string id is used for matching and is parsed separately below for the object
                // itself.
                List<NoteItem> notes = getNotes(szBodyMapAreas[i][1]);

                int iAreaID = App.mp.Int32Parse(szBodyMapAreas[i][1]);

                String szAreaName = szBodyMapAreas[i][0];

                // Placement depends on the row's position in the server result, not on its area
                // id; indices 0 to 39 each have a fixed cell, so a row at index 40 or later is
                // added to dots but never placed on the grid. For example, index 2 goes to column
                // 3, row 3, covering columns 3 to 4 and rows 3 to 5.
                if (i == 0)
                {
                    setBodyMapObject(3, 0, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 2)
                {
                    setBodyMapObject(3, 3, 2, 3, img, iAreaID, notes, szAreaName);
                }
                else if (i == 5)
                {
                    setBodyMapObject(3, 6, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 11)
                {
                    setBodyMapObject(9, 0, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 13)
                {
                    setBodyMapObject(9, 3, 2, 3, img, iAreaID, notes, szAreaName);
                }
                else if (i == 16)
                {
                    setBodyMapObject(9, 6, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 22)
                {
                    setBodyMapObject(3, 2, 2, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 31)
                {
                    setBodyMapObject(9, 2, 2, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 1)
                {
                    // Indices 1, 23 and 24 form a single-column strip in column 2, mirrored by
                    // indices 3, 25 and 26 in column 5; 12, 32 and 33 and 14, 34 and 35 do the
                    // same on the other side.
                    setBodyMapObject(2, 5, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 23)
                {
                    setBodyMapObject(2, 3, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 24)
                {
                    setBodyMapObject(2, 6, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 3)
                {
                    setBodyMapObject(5, 5, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 25)
                {
                    setBodyMapObject(5, 3, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 26)
                {
                    setBodyMapObject(5, 6, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 14)
                {
                    setBodyMapObject(8, 5, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 34)
                {
                    setBodyMapObject(8, 3, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 35)
                {
                    setBodyMapObject(8, 6, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 12)
                {
                    setBodyMapObject(11, 5, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 32)
                {
                    setBodyMapObject(11, 3, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 33)
                {
                    setBodyMapObject(11, 6, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 4)
                {
                    // These four placements share rows 7 to 8, each two columns wide, at columns
                    // 1, 5, 7 and 11.
                    setBodyMapObject(1, 7, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 6)
                {
                    setBodyMapObject(5, 7, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 15)
                {
                    setBodyMapObject(11, 7, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 17)
                {
                    setBodyMapObject(7, 7, 2, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 9)
                {
                    // Row 13 holds four single cells, at columns 3, 4, 9 and 10.
                    setBodyMapObject(3, 13, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 10)
                {
                    setBodyMapObject(4, 13, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 20)
                {
                    setBodyMapObject(10, 13, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 21)
                {
                    setBodyMapObject(9, 13, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 7)
                {
                    // Columns 3 and 4 and columns 9 and 10 each stack a two-row cell at row 8,
                    // another at row 10 and a one-row cell at row 12.
                    setBodyMapObject(3, 10, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 27)
                {
                    setBodyMapObject(3, 8, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 28)
                {
                    setBodyMapObject(3, 12, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 8)
                {
                    setBodyMapObject(4, 10, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 29)
                {
                    setBodyMapObject(4, 8, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 30)
                {
                    setBodyMapObject(4, 12, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 19)
                {
                    setBodyMapObject(9, 10, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 38)
                {
                    setBodyMapObject(9, 8, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 39)
                {
                    setBodyMapObject(9, 12, 1, 1, img, iAreaID, notes, szAreaName);
                }
                else if (i == 18)
                {
                    setBodyMapObject(10, 10, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 36)
                {
                    setBodyMapObject(10, 8, 1, 2, img, iAreaID, notes, szAreaName);
                }
                else if (i == 37)
                {
                    setBodyMapObject(10, 12, 1, 1, img, iAreaID, notes, szAreaName);
                }


            }
        }
    }
}
