/*
 * Lists the service users for the selected areas in a picker and, when one is chosen, fills the
 * detail panels through a chain of server calls: the general request's handler starts the medical
 * request, and the medical handler starts the photo request. Refresh asks for the list, and
 * HandleReturn fills the picker and reselects the last viewed client. The selection change handler
 * then starts the chain. szClientRows is the shared state: each row's column 0 is the picker text
 * and column 1 is the ID used in every request. Offline mode and user rights hide the add and edit
 * buttons.
 */
using System;
using System.IO;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Linq;


namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class clients : ContentPage
    {
        /// <summary>
        /// Rows from the latest client list response, stored in the same order as the picker items,
        /// so a picker index also indexes this array. It is null until the first response arrives.
        /// </summary>
        string[][] szClientRows;
        /// <summary>
        /// Passed unchanged to every server call and to each child page this page opens.
        /// </summary>
        bool m_bOffline;

        public clients(bool bOffline)
        {
            m_bOffline = bOffline;

            InitializeComponent();

            // The length check guards the read of the first user row. A Clients value below 2
            // hides add and edit.
            if (login.UserRows.Length > 0)
            {
                if (login.UserRows[0].Clients < 2)
                {
                    btnAdd.IsVisible = false;
                    btnEdit.IsVisible = false;
                }
            }

            // Any product type other than "Care Log" also hides add and edit.
            if (App.mp.m_szProductType != "Care Log")
            {
                btnAdd.IsVisible = false;
                btnEdit.IsVisible = false;
            }
            
            BrandPage();

            NavigationPage.SetHasBackButton(this, false);
            // Runs last, after the buttons are set up. The client list comes back later through
            // HandleReturn.
            Refresh();
        }
        
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnEdit.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnEdit.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnAdd.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAdd.TextColor = Color.FromHex(App.mp.m_szTextColour);

            btnCareNotes.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCareNotes.TextColor = Color.FromHex(App.mp.m_szTextColour);

            // In offline mode the header turns red and shows the stored "ClientsTime" value when
            // one exists. Add and edit are hidden whatever the user's rights.
            if (m_bOffline == true)
            {
                lblCompany.Text = App.mp.m_szName + " - OFFLINE MODE";

                if (Application.Current.Properties.ContainsKey("ClientsTime"))
                {
                    lblCompany.Text += " Last Sync: " + Application.Current.Properties["ClientsTime"]?.ToString();
                }
                lblCompany.TextColor = Color.Red;

                btnAdd.IsVisible = false;
                btnEdit.IsVisible = false;

               

            }
        }

        /// <summary>
        /// Alerts the user and returns true. The photo request uses HandleFail2 instead, so a
        /// failed image load stays silent.
        /// </summary>
        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");

            return true;
        }

        public bool HandleFail2(FailData fd)
        {
            return true;
        }

        public bool HandleReturn(string szIn)
        {
            // A null response leaves the picker and szClientRows unchanged.
            if (szIn == null)
            {
                return true;
            }
            else
            {
                // Clearing first stops repeated refreshes from adding duplicate entries.
                cbClients.Items.Clear();

                // Assigned before the picker is filled, so the selection change raised by setting
                // SelectedIndex below reads the new rows, not the old ones.
                szClientRows = App.mp.getReturnedRows(szIn);

                int nIndex = 0;
                string szClient = "";

                // get last viewed client
                if (Application.Current.Properties.ContainsKey("Client"))
                {
                    szClient = Application.Current.Properties["Client"] as string;
                }

                // Format row data
                foreach (string[] szRow in szClientRows)
                {
                    cbClients.Items.Add(szRow[0]);

                    // Compares the saved ID with column 1. If several rows match, the last one
                    // stays selected.
                    if (szClient == szRow[1])
                    {
                        // set client view
                        cbClients.SelectedIndex = nIndex;
                    }

                    nIndex++;
                }

                // If no saved client matched, the first entry is selected so that the details
                // still load.
                if ((cbClients.Items.Count > 0) && (cbClients.SelectedIndex < 0))
                {
                    cbClients.SelectedIndex = 0;
                }
            }

            return true;
        }

      

        private void Back_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        private void Contracts_Tapped(object sender, EventArgs e)
        {
        }
    

        
        private void CareNotes_Tapped(object sender, EventArgs e)
        {
            // The bounds check stops a stale or empty selection from indexing szClientRows.
            if ((cbClients.SelectedIndex >= 0) && (cbClients.SelectedIndex < cbClients.Items.Count))
            {
                Navigation.PushAsync(new carepage(szClientRows[cbClients.SelectedIndex][1], szClientRows[cbClients.SelectedIndex][0], m_bOffline));
            }
        }

        /// <summary>
        /// Decodes pairs of uppercase hex characters into bytes. "1F" gives 16 + 15 = 31. An odd
        /// final character is ignored.
        /// </summary>
        public ImageSource LoadImage(string Img)
        {
            byte[] image = new byte[Img.Length / 2];


            for (int i = 0; i < Img.Length / 2; i++)
            {
                uint digit1 = (uint)Img[i * 2];
                uint digit2 = (uint)Img[i * 2 + 1];

                uint val = 0;

                // A first character that is not 0-9 or A-F, lowercase included, adds nothing to
                // the high nibble.
                if ((digit1 >= 'A') && (digit1 <= 'F'))
                    val = (digit1 - 'A' + 10) << 4;
                else if ((digit1 >= '0') && (digit1 <= '9'))
                    val = (digit1 - '0') << 4;
                else
                    val = 0;

                // An invalid second character resets the whole byte to 0, discarding a valid high
                // nibble.
                if ((digit2 >= 'A') && (digit2 <= 'F'))
                    val += (digit2 - 'A' + 10);
                else if ((digit2 >= '0') && (digit2 <= '9'))
                    val += (digit2 - '0');
                else
                    val = 0;

                image[i] = (byte)val;

            }



            // The factory opens a new stream over the same byte array each time it is called.
            return ImageSource.FromStream(() => new MemoryStream(image));

        }

        /// <summary>
        /// Reads the photo as hex text from column 1 of the first row.
        /// </summary>
        public bool HandleImage(string szIn)
        {


            if (szIn == null)
            {
                return true;
            }
            else
            {



                string[][] szImageRow = App.mp.getReturnedRows(szIn);

                // Cleared first, so the previous client's photo is not left showing when the new
                // response has no image.
                this.img.Source = null;

                if (szImageRow.Length > 0)
                {

                    if (szImageRow[0].Length > 1)
                    {
                        this.img.Source = LoadImage(szImageRow[0][1]);
                    }
                }
            }

           
  


            return true;
        }





        public bool HandleMedical(string szIn)
        {

            if (szIn == null)
            {
                return true;
            }
            else
            {
                // Rows that are blank after trimming are skipped. An exact match on a section
                // title is drawn bold at size 16, and every other row at size 12.
                lblMedical.Text = "";
                
                string[][] szMedicalRows = App.mp.getReturnedRows(szIn);
                FormattedString fs = new FormattedString();

                foreach (string[] szRow in szMedicalRows)
                {
                    if (szRow[0].Trim() != "")
                    {
                        Span sp = new Span();
                        if ((szRow[0].Trim() == "CONTRACT") || (szRow[0].Trim() == "MEDICAL") || (szRow[0].Trim() == "CONTACT") || (szRow[0].Trim() == "SERVICE USER DETAILS") || (szRow[0].Trim() == "ACCESS NOTES") || (szRow[0].Trim() == "KEY SAFE NUMBER") || (szRow[0].Trim() == "DOCTOR"))
                        {
                            sp.FontAttributes = FontAttributes.Bold;
                            sp.FontSize = 16;
                        }
                        else
                        {
                            sp.FontAttributes = FontAttributes.None;
                            sp.FontSize = 12;
                        }
                        sp.Text = szRow[0] + "\r\n";

                        fs.Spans.Add(sp);
                    }

             
                }

             
                lblMedical.FormattedText = fs;




            }


           
            // Requests the photo for the selected client, the last link of the chain. HandleFail2
            // keeps its failures silent.
            if ((szClientRows != null) && (szClientRows.Length > 0))
            {
                if (cbClients.SelectedIndex >= 0)
                {
                    // The final string pairs "Image" with the client ID, in the same form as the
                    // "General" and "Medical" keys.
                    App.mp.CallServerFunctionRetryOff(this, "WindowsCEClientImageFile?nID=" + szClientRows[cbClients.SelectedIndex][1], this.HandleImage, this.HandleFail2, true, "Image"+ szClientRows[cbClients.SelectedIndex][1], m_bOffline);



                }
            }




         

            return true;
        }

        public bool HandleGeneral(string szIn)
        {

            if (szIn == null)
            {
                return true;
            }
            else
            {
                lblNotes.Text = "";


                string[][] szGeneralRows = App.mp.getReturnedRows(szIn);

                FormattedString fs = new FormattedString();

                foreach (string[] szRow in szGeneralRows)
                {
                    if (szRow[0].Trim() != "")
                    {
                        Span sp = new Span();
                        // Matches by substring anywhere in the row, so a line such as "Contact 1 :
                        // Smith" is drawn bold.
                        if ((szRow[0].IndexOf("Room :") != -1) || (szRow[0].IndexOf("Contact 1 :") != -1) || (szRow[0].IndexOf("Contact 2 :") != -1) || (szRow[0].IndexOf("Contact 3 :") != -1) || (szRow[0].IndexOf("Doctor :") != -1))
                        {
                            sp.FontAttributes = FontAttributes.Bold;
                            sp.FontSize = 16;
                        }
                        else
                        {
                            sp.FontAttributes = FontAttributes.None;
                            sp.FontSize = 12;
                        }
                        sp.Text = szRow[0] + "\r\n";

                        fs.Spans.Add(sp);
                    }


                }

                lblNotes.FormattedText = fs;
            }

       


            // The next link in the chain: once general notes are shown, the medical notes for the
            // same selected client are requested.
            if ((szClientRows != null) && (szClientRows.Length > 0))
            {
                if (cbClients.SelectedIndex >= 0)
                {
                    App.mp.CallServerFunctionRetryOff(this, "WindowsCEMedical?nID=" + szClientRows[cbClients.SelectedIndex][1], this.HandleMedical, this.HandleFail, true, "Medical" + szClientRows[cbClients.SelectedIndex][1], m_bOffline);
               

                }
            }

            return true;

        }


        /// <summary>
        /// Starts the detail chain for the new selection. The ID is also saved under "Client" so
        /// HandleReturn can reselect it on a later load.
        /// </summary>
        private void cbClients_SelectedIndexChanged(object sender, EventArgs e)
        {

            
            if ((szClientRows != null) && (szClientRows.Length > 0))
            {
                if (cbClients.SelectedIndex >= 0)
                {
                    App.mp.CallServerFunctionRetryOff(this, "WindowsCEGeneral?nID=" + szClientRows[cbClients.SelectedIndex][1], this.HandleGeneral, this.HandleFail, true, "General" + szClientRows[cbClients.SelectedIndex][1], m_bOffline);


                    Application.Current.Properties["Client"] = szClientRows[cbClients.SelectedIndex][1];
                }
            }
             
       
        }

       

        /// <summary>
        /// Builds a quoted, comma-separated area list. Areas A and B give "'" then "'A','" then
        /// "'A','B','", and trimming the last two characters leaves "'A','B'". With no areas the
        /// string stays "'" and is sent as it is.
        /// </summary>
        public bool Refresh()
        {


            string szAreas = "'";
            foreach (string m in App.mp.selectedAreas)
            {
                szAreas += m + "','";
            }
            if (szAreas.Length > 2)
            {
                szAreas = szAreas.Substring(0, szAreas.Length - 2);
            }


            App.mp.CallServerFunctionRetryOff(this, "AndroidDataInArea?szAreas=" + szAreas, this.HandleReturn, this.HandleFail, true, "Clients", m_bOffline);

          

            return true;
        }

        /// <summary>
        /// Turns the returned JSON template into objects and opens ClientEdit for a new record with
        /// "0" IDs. Refresh is passed so the list can be reloaded.
        /// </summary>
        public bool HandleAdd(string szIn)
        {
            if (szIn != null)
            {
                _JSonObjects jsoObjects = JsonConvert.DeserializeObject<_JSonObjects>(szIn);

                Navigation.PushAsync(new ClientEdit(jsoObjects, "0", "0", m_bOffline, Refresh, "clients", "Main - New Service User", false));
            }

            return true;
        }

        private void Add_Tapped(object sender, EventArgs e)
        {
            // Add first fetches the blank client template; the edit page opens only when HandleAdd
            // receives a non-null response.
            App.mp.CallServerFunctionRetryOff(this, "GetDataTemplate?szType=clients&former=0&DID=0&userID=1", this.HandleAdd, HandleFail, true, "", m_bOffline);
        }

        private void Edit_Tapped(object sender, EventArgs e)
        {
            // Edit passes this page, the selected ID and the picker text to the edit page. Nothing
            // happens when no valid row is selected.
            if ((szClientRows != null) && (cbClients.SelectedIndex >= 0) && (cbClients.SelectedIndex < szClientRows.Length))
            {
                Navigation.PushAsync(new clienteditpage(szClientRows[cbClients.SelectedIndex][1], m_bOffline, this, szClientRows[cbClients.SelectedIndex][0]));
            }
        }

     
    }
}
