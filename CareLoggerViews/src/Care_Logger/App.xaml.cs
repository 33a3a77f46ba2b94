/*
 * Restores settings, selected areas and a queue of unsent server calls from the application
 * Properties store, then shows the main page. CallServerFunctionRetryOff posts a form request and
 * takes the result between ;;; markers. It can decrypt that result and cache it for offline use,
 * and it reports through a string success callback or a FailData failure callback. HandleSendFail
 * queues failed calls, and SendFailData replays the queue one call at a time: HandleClock advances
 * it on each success and HandleClockFail stops it. Encrypt and Decrypt convert between text and
 * uppercase hex of AES-encrypted bytes, and getReturnedRows splits delimited replies into a table.
 */
using Rg.Plugins.Popup.Pages;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Care_Logger.Views;
using System.Threading.Tasks;

using Xamarin.Essentials;

using System.Net.Http;
using System.IO;
using System.Net;
using PCLCrypto;
using System;
using Rg.Plugins.Popup.Extensions;
using Plugin.Media.Abstractions;

namespace Care_Logger
{
    public partial class App : Application
    {
        public static main ip;
        /// <summary>
        /// Read from the Ver property; CallServerFunctionRetryOff parses it as a number and
        /// compares it against 1017.
        /// </summary>
        public static string m_szServiceVer = "";
        public static string m_szCustomer = "";
        /// <summary>
        /// Queue of server calls that failed to send, oldest first; the head is the one being
        /// retried, and SaveFailData mirrors the whole list into the FailData property after each
        /// change.
        /// </summary>
        public static List<FailData> fds;
        // True while the stored records are being sent, one after another.
        bool m_bSending = false;
        public static List<string> szAreaRows;       
        /// <summary>
        /// Sent with the project number when the service version is above 1017; nothing in this
        /// class assigns it, so it stays 0 unless set elsewhere.
        /// </summary>
        public int m_nLoginID;
        public int m_nCLIncidents;

        /// <summary>
        /// Callback stored by PassFunction and run by CreateToken; while it is null CreateToken
        /// does nothing.
        /// </summary>
        private System.Func<string, bool> m_HandleOutput;

