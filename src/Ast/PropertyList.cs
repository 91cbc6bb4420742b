/*
 * Holds a list of property descriptors as an expression node; the list starts empty and the setter
 * can replace it.
 */
using System.ComponentModel;
using System.Xml.Serialization;
using System.Collections.Generic;

using Dorlalix.Fore.Ast.Visitors;


namespace Dorlalix.Fore.Ast
{
	public class PropertyList: Expr
	{
		IList<PropertyDescriptor> prop = 
			new List<PropertyDescriptor>();

		public IList<PropertyDescriptor> Prop
		{
			get { return prop; }
			set { prop = value; }
		}
	}
}
