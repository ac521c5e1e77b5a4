using System;
using System.IO;
using System.Text;

using System.Net;
using System.Net.Sockets;

using GarlaDor.Common;
using GarlaDor.Http;
using GarlaDor.Services;
using GarlaDor.DynamicConfig;

namespace GarlaDor.Http
{
	/// <summary>
	/// TCP Client
	/// </summary>
	public class HttpProxyClient
	{
		/*
		 * vars
		 */
		
		
		private string                    m_sLoopbackAddress = "127.0.0.1";

		private ResettableEvent           m_objRequestDone = null;

		private int                       m_nTimeout = 120000; //2 min timeout
		private HttpProxyClientState          m_objState = null;

		private int                       m_nLocalPort      = 11000;



		/*
		 * ctor
		 */

		/// <summary>
		/// No parameter constructor.
		/// </summary>
		public HttpProxyClient()
		{
			m_objState = new HttpProxyClientState();
			m_objRequestDone = new ResettableEvent(true);
		} 


		/*
		 * Requests
		 */

		/// <summary>
		/// Performs a GET web request at the given URL using the specified 
		/// proxy and port. The proxy can be blank if not using a proxy. 
		/// </summary>
		/// <param name="sURL"></param>
		/// <param name="sProxy"></param>
		/// <param name="nPort"></param>
		/// <returns></returns>
		public bool SendGet(string sURL, string sProxy, int nPort)
		{
			return SendGetRequest(sURL, sProxy, nPort);
		}

		public bool SendPost(string sURL, string sProxy, int nPort, string sPostMessage)
		{
			return SendPostRequest(sURL, sProxy, nPort, sPostMessage);
		}

		public HttpProxyClientState GetState()
		{
			return m_objState;
		}

		/// <summary>
		/// Performs a POST web request at the given URL using the specified 
		/// proxy, port and POST message. The proxy can be blank if not 
		/// using a proxy. 
		/// </summary>
		/// <param name="sURL"></param>
		/// <param name="sProxy"></param>
		/// <param name="nPort"></param>
		/// <param name="sPostMessage"></param>
		/// <returns></returns>
		private bool SendPostRequest(string sURL, string sProxy, int nPort, string sPostMessage)
		{
			bool bSuccess = true;
			try
			{
				/*
					 * Initialize
					 */
				HttpProxyClientState objState = m_objState;


				/*
					 * Prepare msg to be sent
					 */
				objState.TraceBuilder.Append("******BEGIN REQUEST**********\n\n");

				m_objState.TraceBuilder.Append(FormatContext("Url: --s1--,ProxyAddress: --s2--, Port: --s3--", sURL, sProxy, nPort.ToString()));

				string sServerURL = sURL.Replace("http://", "");

				//Get server from the URL
				string [] sTmpResource = sServerURL.Split(new Char[] {'/'});
				string sServerName = sTmpResource[0];

				int nMsgLength = sPostMessage.Length;
				
				string sHTTPRequestRAW =
					"POST " + sURL +
					" HTTP/1.1" +
					"\r\nAccept: */*" +
					"\r\nAccept-Language: de-at" +
					"\r\nProxy-Connection: Close" +
					"\r\nUser-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 1.0.3705)" +
					"\r\nHost: " + sServerName +
 					"\r\nContent-Type: application/x-www-form-urlencoded" +
					"\r\nContent-Length: " + nMsgLength.ToString() +
					"\r\n\r\n" + sPostMessage;

				/*
					 * Create and connect
					 */
				bool bUseProxy = false;

				if ((sProxy.Length > 0)&&(sProxy!= m_sLoopbackAddress))
				{
					//use proxy
					objState.RemoteAddress = sProxy;
					objState.RemotePort = nPort;
					bUseProxy = true;
				}
				else
				{
					//now we resolve the web server
					IPHostEntry objIPHostEntry = System.Net.Dns.Resolve(sServerName);
					IPAddress[] objIPAddresses = objIPHostEntry.AddressList;
					if (objIPAddresses.Length>0)
					{
						string sServerIP = objIPAddresses[0].ToString();
						objState.RemoteAddress = sServerIP;
						objState.RemotePort = 80;
					}
				}


				objState.LocalAddress = GetLocalIPAddress();

				//first attempt
				AppGlobals.WRITE_ToStdout("connect to server: "+sServerName);
				
				bool bSuccesfullyConnected = objState.Connect();
				if (bSuccesfullyConnected == false)
				{
					//second attempt
					if (bUseProxy == true)
					{
						IPHostEntry objIPHostEntry = System.Net.Dns.Resolve(sServerName);
						IPAddress[] objIPAddresses = objIPHostEntry.AddressList;
						if (objIPAddresses.Length>0)
						{
							string sServerIP = objIPAddresses[0].ToString();
							objState.RemoteAddress = sServerIP;
							objState.RemotePort = 80;
							bSuccesfullyConnected = objState.Connect();
						}
					}
				}

				if (bSuccesfullyConnected == true)
				{
					//poll before you send
					m_objRequestDone.Reset();

					/*
				* If connection is established, send request 
				*/
					AppGlobals.WRITE_ToStdout("send zx428: "+sURL);

					byte[] arrRequest = ConvertHttpStringToBinary(sHTTPRequestRAW);
					m_objState.Socket.BeginSend(arrRequest, 0,arrRequest.Length, SocketFlags.None, new AsyncCallback(OnSendCompleted), m_objState );
					if (m_objState.IsResponseReceived == false)
					{
						//blocks current thread
						m_objRequestDone.Wait(m_nTimeout);	
					}

					m_objState.CloseSocket(); //blocks till connection is closed

					if ((m_objState.HasError==true)&&(m_objState.IsResponseReceived==false))
					{
						//error occurred
						bSuccess = false;
					}

					if ((m_objState.IsResponseReceived==true)&&(m_objState.HasError==false))
					{
						//response received
						bSuccess = true;
					}

					objState.TraceBuilder.Append("\n\n******END REQUEST**********\n\n");

				}
				else
				{
					throw new Exception("no web zx428 object could be created!");
				}
			}
			catch (Exception ex)
			{
				//Handle exception.
				m_objState.ErrorBuilder.Append("\nEXCEPTION zx863: "+ex.Message);
			}
			return bSuccess;
		}


