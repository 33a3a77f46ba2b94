/*
 * Shows the notes recorded for one area of a body map, and lets a user comment on each note, add a
 * new note to the area, and attach a photo. The constructor asks the server for the area's
 * comments, and HandleReturnComments builds one grid row per note with a text entry for a new
 * comment. Save_Tapped sends each entered comment, plus any photo held by btnPhoto_Clicked, one
 * server call per note. Add_Tapped sends a new note. Success and failure replies go to
 * HandleSaveComment and HandleSendFail, which share the m_bClosed flag so the page is popped once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rg.Plugins.Popup;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using Plugin.Media;
using Plugin.Media.Abstractions;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class bodymapnotes : ContentPage
    {
        string m_szID = "";
        string m_szItemID = "";
        string m_szSite = "";
        string m_szItem = "";
        /// <summary>
        /// Supplies the area id and name and the list of notes whose rows and entries this page
        /// builds and later reads back.
        /// </summary>
        bodymapobject m_bmo;
        /// <summary>
        /// Comment rows returned by the server; column 3 holds the note id that a row belongs to.
        /// </summary>
        string[][] szBodyMapComments;
        /// <summary>
        /// Photo taken by btnPhoto_Clicked and kept until Save_Tapped reads it, disposes it and
        /// clears it.
        /// </summary>
        MediaFile file;
        /// <summary>
        /// Set after the first save reply or failure, so later replies for the same save don't pop
        /// the page again.
        /// </summary>
        bool m_bClosed;

        public bodymapnotes(string szID, string szSite, bodymapobject bmo)
        {
            InitializeComponent();

            m_szID = szID;
            m_szSite = szSite;
            m_bmo = bmo;

            BrandPage();

            NavigationPage.SetHasBackButton(this, false);

            // The area id keys both the comment request and the cache name, and Add_Tapped reuses
            // it as the area of a new note.
            m_szItemID = bmo.getAreaId().ToString();
            m_szItem = bmo.getAreaName();
            lblServiceUser.Text = m_szSite + " - " + m_szItem;

            App.mp.CallServerFunctionRetryOff(this, "AndroidBodyMapCommentsFromItem?nNoteID=" + m_szItemID + "", (res) => HandleReturnComments(res), (fail) => HandleFail(fail), true, "BodyMapComments" + m_szItemID, carepage.m_bOffline);

            // Users with a BodyMap level below 2 can view comments but cannot save comments or add
            // notes.
            if (login.UserRows[0].BodyMap < 2)
            {
                btnSave.IsEnabled = false;
                btnAdd.IsEnabled = false;
            }

            // The photo button needs the AndroidBodyMapSaveComments2 call, which Save_Tapped only
            // uses when the service version is above 1026.
            if (App.mp.Int32Parse(App.m_szServiceVer) <= 1026)
                btnPhoto.IsEnabled = false;
        }

        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAdd.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnPhoto.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnPhoto.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleReturnComments(string szIn)
        {
            if (szIn != null)
            {
                // When szIn is null nothing is built, and the page keeps the label set in the
                // constructor.
                szBodyMapComments = App.mp.getReturnedRows(szIn);
                DateTime dtLastDraw = new DateTime(1900, 1, 1);
                Grid og = new Grid();

                // Each note becomes one three-column row: the note text, its existing comments,
                // and a black-padded entry for a new comment.
                foreach (NoteItem ni in m_bmo.getNoteItems())
                {
                    og = new Grid();
                    og.HorizontalOptions = LayoutOptions.FillAndExpand;
                    og.VerticalOptions = LayoutOptions.Start;
                    og.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
                    og.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    og.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                    og.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                    Label lbl3 = new Label();
                    lbl3.TextColor = Color.Black;
                    lbl3.Text = ni.getNote();
                    og.Children.Add(lbl3, 0, 0);

                    Label lbl4 = new Label();
                    lbl4.TextColor = Color.Black;
                    string szComments = "";

                    foreach (var szItem in szBodyMapComments)
                    {
                        // Ids are compared as strings, so a row is matched only when column 3 is
                        // exactly the note id's text.
                        if (szItem[3] == ni.getNoteId().ToString())
                        {
                            // For example, rows "Anne","x","healing","7" and
                            // "Ben","x","redder","7" give note 7 the text "Anne - healing" and
                            // "Ben - redder", each on its own line.
                            szComments = szComments + szItem[0] + " - " + szItem[2] + "\r\n";
                        }
                    }
                    ni.setLastComment(szComments);
                    lbl4.Text = szComments;
                    og.Children.Add(lbl4, 1, 0);

                    var pad = new StackLayout
                    {
                        VerticalOptions = LayoutOptions.StartAndExpand,
                        Padding = new Thickness(1),
                        BackgroundColor = Color.Black
                    };
                    og.Children.Add(pad, 2, 0);

                    // The entry is stored on the note so that Save_Tapped can read what was typed
                    // for that note.
                    ni.edt = new Entry();

                    ni.edt.BackgroundColor = Color.White;
                    ni.edt.TextColor = Color.Black;
                    ni.edt.Text = "";

                    pad.Children.Add(ni.edt);

                    slQuestions.Children.Add(og);
                }
                
                if (dtLastDraw > new DateTime(1971, 1, 1))
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem + " - " + dtLastDraw.ToString("dd/MM/yyyy HH:mm");
                }
                else
                {
                    lblServiceUser.Text = m_szSite + " - " + m_szItem;
                }

            }
            return true;
        }

        void Back_Tapped(System.Object sender, System.EventArgs e)
        {
            Navigation.PopAsync();
        }

        public bool HandleSave(string szIn)
        {
            if (szIn != null && szIn.Length >= 2)
            {
                if (szIn.Substring(0, 2) == "OK")
                {
                    DisplayAlert("Body Map", "Note successfully downloaded", "Close");
                }
                else
                {
                    DisplayAlert("Communications Problem", "Body map download failed", "Close");
                }
                // The page is popped whether or not the reply began with "OK".
                Navigation.PopAsync();
            }

            return true;
        }

        public bool HandleSaveComment(string szIn)
        {
            if (szIn != null && szIn.Length >= 2)
            {
                // Any reply of two or more characters that starts with "OK" counts as success;
                // shorter or null replies are ignored and do not close the page.
                if (szIn.Substring(0, 2) == "OK")
                {
                    DisplayAlert("Body Map", "Comment successfully downloaded", "Close");
                    // Reloads the notes on the body map page so that the saved comment or note
                    // shows there.
                    bodymap.bdm.RefreshNotes();
                }
                else
                {
                    DisplayAlert("Communications Problem", "Body map download failed", "Close");
                }
                // One reply comes for each note saved; only the first closes the page.
                if (!m_bClosed)
                    Navigation.PopAsync();
                // Set on both the success and the failure branch, so a reply of either kind stops
                // later pops.
                m_bClosed = true;
            }

            return true;
        }

        /// <summary>
        /// The failed call is added to App.fds and saved before the page closes, so it can be
        /// resent later from the home page. One failure comes for each note saved; only the first
        /// closes the page.
        /// </summary>
        public bool HandleSendFail(FailData fd)
        {
            App.fds.Add(fd);
            App.mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            if (!m_bClosed)
                Navigation.PopAsync();
            m_bClosed = true;

            return true;
        }

        void Save_Tapped(System.Object sender, System.EventArgs e)
        {
            // Stays empty when no photo is pending; the empty array then encodes as an empty
            // Base64 string.
            byte[] bOut = new byte[0];

            using (var memoryStream = new MemoryStream())
            {
                if (file != null)
                {
                    using (var stream = file.GetStream())
                        stream.CopyTo(memoryStream);
                    // The photo is consumed by this save: the file is disposed and cleared, so a
                    // second tap sends no photo.
                    file.Dispose();
                    file = null;
                    bOut = memoryStream.ToArray();
                }
            }

            List<NoteItem> lNI = m_bmo.getNoteItems();
            bool bSaveData = true;
            foreach (NoteItem ni in lNI)
            {
                string szOut = "";
                if (ni.edt != null && ni.edt.Text != null && ni.edt.Text != "")
                {
                    // A comment is packed as text, user and local time joined by ":::" and ended
                    // by ";;;", e.g. "Swelling down:::jo:::" followed by the time stamp and ";;;".
                    szOut = szOut + ni.edt.Text + ":::" + App.mp.m_szLastUser + ":::" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + ";;;";
                }

                string szURLString = "AndroidBodyMapSaveComments?nID=" + ni.getNoteId().ToString() + "&szComments=" + App.Encrypt(szOut);
                // On newer services the same photo bytes are attached to every note sent in this
                // save.
                if (App.mp.Int32Parse(App.m_szServiceVer) > 1026)
                    szURLString = "AndroidBodyMapSaveComments2?nID=" + ni.getNoteId().ToString() + "&szComments=" + App.Encrypt(szOut) + "&szPhoto=" + App.Encrypt(System.Convert.ToBase64String(bOut));

                // A note is sent when it has a comment, or when any photo was taken, even if its
                // own text is empty. Only the first reply closes the page.
                if (szOut.Length > 0 || bOut.Length != 0)
                {
                    App.mp.CallServerFunctionRetryOff(this, szURLString, (res) => HandleSaveComment(res), (fail) => HandleSendFail(fail), true, "SavedRecord", carepage.m_bOffline);
                    // Any call made here means there was something to save, so the "No Data to
                    // Save" alert is suppressed.
                    bSaveData = false;
                }
            }
            if (bSaveData)
            {
                DisplayAlert("Body Map", "No Data to Save", "OK");
            }
        }

        void Add_Tapped(System.Object sender, System.EventArgs e)
        {
            string szOut = "";
            if (tbObservation.Text != null && tbObservation.Text != "")
            {
                // The new note is given the next index after the existing notes; with three notes
                // it is sent as 4.
                szOut = szOut + tbObservation.Text + ":::" + m_szItemID + ":::" + (m_bmo.getNoteItems().Count+1).ToString() + ";;;";
            }
            string szURLString = "AndroidBodyMapSaveNotesEx?nID=" + m_szID + "&szNotes=" + App.Encrypt(szOut) + "&szUser=" + App.Encrypt(App.mp.m_szLastUser);

            // The URL is built before this check, but nothing is sent when the observation is
            // empty.
            if( (tbObservation.Text == null || tbObservation.Text == ""))
            {
                DisplayAlert("Body Map", "No Data to Save", "OK");
                return;
            }

            // Uses the same reply handlers as comment saves, so success refreshes the body map and
            // the page is popped once.
            App.mp.CallServerFunctionRetryOff(this, szURLString, (res) => HandleSaveComment(res), (fail) => HandleSendFail(fail), true, "SavedRecord", carepage.m_bOffline);
        }

        async void btnPhoto_Clicked(object sender, EventArgs e)
        {
            await CrossMedia.Current.Initialize();

            // Without a usable camera no photo is stored, and any earlier photo stays in place.
            if (!CrossMedia.Current.IsCameraAvailable || !CrossMedia.Current.IsTakePhotoSupported)
            {
                await DisplayAlert("No Camera", ":( No camera available.", "OK");
                return;
            }

            file = await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
            {
                CompressionQuality = 10,
                PhotoSize = PhotoSize.Small,
                Directory = "Sytavan",
                Name = "expense.jpg"
            });

            // A cancelled capture returns null and leaves the preview unchanged, but it also
            // clears any earlier photo, because file has already been overwritten.
            if (file == null)
                return;

            // The factory opens a new stream each time the image loads, so the stream that
            // Save_Tapped later reads is not used up here.
            image.Source = ImageSource.FromStream(() =>
            {
                return file.GetStream();
            });
        }

    }
}
