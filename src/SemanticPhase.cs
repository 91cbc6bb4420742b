/*
 * Annotates the parsed AST by running six visitors over it in a fixed order: initialization, type
 * resolution, member resolution, general semantics, interface implementation and attribute usage.
 */
using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Semantic;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Семантическая фаза аннотирования АСД.
	/// </summary>
	public class SemanticPhase : ICompilationPhase
	{
		#region ICompilationPhase Members

		/// <summary>
		/// Возвращает тип текущей фазы компиляции.
		/// </summary>
		public PhaseType PhaseType
		{
			get { return PhaseType.Semantic; }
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

			Program programAst = compilationInfo.CompilationResult.ProgramAst;
			programAst.Accept(new SemanticInitVisitor(compilationInfo));
			
			// After each pass except the last, the phase stops once the result is BuildWithErrors,
			// so later passes never run on an AST with earlier errors. When the static
			// CompilationInfo.isUtilCall flag is set, all passes run regardless.
			if (compilationInfo.CompilationResult.ResultType == ResultType.BuildWithErrors && !CompilationInfo.isUtilCall)
			{
				return;
			}

			programAst.Accept(new TypeResolverVisitor(compilationInfo));
			if (compilationInfo.CompilationResult.ResultType == ResultType.BuildWithErrors && !CompilationInfo.isUtilCall)
			{
				return;
			}

			programAst.Accept(new MemberResolveVisitor(compilationInfo));
			if (compilationInfo.CompilationResult.ResultType == ResultType.BuildWithErrors && !CompilationInfo.isUtilCall)
			{
				return;
			}

			programAst.Accept(new SemanticVisitor(compilationInfo));
			if (compilationInfo.CompilationResult.ResultType == ResultType.BuildWithErrors && !CompilationInfo.isUtilCall)
			{
				return;
			}

			programAst.Accept(new InterfaceImplementVisitor(compilationInfo));
			if (compilationInfo.CompilationResult.ResultType == ResultType.BuildWithErrors && !CompilationInfo.isUtilCall)
			{
				return;
			}

			// The attribute-usage pass is last and is followed by no error check here; callers
			// read the result type.
			programAst.Accept(new AttribUsageVisitor(compilationInfo));
		}

		#endregion
	}
}
