namespace GarlaDor.Gui
{
	public class GuiConstants
	{
		public static string GUI_Exception = "GUI exception";
		public static string GUI_OBSERVER_ValueKey_State = "state";
	}
}
