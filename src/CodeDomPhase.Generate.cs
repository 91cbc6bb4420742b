using System;

namespace Dorlalix.Fore
{
	/// <summary>
	/// Code generation through CodeDom; not built yet.
	/// </summary>
	public partial class CodeDomPhase
	{
		public void DoPhase(CompilationInfo compilationInfo)
		{
			throw new NotSupportedException("The CodeDom phase is not built yet.");
		}
	}
}