		/// <summary>
		/// Performs a GET web request at the given URL using the specified 
		/// proxy and port. The proxy can be blank if not using a proxy. 
		/// </summary>
		/// <param name="sURL"></param>
		/// <param name="sProxy"></param>
		/// <param name="nPort"></param>
		/// <returns></returns>
		private bool SendGetRequest(string sURL, string sProxy, int nPort)
		{
			bool bSuccess = true;
			try
			{
				/*
					 * Initialize
					 */
				HttpProxyClientState objState = m_objState;


				/*
					 * Prepare msg to be sent
					 */
				objState.TraceBuilder.Append("******BEGIN REQUEST**********\n\n");

				m_objState.TraceBuilder.Append(FormatContext("Url: --s1--,ProxyAddress: --s2--, Port: --s3--", sURL, sProxy, nPort.ToString()));

				string sServerURL = sURL.Replace("http://", "");

				//Get server from the URL
				string [] sTmpResource = sServerURL.Split(new Char[] {'/'});
				string sServerName = sTmpResource[0];
				
				string sHTTPRequestRAW =
					"GET " + sURL +
					" HTTP/1.0" +
					"\r\nAccept: */*" +
					"\r\nAccept-Language: de-at" +
					"\r\nProxy-Connection: Close" +
					"\r\nUser-Agent: Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.1; SV1; .NET CLR 1.1.4322; .NET CLR 1.0.3705)" +
					"\r\nHost: " + sServerName +
					"\r\n\r\n" ;

				/*
					 * Create and connect
					 */
				bool bUseProxy = false;

				if ((sProxy.Length > 0)&&(sProxy!= m_sLoopbackAddress))
				{
					//use proxy
					objState.RemoteAddress = sProxy;
					objState.RemotePort = nPort;
					bUseProxy = true;
				}
				else
				{
					//now we resolve the web server
					IPHostEntry objIPHostEntry = System.Net.Dns.Resolve(sServerName);
					IPAddress[] objIPAddresses = objIPHostEntry.AddressList;
					if (objIPAddresses.Length>0)
					{
						string sServerIP = objIPAddresses[0].ToString();
						objState.RemoteAddress = sServerIP;
						objState.RemotePort = 80;
					}
				}


				objState.LocalAddress = GetLocalIPAddress();

				//first attempt
				AppGlobals.WRITE_ToStdout("connect to server: "+sServerName);
				
				bool bSuccesfullyConnected = objState.Connect();
				if (bSuccesfullyConnected == false)
				{
					//second attempt
					if (bUseProxy == true)
					{
						IPHostEntry objIPHostEntry = System.Net.Dns.Resolve(sServerName);
						IPAddress[] objIPAddresses = objIPHostEntry.AddressList;
						if (objIPAddresses.Length>0)
						{
							string sServerIP = objIPAddresses[0].ToString();
							objState.RemoteAddress = sServerIP;
							objState.RemotePort = 80;
							bSuccesfullyConnected = objState.Connect();
						}
					}
				}

				if (bSuccesfullyConnected == true)
				{
					//poll before you send
					m_objRequestDone.Reset();

					/*
				* If connection is established, send request 
				*/
					AppGlobals.WRITE_ToStdout("send zx428: "+sURL);

					byte[] arrRequest = ConvertHttpStringToBinary(sHTTPRequestRAW);
					m_objState.Socket.BeginSend(arrRequest, 0,arrRequest.Length, SocketFlags.None, new AsyncCallback(OnSendCompleted), m_objState );
					if (m_objState.IsResponseReceived == false)
					{
						//blocks current thread
						m_objRequestDone.Wait(m_nTimeout);	
					}

					m_objState.CloseSocket(); //blocks till connection is closed

					if ((m_objState.HasError==true)&&(m_objState.IsResponseReceived==false))
					{
						//error occurred
						bSuccess = false;
					}

					if ((m_objState.IsResponseReceived==true)&&(m_objState.HasError==false))
					{
						//response received
						bSuccess = true;
					}

					objState.TraceBuilder.Append("\n\n******END REQUEST**********\n\n");

				}
				else
				{
					throw new Exception("no web zx428 object could be created!");
				}
			}
			catch (Exception ex)
			{
				//Handle exception.
				m_objState.ErrorBuilder.Append("\nEXCEPTION zx863: "+ex.Message);
			}
			return bSuccess;
		}

