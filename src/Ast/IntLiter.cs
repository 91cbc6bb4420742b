/*
 * Integer literal node whose value is held as an object and whose Descriptor is the literal's
 * constant type.
 */
using System;
using System.Xml.Serialization;

using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	public class IntLiter: LiteralExpr
	{
		public override void AcceptVisitor( IAstVisitor visitor )
		{
			if ( visitor == null )
			{
				throw new ArgumentNullException("visitor");
			}
			visitor.Visit(this);
		}


		/// <summary>
		/// Constructor
		/// </summary>
		public IntLiter(object val) : base()
		{
			this.ConstantValue = val;
			this.Descriptor = this.ConstantType;
		}

		public bool IsI4()
		{
			// True only when the constant type is int, uint, sbyte, byte, short or ushort; any
			// other constant type yields false.
			return ConstantType.IsClrType( TypeManager.IntType ) 
				|| ConstantType.IsClrType( TypeManager.UintType ) 

				|| ConstantType.IsClrType( TypeManager.SByteType )
				|| ConstantType.IsClrType( TypeManager.ByteType )

				|| ConstantType.IsClrType( TypeManager.ShortType )
				|| ConstantType.IsClrType( TypeManager.UshortType );
		}
	}
}
