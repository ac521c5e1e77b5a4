namespace GarlaDor.Common
{
	public class SuccessResult : ResultBase
	{
		public SuccessResult()
		{
			// valid result
			isValid = true;
			SetResultChild(this);
		}
	}
}