		/// <summary>
		/// All send callbacks are performed here.
		/// </summary>
		/// <param name="objAr"></param>
		public void OnSendCompleted( IAsyncResult objAr )
		{
			HttpProxyClientState objState = (HttpProxyClientState)objAr.AsyncState;
			try
			{
				Socket objSocket = objState.Socket;

				int nBytesSent = objSocket.EndSend( objAr );

				//send succeeded
				if (nBytesSent > 0)
				{
					objState.BeginReceive(new AsyncCallback(OnReceiveCompleted));
				}
			}
			catch (Exception ex)
			{
				//Handle exception.
				m_objState.ErrorBuilder.Append("\nEXCEPTION zx868: "+ex.Message);
				m_objState.HasError = true;
				m_objRequestDone.Set();
			}
			
		}


		public void OnReceiveCompleted( IAsyncResult objAr )
		{
			HttpProxyClientState objState = (HttpProxyClientState)objAr.AsyncState;

			try
			{
				Socket objSocket = objState.Socket;

				int nBytesRead = objSocket.EndReceive( objAr );

				if (nBytesRead <= 0)
				{
					/*
					 * unlock the sync wait
					 */
					m_objRequestDone.Set();
				}
				else
				{
					objState.AddBytesTransferred(nBytesRead);
					int nCurSize = objState.m_objCurrentBufferCl.Length;
					byte[] arrCurrentBuffer = new byte[nCurSize+nBytesRead];
					if (nCurSize > 0)
					{
						System.Array.Copy(objState.m_objCurrentBufferCl,0,arrCurrentBuffer,0,nCurSize);
					}
					System.Array.Copy(objState.m_objBuffer,0,arrCurrentBuffer,nCurSize,nBytesRead);
					objState.m_objCurrentBufferCl = arrCurrentBuffer;

					// receive all pending data if there is some
					while (IdnPoll(objState.Socket,DynamicFlagsConfig.POLLING_TIMEOUT,DynamicFlagsConfig.ALLOW_POLLING)) 
					{
						nBytesRead = objSocket.Receive(objState.m_objBuffer,0,objState.BufferSize,SocketFlags.None);

						//sum up the whole response
						nCurSize = objState.m_objCurrentBufferCl.Length;
						arrCurrentBuffer = new byte[nCurSize+nBytesRead];
						if (nCurSize > 0)
						{
							System.Array.Copy(objState.m_objCurrentBufferCl,0,arrCurrentBuffer,0,nCurSize);
						}
						System.Array.Copy(objState.m_objBuffer,0,arrCurrentBuffer,nCurSize,nBytesRead);
						objState.m_objCurrentBufferCl = arrCurrentBuffer;
					}

					/*
					 * Process the response 
					 */
					nCurSize = objState.m_objCurrentBufferCl.Length;
					if (nCurSize > 0)
					{
						int nEndOfHeader = GetEndOfHeader(objState.m_objCurrentBufferCl,0);
						nEndOfHeader += 4;

						int nContentSize = nCurSize - nEndOfHeader;

						byte[] arrContent = new byte[nContentSize];
						if (nContentSize > 0)
						{
							System.Array.Copy(objState.m_objCurrentBufferCl,nEndOfHeader,arrContent,0,nContentSize);
						}

						//reset for next reauest
						objState.m_objCurrentBufferCl = new byte[0];

						objState.ContentBuilder.Append(GetString(arrContent));
						objState.m_objBuffer = arrContent;
						objState.IsResponseReceived = true;
						AppGlobals.WRITE_ToStdout("request finished");

						/*
						 * signal that this request is finished
						 */
						m_objRequestDone.Set();
					}
				}
			}
			catch (Exception ex)
			{
				//Handle exception.
				m_objState.ErrorBuilder.Append("\nEXCEPTION zx869: "+ex.Message);
				m_objState.HasError = true;
				m_objRequestDone.Set();
			}
		}


