using System;

namespace GarlaDor.Common
{
	/// <summary>
	/// writes caught exceptions into the lookup error trace; never throws
	/// </summary>
	public class Logger
	{
		public static void LOG_Exception(Exception e, ITextSink objSource)
		{
			LOG_Exception(e, objSource == null ? "" : objSource.GetType().Name, "", "");
		}

		public static void LOG_Exception(Exception e, string strSource, string strContext, string strDetail)
		{
			try
			{
				TraceRouter.TRACE(GarlaDor.Http.AppConstants.TraceFileKey_GLOB_Lookup_Error, GarlaDor.Http.AppConstants.TraceLevelKey_GLOB_Lookup_Error,
					"Exception in " + strSource + " " + strContext + " " + strDetail + ": " + e, 1);
			}
			catch
			{
			}
		}
	}
}
