namespace GarlaDor
{
	public class Program
	{
		// mono GarlaDor.exe <base>/Config/WelteDexWebShield.xml, then the shell's commands start, stop, exit
		public static void Main(string[] args)
		{
			new GarlaDor.Gui.IdnWebShieldConsole().Run(args);
		}
	}
}
