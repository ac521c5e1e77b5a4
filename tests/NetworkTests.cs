using GarlaDor.Dns;
using Xunit;

namespace IdnWebShield.Tests
{
	public class NetworkTests
	{
		[Fact]
		public void RequestIdPoolHandsOutEachIdOnceTakesItBackAndGivesZeroWhenExhausted()
		{
			RequestIdPool saved = RequestIdPool.REQUEST_ID_POOL;
			RequestIdPool.NEW_REQUEST_ID_POOL();
			try
			{
				bool[] taken = new bool[65536];
				for (int i = 0; i < 65535; i++)
				{
					ushort id = RequestIdPool.SYNC_GET_ID();
					if (id == 0 || taken[id])
					{
						Assert.Fail("id " + id + " handed out at call " + i);
					}
					taken[id] = true;
				}
				Assert.Equal(0, RequestIdPool.SYNC_GET_ID());

				RequestIdPool.SYNC_RESET_ID(4711);
				Assert.Equal(4711, RequestIdPool.SYNC_GET_ID());
				Assert.Equal(0, RequestIdPool.SYNC_GET_ID());
			}
			finally
			{
				RequestIdPool.REQUEST_ID_POOL = saved;
			}
		}
	}
}
