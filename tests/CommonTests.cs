using System.Collections.Generic;
using System.IO;
using GarlaDor.Common;
using GarlaDor.Configuration;
using Xunit;

namespace IdnWebShield.Tests
{
	public class CommonTests
	{
		class Records : IXmlDataSetLoader
		{
			public Dictionary<string, StringTable> Loaded = new Dictionary<string, StringTable>();
			public void LoadFile(string name, StringTable values) { Loaded[name] = values; }
			public ResultBase ParseXml(string file, IXmlDataSetLoader target) { return null; }
			public ResultBase ParseXmlString(string xml, IXmlDataSetLoader target) { return null; }
		}

		[Fact]
		public void XmlParserDeliversRecordsAtTheirEndTagWithAbsoluteConfigPaths()
		{
			string file = Path.GetTempFileName();
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<httpproxy>\n"
				+ "<httpproxyconfig name=\"main\"><properties><property key=\"port\" value=\"8080\"/><property key=\"port\" value=\"9090\"/>"
				+ "<property key=\"serverconfig\" value=\"Config/Server.xml\"/><property key=\"other\" value=\"/abs/Config/x.xml\"/></properties></httpproxyconfig>\n"
				+ "<httpproxyconfig name=\"empty\"/>\n</httpproxy>");
			RelativePathResolver.FOLDER_BASE = "/base/";
			RelativePathResolver.FOLDER_FILTER_PREFIX = "Config";
			try
			{
				XmlParser parser = new XmlParser();
				parser.AddBaseNode("httpproxy");
				parser.AddPrimaryKey("httpproxyconfig", "name");
				parser.AddKeyValueNode("properties", "property");
				Records records = new Records();

				Assert.True(parser.ParseXml(file, records).IsValid());
				Assert.Equal(new[] { "main" }, new List<string>(records.Loaded.Keys));
				StringTable main = records.Loaded["main"];
				Assert.Equal("8080", main.Get("port"));
				Assert.Equal("/base/Config/Server.xml", main.Get("serverconfig"));
				Assert.Equal("/abs/Config/x.xml", main.Get("other"));

				ResultBase broken = parser.ParseXmlString("<httpproxy><httpproxyconfig name=\"a\">", records);
				Assert.False(broken.IsValid());
				Assert.Contains("ClsLwXmlDocument.LoadXml", broken.Error().FormatAll());
			}
			finally
			{
				RelativePathResolver.FOLDER_BASE = "";
				RelativePathResolver.FOLDER_FILTER_PREFIX = "";
				File.Delete(file);
			}
		}
	}
}
