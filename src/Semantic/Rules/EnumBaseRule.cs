/*
 * Accepts a type as an enum's base only when its descriptor is a system one whose CLR type is
 * among the eight integer types from SByteType to UlongType; a null node or compilationInfo throws
 * ArgumentNullException.
 */
using System;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Lexer;

namespace Dorlalix.Fore.Semantic.Rules
{
	public class EnumBaseRule: ISemanticRule<TypeDescriptor>
	{
		public bool ApplyRule(CompilationInfo compilationInfo, TypeDescriptor node)
		{
			if(node == null)
				throw new ArgumentNullException("node");
			if(compilationInfo == null)
				throw new ArgumentNullException("compilationInfo");

			if(node.IsSystem)
			{
				Type baseType = node.ClrType;
				if(baseType == TypeManager.SByteType || baseType == TypeManager.ByteType ||
					baseType == TypeManager.ShortType || baseType == TypeManager.UshortType ||
					baseType == TypeManager.IntType || baseType == TypeManager.UintType ||
					baseType == TypeManager.LongType || baseType == TypeManager.UlongType)
				{
					return true;
				}
			}

			// Any non-system descriptor or other CLR type is reported as WrongEnumBaseType and the
			// rule returns false.
			compilationInfo.AddErrorMessage("WrongEnumBaseType", node.Location, node);
			return false;
		}
	}
}
