using System;

namespace GarlaDor.Dns
{
	/// <summary>
	/// Pool of lookup ids; an id handed out stays locked until it is given back, 0 means none is free.
	/// </summary>
	public class RequestIdPool
	{
		private bool[] m_oLocked;	// id i + m_iFirst handed out
		private int m_iFirst = 1;
		private int m_iNext = 0;

		public static RequestIdPool REQUEST_ID_POOL = null;

		public RequestIdPool(int firstId, int count)
		{
			this.m_iFirst = firstId;
			this.m_oLocked = new bool[count];
		}

		public static RequestIdPool NEW_REQUEST_ID_POOL()
		{
			// new SINGLETON: ids 1..65535
			RequestIdPool.REQUEST_ID_POOL = new RequestIdPool(1, 65535);
			return RequestIdPool.REQUEST_ID_POOL;
		}

		public static ushort SYNC_GET_ID()
		{
			ushort id = 0;
			RequestIdPool objPool = RequestIdPool.REQUEST_ID_POOL;
			if(objPool != null)
			{
				lock(objPool)
				{
					id = objPool.NextId();
				}
			}
			return id;
		}

		public static void SYNC_RESET_ID(ushort id)
		{
			RequestIdPool objPool = RequestIdPool.REQUEST_ID_POOL;
			if(objPool != null)
			{
				lock(objPool)
				{
					objPool.ResetId(id);
				}
			}
		}

		public ushort NextId()
		{
			ushort id = 0;
			int count = this.m_oLocked.Length;
			for(int n = 0; n < count && id == 0; n++)
			{
				if(this.m_iNext >= count)
				{
					// start again with first id
					this.m_iNext = 0;
				}
				if(!this.m_oLocked[this.m_iNext])
				{
					this.m_oLocked[this.m_iNext] = true;
					id = (ushort)(this.m_iNext + this.m_iFirst);
				}
				this.m_iNext++;
			}
			return id;
		}

		public void ResetId(ushort id)
		{
			int i = id - this.m_iFirst;
			if(i >= 0 && i < this.m_oLocked.Length)
			{
				this.m_oLocked[i] = false;
			}
		}
	}
}
