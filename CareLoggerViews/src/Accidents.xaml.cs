/*
 * Loads accident descriptions for an ID from the server into a picker, then sends the chosen one
 * back with the current time and last user. The constructor starts the load, HandleReturn fills
 * the picker and btnLog_Clicked sends the choice, with HandleSave reporting the reply. The offline
 * flag is passed to both server calls.
 */
namespace Care_Logger.Views
{
  using System;
  using Xamarin.Forms;
  using Xamarin.Forms.Xaml;
  using Rg.Plugins.Popup.Extensions;
  using Newtonsoft.Json;

  [XamlCompilation(XamlCompilationOptions.Compile)]
  public partial class Accidents : ContentPage
  {
    bool m_bOffline;
    string m_szSite = "";
    string m_szID = "";
    string[][] szAccidentRows;

    public Accidents(string szID, string szSite, bool bOffline)
    {
      m_szID = szID;
      m_szSite = szSite;
      m_bOffline = bOffline;
      // Must run before lblSite and the other controls are used, since it creates them.
      InitializeComponent();
      lblSite.Text = szSite;
      App.mp.CallServerFunctionRetryOff(this, "WindowsCEAccidentDescriptions?nID=" + szID, HandleReturn, HandleFail, true, "Accidents", m_bOffline);
      NavigationPage.SetHasBackButton(this, false);
      BrandPage();
    }

    public void BrandPage()
    {
      btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
      btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);

      btnLog.BackgroundColor = Color.FromHex(App.mp.m_szColour);
      btnLog.TextColor = Color.FromHex(App.mp.m_szTextColour);
    }

    public bool HandleFail(FailData fd)
    {
      DisplayAlert("Communications Problem", "Server not found", "Close");
      return (true);
    }

    public bool HandleReturn(string szIn)
    {
      if (szIn != null)
      {
        szAccidentRows = App.mp.getReturnedRows(szIn);
        cbAccidents.Items.Clear();
        // This placeholder sits at index 0, so btnLog_Clicked treats index 0 as no choice.
        cbAccidents.Items.Add("<Select Accident>");
        cbAccidents.SelectedIndex = 0;

        // The picker shows only the first column of each row.
        foreach (string[] s in szAccidentRows)
          cbAccidents.Items.Add(s[0]);
      }
      return (true);
    }

    private void btnBack_Clicked(object sender, EventArgs e)
    {
      Navigation.PopAsync();
    }

    public bool HandleSave(string szIn)
    {
      // Only a reply that starts with "OK" counts as saved, so a null or one-character reply shows
      // the failure message.
      if (szIn != null && szIn.Length >= 2 && szIn.Substring(0, 2) == "OK")
        DisplayAlert("Accident", "Record Saved Successfully", "OK");
      else
        DisplayAlert("Accident", "Record Not Saved - Please try again", "OK");
      return (true);
    }

    private void btnLog_Clicked(object sender, EventArgs e)
    {
      if (cbAccidents.SelectedIndex > 0)
      { 
        string szIn;
        szIn = cbAccidents.Items[cbAccidents.SelectedIndex];
        // The description and user go through App.Encrypt, and the time is sent as local time in
        // 24-hour format.
        App.mp.CallServerFunctionRetryOff(this, "AndroidSaveAccident?nID=" + m_szID + "&Reading=" + App.Encrypt(szIn) + "&dt=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "&user=" + App.Encrypt(App.mp.m_szLastUser), HandleSave, App.mp.HandleSendFail, true, "SavedRecord", m_bOffline);
      }
      else
        DisplayAlert("Accident", "Please select an accident", "Close");
    }
  }
}
