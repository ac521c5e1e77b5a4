namespace GarlaDor.Http
{
	using System;

	using GarlaDor.Common;
	using Proxy = GarlaDor.Services;

	public class TrustController : Proxy.ILifecycle
	{
		public static TrustController OBJ_WHITELIST = null;

		
		private GarlaDor.Common.ObjectDictionary m_objEntries			= null;
		private	string				m_sName  					= "IBosLwWorkflow.CIdnCCDTrustCtrl";
		private	Proxy.IServiceRunner		m_oCtrlProc         = null;
		private	bool				m_bRunning 					= false;
		
		private IdnTrustQueue		m_objTrustQueue				= null;
		private IdnTrusts			m_objTrusts					= null;

		private string				m_sTrustFile				= "";
		private	long				m_lTrustTime				= 0;

		private	TrustController()
		{
		}

		public static void SET_TrustCtrl( TrustController objWhiteList )
		{
			OBJ_WHITELIST = objWhiteList;
		}

		public static TrustController GET_TrustCtrl()
		{
			return OBJ_WHITELIST;
		}

		public TrustController( IdnTrusts objTrusts, string sTrustFile )
		{
			m_objTrustQueue				= new IdnTrustQueue();
			m_objTrusts					= objTrusts;
			m_sTrustFile				= sTrustFile;
			m_lTrustTime				= GetFileTime( sTrustFile );
		}

		public bool CheckTrust( string sName, string sValue )
		{
			bool e						= false;

			if ( TryEnter() )
			{
				EnterLock();
				e = m_objTrusts.ContainsTrust( sName, sValue );
				ExitLock();
			}


			return e;	
		}

		public void QueueTrust( string sName, string sValue )
		{
			IdnTrust objTrustAssign = new IdnTrust( sName, sValue );
			
			if ( TryEnter() )
			{
				EnterLock();
				m_objTrustQueue.Enqueue( objTrustAssign );
				ProcessQueue();
				ExitLock();
			}
	
		}

		public IdnTrusts GetTrustStore()
		{
			return m_objTrusts;
		}

		public ResultBase AddIdnCCDTrust( string sName, string sValue )
		{
			ResultBase e = new SuccessResult();

			try 
			{
				e = m_objTrusts.AddIdnCCDTrust( sName, sValue );
				if ( e.IsValid() )
				{
					TryEnter( 30000 );
					EnterLock();
					RefreshTrusts();
					ExitLock();
				}
			}
			catch ( Exception ex )
			{
				e = IdnErrorProvider.GetError( "CIdnCCDTrustCtrl.AddIdnCCDTrust", ex.Message );
			}

			return e;		
		}

		public ResultBase DeleteIdnCCDTrusts( StringTable objIdnCCdTrusts )
		{
			ResultBase e = new SuccessResult();

			try 
			{
				e = m_objTrusts.DeleteTrusts( objIdnCCdTrusts );
				if ( e.IsValid() )
				{
					TryEnter( 30000 );
					EnterLock();
					RefreshTrusts();
					ExitLock();
				}
			}
			catch ( Exception ex )
			{
				e = IdnErrorProvider.GetError( "CIdnCCDTrustCtrl.DeleteIdnCCDTrusts", ex.Message );
			}

			return e;		
		}

		public void Shutdown()
		{
			TryEnter( 30000 );
			EnterLock();
			m_bRunning 		= false;
			if ( m_oCtrlProc.IsHealthy() )
			{
				m_oCtrlProc.Reset();
			}
			ExitLock();		
		}

		public void Open()
		{
			try
			{
				m_bRunning = true;

				int sleepTime = 60000;

				while( m_bRunning )
				{
					TryEnter( 30000 );
					m_oCtrlProc.Sleep( sleepTime );
					EnterLock();
					if ( m_bRunning )
					{
						RefreshTrusts();
						ProcessQueue();
					}
					ExitLock();
				}
			}
			catch ( Exception ) {}

		}

		public int Count()
		{
			return m_objEntries.Count();
		}

		public string GetName()
		{
			return m_sName;
		}

		public void Start()
		{
			m_oCtrlProc = new Proxy.WorkerProcess( this );
			m_oCtrlProc.Unregister( m_sName );
			m_oCtrlProc.Start();
		}

		public void Stop()
		{
			if ( m_oCtrlProc != null )
			{
				if ( !m_oCtrlProc.IsPaused() )
				{
					m_oCtrlProc.Stop();			
				}
			}
		}

		public string GetState()
		{
			string e = "no state info available";
		
			if ( m_oCtrlProc != null )
			{
				e = m_oCtrlProc.GetName();
			}
		
			return e;
		}

		public bool EnterLock()
		{
			bool e = false;
			if ( m_oCtrlProc != null )
			{ 
				e = m_oCtrlProc.IsRegistered( m_sName );
			}
			return e;
		}

		public void ReleaseLock()
		{
			if ( m_oCtrlProc != null )
			{
				if ( m_oCtrlProc.IsHealthy() )
				{
					m_oCtrlProc.Reset();
				}
			}
		}

		public bool TryEnter()
		{
			bool e = false;
			if ( m_oCtrlProc != null )
			{ 
				e = m_oCtrlProc.IsAllowed( m_sName );
			}
			return e;
		}

		public bool TryEnter( int timeout )
		{
			bool e = false;
			if ( m_oCtrlProc != null )
			{ 
				e = m_oCtrlProc.IsAllowed( m_sName, timeout );
			}
			return e;
		}

		public bool ExitLock()
		{
			bool e = false;
			if ( m_oCtrlProc != null )
			{ 
				e = m_oCtrlProc.IsBlocked( m_sName );
			}
			return e;
		}

		private long GetFileTime( string sFile )
		{
			long e = 0;
			try 
			{
				e = System.IO.File.GetLastWriteTime( sFile ).Ticks;
			}
			catch ( Exception ) 
			{
			}

			return e;
		}

		// 
		//	Nachtraegliche WhiteList Eintraege
		//  laden und wieder abarbeiten.
		//

		private void ProcessQueue()
		{
			try 
			{
				int max = m_objTrustQueue.Length();
				
				for ( int i = 0;i<max; i++ )
				{ 
					IdnTrust objTrustAssign	= m_objTrustQueue.Dequeue();	
					m_objTrusts.MergeTrust( objTrustAssign );
				}

				if ( max > 0 )
				{
					m_objTrusts.SaveTrusts( m_sTrustFile );
					m_lTrustTime = GetFileTime( m_sTrustFile );
				}

			}
			catch ( Exception ) 
			{
			}
		}

		// 
		//	IDN CCD Protokolle auffrischen falls Sie
		// 	neu aufgesetzt wurden.
		//

		private void RefreshTrusts()
		{
			try 
			{
				long ct	= GetFileTime( m_sTrustFile );
				if ( ct > m_lTrustTime )
				{
					// neues White List einlesen
					IdnTrusts objNewTrusts = new IdnTrusts();
					ResultBase objError =  objNewTrusts.LoadTrusts( m_sTrustFile );
					if ( objError.IsValid() ) 
					{
						m_objTrusts = objNewTrusts;
						m_lTrustTime = ct;
					}
				}

			}
			catch ( Exception ) 
			{
			}
		}

	}//end TrustController
}
