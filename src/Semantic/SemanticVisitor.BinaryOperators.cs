/*
 * Resolves a binary expression node during semantic analysis and picks how it will be represented
 * from its operand types. Both operands are resolved first, then checked: operands that are subs
 * or method groups are rejected. The node is then rewritten in one of several ways. Strings become
 * calls to string methods; As/Is become casts or type tests; numeric operands are promoted to a
 * common type, and decimal arithmetic becomes calls to decimal methods; constants are folded; bool
 * And/Or become Cand/Cor; other operators on system types are matched to operator methods found by
 * reflection. The outcome is passed back through LastResolvedExpr and the shared fields nextCall,
 * insideDotExpr, resolveExprMode and isLeftAssign, which are saved and restored around the operand
 * resolution.
 */
using System;
using System.Reflection;
using System.Reflection.Emit;

using Dorlalix.Fore;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.CodeGen;

namespace Dorlalix.Fore.Semantic
{
	public partial class SemanticVisitor : AbstractAstVisitor, IContextCloning
	{
		/// <summary>
		/// The caller reads the result from LastResolvedExpr. It holds a replacement expression (a
		/// literal, a cast or a static call), or the node itself when resolved ends up true. The
		/// bool And/Or/Xor path and the Cand/Cor path return early, changing the node in place
		/// without assigning LastResolvedExpr.
		/// </summary>
		public override void Visit(BinarExpr node)
		{
			// Cleared first so that a result left over from an earlier visit is not taken as the
			// result of this one.
			LastResolvedExpr = null;

			// A missing operand is reported at the other operand's location when that operand has
			// a real source line. A line of 0 means it has no position, so the whole node's
			// location is used instead.
			if(node.Left == null)
			{
				if(node.Right == null)
				{
					throw new ErrorMessageException("RValueRequired", node.Location, this.currentExprStmt);
				}

				if(node.Right.Location.Begin.Line == 0)
				{
					throw new ErrorMessageException("RValueRequired", node.Location, this.currentExprStmt);
				}

				throw new ErrorMessageException("RValueRequired", node.Right.Location, this.currentExprStmt);
			}

			if(node.Right == null)
			{
				if(node.Left == null)
				{
					throw new ErrorMessageException("RValueRequired", node.Location, this.currentExprStmt);
				}

				if(node.Left.Location.Begin.Line == 0)
				{
					throw new ErrorMessageException("RValueRequired", node.Location, this.currentExprStmt);
				}

				throw new ErrorMessageException("RValueRequired", node.Left.Location, this.currentExprStmt);
			}

			// nextCall is saved so that in utility-call mode it can be switched off while the
			// operands are resolved, then put back to its old value once they are.
			bool nextCall = this.nextCall;

			//Вызов процедур в утилитах (process()) запрещен.
			if(CompilationInfo.isUtilCall)
			{
				this.nextCall = false;
			}

			// Both operands are resolved in the caller's mode, so in Constant mode both sides must
			// themselves be constants.
			ExprResolveMode mode = this.resolveExprMode;
			bool insideDotExpr = this.insideDotExpr;
			// Each operand is resolved as a standalone expression, not as part of an enclosing
			// dotted access; the outer flag is restored straight after.
			this.insideDotExpr = false;

			node.Left = ResolveExprAs(node.Left, mode);
			node.Right = ResolveExprAs(node.Right, mode);
			this.insideDotExpr = insideDotExpr;

			// A property access on the left is resolved again as a read (Right mode), and the node
			// takes the expression that call leaves in LastResolvedExpr.
			PropertyAccessExpr pae = node.Left as PropertyAccessExpr;

			if(pae != null)
			{
				ResolvePropertyAccessExpr(pae, null, ExprResolveMode.Right);
				node.Left = LastResolvedExpr;
			}

			if(CompilationInfo.isUtilCall)
			{
				this.nextCall = nextCall;
			}

			// A sub has no value, so it cannot be an operand.
			if(IsSubCall(node.Left) || IsSubCall(node.Right))
			{
				throw new ErrorMessageException("SubUsedAsFunction", node.Location, this.currentExprStmt);
			}

			CheckIsType(node.Left);

			// For As and Is the right operand names a type, not a value, so the type check is
			// applied only to the left side.
			if(node.OP != BinarExpr.BinaryOper.As && node.OP != BinarExpr.BinaryOper.Is)
			{
				CheckIsType(node.Right);
			}

			// A constant operand takes its ConstantType as its descriptor, so the type tests below
			// see a concrete type.
			ConstAccessExpr ae = (node.Left as ConstAccessExpr);

			if(ae != null)
			{
				node.Left.Descriptor = node.Left.ConstantType;
			}

			ae = (node.Right as ConstAccessExpr);

			if(ae != null)
			{
				node.Right.Descriptor = node.Right.ConstantType;
			}

			if(node.Left is MethodGroup || node.Right is MethodGroup)
			{
				throw new ErrorMessageException("WrongMethodUsing", node.Location, this.currentExprStmt, node.Left.ToString());
			}

			// Comparing two enums is done on their int values: both sides are cast to int, so the
			// numeric path below handles them.
			if(node.Left.Descriptor.IsEnumType() && node.Right.Descriptor.IsEnumType())
			{
				if
				(
					node.OP == BinarExpr.BinaryOper.LT ||
					node.OP == BinarExpr.BinaryOper.GT ||
					node.OP == BinarExpr.BinaryOper.Lte ||
					node.OP == BinarExpr.BinaryOper.Gte ||
					node.OP == BinarExpr.BinaryOper.Equ ||
					node.OP == BinarExpr.BinaryOper.Neq
				)
				{
					node.Left = CastUtil.TryGetCast(TypeDescriptorManager.IntType, false, node.Left);
					node.Right = CastUtil.TryGetCast(TypeDescriptorManager.IntType, false, node.Right);
				}
			}

			// These are taken after the enum casts, so for an enum comparison they are already
			// int. Later numeric casts change node.Left/Right but not these two locals.
			TypeDescriptor ltd = node.Left.Descriptor;
			TypeDescriptor rtd = node.Right.Descriptor;

			// If either side is a string, only Plus, Equ, Neq, Is and As are allowed; any other
			// operator throws at the check below.
			if(ltd.IsClrType(TypeManager.StringType) || rtd.IsClrType(TypeManager.StringType))
			{
				if(node.OP == BinarExpr.BinaryOper.Plus)
				{
					// Folded at compile time with string.Concat on the constant values; for
					// example "a" + 1 gives the literal "a1".
					if(mode == ExprResolveMode.Constant)
					{
						LastResolvedExpr = new StringLiter(string.Concat(node.Left.ConstantValue, node.Right.ConstantValue));
						LastResolvedExpr.Location = node.Location;
	
						return;
					}

					// At run time the Concat(object, object) overload is called, so each operand
					// is first wrapped in a box cast to object.
					MethodInfo cmi = typeof(string).GetMethod("Concat", new Type[] { typeof(object), typeof(object) });

					StaticCallExpr sce =new StaticCallExpr
					(
						new TypeAccessExpr(TypeDescriptorManager.GetTypeDescriptor(typeof(string))),
						new MethodDescriptor(cmi, TypeDescriptorManager.GetTypeDescriptor(typeof(string))),
						new ExprCommaList
						(
							new Expr[]
							{
								CastUtil.TryGetBoxCast(ltd, TypeDescriptorManager.GetTypeDescriptor(typeof(object)), false, node.Left),
								CastUtil.TryGetBoxCast(rtd, TypeDescriptorManager.GetTypeDescriptor(typeof(object)), false, node.Right)
							}
						)
					);

					sce.Location = node.Location;

					LastResolvedExpr = sce;
					LastResolvedExpr.Location = node.Location;
					return;
				}
				else
				{
					//oper==
					if(ltd.IsClrType(TypeManager.StringType) && rtd.IsClrType(TypeManager.StringType))
					{
						// Two strings compared with Equ/Neq become calls to string's
						// op_Equality/op_Inequality, or a BoolLiter in Constant mode.
						if(node.OP == BinarExpr.BinaryOper.Equ || node.OP == BinarExpr.BinaryOper.Neq)
						{
							if(mode == ExprResolveMode.Constant)
							{
								bool boolValue;

								if(node.OP == BinarExpr.BinaryOper.Equ)
								{
									boolValue = ((string)node.Left.ConstantValue) == ((string)node.Right.ConstantValue);
								}
								else
								{
									boolValue = ((string)node.Left.ConstantValue) != ((string)node.Right.ConstantValue);
								}

								this.LastResolvedExpr = new BoolLiter(boolValue);

								return;
							}

							MethodDescriptor equMethod = new MethodDescriptor(typeof(string).GetMethod("op_Equality", new Type[] { typeof(string), typeof(string) }), TypeDescriptorManager.GetTypeDescriptor(typeof(string)));
							MethodDescriptor inequMethod = new MethodDescriptor(TypeManager.StringType.GetMethod("op_Inequality", new Type[] { TypeManager.StringType, TypeManager.StringType }), TypeDescriptorManager.GetTypeDescriptor(typeof(string)));

							LastResolvedExpr = new StaticCallExpr
								(
									new TypeAccessExpr(TypeDescriptorManager.GetTypeDescriptor(typeof(string))),
									node.OP == BinarExpr.BinaryOper.Equ ? equMethod : inequMethod,
									new ExprCommaList(new Expr[] { node.Left, node.Right })
								);

							LastResolvedExpr.Location = node.Location;
							return;
						}
					}

					// A string compared with Equ/Neq against a non-string, or used with Is/As,
					// falls through to the general handling below.
					if(node.OP != BinarExpr.BinaryOper.Is && node.OP != BinarExpr.BinaryOper.As && node.OP != BinarExpr.BinaryOper.Equ && node.OP != BinarExpr.BinaryOper.Neq)
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}
				}
			}

