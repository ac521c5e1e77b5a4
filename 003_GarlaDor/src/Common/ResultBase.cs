/*
 * Base for result objects that carry a validity flag, which subclasses set directly, plus an error
 * list and a success result that each stay null until a subclass stores one through the protected
 * setters.
 */
using GarlaDor.Services;

namespace GarlaDor.Common
{
	public abstract class ResultBase
	{
		protected bool isValid;
		private ErrorList m_objErr = null;
		private SuccessResult m_objInfo = null;

		public ResultBase()
		{
		}

		public bool IsValid()
		{
			// check state
			return this.isValid;
		}

		public ErrorList Error()
		{
			// get error info
			return this.m_objErr;
		}

		public SuccessResult GetResultChild()
		{
			// get result
			return this.m_objInfo;
		}

		protected void SetErrorChild(ErrorList oErrChild)
		{
			// set error
			m_objErr = oErrChild;
		}

		protected void SetResultChild(SuccessResult oResChild)
		{
			// set result
			m_objInfo = oResChild;
		}
	}
}
