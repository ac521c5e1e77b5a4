namespace GarlaDor.Network
{
	/// <summary>
	/// queue of received datagrams whose NEW_MESSAGE_QUEUE gives back the new singleton
	/// </summary>
	public class MessageQueue : ReceivedMessageQueue
	{
		public new static MessageQueue NEW_MESSAGE_QUEUE()
		{
			// new SINGLETON
			MessageQueue objQueue = new MessageQueue();
			ReceivedMessageQueue.MESSAGE_QUEUE_OBJ = objQueue;
			return objQueue;
		}
	}
}