			// When true, the node stays a BinarExpr and is returned as itself at the end; when
			// false, an operator method is looked up instead.
			bool resolved = false;

			// For As, an allowed cast is tried first. Failing that, a runtime castclass is emitted
			// when an interface meets a non-final type. A struct source is boxed first; a struct
			// target goes through unbox first.
			if(node.OP == BinarExpr.BinaryOper.As)
			{
				CheckIsType(node.Left);

				TypeAccessExpr toType = node.Right as TypeAccessExpr;
				if(toType == null)
				{
					throw new ErrorMessageException("iSaSoperationNotLegal", node.Location, currentExprStmt);
				}
				// isLeftAssign is cleared when the cast target is a struct.
				if(isLeftAssign && toType.Descriptor.IsStruct)
				{
					isLeftAssign = false;
				}

				if(CheckCastAvailable(node.Left, toType.Descriptor, false, node.Location, false))
				{
					this.LastResolvedExpr = CastUtil.TryGetCast(toType.Descriptor, false, node.Left);
					this.LastResolvedExpr.Descriptor = toType.Descriptor;
					return;
				}

				if(toType.Descriptor.IsInterfaceType() && !node.Left.Descriptor.IsFinal() || !toType.Descriptor.IsFinal() && node.Left.Descriptor.IsInterfaceType())
				{
					if(node.Left.Descriptor.IsStruct)
					{
						this.LastResolvedExpr = new TypeCast(OpCodes.Box, node.Left.Descriptor, toType.Descriptor, node.Left);
						this.LastResolvedExpr = new TypeCast(OpCodes.Castclass, this.LastResolvedExpr.Descriptor, toType.Descriptor, this.LastResolvedExpr);
					}
					else if(node.Right.Descriptor.IsStruct)
					{
						this.LastResolvedExpr = new TypeCast(OpCodes.Unbox, node.Right.Descriptor, toType.Descriptor, node.Left);
						this.LastResolvedExpr = new TypeCast(OpCodes.Castclass, this.LastResolvedExpr.Descriptor, toType.Descriptor, this.LastResolvedExpr);
					}
					else
					{
						this.LastResolvedExpr = new TypeCast(OpCodes.Castclass, node.Left.Descriptor, toType.Descriptor, node.Left);
					}
					return;
				}

				// None of the cast routes apply, so the conversion is rejected.
				throw new ErrorMessageException("CastUnavailable", node.Location, this.currentExprStmt, node.Left.Descriptor.Name.ToString(), toType.Descriptor.Name.ToString());
			}
			else if(node.OP == BinarExpr.BinaryOper.Is)
			{
				CheckIsType(node.Left);

				// Boxing to object lets the type test also work when the left side is a value
				// type.
				node.Left = CastUtil.TryGetBoxCast(node.Left.Descriptor, TypeDescriptorManager.ObjectType, true, node.Left);

				TypeAccessExpr toType = node.Right as TypeAccessExpr;
				if(toType == null)
				{
					throw new ErrorMessageException("iSaSoperationNotLegal", node.Location, currentExprStmt);
				}

				// No rewrite is needed for Is; cmpBops below gives it a bool result.
				resolved = true;
			}

