namespace GarlaDor.Http
{
	using System;
	using Proxy = GarlaDor.Services;

	using GarlaDor.Common;

	public class SessionController : GarlaDor.Services.ILifecycle
	{
		public static SessionController OBJ_SCTRL = null;
		
		private GarlaDor.Common.ObjectDictionary m_objSessions			= null;
		private	string				m_sName  					= "IBosLwWorkflow.CIdnCCDSessionCtrl";
		private	GarlaDor.Services.IServiceRunner		m_oCtrlProc                 = null;
		private	bool				m_bRunning 					= false;

		private string				m_sProtocolFile				= "";
		private	long				m_lProtocolTime				= 0;
		private IdnCharCollisions	m_objCharCollisions			= null;
		private	UnicodeCollisionList	m_objCollisionList		= null;
		private bool				m_bReloading				= false;

		private	SessionController()
		{
		}

		public int FindIndex( int nUnicode )
		{
			int e = -1;
			if ( m_bReloading )
			{
				TryEnter(); // lock
				e = m_objCollisionList.Exists( nUnicode );
			}
			else
			{
				e = m_objCollisionList.Exists( nUnicode );
			}
			return e;
		}

		public GarlaDor.Common.ResultBase UpdateCharCollisions( int nUnicode, string sDescription, GarlaDor.Common.StringTable objIdnCCdChars )
		{
			GarlaDor.Common.ResultBase e = new GarlaDor.Common.SuccessResult();

			try 
			{
				e = m_objCharCollisions.UpdateCharCollision( nUnicode, sDescription, objIdnCCdChars );
				if ( e.IsValid() )
				{
					TryEnter( 30000 );
					EnterLock();
					RemoveExpiredSessions();
					RefreshProtocol();
					ExitLock();
				}
			}
			catch ( Exception ex )
			{
				e = IdnErrorProvider.GetError( "CIdnCCDSessionCtrl.UpdateCharCollisions", ( ex.Message + ";" + FormatContext( "origin wy0:--s1-- desc:--s2--", nUnicode.ToString(), sDescription ) ) );
			}

			return e;		
		}

		public GarlaDor.Common.ResultBase DeleteCharCollisions( GarlaDor.Common.StringTable objIdnCCdChars )
		{
			GarlaDor.Common.ResultBase e = new GarlaDor.Common.SuccessResult();

			try 
			{
				e = m_objCharCollisions.DeleteCharCollisions( objIdnCCdChars );
				if ( e.IsValid() )
				{
					TryEnter( 30000 );
					EnterLock();
					RemoveExpiredSessions();
					RefreshProtocol();
					ExitLock();
				}
			}
			catch ( Exception ex )
			{
				e = IdnErrorProvider.GetError( "CIdnCCDSessionCtrl.DeleteCharCollisions", ex.Message );
			}

			return e;		
		}

		public GarlaDor.Common.ResultBase ReloadProtocol()
		{
			GarlaDor.Common.ResultBase e = new GarlaDor.Common.SuccessResult();

			try 
			{

				if ( e.IsValid() )
				{
					TryEnter( 30000 );
					EnterLock();
					RemoveExpiredSessions();
					RefreshProtocol();
					ExitLock();
				}
			}
			catch ( Exception ex )
			{
				e = IdnErrorProvider.GetError( "CIdnCCDSessionCtrl.ReloadProtocol", ex.Message );
			}

			return e;		
		}

		public CharCollision GetCollision( int index )
		{
			CharCollision e		= null;
			if ( m_bReloading )
			{
				TryEnter(); // lock
				e = m_objCollisionList.Get( index );
			}
			else
			{
				e = m_objCollisionList.Get( index );
			}
			return e;
		}

		public SessionController( string sPrefix, string sProtocolFile, IdnCharCollisions objIdnCCD, UnicodeCollisionList objIdnCCDAccess )
		{
			m_sName					= sPrefix + "_" + m_sName;
			m_objSessions			= new GarlaDor.Common.ObjectDictionary();
			m_sProtocolFile			= sProtocolFile;
			m_lProtocolTime			= GetFileTime( sProtocolFile );
			m_objCharCollisions		= objIdnCCD;
			m_objCollisionList		= objIdnCCDAccess;
		}

