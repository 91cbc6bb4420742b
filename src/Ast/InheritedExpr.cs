namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Expression node named by the visitors; the parser builds SimpleObjExpr in its place.
	/// </summary>
	public class InheritedExpr: Expr
	{
	}
}
