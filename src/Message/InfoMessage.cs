using System.Collections.Generic;
using Dorlalix.Fore.Message;

namespace Dorlalix.Fore.Message
{
	/// <summary>
	/// Класс описывает информацию, генерируемую компилятором.
	/// </summary>
	public class InfoMessage : AbstractMessage
	{
		/// <summary>
		/// Конструктор.
		/// </summary>
		public InfoMessage() : base()
		{
		}

		/// <summary>
		/// Конструктор сообщения.
		/// </summary>
		/// <param name="messageCode">Код сообщения.</param>
		/// <param name="relatedLocation">Местоположение сообщения.</param>
		/// <param name="messageParams">Параметры сообщения.</param>
		public InfoMessage(string messageCode, FileRange relatedLocation, IList<string> messageParams)
			: base(messageCode, relatedLocation, messageParams)
		{
		}

		/// <summary>
		/// Конструктор сообщения.
		/// </summary>
		/// <param name="messageCode">Код сообщения.</param>
		/// <param name="relatedLocation">Местоположение сообщения.</param>
		public InfoMessage(string messageCode, FileRange relatedLocation)
			: base(messageCode, relatedLocation)
		{
		}

		/// <summary>
		/// Тип сообщения.
		/// </summary>
		public override MessageType MessageType
		{
			get { return Dorlalix.Fore.Message.MessageType.Info; }
		}

		/// <summary>
		/// Принимает посетителя сообщений.
		/// </summary>
		/// <param name="visitor">Посетитель.</param>
		public override void Accept(IMessageVisitor visitor)
		{
			// A null visitor is ignored instead of throwing.
			if (visitor != null)
			{
				visitor.Visit(this);
			}
		}
	}
}
