/*
 * Collects the comments for a risk assessment record and sends the record to the server. The
 * constructor stores the caller's identifiers and item arrays, fills the comment box from the
 * first client row, then sets the button colours. Saving takes the item data and comments from
 * RiskAssessments.GetItems, encrypts the query values and sends them through
 * App.mp.CallServerFunctionRetryOff. The reply comes back through HandleSave, or through
 * HandleSendFail if sending fails. HandleSendFail stores the failed request and closes the page;
 * HandleSave closes it only when the server replies OK.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RiskAssessmentComments : ContentPage
    {
        bool m_bOffline;
        string m_szSite = "";
        string m_szID = "";
        int m_risk;  
        int m_nEvalID;
        string m_szProblem = "";
        string[][] m_szAssessmentItems;
        string[][] m_szClientItems;

        public RiskAssessmentComments(string szID,string szSite,bool bOffline,int risk,int nEvalID,string[][] szClientItems, string[][] szAssessmentItems,string szProblem)
        {
            InitializeComponent();

            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
            m_risk = risk;
            m_nEvalID = nEvalID;
            m_szProblem = szProblem;
            m_szAssessmentItems = szAssessmentItems;
            m_szClientItems = szClientItems;

            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            // Both checks stop an empty array, or a first row with fewer than four fields, from
            // throwing; a row of length 3 leaves the box as the XAML set it.
            if(m_szClientItems.Length > 0 && m_szClientItems[0].Length > 3)
            {
                tbComments.Text = m_szClientItems[0][3];
            }
            BrandPage();
        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnAssessment.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnAssessment.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);


            // A risk value of 1 hides the assessment button; with no assessment items the button
            // stays visible but disabled.
            if(m_risk == 1)
            {
                btnAssessment.IsVisible = false;
            }
            if(m_szAssessmentItems == null || m_szAssessmentItems.Length == 0)
            {
                btnAssessment.IsEnabled = false;
            }

        }

        private void btnBack_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            
            return true;
        }
        public bool HandleSendFail(FailData fd)
        {
            // The failed request is added to the shared list and written out before the alert, so
            // it can be sent again later from the home page.
            App.fds.Add(fd);
            App.mp.SaveFailData();

            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);

            Navigation.PopAsync();
            

            return true;
        }

        public bool HandleSave(string szIn)
        {
            // The length check stops Substring throwing on short replies: "OK:5" counts as saved,
            // while "O" or "ERR" leaves the page open so the user can try again.
            if(szIn.Length >= 2 && szIn.Substring(0,2) == "OK")
            {
                DisplayAlert("Review", "Record Saved Successfully", "OK");
                Navigation.PopAsync();
            }
            else
            {
                DisplayAlert("Review", "Record Not Saved - Please try again", "OK");
            }
            return true;
        }
        private void btnSave_Clicked(object sender, EventArgs e)
        {
            string szComments="";
            // GetItems fills szComments through ref and returns the item data; both are sent
            // below.
            string szData = RiskAssessments.GetItems(ref szComments);


            // The ID and the evaluation number are sent as they are, while every other value goes
            // through App.Encrypt first.
            App.mp.CallServerFunctionRetryOff(this, "AndroidRASave?nID=" + m_szID + "&CardName="+App.Encrypt(m_szProblem)+"&CardRef="+m_nEvalID.ToString()+"&StaffName="+ App.Encrypt(App.mp.m_szLastUser)+"&Date="+ App.Encrypt(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")) + "&Items=" + App.Encrypt(szData)+"&Comment="+App.Encrypt(szComments), new System.Func<string, bool>(HandleSave), new System.Func<FailData, bool>(HandleSendFail), true, "SavedRecord", m_bOffline);
        }

        public string GetComments()
        {
            return tbComments.Text;
        }

        private void btnAssessment_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new AssessmentText(m_szAssessmentItems));
        }
    }
}
