using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using GarlaDor;
using GarlaDor.Gui;
using Microsoft.Win32;
using Xunit;

namespace IdnWebShield.Tests
{
	// the service start IdnWebShieldPro.exe (003_GarlaDor/Service) under mono-service, the Windows service's event log and the registry helper (registry emulated by mono)
	public class ServiceTests
	{
		static string WaitFor(string file, string text)
		{
			string content = "";
			for (int i = 0; i < 600 && content.IndexOf(text, StringComparison.Ordinal) < 0; i++)
			{
				Thread.Sleep(100);
				try { content = File.ReadAllText(file); } catch (IOException) { }
			}
			Assert.Contains(text, content);
			return content;
		}

		[Fact]
		public void UnixServiceStartedByMonoServiceProxiesLogsAndEndsOnStop()
		{
			string folder = Path.Combine(Path.GetTempPath(), "idnws-" + Guid.NewGuid().ToString("N"));
			ProxyProcess.Copy(Path.Combine(Repo.Root, "003_GarlaDor", "Config"), folder + "/Config");
			int port = ProxyProcess.FreePort();
			string server = folder + "/Config/Server.xml";
			File.WriteAllText(server, File.ReadAllText(server).Replace("value=\"8080\"", "value=\"" + port + "\"")
				.Replace("value=\"20000\"", "value=\"" + (22000 + new Random().Next(30) * 1000) + "\""));
			string dns = folder + "/Config/IdnDnsServer.xml";
			File.WriteAllText(dns, File.ReadAllText(dns).Replace("value=\"5300\"", "value=\"" + ProxyProcess.FreeUdpPort() + "\""));
			string lockFile = folder + "/service.lock", log = folder + "/IdnWebShieldPro.log";
			ProcessStartInfo start = new ProcessStartInfo("mono-service", "-d:" + folder + " -l:" + lockFile + " "
				+ Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "IdnWebShieldPro.exe") + " " + folder);
			start.UseShellExecute = false;
			int pid = 0;
			string os = AppGlobals.OS, appBase = AppGlobals.FOLDERBASE_APP, other = "/var/IdnWebShieldPro-" + Path.GetFileName(folder);
			char separator = AppGlobals.FOLDER_SEPARATOR;
			try
			{
				Process.Start(start).WaitForExit(30000);
				Assert.Contains("listening 127.0.0.1:" + port, WaitFor(log, "IdnWebShield started with success!"));
				pid = int.Parse(File.ReadAllText(lockFile).Trim());
				using (OriginServer origin = new OriginServer("127.0.0.12"))
					Assert.Contains("origin saw: GET /service HTTP/1.1", ProxyProcess.Send(port, "GET http://single.idnws:" + origin.Port
						+ "/service HTTP/1.1\r\nHost: single.idnws:" + origin.Port + "\r\nConnection: close\r\n\r\n"));

				// kill <pid of the lock file>: the service stops, the process ends and mono-service removes its lock file
				Process.Start("kill", pid.ToString()).WaitForExit();
				WaitFor(log, "IdnHttpProxy has been stopped!");
				for (int i = 0; i < 300 && Directory.Exists("/proc/" + pid); i++) Thread.Sleep(100);
				Assert.False(Directory.Exists("/proc/" + pid), "the service process did not end");
				Assert.False(File.Exists(lockFile));

				// without the folder argument the service (SET_FolderBase) looks in /usr, /home, /bin, /var for a folder named after it
				// that holds a config folder: two in /var, the one listed first has none
				foreach (string d in new[] { "a", "b" }) Directory.CreateDirectory(other + d);
				string found = Array.Find(Directory.GetDirectories("/var/"), d => d.StartsWith(other)) == other + "a" ? other + "b" : other + "a";
				Directory.CreateDirectory(found + "/Config");
				AppGlobals.OS = AppGlobals.CONST_OS_UNIX;
				AppGlobals.FOLDER_SEPARATOR = '/';
				Assert.True(AppGlobals.SET_FolderBase(ConfigConstants.APP_KEY_PRO).IsValid());
				Assert.Equal(found + "/", AppGlobals.FOLDERBASE_APP);
			}
			finally
			{
				AppGlobals.OS = os;
				AppGlobals.FOLDER_SEPARATOR = separator;
				AppGlobals.FOLDERBASE_APP = appBase;
				foreach (string d in new[] { "a", "b" }) try { Directory.Delete(other + d, true); } catch (IOException) { }
				if (pid == 0 && File.Exists(lockFile)) int.TryParse(File.ReadAllText(lockFile).Trim(), out pid);
				if (pid > 0 && Directory.Exists("/proc/" + pid)) Process.Start("kill", "-9 " + pid).WaitForExit();
				try { Directory.Delete(folder, true); } catch (IOException) { }
			}
		}

