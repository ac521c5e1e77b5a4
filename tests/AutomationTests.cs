using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarlaDor.Automation;
using GarlaDor.Common;
using GarlaDor.DynamicConfig;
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
			string config = Path.Combine(InstallerTests.TempDir(), "Automation.xml");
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

				// the page switches the automatic proxy settings off: kept and written back to the automation config
				Notify("command", "modifyflagautomaticproxysettings", "flagautproxysettings", "0");
				Assert.Equal("deactivate", Notify("command", "getproxysettingsie").Get("automatic_proxy_settings"));
				Assert.Contains("<property key=\"automatic_proxy_settings\" value=\"0\" />", File.ReadAllText(config));
			}
			finally
			{
				restoreEnable();
				restoreServer();
				AutomationController.RESET_Instance();
			}
		}

		// an observer like the console: keeps the first detectnewversion notice
		class VersionObserver : IUpdateObservable
		{
			public StringTable Notice = null;
			public void Subscribe(StringTable param, UpdateObserverCallback callback)
			{
				if (param.Get("command") == "detectnewversion" && Notice == null) Notice = param;
			}
		}

		[Fact]
		public void DetectNewVersionNotifiesTheUpdatesForThisInstallation()
		{
			// the update server, reached through the upstream proxy of the update info (127.0.0.2)
			TcpListener server = new TcpListener(IPAddress.Parse("127.0.0.2"), 0);
			server.Start();
			string request = null;
			Thread serve = new Thread(() =>
			{
				using (TcpClient client = server.AcceptTcpClient())
				{
					NetworkStream stream = client.GetStream();
					byte[] buffer = new byte[4096];
					request = Encoding.ASCII.GetString(buffer, 0, stream.Read(buffer, 0, buffer.Length));
					byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\nContent-Type: text/xml\r\n\r\n<update>"
						+ "<updateinfo name=\"new\"><properties><property key=\"description\" value=\"version 2.0\"/><property key=\"os\" value=\"unix\"/>"
						+ "<property key=\"apptype\" value=\"console-app\"/><property key=\"version\" value=\"2.0.0\"/></properties></updateinfo>"
						+ "<updateinfo name=\"old\"><properties><property key=\"description\" value=\"version 0.9\"/><property key=\"os\" value=\"unix\"/>"
						+ "<property key=\"apptype\" value=\"console-app\"/><property key=\"version\" value=\"0.9.0\"/></properties></updateinfo></update>");
					stream.Write(answer, 0, answer.Length);
					Thread.Sleep(200);
				}
			});
			serve.IsBackground = true;
			serve.Start();
			string dir = InstallerTests.TempDir();
			File.WriteAllText(Path.Combine(dir, "DynamicUpdateInfo.xml"), "<update><updateinfo name=\"\"><properties><property key=\"ip\" value=\"127.0.0.2\"/>"
				+ "<property key=\"port\" value=\"" + ((IPEndPoint)server.LocalEndpoint).Port + "\"/><property key=\"version\" value=\"1.0.0\"/>"
				+ "<property key=\"apptype\" value=\"console-app\"/><property key=\"os\" value=\"unix\"/></properties></updateinfo></update>");
			File.WriteAllText(Path.Combine(dir, "Automation.xml"), "<AutomationConfigs><AutomationConfig name=\"detectnewversion\"><properties>"
				+ "<property key=\"updateurl\" value=\"http://updates.example/list.xml\"/><property key=\"action_timeout\" value=\"300\"/></properties></AutomationConfig></AutomationConfigs>");
			VersionObserver observer = new VersionObserver();
			AutomationController.RESET_Instance();
			try
			{
				Assert.True(UpdateConfig.GET_Instance().LoadUpdateInfo(Path.Combine(dir, "DynamicUpdateInfo.xml")).IsValid());
				AutomationController.ADD_AutObserver(observer);
				Assert.True(AutomationController.GET_Instance().LoadConfig(Path.Combine(dir, "Automation.xml")).IsValid());
				for (int i = 0; i < 100 && observer.Notice == null; i++) Thread.Sleep(100);
				Assert.StartsWith("GET http://updates.example/list.xml ", request);
				Assert.NotNull(observer.Notice);
				Assert.Equal("updfound", observer.Notice.Get("newupd"));
				Assert.Equal("1", observer.Notice.Get("count"));
				Assert.Equal("version 2.0\r\n", observer.Notice.Get("infos"));
			}
			finally
			{
				server.Stop();
				AutomationController.GET_Instance().StopAutomations();
				AutomationController.RESET_Instance();
				UpdateConfig.DYN_UPD_CONFIG = null;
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
			}
		}
	}
}
