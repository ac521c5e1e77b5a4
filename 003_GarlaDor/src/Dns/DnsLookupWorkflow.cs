/*
 * Runs a DNS lookup worker loop under the control of a service runner that Start creates, so Start
 * must come before Open, Shutdown, Acquire, Release, CheckState, Yield or IsRunning. Each pass of
 * Open takes the trigger, checks state, pulls one request from RequestRegistry and gives it a
 * lookup id from RequestIdPool. It then either runs the request's lookup or answers it with rcode
 * 1. After that it releases the trigger and sleeps. Shutdown clears the shared running flag so the
 * loop ends after its current pass, and exceptions end the loop and land in a lazily built error
 * list.
 */
using System;
using System.Net.Sockets;
using System.Timers;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Services;
using Timer=System.Threading.Timer;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Summary description for DnsLookupWorkflow.
	/// </summary>
	public class DnsLookupWorkflow : ILifecycle
	{
		private DnsLookupWorkflow()
		{
		}

		public DnsLookupWorkflow(string sConfigName, INetServer objLookupProcess)
		{
			// Field initialisers run before this body, so config "A" gives the name
			// "IBosLwWorkflow.CLookupProcess.A"; this name is the key handed to the runner's
			// register, allow and block calls.
			m_sName = m_sName + "." + sConfigName; 
			m_oLookupProcess = objLookupProcess;
		}

		//-- Public interface for process control
		//-- stop process
		public void Shutdown()
		{
			Acquire();//wait for trigger
			CheckState();//wait for command
			// With the flag cleared, a pass of Open already waiting skips the request work and the
			// loop then exits.
			m_bRunning = false;
			if (m_oCtrlProc.IsHealthy())
			{
				m_oCtrlProc.Reset();//Stop thread
			}
			Release(); //release trigger
		}
		//start process
		public void Open()
		{
			try
			{
				m_bRunning = true;
				//#2nd watch dog loop
				int timecountdown = Int32.MaxValue;
				while ( m_bRunning == true)
				{
					Acquire();//#1 wait for trigger
					CheckState();//#2 wait for command

					// The flag is read again after waiting, because Shutdown may have cleared it
					// while this pass was blocked.
					if ( m_bRunning == true )//check if previous trigger cancel the current
					{

						ushort id =0;
							//#4 get request from process
							DnsRequest mydata = GetRequest();
							//#5 get id from pool
							id = RequestIdPool.SYNC_GET_ID();
							// An id of 0 from the pool is treated as none available, and the
							// request is answered with rcode 1 without a lookup.
							if ( id == 0x00)
							{
								ErrorRequest(mydata, (ushort)1);
							}
							else
							{
								mydata.LookupId = id;
								// Prepare runs only after LookupId is set; if it reports errors,
								// the request gets rcode 1 instead of a lookup.
								mydata.Prepare();

								if (mydata.HasErrors == true)
								{
									ErrorRequest(mydata, (ushort)1);
								}
								else
								{
									//#7 process request
									ProcessRequest(mydata);
								}
							}
					}

					Release();//#8 release trigger
					m_oCtrlProc.Sleep(timecountdown);//#9 wait a newtrigger
				}
			}
			catch( System.Exception ex)
			{
				// Any exception ends the loop: the trigger is released, the error is recorded and
				// Open returns.
				Release();//release trigger
				AddLastError( GarlaDor.Common.ErrorCatalog.GetError("CWflDnsLookup.StartWorkflow", ex.Message) );
			}
		}

		public bool IsRunning()
		{
			bool bResult = false;

			// This reports the runner's health, not the m_bRunning flag.
			if (m_oCtrlProc.IsHealthy())
			{
				bResult = true;
			}

			return bResult;
		}

		public string GetName()
		{
			return m_sName;
		}

		//-- start the control thread
		public void Start()
		{
			m_oCtrlProc = new GarlaDor.Services.WorkerProcess(this);
			m_oCtrlProc.Unregister(m_sName);
			m_oCtrlProc.Start();
		}

		public void Stop()
		{
			if (m_oCtrlProc !=null)
			{
				// Nothing happens if Start was never called or the runner is paused.
				if ( !m_oCtrlProc.IsPaused())
				{
					m_oCtrlProc.Stop();
				}
			}
		}

		public string GetState()
		{
			string sResult = "no state info available";

			if (m_oCtrlProc != null)
			{
				sResult = m_oCtrlProc.GetName();
			}

			return sResult;
		}

		public bool CheckState()
		{
			return m_oCtrlProc.IsRegistered(m_sName); 
		}

		public void Yield()
		{
			if ( m_oCtrlProc.IsHealthy())
			{
				m_oCtrlProc.Reset();
			}
		}

		public bool Acquire()
		{
			return m_oCtrlProc.IsAllowed(m_sName);
		}

		public bool Release()
		{
			return m_oCtrlProc.IsBlocked(m_sName);
		}

		DnsRequest GetRequest()
		{
			return RequestRegistry.SYNC_GET_REQUEST_4_LOOKUP();
		}

		void AddLastError(ErrorList oErr)
		{
			// The list is created on the first error, so Error stays null until one is recorded.
			if (m_oLastErrLst != null)
			{
				m_oLastErrLst.Add(oErr);
			}
			else
			{
				m_oLastErrLst = new ErrorList(oErr);
			}
		}

		//--  work method
		void ProcessRequest(DnsRequest oRequ)
		{
			oRequ.LookupRequest();
		}

		void SetLookupFinished(DnsRequest oRequ)
		{
			RequestRegistry.SYNC_REQUEST_STATE(oRequ, DnsProtocolState.DnsLookupFinished, ProcessingState.Waiting );
		}

		void ErrorRequest(DnsRequest oRequ, ushort rcode)
		{
			oRequ.ErrorRequest(rcode);
		}

		void ReleaseId(DnsRequest oRequ)
		{
			RequestIdPool.SYNC_RESET_ID(oRequ.LookupId);
		}

		public void MarkFinished(DnsRequest oRequ)
		{
			RequestRegistry.SYNC_REQUEST_STATE(oRequ, DnsProtocolState.DnsFinished );
		}

		void RemoveRequest(DnsRequest oRequ)
		{
			RequestRegistry.SYNC_REMOVE(oRequ);
		}

		//------------------------
		//      Object members
		//------------------------

		//-- Control objct
		GarlaDor.Services.IServiceRunner m_oCtrlProc = null;

		//-- State Variable
		bool m_bRunning = false;
		//--- Error Most recent Errors
		ErrorList m_oLastErrLst = null;

		//--query/conclusion data
		string m_sName = "IBosLwWorkflow.CLookupProcess"; //uniqueidentifier
		
		//-- Reference
		INetServer m_oLookupProcess = null;

		#region Proeprty
		public ErrorList Error
		{
			get
			{
				return m_oLastErrLst;
			}
		}
		public bool HasErrors
		{
			get
			{
				bool bResult = false;
				// True only when a list exists and holds at least one entry.
				if ( m_oLastErrLst != null)
				{
					if ( m_oLastErrLst.Count() > 0 )
					{
						bResult = true;
					}
				}
				return bResult;
			}
		}
		#endregion
	};
}