		[Fact]
		public void WindowsServiceWritesItsStartFailureAndMessagesToTheEventLog()
		{
			// mono's event log kept as files (MONO_EVENTLOG_TYPE=local:<folder>)
			string dir = InstallerTests.TempDir();
			string os = AppGlobals.OS;
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
			try
			{
				// no folder and no Windows drive to find one on: the start fails, told through EventLogWriter on the service's own event log
				AppGlobals.OS = AppGlobals.CONST_OS_WIN;
				GarlaDor.Gui.IdnWebShield service = new GarlaDor.Gui.IdnWebShield();
				typeof(GarlaDor.Gui.IdnWebShield).GetMethod("OnStart", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, new object[] { new string[0] });
				EventLogWriter.SetEventLogWARNINGEntry("a warning");
				EventLogWriter.SetEventLogINFOEntry("an information");

				System.Diagnostics.EventLog log = new System.Diagnostics.EventLog("Application");
				Assert.Equal(3, log.Entries.Count);
				Assert.Equal("IdnWebShield", log.Entries[0].Source);
				Assert.Equal(EventLogEntryType.Error, log.Entries[0].EntryType);
				Assert.Contains("IdnWebShield cannot start due to an exception! ", log.Entries[0].Message);
				Assert.Equal(EventLogEntryType.Warning, log.Entries[1].EntryType);
				Assert.EndsWith("\na warning", log.Entries[1].Message);
				Assert.Equal(EventLogEntryType.Information, log.Entries[2].EntryType);
			}
			finally
			{
				EventLogWriter.SET_EVENT_LOG_OBJ(null);
				Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", null);
				AppGlobals.OS = os;
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void RegistryHelperKeepsTheAutostartValueAndReadsTheInstallFolder()
		{
			const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";
			string name = "idnws" + new Random().Next(1000, 9999);
			Action restoreRun = InstallerTests.SetValue(Registry.LocalMachine, RunKey, name, null);
			bool hadBase;
			using (RegistryKey software = Registry.CurrentUser.OpenSubKey("Software")) hadBase = software != null && software.OpenSubKey(RegistryHelper.APP_BASE_FOLDER) != null;
			Action restoreDir = InstallerTests.SetValue(Registry.CurrentUser, "Software\\" + RegistryHelper.APP_BASE_FOLDER + "\\" + RegistryHelper.APP_KEY_PRO,
				RegistryHelper.APP_INSTALL_DIR, "/opt/idnws");
			try
			{
				RegistryHelper.SET_AutostartInRegistry(name, "/opt/idnws/start.sh");
				using (RegistryKey run = Registry.LocalMachine.OpenSubKey(RunKey)) Assert.Equal("/opt/idnws/start.sh", run.GetValue(name));
				RegistryHelper.SET_AutostartInRegistry(name, "/opt/idnws/start.sh --service");
				using (RegistryKey run = Registry.LocalMachine.OpenSubKey(RunKey)) Assert.Equal("/opt/idnws/start.sh --service", run.GetValue(name));

				Assert.Equal("/opt/idnws", RegistryHelper.GET_InstallDirFromRegistry(RegistryHelper.APP_KEY_PRO));
				Assert.Equal("", RegistryHelper.GET_InstallDirFromRegistry(RegistryHelper.APP_KEY_MY));
			}
			finally
			{
				restoreRun();
				restoreDir();
				if (!hadBase) Registry.CurrentUser.DeleteSubKeyTree("Software\\" + RegistryHelper.APP_BASE_FOLDER, false);
			}
		}
	}
}
