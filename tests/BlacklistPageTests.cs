using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace IdnWebShield.Tests
{
	// the blacklist warnings (page blacklistwarning of Config/IdnCcdPages.xml) and the admin page antiphishingblacklist of the running proxy
	public class BlacklistPageTests
	{
		[Fact]
		public void ListedUrlsGetTheBlacklistWarningCleanOnesPassAndAToolkitPathContinues()
		{
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string site = "http://single.idnws:" + origin.Port;
				// domain (type 3), a name no server answers; the list is loaded at start
				string warning = "";
				for (int i = 0; i < 60 && warning.IndexOf("<div id=\"blacklistwarning\">", StringComparison.Ordinal) < 0; i++, Thread.Sleep(500))
					warning = proxy.Get("http://www.evil.example/index.html");
				Assert.StartsWith("HTTP/1.0 200 OK", warning);
				Assert.Contains("<div id=\"blacklistwarning\">", warning);
				Assert.Contains("<p>www.evil.example/index.html</p>", warning);
				Assert.Contains("Listed 2024-01-01 / 00:00:00: domain of a phishing campaign", warning);
				warning = proxy.Get(site + "/phishing/login.html");	// path (type 5): the server's answer is replaced
				Assert.Contains("Listed 2024-02-10 / 12:30:00: path of known phishing pages", warning);
				Assert.Contains("web server 127.0.0.12", warning);
				Assert.DoesNotContain("origin saw", warning);
				Assert.Contains("origin saw: GET /clean.html HTTP/1.1", proxy.Get(site + "/clean.html"));

				// HTTPS: the CONNECT is redirected to the proxy's own page for the host (type 0)
				string redirect = proxy.Request("CONNECT login.falsebank.example:443 HTTP/1.1\r\nHost: login.falsebank.example:443\r\n\r\n");
				Assert.StartsWith("HTTP/1.0 302", redirect);
				string location = Regex.Match(redirect, "Location: (\\S+)").Groups[1].Value;
				Assert.Contains("?httpsblacklistkey=", location);
				warning = proxy.Request("GET " + location + " HTTP/1.0\r\n\r\n");
				Assert.Contains("<p>login.falsebank.example:443</p>", warning);
				Assert.Contains("fake bank login host", warning);

				// a phishing toolkit path on any host: its page, "continue" sends the request on; ticked, the next one passes
				warning = proxy.Get(site + "/ptkit/verify.php?id=1");
				Assert.Contains("<div id=\"phishingtoolkitwarning\">", warning);
				Assert.Contains("phishing toolkit login form", warning);
				Assert.Contains("name=\"txt_session_prefix\" value=\"PhishingToolkit\"", warning);
				Assert.DoesNotContain("origin saw", warning);
				Assert.Contains("<div id=\"notconfirmed\">", proxy.Request(WarningTests.Submit(warning, "cancel")));
				warning = proxy.Get(site + "/ptkit/verify.php?id=2");
				Assert.Contains("origin saw: GET /ptkit/verify.php?id=2 HTTP/1.1", proxy.Request(WarningTests.Submit(warning, "confirm", "chk_disable_pt=0&")));
				Assert.Contains("origin saw: GET /ptkit/verify.php?id=3 HTTP/1.1", proxy.Get(site + "/ptkit/verify.php?id=3"));
				Assert.Contains("<div id=\"blacklistwarning\">", proxy.Get("http://www.evil.example/"));
			}
			// HTTPS through an upstream proxy: the same redirect
			using (OriginServer upstream = new OriginServer("127.0.0.8"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/Server.xml", File.ReadAllText(dir + "Config/Server.xml").Replace("<property key=\"firewall\"",
				"<property key=\"https_proxy_enabled\" value=\"1\"/><property key=\"https_proxy_ip\" value=\"127.0.0.8\"/><property key=\"https_proxy_port\" value=\"" + upstream.Port + "\"/><property key=\"firewall\""))))
			{
				string redirect = proxy.Request("CONNECT www.evil.example:443 HTTP/1.1\r\nHost: www.evil.example:443\r\n\r\n");
				Assert.StartsWith("HTTP/1.0 302", redirect);
				string warning = proxy.Request("GET " + Regex.Match(redirect, "Location: (\\S+)").Groups[1].Value + " HTTP/1.0\r\n\r\n");
				Assert.Contains("<p>www.evil.example:443</p>", warning);
			}
		}

		[Fact]
		public void BlacklistPageShowsTheOnlineListReportsLinksAndSwitchesTheToolkitBlocker()
		{
			using (StandIn server = new StandIn("blacklistserver/server.py", "127.0.0.21", 80))
			using (OriginServer origin = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/BlacklistCtrl.xml", File.ReadAllText(dir + "Config/BlacklistCtrl.xml")
				.Replace("\"Config/Blacklist.xml\"", "\"http://127.0.0.21/blacklist.xml\" /><property key=\"backup\" value=\"Config/Blacklist.xml\""))))
			{
				string page = AdminTests.Admin(proxy, "antiphishingblacklist/", "3 entries, 2 phishing toolkit entries");	// the stand-in's list
				string date = Regex.Escape(DateTime.Now.ToShortDateString());
				Assert.Matches("Last update " + date + " (.+?), last sync " + date + " \\1, next sync ", page);
				Assert.Contains("GET http://127.0.0.21/blacklist.xml HTTP/1.0", server.Output);	// no licence key asked for, none sent
				Assert.DoesNotContain("licensekey", server.Output);
				Assert.Contains("phish-online.example", File.ReadAllText(proxy.Base + "Config/Blacklist.xml"));	// kept as backup

				page = AdminTests.Admin(proxy, "antiphishingblacklist/?reportlink=1&link=http%3a%2f%2fwww.phish.example%2flogin&comment=fake+bank", "<result>");
				Assert.Contains("<result>received link http://www.phish.example/login with comment fake bank</result>", page);
				Assert.Contains("value=\"http://www.phish.example/login\"", page);
				Assert.Contains("<result>refused: no link received</result>", AdminTests.Admin(proxy, "antiphishingblacklist/?reportlink=1&link=&comment=empty", "<result>"));

				string kit = "http://single.idnws:" + origin.Port + "/wp-admin/kit/index.php";
				Assert.Contains("<div id=\"phishingtoolkitwarning\">", proxy.Get(kit));
				AdminTests.Admin(proxy, "antiphishingblacklist/?changeptblocker=1&ptblocker=0", "value=\"0\" checked/> off");
				Assert.Contains("origin saw: GET /wp-admin/kit/index.php HTTP/1.1", proxy.Get(kit));
				AdminTests.Admin(proxy, "antiphishingblacklist/?changeptblocker=1&ptblocker=1", "value=\"1\" checked/> toolkit blocker on");
				Assert.Contains("<div id=\"phishingtoolkitwarning\">", proxy.Get(kit));
			}
		}
	}
}
