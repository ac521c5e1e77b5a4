// The installer the update server stand-in (server.py) hands out: harmless, it only records that it ran,
// with its arguments, in installer.log beside itself (the program's Installer folder).
class Installer
{
	static void Main(string[] args)
	{
		string self = System.Reflection.Assembly.GetExecutingAssembly().Location;
		System.IO.File.AppendAllText(System.IO.Path.Combine(System.IO.Path.GetDirectoryName(self), "installer.log"),
			"ran " + System.IO.Path.GetFileName(self) + " " + string.Join(" ", args) + "\n");
	}
}
