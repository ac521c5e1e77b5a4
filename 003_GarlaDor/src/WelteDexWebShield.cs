/*
 * Holds process-wide static settings and finds the application's configuration folder by scanning
 * drive roots, or fixed Unix top-level folders. SET_FolderBase tries a fixed series of prefix and
 * app-name pairs through SEARCH_FolderBase. That method picks top-level folders whose path
 * contains the prefix and passes candidates to PARSE_DirInfo, which walks the subtree recursively
 * to match the target folder. OS must be set before the search, since GET_DirBaseList reads it.
 * The remaining declarations are interfaces, delegates and enums for networking, DNS, services,
 * configuration loading and observers.
 */
using System;
using System.IO;
using System.Net.Sockets;

namespace GarlaDor
{
	public class AppGlobals
	{
		public static string SERVICE_STATE = "stopped";
		public static int SERVICE_PORT = 0;
		public static string SERVICE_IP = "0.0.0.0";

		/// <summary>
		/// Every path split or joined by SET_FolderBase and PARSE_DirInfo uses this character;
		/// setting OS to unix does not change it.
		/// </summary>
		public static char FOLDER_SEPARATOR = '\\';
		/// <summary>
		/// Set by SET_FolderBase to the parent of the found config folder, with a trailing
		/// separator.
		/// </summary>
		public static string FOLDERBASE_APP = "";
		/// <summary>
		/// Set by SET_FolderBase to the found config folder itself, with exactly one trailing
		/// separator.
		/// </summary>
		public static string FOLDERBASE_APP_CONFIG = "";
		public static string CONST_AUT_DETECTNEWVERSION = "detectnewversion";
		public static string CONST_SW_UPDINFO_WIN = "Config\\update\\Automation.xml";
		public static string CONST_SW_UPDINFO_UX = "Config/update/Automation.xml";
		public static string CONST_UPDINFO_WIN = "Config\\update\\DynamicUpdateInfo.xml";
		public static string CONST_UPDINFO_UX = "Config/update/DynamicUpdateInfo.xml";

		public static string CONST_OS_WIN = "win";
		public static string CONST_OS_UNIX = "unix";
		public static string CONST_OS_MACOS = "macos";
		/// <summary>
		/// Selects the root list returned by GET_DirBaseList and whether WRITE_ToStdout may log to
		/// a file.
		/// </summary>
		public static string OS = CONST_OS_WIN;

		public static string CONST_APPTYPE_DESKTOP = "desktop-app";
		public static string CONST_APPTYPE_SERVER = "server-app";
		public static string CONST_APPTYPE_CONSOLE = "console-app";
		public static string APPLICATION_TYPE = CONST_APPTYPE_DESKTOP;

		/// <summary>
		/// While empty, WRITE_ToStdout writes nothing to a file.
		/// </summary>
		public static string LOG_FILE = "";

