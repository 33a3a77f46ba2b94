/*
 * Collects filters for a call log report and opens the report page with them. The area picker gets
 * an "All Areas" entry followed by App.mp.selectedAreas. A change of area asks the server for the
 * clients and staff in those areas, and the two reply handlers refill the client and staff pickers
 * and keep the rows. Create_Tapped maps the picked entries back into those rows to get ids, so
 * picker entries must keep the rows' order, one place after the leading "All" entry.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class calllogreport : ContentPage
    {
	    /// <summary>
	    /// Rows from the server, each with a display name at [0] and an id at [1]; null until a
	    /// reply arrives.
	    /// </summary>
	    private String[][] szClientRows=null;
	    private String[][] szEmpRows = null;
		
        public calllogreport()
        {
            InitializeComponent();

	        NavigationPage.SetHasBackButton(this, false);

			BrandPage();
                
			// Both dates default to today; Create_Tapped widens them to cover the whole of each
			// day.
			DateFrom.Date = DateTime.Now.Date;
			DateTo.Date = DateTime.Now.Date;

	        this.cbArea.Items.Add("All Areas");
	        this.cbArea.SelectedIndex = 0;

	        foreach (var area in App.mp.selectedAreas)
	        {
		        this.cbArea.Items.Add(area);
	        }

        }

	    public void BrandPage()
	    {
		    lblCompany.Text = App.mp.m_szName;

		    this.btnCreate.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		    this.btnCreate.TextColor = Color.FromHex(App.mp.m_szTextColour);

		    this.btnBack.BackgroundColor = Color.FromHex(App.mp.m_szColour);
		    this.btnBack.TextColor = Color.FromHex(App.mp.m_szTextColour);
	    }
	
	    void Back_Tapped(System.Object sender, System.EventArgs e)
	    {
		    this.Navigation.PopAsync();
	    }
	
	    private void Create_Tapped(object sender, EventArgs e)
	    {
		    String szEmpId = "0";
		    String szClientId = "0";
				
		    //Staff selected
		    if (cbEmp.SelectedIndex>0)
		    {
			    // Index 0 is "All Staff", so picker index n maps to row n-1; the id stays "0" when
			    // "All Staff" is chosen.
			    szEmpId = szEmpRows[cbEmp.SelectedIndex - 1][1];
		    }
		    if (cbClient.SelectedIndex > 0)
		    {
			    szClientId = szClientRows[cbClient.SelectedIndex - 1][1];
		    }

		    String szAreas = "";
		    // A chosen area gives only that area, otherwise every selected area is used; areas A
		    // and B build "'A','B'" once the trailing comma is cut, and with no areas the string
		    // stays empty.
		    foreach (var area in cbArea.SelectedIndex > 0 ? new[] { cbArea.Items[cbArea.SelectedIndex] } : App.mp.selectedAreas.ToArray())
		    {
			    szAreas = szAreas + "'" + area + "',";
		    }
		    if (szAreas.Length > 0)
		    {
				szAreas = szAreas.Substring(0, szAreas.Length - 1);
		    }

		    String szReportDetails = DateFrom.Date.ToString("dd-MM-yyyy") + " - " + DateTo.Date.ToString("dd-MM-yyyy");

		    String szLabels = cbArea.Items[cbArea.SelectedIndex] + " : " + (cbClient.SelectedIndex > 0 ? cbClient.Items[cbClient.SelectedIndex] : "All Clients") + " : " + (cbEmp.SelectedIndex > 0 ? cbEmp.Items[cbEmp.SelectedIndex] : "All Staff");

				
			// The range runs from 00:00:00 on the start date to 23:59:59 on the end date, so both
			// days are included.
			this.Navigation.PushAsync(new calllogreportpage(szAreas, DateFrom.Date.ToString("yyyy-MM-dd 00:00:00"), DateTo.Date.ToString("yyyy-MM-dd 23:59:59"), szEmpId, szClientId, szReportDetails, szLabels));
	    }
			
	    private void cbArea_SelectedIndexChanged(object sender, EventArgs e)
	    {
				
		    // Each area is followed by "','"; areas A and B give "'A','B','", and cutting two
		    // characters leaves "'A','B'". With no areas the string is a lone quote and is left as
		    // is.
		    String szClientArea = "'";
		    if (cbArea.SelectedIndex<=0)
		    {
			    foreach (var area in App.mp.selectedAreas)
			    {
				    szClientArea = szClientArea + area + "','";
			    }
		    }
		    else
		    {
			    szClientArea = szClientArea + cbArea.Items[cbArea.SelectedIndex] + "','";
		    }

		    if (szClientArea.Length > 2)
		    {
			    szClientArea = szClientArea.Substring(0, szClientArea.Length - 2);
		    }
			
		    //needed to get update of client and staff lists
		    App.mp.CallServerFunctionRetry(this, "AndroidDataInArea?szAreas=" + szClientArea, HandleReturnClient, HandleFail, true);
		    App.mp.CallServerFunctionRetry(this, "AndroidStaffDataInArea?szAreas=" + szClientArea, HandleReturnEmp, HandleFail, true);

				
	    }

		
	    public bool HandleFail(FailData fd)
	    {
		    DisplayAlert("Communications Problem", "Server not found", "Close");
		    return true;
	    }
		
	    public bool HandleReturnClient(String szIn)
	    {
		    if (szIn != null)
		    {
			    // A null reply is skipped, keeping the earlier rows and picker entries.
			    szClientRows = App.mp.getReturnedRows(szIn);
			    int nRes = 0;

			    string szClientFilter = "";
			    if (Application.Current.Properties.ContainsKey("Client"))
			    {
				    szClientFilter = Application.Current.Properties["Client"] as string;
			    }
	
			    cbClient.Items.Clear();
			    this.cbClient.Items.Add("All Clients");
			    this.cbClient.SelectedIndex = 0;

			    foreach (String[] szRow in szClientRows)
			    {
				    cbClient.Items.Add(szRow[0]);
				    // A client id saved in the application properties is preselected; if several
				    // rows match, the last one wins.
				    if (szClientFilter == szRow[1])
				    {
					    cbClient.SelectedIndex = nRes + 1;
				    }
				    nRes++;
			    }

			    // Always true since "All Clients" was just added, so this only guards a negative
			    // index.
			    if (this.cbClient.Items.Count > 0)
			    {
				    if (this.cbClient.SelectedIndex < 0)
				    {
					    this.cbClient.SelectedIndex = 0;
				    }
			    }

		    }

		    return true;
	    }
		
	    public bool HandleReturnEmp(String szIn)
	    {
		    if (szIn != null)
		    {
			    szEmpRows = App.mp.getReturnedRows(szIn);
			    int nCount = 0;

			    string szStaffFilter = "";
			    if (Application.Current.Properties.ContainsKey("Employee"))
			    {
				    szStaffFilter = Application.Current.Properties["Employee"] as string;
			    }

			    cbEmp.Items.Clear();
			    this.cbEmp.Items.Add("All Staff");
			    this.cbEmp.SelectedIndex = 0;

			    // Same handling as the client list, using the saved "Employee" id.
			    foreach (String[] szRow in szEmpRows)
			    {
				    cbEmp.Items.Add(szRow[0]);
				    if (szStaffFilter == szRow[1])
				    {
					    cbEmp.SelectedIndex = nCount + 1;
				    }
				    nCount++;
			    }

			    if (this.cbEmp.Items.Count > 0)
			    {
				    if (this.cbEmp.SelectedIndex < 0)
				    {
					    this.cbEmp.SelectedIndex = 0;
				    }
			    }

		    }

		    return true;
	    }

   }
}
