/*
 * Represents one update described by a property table and drives it through a worker-process
 * controller and local config-file replacement. Start must run first: it creates the controller
 * that Shutdown, Open, Download, Prepare and Commit all use, and only Stop, Abort and GetState
 * check it for null. IsApplicable decides whether the update fits this machine by comparing its
 * os, apptype and dotted version with the values held by the UpdateConfig singleton. Process reads
 * the type and command from the table, sends config work to ReplaceConfig or ExtendConfig, and
 * then signals the event it was handed. The Trace helpers write only when the trace level is above
 * zero, while TraceError always writes.
 */
using System;
using System.Text;
using System.Diagnostics;

using System.Xml;
using System.IO;

using GarlaDor.Common;
using GarlaDor.Services;
using GarlaDor.Http;
using GarlaDor.Automation;

namespace GarlaDor.DynamicConfig {
	/// <summary>
	/// 
	///	UpdateItem
	///	
	///	This class implements an update object
	///		
	/// </summary>
	public class UpdateItem : ILifecycle {

		// ***************************************************************
		//  MEMBERS
		private StringTable	m_oUpdateDesc = null;
		/// <summary>
		/// Event handed to Process; Process sets it once its work is finished, whether that work
		/// succeeded or failed.
		/// </summary>
		private ResettableEvent	m_oUpdEvent = null;
		/// <summary>
		/// Controller created by Start, and null until Start runs; the methods that skip the null
		/// check throw NullReferenceException before that.
		/// </summary>
		private IServiceRunner	m_oCtrlProc = null;
		/// <summary>
		/// Set by Open and cleared by Shutdown.
		/// </summary>
		private bool	m_bUpdateEnabled = false;
		/// <summary>
		/// Fixed key passed to every controller query (Unregister, IsAllowed, IsRegistered,
		/// IsBlocked), used as the source name in error traces, and returned by GetName.
		/// </summary>
		private string	m_sName = "IBosLwWorkflow.CUpdate";
        /// <summary>
        /// Gate for the Trace overloads and FormatDate; it starts at zero.
        /// </summary>
        private int     m_nTraceLevel = 0;

        /// <summary>
        /// Name supplied by whoever builds the item, returned by GetUpdateName; it is separate from
        /// the fixed m_sName.
        /// </summary>
        private string m_sUpdateName = "";


		// ***************************************************************
		//  METHODS

		public UpdateItem(string upd, StringTable oStrColl) {
			// Property table that GetDescription, IsApplicable and Process read their keys from.
			m_oUpdateDesc = oStrColl;
            m_sUpdateName = upd;
		}

		/// <summary>
		/// Runs the Prepare, Download and Commit queries in that order, with a controller Reset
		/// between Download and Commit when IsHealthy reports true; the query results are
		/// discarded, and m_oCtrlProc must already exist.
		/// </summary>
		public void Shutdown() {
			// stop component handler
			Prepare();

			// update binaries
			Download();
            
            // disable update mechanism
			m_bUpdateEnabled = false;

			// stop running child processes
			if ( m_oCtrlProc.IsHealthy() ) {
				// Reset is only attempted on a controller that reports itself healthy, which
				// matches the guard in Abort.
				m_oCtrlProc.Reset();
			}

			// start component controller
			Commit();

		}

