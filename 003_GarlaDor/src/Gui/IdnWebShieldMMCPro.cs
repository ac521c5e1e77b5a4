namespace GarlaDor.Gui
{
	// the Pro edition's management console object: the services keep a reference that is never set
	public class IdnWebShieldMMCPro
	{
	}
}
