using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;
using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Pages;
using GarlaDor.DynamicConfig;
namespace GarlaDor.Http
{
	public class HttpTunnelHandler
	{
		private MaintenanceController maintenanceController = null;

		private ProxyConnection connectionState = null;

		public StringBuilder TraceBuffer;

		public StringBuilder ErrorBuffer;

		private int traceLevel;

		private int connectionOption;

		private string serverName;

		private int serverPort;

		private string requestLine;

		private INetServerPool m_objParentWorkflowContext;

		private int proxyConnectionMode;

		private CollisionController collisionController;

		private HttpTunnelHandler()
		{
		}

		public HttpTunnelHandler(INetServerPool serverPool, int traceLevel, int option)
		{
			this.maintenanceController = null;
			this.connectionState = null;
			this.ErrorBuffer = null;
			this.TraceBuffer = null;
			this.traceLevel = 0;
			this.connectionOption = 0;
			this.serverName = string.Empty;
			this.serverPort = 0;
			this.requestLine = string.Empty;
			this.m_objParentWorkflowContext = null;
			this.proxyConnectionMode = 0;
			this.collisionController = null;
			this.m_objParentWorkflowContext = serverPool;
			this.traceLevel = traceLevel;
			this.connectionOption = option;
			this.ErrorBuffer = new StringBuilder();
			this.TraceBuffer = new StringBuilder();
		}

		public void Start(ProxyConnection objHttpTunnelingState, CollisionController objIdnCCDProtocol, MaintenanceController objMtCtrl)
		{
			try
			{
				this.maintenanceController = objMtCtrl;
				this.connectionState = objHttpTunnelingState;
				Socket clientSocket = this.connectionState.ClientSocket;
				this.collisionController = objIdnCCDProtocol;
				clientSocket.Blocking = true;
				objHttpTunnelingState.IsClientReceiving = true;
				clientSocket.BeginReceive(this.connectionState.m_objBufferClient, 0, this.connectionState.ClientBufferSize, SocketFlags.None, new AsyncCallback(this.OnClientRequestReceived), objHttpTunnelingState);
			}
			catch (Exception)
			{
				this.connectionState.StopMonitor();
			}
		}

		public void SendErrorPage(ProxyConnection objState, string errorMessage, byte[] request)
		{
			try
			{
				try
				{
					Thread.Sleep(500);
				}
				catch (Exception)
				{
				}
				if (objState.IsRequestBlacklisted())
				{
					if (objState.IsSslRequest)
					{
						byte[] blacklistData = this.ConvertHttpStringToBinary(string.Concat(new object[]
						{
							objState.HostName,
							";",
							objState.RequestedUrl,
							";",
							objState.TargetAddress,
							";",
							objState.TargetPort
						}));
						string blacklistKey = Convert.ToBase64String(blacklistData);
						byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: http://www.linkcheck-service.example?httpsblacklistkey=" + blacklistKey + "\r\n\r\n");
						objState.ClientSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
					}
					else
					{
						objState.ClientSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
					}
				}
				else
				{
					if (objState.ClientReceivedLow <= 0 || objState.ClientSentLow <= 0)
					{
						string currentRequestLine = this.GetRequestLine(objState, request);
						if (objState.IsSslRequest)
						{
							byte[] errorData = this.ConvertHttpStringToBinary(currentRequestLine + ";" + errorMessage);
							string errorKey = Convert.ToBase64String(errorData);
							byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: http://www.linkcheck-service.example?httpserrorkey=" + errorKey + "\r\n\r\n");
							objState.ClientSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
						}
						else
						{
							string page = HttpProxyResponseList.GET_RESPONSE(errorMessage, currentRequestLine);
							if (page != null && page.Length > 0 && objState != null)
							{
								byte[] pageData = this.ConvertHttpMaintainanceStringToBinary(page);
								objState.ClientSocket.Send(pageData, 0, pageData.Length, SocketFlags.None);
							}
						}
					}
				}
				// the page is complete: end the connection as the other answers do
				objState.StopMonitor();
			}
			catch (Exception)
			{
			}
		}

		public void OnClientRequestReceived(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			byte[] request = new byte[0];
			byte[] receiveBuffer = new byte[state.ClientBufferSize];
			byte[] combined = new byte[0];
			int length = 0;
			state.IsClientReceiving = false;
			try
			{
				int received = -1;
				Socket clientSocket = state.ClientSocket;
				if (clientSocket.Connected)
				{
					received = clientSocket.EndReceive(objAr);
				}
				if (received <= 0)
				{
					state.StopMonitor();
				}
				else
				{
					request = new byte[received];
					Array.Copy(state.m_objBufferClient, 0, request, 0, received);
					if (clientSocket.Available > 0)
					{
						while (clientSocket.Available > 0)
						{
							received = clientSocket.Receive(receiveBuffer, 0, state.ClientBufferSize, SocketFlags.None);
							length = request.Length;
							combined = new byte[length + received];
							if (length > 0)
							{
								Array.Copy(request, 0, combined, 0, length);
							}
							Array.Copy(receiveBuffer, 0, combined, length, received);
							request = combined;
						}
					}
					while (!this.IsRequestComplete(state, request))
					{
						received = clientSocket.Receive(receiveBuffer, 0, state.ClientBufferSize, SocketFlags.None);
						if (received <= 0)
						{
							state.StopMonitor();
							return;
						}
						length = request.Length;
						combined = new byte[length + received];
						if (length > 0)
						{
							Array.Copy(request, 0, combined, 0, length);
						}
						Array.Copy(receiveBuffer, 0, combined, length, received);
						request = combined;
					}
					length = request.Length;
					state.AddClientReceived(length);
					byte[] requestData = request;
					if (length > 0)
					{
						string targetAddress = this.ParseRequest(state, requestData);
						if (state.HasHttpsBlacklistKey)
						{
							int keyIndex = state.LowerRequestText.IndexOf("httpsblacklistkey");
							if (keyIndex > 0)
							{
								string requestText = this.ConvertBinaryToHttpString(requestData);
								int lineEnd = this.FindLineEnd(requestData, keyIndex);
								string keyLine = requestText.Substring(keyIndex, lineEnd - keyIndex);
								int valueStart = keyLine.IndexOf("=", 0);
								valueStart++;
								int valueEnd = keyLine.IndexOf(" ", valueStart);
								string decodedKey = this.ConvertBinaryToHttpString(Convert.FromBase64String(keyLine.Substring(valueStart, valueEnd - valueStart)));
								string[] keyParts = decodedKey.Split(new char[]
								{
									';'
								});
								byte[] blacklistEntry = state.GetBlacklistEntry(keyParts[0], keyParts[1], keyParts[2], true);
								clientSocket.Send(blacklistEntry, 0, blacklistEntry.Length, SocketFlags.None);
								state.StopMonitor();
								return;
							}
						}
						else
						{
							if (state.HasHttpsErrorKey)
							{
								int keyIndex = state.LowerRequestText.IndexOf("httpserrorkey");
								if (keyIndex > 0)
								{
									string requestText = this.ConvertBinaryToHttpString(requestData);
									int lineEnd = this.FindLineEnd(requestData, keyIndex);
									string keyLine = requestText.Substring(keyIndex, lineEnd - keyIndex);
									int valueStart = keyLine.IndexOf("=", 0);
									valueStart++;
									int valueEnd = keyLine.IndexOf(" ", valueStart);
									string decodedKey = this.ConvertBinaryToHttpString(Convert.FromBase64String(keyLine.Substring(valueStart, valueEnd - valueStart)));
									string[] keyParts = decodedKey.Split(new char[]
									{
										';'
									});
									string page = HttpProxyResponseList.GET_RESPONSE(keyParts[1], keyParts[0]);
									if (page != null && page.Length > 0 && state != null)
									{
										byte[] pageData = this.ConvertHttpMaintainanceStringToBinary(page);
										state.ClientSocket.Send(pageData, 0, pageData.Length, SocketFlags.None);
									}
									state.StopMonitor();
									return;
								}
							}
							else
							{
								if (targetAddress.Equals(state.TargetAddress))
								{
									state.IsNewTarget = false;
								}
								else
								{
									state.IsNewTarget = true;
								}
								state.TargetAddress = targetAddress;
								if (state.TargetPort == state.LocalPort && targetAddress.Equals(state.LocalAddress))
								{
									state.IsMaintenanceRequest = ((!state.IsIdnHost) ? true : false);
								}
								if (targetAddress.Length > 0 || state.IsServiceRequest || state.IsMaintenanceRequest || (state.IsHttpsProxyEnabled && state.IsSslRequest) || state.IsHttpProxyEnabled)
								{
									if (this.traceLevel > 0)
									{
										this.requestLine = this.GetRequestLine(state, requestData);
										state.RequestLine = this.requestLine;
									}
									if (state.IsServiceRequest)
									{
										this.ProcessConfirmationRequest(clientSocket, requestData, state);
									}
									else
									{
										if (state.IsAddressChanged)
										{
											this.ProcessPortCollisionRequest(clientSocket, requestData, state);
										}
										else
										{
											if (state.IsMaintenanceRequest)
											{
												this.ProcessMaintenanceRequest(clientSocket, requestData, state);
											}
											else
											{
												if (!state.IsCachingEnabled)
												{
													this.ProcessMaintenanceRequest(clientSocket, requestData, state);
												}
												else
												{
													if (state.UrlFormatLevel > 0 && state.UrlFormatLevel <= state.ConventionalPhishingWarningLevel)
													{
														state.BeginBlacklistCheck(requestData);
														this.ProcessHostCollisionRequest(clientSocket, requestData, state);
													}
													else
													{
														if (state.IsIdnHost)
														{
															state.BeginBlacklistCheck(requestData);
															this.ProcessIdnCollisionRequest(clientSocket, requestData, state);
														}
														else
														{
															if (state.IsSslRequest)
															{
																if (state.IsNewTarget || state.ServerSocket == null || !state.ServerSocket.Connected)
																{
																	state.BeginBlacklistCheck(requestData);
																}
																if (state.IsHttpsProxyEnabled)
																{
																	this.ProcessHttpsProxyRequest(clientSocket, requestData, state);
																}
																else
																{
																	this.ProcessHttpsRequest(clientSocket, requestData, state);
																}
															}
															else
															{
																if (state.IsNewTarget || state.ServerSocket == null || !state.ServerSocket.Connected)
																{
																	state.BeginBlacklistCheck(requestData);
																}
																if (state.IsHttpProxyEnabled)
																{
																	this.ProcessProxyRequest(clientSocket, requestData, state);
																}
																else
																{
																	this.ProcessHttpRequest(clientSocket, requestData, state);
																}
															}
														}
													}
												}
											}
										}
									}
								}
								else
								{
									state.BeginBlacklistCheck(requestData);
									this.SendErrorPage(state, "COMMUNICATION ERROR: HTTP RECEIVE / 404 REMOTE SERVER IP COULD NOT BE RESOLVED<br><br>", requestData);
								}
							}
						}
					}
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		private bool ProcessMaintenanceRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool result = true;
			ProxySession session = null;
			string objUrl = this.GetRequestUrl(objState, request);
			if (this.maintenanceController != null && (session = this.maintenanceController.ProcessRequest(request, objUrl, ((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString(), objState.LocalAddress, objState.LocalPort)) != null)
			{
				byte[] response = session.GetCurrentMessage();
				objSocket.BeginSend(response, 0, response.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedAndClose), objState);
			}
			else
			{
				this.SendErrorPage(objState, "MAINTAINANCE MODULE ACCESS ERROR: HTTP RECEIVE / 500 ACCESS DENIED<br><br>", request);
			}
			return result;
		}

		private bool ProcessProxyRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool connected = true;
			request = this.ManipulateClientRequestProxy(objState, request);
			objState.m_objCurrentBufferCl = new byte[0];
			connected = objState.ConnectServerBound(this.m_objParentWorkflowContext);
			if (connected)
			{
				Socket serverSocket = objState.ServerSocket;
				objState.IsSessionNew = false;
				serverSocket.BeginSend(request, 0, request.Length, SocketFlags.None, new AsyncCallback(this.OnServerSendCompleted), objState);
			}
			else
			{
				this.SendErrorPage(objState, "COMMUNICATION ERROR: HTTP PROXY PROCESSING / 500 REMOTE SERVER IP COULD CONNECT TO REMOTE SERVER IP<br><br>", request);
			}
			if (!objState.IsClientReceiving)
			{
				if (connected)
				{
					objState.IsClientReceiving = true;
					objSocket.BeginReceive(objState.m_objBufferClient, 0, objState.ClientBufferSize, SocketFlags.None, new AsyncCallback(this.OnClientRequestReceived), objState);
				}
			}
			return connected;
		}

		private bool ProcessHttpRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool connected = true;
			request = this.ManipulateClientRequest(objState, request);
			objState.m_objCurrentBufferCl = new byte[0];
			Socket serverSocket = objState.ServerSocket;
			bool isBlacklisted = false;
			if (objState.IsVerbose)
			{
				if (objState.IsRequestBlacklisted())
				{
					isBlacklisted = true;
				}
			}
			if (isBlacklisted)
			{
				Socket clientSocket = objState.ClientSocket;
				clientSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
				objState.StopMonitor();
			}
			else
			{
				if (objState.IsNewTarget || objState.ServerSocket == null || !objState.ServerSocket.Connected)
				{
					connected = objState.ConnectServerByAddress(this.m_objParentWorkflowContext);
				}
				if (connected)
				{
					serverSocket = objState.ServerSocket;
					objState.LowerRequestText = string.Empty;
					objState.IsSessionNew = false;
					serverSocket.BeginSend(request, 0, request.Length, SocketFlags.None, new AsyncCallback(this.OnServerSendCompleted), objState);
				}
				else
				{
					this.SendErrorPage(objState, "COMMUNICATION ERROR: HTTP PROCESS / 500 REMOTE SERVER IP COULD CONNECT TO REMOTE SERVER IP<br><br>", request);
				}
			}
			return connected;
		}

		private bool ProcessHttpsRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool connected = true;
			connected = objState.ConnectServerByAddress(this.m_objParentWorkflowContext);
			if (connected)
			{
				if (objState.IsRequestBlacklisted())
				{
					byte[] blacklistData = this.ConvertHttpStringToBinary(string.Concat(new object[]
					{
						objState.HostName,
						";",
						objState.RequestedUrl,
						";",
						objState.TargetAddress,
						";",
						objState.TargetPort
					}));
					string blacklistKey = Convert.ToBase64String(blacklistData);
					byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: http://www.linkcheck-service.example?httpsblacklistkey=" + blacklistKey + "\r\n\r\n");
					objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
					objState.StopMonitor();
				}
				else
				{
					byte[] established = this.ConvertHttpStringToBinary("HTTP/1.0 200 Connection Established\r\n\r\n");
					objSocket.BeginSend(established, 0, established.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedContinue), objState);
					objState.IsClientReceiving = true;
					objSocket.BeginReceive(objState.m_objBufferClient, 0, objState.ClientBufferSize, SocketFlags.None, new AsyncCallback(this.OnClientDataReceived), objState);
				}
			}
			else
			{
				this.SendErrorPage(objState, "COMMUNICATION ERROR: HTTPS PROCESS / 500 COULD NOT CONNECT TO REMOTE SERVER IP<br><br>", request);
			}
			return connected;
		}