			// These include comparisons and logical operators, so they too go through numeric
			// promotion when both sides are numeric.
			BinarExpr.BinaryOper[] arithmBops = new BinarExpr.BinaryOper[]
			{
				BinarExpr.BinaryOper.Plus,
				BinarExpr.BinaryOper.Mul,
				BinarExpr.BinaryOper.Div,
				BinarExpr.BinaryOper.Minus,
				BinarExpr.BinaryOper.IDiv,
				BinarExpr.BinaryOper.IMod,
				BinarExpr.BinaryOper.Equ,
				BinarExpr.BinaryOper.Neq,
				BinarExpr.BinaryOper.GT,
				BinarExpr.BinaryOper.LT,
				BinarExpr.BinaryOper.Gte,
				BinarExpr.BinaryOper.Lte,
				BinarExpr.BinaryOper.Or,
				BinarExpr.BinaryOper.And,
				BinarExpr.BinaryOper.Xor
			};

			if(Array.IndexOf(arithmBops, node.OP) != -1 && ltd.IsNumericType && rtd.IsNumericType)
			{
				// The first type on this list that appears on either side is used for both sides.
				// For example, int / double casts both to double.
				if(node.OP == BinarExpr.BinaryOper.Div)
				{
					Type[] tps = new Type[] { TypeManager.DecimalType, TypeManager.DoubleType, TypeManager.FloatType };

					for(int i = 0; i < tps.Length; i++)
					{
						if(ltd.IsClrType(tps[i]) || rtd.IsClrType(tps[i]))
						{
							resolved = TryNumericCast(node, TypeDescriptorManager.GetTypeDescriptor(tps[i]));
							break;
						}
					}

					// After promotion a decimal left side means decimal division. It becomes a
					// call to the decimal method that binaryOperatorMap gives for the operator.
					if(node.Left.Descriptor.IsClrType(typeof(decimal)))
					{

						string meth;
						if(binaryOperatorMap.TryGetValue(node.OP, out meth))
						{
							MethodInfo mi = typeof(decimal).GetMethod(meth);

							LastResolvedExpr = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DecimalType),
									new MethodDescriptor(mi, TypeDescriptorManager.DecimalType),
										new ExprCommaList(new Expr[] { node.Left, node.Right }));

							LastResolvedExpr.Location = node.Location;
							return;
						}
						else
						{
							throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
						}
					}

