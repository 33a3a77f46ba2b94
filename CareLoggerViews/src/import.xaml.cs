/*
 * Imports customer settings by customer ID. Entering an ID, or tapping save, starts
 * CallServerFunctionRetry, which posts the ID to a registration service behind a wait popup and
 * cuts the payload out of the reply. That payload goes to HandleReturn, or HandleFail is called on
 * any error. HandleReturn parses the first row and passes it to ForceSettings. ForceSettings
 * writes each value both to the shared App.mp object and to Application.Current.Properties, then
 * rebrands the open pages.
 */
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Net;
using System.IO;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Services;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class import 
    {

        /// <summary>
        /// The constructor brands the page from App.mp's current values before any import, so the
        /// buttons show the existing colours.
        /// </summary>
        public import()
        {
            InitializeComponent();

            BrandPage();

            // Without a back button, the page is left only through Cancel_Tapped or the PopAsync
            // that follows a finished lookup.
            NavigationPage.SetHasBackButton(this, false); 

            // Pressing return in the ID box runs the same lookup as the save button.
            tbID.Completed += (sender, e) =>
            {
                
                // The box stays disabled until HandleFail re-enables it. A successful lookup pops
                // the page, so the box is not re-enabled then.
                tbID.IsEnabled = false;

                String szID = "";

                if(tbID.Text != null)
                    szID = tbID.Text.Trim();

                // The call is async void and is not awaited, so the handler returns at once while
                // the request runs on.
                CallServerFunctionRetry(this, szID);
                
            };

        }
        public void BrandPage()
        {
            lblCompany.Text = App.mp.m_szName;

            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }
        /// <summary>
        /// Unlike the Completed handler, this does not disable tbID first.
        /// </summary>
        void Save_Tapped(object sender, EventArgs e)
        {
            String szID = "";

            if (tbID.Text != null)
                szID = tbID.Text.Trim();

            CallServerFunctionRetry(this, szID);
        }
        void Cancel_Tapped(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }
        /// <summary>
        /// This runs for every failure path in CallServerFunctionRetry. It re-enables the ID box so
        /// another ID can be tried, and it leaves the page open.
        /// </summary>
        public bool HandleFail()
        {
            DisplayAlert("Communications Problem", "Customer server not found", "Close");
            tbID.IsEnabled = true;

            return true;
        }

        public bool HandleReturn(String szIn )
        {

            if (szIn != null)
            {
                // The appended delimiter restores the terminator that CallServerFunctionRetry
                // stripped off, so getReturnedRows sees a complete record.
                String[][] lines = App.mp.getReturnedRows(szIn + ";;;");
                // An empty payload is treated as an unknown ID even if getReturnedRows returns a
                // row.
                if (lines.Length > 0 && szIn != "")
                {
                    // Only these columns of the first row are used: 0, 1, 2, 4, 5, 6, 10, 12, 13,
                    // 14, 15, 22, 23 and 36, in that order. The row must have at least 37 fields.
                    ForceSettings(lines[0][0], lines[0][1], lines[0][2], lines[0][4], lines[0][5], lines[0][6], lines[0][10], lines[0][12], lines[0][13],
                        lines[0][14], lines[0][15], lines[0][22], lines[0][23], lines[0][36]);
                    // The token is created only after ForceSettings has stored the new server and
                    // project.
                    App.mp.CreateToken();
                    DisplayAlert("Customer ID", "Customer settings imported successfully", "Close");

                }
                else
                    DisplayAlert("Customer ID", "This customer ID is not recognised", "Close");


            }
            // The page is popped whether or not the ID was recognised.
            Navigation.PopAsync();

            return true;
        }

        public void ForceSettings(String szIP, String szProject, String szTimeout, 
            String szName, String szColour, String szImage, String szPIN, String incolour, String outcolour, String frontimage, String fronttext,
            String TextColour, String CLIncidents, String Product)
        {
            // Each setting is written twice. App.mp holds the live value, and
            // Application.Current.Properties holds the copy kept by the application.
            App.mp.m_szServer = szIP;
            App.mp.m_nProject = App.mp.Int32Parse(szProject);
            App.mp.m_nTimeOut = App.mp.Int32Parse(szTimeout);

            // Project and timeout are stored as the raw strings, while App.mp gets them parsed
            // through Int32Parse.
            Application.Current.Properties["IPAddress"]=App.mp.m_szServer;
            Application.Current.Properties["Project"] =  szProject;
            Application.Current.Properties["TimeOut"] =  szTimeout;

            // An empty name, colour or text colour is replaced by a fixed default, so BrandPage
            // always gets a value for Color.FromHex.
            if (szName == "")
                szName = "sytaVan Ltd";

            App.mp.m_szName = szName;
            Application.Current.Properties["Name"] =  szName;

            if (szColour == "")
                szColour = "#003573";

            App.mp.m_szColour = szColour;

            Application.Current.Properties["Colour"]=  szColour;

            App.mp.m_szImage = szImage;
            Application.Current.Properties["Image"] = szImage;

            // An empty PIN leaves the previously stored PIN in place, while every other field is
            // overwritten even when empty.
            if (szPIN.Length > 0)
            {
                App.mp.m_szPIN = szPIN;
                Application.Current.Properties["PIN"] = szPIN;
            }

            Application.Current.Properties["InColour"] = incolour;
            App.mp.m_szincolour = incolour;
            Application.Current.Properties["OutColour"] = outcolour;
            App.mp.m_szoutcolour = outcolour;
            Application.Current.Properties["FrontImage"] = frontimage;
            App.mp.m_szfrontimage = frontimage;
            Application.Current.Properties["FrontText"] = fronttext;
            App.mp.m_szfronttext = fronttext;
            if (TextColour == "")
                TextColour = "#ffffff";
            Application.Current.Properties["TextColour"] = TextColour;
            App.mp.m_szTextColour = TextColour;

            Application.Current.Properties["CLIncidents"] = CLIncidents;
            // CLIncidents follows the same pattern as project: the string goes to Properties and
            // the parsed integer goes to App.mp.
            App.mp.m_nCLIncidents = App.mp.Int32Parse(CLIncidents);

            Application.Current.Properties["Product"] = Product;
            App.mp.m_szProductType = Product;


            // The rebranding runs after all assignments because each page reads the values back
            // from App.mp.
            AboutPage.ap.BrandPage();

            BrandPage();

            App.ip.BrandPage();

            MainPageCS.mpc.ResetPage();
  
        }



        /// <summary>
        /// The null check lets callers pass a null page, which also skips the wait popup.
        /// </summary>
        private async Task PopAllPopupAsync(Page pg)
        {
            if (pg != null)
                await pg.Navigation.PopAllPopupAsync(true);
        }
        /// <summary>
        /// The wait popup is pushed here, and every exit path below pops all popups again. The
        /// popping is wrapped in an empty catch so that a popup error cannot escape this async void
        /// method.
        /// </summary>
        public async void CallServerFunctionRetry(Page pg, String szCode)
        {
            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;



            if (pg != null)
                await pg.Navigation.PushPopupAsync(new WaitPopup(), true);


            try
            {
                String szURL = "http://ftp1.sytavan.example/RegistrationService/Customer.asmx/GetTabletSetupEx?ID=" + szCode;

                // The query string is split off and sent as the POST body. For "a/b?ID=7",
                // szPostURL is "a/b" and szParams is "ID=7".
                int nSep = szURL.IndexOf('?');
                String szPostURL = szURL;
                String szParams = "";
                if (nSep != -1)
                {
                    //then separate the parameters out
                    szPostURL = szURL.Substring(0, nSep);
                    szParams = szURL.Substring(nSep + 1, szURL.Length - nSep - 1);
                }




                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(szPostURL);

                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";

                // Create POST data and convert it to a byte array.

                Byte[] byteArray = App.mp.StringToAscii(szParams);

                Stream os = null;
                try
                { // send the Post
                    // A WebException while opening or writing the request stream ends the call
                    // through HandleFail. Other exceptions fall to the outer catch.
                    os = await request.GetRequestStreamAsync();

                    // Write the data to the request stream.
                    if (byteArray.Length > 0)
                        os.Write(byteArray, 0, byteArray.Length);  //Push it out there

                }
                catch (WebException)
                {
                    HandleFail();

                    try
                    {
                        if (pg != null)
                            await PopAllPopupAsync(pg);
                    }
                    catch
                    {

                    }
                    return;
                }
                finally
                {
                    if (os != null)
                        os.Dispose();
                }

                // Get the response.
                response = await request.GetResponseAsync();

                // Get the response stream.
                dataStream = response.GetResponseStream();

                // Open the stream using a StreamReader for easy access.
                reader = new StreamReader(dataStream);

                // Read the content.
                String responseFromServer = reader.ReadToEnd();

                String szReturn = "";

                // The payload lies between the first two ";;;" markers. For "xx;;;a,b;;;yy",
                // nStart is 2 and nEnd is 8, so the substring at 5 with length 3 gives "a,b".
                int nStart = responseFromServer.IndexOf(";;;", 0);


                if (nStart != -1)
                {
                    int nEnd = responseFromServer.IndexOf(";;;", nStart + 3);
                    if (nEnd != -1)
                        szReturn = responseFromServer.Substring(nStart + 3, nEnd - nStart - 3);


                    else
                    {
                        // With only an opening marker, szReturn is still empty, so HandleReturn
                        // reports an unrecognised ID instead of a server failure.
                        HandleReturn(szReturn);


                        if (dataStream != null)
                            dataStream.Dispose();
                        if (reader != null)
                            reader.Dispose();
                        if (response != null)
                            response.Dispose();

                        try
                        {

                            if (pg != null)
                                await PopAllPopupAsync(pg);
                        }
                        catch
                        {

                        }
                        return;
                    }
                }
                else
                {
                    // A reply with no marker at all counts as a communications failure.
                    if (dataStream != null)
                        dataStream.Dispose();
                    if (reader != null)
                        reader.Dispose();
                    if (response != null)
                        response.Dispose();

                    HandleFail();
                    try
                    {
                        if (pg != null)
                            await PopAllPopupAsync(pg);
                    }
                    catch
                    {

                    }
                    return;
                }

                // This is the normal path, reached only when both markers were found.
                HandleReturn(szReturn);


                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();

                try
                {
                    if (pg != null)
                        await PopAllPopupAsync(pg);
                }
                catch
                {

                }
                return;
            }
            catch (Exception)
            {
                // Clean up the streams and the response.
                if (dataStream != null)
                    dataStream.Dispose();
                if (reader != null)
                    reader.Dispose();
                if (response != null)
                    response.Dispose();

                // Any exception from the response or the reading ends here. The disposals above
                // are null-checked because the failure may occur before these objects exist.
                HandleFail();

                try
                {
                    if (pg != null)
                        await PopAllPopupAsync(pg);
                }
                catch
                {

                }
                return;
            }

        }
    }
}
