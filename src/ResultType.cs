namespace Dorlalix.Fore
{
	/// <summary>
	/// Тип результата выполнения компилляции проекта или файла
	/// </summary>
	public enum ResultType
	{
		/// <summary>
		/// Нормальное завершение
		/// </summary>
		BuildOk,
		/// <summary>
		/// Есть ошибки компилляции
		/// </summary>
		BuildWithErrors,
		/// <summary>
		/// Есть warnings, ошибок нет
		/// </summary>
		BuildWithWarnings,
	}
}