		/// <summary>
		/// The three fields are assigned one after another, so a concurrent reader can see a mix of
		/// old and new values.
		/// </summary>
		public static void SET_ServiceInfo(string state, string sip, int nport)
		{
			try
			{
				GarlaDor.AppGlobals.SERVICE_STATE = state;
				GarlaDor.AppGlobals.SERVICE_IP = sip;
				GarlaDor.AppGlobals.SERVICE_PORT = nport;
			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// Console apps get the message framed by three console lines. Otherwise only a Unix server
		/// app with LOG_FILE set appends it through Trace, and every other combination drops the
		/// message. Any exception is swallowed.
		/// </summary>
		public static void WRITE_ToStdout(string strMsg)
		{
			try
			{
				if (GarlaDor.AppGlobals.APPLICATION_TYPE == GarlaDor.AppGlobals.CONST_APPTYPE_CONSOLE)
				{
					System.Console.WriteLine("/*");
					System.Console.WriteLine("/* " + strMsg);
					System.Console.WriteLine("/*");
				}
				else
				{
					if (GarlaDor.AppGlobals.OS == GarlaDor.AppGlobals.CONST_OS_UNIX && GarlaDor.AppGlobals.APPLICATION_TYPE == GarlaDor.AppGlobals.CONST_APPTYPE_SERVER && GarlaDor.AppGlobals.LOG_FILE != "")
					{
						GarlaDor.AppGlobals.Trace(strMsg, GarlaDor.AppGlobals.LOG_FILE);
					}
				}

			}
			catch (Exception e)
			{
			}
		}

		/// <summary>
		/// FileMode.Append creates the file if it is absent. The line is a timestamp, a tab, then
		/// the message, with no zero padding, so a minute of 7 prints as 7 rather than 07. Any I/O
		/// failure is swallowed silently.
		/// </summary>
		public static void Trace(string strMsg, string file)
		{
			try
			{
				using System.IO.FileStream fos = new System.IO.FileStream(file, System.IO.FileMode.Append, FileAccess.Write);
				StreamWriter pw = new StreamWriter(fos);
				String strTime = DateTime.Now.Day + "-" + DateTime.Now.Month + "-" + DateTime.Now.Year + " " + DateTime.Now.Hour + ":" + DateTime.Now.Minute + ":" + DateTime.Now.Second + "." + DateTime.Now.Millisecond;
				pw.WriteLine(strTime + "\t" + strMsg);
				pw.Close();
				fos.Close();
			}
			catch (Exception e)
			{
			}
		}
		/// <summary>
		/// Returns SuccessResult on success; otherwise returns an ErrorCatalog error carrying the
		/// exception message. Lookups run in order until one is non-empty: (progr, app), (progr,
		/// fixed fallback name), (fixed fallback name, app), (app, app), (proxy, app). Each lookup
		/// looks for a folder matching config.
		/// </summary>
		public static GarlaDor.Common.ResultBase SET_FolderBase(string strAppName)
		{
			GarlaDor.Common.ResultBase retVal = new GarlaDor.Common.SuccessResult();

			try
			{
				bool f0 = true;

				if (f0)
				{

					// An empty name throws below; a null name throws on Length. Both end in the
					// catch and become an error result.
					if (strAppName.Length > 0)
					{
						Console.WriteLine(strAppName);
						String cfgTarget = "config";
						String[] fsbaselist = GarlaDor.AppGlobals.GET_DirBaseList();
						String cfgBaseFolder = GarlaDor.AppGlobals.SEARCH_FolderBase("progr", strAppName, cfgTarget, fsbaselist, 0);

						if (cfgBaseFolder.Length == 0)
						{
							cfgBaseFolder = GarlaDor.AppGlobals.SEARCH_FolderBase("progr", "dorrolix", cfgTarget, fsbaselist, 0);
						}
						if (cfgBaseFolder.Length == 0)
						{
							cfgBaseFolder = GarlaDor.AppGlobals.SEARCH_FolderBase("dorrolix", strAppName, cfgTarget, fsbaselist, 0);
						}
						if (cfgBaseFolder.Length == 0)
						{
							cfgBaseFolder = GarlaDor.AppGlobals.SEARCH_FolderBase(strAppName, strAppName, cfgTarget, fsbaselist, 0);
						}
						if (cfgBaseFolder.Length == 0)
						{
							cfgBaseFolder = GarlaDor.AppGlobals.SEARCH_FolderBase("proxy", strAppName, cfgTarget, fsbaselist, 0);
						}

						if (cfgBaseFolder.Length > 0)
						{
							// The split runs on the untrimmed path and the loop drops only its
							// last segment. Example: C:\progrX\App\config gives FOLDERBASE_APP =
							// C:\progrX\App\ and FOLDERBASE_APP_CONFIG = C:\progrX\App\config\.
							String[] folders = cfgBaseFolder.Split(FOLDER_SEPARATOR);
							String tmpCfgBaseFolder = "";

							cfgBaseFolder = cfgBaseFolder.TrimEnd(FOLDER_SEPARATOR);

							for (int i = 0; i < folders.Length - 1; i++)
							{
								tmpCfgBaseFolder += folders[i] + GarlaDor.AppGlobals.FOLDER_SEPARATOR;
							}
							FOLDERBASE_APP = tmpCfgBaseFolder;
							FOLDERBASE_APP_CONFIG = cfgBaseFolder + GarlaDor.AppGlobals.FOLDER_SEPARATOR;
						}
						else
						{
							throw new Exception("No configuration folder base specified, please quote the application base folder on starting the application!");
						}
					}
					else
					{
						throw new Exception("No configuration folder base specified, please quote the application base folder on starting the application!");
					}
				}
			}
			catch (Exception e)
			{
				retVal = GarlaDor.Common.ErrorCatalog.GetError("GlobalConst.SET_FolderBase", e.Message);
			}
			return retVal;
		}

		/// <summary>
		/// Order matters because the search stops at the first hit: C: comes first, then B: and D:
		/// to Z:, and A: is not listed. Any OS value other than unix, macos included, gets this
		/// drive list.
		/// </summary>
		public static String[] GET_DirBaseList()
		{
			String[] retval = new String[]{
				 "C:\\"
				, "B:\\"
				, "D:\\"
				, "E:\\"
				, "F:\\"
				, "G:\\"
				, "H:\\"
				, "I:\\"
				, "J:\\"
				, "K:\\"
				, "L:\\"
				, "M:\\"
				, "N:\\"
				, "O:\\"
				, "P:\\"
				, "Q:\\"
				, "R:\\"
				, "S:\\"
				, "T:\\"
				, "U:\\"
				, "V:\\"
				, "W:\\"
				, "X:\\"
				, "Y:\\"
				, "Z:\\"
			};

			if (GarlaDor.AppGlobals.OS == GarlaDor.AppGlobals.CONST_OS_UNIX)
			{
				retval = new String[]{
					 "/usr/"
					, "/home/"
					, "/bin/"
					, "/var/"
				};
			}
			return retval;
		}

		/// <summary>
		/// Stops at the first root that yields a non-empty path. The offset sets the start index of
		/// both the root loop and the subfolder loop, and each caller here passes 0. The prefix is
		/// matched case-insensitively as a substring of the full subfolder path, so the root string
		/// itself can supply the match.
		/// </summary>
		public static String SEARCH_FolderBase(
			String targetfldprefix,
			String appname,
			String target,
			String[] fsbaselist,
			int offset)
		{
			String retval = "";

			for (int i = offset; i < fsbaselist.Length && retval.Length == 0; i++)
			{
				try
				{
					string baseDir = fsbaselist[i];
					if (baseDir == "")
					{
						baseDir = FOLDER_SEPARATOR.ToString();
					}
					if (Directory.Exists(baseDir))
					{
						// Errors on a single root, such as an unready drive, are caught per
						// iteration, so the scan moves on to the next root.
						String[] peekBaseFldList = Directory.GetDirectories(fsbaselist[i]);
						bool found = false;

						for (int j = offset; j < peekBaseFldList.Length && !found; j++)
						{
							if (peekBaseFldList[j].ToLower().IndexOf(targetfldprefix.ToLower()) >= 0)
							{
								DirectoryInfo dirinfo = new DirectoryInfo(peekBaseFldList[j]);
								// When the prefix and app name are equal, the matched folder
								// itself is searched; otherwise only its direct subfolders named
								// appname are searched.
								if (appname == targetfldprefix)
								{
									retval = GarlaDor.AppGlobals.PARSE_DirInfo(new DirectoryInfo[] { dirinfo }, target);
								}
								else
								{
									retval = GarlaDor.AppGlobals.PARSE_DirInfo(dirinfo.GetDirectories(appname), target);
								}
								found = retval.Length > 0;
							}
						}
					}
				}
				catch (Exception e)
				{
				}
			}
			return retval;
		}

		/// <summary>
		/// Depth-first search for a folder whose name contains each separator-split segment of
		/// target in turn, compared case-insensitively as substrings. Example with target config:
		/// App does not match, so its children are searched; a child named Config matches with
		/// nothing left, so its FullName is returned. Any name containing config, such as
		/// oldconfig, would also match.
		/// </summary>
		public static String PARSE_DirInfo(DirectoryInfo[] objDI, String target)
		{
			String retval = "";
			String[] target_folders = target.Split(GarlaDor.AppGlobals.FOLDER_SEPARATOR);
			for (int i = 0; i < objDI.Length && retval.Length == 0; i++)
			{
				try
				{
					// Subfolders are listed before the name check, so an unreadable folder lands
					// in the catch and is skipped even if its own name would match.
					DirectoryInfo[] dirlist = (objDI[i]).GetDirectories();
					if (objDI[i].Name.ToLower().IndexOf(target_folders[0].ToLower()) >= 0)
					{
						target = target.Substring(target_folders[0].Length);
						target = target.TrimStart(GarlaDor.AppGlobals.FOLDER_SEPARATOR);
						if (target.Length > 0)
						{
							retval = GarlaDor.AppGlobals.PARSE_DirInfo(dirlist, target);
						}
						else
						{
							retval = objDI[i].FullName;
						}
					}
					else
					{
						retval = GarlaDor.AppGlobals.PARSE_DirInfo(dirlist, target);
					}
				}
				catch (Exception e)
				{
				}
			}
			return retval;
		}
	}
}

namespace GarlaDor
{
	/// <summary>
	/// Accepts text, or raw bytes with or without an extra string parameter.
	/// </summary>
	public interface IMessageWriter
	{
		void	write(String message);
		void	write_binary(byte[] data, String param);
		void	write_binary(byte[] data);
	}
}

namespace GarlaDor.Common
{
	interface IDatastore
	{
		String Key
		{
			get;
		}
	}
}

namespace GarlaDor.Common
{
	/// <summary>
	/// Two-way mapping between a string name and an integer id.
	/// </summary>
	public interface IIdentifierMap
	{
		int ToIdentifier(
			String strTable);

