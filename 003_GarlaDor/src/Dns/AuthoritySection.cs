namespace GarlaDor.Dns
{
	/// <summary>
	/// Summary description for Authority records.
	/// </summary>
	public class AuthoritySection
	{
		private byte [] m_authority;
		public AuthoritySection(byte[] baAuthority)
		{
			// Keeps the caller's array itself, not a copy, so later changes show through.
			m_authority = baAuthority;
		}
		public byte[] GetBytes()
		{
			return m_authority;
		}
	}
}
