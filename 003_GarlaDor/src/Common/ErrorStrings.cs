/*
 * Supplies shared static texts for error reports and builds error location strings made of a class
 * name, a separator and a method name.
 */
namespace GarlaDor.Common
{
	/// <summary>
	/// Collection of string based constant values
	/// </summary>
	public class ErrorStrings
	{
		public ErrorStrings()
		{
		}

		// preamble texts
		public static string undef_category = "undefined error category";
		public static string undef_errorinfo = "no error description available";
		/// <summary>
		/// These fields are static and writable, so changing this separator alters every location
		/// GetErrorLocation builds afterwards.
		/// </summary>
		public static string error_location_seperator = ".";
		public static string key_error_typecast = "typecast";
		public static string key_ignore_separator = ":";

		// general error constants
		public static string GeneralErrorKeyDbConnect = "DbConnection";
		public static string GeneralErrorKeyDbSelect = "DbSelect";
		public static string GeneralErrorKeyGetDbConnection = "GetDbConnection";
		public static string GeneralErrorKeyTypecast = "typecast";
		
		// general error detailed text constants
		public static string DetailedErrorTxtGetDbConnection = "There was no global database connection object found for the access key: ";
		public static string DetailedErrorTxtCheckDataIntegrityMissingField = "The following mandatory datafield is not available: ";
		public static string DetailedErrorTxtCheckDataIntegrity = "Mandatory parameter values have not been available!";

		public static string GetErrorLocation(string classname, string methodename)
		{
			// Returns classname + "." + methodename, e.g. ("Db","Open") gives "Db.Open"; if either
			// argument is null, this fixed fallback text is returned instead.
			string location = "CDsConstError.GetErrorLocation";
			if(classname != null && methodename != null)
			{
				location = classname + ErrorStrings.error_location_seperator + methodename;
			}
			return location;
		}
	}
}
