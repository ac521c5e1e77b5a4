namespace GarlaDor.Gui
{
	public class ConfigConstants
	{
		public static string CONFIG_BASE  = "Config/";
		public static string APP_BASE_FOLDER  = "Dorrolix_TM";
		public static string APP_KEY_PRO	= "IdnWebShieldPro";
		public static string APP_KEY_MY	= "WelteDexWebShield";
	}
}
