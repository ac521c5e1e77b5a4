/*
 * Keeps string key/value pairs in insertion order in a two-column string array, with the first
 * m_iItems rows in use, and grows it by ten rows whenever it fills. Entries can be added with or
 * without a duplicate check, overwritten by key or by position, searched by exact key or by
 * substring, and copied between tables with CopyEntries. Missing keys and out-of-range positions
 * read as an empty string, not null.
 */
using System;

namespace GarlaDor.Common
{
	public class StringTable
	{
		const int initSize = 10;
		const int ivary = 2;
		const int iKey = 0;
		const int iValue = 1;
		string[,] m_dic=null;
		int m_iItems = 0;
		int m_capacity = 0;
		string m_sClName = "CDsLwStrDictionary";

		public StringTable(int capacity)
		{
			m_dic = new string[capacity,ivary];
			m_capacity = capacity;
		}

		public StringTable()
		{
			m_dic = new string[initSize,ivary];
			m_capacity = initSize;
		}

		public void Clear()
		{
			// reset dictionary
			m_dic = null;
			// Drops all entries and returns to the default ten-row capacity, even if the
			// constructor was given a different capacity.
			m_dic = new string[initSize,ivary];
			m_capacity = initSize;
			m_iItems = 0;
		}
		
		public string GetLabel()
		{
			return "CDsLwStrDictionary";
		}

		public void AppendEntry(string index, string value)
		{
			if(this.m_iItems >= this.m_capacity)
			{
				// extend capacity
				m_dic = ReDim(initSize,m_dic);
			}
			if(m_dic != null)
			{
				m_dic[m_iItems,iKey] = index;
				m_dic[m_iItems,iValue] = value;
				this.m_iItems++;
			}
			return;
		}

		public void AppendValue(string value)
		{
			// The current count becomes the key, e.g. the fourth entry gets "3"; there is no
			// duplicate check, so this key can repeat one set earlier by Add.
			string sLs = m_iItems.ToString();
			if(this.m_iItems >= this.m_capacity)
			{
				// extend capacity
				m_dic = ReDim(initSize,m_dic);
			}
			if(m_dic != null)
			{
				m_dic[m_iItems,iKey] = sLs;
				m_dic[m_iItems,iValue] = value;
				this.m_iItems++;
			}
			return;
		}

		public void Add(string index, string value)
		{
			if(!Contains(index)) // no overwrite
			{
				if(this.m_iItems >= this.m_capacity)
				{
					// extend capacity
					m_dic = ReDim(initSize,m_dic);
				}
				if(m_dic != null)
				{
					m_dic[m_iItems,iKey] = index;
					m_dic[m_iItems,iValue] = value;
					this.m_iItems++;
				}
			}
			return;
		}

		public void SetValue(string index, string value)
		{
			// Overwrites the value of the first row whose key equals index, or adds a new pair
			// when no row does.
			if(!Contains(index))
			{
				Add(index, value);
			}
			else
			{
				int id = IndexOfKey(index);
				m_dic[id,iValue] = value;
			}
			return;
		}

		public void SetValueAt(int index, string value)
		{
			// Only existing rows can be changed; positions at or above Count are ignored.
			if(index < Count())
			{
				m_dic[index,iValue] = value;
			}
		}

		public void SetKeyAt(int index, string newKey)
		{
			if(newKey != null)
			{
				if(index < Count())
				{
					m_dic[index,iKey] = newKey;
				}
			}
		}

		public static void CopyEntries(StringTable objTarget, int indextarget, StringTable objSource, int indexsource, int length)
		{
			// Nothing is copied when either table is null or either start position is at or past
			// its table's Count.
			if(objTarget != null && objSource != null && indextarget < objTarget.Count() && indexsource < objSource.Count())
			{
				// Overwrites target rows from indextarget onward with source keys and values; rows
				// past the target's Count are skipped, and null source keys leave the target key
				// unchanged. E.g. with target Count 3, indextarget 2 and length 3, source row 0
				// lands in target row 2 and the other two are dropped.
				for(int i = indexsource; i < indexsource + length && i < objSource.Count();i++)
				{
					string val = objSource.Get(i);
					objTarget.SetValueAt(indextarget,val);
					string key = objSource.GetKeyAt(i);
					objTarget.SetKeyAt(indextarget,key);
					indextarget++;
				}
			}
			return;
		}

		public string Get(string index)
		{
			return GetByKey(index);
		}

		public string Get(int index)
		{
			return GetValueByI(index);
		}

		public string GetKeyAt(int index)
		{
			return GetKeyByI(index);
		}

		public bool ContainsKeyPart(string p_key)
		{
			bool isMatch = false;
			for(int x = 0; x < this.m_iItems && !isMatch; x++)
			{
				// This is a substring match: it is true when p_key occurs anywhere in a key, e.g.
				// "port" matches "localport".
				if(this.m_dic[x,iKey].IndexOf(p_key) >= 0)
				{
					isMatch = true;
				}
			}
			return isMatch;
		}
		
		public int IndexOfKeyPart(string p_key)
		{
			// returns index of match
			int iMatch = -1;
			bool bFound = false;
			for(int x = 0; x < this.m_iItems && !bFound; x++)
			{
				if(this.m_dic[x,iKey].IndexOf(p_key) >= 0)
				{
					bFound = true;
					iMatch = x;
				}
			}
			return iMatch;
		}

		public int IndexOfKey(string key)
		{
			// whole word matching
			int ret = -1;
			bool bFound = false;
			for(int x = 0; x < this.m_iItems && !bFound; x++)
			{
				// Requires an exact, case-sensitive match, whereas IndexOfKeyPart accepts any key
				// that contains the text.
				if(this.m_dic[x,iKey].Equals(key) )
				{
					bFound = true;
					ret = x;
				}
			}
			return ret;
		}

		public bool Contains(string index)
		{
			bool isMatch = false;
			for(int x = 0; x < this.m_iItems && !isMatch; x++)
			{
				if(this.m_dic[x,iKey] == index)
				{
					isMatch = true;
				}
			}
			return isMatch;
		}
		
		public int Count()
		{
			return this.m_iItems;
		}

		
		private string[,] ReDim(int newCapacity, string[,] ctarget) 
		{
			// extend dictionary
			// capacity = capacity + newCapacity
			string[,] ctemp = new string[newCapacity + ctarget.GetLength(0),ivary];
			// Array.Copy copies row-major, so the old rows keep their positions in the larger
			// array, which is ten rows longer.
			int i_copy_items = ctarget.GetLength(0)*ivary;
			System.Array.Copy(ctarget,0,ctemp,0,i_copy_items);
			System.Array.Clear(ctarget,0,ctarget.GetLength(0)*ivary);
			this.m_capacity = this.m_capacity + newCapacity;
			return ctemp;
		}

		private string GetByKey(string index)
		{
			// get value for given key
			bool bFound = false;
			// An empty string is returned when no key matches, so a stored empty value and a
			// missing key look the same.
			string sTmp="";
			for(int x = 0; x < this.m_iItems && !bFound; x++)
			{
				if(this.m_dic[x,iKey] == index)
				{
					bFound = true;
					sTmp = this.m_dic[x,iValue];
				}
			}
			return sTmp;
		}

		private string GetValueByI(int index)
		{
			// get value for given index
			string value = "";
			if(index < this.m_iItems)
			{
				value = this.m_dic[index,iValue];
			}
			return value;
		}

		
		private string GetKeyByI(int index)
		{
			// get key for given index
			string value = "";
			if(index < this.m_iItems)
			{
				value = this.m_dic[index,iKey];
			}
			return value;
		}
	}
}
