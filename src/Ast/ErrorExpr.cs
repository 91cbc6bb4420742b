/*
 * Error expression node carrying a string literal, which is set through its property.
 */
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ErrorExpr: Expr
	{
		StringLiter strLiter;

		public StringLiter StrLiter 
		{ 
			get { return strLiter; } 
			set { strLiter = value; }
		}
	}
}