		String ToName(int id);
	}
}

namespace GarlaDor.Common
{
	public interface ITextSink
	{
		void WriteLine(string strMsg);
	}
}

namespace GarlaDor.Gui
{
	public delegate void GuiObserverCallback(GarlaDor.Common.StringTable objObserverParam);
}

namespace GarlaDor.Network
{
	/// <summary>
	/// Protocol handlers take a template string and a StringTable of settings, report state through
	/// Validate and IsReady, and can be copied with GetClone.
	/// </summary>
	public interface INetProtocol
	{
		String GetName();
		void SetName(String name);
		void SetParentServer(
			INetServer objParentServer);

		void Configure(
			String procTemplate,
			GarlaDor.Common.StringTable netProtocolCfg);

		GarlaDor.Common.ResultBase Validate();

		bool IsReady();

		GarlaDor.Network.INetProtocol GetClone();

		void SetServerPool(
			INetServerPool serverPool);

		void Initialize();
		void Release();

	}
}

namespace GarlaDor.Network
{
	public interface INetServer
	{
		String GetConfigXml();

		GarlaDor.Network.INetServer GetClone();

		GarlaDor.Network.INetProtocol GetNetProtocolClone();

		GarlaDor.Network.INetProtocol GetCurrentNetProtocol();

		void ApplyConfig(
			String strSvrTemplate,
			GarlaDor.Common.StringTable objServerConfig);
		GarlaDor.Common.ResultBase GetLastResult();

