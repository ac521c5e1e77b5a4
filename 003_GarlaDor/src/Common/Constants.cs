namespace GarlaDor.Common
{
	public class Constants
	{
		// the vendor's licence seed is not part of this tree: the product runs unlicensed
		public static string Seed = "";
		// the seed derivation has run (set once after the first StartMatching)
		public static bool m_bLicenseCalculated = false;
		// the licence page was shown to the admin sessions
		public static bool m_bLicenseMaintainance = false;
	}
}
