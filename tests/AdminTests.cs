using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Pages;
using Xunit;

namespace IdnWebShield.Tests
{
	// the admin pages (Config/MaintenancePages.xml) through the running proxy at http://admin.idnwebshield/<page>/
	public class AdminTests
	{

		// one request through the proxy from a loopback address of its own
		internal static string From(string ip, int port, string raw)
		{
			using (TcpClient client = new TcpClient(new IPEndPoint(IPAddress.Parse(ip), 0)))
			{
				client.Connect(IPAddress.Loopback, port);
				client.ReceiveTimeout = 30000;
				NetworkStream stream = client.GetStream();
				byte[] data = Encoding.UTF8.GetBytes(raw);
				try { stream.Write(data, 0, data.Length); }
				catch (IOException) { return ""; }	// not served
				return ProxyProcess.ReadAll(stream);
			}
		}

		static string Page(ProxyProcess proxy, string page, string ip = "127.0.0.1")
		{
			return From(ip, proxy.Port, "GET http://admin.idnwebshield/" + page + " HTTP/1.1\r\nHost: admin.idnwebshield\r\nConnection: close\r\n\r\n");
		}

		// the licence gate (the LicenceChecker's verdict 10 s after start, or a MaintenanceController loaded after it) takes some requests: asks until the answer shows what it should
		internal static string Admin(ProxyProcess proxy, string page, string expect, string ip = "127.0.0.1")
		{
			string answer = "";
			for (int i = 0; i < 5 && answer.IndexOf(expect, StringComparison.Ordinal) < 0; i++) answer = Page(proxy, page, ip);
			Assert.Contains(expect, answer);
			return answer;
		}

		// the server config edited as a user does: the proxy reads it again (refreshinterval), then the page shows the edit
		static void EditedAndReadAgain(ProxyProcess proxy, string from, string to, string page, string expect)
		{
			proxy.Edit("Config/Server.xml", from, to);
			string answer = "";
			for (int i = 0; i < 60 && answer.IndexOf(expect, StringComparison.Ordinal) < 0; i++, Thread.Sleep(500)) answer = Page(proxy, page);
			Assert.Contains(expect, answer);
		}

		static Action<string> Listed(params string[] ips)
		{
			string entries = "";
			for (int i = 0; i < ips.Length; i++) entries += "<property key=\"ip" + (i + 2) + "\" value=\"" + ips[i] + "\"/>";
			return dir => File.WriteAllText(dir + "Config/MaintenanceAccess.xml", File.ReadAllText(dir + "Config/MaintenanceAccess.xml")
				.Replace("<property key=\"ip1\"", entries + "<property key=\"ip1\""));
		}

