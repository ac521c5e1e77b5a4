using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Http;
using Xunit;

namespace IdnWebShield.Tests
{
	// the warning pages of the running proxy (Config/IdnCcdCtrl.xml, joined by idnccdctrl of Server.xml) and the rules they rest on
	public class WarningTests
	{
		// a browser submitting the form of a warning page: its hidden fields, the ticked boxes and the button pressed
		internal static string Submit(string page, string command, string ticked = "")
		{
			string query = "";
			foreach (Match field in Regex.Matches(page, "<input type=\"hidden\" name=\"(\\w+)\" value=\"([^\"]*)\">"))
				query += field.Groups[1].Value + "=" + Uri.EscapeDataString(field.Groups[2].Value) + "&";
			return "GET http://www.linkcheck-service.example/?" + query + ticked + "txt_idnccd_command=" + command
				+ " HTTP/1.1\r\nHost: www.linkcheck-service.example\r\nConnection: close\r\n\r\n";
		}

		[Fact]
		public void LookAlikeHostGetsTheWarningThenConfirmCancelTrustAndSelfTest()
		{
			using (OriginServer site = new OriginServer("127.0.0.13"))
			using (OriginServer plain = new OriginServer("127.0.0.12"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				Assert.Contains("origin saw: GET /plain HTTP/1.1", proxy.Get("http://single.idnws:" + plain.Port + "/plain"));
				string url = "http://xn--pple-43d.idnws:" + site.Port;	// "аpple" with a Cyrillic а
				string warning = proxy.Get(url + "/shop");
				Assert.StartsWith("HTTP/1.0 200 OK", warning);
				Assert.Contains("<td>&#1072;</td><td>&#97;&nbsp;</td><td>CYRILLIC SMALL LETTER A</td>", warning);
				Assert.DoesNotContain("origin saw", warning);

				// the session belongs to the client that got the warning
				Assert.Contains("A server timeout occured", AdminTests.From("127.0.0.5", proxy.Port, Submit(warning, "confirm")));
				Assert.Contains("<div id=\"notconfirmed\">", proxy.Request(Submit(warning, "cancel")));
				warning = proxy.Get(url + "/shop");
				Assert.Contains("CYRILLIC SMALL LETTER A", warning);
				Assert.Contains("origin saw: GET /shop HTTP/1.1", proxy.Request(Submit(warning, "confirm")));
				Assert.Contains("origin saw: GET /later HTTP/1.1", proxy.Get(url + "/later"));

				// trust is kept per client in the trust file, also when the page is left with cancel
				warning = AdminTests.From("127.0.0.5", proxy.Port, ProxyProcess.GetRequest(url + "/other"));
				Assert.Contains("CYRILLIC SMALL LETTER A", warning);
				Assert.Contains("<div id=\"notconfirmed\">", AdminTests.From("127.0.0.5", proxy.Port, Submit(warning, "cancel", "chk_idnccd_trust=trust&")));
				Assert.Matches("<idntrust name=\"127.0.0.5\">\\s*<properties>\\s*<property key=\"idntrust1\" value=\"xn--pple-43d.idnws\" />",
					File.ReadAllText(proxy.Base + "Config/IdnTrusts.xml"));
				Assert.Contains("origin saw: GET /other HTTP/1.1", AdminTests.From("127.0.0.5", proxy.Port, ProxyProcess.GetRequest(url + "/other")));

				// self-test: a localcheck- domain is answered by the proxy itself
				warning = proxy.Request("GET http://localcheck-\u0430.test/ HTTP/1.1\r\nHost: localcheck-\u0430.test\r\nConnection: close\r\n\r\n");
				Assert.Contains("value=\"xn--localcheck--8ij.test\"", warning);
				Assert.Contains("<div id=\"confirmedtest\">", proxy.Request(Submit(warning, "confirm")));
			}
		}

		[Fact]
		public void LookAlikeHostOverHttpsIsWarnedThroughTheLinkcheckServiceKey()
		{
			using (OriginServer site = new OriginServer("127.0.0.13"))
			using (ProxyProcess proxy = new ProxyProcess())
			{
				string host = "xn--pple-43d.idnws:" + site.Port;
				string redirect = ProxyTests.Tunnel(proxy.Port, host, "");
				string location = redirect.Substring(redirect.IndexOf("Location: ") + 10).Trim();
				Assert.StartsWith("http://www.linkcheck-service.example?httpskey=", location);
				string warning = proxy.Request("GET " + location + " HTTP/1.1\r\nHost: www.linkcheck-service.example\r\nConnection: close\r\n\r\n");
				Assert.Contains("<td>&#1072;</td><td>&#97;&nbsp;</td><td>CYRILLIC SMALL LETTER A</td>", warning);
				Assert.StartsWith("HTTP/1.0 302 Moved Temporarily\r\nLocation: https://xn--pple-43d.idnws", proxy.Request(Submit(warning, "confirm")));
				Assert.Contains("origin saw: GET /secure HTTP/1.0", ProxyTests.Tunnel(proxy.Port, host, "GET /secure HTTP/1.0\r\n\r\n"));
			}
		}

		[Fact]
		public void HostsEntryOtherThanTheDnsAnswerGetsTheAntiPharmingWarning()
		{
			// HostsController reads the system's hosts file (Initialize: the config's source only where the system has none)
			string hosts = "/etc/hosts";
			string backup = Path.GetTempFileName();
			File.Copy(hosts, backup, true);
			try
			{
				File.AppendAllText(hosts, "\n127.0.0.14 alias.idnws\n");	// alias.idnws -> single.idnws 127.0.0.12 in the stand-in zone
				using (OriginServer hostsSite = new OriginServer("127.0.0.14"))
				using (OriginServer dnsSite = new OriginServer("127.0.0.12"))
				using (ProxyProcess proxy = new ProxyProcess())
				{
					// a GET with a query (or a POST) is compared with the hosts file
					string warning = proxy.Get("http://alias.idnws:" + hostsSite.Port + "/keep?x=1");
					Assert.Contains("DNS answer 127.0.0.12, hosts file entry 127.0.0.14", warning);
					Assert.Contains("origin saw: GET /keep?x=1 HTTP/1.1", proxy.Request(Submit(warning, "continuewithhostsentry")));
					Assert.Contains("alias.idnws", File.ReadAllText(hosts));

					warning = proxy.Get("http://alias.idnws:" + dnsSite.Port + "/drop?x=1");
					Assert.Contains("<div id=\"antipharminghostsctrl\">", warning);
					Assert.Contains("origin saw: GET /drop?x=1 HTTP/1.1", proxy.Request(Submit(warning, "deletehostsentry")));
					Assert.DoesNotContain("alias.idnws", File.ReadAllText(hosts));
				}
			}
			finally
			{
				File.Copy(backup, hosts, true);
				File.Delete(backup);
			}
		}

		[Fact]
		public void LookAlikeTableFlagsOnlyReferencingCharactersAndRefusesUnknownReferences()
		{
			IdnCharCollisions table = new IdnCharCollisions();
			Assert.True(table.LoadFile(Path.Combine(Repo.Root, "003_GarlaDor", "Config", "IdnCharCollisions.xml")).IsValid());
			UnicodeCollisionList list = new UnicodeCollisionList();
			table.FillAccessList(list);
			Assert.Equal("&#97;&nbsp;", list.Get(list.Exists(0x430)).ToHtmlCollisions());	// Cyrillic а looks like a
			Assert.Equal("&#111;&nbsp;", list.Get(list.Exists(0x3BF)).ToHtmlCollisions());	// Greek ο looks like o
			Assert.Equal(-1, list.Exists('a'));
			Assert.Equal(-1, list.Exists('z'));

			string dir = Path.Combine(Path.GetTempPath(), "idnws-ccd-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(dir);
			CollisionController running = CollisionController.GET_Instance();	// one of an earlier test in this process
			CollisionController.SET_Instance(null);
			try
			{
				File.WriteAllText(Path.Combine(dir, "bad.xml"), "<idncharcollisions><idncharcollision name=\"CYRILLIC SMALL LETTER A\"><properties>"
					+ "<property key=\"unicode\" value=\"430\"/><property key=\"idncharcollision0\" value=\"LATIN SMALL LETTER A\"/>"
					+ "</properties></idncharcollision></idncharcollisions>");
				ResultBase result = new IdnCharCollisions().LoadFile(Path.Combine(dir, "bad.xml"));
				Assert.False(result.IsValid());
				Assert.Contains("LATIN SMALL LETTER A", result.Error().FormatAll());

				// the server config entry naming such a config reports it and starts no checks
				File.WriteAllText(Path.Combine(dir, "ctrl.xml"), "<IdnCCDconfigs><IdnCCDconfig name=\"idnccd\"><properties>"
					+ "<property key=\"collisiondetection\" value=\"ON\"/><property key=\"idnccdconfig\" value=\"" + Path.Combine(dir, "bad.xml") + "\"/>"
					+ "</properties></IdnCCDconfig></IdnCCDconfigs>");
				StringTable entry = new StringTable();
				entry.Add("idnccdctrl", Path.Combine(dir, "ctrl.xml"));
				ServerConfigLoader protocol = new ServerConfigLoader();
				protocol.Configure("ServerHttpLookup", entry);
				Assert.Contains("LATIN SMALL LETTER A", protocol.Validate().Error().FormatAll());
				Assert.Null(CollisionController.GET_Instance());
			}
			finally
			{
				CollisionController.SET_Instance(running);
				Directory.Delete(dir, true);
			}
		}

		[Fact]
		public void TrustIsKeptPerClientAndHostOnceTheTrustWorkerRuns()
		{
			string file = Path.Combine(Path.GetTempPath(), "idnws-trusts-" + Guid.NewGuid().ToString("N") + ".xml");
			IdnTrusts trusts = new IdnTrusts();
			Assert.True(trusts.LoadTrusts(file).IsValid());	// absent: written empty
			TrustController trust = new TrustController(trusts, file);
			try
			{
				trust.QueueTrust("local", "xn--pple-43d.idnws");
				Assert.False(trust.CheckTrust("local", "xn--pple-43d.idnws"));	// without its worker nothing is taken or found
				trust.Start();
				trust.QueueTrust("local", "xn--pple-43d.idnws");
				trust.QueueTrust("127.0.0.5", "127.0.0.12:8080");
				Assert.True(trust.CheckTrust("local", "xn--pple-43d.idnws"));
				Assert.True(trust.CheckTrust("127.0.0.5", "127.0.0.12:8080"));
				Assert.False(trust.CheckTrust("127.0.0.5", "xn--pple-43d.idnws"));
				Assert.False(trust.CheckTrust("local", "127.0.0.12"));
				IdnTrusts saved = new IdnTrusts();
				Assert.True(saved.LoadTrusts(file).IsValid());
				Assert.True(saved.ContainsTrust("local", "xn--pple-43d.idnws"));
				Assert.True(saved.ContainsTrust("127.0.0.5", "127.0.0.12:8080"));
			}
			finally
			{
				trust.Stop();
				File.Delete(file);
			}
		}
	}
}
