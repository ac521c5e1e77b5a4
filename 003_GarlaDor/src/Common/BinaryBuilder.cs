using System;

namespace GarlaDor.Common
{
	/// <summary>
	/// BinaryBuilder constructs an array of bytes
	/// </summary>
	public class BinaryBuilder
	{
		private byte[] m_objBts;
		private string m_sClName = "CBinaryBuilder";

		public BinaryBuilder()
		{
			this.m_objBts = new byte[0];
		}

		public string GetLabel()
		{
			return m_sClName;
		}

		/// <summary>
		/// Each call copies all bytes so far into a new array of the combined length, so appending
		/// 3 bytes and then 2 bytes leaves a 5-byte array.
		/// </summary>
		public void Append(byte[] bts_add)
		{
			// allocate temporary array of bytes
			byte[] temp = new byte[this.m_objBts.Length + bts_add.Length];
			// copy existing bytes to temp array
			System.Array.Copy(this.m_objBts,0,temp,0,this.m_objBts.Length);
			// copy new bytes "after" existing to temp array
			System.Array.Copy(bts_add,0,temp,this.m_objBts.Length,bts_add.Length);
			// assign new array which contains all bytes
			this.m_objBts = temp;
		}

		/// <summary>
		/// Returns the internal array itself, not a copy, so changes made by the caller are seen by
		/// later appends.
		/// </summary>
		public byte[] ToBytes()
		{
			// get bytes
			return this.m_objBts;
		}
	}
}