		/*
		 * poll utilities
		 */
		
		private bool IdnPoll (Socket objSocket,int nDefaultPollCounter, bool bAllowPolling)
		{
			bool bDataAvailable = false;
			try
			{
				if (bAllowPolling==true)  
				{
					//try till data is available
					for (int i=0;(i<nDefaultPollCounter)&&(bDataAvailable==false);i++)
					{
						/*
						 * First of all poll for read
						 */
						if (objSocket.Poll(1000,SelectMode.SelectRead))
						{
							/*
							 * whether the link is down or not! 
							 */
							bDataAvailable=true;
							if (objSocket.Available==0)
							{
								bDataAvailable=false;
							}
						}
					}
				}
				else
				{
					bDataAvailable=true;
				}
			}
			catch (Exception)
			{
			}
			return bDataAvailable;

		}

		/*
		 * Static utilities
		 */

		private int GetEndOfHeader(byte[] arrHeader, int nStartIndex)
		{
			int nRet=-1;
			if (arrHeader!=null)
			{
				bool bFound=false;
				for (int i=nStartIndex;(i<arrHeader.Length)&&(bFound==false);i++)
				{
					if (((int)arrHeader[i]==13)&&
						((i+1<arrHeader.Length)&&((int)arrHeader[i+1]==10))&&
						((int)arrHeader[i+2]==13)&&
						((int)arrHeader[i+3]==10))
					{
						nRet=i;
						bFound=true;
					}
				}
			}
			return nRet;
		}



		/// <summary>
		/// returns a string out of a given byte array
		/// using UTF8
		/// </summary>
		/// <param name="MsgArr"></param>
		/// <returns></returns>
		private string GetString(byte [] MsgArr)
		{
			string sRet = "";

			if (MsgArr != null)
			{
				sRet = System.Text.Encoding.UTF8.GetString(MsgArr);
			}
			
			return sRet;
		}

