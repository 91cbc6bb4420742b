/*
 * Collects cast checks found during semantic analysis and runs them later as a batch through Do,
 * with Clear resetting the list. Each check reports an error only when an implicit cast fails but
 * an explicit one would succeed.
 */
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.CodeGen;
using System.Collections.Generic;

namespace Dorlalix.Fore.Semantic
{
	internal class DeferredCheckItem
	{
		public FileRange location;
		public Node curStatement;
		public virtual void Do()
		{
		}
	}
	
	internal class DeferredTypeCheckItem : DeferredCheckItem
	{
		public Expr fromExpr;
		public TypeDescriptor to;
		public bool isImplicit;
		
		public override void Do()
		{
			bool ica = CastUtil.IsCastAvailable(fromExpr, to, isImplicit);
			// A failed explicit request, or an implicit one with no explicit route, throws nothing
			// here.
			if (!ica && this.isImplicit && CastUtil.IsCastAvailable(fromExpr, to, false))
				throw new ErrorMessageException ("ExplicitCastAvailable", location, curStatement, new string[]{fromExpr.Descriptor.ToString(), to.Name.ToString()});
		}
	}
	
	public class DeferredSemantic
	{
		
		private List<DeferredTypeCheckItem> TypeChecks = new List<DeferredTypeCheckItem>();
		
		public void Clear()
		{
			this.TypeChecks.Clear();
		}
		
		public void AddCheck(FileRange location, Node curStatement, Expr fromExpr, TypeDescriptor to, bool isImplicit)
		{
			DeferredTypeCheckItem ti = new DeferredTypeCheckItem();
			ti.location = location;
			ti.curStatement = curStatement;
			ti.fromExpr = fromExpr;
			ti.to = to;
			ti.isImplicit = isImplicit;
			this.TypeChecks.Add(ti);
		}
		
		public void Do()
		{
			// Runs in insertion order; the first failing check throws and stops the rest.
			foreach (DeferredCheckItem item in this.TypeChecks)
				item.Do();
		}
	}
}