		[Fact]
		public void ListedClientsGetPagesNavigationAndImagesBehindTheLicenceGate()
		{
			using (ProxyProcess proxy = new ProxyProcess(Listed("127.0.0.2")))
			{
				// a session opened before the licence check (10 s after start)
				Admin(proxy, "firewall/", "<div id=\"firewall\">", "127.0.0.2");
				// the licence checker finds no valid licence: the gate is the next page of that session
				string gate = "";
				for (int i = 0; i < 60 && gate.IndexOf("<div id=\"licensectrl\">", StringComparison.Ordinal) < 0; i++)
				{
					Thread.Sleep(500);
					gate = Page(proxy, "firewall/", "127.0.0.2");
				}
				Assert.StartsWith("HTTP/1.0 200 OK", gate);
				Assert.Contains("<div id=\"licensectrl\">", gate);
				Assert.Contains("INVALID", gate);
				Assert.Contains("<div id=\"updateidnwebshield\">", Page(proxy, "firewall/", "127.0.0.2"));
				string page = Page(proxy, "firewall/");
				Assert.Contains("<div id=\"firewall\">", page);
				foreach (string name in new[] { "updateidnccd", "idnccdconfig", "idnccdtrustconfig", "antipharmingdefcon", "urlmonitor",
					"idnwebshieldconfig", "linkcheck", "antiphishingblacklist", "licensectrl", "updateidnwebshield" })
					Assert.Contains("<li class=\"normal\"><a href=\"/" + name + "/\">", page);
				Assert.Contains("<li class=\"active\"><a href=\"/firewall/\">", page);
				Assert.Contains("<span class=\"active\"><a href=\"/firewall/\">Firewall</a></span>", page);
				Assert.Contains("<div id=\"urlmonitor\">", Page(proxy, "urlmonitor/", "127.0.0.2"));

				string image = Page(proxy, "images/idnwebshield.gif");
				Assert.StartsWith("HTTP/1.0 200 OK", image);
				Assert.Contains("Content-Type: image/gif", image);
				Assert.Contains("\r\n\r\nGIF89a", image);

				// a bad code point on the look-alike page: the error page
				Assert.Contains("<div id=\"mterror\">", Page(proxy, "idnccdconfig/?updatecharset=1&charset_origin=Latin&charset_idnccd=Cyrillic&chk_charset_origin=zz&chk_charset_idnccd_430=430"));
				// a client neither on the access list nor the proxy itself
				string refused = Page(proxy, "firewall/", "127.0.0.5");
				Assert.StartsWith("HTTP/1.0 500", refused);
				Assert.Contains("MAINTAINANCE MODULE ACCESS ERROR", refused);

				// stop resets the MaintenanceController: the next connection after start loads it again, here an access list without
				// the entry "ip": the proxy's own address only
				proxy.Edit("Config/MaintenanceAccess.xml", "name=\"ip\"", "name=\"none\"");
				proxy.Command("stop", "server has been stopped");
				proxy.Command("start", "server has been started");
				Admin(proxy, "urlmonitor/", "<div id=\"urlmonitor\">");
				Assert.Contains("MAINTAINANCE MODULE ACCESS ERROR", Page(proxy, "urlmonitor/", "127.0.0.2"));
			}
		}

