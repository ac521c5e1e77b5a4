/*
 * Holds INetServer objects under string keys and drives a background loop through a
 * GarlaDor.Services.WorkerProcess created in Start. Start must run before Shutdown, since Shutdown
 * calls the worker without a null check, and before Open, which otherwise ends at its first Sleep
 * call. Open then loops, waiting 20 minutes per pass, until Shutdown clears m_bRunning. Add,
 * Clear, Shutdown and each loop pass are wrapped in BeginUpdate, SaveCheckpoint and EndUpdate,
 * which query the worker under m_sName and return false while no worker exists.
 */
using System;

namespace GarlaDor.Network
{
	public class ServerCollection: GarlaDor.Services.ILifecycle
	{
		/************************************private VARS Globals ********/
		private GarlaDor.Common.ObjectDictionary m_oServers = null;
		private string m_sName = "IBosLwWorkflow.CBosServerCollection";
		private GarlaDor.Services.IServiceRunner m_oCtrlProc = null;
		private bool m_bRunning = false;
	
		/************************************private CONSTR **********/
		private ServerCollection()
		{
		
		}
	
		/// <summary>
		/// The name becomes prefix, underscore, default name; for example "web" gives
		/// "web_IBosLwWorkflow.CBosServerCollection", and the worker is queried under that name.
		/// </summary>
		public ServerCollection(string prefix)
		{
			m_sName = prefix + "_" + m_sName;
			m_oServers = new GarlaDor.Common.ObjectDictionary();
		}
		/************************************public METHODS ********/

		public string Add(string key, INetServer objServer)
		{	
			BeginUpdate();
			SaveCheckpoint();
			// A null or empty key or a null server leaves the collection untouched, but the key is
			// still returned.
			if(key != null && objServer != null && key != "")
			{
				m_oServers.ReplaceEntry("delete_",key,objServer);
			}
			EndUpdate();        	
			return key;
        }
		public string CreateUniqueKey(string key) 
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			if(key != null)
			{
				// Result is key, semicolon, current tick count, for example "srv;<ticks>"; a null
				// key gives an empty string, and two calls within one tick return the same string.
				long ticks = System.DateTime.Now.Ticks;
				sb.Append(key);
				sb.Append(";");
				sb.Append(ticks.ToString());
			}
			return sb.ToString();
		}
		public void Clear(string key)
		{
			BeginUpdate();
			SaveCheckpoint();
			if(key != null && key != "")
			{
				// Entries are renamed rather than removed, for example "alpha" becomes
				// "delete_alpha", the same prefix Add passes to ReplaceEntry.
				m_oServers.RenameKey(key,"delete_"+key);
			}
			EndUpdate();        
        }
		public void Shutdown() 
		{
			BeginUpdate();       
            SaveCheckpoint();
			m_bRunning = false;
			if(m_oCtrlProc.IsHealthy())
			{
				m_oCtrlProc.Reset();
			}
			EndUpdate();	
		}
		public void Open() 
		{
			try
			{
				m_bRunning = true;
				int sleepTime = 1200000;// 20 minutes
				// Shutdown ends the loop only once the current Sleep returns; any exception also
				// ends Open silently.
				while(m_bRunning)
				{
					BeginUpdate();  
					/****** put the thread to sleep */
					m_oCtrlProc.Sleep(sleepTime);
					SaveCheckpoint();
					EndUpdate(); 
				}// while loop
			}
			catch(System.Exception)
			{
			}        
		}
		
		public int Count()
		{
            return m_oServers.Count();
		}
		public INetServer GetServer(int index)
		{
			INetServer objServer = null;
			object entry = m_oServers.Get(index);
			if(entry != null)
			{
				objServer = (INetServer)entry;
			}
			return objServer;
		}
		public string GetName() 
		{
			return m_sName;
		}
		public void Start()
		{
			m_oCtrlProc = new GarlaDor.Services.WorkerProcess(this);
			m_oCtrlProc.Unregister(m_sName); 
			m_oCtrlProc.Start();
		}
		public void Stop()
		{
			if(m_oCtrlProc != null && !m_oCtrlProc.IsPaused())
			{
				m_oCtrlProc.Stop();
			}
		}
		
		public string GetStateInfo() 
		{
			string info = "no state info available";
			if(m_oCtrlProc != null)
			{
				info = m_oCtrlProc.GetName();
			}
			return info;
		}
		/****************************** synchronization **********************************/

		public bool SaveCheckpoint()
		{
			bool ret = false;
			if(m_oCtrlProc != null)
			{
				ret = m_oCtrlProc.IsRegistered(m_sName);
			}
			return ret;
		}
		public void StopProcess()
		{

			if(m_oCtrlProc != null && m_oCtrlProc.IsHealthy())
			{
				m_oCtrlProc.Reset();
			}
		}
		public bool BeginUpdate()
		{
			bool ret = false;
			if(m_oCtrlProc != null)
			{
				ret = m_oCtrlProc.IsAllowed(m_sName);
			}
			return ret;
		}
		public bool EndUpdate()
		{
			bool ret = false;
			if(m_oCtrlProc != null)
			{
				ret = m_oCtrlProc.IsBlocked(m_sName);
			}
			return ret;
		}
	

	}
}
