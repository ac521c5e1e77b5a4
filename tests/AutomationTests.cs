using System;
using System.IO;
using System.Threading;
using GarlaDor.Automation;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Network;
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

		// an observer like the listener the detector expects: takes the detected address (updateconnection) and answers through the detector's callback
		class ConnectionObserver : IUpdateObservable
		{
			public int Count = 0;
			public string Ip = null;
			public void Subscribe(StringTable param, UpdateObserverCallback callback)
			{
				if (param.Get("command") != "updateconnection") return;
				Ip = param.Get("current_ip");
				Count++;
				callback(param);
			}
		}

		[Fact]
		public void DetectConnectionStartedByTheListenerNotifiesTheComputersAddress()
		{
			string dir = InstallerTests.TempDir();
			File.WriteAllText(Path.Combine(dir, "Automation.xml"), "<AutomationConfigs><AutomationConfig name=\"detectconnection\"><properties>"
				+ "<property key=\"action_timeout\" value=\"200\"/></properties></AutomationConfig></AutomationConfigs>");
			File.WriteAllText(Path.Combine(dir, "Server.xml"), "<server><serverconfig name=\"ServerHttpListener\"><properties><property key=\"ip\" value=\"127.0.0.3\"/>"
				+ "<property key=\"port\" value=\"" + ProxyProcess.FreePort() + "\"/></properties></serverconfig></server>");
			ConnectionObserver observer = new ConnectionObserver();
			AutomationController.RESET_Instance();
			ServerManager savedManager = ServerManager.BOS_SERVER_OBJ;
			ServerManager manager = ServerManager.NEW_BOSSERVER_OBJ();
			try
			{
				Assert.True(AutomationController.GET_Instance().LoadConfig(Path.Combine(dir, "Automation.xml")).IsValid());
				AutomationController.ADD_AutObserver(observer);
				Assert.True(manager.LoadTcpServer(Path.Combine(dir, "Server.xml"), new ServerConfigLoader()).IsValid());
				// the listener on 127.0.0.3 starts the detection: this computer's address (or 127.0.0.1 without one) differs from it
				manager.StartMatching("ServerHttpListener");
				for (int i = 0; i < 100 && observer.Count == 0; i++) Thread.Sleep(100);
				Assert.Equal(1, observer.Count);
				Assert.False(string.IsNullOrEmpty(observer.Ip));
				Assert.NotEqual("127.0.0.3", observer.Ip);
				// answered: the detector keeps the address and notifies again only when it changes
				Thread.Sleep(1000);
				Assert.Equal(1, observer.Count);
			}
			finally
			{
				manager.StopAll();
				AutomationController.GET_Instance().StopAutomations();
				AutomationController.RESET_Instance();
				ServerManager.BOS_SERVER_OBJ = savedManager;
				Directory.Delete(dir, true);
			}
		}
	}
}
