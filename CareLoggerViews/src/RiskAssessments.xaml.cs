/*
 * Builds a tabbed page for one evaluation through a chain of server requests, where each handler
 * starts the next request. The item rows come first, then the client's answers for that
 * evaluation. When risk is zero, a third request fetches the assessment words for the problem
 * before any tabs are made; otherwise the tabs are made straight away with no assessments. Each
 * item row gets its own RiskAssessmentTab, and a RiskAssessmentComments tab is added after them.
 * The static ras points at the most recently constructed page, and GetItems reads the tabs from it
 * to gather the entered data.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Care_Logger.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public class RiskAssessments : ScrollableTabbedPage
	{
		bool m_bOffline;
		int m_risk;
		int m_nEvalID;
		string[][] szRows;
		string[][] szClientRows;
		string[][] szAssessments;
		/// <summary>
		/// Set in the constructor so that the static GetItems can reach the tabs of this page.
		/// </summary>
		public static RiskAssessments ras;
		public RiskAssessments (string szID, string szSite, bool bOffline, int risk, int nEvalID, string szProblem)
		{
			ras = this;
            m_szID = szID;
            m_szSite = szSite;
            m_bOffline = bOffline;
			m_risk = risk;
			m_nEvalID = nEvalID;
			m_szProblem = szProblem;
            Xamarin.Forms.NavigationPage.SetHasBackButton(this, false);

            BarBackgroundColor = Color.FromHex(App.mp.m_szColour);
            BarTextColor = Color.FromHex(App.mp.m_szTextColour);
            App.mp.CallServerFunctionRetryOff(this, "AndroidRAItems?nEvalID=" + nEvalID.ToString(), HandleReturn, HandleFail, true, "AssessmentItems" + nEvalID.ToString(), m_bOffline);
		}
		#region Callbacks
		public bool HandleFail(FailData fd)
		{
			DisplayAlert ("Communications Problem", "Server not found", "Close");
			return true;
		}
		/// <summary>
		/// A null reply ends the chain here, so no tabs are added.
		/// </summary>
		public bool HandleReturn(string szIn)
		{
			if (szIn != null)
			{
				szRows = App.mp.getReturnedRows (szIn);
                // No cache key is passed for the client's own answers, unlike the other two
                // requests.
                App.mp.CallServerFunctionRetryOff(this, "AndroidRAClientItems?nID=" + m_szID + "&nEvalID=" + m_nEvalID.ToString(), HandleReturnClient, HandleFail, true, null, m_bOffline);
			}
			return true;
		}
		public bool HandleReturnClient(string szIn)
		{
			if (szIn != null)
			{
				szClientRows = App.mp.getReturnedRows (szIn);
				// The problem text is escaped for the query string, and the cache key joins the
				// client ID and the problem with ":::".
				if (m_risk == 0)
                    App.mp.CallServerFunctionRetryOff(this, "AndroidRAAssessments?nID=" + m_szID + "&szProblem=" + System.Uri.EscapeDataString(m_szProblem), HandleReturnAssessment, HandleFail, true, "AssessmentWords" + m_szID+":::"+m_szProblem, m_bOffline);
				else
				{
					for (int i = 0; i < szRows.Length; i++)
					{
						// An empty client reply is passed on as null, the same as a missing one.
						if (szClientRows != null && szClientRows.Length>0)
						{
							Children.Add (new RiskAssessmentTab (m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], szClientRows, null, m_szProblem));
						}
						else
							Children.Add (new RiskAssessmentTab (m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], null, null, m_szProblem));
					}
					Children.Add (new RiskAssessmentComments(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szClientRows, null, m_szProblem));
				}
			}
			return true;
		}
		public bool HandleReturnAssessment(string szIn)
		{
			if (szIn != null)
			{
				szAssessments = App.mp.getReturnedRows (szIn);
				for (int i = 0; i < szRows.Length; i++)
				{
					if (szClientRows != null && szClientRows.Length>0)
					{
						Children.Add (new RiskAssessmentTab (m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], szClientRows, szAssessments, m_szProblem));
					}
					else
						Children.Add (new RiskAssessmentTab (m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szRows[i], null, szAssessments, m_szProblem));
				}
				// Added after the loop, so the comments tab always follows every item tab.
				Children.Add (new RiskAssessmentComments(m_szID, m_szSite, m_bOffline, m_risk, m_nEvalID, szClientRows, szAssessments, m_szProblem));
			}
			return true;
		}
		#endregion

		/// <summary>
		/// Joins the GetItems output of each item tab in tab order. The comment is set from the
		/// comments tab and is left unchanged if there is no such tab. The exact type is compared,
		/// so subclasses of either tab are skipped.
		/// </summary>
		public static string GetItems(ref string comment)
		{
			string s = "";
			foreach (var page in ras.Children)
			{
				if (page.GetType() == typeof(RiskAssessmentTab))
					s += ((RiskAssessmentTab)page).GetItems ();
				else if (page.GetType() == typeof(RiskAssessmentComments))
					comment = ((RiskAssessmentComments)page).GetComments ();
			}
			return s;
		}
		string m_szSite = "";
		string m_szID = "";
		string m_szProblem = "";
	}
}
