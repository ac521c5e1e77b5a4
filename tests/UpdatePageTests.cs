using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace IdnWebShield.Tests
{
	// the pages that talk to the vendor's servers (stand-ins of stubs/) through the running proxy: program updates,
	// look-alike table updates, the logo set of the page headers
	public class UpdatePageTests
	{
		// all downloads through the stand-in as upstream proxy of the update info (ip/port of Config/update/DynamicUpdateInfo.xml)
		internal static void Through(string dir, string address, int port)
		{
			File.WriteAllText(dir + "Config/update/DynamicUpdateInfo.xml", File.ReadAllText(dir + "Config/update/DynamicUpdateInfo.xml")
				.Replace("value=\"127.0.0.1\"", "value=\"" + address + "\"").Replace("value=\"80\"", "value=\"" + port + "\""));
		}

		[Fact]
		public void UpdatesForThisInstallationAreListedAndTheirInstallerRuns()
		{
			using (StandIn server = new StandIn("updateserver/server.py", "127.0.0.81"))
			using (ProxyProcess proxy = new ProxyProcess(dir => Through(dir, server.Address, server.Port)))
			{
				string page = AdminTests.Admin(proxy, "updateidnwebshield/?searchupdates=1", "<td>idnwebshield-1.1.0-unix</td>");
				Assert.Contains("Installed: IdnWebShield 1.0.0 (unix, console-app", page);
				Assert.DoesNotContain("idnwebshield-1.1.0-win", page);
				Assert.DoesNotContain("idnwebshield-0.9.0-unix", page);
				AdminTests.Admin(proxy, "updateidnwebshield/?processupdate=1", "The installer of IdnWebShield 1.1.0 has been started.");
				string log = proxy.Base + "Installer/installer.log";
				for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
				Assert.StartsWith("ran InstallerIdnWebShieldFromV100ToV110.exe", File.ReadAllText(log));
				Assert.Contains("GET http://127.0.0.80/update/installer 200", server.Output);
			}
		}

		[Fact]
		public void LookAlikeTableIsInstalledFromTheTableServerAndUsedByTheWarnings()
		{
			using (StandIn server = new StandIn("updateserver/server.py", "127.0.0.81"))
			using (ProxyProcess proxy = new ProxyProcess(dir => Through(dir, server.Address, server.Port)))
			{
				Assert.DoesNotContain("CYRILLIC SMALL LETTER HA", File.ReadAllText(proxy.Base + "Config/IdnCharCollisions.xml"));
				AdminTests.Admin(proxy, "updateidnccd/", "Installed: latin-cyrillic-greek (2024-01-01 / 00:00:00) Latin, Cyrillic and Greek look-alikes<");
				AdminTests.Admin(proxy, "updateidnccd/?searchupdates=1", "<td>latin-cyrillic-greek-2</td><td>2024-06-01 / 00:00:00</td>");
				string page = AdminTests.Admin(proxy, "updateidnccd/?updateidnccd=1&newidnccd=latin-cyrillic-greek-2", "Installed: latin-cyrillic-greek-2 (2024-06-01 / 00:00:00)");
				Assert.Contains("No other look-alike table.", page);
				Assert.Contains("value=\"latin-cyrillic-greek-2\"", File.ReadAllText(proxy.Base + "Config/IdnCcdMetadata.xml"));
				Assert.True(File.Exists(proxy.Base + "Config/IdnCharCollisions_Backup.xml"));
				// the self-test host with a Cyrillic х (U+0445), a letter of the new table only
				string warning = proxy.Request("GET http://localcheck-\u0445.test/ HTTP/1.1\r\nHost: localcheck-\u0445.test\r\nConnection: close\r\n\r\n");
				Assert.Contains("<div id=\"idnccdwarning\">", warning);
				Assert.Contains("CYRILLIC SMALL LETTER HA", warning);
			}
		}

		[Fact]
		public void LogoSetOfTheLogoServerBrandsThePagesAndAFailedDownloadIsRetriedSoon()
		{
			// no logo server yet at the proxy of the update info, nor at port 80 of the logo URL's host (where a failed proxy leads)
			int port = ProxyProcess.FreePort();
			using (ProxyProcess proxy = new ProxyProcess(dir =>
			{
				Through(dir, "127.0.0.81", port);
				File.WriteAllText(dir + "Config/DynamicFlags.xml", File.ReadAllText(dir + "Config/DynamicFlags.xml")
					.Replace("http://127.0.0.80/", "http://127.0.0.81/").Replace("</properties>", "<property key=\"logoctrlintervallerror\" value=\"2000\"/></properties>"));
			}))
			{
				AdminTests.Admin(proxy, "firewall/", ">Settings</a>");	// the local logo set; the first download follows 6 s later
				Thread.Sleep(8000);
				Assert.DoesNotContain("(logo server)", AdminTests.Admin(proxy, "firewall/", ">Settings</a>"));
				using (StandIn server = new StandIn("updateserver/server.py", "127.0.0.81", port))
				{
					string page = "";
					for (int i = 0; i < 20 && page.IndexOf(">Settings (logo server)</a>", StringComparison.Ordinal) < 0; i++, Thread.Sleep(500))
						page = proxy.Get("http://admin.idnwebshield/firewall/");
					Assert.Contains(">IdnWebShield (logo server)</a>", page);
					Assert.Contains("GET http://127.0.0.81/logo/logo.xml 200", server.Output);
				}
			}
		}
	}

	// a stand-in of stubs/ (python3) on an address of its own and a free port (or the port it must have) while a test runs
	sealed class StandIn : IDisposable
	{
		public readonly string Address;
		public readonly int Port;
		readonly Process m_process;
		readonly StringBuilder m_output = new StringBuilder();

		public StandIn(string script, string address, int port = 0)
		{
			Address = address;
			Port = port > 0 ? port : ProxyProcess.FreePort();
			ProcessStartInfo info = new ProcessStartInfo("python3", "\"" + Path.Combine(Repo.Root, "stubs", script) + "\" " + address + " " + Port);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			m_process = Process.Start(info);
			m_process.OutputDataReceived += (s, e) => { if (e.Data != null) lock (m_output) m_output.Append(e.Data).Append('\n'); };
			m_process.BeginOutputReadLine();
			for (int i = 0; i < 300 && Output.IndexOf(address + ":" + Port, StringComparison.Ordinal) < 0; i++) Thread.Sleep(100);	// its first line names where it listens
		}

		public string Output { get { lock (m_output) return m_output.ToString(); } }

		public void Dispose()
		{
			try
			{
				m_process.Kill();
				m_process.WaitForExit(5000);
			}
			catch (Exception) { }
		}
	}
}
