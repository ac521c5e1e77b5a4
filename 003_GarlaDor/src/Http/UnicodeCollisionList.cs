using System;
using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Http
{
	/// <summary>
	/// unicode Table
	/// - key: unicode Value
	/// - value: char collisions
	/// </summary>
	public class UnicodeCollisionList 	
	{
		private int [] m_nUNICODEList      = null;
		private MessageList       m_objIdnList = null;
	
		private const	int       DEFAULT_INC              = 500;
		private	int	              m_nMax                   = DEFAULT_INC; // max (include)
		private	int	              m_nIncrementDepth        = DEFAULT_INC; // increment depth
		private	int		      m_nCount                 = 0;
	
		public UnicodeCollisionList()
		{
			m_nUNICODEList = new int [m_nMax];
			m_objIdnList       = new MessageList(m_nMax);
		}
	
		public CharCollision Get(int nPos)
		{
			CharCollision objRetCC=null;
			if (nPos<m_objIdnList.Count())
			{
				objRetCC = (CharCollision)m_objIdnList.Get(nPos);
			}
			return objRetCC;
		}

		public int Exists (int nActUnicodeValue)
		{
			/* 
			* Check, if "nActUnicodeValue" exists!
			*/
			int nRet=-1;
			bool bFound=false;
			for (int i=0;(i<m_nCount)&&(bFound==false);i++)
			{
				if (m_nUNICODEList[i]==nActUnicodeValue)
				{
					nRet=i;
					bFound=true;
				}
			}
			return nRet;
		}

		public void Add (int nAddUnicodeValue , CharCollision objCC)
		{
			/*
			* Verify capacity (max-value)
			*/
			if ((m_nCount+1) < Int32.MaxValue)
			{
				if ((m_nCount+1) >= m_nUNICODEList.Length)
				{
					m_nUNICODEList = enlarge_list(m_nUNICODEList, m_nIncrementDepth);
				}
				m_nUNICODEList[m_nCount] = nAddUnicodeValue;
				m_objIdnList.Add(objCC);
				m_nCount = m_nCount + 1;
			}
		}

		public int Count() 
		{
			return m_nCount;
		}

		private int [] enlarge_list( int [] list , int nIncDepth) 
		{
			int [] newlist = null;
			if ((m_nMax < (Int32.MaxValue - nIncDepth ))&&(list!=null)&&(nIncDepth>0))
			{
				/*
				* Increment capacity
				*/
				newlist = new int [list.Length + nIncDepth];
				Array.Copy(list, 0, newlist, 0, list.Length);
				m_nMax = newlist.Length;
			}
			return newlist;
		}
	}
}
