/*
 * Sends one line of text over a TCP socket, by default to port 43 (the WHOIS port), and gathers
 * the reply as ASCII text. A subclass first calls ConnectWithLocalPort, which binds a local port
 * taken from a server pool and connects to the IPv4 address in DnsRecord, falling back along its
 * chain of A records. SendRequest then starts an asynchronous send and blocks on the
 * ClientConnection's controller. OnSendComplete starts a receive, and OnReceiveComplete keeps
 * reading while the socket polls readable, then releases the controller so SendRequest can decode
 * the accumulated bytes.
 */
using System;
using System.Text;
using System.Net;
using System.Net.Sockets;

using GarlaDor.Common;
using GarlaDor.Network;
using GarlaDor.Dns;
using GarlaDor.Services;


namespace GarlaDor.Http
{
	public class SocketRequestClient
	{
		protected DnsRecord DnsRecord = null;
		protected Socket Connection = null;
		protected string ServerName = "";
		/// <summary>
		/// Remote port used by ConnectToRemote for every address it tries.
		/// </summary>
		protected int WhoisPort = 43;        
		protected int BufferSize = 8192;
		protected int ReceiveTimeout = 10000; 
		protected int PollCount = 500;  

		public SocketRequestClient()
		{
		}

		protected string SendRequest( string strRequest, ClientConnection objState )
		{
			StringBuilder objResult = new StringBuilder(); 
			
			try
			{
				if( strRequest != null && strRequest != "" )
				{
					
					// The request is terminated with CR LF, so a 7-byte request becomes a 9-byte
					// packet.
					byte [] btsRequest = System.Text.Encoding.ASCII.GetBytes( strRequest );
					byte [] btsPacket = new byte[ btsRequest.Length + 2 ];
					
					// Allocated before BeginSend because OnSendComplete hands this buffer to
					// BeginReceive.
					objState.m_objBuffer = new byte[ objState.BufferCapacity ];
					Array.Copy( btsRequest, 0, btsPacket, 0, btsRequest.Length );
					int intPosition = btsRequest.Length;
					btsPacket[ intPosition ] = 0x0d; 
					intPosition++;
					btsPacket[ intPosition ] = 0x0a;
					objState.Controller = new ResettableEvent( true );
					// Reset before the send so that Wait blocks until a callback calls
					// ReleaseController or the timeout passes.
					objState.Controller.Reset();
					Connection.BeginSend( btsPacket, 0, btsPacket.Length, SocketFlags.None, new AsyncCallback( this.OnSendComplete ), objState );
					objState.Controller.Wait( objState.ReceiveTimeoutMs );
					// If nothing was received and the response buffer is still null, GetString
					// throws and the catch leaves the result empty.
					objResult.Append( System.Text.Encoding.ASCII.GetString( objState.m_objResponseBuffer ) );
				}
			}
			catch( Exception )
			{
			}
			return objResult.ToString();
		}

		public void OnSendComplete( IAsyncResult objAr )
		{
			ClientConnection objConnection = ( ClientConnection ) objAr.AsyncState;

			try
			{
				Socket objSocket = objConnection.Socket;
				int intSent = objSocket.EndSend( objAr );
				
				if( intSent > 0 )
				{

					// Receives into the buffer SendRequest allocated. OnReceiveComplete continues
					// the read and releases the controller.
					Connection.BeginReceive( objConnection.m_objBuffer, 0, objConnection.m_objBuffer.Length, SocketFlags.None, new AsyncCallback( this.OnReceiveComplete ), objConnection );

				}
				else
				{
					objConnection.ReleaseController();
				}	
			}
			catch( Exception )
			{
				objConnection.ReleaseController();
			}

		}

		public void OnReceiveComplete( IAsyncResult objAr )
		{
			try
			{
				object objState = objAr.AsyncState;
				if( objState != null )
				{
					ClientConnection currentState = ( ClientConnection ) objState;

					Socket objSocket = currentState.Socket;
					// Stays -1 when EndReceive throws, so a failed read releases the controller
					// like a closed connection.
					int intReceived = -1;

					try 
					{
						intReceived = objSocket.EndReceive( objAr );
					}
					catch( Exception )
					{
					}

					if( intReceived < 0 )
					{
						currentState.ReleaseController();
					}
					else if( intReceived == 0 )
					{
						currentState.ReleaseController();
					}
					else
					{
						int intCurrentBufferSize = 0;
						if( currentState.m_objResponseBuffer != null )
						{
							intCurrentBufferSize = currentState.m_objResponseBuffer.Length;
						}

						// Grows the response by copying old plus new bytes into a fresh array: 100
						// bytes held plus 50 received gives 150.
						byte[] objBufferTemp = new byte[ intCurrentBufferSize + intReceived ];
						if( intCurrentBufferSize > 0 )
						{
							Array.Copy( currentState.m_objResponseBuffer, 0, objBufferTemp, 0, intCurrentBufferSize );
						}

						Array.Copy( currentState.m_objBuffer, 0, objBufferTemp, intCurrentBufferSize, intReceived );
						currentState.m_objResponseBuffer = objBufferTemp;

						bool blnContinue = false;

						// Reading continues synchronously only while more data is waiting, so a
						// reply split across segments is joined before the waiter is released.
						if( HasPendingData( objSocket, currentState.PollCount ) )
						{
							blnContinue = true;
						}

						while( blnContinue )
						{
							currentState.m_objBuffer = new byte[ currentState.BufferCapacity ];
							intReceived = objSocket.Receive( currentState.m_objBuffer, 0, currentState.m_objBuffer.Length, SocketFlags.None );
						
							intCurrentBufferSize = currentState.m_objResponseBuffer.Length;
							objBufferTemp = new byte[ intCurrentBufferSize + intReceived ];
							
							if( intCurrentBufferSize > 0 )
							{
								Array.Copy( currentState.m_objResponseBuffer, 0, objBufferTemp, 0, intCurrentBufferSize );
							}

							Array.Copy( currentState.m_objBuffer, 0, objBufferTemp, intCurrentBufferSize, intReceived );
							currentState.m_objResponseBuffer= objBufferTemp;

							blnContinue = false;

							if( HasPendingData( objSocket, currentState.PollCount ) ) 
							{
								blnContinue = true;
							}
						}
					}
					currentState.ReleaseController();
				}
			}
			catch( Exception )
			{
				( ( ClientConnection ) objAr.AsyncState ).ReleaseController();
			}		
		}
		
