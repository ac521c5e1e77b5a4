using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IdnWebShield.Tests
{
	// 001_CtrlInstaller and 002_UnistallApplication under mono (registry emulated by mono)
	public class InstallerTests
	{
		const string InternetSettings = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";
		const string RunKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run";

		internal static string TempDir()
		{
			string dir = Path.Combine(Path.GetTempPath(), "idnws-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			return dir;
		}

		// sets a registry value for the test and gives back the action that restores it
		internal static Action SetValue(RegistryKey root, string path, string name, object value)
		{
			RegistryKey key = root.CreateSubKey(path);
			object old = key.GetValue(name);
			if (value == null) key.DeleteValue(name, false); else key.SetValue(name, value);
			key.Close();
			return () =>
			{
				RegistryKey k = root.CreateSubKey(path);
				if (old == null) k.DeleteValue(name, false); else k.SetValue(name, old);
				k.Close();
			};
		}

		static object GetValue(RegistryKey root, string path, string name)
		{
			using (RegistryKey key = root.OpenSubKey(path)) return key == null ? null : key.GetValue(name);
		}

		[Fact]
		public void TestProgramRemovesProxyEntryAndAppendsBackup()
		{
			Action restore = SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "ftp=10.0.0.1:21;http=192.168.1.251:9090;https=192.168.1.251:9090");
			try
			{
				CtrlInstaller.test.Main(new string[0]);
				Assert.Equal("ftp=10.0.0.1:21;http=192.168.1.60:3128;https=192.168.1.60:3128", GetValue(Registry.CurrentUser, InternetSettings, "ProxyServer"));
			}
			finally { restore(); }
		}

		[Fact]
		public void CancelWithoutBackupDisablesProxyAndOtherEntriesStay()
		{
			Action restoreServer = SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "HTTP=127.0.0.1:8080");
			Action restoreEnable = SetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable", 1);
			try
			{
				// the entry is matched regardless of case, nothing is left, no backup: proxy off
				CtrlInstaller.CtrlInstaller.CANCEL_ProxySettingsInRegistry("CurrentUser," + InternetSettings + ",ProxyServer>http=127.0.0.1:8080<");
				Assert.Equal("", GetValue(Registry.CurrentUser, InternetSettings, "ProxyServer"));
				Assert.Equal(0, GetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable"));

				// an entry that is not in the value changes nothing
				SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "http=10.0.0.2:80");
				SetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable", 1);
				CtrlInstaller.CtrlInstaller.CANCEL_ProxySettingsInRegistry("CurrentUser," + InternetSettings + ",ProxyServer>http=127.0.0.1:8080<http=10.0.0.3:80");
				Assert.Equal("http=10.0.0.2:80", GetValue(Registry.CurrentUser, InternetSettings, "ProxyServer"));
				Assert.Equal(1, GetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable"));
			}
			finally { restoreServer(); restoreEnable(); }
		}

		// the Windows Installer's part: the custom action's Context with the parameters, then Commit
		[Fact]
		public void CommitWritesNoIeCtrlAndLaunchesApplication()
		{
			string dir = TempDir();
			string target = Path.Combine(dir, "app");
			Directory.CreateDirectory(target);
			string marker = Path.Combine(dir, "launched");
			string script = "#!/bin/sh\necho launched > " + marker + "\n";
			// the action checks the Windows path target\app; mono starts it with '/' for '\'
			File.WriteAllText(target + "\\run.sh", script);
			File.WriteAllText(Path.Combine(target, "run.sh"), script);
			Process.Start("chmod", "+x " + Path.Combine(target, "run.sh")).WaitForExit();

			CtrlInstaller.CtrlInstaller installer = new CtrlInstaller.CtrlInstaller();
			installer.Context = new InstallContext();
			installer.Context.Parameters["target"] = target;
			installer.Context.Parameters["iectrl"] = "0";
			installer.Context.Parameters["app"] = "run.sh";
			installer.Context.Parameters["launch"] = "1";
			try
			{
				installer.Commit(new Hashtable());

				Assert.True(File.Exists(target + "\\NOIECTRL"));
				for (int i = 0; i < 50 && !File.Exists(marker); i++) Thread.Sleep(100);
				Assert.True(File.Exists(marker));
			}
			finally { Directory.Delete(dir, true); }
		}

		[Fact]
		public void UninstallEndsProcessRemovesAutostartRestoresProxyAndDeletesStateFiles()
		{
			string dir = TempDir();
			string target = Path.Combine(dir, "app");
			string name = "idnws" + new Random().Next(1000, 9999);
			string probe = Path.Combine(dir, name);
			File.Copy("/bin/sleep", probe);
			Process.Start("chmod", "+x " + probe).WaitForExit();
			Process running = Process.Start(probe, "60");
			Thread.Sleep(300);
			foreach (string state in new[] { "NOIECTRL", "FIRSTUSE", "NONOTIFY", "NOENDNOTIFY", "NOSTOPNOTIFY", "NOAUTOSTARTCTRL" })
				File.WriteAllText(target + "\\" + state, state);
			File.WriteAllText(target + "\\proxysettings.txt", "CurrentUser," + InternetSettings + ",ProxyServer>http=127.0.0.1:8080<http=10.0.0.3:80\r\n");
			Action restoreServer = SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "http=127.0.0.1:8080");
			Action restoreRunLm = SetValue(Registry.LocalMachine, RunKey, name, probe);
			Action restoreRunCu = SetValue(Registry.CurrentUser, RunKey, name, probe);
			try
			{
				CtrlInstaller.CtrlInstaller installer = new CtrlInstaller.CtrlInstaller();
				installer.Context = new InstallContext();
				installer.Context.Parameters["process"] = name;
				installer.Context.Parameters["target"] = target;
				installer.Uninstall(new Hashtable());

				Assert.True(running.WaitForExit(5000));
				Assert.Null(GetValue(Registry.LocalMachine, RunKey, name));
				Assert.Null(GetValue(Registry.CurrentUser, RunKey, name));
				Assert.Equal("http=10.0.0.3:80", GetValue(Registry.CurrentUser, InternetSettings, "ProxyServer"));
				Assert.False(File.Exists(target + "\\proxysettings.txt"));
				Assert.Empty(Directory.GetFiles(dir, "app\\*"));
			}
			finally
			{
				if (!running.HasExited) running.Kill();
				restoreServer(); restoreRunLm(); restoreRunCu();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void UninstallApplicationStartsWindowsInstallerRemoval()
		{
			string dir = TempDir();
			string log = Path.Combine(dir, "msiexec.log");
			ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UnistallApplication.exe") + "\"");
			start.UseShellExecute = false;
			start.EnvironmentVariables["PATH"] = Path.Combine(Repo.Root, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
			start.EnvironmentVariables["MSIEXEC_LOG"] = log;
			try
			{
				Process.Start(start).WaitForExit(30000);
				for (int i = 0; i < 50 && !File.Exists(log); i++) Thread.Sleep(100);
				Assert.Equal("/I{BA4596AF-D024-4E2D-BFAA-EF03F30E5A84}", File.ReadAllText(log).Trim());
			}
			finally { Directory.Delete(dir, true); }
		}
	}

	static class Repo
	{
		// the checkout: the first folder above the tests that holds stubs/
		public static readonly string Root = Find();

		static string Find()
		{
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			while (dir != null && !Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}
	}
}
