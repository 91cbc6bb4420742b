/*
 * Holds a list of constructor descriptors as an expression node; the list starts empty and the
 * setter can replace it.
 */
using System.Xml.Serialization;
using System.Collections.Generic;

using Dorlalix.Fore.Ast.Visitors;


namespace Dorlalix.Fore.Ast
{
	public class CtorList: Expr
	{
		IList<ConstructorDescriptor> ctors = 
			new List<ConstructorDescriptor>();

		public IList<ConstructorDescriptor> Ctors
		{
			get { return ctors; }
			set { ctors = value; }
		}
	}
}