		private bool HasPendingData( Socket objSocket, int intPollCount )
		{
			bool blnDataAvailable = false;

			try
			{
				for( int intAttempt = 0; intAttempt < intPollCount && blnDataAvailable == false; intAttempt++ )
				{
					// Poll takes microseconds, so each attempt waits up to 1 ms. A count of 500
					// waits up to about half a second.
					if( objSocket.Poll( 1000, SelectMode.SelectRead ) )
					{
						blnDataAvailable = true;
						// A readable socket with nothing available means the peer closed or reset
						// the connection, which is not treated as pending data.
						if( objSocket.Available == 0 ) 
						{
							blnDataAvailable = false;
						}
					}
				}
			}
			catch( Exception )
			{
			}
			return blnDataAvailable;
		}

		protected bool ConnectWithLocalPort( IPAddress objLocalIp, INetServerPool objServerPool )
		{
			bool blnResult = false;
			int intLocalPort = 0;

			try
			{
				bool blnSetLocalPointIpSucceeded = false;
				int intBindRetry = 0;

				// One socket is created and reused for every bind attempt below.
				Connection = CreateSocket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );
				Connection.Blocking = true;

				// Tries up to 10 ports from the pool. A port whose Bind throws is skipped.
				while( blnSetLocalPointIpSucceeded == false && intBindRetry < 10 )
				{
					intLocalPort = objServerPool.GetNextPort();
					
					try
					{
						intBindRetry++;
						IPEndPoint objLocalPointIp = new IPEndPoint( objLocalIp, intLocalPort );
						Connection.Bind( objLocalPointIp );
						blnSetLocalPointIpSucceeded = true;
					}
					catch( Exception )
					{
						blnSetLocalPointIpSucceeded = false;
					}
				}

				if( blnSetLocalPointIpSucceeded )
				{
					// Reads the first four bytes of the record data as the IPv4 address.
					IPAddress objRemoteIp = new IPAddress( BitConverter.ToUInt32( DnsRecord.m_btsRdata, 0 ) );
					blnResult = ConnectToRemote( objRemoteIp );
				}
			}
			catch( Exception )
			{
				blnResult = false;
			}
			return blnResult;
		}

		protected bool ConnectToRemote( IPAddress objRemoteIp )
		{
			bool blnDone = false;
			bool blnConnected = false;

			// Each failed connect moves to the next record, but only while it is an A record. With
			// three A records where the first two refuse, the third is used. A non-A record or the
			// end of the chain returns false.
			while( blnDone == false )
			{
				IPEndPoint objRemotePoint = new IPEndPoint( objRemoteIp, WhoisPort );

				try
				{
					Connection.Connect( objRemotePoint );
				}
				catch( Exception )
				{
				}

				blnDone = Connection.Connected;
				
				if( blnDone == false )
				{
					if( DnsRecord != null )
					{
						if( DnsRecord.NextRecord != null )
						{
							if( DnsRecord.NextRecord.m_nType == DnsRecord.m_nDnsTypeA )
							{
								DnsRecord = DnsRecord.NextRecord;
								objRemoteIp = new IPAddress( BitConverter.ToUInt32( DnsRecord.m_btsRdata, 0 ) );
							}
							else
							{
								blnDone = true;
								blnConnected = false;
							}
						}
						else
						{
							blnDone = true;
							blnConnected = false;
						}
					}
					else
					{
						blnDone = true;
						blnConnected = false;
					}
				}
				else
				{
					blnConnected = true;
				}
			}
			return blnConnected;
		}

		protected void Disconnect()
		{
			if( Connection != null )
			{
				try
				{
					// Shutdown and Close sit in separate try blocks, so a failing Shutdown still
					// lets the socket be closed.
					Connection.Shutdown( SocketShutdown.Both );
				}
				catch( Exception )
				{
				}
				
				try
				{
					Connection.Close();
				}
				catch( Exception )
				{
				}			
			}
		}

		protected Socket CreateSocket( AddressFamily af, SocketType st, ProtocolType pt )
		{
			return new Socket( af, st, pt );
		}

	}
}
