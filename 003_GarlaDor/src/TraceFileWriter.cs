/*
 * Appends trace text or raw bytes to files whose paths may contain a --date-- placeholder, which
 * is replaced by the current day-month-year without zero padding. Every write method takes the
 * same steps: expand the path, create missing intermediate folders, open the file for shared
 * append, write, and close. Any exception is caught and dropped, so callers never see a failed
 * write. The text methods add a .txt suffix and differ only in whether lines after the first get a
 * timestamp prefix, while WriteBytes appends the bytes unchanged.
 */
using System;
using System.IO;
using System.Text;

using GarlaDor;

namespace GarlaDor
{
	/// <summary>
	/// Klasse, um Debug-Meldungen in Textdatei(en) zu schreiben.
	/// </summary>
	public class TraceFileWriter
	{
		/// <summary>
		/// An empty path makes every write method return without touching the disk.
		/// </summary>
		public static string	FILE_ERR	= "";
		public static string	FILE_TRACE	= "";

        public TraceFileWriter()
		{}

		/// <summary>
		/// Writes to sFile plus .txt and puts a timestamp before every line after the first; the
		/// first line of sMessage gets no prefix.
		/// </summary>
		public void AppendTimestampedLines( string sMessage, string sFile )
		{
			try
			{

				if( sFile != "" )
				{
					sFile	+= ".txt";
					sFile	= sFile.Replace( "--date--", DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year );

					// Splitting on the separator lets the loop rebuild the folder chain: for
					// /a/b/x.txt the parts are "", a, b and x.txt, so sPath starts at the
					// separator and /a, then /a/b, are created.
					string[]	sParts	= sFile.Split( AppGlobals.FOLDER_SEPARATOR );
					string		sFileName	= sParts[sParts.Length-1];
					if( !Directory.Exists( sFile.Replace(sFileName,"") ) )
					{
						string	sPath	= sParts[0];
						if( sPath == "" )
						{
							sPath	= ""+AppGlobals.FOLDER_SEPARATOR;
						}
					
						// Folders are only created below a first part that already exists. A
						// relative path like logs/a/x.txt needs logs to exist, otherwise nothing
						// is created and opening the file fails silently.
						if( Directory.Exists( sPath ) )
						{
							for( int i=1; i<sParts.Length-1; i++ )
							{
								sPath			= sPath.TrimEnd( AppGlobals.FOLDER_SEPARATOR )+AppGlobals.FOLDER_SEPARATOR+sParts[i];
								if( !Directory.Exists( sPath ) )
								{
									Directory.CreateDirectory( sPath );
								}
							}
						}
					}

					// The timestamp fields are unpadded, so one-digit values stay one digit. The
					// file is then opened for append, which creates it when missing, and shared
					// for reading and writing so other calls or readers may hold it open at the
					// same time.
					string	sTimestamp	= DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year+" "+DateTime.Now.Hour+":"+DateTime.Now.Minute+":"+DateTime.Now.Second+"."+DateTime.Now.Millisecond;
					using FileStream	fileStream	= new FileStream( sFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
					StreamWriter		streamWriter= new StreamWriter( fileStream, Encoding.Default );
					// Example: "a\nb" becomes "a\n<timestamp>:\tb".
					sMessage					= sMessage.Replace( "\n", "\n"+sTimestamp+":\t" );
					streamWriter.WriteLine( sMessage );
					streamWriter.Close();
					fileStream.Close();
				}
			}
			catch {}
		}

		/// <summary>
		/// Unlike the text methods, the path is used as given with no .txt suffix, and the bytes
		/// are appended raw with no timestamp or line break.
		/// </summary>
		public void WriteBytes( byte[] data, string sFile )
		{
			try
			{

				if( sFile != "" )
				{
					sFile	= sFile.Replace( "--date--", DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year );
					string[]	sParts	= sFile.Split( AppGlobals.FOLDER_SEPARATOR );
					string		sFileName	= sParts[sParts.Length-1];
					if( !Directory.Exists( sFile.Replace(sFileName,"") ) )
					{
						string	sPath	= sParts[0];
						if( sPath == "" )
						{
							sPath	= ""+AppGlobals.FOLDER_SEPARATOR;
						}
					
						if( Directory.Exists( sPath ) )
						{
						
							for( int i=1; i<sParts.Length-1; i++ )
							{
								sPath			= sPath.TrimEnd( AppGlobals.FOLDER_SEPARATOR )+AppGlobals.FOLDER_SEPARATOR+sParts[i];
								if( !Directory.Exists( sPath ) )
								{
									Directory.CreateDirectory( sPath );
								}
							}
						}
					}

					using FileStream	fileStream	= new FileStream( sFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
					BinaryWriter		binaryWriter= new BinaryWriter( fileStream );
					binaryWriter.Write (data);
					binaryWriter.Close();
					fileStream.Close();
				}
			}
			catch {}
		}

		/// <summary>
		/// Static variant that appends sMessage as one line with no timestamp.
		/// </summary>
		public static void traceline( string sMessage, string sFile )
		{
			try
			{

				if( sFile != "" )
				{
					sFile	+= ".txt";
					sFile	= sFile.Replace( "--date--", DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year );

					string[]	sParts	= sFile.Split( AppGlobals.FOLDER_SEPARATOR );
					string		sFileName	= sParts[sParts.Length-1];
					if( !Directory.Exists( sFile.Replace(sFileName,"") ) )
					{
						string	sPath	= sParts[0];
						if( sPath == "" )
						{
							sPath	= ""+AppGlobals.FOLDER_SEPARATOR;
						}
					
						if( Directory.Exists( sPath ) )
						{
						
							for( int i=1; i<sParts.Length-1; i++ )
							{
								sPath			= sPath.TrimEnd( AppGlobals.FOLDER_SEPARATOR )+AppGlobals.FOLDER_SEPARATOR+sParts[i];
								if( !Directory.Exists( sPath ) )
								{
									Directory.CreateDirectory( sPath );
								}
							}
						}
					}

					using FileStream	fileStream	= new FileStream( sFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
					StreamWriter		streamWriter= new StreamWriter( fileStream, Encoding.Default );
					streamWriter.WriteLine( sMessage );
					streamWriter.Close();
					fileStream.Close();
				}
			}
			catch {}
		}

		/// <summary>
		/// Static counterpart of AppendTimestampedLines, with the same path handling and timestamp
		/// prefixing.
		/// </summary>
		public static void trace( string sMessage, string sFile )
		{
			try
			{

				if( sFile != "" )
				{
					sFile	+= ".txt";
					sFile	= sFile.Replace( "--date--", DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year );

					string[]	sParts	= sFile.Split( AppGlobals.FOLDER_SEPARATOR );
					string		sFileName	= sParts[sParts.Length-1];
					if( !Directory.Exists( sFile.Replace(sFileName,"") ) )
					{
						string	sPath	= sParts[0];
						if( sPath == "" )
						{
							sPath	= ""+AppGlobals.FOLDER_SEPARATOR;
						}
					
						if( Directory.Exists( sPath ) )
						{
						
							for( int i=1; i<sParts.Length-1; i++ )
							{
								sPath			= sPath.TrimEnd( AppGlobals.FOLDER_SEPARATOR )+AppGlobals.FOLDER_SEPARATOR+sParts[i];
								if( !Directory.Exists( sPath ) )
								{
									Directory.CreateDirectory( sPath );
								}
							}
						}
					}

					string	sTimestamp	= DateTime.Now.Day+"-"+DateTime.Now.Month+"-"+DateTime.Now.Year+" "+DateTime.Now.Hour+":"+DateTime.Now.Minute+":"+DateTime.Now.Second+"."+DateTime.Now.Millisecond;
					using FileStream	fileStream	= new FileStream( sFile, FileMode.Append, FileAccess.Write, FileShare.ReadWrite );
					StreamWriter		streamWriter= new StreamWriter( fileStream, Encoding.Default );
					sMessage					= sMessage.Replace( "\n", "\n"+sTimestamp+":\t" );
					streamWriter.WriteLine( sMessage );
					streamWriter.Close();
					fileStream.Close();
				}
			}
			catch {}
		}
	}
}
