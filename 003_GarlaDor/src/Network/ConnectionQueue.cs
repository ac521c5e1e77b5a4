namespace GarlaDor.Network
{
	/// <summary>
	/// queue of accepted connections (ConnectedSocket)
	/// </summary>
	public class ConnectionQueue : SocketQueue
	{
	}
}
