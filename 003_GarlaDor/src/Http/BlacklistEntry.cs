using System;

using GarlaDor.Common;

// ---------------------------------------------------------------------------
namespace GarlaDor.Http
{
	// Class.....: BlacklistEntry
	// Zweck.....: ein Eintrag (blacklistentry) der UrlBlacklist
	//             Schluessel: type, lastchange (Datum der Aufnahme), desc_<sprache> (Beschreibung je Sprache)
	public class BlacklistEntry
	{
		private StringTable m_objProperties = null;
		private String m_strType = "";
		private int m_nPosition = -1;
		private String[] m_objExcludedDomains = new String[0];
		private Boolean m_bCompareDomainBodyOnly = false;
		private String[] m_objSubdomainParts = new String[0];

		// Datum der Aufnahme in die Liste (Warnseite: <%internetresource_date%>)
		public String LastChange = "";
		// Beschreibungen je Sprache ("en", "de", ...) (Warnseite: <%internetresource_details%>)
		public StringTable Descriptions = null;

		public BlacklistEntry(String strName, StringTable objProperties)
		{
			m_objProperties = objProperties;
		}

		// Methode.....: Initialize
		// Zweck.......: Typ, Datum und Beschreibungen aus den Eigenschaften uebernehmen
		public void Initialize()
		{
			m_strType = m_objProperties.Get("type");
			LastChange = m_objProperties.Get("lastchange");
			Descriptions = new StringTable();
			for (int i = 0; i < m_objProperties.Count(); i++)
			{
				String strKey = m_objProperties.GetKeyAt(i);
				if (strKey != null && strKey.IndexOf("desc_") == 0)
				{
					Descriptions.Add(strKey.Substring(5), m_objProperties.Get(i));
				}
			}
		}

		public String GetEntryType()
		{
			return m_strType;
		}

		public String GetListType()
		{
			return m_strType;
		}

		// der Name ist der Schluessel des Eintrags in der Liste
		public void SetName(String strName)
		{
		}

		// Position des Musters (kleiner 0: an beliebiger Stelle)
		public int GetPosition()
		{
			return m_nPosition;
		}

		public void SetPosition(int nPosition)
		{
			m_nPosition = nPosition;
		}

		public String[] GetExcludedDomainlist()
		{
			return m_objExcludedDomains;
		}

		public void SetExcludedDomainlist(String[] objExcludedDomains, Boolean bCompareDomainBodyOnly)
		{
			m_objExcludedDomains = objExcludedDomains;
			m_bCompareDomainBodyOnly = bCompareDomainBodyOnly;
		}

		public Boolean IsCompareDomainBodyOnly()
		{
			return m_bCompareDomainBodyOnly;
		}

		public void SetFlagCompareDomainBodyOnly(Boolean bCompareDomainBodyOnly)
		{
			m_bCompareDomainBodyOnly = bCompareDomainBodyOnly;
		}

		public String[] GetSubdomainParts()
		{
			return m_objSubdomainParts;
		}

		public void SetSubdomainParts(String[] objSubdomainParts)
		{
			m_objSubdomainParts = objSubdomainParts;
		}
	}
}
