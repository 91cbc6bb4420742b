/*
 * Represents a read of a method parameter. The descriptor is required, but unlike the local and
 * constant forms, Descriptor is not set from it here.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class ParamAccessExpr: Expr
	{
		ParamDescriptor paramDescriptor;

		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}

			visitor.Visit(this);
		}

		public ParamDescriptor ParamDescriptor
		{
			get { return paramDescriptor; }
			set { paramDescriptor = value; }
		}

		public ParamAccessExpr(ParamDescriptor localDescriptor)
		{
			if ( localDescriptor == null )
			{
				throw new ArgumentNullException("localDescriptor");
			}
			this.ParamDescriptor = localDescriptor; 
		}
	}
}
