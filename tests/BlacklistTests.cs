using System;
using System.Text;
using System.IO;
using System.Threading;
using GarlaDor.Common;
using GarlaDor.Configuration;
using GarlaDor.Http;
using Xunit;

namespace IdnWebShield.Tests
{
	// BlacklistManager loading the blacklist that ProxyConnection checks (UrlBlacklist.CURRENT_BLACKLIST)
	public class BlacklistTests
	{
		static string Entry(string name, string type, string more)
		{
			return "<blacklistentry name=\"" + name + "\"><properties><property key=\"type\" value=\"" + type + "\"/>" + more + "</properties></blacklistentry>";
		}

		[Fact]
		public void ManagerLoadsTheLocalListAgainAndKeepsTheToolkitCheckSwitchedOff()
		{
			string dir = InstallerTests.TempDir() + "/";
			Directory.CreateDirectory(dir + "Config");
			File.WriteAllText(dir + "Config/Blacklist.xml", "0x<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<blacklist>"
				+ Entry("evil.example", "3", "")
				+ Entry("/kit/login.php", "7", "")
				+ "</blacklist>");
			File.WriteAllText(dir + "Config/BlacklistCtrl.xml", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<blacklistconfig><blacklistctrl name=\"blacklist\"><properties>"
				+ "<property key=\"source\" value=\"Config/Blacklist.xml\"/><property key=\"interval\" value=\"300\"/></properties></blacklistctrl></blacklistconfig>");
			RelativePathResolver.FOLDER_BASE = dir;
			RelativePathResolver.FOLDER_FILTER_PREFIX = "Config";
			BlacklistManager.BLACKLIST_CTRL = null;
			UrlBlacklist.CURRENT_BLACKLIST = null;
			BlacklistManager manager = BlacklistManager.GET_Instance();
			try
			{
				Assert.True(manager.Initialize(dir + "Config/BlacklistCtrl.xml").IsValid());
				manager.Start();
				for (int i = 0; i < 100 && UrlBlacklist.CURRENT_BLACKLIST == null; i++) Thread.Sleep(100);
				UrlBlacklist list = UrlBlacklist.CURRENT_BLACKLIST;
				Assert.NotNull(list);
				Assert.Equal(manager.GetLastSync().AddMilliseconds(300), manager.GetNextSync());
				ProxyConnection connection = new ProxyConnection(1024, 1024, 1, 1);
				Assert.Equal("7", list.Contains("www.other.example", "www.other.example/kit/login.php", "127.0.0.9", false, connection).GetListType());
				// the toolkit check switched off ("continue" of its page), kept over the next loads of the list
				manager.Disable();
				for (int i = 0; i < 100 && UrlBlacklist.CURRENT_BLACKLIST == list; i++) Thread.Sleep(100);
				Assert.NotSame(list, UrlBlacklist.CURRENT_BLACKLIST);
				Assert.Null(UrlBlacklist.CURRENT_BLACKLIST.Contains("www.other.example", "www.other.example/kit/login.php", "127.0.0.9", false, connection));
				Assert.NotNull(UrlBlacklist.CURRENT_BLACKLIST.Contains("www.evil.example", "www.evil.example/", "127.0.0.9", false, connection));
			}
			finally
			{
				manager.Stop();
				BlacklistManager.BLACKLIST_CTRL = null;
				UrlBlacklist.CURRENT_BLACKLIST = null;
				RelativePathResolver.FOLDER_BASE = "";
				RelativePathResolver.FOLDER_FILTER_PREFIX = "";
				Directory.Delete(dir, true);
			}
		}

		// the rules ProxyConnection.CheckBlacklistRequest rests on: each type, the whitelist before them, and the index of
		// the entries by their first two characters, which finds an entry only among the sorted entries of its prefix
		[Fact]
		public void ListMatchesEachTypeLetsWhitelistedAddressesPassAndIndexesSortedEntriesByPrefix()
		{
			string dir = InstallerTests.TempDir();
			string file = Path.Combine(dir, "list.xml");
			string list = "";
			foreach (string[] e in new[] { new[] { "/login-verify/", "5" }, new[] { "127.0.0.66", "2" }, new[] { "bad.example", "3" },
				new[] { "bank.example", "3" }, new[] { "bank;paypal/webscr", "6" }, new[] { "bo-host.example", "0" }, new[] { "paypa1", "4" },
				new[] { "shop.example/pay", "1" }, new[] { "shop.example/pay/safe", "12" }, new[] { "trusted.example", "10" } })
				list += Entry(e[0], e[1], "<property key=\"desc_en\" value=\"" + e[0] + "\"/>");
			File.WriteAllText(file, "0x<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<blacklist>" + list + "</blacklist>");
			UrlBlacklist blacklist = new UrlBlacklist();
			Assert.True(blacklist.LoadBlacklist(file, "", 100, "").IsValid());
			Directory.Delete(dir, true);
			ProxyConnection connection = new ProxyConnection(1024, 1024, 1, 1);
			Func<string, string, string, string> match = (host, path, ip) =>
			{
				BlacklistEntry entry = blacklist.Contains(host, host + path, ip, false, connection);
				return entry == null ? null : entry.Descriptions.Get("en");
			};
			Assert.Equal("bad.example", match("www.bad.example", "/", "10.0.0.1"));
			Assert.Equal("bank.example", match("www.bank.example", "/", "10.0.0.1"));	// second entry of the prefix "ba"
			Assert.Equal("bo-host.example", match("bo-host.example", "/", "10.0.0.1"));	// second prefix of "b"
			Assert.Null(match("www.bo-host.example", "/", "10.0.0.1"));	// a host entry: that host only
			Assert.Equal("shop.example/pay", match("shop.example", "/pay/now", "10.0.0.1"));
			Assert.Null(match("shop.example", "/", "10.0.0.1"));
			Assert.Equal("127.0.0.66", match("www.any.example", "/", "127.0.0.66"));
			Assert.Equal("paypa1", match("www.paypa1-login.example", "/", "10.0.0.1"));
			Assert.Equal("/login-verify/", match("www.other.example", "/login-verify/x", "10.0.0.1"));
			Assert.Equal("bank;paypal/webscr", match("www.evil-pay.example", "/cgi/webscr", "10.0.0.1"));
			Assert.Null(match("www.paypal.example", "/cgi/webscr", "10.0.0.1"));	// excluded domain of the path
			// whitelist: a domain, a path of a host
			Assert.Null(match("www.trusted.example", "/login-verify/x", "10.0.0.1"));
			Assert.Null(match("shop.example", "/pay/safe/x", "10.0.0.1"));
			Assert.Equal(10, blacklist.CountEntries());
			Assert.Equal(0, blacklist.CountPhishingEntries());
		}

		[Fact]
		public void DecodeValueDecodesPlainValuesOnlyWithoutALicence()
		{
			BlacklistManager manager = new BlacklistManager();
			StringBuilder decoded = new StringBuilder();
			Assert.True(manager.DecodeValue("0x<whoisconfigs></whoisconfigs>", decoded).IsValid());
			Assert.Equal("<whoisconfigs></whoisconfigs>", decoded.ToString());

			// one round with the key from the seed positions 0..8 (the seed is not in the tree)
			ResultBase encrypted = manager.DecodeValue("1xQUJDREVGR0" + "0x8".PadRight(15) + "hJSktMTU5P", new StringBuilder());
			Assert.False(encrypted.IsValid());
			Assert.Contains("error decrypting blacklist value", encrypted.Error().FormatAll());
			Assert.False(manager.DecodeValue("<whoisconfigs></whoisconfigs>", new StringBuilder()).IsValid());
		}
	}
}
