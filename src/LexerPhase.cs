using System;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Фаза лексического анализа.
	/// </summary>
	public class LexerPhase : ICompilationPhase
	{
		#region ICompilationPhase Members

		/// <summary>
		/// Возвращает тип текущей фазы компиляции.
		/// </summary>
		public PhaseType PhaseType
		{
			get { return PhaseType.Lexer; }
		}

		/// <summary>
		/// Выполняет фазу компиляции.
		/// </summary>
		/// <param name="compilationInfo">Контейнер результатов компиляции</param>
		public void DoPhase(CompilationInfo compilationInfo)
		{
			if (compilationInfo == null)
			{
				throw new ArgumentNullException("compilationInfo");
			}
		}

        #endregion
	}
}