		[Fact]
		public void LicencePageShowsInvalidAndRefusesAnyKey()
		{
			// a key length of 0 in the dynamic flags keeps the check in force
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/DynamicFlags.xml", File.ReadAllText(dir + "Config/DynamicFlags.xml")
				.Replace("<property key=\"defcon\"", "<property key=\"licensekey\" value=\"G4BI_0_x\"/><property key=\"licensekeylength\" value=\"0\"/><property key=\"defcon\""))))
			{
				string page = Admin(proxy, "licensectrl/?setnewlicensekey=1&licensekey=G4BI_0_notakey", "G4BI_0_notakey: NOT OK");
				Assert.Contains("Licence: INVALID", page);
				Assert.DoesNotContain("notakey", File.ReadAllText(proxy.Base + "Config/DynamicFlags.xml"));
			}
		}

		[Fact]
		public void LookAlikesAreAddedAndDeletedWithTheirTestDomains()
		{
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string page = Admin(proxy, "idnccdconfig/?updatecharset=1&charset_origin=Latin&charset_idnccd=Cyrillic&chk_charset_origin=63&chk_charset_idnccd_441=441",
					"name=\"chk_idnccd_441\" value=\"63\"");
				Assert.Contains("localcheck-&#x441;.test", page);
				Assert.Contains("xn--localcheck--", page);
				page = Admin(proxy, "idnccdconfig/?deleteccd=1&chk_idnccd_441=63", "<div id=\"idnccdconfig\">");
				Assert.DoesNotContain("chk_idnccd_441", page);
			}
		}

		[Fact]
		public void TrustedDomainsAreListedPerClientAndDeleted()
		{
			using (ProxyProcess proxy = new ProxyProcess(Listed("127.0.0.2")))
			{
				Admin(proxy, "idnccdtrustconfig/?savenewwhitelistentry=1&newwhitelistentry=www.trusted.idnws", "name=\"chk_idnccd_www.trusted.idnws\" value=\"local\"");
				Admin(proxy, "idnccdtrustconfig/?savenewwhitelistentry=1&newwhitelistentry=www.other.idnws%3a8080", "name=\"chk_idnccd_www.other.idnws:8080\" value=\"127.0.0.2\"", "127.0.0.2");
				Admin(proxy, "idnccdtrustconfig/?savenewwhitelistentry=1&newwhitelistentry=bad%20host", "Invalid char quoted");
				string page = Admin(proxy, "idnccdtrustconfig/?delete=1&chk_idnccd_www.trusted.idnws=local", "<div id=\"idnccdtrustconfig\">");
				Assert.DoesNotContain("www.trusted.idnws", page);
				Assert.Contains("www.other.idnws:8080", page);
			}
			// a trust file that cannot be written (its folder is missing): the page says so, on adding and on deleting
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/IdnCcdCtrl.xml",
				File.ReadAllText(dir + "Config/IdnCcdCtrl.xml").Replace("Config/IdnTrusts.xml", "Config/none/IdnTrusts.xml"))))
			{
				Admin(proxy, "idnccdtrustconfig/?savenewwhitelistentry=1&newwhitelistentry=www.trusted.idnws", "Trust SaveTrusts File:");
				Admin(proxy, "idnccdtrustconfig/?delete=1&chk_idnccd_www.trusted.idnws=local", "Trust SaveTrusts File:");
			}
		}

		[Fact]
		public void DefconIsSavedInTheDynamicFlagsAndDecidesTheNextResolution()
		{
			// a flag whose value holds an ampersand is written back escaped
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/DynamicFlags.xml", File.ReadAllText(dir + "Config/DynamicFlags.xml")
				.Replace("<property key=\"defcon\"", "<property key=\"dynamic_notify_site\" value=\"http://notify.idnws/?a=1&amp;b=2\"/><property key=\"defcon\""))))
			{
				Admin(proxy, "antipharmingdefcon/?setdefcon=1&defcon=4", "value=\"4\" checked");
				Assert.Contains("<property key=\"defcon\" value=\"4\"", File.ReadAllText(proxy.Base + "Config/DynamicFlags.xml"));
				Assert.Contains("value=\"http://notify.idnws/?a=1&amp;b=2\"", File.ReadAllText(proxy.Base + "Config/DynamicFlags.xml"));
				Assert.StartsWith("HTTP/1.0 404", proxy.Get("http://single.idnws:" + origin.Port + "/"));	// the system's resolver
				Admin(proxy, "antipharmingdefcon/?setdefcon=1&defcon=1", "value=\"1\" checked");
				Assert.Contains("origin saw: GET / HTTP/1.1", proxy.Get("http://single.idnws:" + origin.Port + "/"));
			}
		}

		[Fact]
		public void UrlMonitorLevelIsWrittenToTheServerConfigAndShown()
		{
			using (ProxyProcess proxy = new ProxyProcess())
			{
				Admin(proxy, "urlmonitor/?seturlformatlevel=1&urlformatlevel=3", "value=\"3\" checked");
				Assert.Contains("<property key=\"ConventionalPhishingWarningLevel\" value=\"3\"/>", File.ReadAllText(proxy.Base + "Config/Server.xml"));
				// the rewritten server config is read again: the page shows the level of the file
				EditedAndReadAgain(proxy, "\"ConventionalPhishingWarningLevel\" value=\"3\"", "\"ConventionalPhishingWarningLevel\" value=\"2\"", "urlmonitor/", "value=\"2\" checked");
			}
		}

		[Fact]
		public void ServerConfigWithALongerExtensionIsWrittenBack()
		{
			using (ProxyProcess proxy = new ProxyProcess(dir => { File.Move(dir + "Config/Server.xml", dir + "Config/Server.config");
				File.WriteAllText(dir + "Config/WelteDexWebShield.xml", File.ReadAllText(dir + "Config/WelteDexWebShield.xml").Replace("Server.xml", "Server.config")); }))
			{
				Admin(proxy, "urlmonitor/?seturlformatlevel=1&urlformatlevel=3", "value=\"3\" checked");
				Assert.Contains("<property key=\"ConventionalPhishingWarningLevel\" value=\"3\"/>", File.ReadAllText(proxy.Base + "Config/Server.config"));
			}
		}

		[Fact]
		public void UrlMonitorLevelDecidesWhichIpUrlsGetTheWarning()
		{
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string url = "http://127.0.0.12:" + origin.Port + "/";	// IP address with another port: level 1
				Assert.Contains("origin saw: GET /", proxy.Get(url));
				Admin(proxy, "urlmonitor/?seturlformatlevel=1&urlformatlevel=1", "value=\"1\" checked");
				string warning = proxy.Get(url);
				Assert.DoesNotContain("origin saw", warning);
				Assert.Contains("<div id=\"conventionalphishingwarning\">", warning);
				Assert.Contains("IP Address: 127.0.0.12", warning);
				Assert.Contains("Port: " + origin.Port, warning);
				// level 1 covers an IP address on another port only, not a name there (level 2)
				Assert.Contains("origin saw: GET /name HTTP/1.1", proxy.Get("http://single.idnws:" + origin.Port + "/name"));
			}
		}

		[Fact]
		public void FirewallDecidesWhichClientsTheProxyServes()
		{
			using (OriginServer origin = new OriginServer("127.0.0.1"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string request = "GET http://127.0.0.1:" + origin.Port + "/fw HTTP/1.1\r\nHost: 127.0.0.1:" + origin.Port + "\r\nConnection: close\r\n\r\n";
				Assert.Contains("origin saw: GET /fw", From("127.0.0.5", proxy.Port, request));
				Admin(proxy, "firewall/?setfirewall=1&firewall=ip&netmask=255.0.0.0", "value=\"ip\" checked");
				Assert.Contains("<property key=\"firewall\" value=\"ip\"/>", File.ReadAllText(proxy.Base + "Config/Server.xml"));
				Assert.Equal("", From("127.0.0.5", proxy.Port, request));
				Assert.Contains("origin saw: GET /fw", From("127.0.0.1", proxy.Port, request));
				// the rewritten server config is read again: the next change goes to the entry in use
				EditedAndReadAgain(proxy, "\"netmask\" value=\"255.0.0.0\"", "\"netmask\" value=\"255.255.0.0\"", "firewall/", "value=\"255.255.0.0\"");
				Admin(proxy, "firewall/?setfirewall=1&firewall=net&netmask=255.0.0.0", "value=\"net\" checked");
				Assert.Contains("origin saw: GET /fw", From("127.0.0.5", proxy.Port, request));
				Admin(proxy, "firewall/?setfirewall=1&firewall=net&netmask=255.255.255.255", "value=\"255.255.255.255\"");
				Assert.Equal("", From("127.0.0.5", proxy.Port, request));
			}
		}

		[Fact]
		public void UpstreamProxiesSetOnTheSettingsPageCarryTheNextRequests()
		{
			using (OriginServer http = new OriginServer("127.0.0.7"))
			using (OriginServer https = new OriginServer("127.0.0.8"))
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string settings = "idnwebshieldconfig/?proxysettingidnwebshield=1&httpproxyhost=127.0.0.7&httpproxyport=" + http.Port
					+ "&httpsproxyhost=127.0.0.8&httpsproxyport=" + https.Port;
				string page = Admin(proxy, settings + "&httpproxyenabled=1&httpsproxyenabled=1", "name=\"httpsproxyenabled\" value=\"1\" checked/>");
				Assert.Contains("name=\"httpproxyhost\" value=\"127.0.0.7\"", page);
				Assert.Contains("listens at http://127.0.0.1:" + proxy.Port + "/ (port " + proxy.Port + ")", page);
				Assert.Contains("<property key=\"https_proxy_ip\" value=\"127.0.0.8\"/>", File.ReadAllText(proxy.Base + "Config/Server.xml"));

				Assert.Contains("origin saw: GET http://www.upstream.test/p?q=1 HTTP/1.1", proxy.Get("http://www.upstream.test/p?q=1"));
				Assert.Contains("origin saw: CONNECT www.upstream.test:443 HTTP/1.1", proxy.Request("CONNECT www.upstream.test:443 HTTP/1.1\r\nHost: www.upstream.test:443\r\n\r\n"));

				Admin(proxy, settings, "name=\"httpsproxyenabled\" value=\"1\" />");
				Assert.Contains("origin saw: GET /direct HTTP/1.1", proxy.Get("http://single.idnws:" + origin.Port + "/direct"));

				// the browser's automatic proxy settings (automation detectproxy)
				Admin(proxy, "idnwebshieldconfig/?activationautomproxysettingie=1&flagautproxysettings=1", "<p class=\"infoactive\">is activated</p>");
				Assert.Contains("\"automatic_proxy_settings\" value=\"1\"", File.ReadAllText(proxy.Base + "Config/update/Automation.xml"));
			}
		}

		[Fact]
		public void SettingsPagesRefuseBadInput()
		{
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string before = File.ReadAllText(proxy.Base + "Config/Server.xml");
				Admin(proxy, "firewall/?setfirewall=1&firewall=net&netmask=255.255.0", "Ip:255.255.0");
				Admin(proxy, "firewall/?setfirewall=1&firewall=ip&netmask=mask", "Invalid ip setting!");
				Admin(proxy, "idnwebshieldconfig/?proxysettingidnwebshield=1&httpproxyhost=127.0.0&httpproxyport=80&httpproxyenabled=1", "Ip:127.0.0");
				Admin(proxy, "idnwebshieldconfig/?proxysettingidnwebshield=1&httpsproxyhost=127.0.0.8&httpsproxyport=70000&httpsproxyenabled=1", "Port:70000");
				Admin(proxy, "urlmonitor/?seturlformatlevel=1&urlformatlevel=x", "CMtPageUrlMonitor::ProcessCommand");
				Admin(proxy, "urlmonitor/?seturlformatlevel=1&urlformatlevel=5", "value=\"0\" checked");
				Assert.Equal(before, File.ReadAllText(proxy.Base + "Config/Server.xml"));
				Admin(proxy, "antipharmingdefcon/?setdefcon=1&defcon=5", "Quoted DefCon flag is out of range!");
				Assert.Contains("<property key=\"defcon\" value=\"1\"/>", File.ReadAllText(proxy.Base + "Config/DynamicFlags.xml"));
			}
		}

		// the request parameters of the pages (PageController.ParseRequestParams)
		[Fact]
		public void RequestParametersNameThePageAndItsValues()
		{
			PageController pages = new PageController();
			pages.LoadFile("firewall", new StringTable());
			StringTable get = pages.ParseRequestParams("GET http://admin.idnwebshield/firewall/?SetFirewall=1&netmask=255.0.0.0&text=a+b HTTP/1.1\r\nHost: admin.idnwebshield\r\n\r\n");
			Assert.Equal("firewall", get.Get("changepage"));
			Assert.Equal("1", get.Get("setfirewall"));
			Assert.Equal("255.0.0.0", get.Get("netmask"));
			Assert.Equal("a b", get.Get("text"));
			StringTable post = pages.ParseRequestParams("POST /firewall/ HTTP/1.1\r\nHost: 127.0.0.1\r\nContent-Length: 25\r\n\r\nsetfirewall=1&firewall=ip");
			Assert.Equal("firewall", post.Get("changepage"));
			Assert.Equal("ip", post.Get("firewall"));
			StringTable noSlash = pages.ParseRequestParams("GET http://admin.idnwebshield/firewall?setfirewall=1 HTTP/1.1\r\n\r\n");
			Assert.False(noSlash.Contains("changepage"));	// the slash before ? is needed
			Assert.Equal("1", noSlash.Get("setfirewall"));
			Assert.False(pages.ParseRequestParams("GET http://admin.idnwebshield/nosuchpage/ HTTP/1.1\r\n\r\n").Contains("changepage"));
			Assert.Equal("logo.gif", pages.ParseRequestParams("GET http://admin.idnwebshield/images/logo.gif HTTP/1.1\r\n\r\n").Get("getimage"));
		}
	}
}