		String GetProperty(
			String strKey);
		void Start();

		void Stop();

		void Reset();

		String GetName();
		GarlaDor.Common.StringTable GetConfig();

		bool IsRunning();

		String GetStatus();

		bool CanStart();

		bool IsConnected();

		bool IsEnabled();

		void Sleep(
			int nSleepTime);
		void SetServerPool(
			INetServerPool serverPool);

		void SetName(
		String name);

		void Flush();


	}
}

namespace GarlaDor.Network
{
	/// <summary>
	/// AddServerAt takes a maxServers cap on top of the index and prototype that AddServer takes.
	/// </summary>
	public interface INetServerPool
	{
		INetServerPool GetClone();

		INetProtocol GetCurrentNetProtocol();

		INetServer GetCurrentNetServer();

		void AddServerAt(
			int index, INetServer objServerPrototype, int maxServers);

		void AddServer(
			int index, INetServer objServerPrototype);

		String GetName();

		void SendMessage(GarlaDor.Network.ProxyMessage message);

		GarlaDor.Network.ProxyMessage ReceiveMessage();
		void BindSocket(GarlaDor.Network.ConnectedSocket socket);
		ConnectedSocket GetSocket();

		void StopControlProcess();

		void Start();

		void Stop();

		string GetStatus();

		int Count();
		int GetNextPort();
		ushort GetRandomId();
		void SetLabel(String label);

	}
}

namespace GarlaDor.Network
{
	public interface INetConnection
	{
		bool IsOpen();

