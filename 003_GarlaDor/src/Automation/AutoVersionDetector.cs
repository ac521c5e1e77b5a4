using System;

namespace GarlaDor.Automation {
	using ResultBase = GarlaDor.Common.ResultBase;
	using SuccessResult = GarlaDor.Common.SuccessResult;
	using ErrorCatalog = GarlaDor.Common.ErrorCatalog;
	using ErrorList = GarlaDor.Common.ErrorList;
	using StringTable = GarlaDor.Common.StringTable;
	using System.Text;
	using UpdateList = GarlaDor.DynamicConfig.UpdateList;
	using UpdateItem = GarlaDor.DynamicConfig.UpdateItem;
	using WorkerProcess = GarlaDor.Services.WorkerProcess;
	using ILifecycle = GarlaDor.Services.ILifecycle;
	using IServiceRunner = GarlaDor.Services.IServiceRunner;
	/// <summary>
	/// AutoVersionDetector checks the update list (key updateurl) every action_timeout ms
	/// and notifies the observers (detectnewversion) about the updates for this installation
	/// </summary>
	public class AutoVersionDetector : AutomationBase, ILifecycle {
		private IServiceRunner m_oCtrlProc = null;
		private bool m_bThreadStarted = false;
		private string m_strWorkflow = "IBosLwWorkflow.CAutDetectNewVersion";

		private int m_nTimeIntervallMS = 86400000;
		private string m_strUpdateUrl = "";

		#region constructor
		public AutoVersionDetector(string strName, StringTable objAutConfig, AutomationController objParent) : base(strName, objAutConfig, objParent) {}
		#endregion

		/// <summary>
		/// STOP the method.
		/// </summary>
		public void Shutdown() {
			this.PrepareProcess();
			this.IsProcessActive();
			m_bThreadStarted = false;
			if(m_oCtrlProc.IsHealthy())
			{	m_oCtrlProc.Reset(); }
			this.ReleaseProcess();
		}

		/// <summary>
		/// MAIN FUNCTION: detect new versions
		/// </summary>
		public void Open() {
			try {
				this.TraceMessage("*************** BEGIN NEW VERSION DETECTION: ", m_strUpdateUrl, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
				while(enabled && m_bThreadStarted) {
					this.PrepareProcess();
					this.IsProcessActive();
					if(m_bThreadStarted) {
						StringTable objAutObserverParam = this.DetectNewVersion();
						AutomationController.NOTIFY_AutObservers(objAutObserverParam, new UpdateObserverCallback(this.OnObserverNotified));
					}
					this.ReleaseProcess();

					m_oCtrlProc.Sleep(m_nTimeIntervallMS);
				}
				this.TraceMessage("*************** FINISHED NEW VERSION DETECTION: ", m_strUpdateUrl, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			} catch (Exception e){
				this.TraceError("ERROR zx821.zx28 ", m_strWorkflow, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			}
		}

		#region interface methods
		public string GetName() {
			return m_strWorkflow;
		}

		public void Start() {
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_strWorkflow);
			m_oCtrlProc.Start();
		}

		public override void Stop() {
			if(m_oCtrlProc != null && !m_oCtrlProc.IsPaused()) {
				m_oCtrlProc.Stop();
			}
		}

		public bool IsProcessActive() {
			return m_oCtrlProc.IsRegistered(m_strWorkflow);
		}

		public bool PrepareProcess() {
			return m_oCtrlProc.IsAllowed(m_strWorkflow);
		}

		public bool ReleaseProcess() {
			return m_oCtrlProc.IsBlocked(m_strWorkflow);
		}
		#endregion

		/// <summary>
		/// Initialisieren der Versionserkennung, startet die Pruefung.
		/// </summary>
		/// <returns></returns>
		public override ResultBase Init () {
			ResultBase objError = new SuccessResult();
			ErrorList objErrorCollector = new ErrorList();
			try
			{
				ResultBase objConfigError = base.Init();
				if(!objConfigError.IsValid()) {
					objErrorCollector.Add(objConfigError.Error());
				}
				else {
					string strTime_ms = settings.Get("action_timeout");
					if(strTime_ms.Length>0) {
						m_nTimeIntervallMS = int.Parse(strTime_ms);
					}
					m_strUpdateUrl = settings.Get("updateurl");
					if(enabled && m_strUpdateUrl.Length>0 && !m_bThreadStarted) {
						m_bThreadStarted = true;
						this.Start();
					}
				}
			}
			catch(Exception e)
			{
				objErrorCollector.Add(ErrorCatalog.GetError("CAutDetectNewVersion.Init",e.Message + ";" + BuildContext("Automation Name:--s1--", this.automationName,"")));
			}

			if(objErrorCollector.Count() > 0 ) {
				objError = new ErrorList(objErrorCollector);
			}
			return objError;
		}

		#region protected
		// loads the update list and counts the updates applicable to this installation
		private StringTable DetectNewVersion() {
			StringTable objAutObserverParam = new StringTable();
			objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_CommandKey, AutomationConstants.AUT_OBSERVER_ValueKey_DetectNewVersion);
			UpdateList objUpdates = new UpdateList();
			ResultBase objLoadError = objUpdates.LoadMetaInfo(m_strUpdateUrl);
			if(!objLoadError.IsValid()) {
				objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FLAG, AutomationConstants.AUT_OBSERVER_ValueKey_UPD_ERROR);
				objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_INFOS, objLoadError.Error().FormatAll());
			} else {
				StringBuilder objInfos = new StringBuilder();
				int nCount = 0;
				for(int i=0;i<objUpdates.Count();i++) {
					UpdateItem objUpdate = objUpdates.Get(i);
					if(objUpdate.IsApplicable()) {
						objInfos.Append(objUpdate.GetDescription());
						objInfos.Append("\r\n");
						nCount++;
					}
				}
				if(nCount>0) {
					objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FLAG, AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FOUND);
				} else {
					objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FLAG, AutomationConstants.AUT_OBSERVER_ValueKey_NOUPD_FOUND);
				}
				objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_COUNT, nCount.ToString());
				objAutObserverParam.Add(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_INFOS, objInfos.ToString());
			}
			this.TraceMessage("NEW VERSION DETECTION: ", objAutObserverParam.Get(AutomationConstants.AUT_OBSERVER_ValueKey_UPD_FLAG), AutomationConstants.TraceFileKey_GLOB_AutoInfo);
			return objAutObserverParam;
		}
		#endregion
	}
}
