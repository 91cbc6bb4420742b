/// <summary>Visitor pattern support</summary>
namespace Dorlalix.Fore.Ast.Visitors
{
	/// <summary>
	/// IVisitable is to be implemented by all classes 
	/// to accept visitors...
	/// </summary>
	public interface IVisitable
	{
		/// <summary>All concrete classes should accept visitors</summary>
		void Accept(IAstVisitor visitor);
	}//IVisitable

}//namespace