		public static void SET_Instance( SessionController objInstance )
		{
			OBJ_SCTRL = objInstance;
		}

		public static SessionController GET_Instance()
		{
			return OBJ_SCTRL;
		}

		public IdnCharCollisions GetCharCollisionStore()
		{
			return m_objCharCollisions;
		}

		public string Add( string sSessionId, IdnCcdSession objSession )
		{		
			if ( sSessionId != null && objSession != null && sSessionId != "" )
			{
				if ( TryEnter() )
				{
					EnterLock();
					m_objSessions.ReplaceEntry( "delete_", sSessionId, objSession );
					ExitLock();
				}
			}
		
			return sSessionId;
		}

		public bool Contains( string sSessionId )
		{
			bool e = false;

			if ( TryEnter() )
			{
				EnterLock();
				e = m_objSessions.Contains( sSessionId );
				ExitLock();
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
					TryEnter();
					EnterLock();
					if ( m_bRunning )
					{
						RemoveExpiredSessions();
						RefreshProtocol();
					}
					ExitLock();
				}
			}
			catch ( Exception ) {}

		}

		public int Count()
		{
			return m_objSessions.Count();
		}

		public IdnCcdSession GetSession( string sSessionId )
		{
			IdnCcdSession e = null;
		
			lock ( m_objSessions )
			{ 
				object entry = m_objSessions.Get( sSessionId );
				if ( entry != null )
				{
					e = (IdnCcdSession)entry;
				}
			}

			return e;
		}

		public IdnCcdSession GetSession( int index )
		{
			IdnCcdSession e = null;
		
			object entry = m_objSessions.Get( index );
			if ( entry != null )
			{
				e = (IdnCcdSession)entry;
			}
			return e;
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

		private string FormatContext( string sText, string s1, string s2 )
		{
			string e = "CONTEXT: ";
			try 
			{
				sText = sText.Replace( "--s1--", s1 );
				sText = sText.Replace( "--s2--", s2 );
				e += sText;
			}
			catch ( Exception ) 
			{
			}
			e += " ";

			return e;
		}

		private void RemoveExpiredSessions()
		{
			try 
			{
				int sz = m_objSessions.Count();
				for( int i=0; i<sz; i++ )
				{
					IdnCcdSession objSession = (IdnCcdSession)m_objSessions.Get( i );
					string sSessionId = m_objSessions.GetKeyAsString( i );
					long now = DateTime.Now.Ticks;

					if ( now > objSession.GetTimeout() )
					{
						Clear( sSessionId );
					}
				}			
			}
			catch ( Exception ) 
			{
			}
		}

		public void Clear( string sSessionId )
		{
			if ( sSessionId != null && sSessionId != "" ) 
				m_objSessions.RenameKey( sSessionId, "delete_"+sSessionId );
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
		//	Protokolle auffrischen falls Sie
		// 	neu aufgesetzt wurden.
		//

		private void RefreshProtocol()
		{
			try 
			{
				long ct	= GetFileTime( m_sProtocolFile );
				if ( ct > m_lProtocolTime )
				{
					m_bReloading = true;
					// neues Protokoll einlesen
					IdnCharCollisions objNewCollisions = new IdnCharCollisions();
					GarlaDor.Common.ResultBase objError =  objNewCollisions.LoadFile( m_sProtocolFile );
					if ( objError.IsValid() ) 
					{
						m_objCharCollisions = objNewCollisions;
						m_objCollisionList = new UnicodeCollisionList();
						objNewCollisions.FillAccessList( m_objCollisionList );
						m_lProtocolTime = ct;
					}
				}

			}
			catch ( Exception ) 
			{
			}

			m_bReloading = false;
		}

	}//end SessionController
}