		private string FormatContext(string t, string s1, string s2)
		{
			string sRet="CONTEXT: ";
			try
			{
				t = t.Replace("--s1--", s1);
				t = t.Replace("--s2--", s2);

				sRet+=t;
			}
			catch (Exception)
			{
			}
			sRet+=" ";

			return sRet;

		}



		private string FormatContext(string t, string s1, string s2, string s3)
		{
			string sRet="CONTEXT: ";
			try
			{
				t = t.Replace("--s1--", s1);
				t = t.Replace("--s2--", s2);
				t = t.Replace("--s3--", s3);

				sRet+=t;
			}
			catch (Exception)
			{
			}
			sRet+=" ";

			return sRet;

		}

		private int GetContentLength(HttpProxyClientState objState,byte[] arrHeader)
		{
				int nRet=-1;

			try
			{
				//Check Length
				if (arrHeader != null)
				{
					string sHeader = string.Empty;

					sHeader = GetString(arrHeader).ToLower();
					int nIndex = sHeader.IndexOf("content-length");
					if (nIndex > 0) // Content-length should always be with some data, otrherwise it is FALSE
					{
						//Read Content-Length field value
						int nEndIndex = -1;
						int nContentLength = 0;
						bool bFound = false;
						for (int jj=nIndex; jj < arrHeader.Length && (bFound == false); jj++)
						{
							if (((int)arrHeader[jj] == 13)
								&& (jj+1 < arrHeader.Length && (int)arrHeader[jj+1] == 10) )
							{
								nEndIndex = jj;
								bFound = true;
							}
						}
						int nLength = nEndIndex - nIndex;

						if (nLength > 0)
						{
							string sSub = sHeader.Substring(nIndex, nLength);
							string [] strStringArray = sSub.Split(new Char[] {' '});
						
							nContentLength = int.Parse(strStringArray[1]);
						}


						if (nContentLength == 0)
						{
							//Check last 4 bytes : 13 10 13 10
							byte[] arrCheck = new byte[4];
							System.Array.Copy(arrHeader,arrHeader.Length-4,arrCheck,0,4); //Copy last 4 bytes into new array
							if (((int)arrCheck[0] == 13) && ((int)arrCheck[1] == 10) && ((int)arrCheck[2] == 13) && ((int)arrCheck[3] == 10))
							{
								// All data has been recived
								nRet = 1;
							}
						}
						else
						{
							//Find end of first HEADER --> 13 10 13 10
							int nEndHeader = 0;
							bFound = false;
							for (int jj=0; jj < arrHeader.Length && (bFound == false); jj++)
							{
								if (((int)arrHeader[jj] == 13)
									&& (jj+3 < arrHeader.Length && (int)arrHeader[jj+1] == 10)
									&& ((int)arrHeader[jj+2] == 13)
									&& ((int)arrHeader[jj+3] == 10))
								{
									nEndHeader = jj+3; //Funcktion searches UP TO delimiter .. and this is last index
									bFound = true;
								}
							}
							nLength = arrHeader.Length - nEndHeader;


							if (nLength >= nContentLength)
							{
								//All data has been recived
								nRet = 1;
							}
							else
							{
								//More Data available.. resetting internal Buffer
								nRet = 0;

								//Reset ReceiveBuffer
								objState.HostName = string.Empty;
							}
						}
					}
					else
					{
						//check for other return values than 200 which have no content-length
						int nHeaderEndIndex = sHeader.IndexOf("\r\n");

						if (sHeader.IndexOf(" 304 ") >= 0 && sHeader.IndexOf(" 304 ") < nHeaderEndIndex)
						{
							//cache control - all old settings are valid
							nRet = 1;
						}
						else if (sHeader.IndexOf(" 302 ") >= 0 && sHeader.IndexOf(" 302 ") < nHeaderEndIndex)
						{
							//moved temporarily
							nRet = 1;
						}
						else if (sHeader.IndexOf(" 301 ") >= 0 && sHeader.IndexOf(" 301 ") < nHeaderEndIndex)
						{
							//moved permanently
							nRet = 1;
						}
						else if (sHeader.IndexOf(" 204 ") >= 0 && sHeader.IndexOf(" 204 ") < nHeaderEndIndex)
						{
							//no content
							nRet = 1;
						}
						else
						{
							//not simple, can be content type
							int nContentType_html = sHeader.IndexOf("content-type: text/html");
							int nContentType_xml = sHeader.IndexOf("content-type: text/xml");

							if (nContentType_html > 0)
							{
								int nStartHTMLClosing = sHeader.IndexOf("</html>");
								if (nStartHTMLClosing > 0)
								{
									nRet = 1;
								}
							}
							else if (nContentType_xml > 0)
							{
								int nStartXMLClosing = sHeader.IndexOf("</xml>");
								if (nStartXMLClosing > 0)
								{
									nRet = 1;
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return nRet;
		}


		/// <summary>
		/// returns ip address
		/// </summary>
		/// <returns></returns>
		private string GetLocalIPAddress()
		{
			string sRet="";
				
			try
			{
				IPHostEntry ipHE = System.Net.Dns.GetHostByName (System.Net.Dns.GetHostName());
				IPAddress [] ipA = ipHE.AddressList;
				bool bFound=false;
				for( int i =0; i < ipA.Length && bFound==false; i++)
				{
					//no traffic simulator
					if ((!ipA[i].ToString().StartsWith("10.0."))&&(IsPortAvailable(2375,ipA[i].ToString())))
					{
						sRet = ipA[i].ToString();
						bFound = true;
					}
				}
			}
			catch (Exception)
			{
			}

			return sRet;
		}



		/// <summary>
		/// resolves a hostname
		/// </summary>
		/// <returns></returns>
		private bool ResolveHostName(string sHostName)
		{
			bool bFound=false;

			try
			{
				IPHostEntry ipHE = System.Net.Dns.GetHostByName (sHostName);
				IPAddress [] ipA = ipHE.AddressList;
				if (ipA.Length>0)
				{
					bFound=true;
				}
			}
			catch (Exception)
			{
				bFound=false;
			}

			return bFound;
		}

		/// <summary>
		/// checks if a local port can be bound
		/// if not the port number gets incremented until one is found
		/// </summary>
		/// <param name="nPortnumber"></param>
		/// <param name="sIPAdress"></param>
		/// <returns></returns>
		private bool IsPortAvailable(int nPortnumber, string sIPAdress)
		{
			bool bRet=false;
			bool bFound=false;
			int nCounter = 1;
			try
			{
				/*
				 * Create new Socket
				 */
				Socket s = CreateSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

				while ((!bFound) && (nCounter < 20))
				{
					try
					{      
						nCounter++;

						IPEndPoint ipEP = new IPEndPoint(IPAddress.Parse(sIPAdress),nPortnumber);
						s.Bind(ipEP);
						bFound=true;

						/*
						 * Close the socket
						 */
						CloseSocket(s);

					}
					catch(Exception)
					{
						bFound=false;
						nPortnumber++;
					}
				}
				bRet = bFound;
			}
			catch (Exception)
			{
				bRet = false;
			}
			
			return bRet;
		}


		/*
			 * Util Methods
			 */

		public void CloseSocket(Socket objSocket)
		{
			if (objSocket != null)
			{
				try
				{
					
					objSocket.Shutdown(SocketShutdown.Both);
				}
				catch(Exception)
				{
				}
				try
				{
					objSocket.Close();
				}
				catch(Exception)
				{
				}
			}
		}

		private System.Net.Sockets.Socket CreateSocket(AddressFamily af, SocketType st, ProtocolType pt)
		{
			return new System.Net.Sockets.Socket(af, st, pt);
		}

		/// <summary>
		/// converts a http string to binary coding (usefull for requests)
		/// </summary>
		/// <param name="sMessage"></param>
		/// <returns></returns>
		private byte [] ConvertHttpStringToBinary(string sMessage)
		{
			byte [] Msg = null;

			if (sMessage != null)
			{
				Msg = System.Text.Encoding.UTF8.GetBytes(sMessage);
			}
			
			return Msg;
		}

	}
}
