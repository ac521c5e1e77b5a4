/*
 * Holds one error's number, location, description and details, all set once by the public
 * constructor, and renders them as a single labelled text through FormatMessage.
 */
using System;

namespace GarlaDor.Common
{
	/// <summary>
	/// Error class to encapsulate error number, error description and error details
	/// </summary>
	public class ErrorInfo
	{
		private int m_iErrNo;
		private string m_sErrLocation;
		private string m_sErrDescr;
		private string m_sErrDetails;

		public ErrorInfo(int iErrNo, string sErrLocation, string sErrDescr, string sErrDetails)
		{
			this.m_iErrNo = iErrNo;
			this.m_sErrLocation = sErrLocation;
			this.m_sErrDescr = sErrDescr;
			this.m_sErrDetails = sErrDetails;
		}

		private ErrorInfo()
		{
		}

		/// <summary>
		/// Builds the four labelled fields joined by ';' and then replaces every ';' with
		/// separator, so semicolons inside the stored texts are replaced too; e.g. with separator "
		/// | ", details "a;b" come out as "a | b".
		/// </summary>
		public string FormatMessage(string separator)
		{
			string ret;
			ret = "Error no: " + this.m_iErrNo + ";Error location: " + this.m_sErrLocation + ";Error description: " + this.m_sErrDescr + ";Error details: " + this.m_sErrDetails;
			ret = ret.Replace(";",separator);
			return ret;
		}

		public int GetErrorNumber()
		{
			return this.m_iErrNo;
		}

		public string GetDetails()
		{
			return this.m_sErrDetails;
		}

		public string GetDescription()
		{
			return this.m_sErrDescr;
		}

		public string GetLocation()
		{
			return this.m_sErrLocation;
		}
	}
}
