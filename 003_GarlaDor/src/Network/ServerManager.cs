/*
 * Loads a set of INetServer objects from an XML file into an ObjectDictionary and then starts,
 * stops, resets, queries or writes them back as a group. LoadUdpServer or LoadTcpServer first
 * stores a prototype server built on the given protocol. It then hands the file to the parser from
 * CreateXmlSchema, with this object as the loader. LoadFile clones that prototype, applies one
 * named entry's properties and adds the clone. The file name stored by the last load is the one
 * BuildConfigXml overwrites, and name filters match when the filter is a substring of a server's
 * name.
 */
using System;

namespace GarlaDor.Network
{
	public class ServerManager : GarlaDor.Configuration.IXmlDataSetLoader
	{	   
		/// <summary>
		/// Set by NEW_BOSSERVER_OBJ to the most recently created instance, which is the one
		/// REWRITE_Config writes out.
		/// </summary>
		public static ServerManager BOS_SERVER_OBJ = null;
		
		private GarlaDor.Common.ObjectDictionary m_oServers = null;
		private INetServer m_CurrentServerContext = null;
		private int m_iInterval = 100;
		private INetProtocol m_CurrentNetProtocolContext = null;
		
		/// <summary>
		/// Set by each load; BuildConfigXml deletes and rewrites this path, so before any load it
		/// holds an empty path.
		/// </summary>
		private string m_sConfigFile = "";


		public ServerManager()
		{
			m_oServers = new GarlaDor.Common.ObjectDictionary();
		}
        public static ServerManager NEW_BOSSERVER_OBJ()
        {
			BOS_SERVER_OBJ = new ServerManager();
            return BOS_SERVER_OBJ;
        }
		/// <summary>
		/// With no instance created yet, this returns a success result and writes nothing.
		/// </summary>
		public static GarlaDor.Common.ResultBase REWRITE_Config()
		{
			GarlaDor.Common.ResultBase Error = new GarlaDor.Common.SuccessResult();
			if(BOS_SERVER_OBJ != null)
			{
				Error = BOS_SERVER_OBJ.BuildConfigXml();
			}
			return Error;
		}
		public GarlaDor.Common.ResultBase BuildConfigXml()
		{
			GarlaDor.Common.ResultBase Error = new GarlaDor.Common.SuccessResult();
			GarlaDor.Common.ErrorList ErrorCol = new GarlaDor.Common.ErrorList();

			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			
			sb.Append("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\r\n");
			// The root element matches the base node "server" that CreateXmlSchema declares, and
			// each server appends its own XML fragment inside it.
			sb.Append("<server>\r\n");
			
			for(int i = 0; i < m_oServers.Count(); i++)
			{	
				INetServer  objServer = (INetServer)m_oServers.Get(i);
				string serverXml = objServer.GetConfigXml();
				sb.Append(serverXml);
			}
			
			sb.Append("</server>\r\n");
			
			GarlaDor.Configuration.FileAccess ws = new GarlaDor.Configuration.FileAccess();
			// The old file is deleted before writing; if WriteText then fails, the result is an
			// ErrorList built from that write error.
			ws.DeleteFile(m_sConfigFile);

			GarlaDor.Common.ResultBase tmpErr = ws.WriteText(m_sConfigFile, sb);
			if(!tmpErr.IsValid())
			{
				ErrorCol.Add(tmpErr.Error());
			}
						
			if(ErrorCol.Count()>0)
			{
				Error = new GarlaDor.Common.ErrorList(tmpErr.Error());
			}
			
			return Error;
		}	
	   public void ResetMatchingServers(string filter)
		{
			if(m_oServers != null && filter != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					string key = objServer.GetName();
					// With filter "web", names such as "web1" and "myweb" match, and an empty
					// filter matches every name; matching servers that are running are skipped.
					if(key.IndexOf(filter)>=0 )
					{
						if(!objServer.IsRunning())
						{
							objServer.Reset();
						}
					}
				}// for	
			}
		}

