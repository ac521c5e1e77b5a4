/*
 * Shows and changes the warning level for conventional phishing URLs, a value from 0 to 4 held by
 * observers reached through MaintenanceController. ProcessCommand sends a new level to them, while
 * Render first notifies them to report the current state; MtObserverCallback stores the level and
 * any error they pass back. Render then checks the matching radio option, highlights its row and
 * lists the errors.
 */
using System;
using System.Text;

using GarlaDor.Common;

namespace GarlaDor.Pages
{
	public class UrlMonitorPage : PageBase
	{
		/// <summary>
		/// Errors from failed commands; nothing in this class removes them, so they appear in every
		/// later Render of this page object.
		/// </summary>
		private MessageList m_objErrors = null;
		/// <summary>
		/// Last level reported through MtObserverCallback; 0 until a callback reports one.
		/// </summary>
		private int m_iWarningLevel = 0;
		/// <summary>
		/// Observer error text with newlines turned into &lt;br /&gt;; cleared at the start of each
		/// command.
		/// </summary>
		private string m_strObserverError = "";


		private UrlMonitorPage()
		{
		}

		public UrlMonitorPage(string strPageName, GarlaDor.Common.StringTable objPageConfig, PageController objPageCtrl)
			: base(strPageName, objPageConfig, objPageCtrl)
		{
			m_objErrors = new MessageList();
		}

		public override ResultBase Init()
		{
			ResultBase rval = new SuccessResult();
			ErrorList objError = new ErrorList();

			//init the template parts of the page

			try
			{
				ResultBase res = base.Init();
				if (!res.IsValid())
				{
					objError.Add(res.Error());
				}

			}
			catch (Exception ex)
			{
				objError.Add(ErrorCatalog.GetError("CMtPageUrlMonitor.Init", ex.Message + ";" + FormatContext("Pagename:--s1--", PageName, "")));
			}

			//if an error occured, return error object
			if (objError.Count() > 0)
				rval = new ErrorList(objError);

			return rval;
		}


		public override void ProcessCommand(StringTable objRequParam)
		{

			try
			{
				m_strObserverError = "";

				// Both parameters are required, and a level outside 0 to 4 is dropped without any
				// error.
				if (objRequParam.Contains("seturlformatlevel") && objRequParam.Contains("urlformatlevel"))
				{
					//change urlwarningnotification
					//inform observers

					StringTable lObserverParamsAdd = new StringTable();

					lObserverParamsAdd.Add(ObserverConstants.MT_OBSERVER_CommandKey,
						ObserverConstants.MT_OBSERVER_Command_UrlMonitor);

					string strWarningLevel = objRequParam.Get("urlformatlevel");
					// A non-numeric level throws here and ends up in m_objErrors through the catch
					// below.
					int iWarningLevel = Int32.Parse(strWarningLevel);

					if (iWarningLevel >= 0
						&& iWarningLevel <= 4)
					{

						lObserverParamsAdd.Add("ConventionalPhishingWarningLevel", strWarningLevel);

						MaintenanceController.NOTIFY_MtObservers(lObserverParamsAdd, new MtObserverCallback(this.MtObserverCallback));
					}
				}
			}
			catch (Exception ex)
			{
				AddErrors(ErrorCatalog.GetError("CMtPageUrlMonitor::ProcessCommand", ex.Message));
			}
		}

		public override void MtObserverCallback(StringTable objMtObserverParam)
		{

			if (objMtObserverParam.Contains("ConventionalPhishingWarningLevel"))
			{
				try
				{
					// An unparsable level is ignored and the previous one kept.
					m_iWarningLevel = Int32.Parse(objMtObserverParam.Get("ConventionalPhishingWarningLevel"));
				}
				catch (Exception)
				{
				}

			}

			if (objMtObserverParam.Contains(ObserverConstants.MT_OBSERVER_ValueKey_ErrorMessage))
			{
				m_strObserverError = objMtObserverParam.Get(ObserverConstants.MT_OBSERVER_ValueKey_ErrorMessage).Replace("\n", "<br />");
			}
		}

