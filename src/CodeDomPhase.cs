namespace Dorlalix.Fore
{
	/// <summary>
	/// Фаза генерации кода через CodeDom.
	/// </summary>
	public partial class CodeDomPhase : ICompilationPhase
	{
		#region ICompilationPhase Members

		/// <summary>
		/// Возвращает тип текущей фазы компиляции.
		/// </summary>
		public PhaseType PhaseType
		{
			get { return PhaseType.CodeDom; }
		}

        #endregion
    }
}
