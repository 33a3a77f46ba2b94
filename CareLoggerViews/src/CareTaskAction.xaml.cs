/*
 * Records the outcome of a care task review. The constructor stores the task, review and alarm
 * identifiers, fills a status picker and a one-to-fourteen postponement picker, and applies the
 * brand colours. Saving sends these values to the server, with HandleSave and HandleSendFail as
 * the callbacks. HandleSave leaves the page only when the reply starts with "OK". HandleSendFail
 * keeps the failed request so it can be sent again from the home page.
 */
using Plugin.Media;
using Plugin.Media.Abstractions;
using Rg.Plugins.Popup.Extensions;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CareTaskAction : ContentPage
    {
        bool m_bOffline;
        string m_szSite = "";
        string m_szID = "";

        string m_szTaskID = "";
        string m_szReviewID = "";
        string m_szAlarmID = "";

        public CareTaskAction(string szID, string szSite, bool bOffline, string szTask, string szTaskID, string szReviewID, string szAlarmID)
        {
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
            m_szTaskID = szTaskID;
            m_szReviewID = szReviewID;
            m_szAlarmID = szAlarmID;

            InitializeComponent();

            NavigationPage.SetHasBackButton(this, false); //Disable back navigation

            // The pickers hold the strings "1" to "14", so an index maps to its value by adding
            // one. For example, index 2 shows "3".
            for (int i = 0; i < 14; i++)
            {
                cbPostponement.Items.Add((i + 1).ToString());
            }

            cbPostponement.SelectedIndex = 0;
            cbStatus.Items.Add("Actioned");
            cbStatus.Items.Add("Outstanding");
            cbStatus.SelectedIndex = 0;

            CareTask.Text = szTask;
            Pad.IsEnabled = false;

            BrandPage();
        }

        public void BrandPage()
        {
            btnSave.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnSave.TextColor = Color.FromHex(App.mp.m_szTextColour);
            btnCancel.BackgroundColor = Color.FromHex(App.mp.m_szColour);
            btnCancel.TextColor = Color.FromHex(App.mp.m_szTextColour);
        }

        public bool HandleFail(FailData fd)
        {
            DisplayAlert("Communications Problem", "Server not found", "Close");
            return true;
        }

        public bool HandleSendFail(FailData fd)
        {
            // The failure is added to the shared list and written to storage before the alert, so
            // the record survives if the app closes.
            App.fds.Add(fd);
            App.mp.SaveFailData();

            main.ip.DisplayAlert("Send Failure", "Record will be saved. When you have a reliable signal press 'Send stored data' on the home page", "OK");
            main.ip.WriteMessage(0);
            Navigation.PopAsync();
            return true;
        }

        public bool HandleSave(string szIn)
        {
            // The length check stops Substring from throwing on a reply shorter than two
            // characters, such as an empty one.
            if (szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
            {
                DisplayAlert("Task", "Record Saved Successfully", "OK");
                // The task list is refreshed before the page is popped, so the saved review shows
                // once this page closes.
                CareTasks.m_ct.Refresh();
                Navigation.PopAsync();
            }
            else
                DisplayAlert("Task", "Record Not Saved - Please try again", "OK");

            return true;    //In all cases this page has done its job
        }


        void btnSave_Clicked(object sender, EventArgs e)
        {
            // The delay is sent as SelectedIndex+1, which matches the number shown. It is sent
            // even when the status is Actioned. The status is lowercased before it is encrypted,
            // so "Outstanding" goes as "outstanding".
            App.mp.CallServerFunctionRetryOff(this, "AndroidTaskReview?careTaskId=" + m_szTaskID + "&reviewId=" + m_szReviewID + "&delay=" + (cbPostponement.SelectedIndex + 1).ToString() +
                "&status=" + App.Encrypt(cbStatus.Items[cbStatus.SelectedIndex].ToLower()) + "&note=" +
                App.Encrypt(ReviewNotes.Text) + "&user=" + App.Encrypt(App.mp.m_szLastUser) + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&alarmId=" + m_szAlarmID, HandleSave, HandleSendFail, true, "SavedRecord", m_bOffline);
        }

        void btnCancel_Clicked(object sender, EventArgs e)
        {
            Navigation.PopAsync();
        }

        void cbStatus_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A postponement only applies to an outstanding task, so the picker is disabled while
            // Actioned (index 0) is selected.
            if (cbStatus.SelectedIndex == 0)
               cbPostponement.IsEnabled = false;
            else
                cbPostponement.IsEnabled = true;
        }
    }
}
