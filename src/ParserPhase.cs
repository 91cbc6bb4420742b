using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.SyntaxAnalysis;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Фаза синтаксического анализа. Используется для создания АСД.
	/// </summary>
	public class ParserPhase : ICompilationPhase
	{
		#region ICompilationPhase Members

		/// <summary>
		/// Возвращает тип текущей фазы компиляции.
		/// </summary>
		public PhaseType PhaseType
		{
			get { return PhaseType.Parser; }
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

			// Builds the AST and stores it for the later phases, which read ProgramAst.
			Parser parser = new Parser(compilationInfo);
			Program compilationUnitAst = parser.Parse();
			compilationInfo.CompilationResult.ProgramAst = compilationUnitAst;
		}

		#endregion
	}
}
