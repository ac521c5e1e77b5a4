/*
 * Hands out port numbers round-robin from a table of consecutive ranges; each row holds a port and
 * a lock column that starts as UNLOCKED. The shared pool is created on first use with 4000 ports
 * from 1600, that is 1600 to 5599. UPDATE_GlobalPorts appends further ranges behind the existing
 * ones, and GET_GlobalPort takes the next port under a lock on the shared pool.
 */
using System;

namespace GarlaDor.Network
{
	/// <summary>
	/// Pool of local port numbers that are handed out in turn.
	/// </summary>
	public class PortPool
	{
		private const int ivary = 2;
		private const int iPort = 0;
		private const int iLock = 1;
		private const int UNLOCKED = 0;
		private int[,] m_oIds;
		private int m_iSize = 1000;
		private int m_iNext = 0;

		public static PortPool GLOBAL_PORTS = null;

		public PortPool()
		{
		}

		public PortPool(int startPort, int count)
		{
			this.m_iSize = count;
			this.m_oIds = new int[count,ivary];
			for(int i = 0; i < this.m_oIds.GetLength(0); i++)
			{
				this.m_oIds[i,iPort] = i + startPort;
				this.m_oIds[i,iLock] = UNLOCKED;
			}
		}

		public static PortPool GET_GlobalPorts()
		{
			if(PortPool.GLOBAL_PORTS == null)
			{
				PortPool.GLOBAL_PORTS = new PortPool(1600, 4000);
			}
			return PortPool.GLOBAL_PORTS;
		}

		public static int GET_GlobalPort()
		{
			// NextPort always overwrites this initial value.
			int port = 1222;
			if(PortPool.GLOBAL_PORTS == null)
			{
				PortPool.GLOBAL_PORTS = new PortPool(1600, 4000);
			}
			lock(PortPool.GLOBAL_PORTS)
			{
				port = PortPool.GLOBAL_PORTS.NextPort();
			}
			return port;
		}

		public static void UPDATE_GlobalPorts(int startPort, int count)
		{
			try
			{
				if(PortPool.GLOBAL_PORTS == null)
				{
					PortPool.GLOBAL_PORTS = new PortPool(startPort, count);
				}
				else
				{
					// append the new range to the existing ports
					PortPool objNewPorts = new PortPool(startPort, count);
					// The new range is built in a temporary pool and its rows are appended; any
					// exception is swallowed.
					int[,] ports = objNewPorts.GetPorts();
					PortPool.GLOBAL_PORTS.ExpandPorts(count, ports);
				}
			}
			catch(Exception)
			{
			}
		}

		public int[,] GetPorts()
		{
			return this.m_oIds;
		}

		public void ExpandPorts(int count, int[,] objPorts2Update)
		{
			try
			{
				int[,] temp = new int[count + this.m_oIds.GetLength(0),ivary];
				int i_copy_items = this.m_oIds.GetLength(0)*ivary;
				// The copy is row-major, so old rows keep their positions and the new rows start
				// right after them; e.g. 4000 old rows plus 100 new ones give 4100 rows.
				System.Array.Copy(this.m_oIds,0,temp,0,i_copy_items);
				int i_new_items = objPorts2Update.GetLength(0)*ivary;
				System.Array.Copy(objPorts2Update,0,temp,i_copy_items,i_new_items);
				this.m_iSize += count;
				this.m_oIds = temp;
			}
			catch(Exception)
			{
			}
		}

		public int NextPort()
		{
			int port = 0;
			// After the last row the cursor wraps to row 0, e.g. a three-port pool starting at
			// 1600 yields 1600, 1601, 1602, 1600.
			if(this.m_iNext < this.m_oIds.GetLength(0))
			{
				port = this.m_oIds[this.m_iNext,iPort];
				this.m_iNext++;
			}
			else
			{
				// start again with first port
				this.m_iNext = 0;
				port = this.m_oIds[this.m_iNext,iPort];
				this.m_iNext++;
			}
			return port;
		}
	}
}
