using System.IO;
using Xunit;

namespace IdnWebShield.Tests
{
	// the link check page (linkcheck): the own resolver from the stand-in DNS root, the whois server of Config/WhoisConfig.xml
	// (whois.idnws = 127.0.0.43 in the stand-in root; stand-in stubs/whois on a free port, whoisport), the map
	public class LinkCheckTests
	{
		[Fact]
		public void LinkIsResolvedLookedUpAndPlacedOnTheMapWhichIsEditedAndSaved()
		{
			using (StandIn whois = new StandIn("whois/server.py", "127.0.0.43"))
			using (ProxyProcess proxy = new ProxyProcess(dir => File.WriteAllText(dir + "Config/WhoisConfig.xml", File.ReadAllText(dir + "Config/WhoisConfig.xml")
				.Replace("<property key=\"content_fields\"", "<property key=\"whoisport\" value=\"" + whois.Port + "\"/><property key=\"content_fields\"")
				.Replace("descr;", "descr*;").Replace("descr=Description;", ""))))	// a field of numbered lines, without a translation
			{
				string page = AdminTests.Admin(proxy, "linkcheck/?checklink=1&link=http%3a%2f%2fsingle.idnws%2fpage", "Link: single.idnws resolved to 127.0.0.12");
				Assert.Contains("query 127.0.0.12", whois.Output);
				Assert.Contains("SINGLE-IDNWS<br />", page);
				Assert.Contains("<strong>descr1</strong>", page);
				Assert.Contains("<strong>Country</strong>&nbsp;:&nbsp;AT Austria<br />", page);
				Assert.Contains("<td id=\"0_2\" width=\"100\" height=\"100\" bgcolor=\"#cc0000\">", page);
				Assert.Contains("country:        AT<br />", page);
				AdminTests.Admin(proxy, "linkcheck/?checklink=1&link=nosuch.idnws", "nosuch.idnws could not be resolved.");
				Assert.Matches("No whois information about 127\\.0\\.0\\.1[01]\\.", AdminTests.Admin(proxy, "linkcheck/?checklink=1&link=www.idnws", "No whois information"));

				// an empty link is not looked up
				page = AdminTests.Admin(proxy, "linkcheck/?checklink=1&link=", "<div id=\"linkcheck\">");
				Assert.DoesNotContain("<div id=\"whoisresult\">", page);

				AdminTests.Admin(proxy, "linkcheck/?setlocation=1&location=1_2&country=DE&province=", "<div id=\"linkcheck\">");
				AdminTests.Admin(proxy, "linkcheck/?savemap=1", "<div id=\"linkcheck\">");
				string map = File.ReadAllText(proxy.Base + "whoismap.xml");
				Assert.Contains("<property key=\"AT\" value=\"0_2\" />", map);
				Assert.Contains("<property key=\"DE\" value=\"1_2\" />", map);
			}
		}
	}
}
