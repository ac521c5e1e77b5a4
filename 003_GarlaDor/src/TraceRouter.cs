/*
 * Keeps a process-wide table that maps keys to trace file paths and trace levels, and routes
 * messages to a shared TraceFileWriter. CREATE_TRACE or ADD must run first; until then every trace
 * call returns without writing. Level-aware calls look up a level under a second key and write
 * only when the call's level does not exceed it. All failures are swallowed.
 */
using System;
using GarlaDor.Common;

namespace GarlaDor
{
	/// <summary>
	/// Klasse für Traceopenrationen
	/// </summary>
	public class TraceRouter
	{
		public TraceRouter()
		{}

		
		public static int				TRACE_LEVEL_UPPER_BORDER = 3;
		public static int				TRACE_LEVEL_LOWER_BORDER = 0;
		public static TraceFileWriter		TRACEING_OBJ	= null;
		public static StringTable	TRACEING_FILES	= null;


		/// <summary>
		/// erstellt die TRACE Objecte
		/// </summary>
		public static void CREATE_TRACE()
		{
			if( TRACEING_OBJ == null && TRACEING_FILES == null )
			{
				TRACEING_OBJ	= new TraceFileWriter();
				TRACEING_FILES	= new StringTable();
			}
		}
		//end CREATE_TRACE()

		public static void ADD( string sFileKey, string sFile )
		{
			if( TRACEING_OBJ == null && TRACEING_FILES == null )
			{
				CREATE_TRACE();
			}
			TRACEING_FILES.Add( sFileKey, sFile );
		}

		public static void TRACE( string sFileKey, string sMessage )
		{
			try
			{
				if( TRACEING_OBJ != null && TRACEING_FILES != null )
				{
					string	sFile	= TRACEING_FILES.Get( sFileKey );
					if( sFile != null && sFile != "" )
					{
						TRACEING_OBJ.AppendTimestampedLines( sMessage, sFile );
					}
				}
			}
			catch {}
		}

		public static void TRACE( string sFileKey, string sLevelKey, string sMessage, int tracelevel )
		{
			try
			{
				if( TRACEING_OBJ != null && TRACEING_FILES != null )
				{
					string	sFile	= TRACEING_FILES.Get( sFileKey );
					string	sLevel	= TRACEING_FILES.Get( sLevelKey );
					if( sFile != null && sFile != "" )
					{
						// A missing or empty level entry falls back to TRACE_LEVEL_UPPER_BORDER
						// (3). A stored "1" lets tracelevel 0 and 1 through but skips 2, and a
						// non-numeric entry makes int.Parse throw, so nothing is written.
						int		iLevel	= TRACE_LEVEL_UPPER_BORDER;
						if( sLevel != null && sLevel != "" )
						{
							iLevel	= int.Parse( sLevel );
						}
						if( tracelevel <= iLevel )
						{
							TRACEING_OBJ.AppendTimestampedLines( sMessage, sFile );
						}
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Uses the same level filter as TRACE, but sFile is a path given directly rather than a
		/// key, and the table must still exist.
		/// </summary>
		public static void TRACE_2_FILE( string sFile, string sLevelKey, string sMessage, int tracelevel )
		{
			try
			{
				if( TRACEING_OBJ != null && TRACEING_FILES != null )
				{
					string	sLevel	= TRACEING_FILES.Get( sLevelKey );
					if( sFile != null && sFile != "" )
					{
						int		iLevel	= TRACE_LEVEL_UPPER_BORDER;
						if( sLevel != null && sLevel != "" )
						{
							iLevel	= int.Parse( sLevel );
						}
						if( tracelevel <= iLevel )
						{
							TRACEING_OBJ.AppendTimestampedLines( sMessage, sFile );
						}
					}
				}
			}
			catch {}
		}

		/// <summary>
		/// Returns an empty string, never null, when tracing is not set up or the key has no entry.
		/// </summary>
		public static string GET_TRACE_FILE( string sFileKey )
		{
			string	sFile	= "";
			try
			{
				if( TRACEING_OBJ != null && TRACEING_FILES != null )
				{
					sFile	= TRACEING_FILES.Get( sFileKey );
					if( sFile == null )
					{
						sFile	= "";
					}
				}
			}
			catch {}
			return sFile;
		}

		public static void TRACE_HEX( string sFileKey, byte[] data )
		{
			try
			{
				if( TRACEING_OBJ != null && TRACEING_FILES != null )
				{
					string	sFile	= TRACEING_FILES.Get( sFileKey );
					if( sFile != null && sFile != "" )
					{
						string	sTemp	= "";
						// Each byte becomes two uppercase hex digits followed by ';', and the
						// trailing ';' is trimmed, so {0x0A, 0xFF} is written as 0A;FF and an
						// empty array as an empty line.
						for( int iLeast=0; iLeast < data.Length; iLeast++ )
						{
							sTemp	+= data[iLeast].ToString("X2") + ";";
						}
						sTemp	= sTemp.TrimEnd( new char[] {';'} );
						TRACEING_OBJ.AppendTimestampedLines( sTemp, sFile );
					}
				}
			}
			catch {}
		}
	}
}
