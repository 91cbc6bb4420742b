using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Summary description for AttrExpr.
	/// </summary>
	public class AttrExpr: Expr
	{
		AttribDecl attrib;


		public AttribDecl Attrib
		{
			get { return attrib; }
			set { attrib = value; }
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public AttrExpr(AttribDecl attr)
		{
			this.attrib = attr;
		}

	}
}
