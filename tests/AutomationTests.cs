using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using GarlaDor.Automation;
using GarlaDor.Common;
using GarlaDor.Http;
using Microsoft.Win32;
using Xunit;

namespace IdnWebShield.Tests
{
	// automations of 003 loaded by AutomationController (registry emulated by mono)
	public class AutomationTests
	{
		const string InternetSettings = "Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings";

		static StringTable Notify(params string[] keyValues)
		{
			StringTable param = new StringTable();
			for (int i = 0; i < keyValues.Length; i += 2) param.Add(keyValues[i], keyValues[i + 1]);
			AutomationController.NOTIFY_AutObservers(param, null);
			return param;
		}

		[Fact]
		public void DetectProxyReportsTheInternetSettingsAndStoresTheAutomaticFlag()
		{
			string dir = InstallerTests.TempDir();
			string config = Path.Combine(dir, "Automation.xml");
			File.WriteAllText(config, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<AutomationConfigs>\n<AutomationConfig name=\"detectproxy\"><properties>"
				+ "<property key=\"automatic_proxy_settings\" value=\"1\"/></properties></AutomationConfig>\n</AutomationConfigs>");
			Action restoreServer = InstallerTests.SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "http=127.0.0.5:3128;https=127.0.0.6:3129");
			Action restoreEnable = InstallerTests.SetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable", 1);
			AutomationController.RESET_Instance();
			try
			{
				Assert.True(AutomationController.GET_Instance().LoadConfig(config).IsValid());

				StringTable settings = Notify("command", "getproxysettingsie");
				Assert.Equal("activate", settings.Get("automatic_proxy_settings"));
				Assert.Equal("activate", settings.Get("ProxyEnable"));
				Assert.Equal("127.0.0.5:3128", settings.Get("http"));
				Assert.Equal("127.0.0.6:3129", settings.Get("https"));
				Assert.False(settings.Contains("all"));

				// one proxy for all protocols, switched off
				InstallerTests.SetValue(Registry.CurrentUser, InternetSettings, "ProxyServer", "127.0.0.7:8080");
				InstallerTests.SetValue(Registry.CurrentUser, InternetSettings, "ProxyEnable", 0);
				settings = Notify("command", "getproxysettingsie");
				Assert.Equal("deactivate", settings.Get("ProxyEnable"));
				Assert.Equal("127.0.0.7:8080", settings.Get("all"));
			}
			finally
			{
				restoreEnable();
				restoreServer();
				AutomationController.RESET_Instance();
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void DetectConnectionMovesTheProxyToTheComputersAddressAndNotifiesOnce()
		{
			// the detector's address: the first of the host name's addresses that starts with none of internal_ipaddr_list, else 127.0.0.1
			string found = "127.0.0.1";
			foreach (IPAddress address in Dns.GetHostByName(Dns.GetHostName()).AddressList)
			{
				if (!address.ToString().StartsWith("0.")) { found = address.ToString(); break; }
			}
			Assert.NotEqual("127.0.0.1", found);
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/update/Automation.xml",
				"<AutomationConfigs><AutomationConfig name=\"detectconnection\"><properties><property key=\"action_timeout\" value=\"200\"/>"
				+ "<property key=\"internal_ipaddr_list\" value=\"0.\"/><property key=\"traceing\" value=\"1\"/>"
				+ "<property key=\"log_file_automation_info\" value=\"Config/detectconnection\"/></properties></AutomationConfig></AutomationConfigs>")))
			{
				string request = ProxyProcess.GetRequest("http://127.0.0.12:" + origin.Port + "/moved");
				string answer = "";
				for (int i = 0; i < 100 && answer.IndexOf("origin saw", StringComparison.Ordinal) < 0; i++)
				{
					Thread.Sleep(100);
					try { answer = ProxyProcess.Send(proxy.Port, request, found); }
					catch (SocketException) { }
				}
				Assert.Contains("origin saw: GET /moved", answer);
				Assert.Throws<SocketException>(() => ProxyProcess.Send(proxy.Port, request));
				// answered through the callback: the detector keeps the address and notifies again only when it changes
				Thread.Sleep(1000);
				string trace = File.ReadAllText(proxy.Base + "Config/detectconnection.txt");
				Assert.Single(Regex.Matches(trace, "NOTIFY LISTENER: " + Regex.Escape(found)));
				Assert.Contains("CALLBACK BY LISTENER: SUCCESS connection detection", trace);
			}
		}
	}
}
