/*
 * Calls CANCEL_ProxySettingsInRegistry once on the current user's ProxyServer value, swapping one
 * server list for another.
 */
using CtrlInstaller;

namespace CtrlInstaller
{
	/// <summary>
	/// Test-Class to check installer methods
	/// </summary>
	public class test
	{
		public test()
		{
		}
		public static void Main(string[] args)
		{
			CtrlInstaller.CANCEL_ProxySettingsInRegistry("CurrentUser,Software\\Microsoft\\Windows\\CurrentVersion\\Internet Settings,ProxyServer>http=192.168.1.251:9090;https=192.168.1.251:9090<http=192.168.1.60:3128;https=192.168.1.60:3128");
		}
	}
}