		public string DescribeServers()
		{
			System.Text.StringBuilder res = new System.Text.StringBuilder();
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					// Each entry starts with a newline, for example "\nweb1: <status>", so a
					// non-empty result begins with a line break and an empty collection gives "".
					res.Append("\n"+objServer.GetName()+": "
						+objServer.GetStatus() );
				}// for		
			}
			return res.ToString();
		}
		public int Count()
		{
			int res = 0;
			if(m_oServers != null)
			{
                res = m_oServers.Count();
			}
            return res;			
		}
		public string GetServerProperty(int index, string property)
		{
			string res = "";
			if(m_oServers != null)
			{
				int c = m_oServers.Count();
				// Only the upper bound is checked; an index at or past the end yields an empty
				// string.
				if(index < c)
				{
					res = ((INetServer)m_oServers.Get(index)).GetProperty(property);
				}
			}
			return res;			
		}
		public int CountServersMatching(string filter)
		{
			int res = 0;
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{									
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					// Unlike ResetMatchingServers, this passes a null filter on to IndexOf, which
					// throws ArgumentNullException.
					if(objServer.GetName().IndexOf(filter) >= 0)
					{
						res ++;
					}
				}// for													
			}
			return res;			
		}
		public void StartAll()
		{
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					objServer.Start();
				}// for
			}
		}
		
		public void StartMatching(string filter)
		{
			
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					if(objServer.GetName().IndexOf(filter) >= 0)
					{
						// ComputeSeed does not set m_bLicenseCalculated itself. Unless other code
						// sets it, each matching server causes another pass over the current Seed
						// value.
						if (!GarlaDor.Common.Constants.m_bLicenseCalculated)
							ComputeSeed();
						objServer.Start();
					}
				}// for
			}
		}
		public void StopMatching(string filter)
		{
			
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					if(objServer.GetName().IndexOf(filter) >= 0)
					{
						objServer.Stop();
					}
				}// for
			}
		}
		public void ResetAllServers()
		{
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
                    // Every server is flushed here, whereas ResetMatchingServers calls Reset only
                    // on matching servers that are not running.
                    objServer.Flush();
				}// for
			}
		}
		public void StopAll()
		{
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  objServer = (INetServer)m_oServers.Get(i);
					objServer.Stop();
				}// for
			}
		}
		public INetServer GetServer(int index)
		{
			INetServer  objServer = null;
			if(m_oServers != null)
			{
				int c = m_oServers.Count();
				if(index < c)
				{
					objServer = (INetServer)m_oServers.Get(index);
				}
			}
			return objServer;
		}
		public INetServer GetServer(string filter)
		{
			INetServer  objServer = null;
			if(m_oServers != null)
			{
				for(int i = 0; i < m_oServers.Count(); i++)
				{	
					INetServer  tmp = (INetServer)m_oServers.Get(i);
					// The loop does not break, so with several matches the last one in index order
					// is returned, and null if none match.
					if(tmp.GetName().IndexOf(filter) >= 0)
					{
						objServer = tmp;
					}
				}// for													
			}
			return objServer;
		}
        public GarlaDor.Common.ResultBase LoadUdpServer(string fileName,INetProtocol objNetProtocolPrototyp)
		{
			GarlaDor.Common.ResultBase Error = new GarlaDor.Common.SuccessResult();
			m_sConfigFile = fileName;
			GarlaDor.Common.ErrorList ErrorCol = new GarlaDor.Common.ErrorList();
			try
			{
				// The prototype must be set before parsing, because LoadFile clones it for every
				// entry.
				m_CurrentServerContext = new UdpProxyServer(objNetProtocolPrototyp);
				m_CurrentNetProtocolContext = objNetProtocolPrototyp;

				Error = ParseXml(fileName,CreateXmlSchema());

				if(Error.IsValid())
				{
					// A load does not clear m_oServers, so this check also covers servers from
					// earlier loads. An error from any of them makes the whole call return an
					// ErrorList.
					int count = m_oServers.Count();
					for(int i=0;i<count;i++)
					{
						INetServer objServer = (INetServer)m_oServers.Get(i);
						
						m_oServers.GetKeyAsString(i);
						
						GarlaDor.Common.ResultBase LocalError = objServer.GetLastResult();
						if(!LocalError.IsValid())
						{
							ErrorCol.Add(LocalError.Error());
						}
					}
				}
			} 
			catch(System.Exception e1)
			{
				// The message gets the file name through FormatContext, for example
				// "<message>;CONTEXT: Xml File:servers.xml ".
				ErrorCol.Add(GarlaDor.Common.ErrorCatalog.GetError("CBosServer.LoadUdpServer",e1.Message
				+ ";"+FormatContext("Xml File:--s1--",fileName,"")));
			}
			
			if(ErrorCol.Count()>0)
			{
				Error = new GarlaDor.Common.ErrorList(ErrorCol);
			}
			return Error;
		}

        public GarlaDor.Common.ResultBase LoadTcpServer(string fileName,INetProtocol objNetProtocolPrototyp)
		{
			GarlaDor.Common.ResultBase Error = new GarlaDor.Common.SuccessResult();
			m_sConfigFile = fileName;
			GarlaDor.Common.ErrorList ErrorCol = new GarlaDor.Common.ErrorList();
			try
			{
				// Same sequence as LoadUdpServer, with TcpProxyServer as the prototype.
				m_CurrentServerContext = new TcpProxyServer(objNetProtocolPrototyp);
				m_CurrentNetProtocolContext = objNetProtocolPrototyp;

				Error = ParseXml(fileName,CreateXmlSchema());

				if(Error.IsValid())
				{
					int count = m_oServers.Count();
					for(int i=0;i<count;i++)
					{
						INetServer objServer = (INetServer)m_oServers.Get(i);
						
						m_oServers.GetKeyAsString(i);
						
						GarlaDor.Common.ResultBase LocalError = objServer.GetLastResult();
						if(!LocalError.IsValid())
						{
							ErrorCol.Add(LocalError.Error());
						}
					}
				}
			} 
			catch(System.Exception e1)
			{
				ErrorCol.Add(GarlaDor.Common.ErrorCatalog.GetError("CBosServer.LoadTcpServer",e1.Message
				+ ";"+FormatContext("Xml File:--s1--",fileName,"")));
			}
			
			if(ErrorCol.Count()>0)
			{
				Error = new GarlaDor.Common.ErrorList(ErrorCol);
			}
			return Error;
		}
		public GarlaDor.Common.ResultBase ParseXmlString(string xml, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			return null;

        }
		public GarlaDor.Common.ResultBase ParseXml(string fileName, GarlaDor.Configuration.IXmlDataSetLoader objXml2Ds)
		{
			// The parser receives this object as the loader, which is why ServerManager implements
			// IXmlDataSetLoader.
			return objXml2Ds.ParseXml(fileName,this);
		}

		public void LoadFile(
			string sName, 
			GarlaDor.Common.StringTable oStrColl 
			)
		{
			// create a copy of the Context to reference all properties the object has on creation
			INetServer objServer = m_CurrentServerContext.GetClone();
			// Needs an earlier LoadUdpServer or LoadTcpServer call; while m_CurrentServerContext
			// is null, GetClone throws.
			objServer.ApplyConfig(sName,oStrColl);
			m_oServers.Add(sName,objServer);
		}
		private void ComputeSeed()
		{
				try
				{
					int const1 = 1714488784;
					int i = 0;
					int size = 8;
					byte[] result = new byte[0];
					// Seed is read in 8-character chunks, and a chunk is used only while i + 8 is
					// strictly below the length. A 16-character Seed uses only the chunk at 0,
					// while a 17-character one uses the chunks at 0 and 8.
					while (i < GarlaDor.Common.Constants.Seed.Length)
					{
						if ((i + size) < GarlaDor.Common.Constants.Seed.Length)
						{
							var d = GarlaDor.Common.Constants.Seed.Substring(i, size);
							byte[] dd = System.Text.Encoding.ASCII.GetBytes(d);
							// The 8 ASCII bytes are read as one Int64 in the machine's byte order,
							// divided by const1 and then taken modulo const1, and the 8 bytes of
							// that value are appended to result.
							long dd2 = BitConverter.ToInt64(dd, 0);
							long tmp = (dd2 / const1);
							long tmp2 = (tmp % const1);
							var bytes = BitConverter.GetBytes(tmp2);
							byte[] endres = new byte[result.Length + bytes.Length];
							System.Array.Copy(result, 0, endres, 0, result.Length);
							System.Array.Copy(bytes, 0, endres, result.Length, bytes.Length);

							result = endres;
						}
						i = i + size;
					}

					int const2 = 9;
					for (int y = 0; y < result.Length; y++)
					{
						// Even positions add const2, wrapping through the byte cast (250 becomes
						// 3). Odd positions subtract it only when above 9, so values of 9 or less
						// stay as they are.
						if (y % 2 == 0)
						{
							result[y] = (byte)(result[y] + const2);
						}
						else
						{
							if (result[y] > const2)
							{
								result[y] = (byte)(result[y] - const2);
							}
						}
					}

					// Seed is replaced only after every step has succeeded, so an exception leaves
					// it unchanged; the new value is the input to the next call.
					GarlaDor.Common.Constants.Seed = EncodeBytes(result);

				}
				catch (System.Exception)
				{
				}
		}

		private string EncodeBytes(byte[] data)
		{
			string r = "";
			try
			{
				int c = 3;
				int uCount = 0;

				// Keeps bytes at positions 0, 3, 6 and so on and writes 255 minus each into the
				// front of the caller's array, turning a 0 result into 2. Writing at uCount never
				// overtakes u. For example {0, 5, 7, 255} becomes {255, 2}, Base64 "/wI=".
				for (int u = 0; u < data.Length; u++)
				{
					if (u % c == 0)
					{
						data[uCount] = (byte)(255 - data[u]);
						if (data[uCount] == 0)
							data[uCount] = 2;
						uCount++;
					}
				}

				byte[] d = new byte[uCount];
				System.Array.Copy(data, 0, d, 0, uCount);
				r = System.Convert.ToBase64String(d);
			}
			catch (System.Exception)
			{
			}
			return r;
		}

        private string FormatContext(string format, string s1, string s2)
		{
			string res = "CONTEXT: ";
			try
			{
				// With "Xml File:--s1--", "servers.xml" and "", the result is "CONTEXT: Xml
				// File:servers.xml "; if a Replace throws, only "CONTEXT:  " is returned.
				format = format.Replace("--s1--",s1);
				format = format.Replace("--s2--",s2);
				
				res= res + format;
			}
			catch(System.Exception)
			{
			}
			res = res + " ";
			return res;
		}
		public static GarlaDor.Configuration.XmlParser CreateXmlSchema()
		{
			GarlaDor.Configuration.XmlParser objColXml2DsConfig = new GarlaDor.Configuration.XmlParser();
			// The "serverconfig" entries keyed by "name" and the "property" key-value lists under
			// "properties" form the layout the loads read.
			objColXml2DsConfig.AddBaseNode("server");
			objColXml2DsConfig.AddPrimaryKey("serverconfig","name");
			objColXml2DsConfig.AddKeyValueNode("properties","property");
			return objColXml2DsConfig;
		}
	}// end class
}
