/*
 * Builds a form for editing or creating one record, with one grid row per entry in clnts.controls:
 * a caption on the left and, on the right, an editor chosen by the control's Type. The constructor
 * fills each editor from the __Data row whose __DOC_ID equals szID. It first swaps in a fresh
 * blank row with __DOC_ID "0", so a new record is edited the same way as an existing one.
 * Save_Tapped walks the grid back row by row in the same order as controls, turns each editor into
 * a string in a new row's Names, and sends that row with the save command; the delete button sends
 * the ID alone with the delete command. Both requests go through
 * App.mp.CallServerFunctionRetryOff, whose success callback HandleSave runs the caller's refresh
 * function and closes the page. Image rows share one MyImage between the caption button and the
 * picture, so a photo taken with the camera is what Save_Tapped later encodes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.IO;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ClientEdit : ContentPage
	{
        /// <summary>
        /// Entry carrying an ID tag. HoursMins and PoundsPence rows tag the whole-number box "ct1"
        /// and the two-digit box "ct2", and Save_Tapped reads the tag to decide which side of the
        /// "." each text goes. Being its own type also keeps these boxes out of the plain Entry
        /// branch of Save_Tapped, which matches on exact type.
        /// </summary>
        private class IDEntry : Entry {
            public string ID = "";
            public IDEntry() : base() {
            }
        }
        /// <summary>
        /// Date half of a DateTime row, tagged "ct1" so Save_Tapped puts its text in front of the
        /// separating space.
        /// </summary>
        private class IDDatePicker : DatePicker {
            public string ID = "";
            public IDDatePicker() : base() {
            }
        }
        /// <summary>
        /// Time half of a DateTime row, tagged "ct2" so Save_Tapped appends its text after the
        /// separating space.
        /// </summary>
        private class IDTimePicker : TimePicker {
            public string ID = "";
            public IDTimePicker() : base() {
            }
        }
        /// <summary>
        /// Passed unchanged as the last argument of every server call made from this page.
        /// </summary>
        bool m_bOffline = false;
        /// <summary>
        /// Shared with the caller. The constructor edits its __Data list in place, and Save_Tapped
        /// reads its controls to learn the order and type of each grid row.
        /// </summary>
        _JSonObjects m_clnts;
        /// <summary>
        /// __DOC_ID of the record on screen. It is sent back as the saved row's __DOC_ID and as the
        /// row to delete; "0" selects the blank row the constructor appends.
        /// </summary>
        string m_szID = "0";
        /// <summary>
        /// Sent as the refID query value; only the save request uses it.
        /// </summary>
        string m_szRefID = "0";
        /// <summary>
        /// Record type placed after "type=" in both the save and the delete request.
        /// </summary>
        string m_savecmd = "";
        /// <summary>
        /// Run by HandleSave after the server answers and before the page pops; a null value skips
        /// it.
        /// </summary>
        Func<bool> m_refresh = null;
        /// <summary>
        /// Builds the whole form at once. Controls, __Data values and grid rows are matched by
        /// position: clnts.controls[k] and Names[k] of each data row describe grid row k.
        /// </summary>
        public ClientEdit(_JSonObjects clnts, //Properties to fill in
            string szID,
            string szRefID,
            bool bOffline,
            Func<bool> refresh,
            string savecmd,
            string pagename,
            bool bDelete)
        {
            m_bOffline = bOffline;
            m_szID = szID;
            m_szRefID = szRefID;
            m_clnts = clnts;
            m_refresh = refresh;
            m_savecmd = savecmd;

            // Must run before lblInfo, btnDel, mainPanel and the branding buttons are touched,
            // since those come from the XAML.
            InitializeComponent();

            lblInfo.Text = pagename;
            if (bDelete == false)
            {
                btnDel.IsVisible = false;
            }
            BrandPage();

            // Built in code rather than XAML because the number and kind of rows depend on
            // clnts.controls.
            Grid maingrid = new Grid();

            maingrid.BackgroundColor = Color.White;
            maingrid.Margin = new Thickness(0);
            maingrid.RowSpacing = 2;
            maingrid.ColumnSpacing = 2;
            maingrid.Padding = new Thickness(1);
            maingrid.HorizontalOptions = LayoutOptions.FillAndExpand;

            RowDefinition rowDef;

            // Column widths of 1* and 2* give the caption a third of the width and the editor two
            // thirds.
            ColumnDefinition colDef;
            colDef = new ColumnDefinition();
            colDef.Width = new GridLength(1, GridUnitType.Star);
            maingrid.ColumnDefinitions.Add(colDef);
            colDef = new ColumnDefinition();
            colDef.Width = new GridLength(2, GridUnitType.Star);
            maingrid.ColumnDefinitions.Add(colDef);

            int index = 0;
            // Removes every blank row left by earlier openings of this page on the same clnts.
            // Stepping i back after RemoveAt stops the row that shifted into slot i from being
            // skipped: with IDs "5","0","0", i=1 is removed and i returns to 1, where the second
            // "0" now sits, and that one is removed too.
            for (int i = 0; i < clnts.__Data.Count; i++)
            {
                if (clnts.__Data[i].__DOC_ID == "0")
                {
                    clnts.__Data.RemoveAt(i);
                    i--;
                }
            }

            // Blank row holding one empty value per control, so Names[index] exists for every
            // control when a new record (szID "0") is shown.
            JSonObjects editrow;
            editrow = new JSonObjects();
            editrow.__DOC_ID = "0";
            foreach (Control c in clnts.controls)
            {
                editrow.Names.Add("");
            }
            clnts.__Data.Add(editrow);

            // One grid row per control. index counts the rows and is also this control's position
            // in every row's Names.
            foreach (Control ct in clnts.controls)
            {
                rowDef = new RowDefinition();
                rowDef.Height = new GridLength(1, GridUnitType.Auto);
                maingrid.RowDefinitions.Add(rowDef);

                StackLayout stack = new StackLayout();
                stack.BackgroundColor = Color.White;
                // Every type except Image gets a plain caption; ComboWithNote aligns its caption
                // to the top because its editor is taller, a picker above a note.
                if(ct.Type!="Image")
                {
                    Label lab;
                    lab = new Label();
                    lab.TextColor = Color.Black;
                    lab.BackgroundColor = Color.White;
                    lab.Margin = new Thickness(2);
                    if(ct.Type=="ComboWithNote")
                    {
                        lab.VerticalTextAlignment = TextAlignment.Start;
                    }
                    else
                    {
                        lab.VerticalTextAlignment = TextAlignment.Center;
                    }
                    lab.HorizontalTextAlignment = TextAlignment.End;
                    lab.HorizontalOptions = LayoutOptions.FillAndExpand;
                    lab.VerticalOptions = LayoutOptions.FillAndExpand;
                    // Underscores in the name become spaces, e.g. "Date_Of_Birth" is shown as
                    // "Date Of Birth".
                    lab.Text = ct.Name.Replace("_", " ");
                    stack.Children.Add(lab);
                }
                else
                {
                    // Image rows get a button in place of the caption; tapping it opens the camera
                    // through Ct_Clicked.
                    MyButton getphoto;
                    getphoto = new MyButton();
                    getphoto.Margin = new Thickness(2);
                    getphoto.HorizontalOptions = LayoutOptions.End;
                    getphoto.VerticalOptions = LayoutOptions.Start;
                    getphoto.Clicked += Ct_Clicked;
                    MyImage img;
                    img = new MyImage();
                    // The same MyImage is stored on the button and on the control. GetPictureAsync
                    // reaches it through the button, while the Image branch below and Save_Tapped
                    // reach it through ct.obj, so they all work on one object.
                    getphoto.obj = ct.obj = img;
                    getphoto.Text = ct.Name.Replace("_", " ");
                    stack.Children.Add(getphoto);
                }

                maingrid.Children.Add(stack, 0, index);
                // Editors are created only for the row whose __DOC_ID matches szID; other rows in
                // __Data only supply nothing here.
                foreach (JSonObjects o in clnts.__Data)
                {
                    if(szID==o.__DOC_ID)
                    {
                        if(ct.Type=="Combo")
                        {
                            StackLayout vbox;
                            vbox = new StackLayout();
                            // A black stack with padding 1 behind a white editor draws a one-unit
                            // border; the same pattern recurs for the other boxed editors.
                            vbox.BackgroundColor = Color.Black;
                            vbox.Padding = 1;

                            Picker combo;
                            combo = new Picker();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.VerticalTextAlignment = TextAlignment.Center;
                            combo.HorizontalTextAlignment = TextAlignment.Start;
                            combo.HorizontalOptions = LayoutOptions.FillAndExpand;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;

                            // Items are added in ct.Data order. The stored value is restored as
                            // the selection only if it matches, so an unknown value leaves the
                            // picker empty.
                            for (int p = 0; p < ct.Data.Count; p++)
                            {
                                string szItem = ct.Data[p];
                                combo.Items.Add(szItem);
                                // With RefId "Yes" the stored value is the item's ID, not its
                                // text, so the match is made on ct.IDs[p], which runs parallel
                                // to ct.Data.
                                if (ct.RefId == "Yes")
                                {
                                    if (o.Names[index] == ct.IDs[p].ToString())
                                    {
                                        combo.SelectedItem = szItem;
                                    }
                                }
                                else
                                {
                                    if (o.Names[index] == szItem)
                                    {
                                        combo.SelectedItem = szItem;
                                    }
                                }
                            }
                            vbox.Children.Add(combo);

                            maingrid.Children.Add(vbox, 1, index);
                        }
                        else if(ct.Type=="ComboWithNote")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.Black;
                            sl.Padding = 1;

                            // MyPicker keeps a Note list parallel to Items and a Label in obj;
                            // Ct_SelectedIndexChanged shows the chosen item's note in that label.
                            MyPicker combo;
                            combo = new MyPicker();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.VerticalTextAlignment = TextAlignment.Center;
                            combo.HorizontalTextAlignment = TextAlignment.Start;
                            combo.HorizontalOptions = LayoutOptions.FillAndExpand;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            // The handler is attached before the items are filled, so selecting
                            // the stored item below already fires it. obj and that item's Note are
                            // both set before the selection happens, which Ct_SelectedIndexChanged
                            // needs.
                            combo.SelectedIndexChanged += Ct_SelectedIndexChanged;

                            Label lab;
                            lab = new Label();
                            lab.TextColor = Color.Black;
                            lab.BackgroundColor = Color.White;
                            lab.Margin = new Thickness(2);
                            lab.VerticalTextAlignment = TextAlignment.Center;
                            lab.HorizontalTextAlignment = TextAlignment.Start;
                            lab.HorizontalOptions = LayoutOptions.FillAndExpand;
                            lab.VerticalOptions = LayoutOptions.FillAndExpand;
                            combo.obj = lab;

                            for (int p = 0; p < ct.Data.Count; p++)
                            {
                                string szItem = ct.Data[p];
                                // The note is added ahead of its item, so Note[SelectedIndex]
                                // already exists when setting SelectedItem raises the event.
                                combo.Note.Add(ct.Note[p]);
                                combo.Items.Add(szItem);
                                if (ct.RefId == "Yes")
                                {
                                    if (o.Names[index] == ct.IDs[p].ToString())
                                    {
                                        combo.SelectedItem = szItem;
                                        lab.Text = ct.Note[p];
                                    }
                                }
                                else
                                {
                                    if (o.Names[index] == szItem)
                                    {
                                        combo.SelectedItem = szItem;
                                        lab.Text = ct.Note[p];
                                    }
                                }
                            }
                            sl.Children.Add(combo);
                            sl.Children.Add(lab);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="Date")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.White;

                            DatePicker combo;
                            combo = new DatePicker();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.HorizontalOptions = LayoutOptions.Start;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            // DateTime.Parse reads the stored text in the current culture; empty
                            // or unparseable text, as on a new record, shows today instead.
                            try
                            {
                                DateTime dt = DateTime.Parse(o.Names[index]);
                                combo.Date = dt;
                            }
                            catch
                            {
                                combo.Date = DateTime.Now;
                            }
                            sl.Children.Add(combo);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="Time")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.White;

                            TimePicker combo;
                            combo = new TimePicker();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.HorizontalOptions = LayoutOptions.Start;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            // The picker shows HH:mm, but Save_Tapped stores the time as hh:mm:ss.
                            // Text that fails to parse falls back to 00:00.
                            combo.Format = "HH:mm";
                            try
                            {
                                // TimeSpan.Parse accepts text such as "14:05" or "14:05:00", the
                                // form Save_Tapped writes.
                                TimeSpan dt = TimeSpan.Parse(o.Names[index]);
                                combo.Time = dt;
                            }
                            catch
                            {
                                combo.Time = new TimeSpan(0, 0, 0);
                            }
                            sl.Children.Add(combo);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="DateTime")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.White;
                            sl.Orientation = StackOrientation.Horizontal;

                            // Date and time share one stored value; the IDs let Save_Tapped
                            // rebuild it in the right order.
                            IDDatePicker combo;
                            combo = new IDDatePicker();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.HorizontalOptions = LayoutOptions.Start;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            combo.ID = "ct1";
                            try
                            {
                                // The date part comes from parsing the whole stored text; a failed
                                // parse shows today.
                                DateTime dt = DateTime.Parse(o.Names[index]);
                                combo.Date = dt;
                            }
                            catch
                            {
                                combo.Date = DateTime.Now;
                            }
                            IDTimePicker combo1;
                            combo1 = new IDTimePicker();
                            combo1.TextColor = Color.Black;
                            combo1.BackgroundColor = Color.White;
                            combo1.Margin = new Thickness(2);
                            combo1.HorizontalOptions = LayoutOptions.Start;
                            combo1.VerticalOptions = LayoutOptions.FillAndExpand;
                            combo1.Format = "HH:mm";
                            combo1.ID = "ct2";
                            // The time of day is taken from the whole stored text. When it doesn't
                            // parse, the time falls back to 00:00.
                            try
                            {
                                TimeSpan dt = DateTime.Parse(o.Names[index]).TimeOfDay;
                                combo1.Time = dt;
                            }
                            catch
                            {
                                combo1.Time = new TimeSpan(0, 0, 0);
                            }
                            sl.Children.Add(combo);
                            sl.Children.Add(combo1);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="HoursMins")
                        {
                            // Stored as "hours.minutes" and split at the first ".": "7.30" gives
                            // "7" and "30". Without a "." both boxes show "0" and "00" whatever
                            // the text holds, as on a blank new record.
                            int separator = o.Names[index].IndexOf(".");
                            string szHours = "0";
                            string szMins = "00";
                            if (separator > -1)
                            {
                                szHours = o.Names[index].Substring(0, separator);
                                szMins = o.Names[index].Substring(separator + 1, o.Names[index].Length - separator - 1);
                            }
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.White;
                            sl.Orientation = StackOrientation.Horizontal;
                            StackLayout sl1;
                            sl1 = new StackLayout();
                            sl1.BackgroundColor = Color.Black;
                            sl1.Padding = 1;
                            // Numeric keyboard, but the hours text itself is not checked here or
                            // in Save_Tapped.
                            IDEntry combo;
                            combo = new IDEntry();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.VerticalTextAlignment = TextAlignment.Center;
                            combo.HorizontalTextAlignment = TextAlignment.Start;
                            combo.WidthRequest = 80;
                            combo.Text = szHours;
                            combo.ID = "ct1";
                            combo.Keyboard = Keyboard.Numeric;
                            sl1.Children.Add(combo);
                            sl.Children.Add(sl1);
                            Label lab;
                            lab = new Label();
                            lab.TextColor = Color.Black;
                            lab.BackgroundColor = Color.White;
                            lab.Margin = new Thickness(2);
                            lab.VerticalTextAlignment = TextAlignment.Center;
                            lab.HorizontalTextAlignment = TextAlignment.Center;
                            lab.WidthRequest = 5;
                            lab.Text = ":";
                            sl.Children.Add(lab);
                            StackLayout sl2;
                            sl2 = new StackLayout();
                            sl2.BackgroundColor = Color.Black;
                            sl2.Padding = 1;
                            IDEntry combo1;
                            combo1 = new IDEntry();
                            combo1.TextColor = Color.Black;
                            combo1.BackgroundColor = Color.White;
                            combo1.Margin = new Thickness(2);
                            combo1.VerticalTextAlignment = TextAlignment.Center;
                            combo1.HorizontalTextAlignment = TextAlignment.Start;
                            combo1.WidthRequest = 80;
                            combo1.Text = szMins;
                            combo1.ID = "ct2";
                            combo1.Keyboard = Keyboard.Numeric;
                            // Minutes are limited to two characters; Save_Tapped also caps the
                            // value at 59.
                            combo1.MaxLength = 2;
                            sl2.Children.Add(combo1);
                            sl.Children.Add(sl2);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="Checkbox")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.Orientation = StackOrientation.Horizontal;
                            sl.BackgroundColor = Color.White;
                            CheckBox combo;
                            combo = new CheckBox();
                            combo.Margin = new Thickness(2);
                            combo.HorizontalOptions = LayoutOptions.FillAndExpand;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            // Only "1" ticks the box; any other text, including empty, leaves it
                            // clear.
                            if (o.Names[index] == "1")
                            {
                                combo.IsChecked = true;
                            }
                            else
                            {
                                combo.IsChecked = false;
                            }
                            sl.Children.Add(combo);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="PoundsPence")
                        {
                            // Same split as HoursMins: "12.50" gives pounds "12" and pence "50",
                            // and text with no "." gives "0" and "00".
                            int separator = o.Names[index].IndexOf(".");
                            string szPounds = "0";
                            string szPence = "00";
                            if (separator > -1)
                            {
                                szPounds = o.Names[index].Substring(0, separator);
                                szPence = o.Names[index].Substring(separator + 1, o.Names[index].Length - separator - 1);
                            }
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.BackgroundColor = Color.White;
                            sl.Orientation = StackOrientation.Horizontal;
                            StackLayout sl1;
                            sl1 = new StackLayout();
                            sl1.BackgroundColor = Color.Black;
                            sl1.Padding = 1;
                            // The variable names are the reverse of HoursMins: combo1 is the
                            // pounds box tagged "ct1" and combo is the pence box tagged "ct2".
                            // Save_Tapped goes by the ID, not the name.
                            IDEntry combo1;
                            combo1 = new IDEntry();
                            combo1.TextColor = Color.Black;
                            combo1.BackgroundColor = Color.White;
                            combo1.Margin = new Thickness(2);
                            combo1.VerticalTextAlignment = TextAlignment.Center;
                            combo1.HorizontalTextAlignment = TextAlignment.Start;
                            combo1.WidthRequest = 80;
                            combo1.Text = szPounds;
                            combo1.ID = "ct1";
                            combo1.Keyboard = Keyboard.Numeric;
                            sl1.Children.Add(combo1);
                            sl.Children.Add(sl1);
                            Label lab;
                            lab = new Label();
                            lab.TextColor = Color.Black;
                            lab.BackgroundColor = Color.White;
                            lab.Margin = new Thickness(2);
                            lab.VerticalTextAlignment = TextAlignment.Center;
                            lab.HorizontalTextAlignment = TextAlignment.Center;
                            lab.WidthRequest = 5;
                            lab.Text = ".";
                            sl.Children.Add(lab);
                            StackLayout sl2;
                            sl2 = new StackLayout();
                            sl2.BackgroundColor = Color.Black;
                            sl2.Padding = 1;
                            IDEntry combo;
                            combo = new IDEntry();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.VerticalTextAlignment = TextAlignment.Center;
                            combo.HorizontalTextAlignment = TextAlignment.Start;
                            combo.WidthRequest = 80;
                            combo.Text = szPence;
                            combo.ID = "ct2";
                            combo.Keyboard = Keyboard.Numeric;
                            combo.MaxLength = 2;
                            sl2.Children.Add(combo);
                            sl.Children.Add(sl2);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if(ct.Type=="CheckDate")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.Orientation = StackOrientation.Horizontal;
                            sl.BackgroundColor = Color.White;
                            CheckBox combo;
                            combo = new CheckBox();
                            DatePicker dp;
                            dp = new DatePicker();
                            dp.TextColor = Color.Black;
                            dp.BackgroundColor = Color.White;
                            dp.Margin = new Thickness(2);
                            dp.HorizontalOptions = LayoutOptions.Start;
                            dp.VerticalOptions = LayoutOptions.FillAndExpand;

                            // Cb_CheckedChanged finds the date picker through the checkbox's
                            // parent, so both must stay in this one StackLayout.
                            combo.CheckedChanged += Cb_CheckedChanged;
                            sl.Children.Add(combo);
                            sl.Children.Add(dp);
                            try
                            {
                                DateTime dt = DateTime.Parse(o.Names[index]);
                                dp.Date = dt;
                            }
                            catch
                            {
                                // 1900-01-01 serves as the "no date" marker; any date before 1901
                                // counts as unset.
                                dp.Date = new DateTime(1900, 1, 1);
                            }
                            // Stored "01/01/1900" or unparseable text ends up below 1901, so the
                            // picker is hidden and the box cleared. Because the handler is already
                            // attached, setting IsChecked true also runs it; it keeps the loaded
                            // date, since that date is not below 1901.
                            if (dp.Date < new DateTime(1901,1,1))
                            {
                                dp.IsVisible = false;
                                combo.IsChecked = false;
                            }
                            else
                            {
                                dp.IsVisible = true;
                                combo.IsChecked = true;
                            }
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if (ct.Type == "Image")
                        {
                            StackLayout sl;
                            sl = new StackLayout();
                            sl.Orientation = StackOrientation.Horizontal;
                            sl.BackgroundColor = Color.White;
                            MyImage pic;
                            // Reuses the MyImage made with this control's caption button earlier
                            // in the same loop pass.
                            pic = (MyImage)ct.obj;
                            pic.Margin = new Thickness(2);
                            pic.HorizontalOptions = LayoutOptions.FillAndExpand;
                            pic.VerticalOptions = LayoutOptions.FillAndExpand;
                            // The stored value is read as hex text, two characters per byte, by
                            // LoadImage; an empty value gives no bytes.
                            pic.bts = LoadImage(o.Names[index]);
                            // The stream factory wraps bts in a new MemoryStream each time the
                            // image source asks for data.
                            pic.Source = ImageSource.FromStream(() => { return new MemoryStream(pic.bts); });
                            sl.Children.Add(pic);
                            maingrid.Children.Add(sl, 1, index);
                        }
                        else if (ct.Type == "Notes")
                        {
                            StackLayout vbox;
                            vbox = new StackLayout();
                            vbox.BackgroundColor = Color.Black;
                            vbox.Padding = 1;

                            // Multi-line Editor with a fixed height of 100, unlike the single-line
                            // Entry used for unknown types.
                            Editor combo;
                            combo = new Editor();
                            combo.TextColor = Color.Black;
                            combo.BackgroundColor = Color.White;
                            combo.Margin = new Thickness(2);
                            combo.HeightRequest = 100;
                            combo.HorizontalOptions = LayoutOptions.FillAndExpand;
                            combo.VerticalOptions = LayoutOptions.FillAndExpand;
                            combo.Text = o.Names[index];
                            vbox.Children.Add(combo);

                            maingrid.Children.Add(vbox, 1, index);
                        }
                        else
                        {
                            // Any other Type, including names not listed above, gets a single-line
                            // Entry holding the stored text.
                            StackLayout vbox;
                            vbox = new StackLayout();
                            vbox.BackgroundColor = Color.Black;
                            vbox.Padding = 1;
                            Entry enter;
                            enter = new Entry();
                            enter.TextColor = Color.Black;
                            enter.BackgroundColor = Color.White;
                            enter.Margin = new Thickness(2);
                            enter.VerticalTextAlignment = TextAlignment.Center;
                            enter.HorizontalTextAlignment = TextAlignment.Start;
                            enter.HorizontalOptions = LayoutOptions.FillAndExpand;
                            enter.VerticalOptions = LayoutOptions.FillAndExpand;
                            enter.Text = o.Names[index];
                            vbox.Children.Add(enter);

                            maingrid.Children.Add(vbox, 1, index);
                        }
                    }
                }
                // Advanced once per control, whether or not a matching data row was found, so rows
                // stay aligned with controls.
                index++;
            }

            // The grid becomes mainPanel's content; Save_Tapped later finds it again among
            // mainPanel.Children.
            mainPanel.Content = maingrid;
        }

        /// <summary>
        /// Shows the newly selected item's note in the label kept in obj; Note needs an entry for
        /// every item index.
        /// </summary>
        private void Ct_SelectedIndexChanged(object sender, EventArgs e)
        {
            MyPicker combo = (MyPicker)sender;
            (( Label )combo.obj).Text = combo.Note[combo.SelectedIndex];
        }

        /// <summary>
        /// Turns hex text into bytes, two characters per byte, with the high nibble first: "4F"
        /// gives 4*16+15 = 79. Only digits and uppercase A–F count. A bad first character adds 0
        /// for the high half, while a bad second character makes the whole byte 0. A trailing odd
        /// character is ignored, and an empty string gives an empty array.
        /// </summary>
        public byte[] LoadImage(string Img)
        {
            byte[] btc;
            int i;

            btc = new byte[Img.Length / 2];
            for (i = 0; i < Img.Length / 2; i++)
            {
                uint byte1 = (uint)Img[i * 2];
                uint byte2 = (uint)Img[i * 2 + 1];
                uint num;
                // High nibble: 'A' to 'F' map to 10 to 15 and '0' to '9' to 0 to 9, then are
                // multiplied by 16.
                if (byte1 >= (uint)'A' && byte1 <= (uint)'F')
                    num = (byte1 - 'A' + 10) * 16;
                else if (byte1 >= (uint)'0' && byte1 <= (uint)'9')
                    num = (byte1 - '0') * 16;
                else
                    num = 0;
                // Low nibble is added to the high one; the final else resets num, discarding the
                // high half as well.
                if (byte2 >= (uint)'A' && byte2 <= (uint)'F')
                    num += byte2 - 'A' + 10;
                else if (byte2 >= (uint)'0' && byte2 <= (uint)'9')
                    num += byte2 - '0';
                else
                    num = 0;
                btc[i] = (byte)num;
            }
            return btc;
        }

        /// <summary>
        /// Starts GetPictureAsync without waiting; being async void, it finishes on its own after
        /// the camera returns.
        /// </summary>
        private void Ct_Clicked(object sender, EventArgs e)
        {
              GetPictureAsync((MyImage)((MyButton)sender).obj);
        }
        public async void GetPictureAsync( MyImage img )
        {
            // The media plugin is initialised before camera availability is checked.
            await Plugin.Media.CrossMedia.Current.Initialize();

            // With no camera or no photo support, an alert is shown and the image keeps whatever
            // it had.
            if (!Plugin.Media.CrossMedia.Current.IsCameraAvailable || !Plugin.Media.CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            MyImage ci = img;

            // Takes a small, heavily compressed photo; the file stays on the MyImage until
            // Save_Tapped copies and disposes it.
            var file = await Plugin.Media.CrossMedia.Current.TakePhotoAsync(new Plugin.Media.Abstractions.StoreCameraMediaOptions
            {
                CompressionQuality = 10,
                PhotoSize = Plugin.Media.Abstractions.PhotoSize.Small,
                Directory = "Sytavan",
                Name = "expense.jpg"
            });

            // A cancelled camera returns null and keeps the photo taken before.
            ci.mf = file ?? ci.mf;

            // ci and img are the same object, so this checks the file just stored; nothing is
            // shown when no photo was ever taken.
            if (img.mf == null)
                return;

            // Shows the photo by reading the media file's stream, replacing the picture loaded
            // from the record.
            img.Source = ImageSource.FromStream(() =>
            {
                return img.mf.GetStream();
            });
        }

        /// <summary>
        /// Keeps the CheckDate marker in step with the box. Ticking shows the picker and swaps the
        /// marker for today; unticking hides it and resets it to 1900-01-01, which Save_Tapped
        /// stores as "01/01/1900". The exact-type check finds only plain DatePicker children.
        /// </summary>
        private void Cb_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            foreach (var c in ((StackLayout)((CheckBox)sender).Parent).Children)
            {
                if (c.GetType() == typeof(DatePicker))
                {
                    if (((CheckBox)sender).IsChecked == true)
                    {
                        ((DatePicker)c).IsVisible=true;
                        if (((DatePicker)c).Date<new DateTime(1901, 1,1))
                        {
                            ((DatePicker)c).Date = DateTime.Now;
                        }
                    }
                    else
                    {
                        ((DatePicker)c).IsVisible = false;
                        ((DatePicker)c).Date = new DateTime(1900,1,1);
                    }
                }
            }
        }

        /// <summary>
        /// Applies the app's name and colours from App.mp to the header and buttons; the colour
        /// strings go through Color.FromHex.
        /// </summary>
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);            
        }

        /// <summary>
        /// Failure callback for save and delete: the alert is not awaited, the page stays open and
        /// true is returned.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            _ = DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }
        /// <summary>
        /// Success callback for both save and delete. A non-null reply runs the refresh function
        /// and pops this page; a null reply leaves the form open.
        /// </summary>
        public bool HandleSave(string szIn)
        {
            if (szIn != null)
            {
                _JSonObjects dataIn = JsonConvert.DeserializeObject<_JSonObjects>(szIn);

                if (m_refresh != null)
                {
                    m_refresh();
                }
                Navigation.PopAsync();
            }
            return true;
        }
        /// <summary>
        /// Reads every editor back into one row and sends it to the server.
        /// </summary>
        private void Save_Tapped(object sender, EventArgs e)
        {
            {
                int row = 0;

                Grid maingrid = null;
                JSonObjects newRow = new JSonObjects();
                // Finds the grid the constructor set as mainPanel's content.
                foreach (View v in this.mainPanel.Children)
                {
                    if (v.GetType() == typeof(Grid))
                        maingrid = (Grid)v;
                }
                if (maingrid != null)
                {
                    // row moves on once per control in the same order the constructor used, so the
                    // editor in grid row N belongs to controls[N].
                    foreach (Control ct in m_clnts.controls)
                    {
                        // Cast assumes every grid child is a StackLayout, which the constructor
                        // keeps true; adding another view type to the grid would make this throw.
                        foreach (StackLayout sl in maingrid.Children.Cast<StackLayout>().Where(i => Grid.GetRow(i) == row && Grid.GetColumn(i) == 1))
                        {
                            if (ct.Type == "Combo")
                            {
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(Picker))
                                    {
                                        if (((Picker)v).SelectedItem == null)
                                        {
                                            // A required field with nothing selected shows an
                                            // alert and returns before anything is sent, so no
                                            // partial row is saved.
                                            if (ct.MustComplete == "Yes")
                                            {
                                                _ = DisplayAlert("Must Complete", "The " + ct.Name + " field must be completed", "Close");

                                                return;
                                            }
                                            // With no selection, "-1" is stored for ID-based
                                            // pickers and "" for text-based ones.
                                            if (ct.RefId == "Yes")
                                            {
                                                newRow.Names.Add("-1");
                                            }
                                            else
                                            {
                                                newRow.Names.Add("");
                                            }
                                        }

                                        else if (ct.RefId == "Yes")
                                        {
                                            // Maps the shown text back to its ID by finding the
                                            // text in Data and taking IDs at the same index.
                                            for (int c = 0; c < ct.Data.Count; c++)
                                            {
                                                
                                                if (((Picker)v).SelectedItem.ToString() == ct.Data[c])
                                                    newRow.Names.Add(ct.IDs[c].ToString());
                                            }
                                        }
                                        else
                                        {
                                            newRow.Names.Add(((Picker)v).SelectedItem.ToString());
                                        }
                                    }
                                }
                            }
                            // This is a separate if, so a Combo control also runs down this chain
                            // to the final else. It adds nothing there only because its stack
                            // holds no plain Entry.
                            if (ct.Type == "ComboWithNote")
                            {
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(MyPicker))
                                    {
                                        if (((MyPicker)v).SelectedItem == null)
                                        {
                                            if (ct.MustComplete == "Yes")
                                            {
                                                _ = DisplayAlert("Must Complete", "The " + ct.Name + " field must be completed", "Close");

                                                return;
                                            }
                                            if (ct.RefId == "Yes")
                                            {
                                                newRow.Names.Add("-1");
                                            }
                                            else
                                            {
                                                newRow.Names.Add("");
                                            }
                                        }
                                        else if (ct.RefId == "Yes")
                                        {
                                            for (int c = 0; c < ct.Data.Count; c++)
                                            {

                                                if (((MyPicker)v).SelectedItem.ToString() == ct.Data[c])
                                                    newRow.Names.Add(ct.IDs[c].ToString());
                                            }
                                        }
                                        else
                                        {
                                            newRow.Names.Add(((MyPicker)v).SelectedItem.ToString());
                                        }
                                    }
                                }
                            }
                            else if (ct.Type == "Date")
                            {
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(DatePicker))
                                    {
                                        // Stored as day/month/year with leading zeros.
                                        newRow.Names.Add(((DatePicker)v).Date.ToString("dd/MM/yyyy"));
                                    }
                                }
                            }
                            else if (ct.Type == "Time")
                            {
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(TimePicker))
                                    {
                                        // On a TimeSpan, "hh" is the hour part from 0 to 23, so
                                        // 14:05 is stored as "14:05:00".
                                        newRow.Names.Add(((TimePicker)v).Time.ToString("hh\\:mm\\:ss"));
                                    }
                                }
                            }
                            else if (ct.Type == "DateTime")
                            {
                                // Starts as a single space: the date is put in front and the time
                                // after it, giving "dd/MM/yyyy hh:mm:ss".
                                string szOut = " ";
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(IDDatePicker))
                                    {
                                        if (((IDDatePicker)v).ID == "ct1")
                                            szOut = ((IDDatePicker)v).Date.ToString("dd/MM/yyyy") + szOut;
                                    }
                                    if (v.GetType() == typeof(IDTimePicker))
                                    {
                                        if (((IDTimePicker)v).ID == "ct2")
                                            szOut = szOut + ((IDTimePicker)v).Time.ToString("hh\\:mm\\:ss");
                                    }
                                }
                                newRow.Names.Add(szOut);
                            }
                            else if (ct.Type == "HoursMins")
                            {
                                // The hours text is put in front as typed. Minutes go through
                                // App.mp.Int32Parse, are capped at 59 and padded to two digits:
                                // hours "2" and minutes "7" give "2.07", and minutes "75" give
                                // "2.59".
                                string szOut = ".";
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(StackLayout))
                                    {
                                        foreach (View v1 in ((StackLayout)v).Children)
                                        {
                                            if (v1.GetType() == typeof(IDEntry))
                                            {
                                                if (((IDEntry)v1).ID == "ct1")
                                                    szOut = ((IDEntry)v1).Text + szOut;
                                                if (((IDEntry)v1).ID == "ct2")
                                                {
                                                    int i = App.mp.Int32Parse(((IDEntry)v1).Text);
                                                    if (i > 59)
                                                        i = 59;
                                                    szOut += i.ToString("00");
                                                }
                                            }
                                        }
                                    }
                                }
                                newRow.Names.Add(szOut);
                            }
                            else if (ct.Type == "Checkbox")
                            {
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(CheckBox))
                                    {
                                        if (((CheckBox)v).IsChecked == true)
                                        {
                                            newRow.Names.Add("1");
                                        }
                                        else
                                        {
                                            newRow.Names.Add("0");
                                        }
                                    }
                                }
                            }
                            else if (ct.Type == "PoundsPence")
                            {
                                // Same building as HoursMins with a cap of 99 for pence: pounds
                                // "12" and pence "5" give "12.05".
                                string szOut = ".";
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(StackLayout))
                                    {
                                        foreach (View v1 in ((StackLayout)v).Children)
                                        {
                                            if (v1.GetType() == typeof(IDEntry))
                                            {
                                                if (((IDEntry)v1).ID == "ct1")
                                                    szOut = ((IDEntry)v1).Text + szOut;
                                                if (((IDEntry)v1).ID == "ct2")
                                                {
                                                    int i = App.mp.Int32Parse(((IDEntry)v1).Text);
                                                    if (i > 99)
                                                        i = 99;
                                                    szOut += i.ToString("00");
                                                }
                                            }
                                        }
                                    }
                                }
                                newRow.Names.Add(szOut);
                            }
                            else if (ct.Type == "CheckDate")
                            {
                                // An unticked row still holds the 1900-01-01 marker, so it is
                                // stored as "01/01/1900".
                                foreach (View v in sl.Children)
                                {
                                    if (v.GetType() == typeof(DatePicker))
                                    {
                                        newRow.Names.Add(((DatePicker)v).Date.ToString("dd/MM/yyyy"));
                                    }
                                }
                            }
                            else if (ct.Type == "Image")
                            {
                                // Falls back to the bytes loaded with the record. A photo taken on
                                // this page replaces them, for this save and the next, and its file
                                // is disposed once copied.
                                byte[] bts = ((MyImage)ct.obj).bts;

                                if (((MyImage)ct.obj).mf != null)
                                {
                                    using (var memoryStream = new MemoryStream())
                                    {
                                        if (((MyImage)ct.obj).mf != null)
                                            using (var stream = ((MyImage)ct.obj).mf.GetStream())
                                                stream.CopyTo(memoryStream);

                                        ((MyImage)ct.obj).mf.Dispose();
                                        ((MyImage)ct.obj).mf = null;

                                        bts = ((MyImage)ct.obj).bts = memoryStream.ToArray();
                                    }
                                }
                                // The bytes are Base64-encoded, then passed through App.Encrypt,
                                // before being stored in the row.
                                newRow.Names.Add(App.Encrypt(Convert.ToBase64String(bts)));
                            }
                            else
                            {
                                // Notes read the Editor's text as is, line breaks included.
                                if (ct.Type == "Notes")
                                {
                                    foreach (View v in sl.Children)
                                    {
                                        if (v.GetType() == typeof(Editor))
                                        {
                                            newRow.Names.Add(((Editor)v).Text);
                                        }
                                    }
                                }
                                else
                                { 
                                    // The exact-type match skips IDEntry boxes, so only the plain
                                    // Entry of an unknown-type row is read.
                                    foreach (View v in sl.Children)
                                    {
                                        if (v.GetType() == typeof(Entry))
                                        {
                                            newRow.Names.Add(((Entry)v).Text);
                                        }
                                    }
                                }
                            }
                        }

                        row++;
                    }
                }
                
                // "0" here is the blank row's ID, used when a new record is saved.
                newRow.__DOC_ID = m_szID;

                List<JSonObjects> rows = new List<JSonObjects>(0);

                rows.Add(newRow);

                // A one-row list is serialised to JSON, passed through App.Encrypt and put in the
                // query string with the record type and refID. HandleSave or HandleFail runs when
                // the call ends.
                App.mp.CallServerFunctionRetryOff(
                    this,
                    "SaveRecordEx?type=" + m_savecmd +
                    "&data=" + App.Encrypt(JsonConvert.SerializeObject(rows)) +
                    "&former=0&userID=1&refID=" + m_szRefID,
                    HandleSave,
                    HandleFail,
                    true,
                    "",
                    m_bOffline
                    );
            }
        }

        /// <summary>
        /// Leaves without saving. The blank row the constructor appended stays in the caller's
        /// __Data until the next opening removes it.
        /// </summary>
        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        /// <summary>
        /// Asks first; on OK, sends a delete for this record's ID through the same callbacks as
        /// saving.
        /// </summary>
        private async void btnDel_Clicked(object sender, EventArgs e)
        {
            bool answer = await DisplayAlert("Record Delete", "Do you wish to delete this reord?", "OK", "Cancel");
            if (answer == true)
            {
                // Carries only the ID; Names stays empty because a delete needs no field values.
                JSonObjects newRow = new JSonObjects();
                newRow.__DOC_ID = m_szID;

                List<JSonObjects> rows = new List<JSonObjects>(0);

                rows.Add(newRow);

                App.mp.CallServerFunctionRetryOff(
                    this,
                    "DeleteRecordEx?type=" + m_savecmd + "&former=0" +
                    "&data=" + App.Encrypt(JsonConvert.SerializeObject(rows)) +
                    "&userID=1",
                    HandleSave,
                    HandleFail,
                    true,
                    "",
                    m_bOffline
                    );
            }
        }
    }
}
