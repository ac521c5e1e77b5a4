using GarlaDor.Common;

namespace GarlaDor.Dns
{
	/// <summary>
	/// request message -> start ticks; a removed entry keeps its slot as "delete_..." and is reused (as in ServerCollection)
	/// </summary>
	public class RequestTable : ObjectDictionary
	{
		const string DELETED = "delete_";

		// callers add a message that is not in the table
		public void Add(string message, long lStartTicks)
		{
			ReplaceEntry(DELETED, message, lStartTicks);
		}

		public void Remove(string message)
		{
			RenameKey(message, DELETED + message);
		}

		public new int Count()
		{
			int nCount = 0;
			for (int i = 0; i < base.Count(); i++)
			{
				if (!GetKeyAsString(i).StartsWith(DELETED))
				{
					nCount++;
				}
			}
			return nCount;
		}
	}
}