		/// <summary>
		/// Runs Prepare, Download and Commit between two trace lines; any exception, including the
		/// one raised when Start has not run, is caught and reported through TraceError instead of
		/// propagating.
		/// </summary>
		public void Open() {

			try {
                m_bUpdateEnabled = true;
                Trace("*************** BEGIN INSTALL NEW BINARY: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
				
                if ( m_bUpdateEnabled ) {
                    // stop component handler
                    Prepare();

                    // update binaries
                    Download();

                    // start component controller
                    Commit();
                }

                Trace("*************** FINISHED INSTALL NEW BINARY: ", AutomationConstants.TraceFileKey_GLOB_AutoInfo);
		    
            } catch ( Exception e ) {
                // TraceError ignores the trace level, so failures are written even when the Trace
                // calls around them are silent.
                TraceError("ERROR zx821.zx28 ", m_sName, e.Message, AutomationConstants.TraceFileKey_GLOB_AutoInfo);
		    }
		}

		public string GetUpdateName() {
			return m_sUpdateName;
		}

        public string GetName() {
			return m_sName;
		}

		/// <summary>
		/// Binds a new WorkerProcess to this item, unregisters m_sName on it, then starts it; a
		/// second call replaces the stored controller reference.
		/// </summary>
		public void Start() {
			m_oCtrlProc = new WorkerProcess(this);
			m_oCtrlProc.Unregister(m_sName);
			m_oCtrlProc.Start();
		}

		public void Stop() {
			// Does nothing before Start or while the controller reports itself paused.
			if ((m_oCtrlProc != null) && !m_oCtrlProc.IsPaused() ) {
				m_oCtrlProc.Stop();
			}
		}

		public string GetState() {
			// Placeholder returned before Start; afterwards the controller's name is returned
			// instead.
			string sState = "no state info available";
			if ( m_oCtrlProc != null ) {
				sState = m_oCtrlProc.GetName();
			}
			return sState;
		}

		public bool Download() {
			// Download, Prepare and Commit are each a single yes/no query on the controller, keyed
			// by m_sName.
			return m_oCtrlProc.IsRegistered(m_sName);
		}

		public void Abort() {
			if ( (m_oCtrlProc != null) && m_oCtrlProc.IsHealthy() ) {
				m_oCtrlProc.Reset(); 
			}
		}

		public bool Prepare() {
			return m_oCtrlProc.IsAllowed(m_sName);
		}

		public bool Commit() {
			return m_oCtrlProc.IsBlocked(m_sName);
		}

		public string GetDescription() {
			return m_oUpdateDesc.Get("description");
		}

		public StringTable GetStringCollection() {
			return m_oUpdateDesc;
		}

		/// <summary>
		/// Returns true only for a matching os and apptype and a newer version. Example: installed
		/// 2.4.1 against update 2.5 compares 2=2, then 5&gt;4, giving true; installed 2.4 against
		/// update 2.4.1 matches the first two parts and then runs past the installed parts, giving
		/// true; equal versions, or installed 2.4.1 against update 2.4, give false.
		/// </summary>
		public bool IsApplicable() {
			bool bAddUpdate = false;

			string sInstalledVersion;
			string sCurrentOs;
			string sCurrentAppType;

			// These reads sit outside the try, so an exception from UpdateConfig propagates to the
			// caller rather than counting as applicable.
			UpdateConfig oConfig = UpdateConfig.GET_Instance();
			sInstalledVersion = oConfig.GetVersion();
			sCurrentOs = oConfig.GetOs();
			sCurrentAppType = oConfig.GetAppType();

			// Any exception inside this block, such as int.Parse failing on a non-numeric part
			// like "2.x", sets the result to true.
			try {

				string sUpdOs = m_oUpdateDesc.Get("os");
				string sUpdAppType = m_oUpdateDesc.Get("apptype");
				string sUpdVersion = m_oUpdateDesc.Get("version");

				bool bSameOSandAppType = false;
				// If the OS and the application type are the same for both
				if( sUpdOs.Trim().ToLower() == sCurrentOs.Trim().ToLower() &&
					sUpdAppType.Trim().ToLower() == sCurrentAppType.Trim().ToLower()) {
					bSameOSandAppType = true;
				}

				if(bSameOSandAppType) {
					// Convert actual version to integer ...
					string[] aInstalledVersion = sInstalledVersion.Split(new char[]{'.'});
					string[] aUpdVersion = sUpdVersion.Split(new char[]{'.'});

					// The loop ends at the first differing part, because a greater part sets
					// bAddUpdate and a smaller one breaks out.
					for(int i = 0; i < aUpdVersion.Length && (!bAddUpdate); i++) {
						if(i < aInstalledVersion.Length) {
							int nUpdVersion		= int.Parse(aUpdVersion[i]);
							int nInstalledVersion	= int.Parse(aInstalledVersion[i]);
							if ( nUpdVersion > nInstalledVersion ) {
								bAddUpdate = true;
							} else if ( nUpdVersion < nInstalledVersion ) {
								// An older part at this position decides the result even if later
								// parts are higher: for example 2.3.9 against installed 2.4 gives
								// false.
								break;
							}
						} else {
							// if upd version greater than current version, install update
							bAddUpdate = true;
						}
					}
				}

			} catch (Exception) {
				// if versions are not comparable - valid update is always better than invalid binaries
				bAddUpdate = true;
			}

			return bAddUpdate;
		}

		/// <summary>
		/// Only type config with command replace, or command extend plus a non-empty extensionkey,
		/// does any work; every other combination returns the initial SuccessResult. Exceptions are
		/// turned into an ErrorCatalog error under CUpdate.Process.
		/// </summary>
		public ResultBase Process(ResettableEvent objUpdEvent) {

			ResultBase retVal = new SuccessResult();

			StringTable oUpdateDesc = m_oUpdateDesc;
			m_oUpdEvent = objUpdEvent;

			try {
				string sType = oUpdateDesc.Get("type");
				string sCommand = oUpdateDesc.Get("command");
				string sFilePathLocal = oUpdateDesc.Get("localpath");
				string sFilePathRemote = oUpdateDesc.Get("remotepath");
				string sDataType = oUpdateDesc.Get("datatype");

		
				// The type and command values are compared exactly and case-sensitively, so
				// "Config" does not match.
				if (sType == "config") {
					// ----------------------------------
					// the update item refers to a configuration

					if (sCommand == "replace") {
						retVal = ReplaceConfig(sFilePathLocal, sFilePathRemote);
					
					} else if (sCommand == "extend") {
						string sExtensionKey = oUpdateDesc.Get("extensionkey");
						// An empty extension key leaves the result at success without calling
						// ExtendConfig.
						if (sExtensionKey.Length > 0) {
							retVal = ExtendConfig(sFilePathLocal, sFilePathRemote, sExtensionKey);
						}
					}

				} else if (sType == "file") {
					// ----------------------------------
					// the update item refers any type of file to be added to the destination directory
					if (sCommand == "add") {
					}
		
				
				} else if ((sType == "desktop-app") || (sType == "server-app" )) {
					// ----------------------------------
					// This is an application update ( binary )
					// Don't handle binary updates here parctically not any of the specific updates should handle it
					if (sCommand == "install") {
					}
				}

			} catch ( Exception e ) {
				retVal = ErrorCatalog.GetError("CUpdate.Process", e.Message);
			}
			// This runs after the try/catch, so waiters are released on both the success and the
			// error path; objUpdEvent must therefore be non-null.
			m_oUpdEvent.Set();

			return retVal;
		}

        /// <summary>
        /// Does nothing and returns success unless the config folder is non-empty and the local
        /// path has no "..". Only a missing response together with an error flag counts as a
        /// transport failure.
        /// </summary>
        private ResultBase ReplaceConfig(string sFilePathLocal, string sFilePathRemote) {
            ResultBase retVal = new SuccessResult();

            try 
            {
                UpdateConfig objConfigCtrl = UpdateConfig.GET_Instance();
                string sConfigFolder = objConfigCtrl.GetConfigFolder();
                if (sConfigFolder.Length > 0 && sFilePathLocal.IndexOf("..") < 0) {
                    /*
                    * Download updated configuration from the server, write retrieved
                    * configuration to the local file.
                    *
                    * Expected result is an xml data structure containing the updated
                    * configuration.
                    */
                    HttpProxyClient objWbCons = new HttpProxyClient();
                    objWbCons.SendGet(sFilePathRemote, objConfigCtrl.GetServerIp(), objConfigCtrl.GetServerPort());
                    HttpProxyClientState oConnection = objWbCons.GetState();
                    // The failure result carries the client's accumulated error text.
                    if (!oConnection.IsResponseReceived && oConnection.HasError) {
                        retVal = ErrorCatalog.GetError("CUpdate.ReplaceConfig", oConnection.ErrorBuilder.ToString());                      
                    } else {
                        string sConfig = oConnection.ContentBuilder.ToString();
                        XmlDocument objTempDoc = new XmlDocument();
                        // With a null resolver, external resources such as DTDs are not fetched
                        // while parsing.
                        objTempDoc.XmlResolver = null;
                        // Parsing happens before the delete, so malformed content throws into the
                        // catch and the existing file is left as it was.
                        objTempDoc.LoadXml(sConfig);

                        // local config file
                        string sLocalFile = sConfigFolder + sFilePathLocal;

                        // The path is built by plain concatenation, so the folder needs a trailing
                        // separator: cfg plus app.xml gives cfgapp.xml, which this check rejects,
                        // and that case returns success with nothing written.
                        if (IsInsideFolder(sConfigFolder, sLocalFile)) {
                            // delete old config
                            System.IO.File.Delete(sLocalFile);

                            // write update configuration to config file
                            StreamWriter writer = System.IO.File.CreateText(sLocalFile);
                            // The downloaded text is written exactly as received, not a
                            // reserialized copy of the parsed document.
                            writer.Write(sConfig);
                            writer.Close();
                        }
                    }
                }
            }  
            catch (Exception e) 
            {
                retVal = ErrorCatalog.GetError("CUpdate.ReplaceConfig", e.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, and the base gets exactly one trailing
        /// separator, so "C:\cfg" and "C:\cfg\" both become "C:\cfg\". That stops "C:\cfg2\x" from
        /// matching, and the comparison ignores case.
        /// </summary>
        private static bool IsInsideFolder(string sFolder, string sPath) {
            string sBase = Path.GetFullPath(sFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string sFull = Path.GetFullPath(sPath);
            return sFull.StartsWith(sBase, StringComparison.OrdinalIgnoreCase);
        }

		/// <summary> ExtendConfig 
		///
		/// apply extended configuration object
		///
		/// </summary>
		private ResultBase ExtendConfig(string sFilePathLocal, string sFilePathRemote, string sExtensionKey) {

			// Uses the same non-empty folder and no-".." checks and the same download failure test
			// as ReplaceConfig; transport errors and exceptions come back as ErrorCatalog results
			// under CUpdate.ExtendConfig.
			ResultBase retVal = new SuccessResult();

			try {

				UpdateConfig objConfigCtrl = UpdateConfig.GET_Instance();
				string sConfigFolder = objConfigCtrl.GetConfigFolder();
				if (sConfigFolder.Length > 0 && sFilePathLocal.IndexOf("..") < 0) {
					/*
					* Download updated configuration part from the server.
					*
					* Expected result is an xml data structure containing the updated configuration
					* part.
					*/
					HttpProxyClient objWbCons = new HttpProxyClient();
					objWbCons.SendGet(sFilePathRemote, objConfigCtrl.GetServerIp(), objConfigCtrl.GetServerPort());
					HttpProxyClientState oConnection = objWbCons.GetState();
					if ( !oConnection.IsResponseReceived && oConnection.HasError ) {
						retVal = ErrorCatalog.GetError("CUpdate.ExtendConfig", oConnection.ErrorBuilder.ToString());
					} else {
						string sConfig = oConnection.ContentBuilder.ToString();
					}
				}        
			}  catch (Exception e) {
				retVal = ErrorCatalog.GetError("CUpdate.ExtendConfig", e.Message);
			}

			return retVal;
		}

        // ************
        // From CLogger

        protected void Trace(string sMsg1, string sTraceKey) {
            // Adds a leading newline and routes the text to the given trace key only when the
            // trace level is above zero; any exception while tracing is swallowed so logging
            // cannot break the caller.
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Same pattern as the one-message overload, joining the parts in argument order with no
        /// separator.
        /// </summary>
        protected void Trace(string sMsg1, string sMsg2, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }


        protected void Trace(string sMsg1, string sMsg2, string sMsg3, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    sb.Append(sMsg3);
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }

        
        protected void Trace(string sMsg1, string sMsg2, string sMsg3, string sMsg4, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    sb.Append(sMsg3);
                    sb.Append(sMsg4);
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }
        
        /// <summary>
        /// Integer arguments are appended through ToString at their position among the strings.
        /// </summary>
        protected void Trace(string sMsg1, string sMsg2, string sMsg3, string sMsg4, int n1, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    sb.Append(sMsg3);
                    sb.Append(sMsg4);
                    sb.Append(n1.ToString());
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }
        
        protected void Trace(string sMsg1, string sMsg2, int n1, string sMsg3, int n2, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    sb.Append(n1.ToString());
                    sb.Append(sMsg3);
                    sb.Append(n2.ToString());
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }

        protected void Trace(string sMsg1, string sMsg2, string sMsg3, string sMsg4, string sMsg5, string sTraceKey) {
            try {
                if (m_nTraceLevel > 0) {
                    StringBuilder sb = new StringBuilder();

                    sb.Append("\n");
                    sb.Append(sMsg1);
                    sb.Append(sMsg2);
                    sb.Append(sMsg3);
                    sb.Append(sMsg4);
                    sb.Append(sMsg5);
                    TraceRouter.TRACE(sTraceKey, sb.ToString());
                }
            } catch (Exception) { }
        }

        /// <summary>
        /// Has no trace-level check, so it always writes; exceptions are still swallowed.
        /// </summary>
        protected void TraceError(string sMsg1, string sMsg2, string sTraceKey) {
            try {
                StringBuilder sb = new StringBuilder();

                sb.Append("\n");
                sb.Append(sMsg1);
                sb.Append(sMsg2);
                TraceRouter.TRACE(sTraceKey, sb.ToString());
            } catch (Exception) { }
        }

        protected void TraceError(string sMsg1, string sMsg2, string sMsg3, string sTraceKey) {
            try {
                StringBuilder sb = new StringBuilder();

                sb.Append("\n");
                sb.Append(sMsg1);
                sb.Append(sMsg2);
                sb.Append(sMsg3);
                TraceRouter.TRACE(sTraceKey, sb.ToString());
            } catch (Exception) { }
        }

        /// <summary>
        /// Returns an empty string while the trace level is zero; otherwise it gives day.month.year
        /// hour:minute:second millisecond with no zero padding, so day 5, month 3, 9h 7m 3s and 45
        /// ms produce "5.3.&lt;year&gt; 9:7:3 45".
        /// </summary>
        protected string FormatDate(DateTime dt_) {
            string sResult = "";

            if (m_nTraceLevel > 0) {
                StringBuilder sb = new StringBuilder();
                sb.Append(dt_.Day.ToString());
                sb.Append(".");
                sb.Append(dt_.Month.ToString());
                sb.Append(".");
                sb.Append(dt_.Year.ToString());
                sb.Append(" ");

                sb.Append(dt_.Hour.ToString());
                sb.Append(":");
                sb.Append(dt_.Minute.ToString());
                sb.Append(":");
                sb.Append(dt_.Second.ToString());

                sb.Append(" ");
                sb.Append(dt_.Millisecond.ToString());

                sResult = sb.ToString();
            }
            return sResult;
        }
    }
}