		private bool ProcessHttpsProxyRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool connected = true;
			objState.m_objCurrentBufferCl = new byte[0];
			connected = objState.ConnectSecondaryServer(this.m_objParentWorkflowContext);
			if (connected)
			{
				if (objState.IsRequestBlacklisted())
				{
					byte[] hostData = this.ConvertHttpStringToBinary(objState.HostName + ";" + objState.RequestedUrl + ";" + objState.TargetAddress + ";" + objState.TargetPort);
					string blacklistKey = Convert.ToBase64String(hostData);
					byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: http://www.linkcheck-service.example?httpsblacklistkey=" + blacklistKey + "\r\n\r\n");
					objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
					objState.StopMonitor();
				}
				else
				{
					Socket serverSocket = objState.ServerSocket;
					serverSocket.BeginSend(request, 0, request.Length, SocketFlags.None, new AsyncCallback(this.OnServerSendCompletedContinue), objState);
				}
			}
			else
			{
				this.SendErrorPage(objState, "COMMUNICATION ERROR: HTTPS PROXY PROCESSING / 500 REMOTE SERVER IP COULD CONNECT TO REMOTE SERVER IP<br><br>", request);
			}
			return connected;
		}

		private bool ProcessPortCollisionRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool result = true;
			objState.m_objCurrentBufferCl = new byte[0];
			string requestText = this.ConvertBinaryToUnicodeString(request);
			string requestUrl = this.GetRequestUrl(objState, request).ToLower();
			string replacedUrl = requestUrl;
			if (objState.IsIdnHost)
			{
				requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
				request = this.ConvertUnicodeStringToBinary(requestText);
				requestText = this.ConvertBinaryToHttpString(request);
				requestText = requestText.Replace(objState.DomainName, objState.AceHost);
				requestText = requestText.Replace(objState.DomainName.ToLower(), objState.AceHost);
				requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
				objState.LowerRequestText = requestText.ToLower();
				requestUrl = requestUrl.Replace(objState.HostName, objState.UnicodeHost);
				requestUrl = requestUrl.Replace(objState.AceHost, objState.UnicodeHost);
				replacedUrl = requestUrl.Replace(objState.UnicodeHost, objState.AceHost);
				objState.HostName = objState.AceHost;
			}
			IdnCcdSession session = null;
			if (this.collisionController != null && (session = this.collisionController.DetectPortCollision(objState.HostName, objState.TargetPort, objState.UnicodeHost, requestUrl, replacedUrl, ((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString(), objState.LocalAddress, objState.LocalPort, objState.TargetAddress, objState.IsSslRequest)) != null)
			{
				if (!session.IsResponseBuilt())
				{
					if (objState.IsRequestBlacklisted())
					{
						objSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
						objState.StopMonitor();
					}
					else
					{
						if (objState.IsSslRequest)
						{
							string requestInfo = session.GetSessionId();
							byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Found\r\nLocation: http://www.linkcheck-service.example?httpskey=" + requestInfo + "\r\n\r\n");
							objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
							objState.StopMonitor();
						}
						else
						{
							request = this.ConvertHttpStringToBinary(requestText);
							session.SetOriginalRequest(request, objState.TargetAddress, objState.TargetPort);
							byte[] response = session.BuildResponseFromRequest(request);
							objSocket.BeginSend(response, 0, response.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedAndClose), objState);
						}
					}
				}
				else
				{
					string sourceUrl = session.GetSourceUrl();
					if (sourceUrl != null && sourceUrl.Length > 0)
					{
						requestText = requestText.Replace(session.GetSourceUrl(), "");
					}
					request = this.ConvertHttpStringToBinary(requestText);
					objState.TargetAddress = session.GetResolvedIp();
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			else
			{
				if (session == null)
				{
					request = this.ConvertHttpStringToBinary(requestText);
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			return result;
		}

		private bool ProcessHostCollisionRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool result = true;
			objState.m_objCurrentBufferCl = new byte[0];
			string requestText = this.ConvertBinaryToUnicodeString(request);
			string requestUrl = this.GetRequestUrl(objState, request).ToLower();
			string replacedUrl = requestUrl;
			if (objState.IsIdnHost)
			{
				requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
				request = this.ConvertUnicodeStringToBinary(requestText);
				requestText = this.ConvertBinaryToHttpString(request);
				requestText = requestText.Replace(objState.DomainName, objState.AceHost);
				requestText = requestText.Replace(objState.DomainName.ToLower(), objState.AceHost);
				requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
				objState.LowerRequestText = requestText.ToLower();
				requestUrl = requestUrl.Replace(objState.HostName, objState.UnicodeHost);
				requestUrl = requestUrl.Replace(objState.AceHost, objState.UnicodeHost);
				replacedUrl = requestUrl.Replace(objState.UnicodeHost, objState.AceHost);
				objState.HostName = objState.AceHost;
			}
			IdnCcdSession session = null;
			if (this.collisionController != null && (session = this.collisionController.DetectCollisionByHost(objState.HostName, objState.TargetPort, objState.UnicodeHost, requestUrl, replacedUrl, ((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString(), objState.LocalAddress, objState.LocalPort, objState.IsSslRequest)) != null)
			{
				if (!session.IsResponseBuilt())
				{
					if (objState.IsRequestBlacklisted())
					{
						objSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
						objState.StopMonitor();
					}
					else
					{
						if (objState.IsSslRequest)
						{
							string requestInfo = session.GetSessionId();
							byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Found\r\nLocation: http://www.linkcheck-service.example?httpskey=" + requestInfo + "\r\n\r\n");
							objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
							objState.StopMonitor();
						}
						else
						{
							request = this.ConvertHttpStringToBinary(requestText);
							session.SetOriginalRequest(request, objState.TargetAddress, objState.TargetPort);
							byte[] response = session.BuildResponseFromRequest(request);
							objSocket.BeginSend(response, 0, response.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedAndClose), objState);
						}
					}
				}
				else
				{
					string sourceUrl = session.GetSourceUrl();
					if (sourceUrl != null && sourceUrl.Length > 0)
					{
						requestText = requestText.Replace(session.GetSourceUrl(), "");
					}
					request = this.ConvertHttpStringToBinary(requestText);
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			else
			{
				if (session == null)
				{
					request = this.ConvertHttpStringToBinary(requestText);
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			return result;
		}

		private bool ProcessIdnCollisionRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool result = true;
			objState.m_objCurrentBufferCl = new byte[0];
			string requestText = this.ConvertBinaryToUnicodeString(request);
			requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
			request = this.ConvertUnicodeStringToBinary(requestText);
			requestText = this.ConvertBinaryToHttpString(request);
			requestText = requestText.Replace(objState.DomainName, objState.AceHost);
			requestText = requestText.Replace(objState.DomainName.ToLower(), objState.AceHost);
			requestText = requestText.Replace(objState.UnicodeHost, objState.AceHost);
			objState.LowerRequestText = requestText.ToLower();
			IdnCcdSession session = null;
			string requestUrl = this.GetRequestUrl(objState, request);
			if (this.collisionController != null && (session = this.collisionController.DetectIdnCollision(objState.DomainName, objState.AceHost, objState.UnicodeHost, requestUrl, objState.TargetPort, ((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString(), objState.LocalAddress, objState.LocalPort, objState.IsSslRequest)) != null)
			{
				if (!session.IsResponseBuilt())
				{
					if (objState.IsRequestBlacklisted())
					{
						objSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
						objState.StopMonitor();
					}
					else
					{
						request = this.ConvertHttpStringToBinary(requestText);
						session.SetOriginalRequest(request, objState.TargetAddress, objState.TargetPort);
						if (objState.IsSslRequest)
						{
							string requestInfo = session.GetSessionId();
							byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: http://www.linkcheck-service.example?httpskey=" + requestInfo + "\r\n\r\n");
							objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
							objState.StopMonitor();
						}
						else
						{
							byte[] response = session.BuildResponseFromRequest(request);
							objSocket.BeginSend(response, 0, response.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedAndClose), objState);
						}
					}
				}
				else
				{
					string sourceUrl = session.GetSourceUrl();
					if (sourceUrl != null && sourceUrl.Length > 0)
					{
						requestText = requestText.Replace(session.GetSourceUrl(), "");
					}
					request = this.ConvertHttpStringToBinary(requestText);
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			else
			{
				if (session == null)
				{
					request = this.ConvertHttpStringToBinary(requestText);
					if (objState.IsSslRequest)
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessHttpsProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpsRequest(objSocket, request, objState);
						}
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
			}
			return result;
		}

		private bool ProcessConfirmationRequest(Socket objSocket, byte[] request, ProxyConnection objState)
		{
			bool result = true;
			IdnCcdSession session = null;
			string objAddressClient = ((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString();
			if (objAddressClient.Equals(objState.LocalAddress))
			{
				objAddressClient = "local";
			}
			if (objState.HasHttpsKey)
			{
				session = this.collisionController.ProcessConfirmation(request, objAddressClient);
			}
			else
			{
				session = this.collisionController.ProcessConfirmationWithSession(request, objAddressClient);
			}
			if (session == null)
			{
				this.SendErrorPage(objState, "COMMUNICATION ERROR: HTTP RECEIVE IDNCCD PROCESSING / 500 <br><br>", request);
			}
			else
			{
				if (session.IsConfirmed())
				{
					StringTable queryStrings = this.collisionController.ExtractQueryStringsFromRequest(request);
					bool decoded = false;
					byte[] originalRequest = null;
					if (queryStrings.Contains("txt_original_request"))
					{
						string encodedRequest = queryStrings.Get("txt_original_request");
						if (encodedRequest != null && encodedRequest != "")
						{
							try
							{
								encodedRequest = encodedRequest.Replace("%3D", "=").Replace("%2F", "/").Replace("%2B", "+").Replace("%3d", "=").Replace("%2f", "/").Replace("%2b", "+");
								originalRequest = Convert.FromBase64String(encodedRequest);
								decoded = true;
							}
							catch (Exception)
							{
							}
						}
					}
					if (!decoded)
					{
						originalRequest = session.GetOriginalRequestData();
					}
					request = this.check4AuthorizationHeader(originalRequest, request);
					objState.LowerRequestText = string.Empty;
					objState.UnicodeHost = session.GetReplacementDomain();
					objState.AceHost = session.GetAceString();
					objState.DomainName = session.GetDomainName();
					objState.HostName = session.GetDomainName();
					objState.TargetAddress = session.GetResolvedIp();
					objState.TargetPort = session.GetTargetPort();
					objState.IsVerbose = true;
					if (!session.IsToolkitPhishing())
					{
						objState.BeginBlacklistCheck(request);
					}
					if (session.IsSsl())
					{
						string httpsUrl = session.GetHttpsUrl();
						byte[] redirect = this.ConvertHttpStringToBinary("HTTP/1.0 302 Moved Temporarily\r\nLocation: " + httpsUrl + "\r\n\r\n");
						objSocket.Send(redirect, 0, redirect.Length, SocketFlags.None);
						objState.StopMonitor();
					}
					else
					{
						if (objState.IsHttpProxyEnabled)
						{
							this.ProcessProxyRequest(objSocket, request, objState);
						}
						else
						{
							this.ProcessHttpRequest(objSocket, request, objState);
						}
					}
				}
				else
				{
					byte[] response = session.BuildResponseFromRequest(request);
					objSocket.BeginSend(response, 0, response.Length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedAndClose), objState);
				}
			}
			return result;
		}

		private byte[] check4AuthorizationHeader(byte[] originalRequest, byte[] currentRequest)
		{
			byte[] result = originalRequest;
			if (currentRequest != null && originalRequest != null)
			{
				int currentHeaderEnd = this.FindHeaderEnd(currentRequest, 0);
				int originalHeaderEnd = this.FindHeaderEnd(originalRequest, 0);
				if (currentHeaderEnd == 0)
				{
					currentHeaderEnd = currentRequest.Length;
				}
				string headerName = "authorization:";
				string currentText = this.ConvertBinaryToHttpString(currentRequest).ToLower();
				int headerIndex = currentText.IndexOf(headerName);
				if (headerIndex > 0 && headerIndex < currentHeaderEnd)
				{
					int lineEnd = this.FindLineEnd(currentRequest, headerIndex);
					if (lineEnd > headerIndex)
					{
						int headerLength = lineEnd - headerIndex;
						byte[] headerLine = new byte[headerLength + 2];
						headerLine[0] = 13;
						headerLine[1] = 10;
						Array.Copy(currentRequest, headerIndex, headerLine, 2, headerLength);
						int resultLength = originalHeaderEnd + headerLine.Length + (originalRequest.Length - originalHeaderEnd);
						result = new byte[resultLength];
						Array.Copy(originalRequest, 0, result, 0, originalHeaderEnd);
						Array.Copy(headerLine, 0, result, originalHeaderEnd, headerLine.Length);
						Array.Copy(originalRequest, originalHeaderEnd, result, originalHeaderEnd + headerLine.Length, originalRequest.Length - originalHeaderEnd);
					}
				}
			}
			return result;
		}

		public void OnServerResponseReceived(IAsyncResult objAr)
		{
			try
			{
				object asyncState = objAr.AsyncState;
				bool keepAlive = true;
				byte[] response = null;
				if (asyncState != null)
				{
					ProxyConnection state = (ProxyConnection)asyncState;
					state.IsServerReceiving = false;
					Socket serverSocket = state.ServerSocket;
					int received = -1;
					try
					{
						received = serverSocket.EndReceive(objAr);
					}
					catch (Exception)
					{
					}
					if (received < 0)
					{
						if (DynamicFlagsConfig.DEACTIVATE_NEW_REQU_FLAG)
						{
							state.IsSessionNew = false;
						}
						if (!state.WasServerReconnected && !state.IsSessionNew)
						{
							state.StopMonitor();
						}
						else
						{
							state.WasServerReconnected = false;
						}
					}
					else
					{
						if (received == 0)
						{
							if (state.TotalBytesOutLow == 0)
							{
								if (state.IsRequestBlacklisted())
								{
									state.ClientSocket.Send(state.m_arrBlacklistContent, 0, state.m_arrBlacklistContent.Length, SocketFlags.None);
								}
							}
							state.StopMonitor();
						}
						else
						{
							int length = received;
							response = new byte[received];
							Array.Copy(state.m_objBufferServer, 0, response, 0, received);
							if (state.IsDraining && !state.IsPaused)
							{
								keepAlive = this.IsKeepAliveResponse(response);
								if (keepAlive && state.IsKeepAliveRequest && !state.IsSslRequest)
								{
									state.BeginReceiveClient(new AsyncCallback(this.OnClientRequestReceived));
								}
								state.IsPaused = true;
							}
							while (serverSocket.Available > 0)
							{
								received = serverSocket.Receive(state.m_objBufferServer, 0, state.ServerBufferSize, SocketFlags.None);
								length = response.Length;
								byte[] combined = new byte[length + received];
								if (length > 0)
								{
									Array.Copy(response, 0, combined, 0, length);
								}
								Array.Copy(state.m_objBufferServer, 0, combined, length, received);
								response = combined;
								length = response.Length;
								if (length >= state.ConnectionLimit)
								{
									this.ForwardServerData(state, response);
									response = new byte[0];
								}
							}
							length = response.Length;
							state.AddBytesOut(length);
							if (length > 0 && !state.IsClosed)
							{
								Socket clientSocket = state.ClientSocket;
								if (state.IsRequestBlacklisted())
								{
									clientSocket.Send(state.m_arrBlacklistContent, 0, state.m_arrBlacklistContent.Length, SocketFlags.None);
									state.StopMonitor();
								}
								else
								{
									if (state.HasBlacklistNotify)
									{
										clientSocket.Send(state.m_arrBlacklistNotify, 0, state.m_arrBlacklistNotify.Length, SocketFlags.None);
										state.StopMonitor();
									}
									else
									{
										clientSocket.Send(response, 0, length, SocketFlags.None);
									}
								}
							}
							state.BeginReceiveServer(new AsyncCallback(this.OnServerResponseReceived));
						}
					}
				}
			}
			catch (Exception)
			{
				this.connectionState.StopMonitor();
			}
		}

		private bool WaitForReadable(Socket objSocket, int attempts, bool bAllowPolling)
		{
			bool result = false;
			try
			{
				if (bAllowPolling)
				{
					bool readable = objSocket.Poll(-1, SelectMode.SelectRead);
					if (readable)
					{
						result = true;
						if (objSocket.Available == 0)
						{
							result = false;
						}
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private bool PollForReadable(Socket objSocket, int attempts, bool bAllowPolling)
		{
			bool result = false;
			try
			{
				if (bAllowPolling)
				{
					for (int i = 0; i < attempts; i++)
					{
						if (!result)
						{
							bool readable = objSocket.Poll(1000, SelectMode.SelectRead);
							if (readable)
							{
								result = true;
								if (objSocket.Available == 0)
								{
									result = false;
								}
							}
						}
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private bool PollForConnected(Socket objSocket, int attempts, bool bAllowPolling)
		{
			bool result = false;
			try
			{
				if (bAllowPolling)
				{
					for (int i = 0; i < attempts; i++)
					{
						if (!result)
						{
							bool ready = objSocket.Poll(1000, SelectMode.SelectRead);
							if (ready)
							{
								result = true;
								if (!objSocket.Connected)
								{
									result = false;
								}
							}
						}
					}
				}
				else
				{
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private bool IsKeepAliveResponse(byte[] response)
		{
			bool result = true;
			try
			{
				int headerEnd = this.FindHeaderEnd(response, 0);
				if (headerEnd > 0)
				{
					string header = Encoding.ASCII.GetString(response, 0, headerEnd);
					string lowerHeader = header.ToLower();
					int closeIndex = lowerHeader.IndexOf("connection: close");
					if (closeIndex > 0)
					{
						result = false;
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private void ForwardServerData(ProxyConnection objState, byte[] data)
		{
			int length = data.Length;
			objState.AddBytesOut(length);
			if (length > 0)
			{
				Socket clientSocket = objState.ClientSocket;
				if (objState.IsRequestBlacklisted())
				{
					clientSocket.Send(objState.m_arrBlacklistContent, 0, objState.m_arrBlacklistContent.Length, SocketFlags.None);
					objState.StopMonitor();
					return;
				}
				if (objState.HasBlacklistNotify)
				{
					clientSocket.Send(objState.m_arrBlacklistNotify, 0, objState.m_arrBlacklistNotify.Length, SocketFlags.None);
					objState.StopMonitor();
					return;
				}
				clientSocket.Send(data, 0, length, SocketFlags.None);
			}
		}

		private bool IsKeepAliveNotModified(ProxyConnection objState, byte[] response, int length)
		{
			bool result = false;
			try
			{
				if (response != null)
				{
					int headerEnd = this.FindHeaderEnd(response, 0);
					if (headerEnd > 0)
					{
						string header = this.ConvertBinaryToHttpString(response).ToLower().Substring(0, headerEnd);
						if (header.IndexOf("connection: keep-alive") > 0 && header.IndexOf("304 not modified") > 0)
						{
							result = true;
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		public void OnSendCompletedAndClose(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket clientSocket = state.ClientSocket;
				clientSocket.EndSend(objAr);
				state.StopMonitor();
			}
			catch (Exception)
			{
			}
		}

		public void OnClientSendCompleted(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket clientSocket = state.ClientSocket;
				int sent = clientSocket.EndSend(objAr);
				if (sent > 0)
				{
					state.AddClientSent(sent);
					if (!state.IsKeepAliveRequest && !state.IsSslRequest)
					{
						state.BeginReceiveClient(new AsyncCallback(this.OnClientRequestReceived));
					}
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public void OnClientSendCompletedAndClose(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket clientSocket = state.ClientSocket;
				int sent = clientSocket.EndSend(objAr);
				if (sent > 0)
				{
					state.AddClientSent(sent);
					state.StopMonitor();
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public void OnServerSendCompleted(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket serverSocket = state.ServerSocket;
				int sent = serverSocket.EndSend(objAr);
				if (sent > 0)
				{
					state.AddBytesIn(sent);
					state.BeginReceiveServer(new AsyncCallback(this.OnServerResponseReceived));
					if (state.IsKeepAliveRequest || !state.IsSslRequest)
					{
						state.BeginReceiveClient(new AsyncCallback(this.OnClientRequestReceived));
					}
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public void OnServerDataReceived(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			state.IsServerReceiving = false;
			try
			{
				Socket serverSocket = state.ServerSocket;
				int received = serverSocket.EndReceive(objAr);
				if (received > 0)
				{
					int length = state.m_objCurrentBufferSrv.Length;
					if (received > 0)
					{
						byte[] combined = new byte[length + received];
						if (length > 0)
						{
							Array.Copy(state.m_objCurrentBufferSrv, 0, combined, 0, length);
						}
						Array.Copy(state.m_objBufferServer, 0, combined, length, received);
						state.m_objCurrentBufferSrv = combined;
					}
					if (serverSocket.Available > 0 && length < state.ConnectionLimit)
					{
						while (serverSocket.Available > 0 && length < state.ConnectionLimit)
						{
							received = serverSocket.Receive(state.m_objBufferServer, 0, state.ServerBufferSize, SocketFlags.None);
							length = state.m_objCurrentBufferSrv.Length;
							byte[] combined = new byte[length + received];
							if (length > 0)
							{
								Array.Copy(state.m_objCurrentBufferSrv, 0, combined, 0, length);
							}
							Array.Copy(state.m_objBufferServer, 0, combined, length, received);
							state.m_objCurrentBufferSrv = combined;
							length = state.m_objCurrentBufferSrv.Length;
							if (length >= state.ConnectionLimit)
							{
								this.FlushServerBuffer(state);
							}
						}
					}
					length = state.m_objCurrentBufferSrv.Length;
					state.AddBytesOut(length);
					byte[] data = new byte[length];
					if (length > 0)
					{
						Array.Copy(state.m_objCurrentBufferSrv, 0, data, 0, length);
						state.m_objCurrentBufferSrv = new byte[0];
						Socket clientSocket = state.ClientSocket;
						clientSocket.BeginSend(data, 0, length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedContinue), state);
					}
					if (!state.IsServerReceiving)
					{
						state.IsServerReceiving = true;
						serverSocket.BeginReceive(state.m_objBufferServer, 0, state.ServerBufferSize, SocketFlags.None, new AsyncCallback(this.OnServerDataReceived), state);
					}
				}
				else
				{
					state.StopMonitor();
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		private void FlushServerBuffer(ProxyConnection objState)
		{
			int length = objState.m_objCurrentBufferSrv.Length;
			objState.AddBytesOut(length);
			byte[] data = new byte[length];
			if (length > 0)
			{
				Array.Copy(objState.m_objCurrentBufferSrv, 0, data, 0, length);
				objState.m_objCurrentBufferSrv = new byte[0];
				Socket clientSocket = objState.ClientSocket;
				clientSocket.BeginSend(data, 0, length, SocketFlags.None, new AsyncCallback(this.OnClientSendCompletedContinue), objState);
			}
		}

		public void OnClientDataReceived(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			state.IsClientReceiving = false;
			bool continueReceiving = true;
			try
			{
				Socket clientSocket = state.ClientSocket;
				int received = clientSocket.EndReceive(objAr);
				if (received > 0)
				{
					int length = state.m_objCurrentBufferCl.Length;
					if (received > 0)
					{
						byte[] combined = new byte[length + received];
						if (length > 0)
						{
							Array.Copy(state.m_objCurrentBufferCl, 0, combined, 0, length);
						}
						Array.Copy(state.m_objBufferClient, 0, combined, length, received);
						state.m_objCurrentBufferCl = combined;
					}
					if (clientSocket.Available > 0)
					{
						while (clientSocket.Available > 0)
						{
							received = clientSocket.Receive(state.m_objBufferClient, 0, state.ClientBufferSize, SocketFlags.None);
							length = state.m_objCurrentBufferCl.Length;
							byte[] combined = new byte[length + received];
							if (length > 0)
							{
								Array.Copy(state.m_objCurrentBufferCl, 0, combined, 0, length);
							}
							Array.Copy(state.m_objBufferClient, 0, combined, length, received);
							state.m_objCurrentBufferCl = combined;
						}
					}
					length = state.m_objCurrentBufferCl.Length;
					state.AddClientReceived(length);
					byte[] data = new byte[length];
					if (length > 0)
					{
						Array.Copy(state.m_objCurrentBufferCl, 0, data, 0, length);
						state.m_objCurrentBufferCl = new byte[0];
						Socket serverSocket = state.ServerSocket;
						serverSocket.BeginSend(data, 0, length, SocketFlags.None, new AsyncCallback(this.OnServerSendCompletedContinue), state);
					}
					if (!state.IsClientReceiving && continueReceiving)
					{
						state.IsClientReceiving = true;
						clientSocket.BeginReceive(state.m_objBufferClient, 0, state.ClientBufferSize, SocketFlags.None, new AsyncCallback(this.OnClientDataReceived), state);
					}
					else
					{
						if (!continueReceiving)
						{
							state.StopMonitor();
						}
					}
				}
				else
				{
					state.StopMonitor();
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public void OnClientSendCompletedContinue(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket clientSocket = state.ClientSocket;
				int sent = clientSocket.EndSend(objAr);
				if (sent > 0)
				{
					state.AddClientSent(sent);
					if (!state.IsClientReceiving)
					{
						state.IsClientReceiving = true;
						state.ClientSocket.BeginReceive(state.m_objBufferClient, 0, state.ClientBufferSize, SocketFlags.None, new AsyncCallback(this.OnClientDataReceived), state);
					}
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public void OnServerSendCompletedContinue(IAsyncResult objAr)
		{
			ProxyConnection state = (ProxyConnection)objAr.AsyncState;
			try
			{
				Socket serverSocket = state.ServerSocket;
				int sent = serverSocket.EndSend(objAr);
				if (sent > 0)
				{
					state.AddBytesIn(sent);
					if (!state.IsServerReceiving)
					{
						state.IsServerReceiving = true;
						serverSocket.BeginReceive(state.m_objBufferServer, 0, state.ServerBufferSize, SocketFlags.Partial, new AsyncCallback(this.OnServerDataReceived), state);
					}
				}
			}
			catch (Exception)
			{
				state.StopMonitor();
			}
		}

		public byte[] ManipulateClientRequestProxy(ProxyConnection objState, byte[] request)
		{
			return this.SetRequestConnectionInformationProxy(objState, request);
		}

		public byte[] ManipulateClientRequest(ProxyConnection objState, byte[] request)
		{
			byte[] result = this.SetRequestConnectionInformation(objState, request);
			result = this.ChangeAbsolute2RelativeUri(objState, result);
			return result;
		}

		private byte[] SetRequestConnectionInformation(ProxyConnection objState, byte[] request)
		{
			byte[] result = request;
			if (request != null)
			{
				int headerEnd = this.FindHeaderEnd(request, 0);
				if (headerEnd == 0)
				{
					headerEnd = request.Length;
				}
				string headerName = "proxy-connection:";
				string requestText = string.Empty;
				if (objState.LowerRequestText.Length <= 0)
				{
					objState.LowerRequestText = this.ConvertBinaryToHttpString(result).ToLower();
				}
				requestText = objState.LowerRequestText;
				int headerIndex = requestText.IndexOf(headerName);
				if (headerIndex > 0 && headerIndex < headerEnd)
				{
					int keepAliveIndex = requestText.IndexOf("keep-alive", headerIndex);
					int lineEnd = this.FindLineEnd(request, headerIndex);
					if (keepAliveIndex > headerIndex && keepAliveIndex < lineEnd)
					{
						byte[] keepAliveHeader = this.ConvertHttpStringToBinary("Connection: Keep-Alive");
						int resultLength = headerIndex + keepAliveHeader.Length + (request.Length - lineEnd);
						result = new byte[resultLength];
						Array.Copy(request, 0, result, 0, headerIndex);
						Array.Copy(keepAliveHeader, 0, result, headerIndex, keepAliveHeader.Length);
						Array.Copy(request, lineEnd, result, headerIndex + keepAliveHeader.Length, request.Length - lineEnd);
						objState.IsKeepAliveRequest = true;
					}
					else
					{
						byte[] closeHeader = this.ConvertHttpStringToBinary("Connection: Close");
						int resultLength = headerIndex + closeHeader.Length + (request.Length - lineEnd);
						result = new byte[resultLength];
						Array.Copy(request, 0, result, 0, headerIndex);
						Array.Copy(closeHeader, 0, result, headerIndex, closeHeader.Length);
						Array.Copy(request, lineEnd, result, headerIndex + closeHeader.Length, request.Length - lineEnd);
						objState.IsKeepAliveRequest = false;
					}
				}
				else
				{
					headerIndex = headerEnd;
					byte[] keepAliveHeader = this.ConvertHttpStringToBinary("Connection: Keep-Alive");
					int lineEnd = this.FindLineEnd(request, headerIndex);
					int resultLength = headerIndex + keepAliveHeader.Length + (request.Length - lineEnd);
					result = new byte[resultLength + 2];
					Array.Copy(request, 0, result, 0, headerIndex);
					result[headerIndex] = 13;
					result[headerIndex + 1] = 10;
					int insertIndex = headerIndex + 2;
					Array.Copy(keepAliveHeader, 0, result, insertIndex, keepAliveHeader.Length);
					Array.Copy(request, lineEnd, result, headerIndex + keepAliveHeader.Length + 2, request.Length - lineEnd);
					objState.IsKeepAliveRequest = true;
				}
			}
			return result;
		}

		private byte[] SetRequestConnectionInformationProxy(ProxyConnection objState, byte[] request)
		{
			byte[] result = request;
			if (request != null && this.proxyConnectionMode == 0)
			{
				string headerName = "proxy-connection";
				string requestText = string.Empty;
				requestText = objState.LowerRequestText.ToLower();
				int headerIndex = requestText.IndexOf(headerName);
				if (headerIndex > 0)
				{
					byte[] closeHeader = this.ConvertHttpStringToBinary("Proxy-Connection: Close");
					int lineEnd = this.FindLineEnd(request, headerIndex);
					int resultLength = headerIndex + closeHeader.Length + (request.Length - lineEnd);
					byte[] changed = new byte[resultLength];
					Array.Copy(request, 0, changed, 0, headerIndex);
					Array.Copy(closeHeader, 0, changed, headerIndex, closeHeader.Length);
					Array.Copy(request, lineEnd, changed, headerIndex + closeHeader.Length, request.Length - lineEnd);
					result = changed;
				}
			}
			return result;
		}

		private int FindHeaderEnd(byte[] data, int startIndex)
		{
			int result = -1;
			if (data != null)
			{
				bool found = false;
				for (int i = startIndex; i < data.Length; i++)
				{
					if (!found && data[i] == 13 && i + 3 < data.Length && data[i + 1] == 10 && data[i + 2] == 13 && data[i + 3] == 10)
					{
						result = i;
						found = true;
					}
				}
			}
			return result;
		}

		private int FindLineEnd(byte[] data, int startIndex)
		{
			int result = -1;
			if (data != null)
			{
				bool found = false;
				for (int i = startIndex; i < data.Length; i++)
				{
					if (!found && data[i] == 13 && i + 1 < data.Length && data[i + 1] == 10)
					{
						result = i;
						found = true;
					}
				}
			}
			return result;
		}

		private byte[] ChangeAbsolute2RelativeUri(ProxyConnection objState, byte[] request)
		{
			byte[] result = request;
			if (request != null)
			{
				string requestText = string.Empty;
				if (objState.LowerRequestText.Length <= 0)
				{
					objState.LowerRequestText = this.ConvertBinaryToHttpString(result).ToLower();
				}
				requestText = objState.LowerRequestText;
				string scheme = "http://";
				int schemeIndex = requestText.IndexOf(scheme);
				if (schemeIndex > 0)
				{
					int pathIndex = requestText.IndexOf("/", schemeIndex + scheme.Length);
					if (pathIndex > schemeIndex)
					{
						int removedLength = pathIndex - schemeIndex;
						result = new byte[request.Length - removedLength];
						Array.Copy(request, 0, result, 0, schemeIndex);
						Array.Copy(request, pathIndex, result, schemeIndex, request.Length - pathIndex);
					}
				}
			}
			return result;
		}

		private bool CloseSocket(ProxyConnection objState, Socket objSocket)
		{
			bool result = false;
			try
			{
				if (objSocket != null && objSocket.Connected)
				{
					objSocket.Shutdown(SocketShutdown.Both);
					objSocket.Close();
					result = true;
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private bool Connect(ProxyConnection objState, Socket objSocket)
		{
			bool result = false;
			int port = 0;
			try
			{
				bool bound = false;
				int attempts = 0;
				this.CloseSocket(objState, objSocket);
				while (!bound && attempts < 10)
				{
					port = this.m_objParentWorkflowContext.GetNextPort();
					try
					{
						attempts++;
						IPEndPoint localEP = new IPEndPoint(IPAddress.Parse(objState.LocalAddress), port);
						objSocket.Bind(localEP);
						bound = true;
					}
					catch (Exception)
					{
						bound = false;
					}
				}
				if (bound)
				{
					IPAddress targetAddress = IPAddress.Parse(objState.TargetAddress);
					IPEndPoint remoteEndPoint = new IPEndPoint(targetAddress, objState.TargetPort);
					objSocket.Connect(remoteEndPoint);
					result = true;
				}
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}

		private Socket CreateSocket(AddressFamily addressFamily, SocketType st, ProtocolType pt)
		{
			return new Socket(addressFamily, st, pt);
		}

		private string GetRequestUrl(ProxyConnection objState, byte[] request)
		{
			string result = "";
			try
			{
				if (request != null)
				{
					string requestText = string.Empty;
					if (objState.LowerRequestText.Length <= 0)
					{
						objState.LowerRequestText = this.ConvertBinaryToHttpString(request).ToLower();
					}
					requestText = objState.LowerRequestText;
					int methodIndex = requestText.IndexOf("get ");
					if (methodIndex != 0)
					{
						methodIndex = -1;
					}
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("head ");
						if (methodIndex != 0)
						{
							methodIndex = -1;
						}
					}
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("post ");
						if (methodIndex != 0)
						{
							methodIndex = -1;
						}
					}
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("connect");
						if (methodIndex != 0)
						{
							methodIndex = -1;
						}
						if (methodIndex >= 0)
						{
							objState.IsSslRequest = true;
						}
					}
					if (methodIndex >= 0)
					{
						int lineEnd = requestText.IndexOf("\n", methodIndex);
						result = requestText.Substring(methodIndex, lineEnd - methodIndex);
						string[] parts = result.Split(new char[]
						{
							' '
						});
						if (parts.Length > 1)
						{
							result = parts[1];
						}
					}
				}
			}
			catch (Exception)
			{
			}
			return result;
		}

		private string GetRequestLine(ProxyConnection objState, byte[] request)
		{
			string result = "";
			try
			{
				if (request != null)
				{
					string requestText = string.Empty;
					if (objState.LowerRequestText.Length <= 0)
					{
						objState.LowerRequestText = this.ConvertBinaryToHttpString(request).ToLower();
					}
					requestText = objState.LowerRequestText;
					int methodIndex = requestText.IndexOf("get ");
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("head ");
					}
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("post ");
					}
					if (methodIndex < 0)
					{
						methodIndex = requestText.IndexOf("connect");
						if (methodIndex >= 0)
						{
							objState.IsSslRequest = true;
						}
					}
					if (methodIndex >= 0)
					{
						int lineEnd = requestText.IndexOf("\n", methodIndex);
						result = requestText.Substring(methodIndex, lineEnd - methodIndex);
					}
				}
			}
			catch (Exception ex)
			{
				this.TraceError("ERROR HttpTunnelHandler.GetRequestLine ", this.requestLine, " ", ex.Message);
			}
			return result;
		}

		private string ParseRequest(ProxyConnection objState, byte[] request)
		{
			string result = "";
			try
			{
				objState.IsServiceRequest = false;
				objState.HasHttpsKey = false;
				objState.HasHttpsBlacklistKey = false;
				objState.IsMaintenanceRequest = false;
				objState.IsAddressChanged = false;
				objState.IsSslRequest = false;
				objState.UrlFormatLevel = 0;
				objState.RequestLineLength = 0;
				objState.RequestCount = 0;
				objState.PriorityLevel = 1;
				objState.IsDnsLookupDone = false;
				objState.LastLookupSucceeded = false;
				objState.IsPaused = false;
				objState.WasServerReconnected = false;
				objState.IsSessionNew = true;
				bool isGet = false;
				string requestText = string.Empty;
				requestText = this.ConvertBinaryToHttpString(request);
				objState.LowerRequestText = requestText.ToLower();
				objState.RequestedUrl = objState.LowerRequestText;
				int firstLineEnd = -1;
				string host = "";
				int port = 80;
				int lineEnd = this.FindLineEnd(request, 0);
				objState.RequestLineLength = lineEnd;
				firstLineEnd = lineEnd;
				string firstLine = "";
				if (firstLineEnd > 0)
				{
					firstLine = objState.LowerRequestText.Substring(0, firstLineEnd).Trim();
				}
				int methodIndex = firstLine.IndexOf("get ");
				int serviceIndex = objState.LowerRequestText.IndexOf("linkcheck-service");
				if (serviceIndex > 0)
				{
					bool isServiceRequest = true;
					int refererIndex = objState.LowerRequestText.IndexOf("referer");
					if (refererIndex > 0)
					{
						int refererEnd = objState.LowerRequestText.IndexOf("\r\n", refererIndex);
						if (refererIndex < serviceIndex && serviceIndex < refererEnd)
						{
							isServiceRequest = false;
						}
					}
					if (isServiceRequest)
					{
						objState.IsServiceRequest = true;
						int httpsKeyIndex = objState.LowerRequestText.IndexOf("httpskey");
						if (httpsKeyIndex > 0 && httpsKeyIndex < lineEnd)
						{
							objState.HasHttpsKey = true;
						}
						else
						{
							int blacklistKeyIndex = objState.LowerRequestText.IndexOf("httpsblacklistkey");
							if (blacklistKeyIndex > 0 && blacklistKeyIndex < lineEnd)
							{
								objState.IsServiceRequest = true;
								objState.HasHttpsBlacklistKey = true;
							}
							else
							{
								int errorKeyIndex = objState.LowerRequestText.IndexOf("httpserrorkey");
								if (errorKeyIndex > 0 && errorKeyIndex < lineEnd)
								{
									objState.IsServiceRequest = true;
									objState.HasHttpsErrorKey = true;
								}
							}
						}
					}
				}
				if (!objState.IsServiceRequest)
				{
					if (methodIndex == 0)
					{
						isGet = true;
					}
					else
					{
						methodIndex = -1;
						if (methodIndex < 0)
						{
							methodIndex = firstLine.IndexOf("post ");
							if (methodIndex == 0)
							{
								objState.PriorityLevel = 3;
								objState.IsDnsLookupDone = true;
								objState.IsVerbose = true;
							}
							else
							{
								methodIndex = -1;
							}
						}
						if (methodIndex < 0)
						{
							methodIndex = firstLine.IndexOf("head ");
							if (methodIndex != 0)
							{
								methodIndex = -1;
							}
						}
						if (methodIndex < 0)
						{
							methodIndex = firstLine.IndexOf("connect ");
							if (methodIndex >= 0)
							{
								objState.PriorityLevel = 3;
								objState.IsSslRequest = true;
							}
							else
							{
								methodIndex = -1;
								methodIndex = firstLine.IndexOf("put ");
								if (methodIndex < 0)
								{
									methodIndex = firstLine.IndexOf("options ");
									if (methodIndex != 0)
									{
										methodIndex = -1;
									}
								}
								if (methodIndex < 0)
								{
									methodIndex = firstLine.IndexOf("delete ");
									if (methodIndex != 0)
									{
										methodIndex = -1;
									}
								}
								if (methodIndex < 0)
								{
									methodIndex = firstLine.IndexOf("trace ");
									if (methodIndex != 0)
									{
										methodIndex = -1;
									}
								}
								objState.PriorityLevel = 3;
							}
						}
					}
					if (methodIndex < 0)
					{
						throw new Exception("No methode identifier found (GET,POST,HEAD,CONNECT) in request line: " + firstLine);
					}
					if (isGet && firstLine.IndexOf("?") > 0)
					{
						objState.PriorityLevel = 2;
						objState.IsDnsLookupDone = true;
					}
					objState.OriginalUrl = firstLine;
					string[] lineParts = firstLine.Split(new char[]
					{
						' '
					});
					host = this.GetHttpSourceFromRequestRow(lineParts[1].Trim(), objState);
					if (host.Length > 0)
					{
						port = this.GetPort(host);
						host = this.GetHostWithoutPort(host);
						if (host.StartsWith("/"))
						{
							int hostIndex = objState.LowerRequestText.IndexOf("host:");
							if (hostIndex > 0 && hostIndex < objState.LowerRequestText.IndexOf("\r\n\r\n", hostIndex))
							{
								int hostLineEnd = objState.LowerRequestText.IndexOf("\r\n", hostIndex);
								host = objState.LowerRequestText.Substring(hostIndex, hostLineEnd - hostIndex);
								host = host.TrimEnd(new char[]
								{
									'\r',
									'\n'
								});
								host = host.Replace("host:", "");
								host = host.Trim();
								port = this.GetPort(host);
								host = this.GetHostWithoutPort(host);
							}
							else
							{
								host = objState.LocalAddress;
								port = objState.LocalPort;
							}
						}
					}
					if (host.Length > 0 && !host.Equals(objState.HostName))
					{
						objState.PreviousTargetPort = objState.TargetPort;
						objState.TargetPort = port;
						objState.HostName = host;
						objState.DnsAnswer = null;
						if (this.IsIpAddress(host))
						{
							result = host;
							switch (port)
							{
							case 80:
							case 443:
								objState.UrlFormatLevel = 4;
								if (requestText.IndexOf("?") > 0)
								{
									if (requestText.IndexOf("?") < firstLineEnd)
									{
										objState.UrlFormatLevel = 3;
									}
								}
								else
								{
									if (requestText.IndexOf("/.") > 0 && requestText.IndexOf("/.") < firstLineEnd)
									{
										objState.UrlFormatLevel = 3;
									}
								}
								break;
							default:
								objState.UrlFormatLevel = 1;
								break;
							}
						}
						else
						{
							switch (port)
							{
							case 80:
								break;
							case 443:
								break;
							default:
								objState.UrlFormatLevel = 2;
								break;
							}
							StringBuilder hostBuilder = new StringBuilder();
							string[] labels = host.Split(new char[]
							{
								'.'
							});
							if (labels.Length == 1)
							{
								objState.IsHttpProxyEnabled = false;
								objState.IsHttpsProxyEnabled = false;
								objState.LastLookupSucceeded = true;
							}
							IdnConverter converter = new IdnConverter();
							string convertedLabels = "";
							if (host.IndexOf("xn--") < 0)
							{
								for (int i = 0; i < labels.Length; i++)
								{
									byte[] labelData = this.ConvertHttpStringToBinary(labels[i]);
									objState.HostLabels.Add((byte)i, labelData);
									byte[] requestedLabel = converter.process_requested_lable(0u, labelData, (uint)labelData.Length);
									convertedLabels = convertedLabels + this.ConvertBinaryToHttpString(requestedLabel) + ".";
									byte[] aceLabel = converter.process_idn(requestedLabel);
									hostBuilder.Append(Encoding.ASCII.GetString(aceLabel));
									hostBuilder.Append(".");
								}
								convertedLabels = convertedLabels.TrimEnd(new char[]
								{
									'.'
								});
								string aceHost = hostBuilder.ToString().TrimEnd(new char[]
								{
									'.'
								});
								if (!aceHost.Equals(host))
								{
									objState.IsIdnHost = true;
									objState.IsBodyReceived = true;
									objState.AceHost = aceHost;
									objState.DomainName = host;
									objState.UnicodeHost = convertedLabels;
									host = aceHost;
								}
							}
							else
							{
								objState.IsIdnHost = true;
								objState.IsBodyReceived = true;
								for (int i = 0; i < labels.Length; i++)
								{
									if (labels[i].IndexOf("xn--") >= 0)
									{
										string aceLabel = labels[i].Replace("xn--", "");
										byte[] aceData = this.ConvertHttpStringToBinary(aceLabel);
										convertedLabels = convertedLabels + labels[i] + ".";
										byte[] unicodeLabel = converter.process_ace(aceData);
										objState.HostLabels.Add((byte)i, unicodeLabel);
										hostBuilder.Append(Encoding.Unicode.GetString(unicodeLabel));
										hostBuilder.Append(".");
									}
									else
									{
										byte[] labelData = this.ConvertHttpStringToBinary(labels[i]);
										objState.HostLabels.Add((byte)i, labelData);
										convertedLabels = convertedLabels + labels[i] + ".";
										hostBuilder.Append(labels[i]);
										hostBuilder.Append(".");
									}
								}
								string unicodeHost = hostBuilder.ToString().TrimEnd(new char[]
								{
									'.'
								});
								objState.AceHost = host;
								objState.DomainName = host;
								objState.UnicodeHost = unicodeHost;
							}
							if (result.Length == 0)
							{
								int testIndex = -1;
								if (objState.IsIdnHost)
								{
									testIndex = host.IndexOf("localcheck-");
								}
								if (testIndex >= 0)
								{
									result = objState.LocalAddress;
									objState.TargetPort = objState.LocalPort;
								}
								else
								{
									if (host.StartsWith("a"))
									{
										if (host.IndexOf("idnwebshield") > 0)
										{
											objState.IsMaintenanceRequest = true;
										}
										else
										{
											if (objState.IsDnsLookupDone || objState.IsSslRequest)
											{
												result = this.ResolveWithCache(host, objState);
											}
											else
											{
												result = this.ResolveAddress(host, objState);
											}
										}
									}
									else
									{
										if (!objState.LastLookupSucceeded)
										{
											if (objState.IsDnsLookupDone || objState.IsSslRequest)
											{
												result = this.ResolveWithCache(host, objState);
											}
											else
											{
												result = this.ResolveAddress(host, objState);
											}
										}
										else
										{
											result = this.ResolveAddress(host, objState);
										}
									}
								}
							}
						}
					}
					else
					{
						result = objState.TargetAddress;
					}
				}
			}
			catch (Exception ex)
			{
				this.TraceError("ERROR HttpTunnelHandler.ParseRequest ", this.requestLine, this.FormatContext("Server:--s1-- Port:--s2--", this.serverName, this.serverPort.ToString()), ex.Message);
				objState.StopMonitor();
			}
			return result;
		}

		private string ResolveAddress(string host, ProxyConnection objState)
		{
			string result = "";
			try
			{
				if (objState.LastLookupSucceeded)
				{
					result = this.ResolveWithDns(host, objState);
				}
				else
				{
					if ((!objState.IsSslRequest && objState.IsHttpProxyEnabled) || (objState.IsSslRequest && objState.IsHttpsProxyEnabled))
					{
						result = "";
					}
					else
					{
						result = this.ResolveWithDns(host, objState);
					}
				}
			}
			catch (Exception ex)
			{
				this.TraceError("ERROR HttpTunnelHandler.ResolveAddress ", this.requestLine, this.FormatContext("Server:--s1-- Port:--s2--", this.serverName, this.serverPort.ToString()), ex.Message);
			}
			return result;
		}

		private string ResolveWithDns(string host, ProxyConnection objState)
		{
			IPHostEntry hostEntry = System.Net.Dns.Resolve(host);
			IPAddress[] addressList = hostEntry.AddressList;
			objState.m_objResolvedAddressList = addressList;
			return addressList[0].ToString();
		}

		private string ResolveWithCache(string host, ProxyConnection objState)
		{
			string result = "";
			try
			{
				if ((!objState.IsSslRequest && objState.IsHttpProxyEnabled) || (objState.IsSslRequest && objState.IsHttpsProxyEnabled))
				{
					result = "";
				}
				else
				{
					if (objState.IsDefconOneActive)
					{
						DnsRecord record = objState.ResolveHost(host);
						if (record != null)
						{
							IPAddress address = new IPAddress((long)BitConverter.ToUInt32(record.m_btsRdata, 0));
							result = address.ToString();
						}
						else
						{
							result = this.ResolveAddress(host, objState);
						}
					}
					else
					{
						bool useCache = true;
						if (objState.PriorityLevel < objState.DefconLevel)
						{
							HostsController instance = HostsController.GET_Instance();
							if (!instance.ContainsAccessHost(host))
							{
								useCache = false;
							}
						}
						if (useCache)
						{
							DnsRecord record = objState.ResolveHost(host);
							if (record != null)
							{
								IPAddress address = new IPAddress((long)BitConverter.ToUInt32(record.m_btsRdata, 0));
								result = address.ToString();
							}
							else
							{
								result = this.ResolveAddress(host, objState);
							}
						}
						else
						{
							result = this.ResolveAddress(host, objState);
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.TraceError("ERROR HttpTunnelHandler.ResolveWithCache ", this.requestLine, this.FormatContext("Server:--s1-- Port:--s2--", this.serverName, this.serverPort.ToString()), ex.Message);
			}
			return result;
		}

		private bool IsIpAddress(string value)
		{
			bool result = false;
			if (value != null && value.Length > 0)
			{
				byte[] data = this.ConvertHttpStringToBinary(value);
				if (data.Length <= 15)
				{
					result = true;
					for (int i = 0; i < data.Length; i++)
					{
						if (result)
						{
							byte b = data[i];
							if ((b < 48 || b > 57) && b != 46)
							{
								result = false;
							}
						}
					}
				}
			}
			return result;
		}

		private string GetHostWithoutPort(string source)
		{
			string result = source;
			if (source != null && source.Length > 0)
			{
				try
				{
					string separator = ":";
					int separatorIndex = source.ToLower().IndexOf(separator);
					if (separatorIndex > 0)
					{
						result = source.Substring(0, separatorIndex);
					}
				}
				catch (Exception ex)
				{
					this.TraceError("ERROR HttpTunnelHandler.GetHostWithoutPort ", this.requestLine, this.FormatContext("HttpSource:--s1-- ", source, ""), ex.Message);
				}
			}
			return result;
		}

		private int GetPort(string source)
		{
			int result = 80;
			if (source != null && source.Length > 0)
			{
				try
				{
					string separator = ":";
					int separatorIndex = source.ToLower().IndexOf(separator);
					if (separatorIndex > 0)
					{
						int length = source.Length - (separatorIndex + 1);
						string portText = source.Substring(separatorIndex + 1, length).Trim();
						result = int.Parse(portText);
					}
				}
				catch (Exception ex)
				{
					this.TraceError("ERROR HttpTunnelHandler.GetPort ", this.requestLine, this.FormatContext("HttpSource:--s1-- ", source, ""), ex.Message);
				}
			}
			return result;
		}

		private string GetHttpSourceFromRequestRow(string requestRow, ProxyConnection objState)
		{
			string result = "";
			if (requestRow != null && requestRow.Length > 0)
			{
				try
				{
					string scheme = "http://";
					requestRow = requestRow.Trim().ToLower();
					int hostStart = requestRow.IndexOf(scheme);
					if (hostStart >= 0)
					{
						hostStart += scheme.Length;
						int pathStart = requestRow.IndexOf("/", hostStart + 1);
						if (pathStart > 0)
						{
							if (!objState.IsDnsLookupDone)
							{
								if (requestRow.EndsWith(".gif") || requestRow.EndsWith(".jpg") || requestRow.EndsWith(".bmp"))
								{
									objState.IsDnsLookupDone = false;
								}
								else
								{
									objState.IsDnsLookupDone = true;
									if (DynamicFlagsConfig.HAS_BLACKLIST_NOTIFY || !objState.IsCachingEnabled)
									{
										if (requestRow.EndsWith("/"))
										{
											objState.LoadBlacklistNotify();
										}
										else
										{
											objState.IsCachingEnabled = true;
										}
									}
								}
							}
							int length = pathStart - hostStart;
							result = requestRow.Substring(hostStart, length);
						}
						else
						{
							objState.IsDnsLookupDone = true;
							result = requestRow.Substring(hostStart);
						}
					}
					else
					{
						result = requestRow;
					}
				}
				catch (Exception ex)
				{
					this.TraceError("ERROR HttpTunnelHandler.GetHttpSourceFromRequestRow ", this.requestLine, this.FormatContext("RequestRow:--s1-- ", requestRow, ""), ex.Message);
				}
			}
			return result;
		}

		private byte[] ConvertHttpMaintainanceStringToBinary(string value)
		{
			byte[] bytes = null;
			if (value != null)
			{
				bytes = Encoding.GetEncoding(AppConstants.CP_MAINTAINACNE).GetBytes(value);
			}
			return bytes;
		}

		private byte[] ConvertHttpStringToBinary(string value)
		{
			byte[] bytes = null;
			if (value != null)
			{
				bytes = Encoding.UTF8.GetBytes(value);
			}
			return bytes;
		}

		private byte[] ConvertUnicodeStringToBinary(string value)
		{
			byte[] bytes = null;
			if (value != null)
			{
				bytes = Encoding.GetEncoding(AppConstants.CP_HTTP).GetBytes(value);
			}
			return bytes;
		}

		private string ConvertBinaryToUnicodeString(byte[] data)
		{
			string result = "";
			if (data != null)
			{
				result = Encoding.GetEncoding(AppConstants.CP_HTTP).GetString(data);
			}
			return result;
		}

		private string ConvertBinaryToHttpString(byte[] data)
		{
			string result = "";
			if (data != null)
			{
				result = Encoding.UTF8.GetString(data);
			}
			return result;
		}

		private string GetTrafficInfo(ProxyConnection objState)
		{
			string text = "";
			try
			{
				if (this.traceLevel > 0 && objState != null)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(" SERVER RECEIVED: ");
					builder.Append(objState.TotalBytesOutLow.ToString());
					builder.Append(" SERVER SEND: ");
					builder.Append(objState.TotalBytesInLow.ToString());
					builder.Append(" CLIENT RECEIVED: ");
					builder.Append(objState.ClientReceivedLow.ToString());
					builder.Append(" CLIENT SEND: ");
					builder.Append(objState.ClientSentLow.ToString());
					text = builder.ToString();
				}
			}
			catch (Exception)
			{
			}
			return text;
		}

		private string GetEndpointInfo(Socket objSocket, bool ismandatory)
		{
			string text = "";
			try
			{
				if (ismandatory || this.traceLevel > 0)
				{
					if (objSocket != null)
					{
						StringBuilder builder = new StringBuilder();
						builder.Append(" Local Endpoint: ");
						builder.Append(((IPEndPoint)objSocket.LocalEndPoint).Address.ToString());
						builder.Append(":");
						builder.Append(((IPEndPoint)objSocket.LocalEndPoint).Port.ToString());
						builder.Append(" Remote Endpoint: ");
						builder.Append(((IPEndPoint)objSocket.RemoteEndPoint).Address.ToString());
						builder.Append(":");
						builder.Append(((IPEndPoint)objSocket.RemoteEndPoint).Port.ToString());
						text = builder.ToString();
					}
				}
			}
			catch (Exception)
			{
			}
			return text;
		}

		private string FormatDateTime(DateTime date)
		{
			string result = "";
			if (this.traceLevel > 0)
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(date.Day.ToString());
				builder.Append(".");
				builder.Append(date.Month.ToString());
				builder.Append(".");
				builder.Append(date.Year.ToString());
				builder.Append(" ");
				builder.Append(date.Hour.ToString());
				builder.Append(":");
				builder.Append(date.Minute.ToString());
				builder.Append(":");
				builder.Append(date.Second.ToString());
				builder.Append(" ");
				builder.Append(date.Millisecond.ToString());
				result = builder.ToString();
			}
			return result;
		}

		private string FormatContext(string template, string s1, string s2, string s3)
		{
			string text = "CONTEXT: ";
			try
			{
				if (this.traceLevel > 0)
				{
					template = template.Replace("--s1--", s1);
					template = template.Replace("--s2--", s2);
					template = template.Replace("--s3--", s3);
					text += template;
				}
			}
			catch (Exception)
			{
			}
			text += " ";
			return text;
		}

		private string FormatContext(string template, string s1, string s2)
		{
			string text = "CONTEXT: ";
			try
			{
				template = template.Replace("--s1--", s1);
				template = template.Replace("--s2--", s2);
				text += template;
			}
			catch (Exception)
			{
			}
			text += " ";
			return text;
		}

		private void Trace(string part1, string lastPart)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(lastPart);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string lastPart)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(lastPart);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, string lastPart)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(lastPart);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, int n1, string part4, int n2)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(n1.ToString());
					builder.Append(part4);
					builder.Append(n2.ToString());
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, bool b1, string part4, bool b2)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(b1.ToString());
					builder.Append(part4);
					builder.Append(b2.ToString());
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, int n1, string part4, string part5)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(n1.ToString());
					builder.Append(part4);
					builder.Append(part5);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, int n1)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(n1.ToString());
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, int n1)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(n1.ToString());
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, string part4, int n1)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(part4);
					builder.Append(n1.ToString());
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, string part4, string lastPart)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(part4);
					builder.Append(lastPart);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void Trace(string part1, string part2, string part3, string part4, string part5, string lastPart)
		{
			try
			{
				if (this.traceLevel > 0)
				{
					StringBuilder builder = new StringBuilder();
					builder.Append(part1);
					builder.Append(part2);
					builder.Append(part3);
					builder.Append(part4);
					builder.Append(part5);
					builder.Append(lastPart);
					if (this.TraceBuffer != null)
					{
						this.TraceBuffer.Append(builder.ToString());
					}
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string part1, string part2, string part3, string part4, string part5, string part6, string part7, string lastPart)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(part1);
				builder.Append(part2);
				builder.Append(part3);
				builder.Append(part4);
				builder.Append(part5);
				builder.Append(part6);
				builder.Append(part7);
				builder.Append(lastPart);
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(builder.ToString());
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(builder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string part1, string part2, string part3, string part4, string part5, string part6, string lastPart)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(part1);
				builder.Append(part2);
				builder.Append(part3);
				builder.Append(part4);
				builder.Append(part5);
				builder.Append(part6);
				builder.Append(lastPart);
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(builder.ToString());
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(builder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string part1, string part2, string part3, string part4, string lastPart)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(part1);
				builder.Append(part2);
				builder.Append(part3);
				builder.Append(part4);
				builder.Append(lastPart);
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(builder.ToString());
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(builder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string part1, string part2, string part3, string lastPart)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(part1);
				builder.Append(part2);
				builder.Append(part3);
				builder.Append(lastPart);
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(builder.ToString());
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(builder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string part1, string part2, string lastPart)
		{
			try
			{
				StringBuilder builder = new StringBuilder();
				builder.Append(part1);
				builder.Append(part2);
				builder.Append(lastPart);
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(builder.ToString());
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(builder.ToString());
				}
			}
			catch (Exception)
			{
			}
		}

		private void TraceError(string message)
		{
			try
			{
				if (this.TraceBuffer != null)
				{
					this.TraceBuffer.Append(message);
				}
				if (this.ErrorBuffer != null)
				{
					this.ErrorBuffer.Append(message);
				}
			}
			catch (Exception)
			{
			}
		}

		private bool IsRequestComplete(ProxyConnection objState, byte[] request)
		{
			bool result = true;
			try
			{
				if (request != null)
				{
					string requestText = string.Empty;
					if (objState.LowerRequestText.Length <= 0)
					{
						objState.LowerRequestText = this.ConvertBinaryToHttpString(request).ToLower();
					}
					requestText = objState.LowerRequestText;
					int contentLengthIndex = requestText.IndexOf("content-length");
					int postIndex = requestText.IndexOf("post");
					if (contentLengthIndex > 0 && postIndex >= 0)
					{
						int contentLength = 0;
						int lineEnd = -1;
						bool found = false;
						for (int i = contentLengthIndex; i < request.Length; i++)
						{
							if (!found && request[i] == 13 && i + 1 < request.Length && request[i + 1] == 10)
							{
								lineEnd = i;
								found = true;
							}
						}
						int length = lineEnd - contentLengthIndex;
						if (length > 0)
						{
							string headerLine = requestText.Substring(contentLengthIndex, length);
							string[] headerParts = headerLine.Split(new char[]
							{
								' '
							});
							contentLength = int.Parse(headerParts[1]);
						}
						if (contentLength == 0)
						{
							byte[] tail = new byte[4];
							Array.Copy(request, request.Length - 4, tail, 0, 4);
							if (tail[0] == 13 && tail[1] == 10 && tail[2] == 13 && tail[3] == 10)
							{
								result = true;
							}
						}
						else
						{
							int bodyStart = 0;
							found = false;
							for (int i = 0; i < request.Length; i++)
							{
								if (!found && request[i] == 13 && i + 3 < request.Length && request[i + 1] == 10 && request[i + 2] == 13 && request[i + 3] == 10)
								{
									bodyStart = i + 3;
									found = true;
								}
							}
							length = request.Length - bodyStart;
							if (length >= contentLength)
							{
								result = true;
							}
							else
							{
								result = false;
								objState.LowerRequestText = string.Empty;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				this.TraceError("ERROR HttpTunnelHandler.IsRequestComplete ", this.requestLine, " ", ex.Message);
			}
			return result;
		}
	}
}
