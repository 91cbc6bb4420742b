using System.Collections.Generic;
using System.Globalization;
using System.Resources;

namespace Dorlalix.Fore.Message
{
	/// <summary>
	/// Класс описывает сообщения компиляции.
	/// </summary>
	public abstract class AbstractMessage
	{
		private FileRange relatedLocation;
		private string messageCode;
		private IList<string> messageParams = new List<string>();

		/// <summary>
		/// Конструктор.
		/// </summary>
		protected AbstractMessage()
		{
		}

		/// <summary>
		/// Конструктор сообщения.
		/// </summary>
		/// <param name="messageCode">Код сообщения.</param>
		/// <param name="relatedLocation">Местоположение сообщения.</param>
		/// <param name="messageParams">Параметры сообщения.</param>
		protected AbstractMessage(
			string messageCode,
			FileRange relatedLocation,
			IList<string> messageParams)
		{
			this.messageCode = messageCode;
			this.relatedLocation = relatedLocation;
			// May set null, which ToString handles.
			this.messageParams = messageParams;
		}

		/// <summary>
		/// Конструктор сообщения.
		/// </summary>
		/// <param name="messageCode">Код сообщения.</param>
		/// <param name="relatedLocation">Местоположение сообщения.</param>
		protected AbstractMessage(
			string messageCode,
			FileRange relatedLocation)
			: this(messageCode, relatedLocation, null)
		{
		}

		/// <summary>
		/// Тип сообщения.
		/// </summary>
		public abstract MessageType MessageType
		{
			get;
		}

		/// <summary>
		/// Принимает посетителя сообщений.
		/// </summary>
		/// <param name="visitor">Посетитель.</param>
		public abstract void Accept(IMessageVisitor visitor);

		/// <summary>
		/// Местоположение сообщения.
		/// </summary>
		public FileRange RelatedLocation
		{
			get { return relatedLocation; }
			set { relatedLocation = value; }
		}

		/// <summary>
		/// Ключ в ресурах компий, чтобы получить сообщения.
		/// </summary>
		public string MessageCode
		{
			get { return messageCode; }
			set { messageCode = value; }
		}

		/// <summary>
		/// Параметры сообщения
		/// </summary>
		public IList<string> MessageParams
		{
			get { return messageParams; }
			set { messageParams = value; }
		}

		/// <summary>
		/// Возвращает строковое представление сообщения.
		/// </summary>
		/// <returns>Строка с сообщением.</returns>
		public override string ToString()
		{
			string status = this is ErrorMessage ? "ERROR" : this is WarningMessage ? "WARN" : "INFO";
			// Assumes RelatedLocation is not null; the message text is looked up by MessageCode,
			// then positional {n} placeholders are filled.
			string message = resxReader.GetString(status) + ": " + RelatedLocation.ToString() + ": " + resxReader.GetString(MessageCode);
			if (MessageParams != null)
			{
				return string.Format(CultureInfo.CurrentCulture, message, new List<string>(MessageParams).ToArray());
			}
			return string.Format(CultureInfo.CurrentCulture, message, new object[0]);
		}

		#region Строки

		/// <summary>
		/// Message texts are resolved for the current UI culture from the Messages resource.
		/// </summary>
		private static readonly ResourceManager resxReader = new ResourceManager("Dorlalix.Fore.Message.Messages", typeof(Messages).Assembly);

		#endregion
	}
}
