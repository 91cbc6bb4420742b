using System;
using System.CodeDom.Compiler;
using System.Linq;
using Dorlalix.Fore.CodeGen;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Code generation through CodeDom: the analysed program becomes a CodeDom compile unit, which
	/// the C# provider compiles with the same configuration as the default phase.
	/// </summary>
	public partial class CodeDomPhase
	{
		public void DoPhase(CompilationInfo compilationInfo)
		{
			if (compilationInfo == null)
			{
				throw new ArgumentNullException("compilationInfo");
			}
			CompilationConfig config = compilationInfo.CompilationConfig;
			compilationInfo.DeferredSemantic.Do();

			CodeDomVisitor visitor = new CodeDomVisitor();
			visitor.Visit(compilationInfo.CompilationResult.ProgramAst);

			string target = config.Target.ToLowerInvariant();
			CompilerParameters parameters = new CompilerParameters();
			parameters.OutputAssembly = config.Outfile;
			parameters.GenerateExecutable = target != "library";
			parameters.IncludeDebugInformation = config.Debug;
			if (target == "winexe")
			{
				parameters.CompilerOptions = "/target:winexe";
			}
			if (!string.IsNullOrEmpty(config.EntryPoint))
			{
				parameters.CompilerOptions += " /main:" + (visitor.TypeNames.FirstOrDefault(name => string.Equals(name, config.EntryPoint, StringComparison.OrdinalIgnoreCase)) ?? config.EntryPoint);
			}
			parameters.ReferencedAssemblies.Add("System.dll");
			foreach (object reference in config.References)
			{
				parameters.ReferencedAssemblies.Add(reference.ToString());
			}
			foreach (IResStream resource in config.Resources)
			{
				parameters.EmbeddedResources.Add(resource.Name);
			}

			// A program that passed the semantic passes must compile: a provider error is an
			// internal fault.
			CompilerResults results = visitor.Provider.CompileAssemblyFromDom(parameters, visitor.Unit);
			if (results.Errors.HasErrors)
			{
				compilationInfo.AddErrorMessage("InternalCompilerError", compilationInfo.CompilationResult.ProgramAst.Location);
			}
		}
	}
}