		private string ApplyErrorMessages(string strPage)
		{
			StringBuilder rPart1 = new StringBuilder();
			// Each message is wrapped in its own div, and the observer error comes after the
			// command errors.
			string temp = "<div zx547='formerror'><%error%></div>";
			for (int i = 0; i < m_objErrors.Count(); i++)
			{
				rPart1.Append(temp.Replace("<%error%>", (string)m_objErrors.Get(i)));
			}

			if (m_strObserverError != "")
			{
				rPart1.Append(temp.Replace("<%error%>", m_strObserverError));
			}

			strPage = strPage.Replace("<%errormessages%>", rPart1.ToString());

			return strPage;
		}


		private void  AddErrors(ErrorList objError)
		{
			if (objError != null)
			{
				for (int i = 0; i < objError.Count(); i++)
				{
					m_objErrors.Add(objError.GetMessage(i));
				}
			}
		}




		public override string Render()
		{
			string strRetVal = base.Render();

			string strURLMonitor0 = "";
			string strURLMonitor1 = "";
			string strURLMonitor2 = "";
			string strURLMonitor3 = "";
			string strURLMonitor4 = "";

			string tdouterclass1 = "tdinnereven";
			string tdouterclass2 = "tdinnereven";
			string tdouterclass3 = "tdinnereven";
			string tdouterclass4 = "tdinnereven";
			string tdouterclass0 = "tdinnereven";

			//inform observers for current state

			StringTable lObserverParamsAdd = new StringTable();

			lObserverParamsAdd.Add(ObserverConstants.MT_OBSERVER_CommandKey,
				ObserverConstants.MT_OBSERVER_Command_UrlMonitor);

			// Sent with only the command key and no level; the callback then updates the fields
			// read below.
			MaintenanceController.NOTIFY_MtObservers(lObserverParamsAdd, new MtObserverCallback(this.MtObserverCallback));



			// Level 2, for example, sets <%2%> to "checked" and <%css2%> to "tdinnerhighlighted";
			// any value outside 0 to 4 leaves every option unchecked.
			int WarningLevel = m_iWarningLevel;

			if (WarningLevel == 1)
			{
				strURLMonitor1 = "checked";
				tdouterclass1 = "tdinnerhighlighted";
			}
			else if (WarningLevel == 2)
			{
				strURLMonitor2 = "checked";
				tdouterclass2 = "tdinnerhighlighted";
			}
			else if (WarningLevel == 3)
			{
				strURLMonitor3 = "checked";
				tdouterclass3 = "tdinnerhighlighted";
			}
			else if (WarningLevel == 4)
			{
				strURLMonitor4 = "checked";
				tdouterclass4 = "tdinnerhighlighted";
			}
			else if (WarningLevel == 0)
			{
				strURLMonitor0 = "checked";
				tdouterclass0 = "tdinnerhighlighted";
			}





			strRetVal = strRetVal.Replace("<%1%>", strURLMonitor1);
			strRetVal = strRetVal.Replace("<%2%>", strURLMonitor2);
			strRetVal = strRetVal.Replace("<%3%>", strURLMonitor3);
			strRetVal = strRetVal.Replace("<%4%>", strURLMonitor4);
			strRetVal = strRetVal.Replace("<%0%>", strURLMonitor0);

			strRetVal = strRetVal.Replace("<%css1%>", tdouterclass1);
			strRetVal = strRetVal.Replace("<%css2%>", tdouterclass2);
			strRetVal = strRetVal.Replace("<%css3%>", tdouterclass3);
			strRetVal = strRetVal.Replace("<%css4%>", tdouterclass4);
			strRetVal = strRetVal.Replace("<%css0%>", tdouterclass0);

			strRetVal = ApplyErrorMessages(strRetVal);

			return strRetVal;
		}







	}
}
