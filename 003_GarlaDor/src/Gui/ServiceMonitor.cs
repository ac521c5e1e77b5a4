using System;
using System.ServiceProcess;
using GarlaDor.Common;

using GarlaDor.Services;


namespace GarlaDor.Gui
{
	public class ServiceMonitor : ILifecycle
	{

		private		ErrorList m_oErrorQueue;
		private int m_nSleepTimeMs;
		private string m_szServiceName;

		private GuiObserverCallback m_GuiCallback;
		
		private string m_szThreadName = "ClsServiceDetection_";

		private IServiceRunner m_oProc = null;
		private ServiceMonitor(){}
		
		public ServiceMonitor(  GuiObserverCallback guiCallback, string szServiceName )
		{
			try
			{
				m_szServiceName = szServiceName;
				m_szThreadName +=m_szServiceName;
				m_GuiCallback =  guiCallback;

				m_nSleepTimeMs = 5000;

			}
			catch(Exception e) 
			{
			}
		}
		private bool m_bKeepRunning = false;



		public bool IsWorkerRunning( )
		{
			return m_oProc.IsRegistered(m_szThreadName);
		}

		public bool IsWorkerPaused( )
		{
			return m_oProc.IsAllowed(m_szThreadName);
		}

		public bool IsWorkerStopped( )
		{
			return m_oProc.IsBlocked(m_szThreadName);
		}

		public string GetName( )
		{
			return m_szThreadName;
		}

		public void Start()
		{
			m_oProc = new WorkerProcess(this);

			m_oProc.Unregister(m_szThreadName);
			m_oProc.Start();
		}

		public void Stop()
		{
			if(m_oProc != null )
			{
				if(!m_oProc.IsPaused())
				{
					m_oProc.Stop();
				}
			}
		}

		public void Open()
		{
			try
			{
				m_bKeepRunning = true;
				int nSleepTime = m_nSleepTimeMs;
				m_oProc.Sleep( nSleepTime );

				while(m_bKeepRunning)
				{
					IsWorkerPaused();
					if(m_bKeepRunning)
					{
						IsWorkerRunning();
						string szState = GET_ServiceControllerState();
						StringTable objReturn = new StringTable();

						objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,szState );
						m_GuiCallback( objReturn );

						IsWorkerStopped();
						m_oProc.Sleep( nSleepTime );
					}
				}
			}
			catch(Exception e) 
			{
			}
		}
		
		public void Pause( )
		{
			if(m_oProc != null )
			{
				if(!m_oProc.IsPaused())
				{
					m_oProc.Reset();
				}
			}
		}

		public void Shutdown( )
		{
			IsWorkerPaused();
			IsWorkerRunning();
			m_bKeepRunning = false;
			if(m_oProc.IsHealthy())
			{
				m_oProc.Reset();
			}
			IsWorkerStopped();
		}
		
		
		public void StartService( string [] args )
		{
			StartServiceByName(args);
		}

		public void StopService( )
		{
			StopServiceByName();
		}

		
		private void StartServiceByName( string [] args )
		{
			try
			{
				ServiceController oController	= new ServiceController(m_szServiceName);
				if(oController != null)
				{
					if(oController.Status == ServiceControllerStatus.Stopped)
					{
						
						StringTable objReturn = new StringTable();

						objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,"service is starting" );
						m_GuiCallback( objReturn );


						oController.Start( args );

						
						objReturn = new StringTable();

						objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,"service is started" );
						m_GuiCallback( objReturn );
						
					}
				}
				else
				{
					throw new Exception("error... service state: "+oController.Status.ToString());
				}
			}
			catch(Exception e)	
			{
				StringTable objReturn = new StringTable();

				objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,e.Message );
				m_GuiCallback( objReturn );
			}
		}
		
		private void StopServiceByName( )
		{
			try
			{
				ServiceController oController	= new ServiceController(m_szServiceName);
				if(oController != null)
				{
					if(oController.Status == ServiceControllerStatus.Running)
					{
						StringTable objReturn = new StringTable();

						objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,"service is stopping" );
						m_GuiCallback( objReturn );


						oController.Stop();

						
						objReturn = new StringTable();

						objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,"service is stopped" );
						m_GuiCallback( objReturn );

					}
				}
				else
				{
					throw new Exception("error... service state: "+oController.Status.ToString());
				}
			}
			catch(Exception e)	
			{
				StringTable objReturn = new StringTable();

				objReturn.Add( GuiConstants.GUI_OBSERVER_ValueKey_State,e.Message );
				m_GuiCallback( objReturn );
			}
		}
		
		private string GET_ServiceControllerState( )
		{
			string szRet = "no state available";
			try
			{
				ServiceController oController	= new ServiceController(m_szServiceName);
				if(oController != null)
				{
					if(oController.Status == ServiceControllerStatus.Running)
					{
						szRet = "started";
					}
					else if(oController.Status == ServiceControllerStatus.Stopped)
					{
						szRet = "stopped";
					}
					else if(oController.Status == ServiceControllerStatus.StartPending)
					{
						szRet = "is starting";
					}
					else if(oController.Status == ServiceControllerStatus.StopPending)
					{
						szRet = "is stopping";
					}
					else if(oController.Status == ServiceControllerStatus.Paused)
					{
						szRet = "paused";
					}	
					else if(oController.Status == ServiceControllerStatus.PausePending)
					{
						szRet = "service pause is pending";
					}
					else if(oController.Status == ServiceControllerStatus.ContinuePending)
					{
						szRet = "service continue is pending";
					}
				}
			}
			catch(Exception e)	
			{
			}
			
			return szRet;
		}
	}
}
