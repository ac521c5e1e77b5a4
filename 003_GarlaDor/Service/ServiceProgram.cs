using System;
using System.ComponentModel;
using System.ServiceProcess;
using GarlaDor.Gui;

namespace GarlaDor
{
	// the service start: mono-service IdnWebShieldPro.exe <folder> (Unix), installutil IdnWebShieldPro.exe and the service control manager (Windows);
	// the service reads <folder>/Config/IdnWebShieldPro.xml
	public class ServiceProgram
	{
		public static void Main(string[] args)
		{
			if (Environment.OSVersion.Platform == PlatformID.Unix)
				ServiceBase.Run(new IdnWebShieldUnix());
			else
				ServiceBase.Run(new IdnWebShield());
		}
	}

	// installutil registers the service of this program (ProjectInstaller: IdnWebShieldPro, LocalSystem)
	[RunInstaller(true)]
	public class ServiceProgramInstaller : ProjectInstaller
	{
	}
}
