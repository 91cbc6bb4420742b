/*
 * Abstract base for literal expression nodes, constructible only by subclasses.
 */
using System.Xml.Serialization;

namespace Dorlalix.Fore.Ast
{
	public abstract class LiteralExpr: Expr
	{

		/// <summary>
		/// Constructor
		/// </summary>
		protected LiteralExpr() : base() 
		{
		}
	}
}