		Socket ActiveSocket
		{
			get;
		}

		String RemoteAddress
		{
			get;
		}

		int Port
		{
			get;
		}

		byte[] Buffer
		{
			get;
		}
	}
}

namespace GarlaDor.Dns
{
	/// <summary>
	/// Values skip 6, so integers cast to this enum do not cover a contiguous range.
	/// </summary>
	public enum DnsProtocolState
	{
		BeforeLookup = 1,
		DnsRequestFragment = 2,
		DnsReadyLookup = 3,
		DnsLookupFinished = 4,
		DnsReadyResponse = 5,
		DnsResponseFinished = 7,
		DnsRecheck = 8,
		DnsFinished = 9
	}
}
namespace GarlaDor.Dns
{
	public enum ProcessingState
	{
		Processing = 1,
		Waiting = 2
	}
}
namespace GarlaDor.Pages
{
	public delegate void MtObserverCallback(GarlaDor.Common.StringTable objMtObserverParam);
}
namespace GarlaDor.Pages
{
	public interface IMtObservable
	{
		void Observe(
			GarlaDor.Common.StringTable objMtObserverParam, GarlaDor.Pages.MtObserverCallback fcnObserverCallback);

	}
}
namespace GarlaDor.Services
{
	public interface ILifecycle
	{
		void Open();
		void Shutdown();
		String GetName();
	}

	/// <summary>
	/// The second IsAllowed overload adds a sleep time to the key check.
	/// </summary>
	public interface IServiceRunner
	{
		void Abort();
		void Stop();
		void Start();
		void Sleep(
			int sleepTime);

		bool IsAllowed(
			String key);

		bool IsAllowed(
			String key, int nsleeptime);

		bool IsRegistered(String key);

		bool IsBlocked(String key);

		void Unregister(
			String name);

		bool IsHealthy();

		bool IsPaused();
		void Reset();

		String GetName();
	}
}

namespace GarlaDor.Configuration
{
	/// <summary>
	/// ParseXml and ParseXmlString take another IXmlDataSetLoader as an argument, besides the
	/// instance they are called on.
	/// </summary>
	public interface IXmlDataSetLoader
	{
		void LoadFile(
			String key,
			GarlaDor.Common.StringTable oStrColl);

		GarlaDor.Common.ResultBase ParseXml(String fileName,
			GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds);

		GarlaDor.Common.ResultBase ParseXmlString(String xmlText,
			GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds);
	}
}
namespace GarlaDor.Automation
{
	public delegate void UpdateObserverCallback(GarlaDor.Common.StringTable objAutObserverParam);
}
namespace GarlaDor.Automation
{
	/// <summary>
	/// Subscribe pairs a StringTable parameter with an UpdateObserverCallback, in the same shape as
	/// IMtObservable.Observe.
	/// </summary>
	public interface IUpdateObservable
	{
		void Subscribe(
			GarlaDor.Common.StringTable objAutObserverParam, GarlaDor.Automation.UpdateObserverCallback fcnObserverCallback);

	}
}
