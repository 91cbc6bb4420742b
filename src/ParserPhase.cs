using System;
using System.Linq;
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

			// Builds the AST and stores it for the later phases, which read ProgramAst. A
			// completion compile (a source named IntelisenceFileName and a cursor with line and
			// column above 0, as the lexer tests) collects the nodes around the cursor.
			Parser parser = new Parser(compilationInfo);
			parser.IntelisenceMode = compilationInfo.IntelisenceLocation.Line > 0 && compilationInfo.IntelisenceLocation.Col > 0
				&& compilationInfo.CompilationConfig.CodeSources.Any(source => source.Name == compilationInfo.IntelisenceFileName);
			Program compilationUnitAst = parser.Parse();
			compilationUnitAst.configInfo = compilationInfo;
			compilationInfo.CompilationResult.ProgramAst = compilationUnitAst;
		}

		#endregion
	}
}
