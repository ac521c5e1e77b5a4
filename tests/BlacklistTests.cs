using System;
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
		public void ManagerLoadsTheLocalListWithListedWhitelistedAndToolkitEntries()
		{
			string dir = InstallerTests.TempDir() + "/";
			Directory.CreateDirectory(dir + "Config");
			File.WriteAllText(dir + "Config/Blacklist.xml", "0x<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<blacklist>"
				+ Entry("evil.example", "3", "<property key=\"lastchange\" value=\"2024-05-01T10:00:00\"/><property key=\"desc_en\" value=\"listed domain\"/>")
				+ Entry("safe.evil.example", "11", "")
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

				BlacklistEntry entry = list.Contains("www.evil.example", "www.evil.example/index.html", "127.0.0.9", false, connection);
				Assert.NotNull(entry);
				Assert.Equal("3", entry.GetListType());
				Assert.Equal("2024-05-01T10:00:00", entry.Reason);
				Assert.Equal("listed domain", entry.RedirectionUrl.Get("en"));
				Assert.Null(list.Contains("www.eviltwin.example", "www.eviltwin.example/index.html", "127.0.0.9", false, connection));
				Assert.Null(list.Contains("safe.evil.example", "safe.evil.example/index.html", "127.0.0.9", false, connection));

				entry = list.Contains("www.other.example", "www.other.example/kit/login.php", "127.0.0.9", false, connection);
				Assert.Equal("7", entry.GetListType());
				Assert.True(entry.GetPosition() < 0);
				// "continue" with the toolkit check switched off, kept over the next loads of the list
				manager.Disable();
				Assert.False(manager.IsPtBlockerEnabled());
				Thread.Sleep(800);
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
			}
		}

		[Fact]
		public void Owr33DecodesPlainValuesOnlyWithoutALicence()
		{
			BlacklistManager manager = new BlacklistManager();
			TextBuilder decoded = new TextBuilder();
			Assert.True(manager.owr33("0x<whoisconfigs></whoisconfigs>", decoded).IsValid());
			Assert.Equal("<whoisconfigs></whoisconfigs>", decoded.ToString());

			// one round with the key from the seed positions 0..8 (the seed is not in the tree)
			ResultBase encrypted = manager.owr33("1xQUJDREVGR0" + "0x8".PadRight(15) + "hJSktMTU5P", new TextBuilder());
			Assert.False(encrypted.IsValid());
			Assert.Contains("error decrypting blacklist value", encrypted.Error().FormatAll());
			Assert.False(manager.owr33("<whoisconfigs></whoisconfigs>", new TextBuilder()).IsValid());
		}
	}
}
