using System.IO;
using GarlaDor.Http;
using Xunit;

namespace IdnWebShield.Tests
{
	// UpdateController: the idnccdmetadata file of the look-alike table updates
	public class UpdateTests
	{
		[Fact]
		public void InitializeTakesTheLocalEntryAndMetadataChangesAreSavedIntoTheFile()
		{
			string dir = InstallerTests.TempDir();
			string file = Path.Combine(dir, "IdnCcdMetadata.xml");
			File.WriteAllText(file, "<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<idnccdmetadata>\n"
				+ "<idnccd name=\"local\"><properties><property key=\"currentidnccd\" value=\"latin\"/><property key=\"lastchange\" value=\"2024-02-03T04:05:06\"/>"
				+ "<property key=\"desc_en\" value=\"installed table\"/></properties></idnccd>\n"
				+ "<idnccd name=\"cyrillic\"><properties><property key=\"lastchange\" value=\"2024-03-01T00:00:00\"/></properties></idnccd>\n</idnccdmetadata>");

			try
			{
				UpdateController controller = new UpdateController();
				Assert.True(controller.Initialize(file).IsValid());
				Assert.Equal("latin", controller.GetMetaInfo().Get("currentidnccd"));
				Assert.Equal("installed table", controller.GetMetaInfo().Get("desc_en"));
				Assert.True(controller.GetMetaInfoCollection().Contains("cyrillic"));
				Assert.False(controller.GetMetaInfoCollection().Contains("local"));
				// no source for the list of available tables: reloading reads the file again
				Assert.True(controller.ReloadMetaInfo().IsValid());

				// an installed table is recorded in the file the controller was initialized with
				Assert.True(controller.UpdateMetadata("cyrillic", "2024-03-01T00:00:00").IsValid());
				UpdateController restarted = new UpdateController();
				Assert.True(restarted.Initialize(file).IsValid());
				Assert.Equal("latin cyrillic", restarted.GetMetaInfo().Get("currentidnccd"));
				Assert.Equal("2024-03-01T00:00:00", restarted.GetMetaInfo().Get("lastchange"));

				Assert.False(new UpdateController().Initialize(Path.Combine(dir, "missing.xml")).IsValid());
			}
			finally { Directory.Delete(dir, true); }
		}
	}
}
