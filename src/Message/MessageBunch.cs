/*
 * Collects compiler messages in one list and lets callers filter them by exact runtime type or
 * pass each one to a chain of visitors.
 */
using System.Collections.Generic;

namespace Dorlalix.Fore.Message
{	
	public class MessageBunch
	{
		private IList<AbstractMessage> messages = new List<AbstractMessage>();
		
		public IList<AbstractMessage> Messages
		{
			get {return messages;}
			set {messages = value;}
		}
		
		/// <summary>
		/// The argument is used only for its runtime type, and types are compared exactly, so
		/// messages of a subclass are not returned.
		/// </summary>
		public IList<T> LoadMessages<T>(T messageType) where T : AbstractMessage
		{
			List<T> resultList = new List<T>();
			foreach(AbstractMessage message in messages)
			{
				if(message.GetType() == messageType.GetType())
				{
					resultList.Add((T)message);
				}
			}
			return resultList;
		}
		
		public void HandleMessages(params IMessageVisitor[] chain)
		{
			HandleMessages((IEnumerable<IMessageVisitor>)chain);
		}
		
		/// <summary>
		/// Each message goes through the whole chain before the next message, in list order.
		/// </summary>
		public void HandleMessages(IEnumerable<IMessageVisitor> chain)
		{
			foreach(AbstractMessage message in messages)
			{
				foreach(IMessageVisitor visitor in chain)
				{
					message.Accept(visitor);
				}
			}
		}
	}
}
