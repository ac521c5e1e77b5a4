namespace GarlaDor.Dns
{
	/// <summary>
	/// Config and trace keys of the DNS part.
	/// </summary>
	public class LookupConstants
	{
		public static string TraceKey_TRACEING_Flag = GarlaDor.Http.AppConstants.TraceKey_TRACEING_Flag;
		public static string TraceLevelKey_Global = "log_level_global";
		public static string TraceFileKey_GLOB_Lookup_Protocol = "log_file_lookup_protocol";
		public static string TraceLevelKey_GLOB_Lookup_Protocol = "log_level_lookup_protocol";
	}
}