        public string m_szName = "sytaVan Ltd";
        public string m_szImage = "";
        public string m_szServer = "";
        public string m_szLastUser = "";
        public string m_szID = "2.52";
        public int m_nProject = 1;
        public string m_szUnit = "0";
        public int m_nTimeOut = 300;
        public string m_szPIN = "0000";
        /// <summary>
        /// Filled by the constructor from the Areas property, in stored order, with empty entries
        /// skipped.
        /// </summary>
        public List<string> selectedAreas = new List<string>();
        public string szLogID = "0";
        public string m_szColour = "#003573";
        public string m_szincolour = "";
        public string m_szoutcolour = "";
        public string m_szfrontimage = "";
        public string m_szfronttext = "";
        public string m_szTextColour = "#ffffff";
        public string m_szLicenceID = "0";
        public string m_szProductType = "Care Log";
        /// <summary>
        /// Order matters here: fds must exist before LoadFailData fills it, and mp must point at
        /// this instance before the numeric settings are parsed through mp.Int32Parse.
        /// </summary>
        public App()
        {
            InitializeComponent();
            fds = new List<FailData>();
            // Published as App.mp before the settings are read, because the parsing below and the
            // server-call code reach this instance through mp.
            mp = this;
            // Each setting is optional: a missing key keeps the field's initial value, and a
            // stored value that is not a string is read as null by the as cast.
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Ver"))
            {
                m_szServiceVer = Xamarin.Forms.Application.Current.Properties["Ver"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Areas"))
            {
                // Areas is a list of names each ended by ;;;, e.g. A;;;;;;B;;; yields A and B: the
                // empty segment between the two adjacent markers is dropped, as is any text after
                // the final marker.
                string szTemp = Xamarin.Forms.Application.Current.Properties["Areas"] as string;
                int nS = 0;
                int nL = 0;
                while ((nL = szTemp.IndexOf(";;;", nS)) != -1)
                {
                    if (szTemp.Substring(nS, nL - nS) != null && szTemp.Substring(nS, nL - nS) !="")
                        selectedAreas.Add(szTemp.Substring(nS, nL - nS));
                    nS = nL + 3;
                }
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("IPAddress"))
            {
                m_szServer = Xamarin.Forms.Application.Current.Properties["IPAddress"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("User"))
            {
                m_szLastUser = Xamarin.Forms.Application.Current.Properties["User"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Project"))
            {
                // Numeric settings go through Int32Parse, so a null or non-numeric stored value
                // becomes 0 rather than throwing.
                m_nProject = mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["Project"] as string);
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Unit"))
            {
                m_szUnit = Xamarin.Forms.Application.Current.Properties["Unit"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TimeOut"))
            {
                m_nTimeOut = mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["TimeOut"] as string);
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("PIN"))
            {
                m_szPIN = Xamarin.Forms.Application.Current.Properties["PIN"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Name"))
            {
                m_szName = Xamarin.Forms.Application.Current.Properties["Name"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Colour"))
            {
                m_szColour = Xamarin.Forms.Application.Current.Properties["Colour"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Image"))
            {
                m_szImage = Xamarin.Forms.Application.Current.Properties["Image"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("InColour"))
            {
                m_szincolour = Xamarin.Forms.Application.Current.Properties["InColour"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("OutColour"))
            {
                m_szoutcolour = Xamarin.Forms.Application.Current.Properties["OutColour"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("FrontImage"))
            {
                m_szfrontimage = Xamarin.Forms.Application.Current.Properties["FrontImage"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("FrontText"))
            {
                m_szfronttext = Xamarin.Forms.Application.Current.Properties["FrontText"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("TextColour"))
            {
                m_szTextColour = Xamarin.Forms.Application.Current.Properties["TextColour"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("LicenceID"))
            {
                m_szLicenceID = Xamarin.Forms.Application.Current.Properties["LicenceID"] as string;
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("CLIncidents"))
            {
                m_nCLIncidents = mp.Int32Parse(Xamarin.Forms.Application.Current.Properties["CLIncidents"] as string);
            }
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("Product"))
            {
                m_szProductType = Xamarin.Forms.Application.Current.Properties["Product"] as string;
            }

            // LoadFailData runs before SetMainPage, so the queue is already restored when the main
            // page is created.
            LoadFailData();
            SetMainPage();
        }

        /// <summary>
        /// Stores the callback CreateToken will run; a later call replaces the earlier one.
        /// </summary>
        public void PassFunction(System.Func<string, bool> HandleOutput)
        {
            m_HandleOutput = HandleOutput;
        }
        /// <summary>
        /// Runs the stored callback with m_szName, which is the Name setting or its initial value;
        /// the callback's bool result is ignored.
        /// </summary>
        public void CreateToken()
        {
            if (m_HandleOutput != null)
            {
                m_HandleOutput.Invoke(m_szName);
            }
        }

        /// <summary>
        /// Replaces the whole main page with a fresh MainPageCS; being static, it works through
        /// Application.Current rather than an App instance.
        /// </summary>
        public static void SetMainPage()
        {
            Application.Current.MainPage = new MainPageCS();
            Application.Current.MainPage.HeightRequest = 10000;
            main.ip.WriteMessage(0);
        }

        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
        /// <summary>
        /// Returns 0 for null, empty, non-numeric or out-of-range text, since every exception from
        /// Int32.Parse is caught; callers cannot tell a stored 0 from a bad value.
        /// </summary>
        public int Int32Parse(string szIn)
        {
            try
            {
                return Int32.Parse(szIn);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Success callback for replaying the queue. It takes the call that just succeeded to be
        /// fds[0], removes and persists that, then starts the next one with itself and
        /// HandleClockFail as callbacks, so the queue drains one request at a time; when it
        /// empties, m_bSending is cleared. Calling it with an empty queue throws from RemoveAt.
        /// </summary>
        public bool HandleClock(string szIn)
        {
            fds.RemoveAt(0);
            SaveFailData();
            if (fds.Count > 0)
            {
                FailData fd = fds[0];
                // Replies are decrypted for every queued call except those whose function text
                // starts with AddIncidentEx.
                CallServerFunctionRetry(null, fd.function, HandleClock, HandleClockFail, !fd.function.StartsWith("AddIncidentEx"));
            }
            else
                m_bSending = false;
            main.ip.WriteMessage(0);
            return true;
        }

        /// <summary>
        /// Failure callback for replaying: the failed record stays at the head of fds, so the next
        /// SendFailData retries it first, and clearing m_bSending lets that call start.
        /// </summary>
        public bool HandleClockFail(FailData fd)
        {
            m_bSending = false;
            main.ip.WriteMessage(0);
            main.ip.DisplayAlert("Upload failed", "The upload of the record has not succeeded at this time.", "Close");
            return true;
        }

        /// <summary>
        /// Starts replaying unless the queue is empty or a replay is already running, so two calls
        /// in a row cannot send the same head record twice at once. It always returns true;
        /// progress is reported through HandleClock and HandleClockFail.
        /// </summary>
        public bool SendFailData()
        {
            if (fds.Count > 0 && !m_bSending)
            {
                m_bSending = true;
                FailData fd = fds[0];
                // Same decryption rule as in HandleClock.
                CallServerFunctionRetry(null, fd.function, HandleClock, HandleClockFail, !fd.function.StartsWith("AddIncidentEx"));
            }
            return true;
        }

        /// <summary>
        /// Stores each queued function text followed by +++, e.g. records F1 and F2 become
        /// F1+++F2+++, and an empty queue stores an empty string. Only function is kept, not error,
        /// and a function text that itself contains +++ would come back as two records.
        /// </summary>
        public void SaveFailData()
        {
            string szAll = "";
            foreach (FailData fd in fds)
            {
                szAll += fd.function + "+++";
            }
            Xamarin.Forms.Application.Current.Properties["FailData"] = szAll;
        }

        /// <summary>
        /// Failure callback callers can pass to the server-call methods: it appends the failed call
        /// to the queue and persists it so SendFailData can replay it later.
        /// </summary>
        public bool HandleSendFail(FailData fd)
        {
            fds.Add(fd);
            mp.SaveFailData();
            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            return true;
        }

        /// <summary>
        /// Rebuilds fds from the FailData property by splitting on +++; each complete segment
        /// becomes a record with an empty error, and text after the last +++ is ignored. Without
        /// the key, the queue is left as it is.
        /// </summary>
        public void LoadFailData()
        {
            if (Xamarin.Forms.Application.Current.Properties.ContainsKey("FailData"))
            {
                string szTemp = Xamarin.Forms.Application.Current.Properties["FailData"] as string;
                int nS = 0;
                int nL = 0;
                fds.Clear();
                while ((nL = szTemp.IndexOf("+++", nS)) != -1)
                {
                    string szFunction = szTemp.Substring(nS, nL - nS);
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fds.Add(fd);
                    nS = nL + 3;
                }
            }
        }
        // ---------------------- encrypt / decrypt -----------------------------
        static byte[] decryptDataBuffer(byte[] derivedKeyBuffer, byte[] stringToDecrypt, SymmetricAlgorithm algNameString, int keysize, byte[] ivBuffer)
        {
            // Returns null when any step throws, for example on input that is not a whole number
            // of AES blocks or a key of unsupported length; Decrypt turns that null into an empty
            // string.
            byte[] decryptedBuffer = null;
            try
            {
                byte[] encryptedDataBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(stringToDecrypt);
                var provider = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);
                var symetricKey = provider.CreateSymmetricKey(derivedKeyBuffer);
                decryptedBuffer = PCLCrypto.WinRTCrypto.CryptographicEngine.Decrypt(symetricKey, encryptedDataBuffer);
                
            }
            catch (System.Exception)
            {
            }
            return decryptedBuffer;
        }

        /// <summary>
        /// Hex-decodes szInput, decrypts it with the same key and algorithm as Encrypt, and reads
        /// the bytes as UTF-8. It returns an empty string when decryption fails, and the zero bytes
        /// Encrypt pads with come back as trailing NUL characters.
        /// </summary>
        public string Decrypt(string szInput)
        {
            var alg = SymmetricAlgorithm.AesEcb;
            string keyString = "REPLACE_WITH_32_CHAR_SECRET_KEY_";
            int nI;
            // szInput contains the hex characters of an encrypted text string
            byte[] bInBytes = new byte[szInput.Length / 2];
            // Two hex characters make one byte, e.g. 4F gives 4*16+15 = 79; an odd final character
            // is ignored. Only uppercase A-F and digits are recognised, matching Encrypt's X2
            // output.
            for (nI = 0; nI < szInput.Length / 2; nI++)
            {
                uint nC1 = szInput[(nI * 2)];
                uint nC2 = szInput[(nI * 2) + 1];
                uint nC = 0;
                if (nC1 >= 'A' && nC1 <= 'F')
                {
                    nC = (nC1 - 'A' + 10) * 16;
                }
                else if (nC1 >= '0' && nC1 <= '9')
                {
                    nC = (nC1 - '0') * 16;
                }
                else
                {
                    // An unrecognised high character contributes 0, but the low character still
                    // counts.
                    nC = 0;
                }
                if (nC2 >= 'A' && nC2 <= 'F')
                {
                    nC += nC2 - 'A' + 10;
                }
                else if (nC2 >= '0' && nC2 <= '9')
                {
                    nC += nC2 - '0';
                }
                else
                {
                    // An unrecognised low character zeroes the whole byte, including the high
                    // nibble already added.
                    nC = 0;
                }
                bInBytes[nI] = (byte)nC;
            }
            // The key is the UTF-8 bytes of keyString, which must equal the string used in Encrypt
            // for a round trip to work.
            byte[] keyBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(keyString, System.Text.Encoding.UTF8);
            byte[] ivBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8); // IV
            byte[] decryptedData = decryptDataBuffer(keyBuffer, bInBytes, alg, keyBuffer.Length, ivBuffer);
            if (decryptedData == null)
            {
                return "";
            }
            return PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertBinaryToString(System.Text.Encoding.UTF8, decryptedData);
        }

        /// <summary>
        /// Returns null if any step throws, for instance when the input is not a whole number of
        /// AES blocks; Encrypt's own padding keeps its input to whole blocks.
        /// </summary>
        static byte[] encryptDataBuffer(byte[] derivedKeyBuffer, byte[] bufferToEncrypt, SymmetricAlgorithm algNameString, int keysize, byte[] ivBuffer)
        {
            byte[] encryptedBuffer = null;
            try
            {
                var provider = PCLCrypto.WinRTCrypto.SymmetricKeyAlgorithmProvider.OpenAlgorithm(algNameString);
                var symetricKey = provider.CreateSymmetricKey(derivedKeyBuffer);

                byte[] dataBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.CreateFromByteArray(bufferToEncrypt);
                byte[] encryptedData = PCLCrypto.WinRTCrypto.CryptographicEngine.Encrypt(symetricKey, dataBuffer);
                PCLCrypto.WinRTCrypto.CryptographicBuffer.CopyToByteArray(encryptedData, out encryptedBuffer);
            }
            catch (System.Exception)
            {
            }
            return encryptedBuffer;
        }

        /// <summary>
        /// Turns text into uppercase hex ciphertext that Decrypt reverses: each character is
        /// reduced to its low byte, the bytes are zero-padded and encrypted, and each output byte
        /// is written as two hex digits. Any failure, including a null buffer from
        /// encryptDataBuffer, ends in the catch and yields an empty string.
        /// </summary>
        public static string Encrypt(string Data)
        {
            string encResult = "";
            try
            {
                if (Data == null)
                {
                    Data = "";
                }
                // convert string to an array of ASCII bytes
                int nL = Data.Length / 32 * 32 + 32;
                int nI;
                // The buffer length is the text length rounded down to a multiple of 32 plus 32,
                // so there is always padding: 0 or 31 characters give 32 bytes, 32 give 64, and a
                // 5-character string becomes 32 bytes and then 64 hex characters.
                byte[] asciiData = new byte[nL];
                for (nI = 0; nI < Data.Length; nI++)
                {
                    // Characters above 255 keep only their low byte, so such text does not
                    // round-trip.
                    uint nChar = Data[nI];
                    asciiData[nI] = (byte)nChar;
                }
                for (nI = Data.Length; nI < nL; nI++)
                {
                    asciiData[nI] = (byte)(0);
                }
                var alg = SymmetricAlgorithm.AesEcb;
                string keyString = "REPLACE_WITH_32_CHAR_SECRET_KEY_";
                byte[] keyBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary(keyString, System.Text.Encoding.UTF8);
                byte[] ivBuffer = PCLCrypto.WinRTCrypto.CryptographicBuffer.ConvertStringToBinary("", System.Text.Encoding.UTF8); // IV
                var encryptedBuffer = encryptDataBuffer(keyBuffer, asciiData, alg, keyBuffer.Length, ivBuffer);
                // convert the encrypted data to hex characters
                byte[] chrray = new byte[encryptedBuffer.Length * 2];
                for (nI = 0; nI < encryptedBuffer.Length; nI++)
                {
                    Int32 nInt = (Int32)encryptedBuffer[nI];
                    // X2 gives two uppercase digits, e.g. 10 becomes 0A, which is the form Decrypt
                    // parses.
                    string szTemp = nInt.ToString("X2");
                    chrray[nI * 2] = (byte)szTemp[0];
                    chrray[((nI * 2) + 1)] = (byte)szTemp[1];
                }
                encResult = System.Text.Encoding.ASCII.GetString(chrray);
            }
            catch (System.Exception)
            {
            }
            return encResult;
        }

        // ---------------- end of encrypt / decrypt ------------------------

        public byte[] StringToAscii(string s)
        {
            // One byte per char, with anything above 0x7F turned into ?, so the POST body is plain
            // ASCII of the same length as the string.
            byte[] retval = new byte[s.Length];
            for (int ix = 0; ix < s.Length; ++ix)
            {
                char ch = s[ix];
                if (ch <= 0x7f) retval[ix] = (byte)ch;
                else retval[ix] = (byte)'?';
            }
            return retval;
        }

        /// <summary>
        /// Parses a reply of rows each ended by ;;; with cells split by :::. A first pass counts
        /// rows and takes the column count from the first row only, and a second pass fills an
        /// array of that width per row. Example: a:::b;;;c:::d;;; gives [[a,b],[c,d]]. Rows with
        /// fewer cells leave trailing entries null, text after the last ;;; is dropped, a reply
        /// without ;;; gives an empty array, and the first row must have at least as many cells as
        /// any other.
        /// </summary>
        public string[][] getReturnedRows(string szResponse)
        {
            int nL = 0;
            int nS = 0;
            int nRows = 0;
            int nCols = 1;
            string[][] szRows;

            while ((nL = szResponse.IndexOf(";;;", nS)) != -1)
            {
                string szRow = szResponse.Substring(nS, nL - nS);
                if (nRows == 0)
                {
                    int nL1 = 0;
                    int nS1 = 0;
                    while ((nL1 = szRow.IndexOf(":::", nS1)) != -1)
                    {
                        nS1 = nL1 + 3;
                        nCols++;
                    }
                }
                nS = nL + 3;
                nRows++;
            }
            szRows = new string[nRows][];
            nL = 0;
            nS = 0;
            nRows = 0;
            while ((nL = szResponse.IndexOf(";;;", nS)) != -1)
            {
                string szRow = szResponse.Substring(nS, nL - nS);
                int nL1 = 0;
                int nS1 = 0;
                int nThis = 0;
                string[] cells = new string[nCols];
                while ((nL1 = szRow.IndexOf(":::", nS1)) != -1)
                {
                    cells[nThis] = szRow.Substring(nS1, nL1 - nS1);
                    nS1 = nL1 + 3;
                    nThis++;
                }
                string szR = szRow.Substring(nS1, szRow.Length - nS1);
                // When a row has exactly one more ::: than the first row, the cells are already
                // full and this final piece is dropped.
                if (nThis < cells.Length)
                    cells[nThis] = szR;
                if (nRows < szRows.Length)
                    szRows[nRows] = cells;
                nS = nL + 3;
                nRows++;
            }
            return szRows;
        }

        /// <summary>
        /// Online-only form of CallServerFunctionRetryOff: with no SaveName and offline false, the
        /// reply is never cached and the cache is never read.
        /// </summary>
        public void CallServerFunctionRetry(Page pg, string szFunction, System.Func<string, bool> HandleOutput, System.Func<FailData, bool> HandleFail, bool bDecrypt)
        {
            CallServerFunctionRetryOff(pg, szFunction, HandleOutput, HandleFail, bDecrypt, null, false);
        }
        /// <summary>
        /// Removes every popup shown over pg; a null pg means no wait popup was pushed, so there is
        /// nothing to remove.
        /// </summary>
        private async Task PopAllPopupAsync(Page pg)
        {
            if (pg != null)
            {
                await pg.Navigation.PopAllPopupAsync(true);
            }
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or catch its exceptions. Every outcome
        /// is delivered through HandleOutput or HandleFail, possibly after the caller has returned.
        /// When offline is true no request is made and the result comes from the cache written by
        /// earlier online calls.
        /// </summary>
        async public void CallServerFunctionRetryOff(Page pg, string szFunction, System.Func<string, bool> HandleOutput, System.Func<FailData, bool> HandleFail, bool bDecrypt, string SaveName, bool offline = false)
        {
            // In offline mode the name SavedRecord always fails with error Offline mode, which
            // lets a HandleFail such as HandleSendFail queue the record.
            if (offline && SaveName == "SavedRecord")
            {
                FailData fail = new FailData();
                fail.function = szFunction;
                fail.error = "Offline mode";
                HandleFail.Invoke(fail);
                return;
            }
            else if (offline && SaveName !=null)
            {
                // A cached reply is only returned if it was stored while the same m_szLastUser was
                // current; otherwise, or if nothing is cached, the callback gets an empty string.
                // The cached value always goes through Decrypt here, whatever bDecrypt says.
                if (Xamarin.Forms.Application.Current.Properties.ContainsKey(SaveName + "User") && Xamarin.Forms.Application.Current.Properties[SaveName + "User"] as string == mp.m_szLastUser)
                {
                    if (Xamarin.Forms.Application.Current.Properties.ContainsKey(SaveName))
                    {
                        HandleOutput.Invoke(Decrypt(Xamarin.Forms.Application.Current.Properties[SaveName] as string));
                    }
                    else
                        HandleOutput.Invoke("");
                }
                else
                    HandleOutput.Invoke("");

                return;
            }
            else if (offline && SaveName ==null)
            {
                HandleOutput.Invoke("");
                return;
            }
            WebResponse response = null;
            Stream dataStream = null;
            StreamReader reader = null;
            if (pg != null)
            {
                // With a page, a WaitPopup is shown while the call runs, and the exit paths below
                // remove it through PopAllPopupAsync.
                await pg.Navigation.PushPopupAsync(new WaitPopup());
            }
            try
            {
                // A query in szFunction moves into the form body and IncludeProject is appended to
                // the method name, e.g. GetX?nA=5 with project 1 posts nA=5&nProject=1 to
                // .../Service1.asmx/GetXIncludeProject; without a query the body is just
                // nProject=1.
                string tempServer = "http://" + m_szServer + "/GPSService/Service1.asmx/" + szFunction;
                int nPos = tempServer.IndexOf('?');
                string szServer = tempServer;
                string szPost = "";
                string szProject = m_nProject.ToString();
                // Service versions above 1017 also get the login ID, e.g. project 1 and login 42
                // send 1;42; an unparsable version counts as 0.
                if (mp.Int32Parse(m_szServiceVer) > 1017)
                {
                    szProject = m_nProject.ToString() +";"+ m_nLoginID.ToString();
                }
                if (nPos != -1)
                {
                    szServer = tempServer.Substring(0, nPos) + "IncludeProject";
                    szPost = tempServer.Substring(nPos + 1, tempServer.Length - nPos - 1) + "&nProject=" + szProject;
                }
                else
                {
                    szServer = tempServer + "IncludeProject";
                    szPost = "nProject=" + szProject;
                }
                WebRequest request = WebRequest.Create(szServer);

                // Timeout is in milliseconds, so this is five minutes.
                request.Timeout = 300000;
                request.ContentType = "application/x-www-form-urlencoded";
                request.Method = "POST";
                byte[] byteArray = this.StringToAscii(szPost);
                Stream os = null;
                try
                { // send the Post
                    // A WebException while opening or writing the request stream is reported to
                    // HandleFail at once; other exceptions fall through to the outer catch, and
                    // the stream is disposed in finally on both paths.
                    os = await request.GetRequestStreamAsync();
                    if (byteArray.Length != 0)
                    {
                        os.Write(byteArray, 0, byteArray.Length);
                    }
                }
                catch (WebException ex)
                {
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = ex.Message;
                    await PopAllPopupAsync(pg);
                    HandleFail.Invoke(fd);
                    return;
                }
                finally
                {
                    if (os != null)
                    {
                        os.Dispose();
                    }
                }
                // Error status codes make GetResponseAsync throw a WebException, which ends in the
                // outer catch with its message.
                response = await request.GetResponseAsync();
                // Get the stream containing content returned by the server.
                dataStream = response.GetResponseStream();
                reader = new StreamReader(dataStream);
                string responseFromServer = reader.ReadToEnd();
                string operationResult = "";
                // Find the data between the beginning and ending tags for Sync.
                int nS = responseFromServer.IndexOf("Sync;;;", 0);
                if (nS != -1)
                {
                    int nE = responseFromServer.IndexOf(";;;Sync", nS + 7);
                    if (nE != -1)
                    {
                        string szSync = responseFromServer.Substring(nS + 7, nE - nS - 7);
                        nS = 0;
                        nE = -3;
                        // nE starts at -3 so the first search begins at index 0. Example:
                        // X:::A;;;Y:::B;;; stores X under A and Y under B.
                        while ((nS = szSync.IndexOf(":::", nE + 3)) != -1)
                        {
                            string szData = szSync.Substring(nE + 3, nS - nE - 3);
                            nE = szSync.IndexOf(";;;", nS + 3);
                            if (nE != -1)
                            {
                                string szName = szSync.Substring(nS + 3, nE - nS - 3);
                                Xamarin.Forms.Application.Current.Properties[szName] = szData;
                                Xamarin.Forms.Application.Current.Properties[szName + "User"] = mp.m_szLastUser;
                                Xamarin.Forms.Application.Current.Properties[szName + "Time"] = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                            }
                        }
                        reader.Dispose();
                        dataStream.Dispose();
                        response.Dispose();
                        await PopAllPopupAsync(pg);
                        HandleOutput.Invoke("");
                        return;
                    }

                    // A start marker without an end marker is treated as no data.
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = "No return data";
                    await PopAllPopupAsync(pg);
                    HandleFail.Invoke(fd);
                    return;
                }
                // A normal reply carries its result between the first two ;;; markers, e.g.
                // <string>;;;ABCD;;;</string> gives ABCD; fewer than two markers is a failure.
                nS = responseFromServer.IndexOf(";;;", 0);
                if (nS != -1)
                {
                    int nE = responseFromServer.IndexOf(";;;", nS + 3);
                    if (nE != -1)
                    {
                        operationResult = responseFromServer.Substring(nS + 3, nE - nS - 3);
                    }
                    else
                    {
                        if (dataStream != null)
                        {
                            dataStream.Dispose();
                        }
                        if (reader != null)
                        {
                            reader.Dispose();
                        }
                        if (response != null)
                        {
                            response.Dispose();
                        }
                        FailData fd = new FailData();
                        fd.function = szFunction;
                        fd.error = "No return data";
                        await PopAllPopupAsync(pg);
                        HandleFail.Invoke(fd);
                        return;
                    }
                }
                else
                {
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = "No return data";
                    await PopAllPopupAsync(pg);
                    HandleFail.Invoke(fd);
                    return;
                }
                string decryptedDataString = operationResult;
                if (bDecrypt)
                {
                    decryptedDataString = Decrypt(operationResult);
                }
                // The reply is cached as received, before decryption, which is why the offline
                // branch decrypts what it reads.
                if (SaveName != null && offline==false)
                {
                    Xamarin.Forms.Application.Current.Properties[SaveName] = operationResult;
                    Xamarin.Forms.Application.Current.Properties[SaveName + "User"] = mp.m_szLastUser;
                    Xamarin.Forms.Application.Current.Properties[SaveName + "Time"] = System.DateTime.Now.ToString("dd/MM/yyyy HH:mm");
                }
                try
                {
                    // The popup is removed before the callbacks run, and a failure to remove it is
                    // ignored so the result is still delivered.
                    await PopAllPopupAsync(pg);
                }
                catch
                {

                }
                // An empty result, including one where Decrypt failed and returned an empty
                // string, is reported as a failure rather than passed to HandleOutput.
                if (decryptedDataString == "")
                {
                    if (dataStream != null)
                    {
                        dataStream.Dispose();
                    }
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    if (response != null)
                    {
                        response.Dispose();
                    }
                    FailData fd = new FailData();
                    fd.function = szFunction;
                    fd.error = "No data returned";
                    try
                    {
                        await PopAllPopupAsync(pg);
                    }
                    catch
                    {
                    }
                    HandleFail.Invoke(fd);
                    return;
                }
                // HandleOutput runs inside the try, so an exception it throws is caught below and
                // also reported to HandleFail.
                HandleOutput.Invoke(decryptedDataString);
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
                return;
            }
            catch (Exception e)
            {
                // Any other exception, from building the request, reading the reply or a callback,
                // becomes a FailData carrying the exception message.
                if (dataStream != null)
                {
                    dataStream.Dispose();
                }
                if (reader != null)
                {
                    reader.Dispose();
                }
                if (response != null)
                {
                    response.Dispose();
                }
                FailData fd = new FailData();
                fd.function = szFunction;
                fd.error = e.Message;
                try
                {
                    await PopAllPopupAsync(pg);
                }
                catch
                {
                }
                HandleFail.Invoke(fd);
                return;
            }
        }
        /// <summary>
        /// Set to the running App in the constructor and null before that; code here reaches
        /// instance members such as Int32Parse and m_szLastUser through it.
        /// </summary>
        public static App mp = null;
    }

    /// <summary>
    /// A queued or failed server call: function is the full function text with its query, the only
    /// part SaveFailData persists, while error holds the failure message in memory only.
    /// </summary>
    public class FailData
    {
        public string function = "";
        public string error = "";
    }
}
