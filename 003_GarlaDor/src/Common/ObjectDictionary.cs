/*
 * Maps string keys to objects in insertion order, using a two-column object array of key and value
 * whose first m_iItems rows are in use. Lookups scan rows linearly and stop at the first equal
 * key, so when AppendEntry or the renaming methods produce duplicate keys only the earliest row is
 * found by key. When the rows are full, ReDim copies them into an array five rows longer. Values
 * can be read either by key or by row position.
 */
using System;

namespace GarlaDor.Common
{
	/// <summary>
	/// Dictionary data structure that maps indexstrings to objects
	/// </summary>
	public class ObjectDictionary
	{
		/// <summary>
		/// This is the growth step: every ReDim adds this many rows, whatever capacity the
		/// constructor was given, e.g. a dictionary built with capacity 3 grows to 8.
		/// </summary>
		const int initSize = 5;
		const int ivary = 2;
		const int iKey = 0;
		const int iValue = 1;
		object[,] m_dic=null;
		int m_iItems = 0;
		int m_capacity = 0;
		string m_sClName = "CDsLwObjDictionary";

		public ObjectDictionary(int capacity)
		{
			m_dic = new object[capacity,ivary];
			m_capacity = capacity;
		}

		public ObjectDictionary()
		{
			m_dic = new object[initSize,ivary];
			m_capacity = initSize;
		}

        public string GetLabel()
		{
			return this.m_sClName;
		}

		public void Add(string index, object oValue)
		{
			// The call is ignored when the key already exists, so the first value stored for a key
			// is kept.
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
					m_dic[m_iItems,iValue] = oValue;
					this.m_iItems++;
				}
			}
			return;
		}

		public string Add(object oValue)
		{
			string index = Count().ToString();
			// Picks the first free numeric key, starting at the current count; e.g. with keys "0"
			// and "2" the count is 2 and "2" is taken, so "3" is used and returned.
			for(int n = Count() + 1; Contains(index); n++)
			{
				index = n.ToString();
			}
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
					m_dic[m_iItems,iValue] = oValue;
					this.m_iItems++;
				}
			}
			return index;
		}

		public void AppendEntry(string index, object oValue)
		{
			// Appends without a duplicate check, so a key can appear twice; key lookups then
			// return the earlier row.
			if(this.m_iItems >= this.m_capacity)
			{
				// extend capacity
				m_dic = ReDim(initSize,m_dic);
			}
			if(m_dic != null)
			{
				m_dic[m_iItems,iKey] = index;
				m_dic[m_iItems,iValue] = oValue;
				this.m_iItems++;
			}
			return;
		}

		public void ReplaceEntry(string index, string newindex, object newValue)
		{
			// iterate through items
			bool isDone = false;
			for(int x = 0; x < this.m_iItems; x++)
			{
				if(!isDone)
				{
					string key = (string)this.m_dic[x,iKey];
					// Matches the first key that begins with index rather than one that equals it,
					// e.g. index "ab" matches key "abc"; if nothing matches, the pair goes through
					// Add, which skips it when newindex already exists.
					if(key.StartsWith(index)) // found
					{
						this.m_dic[x,iKey] = newindex;
						this.m_dic[x,iValue] = newValue;
						isDone = true;
					}
				}
			}
			if(!isDone)
			{
				// add key and value
				Add(newindex,newValue);
			}
			return;
		}

		public void RenameKey(int index, string newindex)
		{
			// Positions at or above Count are ignored.
			if(index < this.m_iItems)
			{
				this.m_dic[index,iKey] = newindex;
			}
			return;
		}

		public void RenameKey(string index, string newindex)
		{
			// update the first key equal to index string
			// with new key
			int i_item =  ItemByKey(index);
			if(i_item >= 0)
			{
				this.m_dic[i_item,iKey] = newindex;
			}
			return;
		}


		public object Get(string index)
		{
			return GetByKey(index);
		}


		public object Get(int index)
		{
			return GetValueByI(index);
		}

		public string GetKeyAsString(int index)
		{
			return (string)GetKeyByI(index);
		}

		public bool Contains(string index)
		{
			bool isMatch = false;
			for(int x = 0; x < this.m_iItems && !isMatch; x++)
			{
				if((string)this.m_dic[x,iKey] == index)
				{
					isMatch = true;
				}
			}
			return isMatch;
		}
		

		public int IndexOfKey(string p_key)
		{
			// returns index of match
			int iMatch = -1;
			
			for(int x = 0; x < this.m_iItems && iMatch < 0; x++)
			{
				if((string)this.m_dic[x,iKey] == p_key)
				{
					iMatch = x;
				}
			}
			return iMatch;
		}


		public int Count()
		{
			return this.m_iItems;
		}

		
		private object[,] ReDim(int newCapacity, object[,] ctarget) 
		{
			// extend dictionary
			// capacity = capacity + newCapacity
			object[,] ctemp = new object[newCapacity + ctarget.GetLength(0),ivary];
			// Array.Copy treats both rectangular arrays as flat row-major sequences, so copying
			// rows*2 elements puts each old row at the same row of the larger array; e.g. 5 full
			// rows become the first 5 of 10.
			int i_copy_items = ctarget.GetLength(0)*ivary;
			System.Array.Copy(ctarget,0,ctemp,0,i_copy_items);
			// The old array is cleared after the copy; Add and AppendEntry replace m_dic with the
			// returned array.
			System.Array.Clear(ctarget,0,ctarget.GetLength(0)*ivary);
			this.m_capacity = this.m_capacity + newCapacity;
			return ctemp;
		}

		private object GetByKey(string index)
		{
			// get value for given key
			bool bFound = false;
			object oTmp= null;
			for(int x = 0; x < this.m_iItems && !bFound; x++)
			{
				// Returns null both when no key matches and when the matching row holds null, so
				// Get alone cannot tell the two apart.
				if((string)this.m_dic[x,iKey] == index)
				{
					oTmp = this.m_dic[x,iValue];
					bFound = true;
				}
			}
			return oTmp;
		}

		private object GetValueByI(int index)
		{
			// get value for given index
			object oTmp = null;
			// Returns null for positions at or past Count, as well as for stored null values.
			if(index < this.m_iItems)
			{
				oTmp = this.m_dic[index,iValue];
			}
			return oTmp;
		}

		
		private object GetKeyByI(int index)
		{
			// get key for given index
			object oTmp = null;
			if(index < this.m_iItems)
			{
				oTmp = this.m_dic[index,iKey];
			}
			return oTmp;
		}

		private int ItemByKey(string key)
		{
			// item with given key
			int item = -1;
			bool bFound = false;
			for(int x = 0; x < this.m_iItems && !bFound; x++)
			{
				if((string)this.m_dic[x,iKey] == key)
				{
					item = x;
					bFound = true; 
				}
			}
			return item;
		}
	}
}
