using System;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Фаза генерации байт-кода (на данный момент генерируется код на языке С#).
	/// </summary>
	public class CodeGenPhase : ICompilationPhase
	{
		#region ICompilationPhase Members

		/// <summary>
		/// Возвращает тип текущей фазы компиляции.
		/// </summary>
		public PhaseType PhaseType
		{
			get { return PhaseType.CodeGen; }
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

			// Создаем генератор кода
			compilationInfo.CodeGenerator = new CodeGenerator(compilationInfo);

			Program program = compilationInfo.CompilationResult.ProgramAst;
			// Rewriting happens before output and type generation, which both use the rewritten
			// tree.
			compilationInfo.CodeGenerator.RewriteCode(program);
			compilationInfo.CodeGenerator.BeginOutput();
			compilationInfo.CodeGenerator.GenerateTypes(program);

			// Deferred semantic work runs after types are generated but before member bodies,
			// which may depend on it.
			compilationInfo.DeferredSemantic.Do();

			// Генерируем байт код
			compilationInfo.CodeGenerator.Generate(program);
			compilationInfo.CodeGenerator.EndOutput();
		}
        #endregion
    }
}