					if(!resolved)
					{
						// With no decimal, double or float present, division is done as FloatType.
						// For example, 7 / 2 has both sides cast to FloatType, not divided as
						// integers.
						resolved = TryNumericCast(node, TypeDescriptorManager.FloatType);
					}

					if(!resolved)
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}
				}
				else
				{
					// IDiv and IMod pass the divisor to IsZero before any promotion.
					if(node.OP == BinarExpr.BinaryOper.IDiv || node.OP == BinarExpr.BinaryOper.IMod)
					{
						IsZero(node.Right);
					}

					if(node.OP == BinarExpr.BinaryOper.And || node.OP == BinarExpr.BinaryOper.Or || node.OP == BinarExpr.BinaryOper.Xor)
					{
						// And/Or/Xor between non-bool numerics are bitwise, so a float on either
						// side is rejected; for example 1.5 And 2 throws.
						if(!node.Left.Descriptor.IsClrType(TypeManager.BoolType) && !node.Right.Descriptor.IsClrType(TypeManager.BoolType))
						{
						    if(node.Left.Descriptor.IsFloatType || node.Right.Descriptor.IsFloatType)
						    {
							    throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
						    }
					    }
				    }

					// Again the first type found on either side wins, in this order. For example,
					// long + double is promoted to double, not long.
					Type[] tps = new Type[] { typeof(decimal), typeof(double), typeof(float), typeof(UInt64), typeof(Int64) };

					for(int i = 0; i < tps.Length; i++)
					{
						if(ltd.IsClrType(tps[i]) || rtd.IsClrType(tps[i]))
						{
							resolved = TryNumericCast(node, TypeDescriptorManager.GetTypeDescriptor(tps[i]));
							break;
						}
					}

					if(node.Left.Descriptor.IsClrType(typeof(decimal)))
					{
						string meth;
						if(binaryOperatorMap.TryGetValue(node.OP, out meth))
						{
							MethodInfo mi = typeof(decimal).GetMethod(meth);

							LastResolvedExpr = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DecimalType),
								new MethodDescriptor(mi, TypeDescriptorManager.DecimalType),
								new ExprCommaList(new Expr[] { node.Left, node.Right }));

							LastResolvedExpr.Location = node.Location;
							return;
						}
						else
						{
							throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
						}
					}

					if(!resolved)
					{
						// A uint mixed with a long goes to Int64; otherwise a uint on either side
						// goes to UInt32; everything else is widened to int. For example, byte +
						// short becomes int + int.
						if (IsUintToLong(ltd, rtd) || IsUintToLong(rtd, ltd))
						{
							resolved = TryNumericCast(node, TypeDescriptorManager.GetTypeDescriptor(typeof(Int64)));
						}
					}

					TypeDescriptor uint32Descriptor = TypeDescriptorManager.GetTypeDescriptor(typeof(UInt32));

					if(!resolved)
					{
						if(ltd == uint32Descriptor || rtd == uint32Descriptor)
						{
							resolved = TryNumericCast(node, uint32Descriptor);
						}
					}

					if(!resolved)
					{
						resolved = TryNumericCast(node, TypeDescriptorManager.IntType);
					}

					// After promotion both sides must share one descriptor, or the combination is
					// not legal.
					if(!node.Left.Descriptor.Equals(node.Right.Descriptor))
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}
				}

				//Ищем константные выражения
				if(mode == ExprResolveMode.Constant || (node.Left.ConstantValue != null && node.Right.ConstantValue != null))
				{
					// Folding happens in Constant mode, or whenever both operands already carry
					// constant values; for example 2 + 3 becomes a single constant.
					this.LastResolvedExpr = ConstantUtil.DoBinaryOp(node.OP, node.Left.ConstantValue, node.Right.ConstantValue);
					this.LastResolvedExpr.Location = node.Location;

					return;
				}
			}

			if (node.OP == BinarExpr.BinaryOper.And || node.OP == BinarExpr.BinaryOper.Or || node.OP == BinarExpr.BinaryOper.Xor)
			{
				if (node.Left.Descriptor.IsEnumType() || node.Right.Descriptor.IsEnumType())
				{
					TypeDescriptor ltemp = node.Left.Descriptor;
					TypeDescriptor rtemp = node.Right.Descriptor;
					// Bitwise operators on enums are allowed when either side is an internal enum
					// whose first member's constant is not a float, or when both are the same
					// system enum.
					if(ltemp.IsInternal && !(ltemp.ForeType as EnumDecl).Members[0].ConstExpr.Descriptor.IsFloatType || rtemp.IsInternal && !(rtemp.ForeType as EnumDecl).Members[0].ConstExpr.Descriptor.IsFloatType)
					{
						resolved = true;
					}
					else if (ltemp.IsSystem && rtemp.IsSystem && ltemp == rtemp)
					{
						resolved = true;
					}
					else
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}
				}
			}

			if(node.OP == BinarExpr.BinaryOper.Equ || node.OP == BinarExpr.BinaryOper.Neq)
			{
				MethodInfo equMeth = null;

				string opName;
				// Only system types are searched for an equality operator method, through the name
				// from binaryOperatorMap.
				if(node.Left.Descriptor.IsSystem && binaryOperatorMap.TryGetValue(node.OP, out opName))
				{
					equMeth = node.Left.Descriptor.ClrType.GetMethod(opName);
				}

				// This is rejected when a struct is involved, the left is a system type and it has
				// no operator method. It is also rejected when neither side can be cast implicitly
				// to the other.
				if((node.Left.Descriptor.IsStruct || node.Right.Descriptor.IsStruct) && (equMeth == null && node.Left.Descriptor.IsSystem) ||
					!CastUtil.IsCastAvailable(node.Left.Descriptor, node.Right.Descriptor, true) &&
					!CastUtil.IsCastAvailable(node.Right.Descriptor, node.Left.Descriptor, true))
				{
					throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
				}

				if(equMeth == null)
				{
					// With no operator method, a value type compared with object is boxed so both
					// sides are references.
					if(ltd.IsValueType() && rtd.IsObject() || rtd.IsValueType() && ltd.IsObject())
					{
						if(ltd.IsValueType())
						{
							node.Left = CastUtil.TryGetBoxCast(ltd, rtd, true, node.Left);
						}
						else
						{
							node.Right = CastUtil.TryGetBoxCast(rtd, ltd, true, node.Right);
						}
					}
				}

				resolved = true;
			}

			if(node.OP == BinarExpr.BinaryOper.And || node.OP == BinarExpr.BinaryOper.Or || node.OP == BinarExpr.BinaryOper.Xor)
			{
				// If one side is bool, both must be bool; mixing bool with a number throws.
				if(node.Left.Descriptor.IsClrType(TypeManager.BoolType) || node.Right.Descriptor.IsClrType(TypeManager.BoolType))
				{
					if(!node.Left.Descriptor.IsClrType(TypeManager.BoolType) || !node.Right.Descriptor.IsClrType(TypeManager.BoolType))
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}

					if(mode == ExprResolveMode.Constant)
					{
						bool leftValue = (bool)node.Left.ConstantValue;
						bool rightValue = (bool)node.Right.ConstantValue;

						switch(node.OP)
						{
							case BinarExpr.BinaryOper.And:
								this.LastResolvedExpr = new BoolLiter(leftValue == false ? false : rightValue);
								break;
							case BinarExpr.BinaryOper.Or:
								this.LastResolvedExpr = new BoolLiter(leftValue == true ? true : rightValue);
								break;
							case BinarExpr.BinaryOper.Xor:
								// Xor is true exactly when the two values differ: true Xor false
								// gives true, true Xor true gives false.
								this.LastResolvedExpr = new BoolLiter((leftValue == false && rightValue != false) || (leftValue != false && rightValue == false));
								break;
						}

						this.LastResolvedExpr.Location = node.Location;

						return;
					}

					// With a bool left side, And and Or are turned into Cand and Cor. The node is
					// then returned in place with a bool descriptor.
					if(node.OP == BinarExpr.BinaryOper.And && node.Left.Descriptor == TypeDescriptorManager.BoolType)
					{
						node.OP = BinarExpr.BinaryOper.Cand;
					}

					if(node.OP == BinarExpr.BinaryOper.Or && node.Left.Descriptor == TypeDescriptorManager.BoolType)
					{
						node.OP = BinarExpr.BinaryOper.Cor;
					}

					node.Descriptor = TypeDescriptorManager.BoolType;

					return;
				}
			}

			// Operators in this list give a bool result; any other operator takes the left
			// operand's type.
			BinarExpr.BinaryOper[] cmpBops = new BinarExpr.BinaryOper[]
			{
				BinarExpr.BinaryOper.Equ,
				BinarExpr.BinaryOper.Neq,
				BinarExpr.BinaryOper.GT,
				BinarExpr.BinaryOper.LT,
				BinarExpr.BinaryOper.Gte,
				BinarExpr.BinaryOper.Lte,
				BinarExpr.BinaryOper.Is
			};

			// A char or bool left side that casts to the right side, or a char right side that
			// casts to the left, is kept as a plain node when the operator has an entry in
			// binaryOperatorMap.
			if
			(
				(node.Left.Descriptor == TypeDescriptorManager.GetTypeDescriptor(typeof(Char)) || node.Left.Descriptor == TypeDescriptorManager.GetTypeDescriptor(typeof(Boolean))) &&
				CastUtil.IsCastAvailable(node.Left.Descriptor, node.Right.Descriptor, true) ||

				node.Right.Descriptor == TypeDescriptorManager.GetTypeDescriptor(typeof(Char)) &&
				CastUtil.IsCastAvailable(node.Right.Descriptor, node.Left.Descriptor, true)
			)
			{
				string opName;
				if(binaryOperatorMap.TryGetValue(node.OP, out opName))
				{
					resolved = true;
				}
			}

			if(Array.IndexOf(cmpBops, node.OP) != -1)
			{
				node.Descriptor = TypeDescriptorManager.BoolType;
			}
			else
			{
				node.Descriptor = node.Left.Descriptor;
			}

			// Cand/Cor operators need only the descriptor set above.
			if(node.OP == BinarExpr.BinaryOper.Cand || node.OP == BinarExpr.BinaryOper.Cor)
			{
				return;
			}

			// What is still unresolved is only legal on a system type that has a matching operator
			// method; anything else throws.
			if(!resolved)
			{
				if(node.Left.Descriptor.IsSystem)
				{
					string opName;
					if(binaryOperatorMap.TryGetValue(node.OP, out opName))
					{
						MethodInfo op = null;

						// A one-parameter method matches on the left type. A two-parameter method
						// matches on the two operand types in either order. When several match,
						// the last one found is used.
						MethodInfo[] opFinds = node.Left.Descriptor.ClrType.GetMethods();

						foreach(MethodInfo m in opFinds)
						{
							if(m.Name == opName)
							{
								ParameterInfo[] parInfo = m.GetParameters();

								if(parInfo.Length == 1)
								{
									if(parInfo[0].ParameterType == node.Left.Descriptor.ClrType)
									{
										op = m;
									}
								}
								else if(parInfo.Length == 2)
								{
									if(parInfo[0].ParameterType == node.Left.Descriptor.ClrType && parInfo[1].ParameterType == node.Right.Descriptor.ClrType ||
										parInfo[1].ParameterType == node.Left.Descriptor.ClrType && parInfo[0].ParameterType == node.Right.Descriptor.ClrType)
									{
										op = m;
									}
								}
							}
						}

						if(op == null)
						{
							throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
						}

						// The operator becomes a static call on the left type with both operands
						// as arguments.
						this.LastResolvedExpr = new StaticCallExpr(new TypeAccessExpr(node.Left.Descriptor),
							new MethodDescriptor(op, node.Left.Descriptor),
							new ExprCommaList(new Expr[] { node.Left, node.Right }));

						this.LastResolvedExpr.Location = node.Location;
					}
					else
					{
						throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
					}
				}
				else
				{
					throw new ErrorMessageException("operationNotLegal", node.Location, currentExprStmt, BinarExpr.BinaryOperName(node.OP), node.Left.Descriptor.ToString(), node.Right.Descriptor.ToString());
				}
			}

			// Every route that accepted the node without rewriting it gives the node itself as the
			// result.
			if(resolved == true)
			{
				this.LastResolvedExpr = node;
			}
		}
	}
}
