using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore.CodeGen
{
	/// <summary>
    /// Обслуживание неявных и явных приведений типов
	/// </summary>
	internal static class CastUtil
	{
        /// <summary>
        /// Class for dummy casting expr user for getting cast info.
        /// </summary>
        private class DummyCastExpr : Expr
        {
            public DummyCastExpr(TypeDescriptor td)
            {
                Descriptor = td;
            }
        }

        /// <summary>
        /// Lookup from a source CLR type to the numeric types it widens to implicitly. A type with
        /// no key, such as double or decimal, has no implicit numeric widening here.
        /// </summary>
        static Dictionary<Type, Type[]> implicitNumericConverionMap = initImplicitNumericConvertionMap();

        /// <summary>
        /// Init convertion map for implicit cast (in original language).
        /// </summary>
        /// <returns>Table for implicit cast.</returns>
		private static Dictionary<Type, Type[]> initImplicitNumericConvertionMap()
		{
			Dictionary<Type, Type[]> registry = new Dictionary<Type, Type[]>();

			registry[TypeManager.SByteType] = new Type[] { TypeManager.ShortType , TypeManager.IntType,  TypeManager.LongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.ByteType] = new Type[] { TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType , TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.ShortType] = new Type[] { TypeManager.IntType, TypeManager.LongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.UshortType] = new Type[] { TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.IntType] = new Type[] { TypeManager.LongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.UintType] = new Type[] { TypeManager.LongType, TypeManager.UlongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.LongType] = new Type[] { TypeManager.FloatType, TypeManager.DoubleType ,TypeManager.DecimalType};
			registry[TypeManager.CharType] = new Type[] { TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType, TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			registry[TypeManager.FloatType] = new Type[] { TypeManager.DoubleType};
			registry[TypeManager.UlongType] = new Type[] { TypeManager.FloatType, TypeManager.DoubleType, TypeManager.DecimalType};
			
			return registry;
		}

        /// <summary>
        /// Lookup from a source CLR type to the narrowing numeric targets that need an explicit
        /// cast. It lists only the extra targets, so an explicit check must also consult the
        /// implicit map.
        /// </summary>
        static Dictionary<Type, Type[]> explicitNumericConverionMap = initExplicitNumericConvertionMap();

        /// <summary>
        /// Init convertion map for explicit cast (in original language).
        /// </summary>
        /// <returns>Table for explicit cast.</returns>
        private static Dictionary<Type, Type[]> initExplicitNumericConvertionMap()
		{
			Dictionary<Type, Type[]> registry = new Dictionary<Type, Type[]>();

			registry[TypeManager.SByteType] = new Type[] { TypeManager.ByteType, TypeManager.UshortType, TypeManager.UintType, TypeManager.UlongType, TypeManager.CharType };
			registry[TypeManager.ByteType] = new Type[] { TypeManager.SByteType, TypeManager.CharType };
			registry[TypeManager.ShortType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.UshortType, TypeManager.UintType, TypeManager.UlongType, TypeManager.CharType };
			registry[TypeManager.UshortType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.CharType };
			registry[TypeManager.IntType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.UintType, TypeManager.UlongType, TypeManager.CharType };
			registry[TypeManager.UintType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.CharType };
			registry[TypeManager.LongType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.UlongType, TypeManager.CharType };
			registry[TypeManager.UlongType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.CharType };
			registry[TypeManager.CharType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType };
			registry[TypeManager.FloatType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType, TypeManager.CharType, TypeManager.DecimalType };
			registry[TypeManager.DoubleType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType, TypeManager.CharType, TypeManager.FloatType, TypeManager.DecimalType };
			registry[TypeManager.DecimalType] = new Type[] { TypeManager.SByteType, TypeManager.ByteType, TypeManager.ShortType, TypeManager.UshortType, TypeManager.IntType, TypeManager.UintType, TypeManager.LongType, TypeManager.UlongType, TypeManager.CharType, TypeManager.FloatType, TypeManager.DoubleType };
			
			return registry;
		}

        /// <summary>
        /// Checks if numeric cast operator must be used or not.
        /// </summary>
        /// <param name="fromExpr">Expression to cast.</param>
        /// <param name="to">Destination type.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast is numeric.</returns>
		public static bool IsNumericCastAvailable(Expr fromExpr, Type to, bool isImplicit)
		{
			Type from = fromExpr.Descriptor.ClrType;

            // An int or long literal may narrow implicitly when its value fits the target, so the
            // literal 200 can go to byte but 300 cannot. This runs before the map lookup because
            // the maps alone would refuse int to byte.
            if (fromExpr.ConstantValue != null)
            {
                if (fromExpr.ConstantValue.GetType() == TypeManager.IntType || fromExpr.ConstantValue.GetType() == TypeManager.LongType)
                {
                    if (IsConstantCastAvailable(fromExpr.ConstantValue, to))
                    {
                        return true;
                    }
                }
            }

			if (implicitNumericConverionMap.ContainsKey(from))
			{
				Type[] ar = implicitNumericConverionMap[from];
				if (Array.IndexOf(ar, to) != -1)
				{
					return true;
				}
				// An explicit cast accepts the implicit targets too, so the explicit list is
				// checked only after the implicit one fails. Every key in the implicit map is also
				// a key in the explicit map, so this index does not throw.
				if (!isImplicit)
				{
					ar = explicitNumericConverionMap[from];
					if (Array.IndexOf(ar, to) != -1)
					{
						return true;
					}
				}
			}
			else if (explicitNumericConverionMap.ContainsKey(from))
			{
				if (!isImplicit)
				{
					Type[] ar = explicitNumericConverionMap[from];
					if (Array.IndexOf(ar, to) != -1)
					{
						return true;
					}
				}
			}
			else return false;
			return false;
		}

        /// <summary>
        /// Checks if constant value can be cast to the specified type or not.
        /// </summary>
        /// <param name="value">Constant value to be cast.</param>
        /// <param name="type">Destination type.</param>
        /// <returns>Truth if cast is supported.</returns>
        private static bool IsConstantCastAvailable(Object value, Type type)
        {
            // A long literal is accepted only for ulong, and only when it is strictly positive. A
            // zero long is therefore refused by this check.
            if (value.GetType() == TypeManager.LongType && (long)value > 0 && type == TypeManager.UlongType)
            {
                return true;
            }
            if (value.GetType() == TypeManager.IntType)
            {
                int tmpInt = (int)value;
                if (type == TypeManager.SByteType && tmpInt >= -128 && tmpInt <= 127)
                {
                    return true;
                }
                if (type == TypeManager.ByteType && tmpInt >= 0 && tmpInt <= 255)
                {
                    return true;
                }
                if (type == TypeManager.ShortType && tmpInt >= -32768 && tmpInt <= 32767)
                {
                    return true;
                }
                if (type == TypeManager.UshortType && tmpInt >= 0 && tmpInt <= 65535)
                {
                    return true;
                }
                // There is no upper bound for uint and ulong because any non-negative int fits in
                // both.
                if (type == TypeManager.UintType && tmpInt >= 0)
                {
                    return true;
                }
                if (type == TypeManager.UlongType && tmpInt >= 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tries to get numeric type for cast.
        /// </summary>
        /// <param name="to">Type to cast.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetNumericCast(Type to, bool isImplicit, Expr e)
		{
			Type from = e.Descriptor.ClrType;
			if (IsNumericCastAvailable(e, to, isImplicit))
			{
                // The constant value is converted at compile time and the descriptor is refreshed,
                // so no conversion code is emitted. The expression object itself is changed and
                // returned, not a copy.
                if (e.ConstantValue != null)
                {
                    if (e.ConstantValue.GetType() == TypeManager.IntType || e.ConstantValue.GetType() == TypeManager.LongType)
                    {
                        if (IsConstantCastAvailable(e.ConstantValue, to))
                        {
                            e.ConstantValue = Convert.ChangeType(e.ConstantValue, to);
                            e.Descriptor = e.ConstantType;
                            return e;
                        }
                    }
                }

				// Decimal is not a primitive for IL conversion opcodes. Conversions to it go
				// through a decimal constructor, and conversions from it go through op_Explicit.
				// Every other pair uses an opcode conversion.
				if (to == TypeManager.DecimalType)
				{
					return TryGetToDecimalCast(from, e);
				}
				else if (from == TypeManager.DecimalType)
				{
					return TryGetFromDecimalCast(to, e);
				}
				else
				{
					return new OPCodeCast( from, to, e);
				}
			}
			else return null;
		}

        /// <summary>
        /// Tries to get cast expression to decimal type.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		private static Expr TryGetToDecimalCast(Type from, Expr e)
		{
			ConstructorInfo[] constructors = typeof(decimal).GetConstructors();
			ConstructorInfo nn = null;
			TypeDescriptor nnType = null;
			for (int i = 0; i < constructors.Length; i++)
			{
				// This reads parameter [0] before checking the parameter count, so it assumes
				// every public decimal constructor has at least one parameter.
				TypeDescriptor cons = TypeDescriptorManager.GetTypeDescriptor(constructors[i].GetParameters()[0].ParameterType);

                // Only single-argument constructors whose parameter type the source converts to
                // implicitly are candidates. BetterCast picks the closest one. For example, from
                // int both int and long qualify, and int wins.
                if (constructors[i].GetParameters().Length == 1 && CastUtil.IsCastAvailable(TypeDescriptorManager.GetTypeDescriptor(from), cons, true))
				{
					ConstructorInfo c = constructors[i];
					if (nn == null)
					{
						nn = c;
						nnType = cons;
					}
					else
					{
						if (CastUtil.BetterCast(TypeDescriptorManager.GetTypeDescriptor(from), cons, nnType) == cons)
						{
							nn = c;
							nnType = cons;
						}
					}
				}
			}

			if (nn != null)
			{
				// The argument is first converted implicitly to the chosen constructor's parameter
				// type, and the constructor call wraps that result.
				return new ToDecimalCast(nn, (CastUtil.TryGetCast(TypeDescriptorManager.GetTypeDescriptor(nn.GetParameters()[0].ParameterType), true, e)));
			}

			return null;
		}

        /// <summary>
        /// Tries to get cast expression from decimal type.
        /// </summary>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		private static Expr TryGetFromDecimalCast(Type to, Expr e)
		{
			MethodInfo[] opr = TypeManager.DecimalType.GetMethods(BindingFlags.Public | BindingFlags.Static);
			foreach (MethodInfo mi in opr)
			{
				// The first public static op_Explicit on decimal with the matching return type is
				// used. When none matches, null is returned and the caller gets no conversion.
				if (mi.Name == "op_Explicit" && mi.ReturnType == to)
				{

					StaticCallExpr staticCall = new StaticCallExpr(new TypeAccessExpr(TypeDescriptorManager.DecimalType), new MethodDescriptor(mi, TypeDescriptorManager.DecimalType), new ExprCommaList(new Expr[] { e }));

                    staticCall.Location = e.Location;
                    return staticCall;
				}
			}
			return null;
		}

        /// <summary>
        /// Checks if class cast operator must be used or not.
        /// </summary>
        /// <param name="fromEpxr">Expression to cast.</param>
        /// <param name="to">Destination type.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast is for classes.</returns>
		public static bool IsClassCastAvailable(Expr fromEpxr, TypeDescriptor to, bool isImplicit)
		{
			// The null literal converts to any reference type, in either direction, before its
			// descriptor is looked at.
			if (fromEpxr is NullExpr && !to.IsValueType()) return true;

			TypeDescriptor from = fromEpxr.Descriptor;
			if (from.IsValueType() || to.IsValueType()) return false;

			if (isImplicit)
			{
				if (from.HasParentOrInterface(to))
				{
					return true;
				}
			}
			else
			{
				// An explicit class cast allows both upcasts and downcasts. A downcast is checked
				// at run time through castclass.
				if (from.HasParentOrInterface(to) || to.HasParentOrInterface(from))
				{
					return true;
				}
			}
			return false;
		}

        /// <summary>
        /// Tries to get cast expression for classes.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetClassCast(TypeDescriptor from, TypeDescriptor to, bool isImplicit, Expr e)
		{
			if (IsClassCastAvailable(e, to, isImplicit))
			{
				// An upcast needs no IL, so EmptyCast only re-types the expression.
				if (isImplicit)
				{
					return new EmptyCast(e);
				}
				return new TypeCast(OpCodes.Castclass, from, to, e);
			}
			return null;
		}

        /// <summary>
        /// Tries to get cast expression for arrays.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetArrayCast(TypeDescriptor from, TypeDescriptor to, Expr e)
		{
			// An implicit array conversion between reference element types returns the expression
			// itself, which relies on reference array covariance at run time.
			if (IsArayCastAvailable(from, to, true))
			{
				if (!from.ArrayType.IsValueType() && !to.ArrayType.IsValueType())
				{
					return e;
				}
				return new ArrayCast(e, to);
			}
			else if (IsClassCastAvailable(e, to, false))
			{
				return new TypeCast(OpCodes.Castclass, from, to, e);
			}
			else if (IsArayCastAvailable(from, to, false))
			{
				// When both element types are reference types, castclass suffices. Otherwise
				// ArrayCast converts the elements.
				if (!from.ArrayType.IsValueType() && !to.ArrayType.IsValueType())
				{
					return new TypeCast(OpCodes.Castclass, from, to, e);
				}
				return new ArrayCast(e, to);
			}
			else return null;
		}

        /// <summary>
        /// Tries to get cast expression for custom operators.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
        public static Expr TryGetOperatorCast(TypeDescriptor from, TypeDescriptor to, bool isImplicit, Expr e)
        {
            // User-defined conversions are looked up only between system (CLR) types. The
            // operators of both the source and the target are collected, and the first exact match
            // in signature is used.
            if (from.IsSystem && to.IsSystem)
            {
                string opr = isImplicit ? "op_Implicit" : "op_Explicit";

                from.FillMethodCache();
                to.FillMethodCache();

                List<MethodDescriptor> list = new List<MethodDescriptor>();
                IList<MethodDescriptor> tempList = null;

                if (from.MethodCache.TryGetValue(opr, out tempList))
                {
                    list.AddRange(tempList);
                }

                if (to.MethodCache.TryGetValue(opr, out tempList))
                {
                    list.AddRange(tempList);
                }

                foreach (MethodDescriptor md in list)
                {
                    if (md.ReturnType().Equals(to))
                    {
                        TypeDescriptor[] paramTypes = md.ParamTypes;
                        // Only an exact parameter type match is accepted, with no conversion
                        // applied to the argument first.
                        if (paramTypes.Length == 1 && paramTypes[0].Equals(from))
                        {
                            StaticCallExpr staticCall = new StaticCallExpr(new TypeAccessExpr(md.DeclaringType), md, new ExprCommaList(new Expr[] { e }));
                            // A null e is the probe call from IsOperatorCastAvailable, so there is
                            // no location to copy.
                            if(e != null)
                                staticCall.Location = e.Location;
                            return staticCall;
                        }
                    }
                }
            }

            return null;          
        }

        /// <summary>
        /// Checks if custom operators cast must be used or not.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast is by custom operator.</returns>
        public static bool IsOperatorCastAvailable(TypeDescriptor from, TypeDescriptor to, bool isImplicit)
        {
            // The availability check reuses the builder with a null expression and only tests
            // whether a call was produced.
            Expr methodCall = TryGetOperatorCast(from, to, isImplicit, null);
            if(methodCall != null)
                return true;     
            return false;
        }

        /// <summary>
        /// Checks if box cast operator must be used or not.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast needs boxing.</returns>
		public static bool IsBoxCastAvailable(TypeDescriptor from, TypeDescriptor to, bool isImplicit)
		{
			if (from.IsValueType())
			{
                if (to.IsObject())
                {
                    return true;
                }

                // A value type also boxes to System.ValueType and to the interfaces it implements.
                if (to.Equals(TypeDescriptorManager.ValueTypeType))
                {
                    return true;
                }

				if (to.IsInterfaceType() && from.ImplementsInterface(to))
				{
					return true;
				}
			}
			// A reference-to-reference pair always passes here. TryGetBoxCast then turns it into
			// an EmptyCast with no type check.
			if (!from.IsValueType() && !to.IsValueType()) return true;
			return false;
		}

        /// <summary>
        /// Tries to get cast expression for boxing.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetBoxCast(TypeDescriptor from, TypeDescriptor to, bool isImplicit, Expr e)
		{
			if (IsBoxCastAvailable(from, to, isImplicit))
			{
                if (!from.IsValueType() && !to.IsValueType())
                {
                    return new EmptyCast(e);
                }
				return new TypeCast(OpCodes.Box, from, to, e);
			}
			return null;
		}

        /// <summary>
        /// Checks if unboxing cast operator must be used or not.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast needs unboxing.</returns>
        public static bool IsUnboxCastAvailable(TypeDescriptor from, TypeDescriptor to, bool isImplicit)
		{
			// Unboxing is never implicit. It is allowed only from object or from an interface the
			// target value type implements.
			if (!isImplicit)
			{
                if (to.IsValueType())
                {
					if (from.IsObject())
					{
						return true;
					}
					if (from.IsInterfaceType() && to.ImplementsInterface(from))
					{
						return true;
					}
				}
			}
			return false;
		}

        /// <summary>
        /// Tries to get cast expression for unboxing.
        /// </summary>
        /// <param name="from">Type to cast from (source type).</param>
        /// <param name="to">Type to cast to (destination type).</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to be cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetUnboxCast(TypeDescriptor from, TypeDescriptor to, bool isImplicit, Expr e)
		{
			if (IsUnboxCastAvailable(from, to, isImplicit))
			{
				return new TypeCast(OpCodes.Unbox_Any, from, to, e);
			}
			return null; 
		}

        /// <summary>
        /// Checks if some cast operator must be used or not.
        /// </summary>
        /// <param name="from">Type (class) to cast from.</param>
        /// <param name="to">Type (class) to cast to.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast if type is supported cast.</returns>
        public static bool IsCastAvailable(TypeDescriptor from, TypeDescriptor to, bool isImplicit)
		{
            if (from == null)
            {
                // A null descriptor is treated as the null literal, so it converts to any
                // reference type.
                return IsCastAvailable(new NullExpr(), to, isImplicit);
            }
            return IsCastAvailable(new DummyCastExpr(from), to, isImplicit);
		}

        /// <summary>
        /// Checks if some cast operator must be used or not.
        /// </summary>
        /// <param name="fromExpr">Expression to cast.</param>
        /// <param name="to">Type (class) to cast to.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast if type is supported cast.</returns>
		public static bool IsCastAvailable(Expr fromExpr, TypeDescriptor to, bool isImplicit)
		{
            // A method group has no value type, so it cannot be converted.
            if (fromExpr is MethodGroup)
            {
                return false;
            }

            // Generic parameter targets are accepted unchecked. TryGetCast passes such expressions
            // through unchanged.
            if (to.IsSystem && to.ClrType.IsGenericParameter)
            {
                return true;
            }
			
			TypeDescriptor from = fromExpr.Descriptor;

			if (from == null)
			{
				return false;
			}

            // Временное решение для приведения перечислимого типа к int и обратно.
			if (from.IsEnumType() && to.ClrType != null && IsCastAvailable(to, TypeDescriptorManager.Uint64Type, true) ||
                to.IsEnumType() && from.ClrType != null && IsCastAvailable(from, TypeDescriptorManager.Uint64Type, true) ||
                from.IsEnumType() && to.ClrType != null && IsCastAvailable(to, TypeDescriptorManager.Int64Type, true) ||
                to.IsEnumType() && from.ClrType != null && IsCastAvailable(from, TypeDescriptorManager.Int64Type, true) ||
                to.IsEnumType() && from.IsEnumType())
			{
				// Enum conversions to and from integer types, and between enums, are explicit
				// only. An implicit request falls through to the checks below.
				if (!isImplicit)
				{
					return true;
				}
			}
            
            // Identity is checked after the enum rule, so an enum converts to itself even
            // implicitly.
            if (from.Equals(to))
            {
                return true;
            }
            
            //Partial classes
            if (from.PartialsEquals(to))
            {
                return true;
            }

            // The checks run in the same order as TryGetCast: numeric, operator, box, unbox,
            // class, array. The two must stay in step, or this check and the builder will
            // disagree.
            if (from.IsSystem && to.IsSystem)
            {
                
                if (IsNumericCastAvailable(fromExpr, to.ClrType, isImplicit))
                {
                    return true;
                }

                if (IsOperatorCastAvailable(from, to, isImplicit))
                {
                    return true;
                }
			}


			if (from.IsValueType() && IsBoxCastAvailable(from, to, isImplicit))
			{
				return true;
			}

            if (to.IsValueType() && IsUnboxCastAvailable(from, to, isImplicit))
            {
                return true;
            }

            if (IsClassCastAvailable(fromExpr, to, isImplicit))
            {
                return true;
            }

            if (IsArayCastAvailable(fromExpr.Descriptor, to, isImplicit))
            {
                return true;
            }

			return false;
		}

        /// <summary>
        /// Checks if cast operator for arrays must be used or not.
        /// </summary>
        /// <param name="from">Type (array) to cast from.</param>
        /// <param name="to">Type (array) to cast to.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <returns>Truth if cast issupported.</returns>
        public static bool IsArayCastAvailable(TypeDescriptor from, TypeDescriptor to, bool isImplicit)
		{
			if (!from.IsArray())
			{
				return false;
			}

			if (!to.IsArray())
			{
				return false;
			}
			if (! CheckArrayRanks(from.ArrayRank, to.ArrayRank))
			{
				return false;
			}

			// Element types are compared recursively with the same implicit or explicit mode.
			if (from.ArrayType != null && to.ArrayType != null && IsCastAvailable(new DummyCastExpr(from.ArrayType), to.ArrayType, isImplicit))
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Checks ranks.
        /// </summary>
        /// <param name="LRank">First rank.</param>
        /// <param name="RRank">Second rank.</param>
        /// <returns>Truth if ranks are equal.</returns>
        public static bool CheckArrayRanks(RankSpecifier LRank, RankSpecifier RRank)
		{
			// A missing rank specifier counts as rank 1. For two ranks of equal count, the
			// specifiers must also compare equal when LRank is set.
			int lrank = 1;
			int rrank = 1;
			if (LRank != null)
			{
				lrank = LRank.Rank;
			}
			if (RRank != null)
			{
				rrank = RRank.Rank;
			}
			if (rrank != lrank)
			{
				return false;
			}
			if (LRank != null)
			{
				if (!LRank.Equals(RRank))
				{
					return false;
				}
			}
			return true;
		}

        /// <summary>
        /// Tries to get some cast expression.
        /// </summary>
        /// <param name="to">Type to cast to.</param>
        /// <param name="isImplicit">Is cast implicit or not.</param>
        /// <param name="e">Expression to cast.</param>
        /// <returns>Expression for cast.</returns>
		public static Expr TryGetCast(TypeDescriptor to, bool isImplicit, Expr e)
		{
			Expr result = null;

			TypeDescriptor from = e.Descriptor;

            // Conversions to or from a generic parameter emit nothing. The expression is returned
            // as is.
            if (to.IsSystem && to.ClrType.IsGenericParameter || from.IsSystem && from.ClrType.IsGenericParameter)
            {
                return e;
            }

            if (from.Equals(to) || from.PartialsEquals(to))
            {
                // A self reference to a value type is a reference, so it is dereferenced to yield
                // the value.
                if (e is SelfExpr && to.IsValueType())
                {
                    return new UnreferenceValueTypeCast(e);
                }
                return e;
            }

            // A method pointer is already usable as UIntPtr, so no conversion is emitted.
            if (e is MethodPtrExpr && (to == TypeDescriptorManager.GetTypeDescriptor(TypeManager.UIntPtr)))
            {
                return e;
            }

            if (to.IsSystem)
            {
                Type toElementType = to.ClrType.GetElementType();
                // When the target is a system element-bearing type whose element type equals the
                // source, the expression is passed through.
                if (toElementType != null && from.IsSystem && toElementType.Equals(from.ClrType))
                {
                    return e;
                }
            }

            // Временное решение для приведения перечислимого типа к int и обратно.
            if (from.IsEnumType() && to.ClrType != null && IsCastAvailable(to, TypeDescriptorManager.Uint64Type, true) && !isImplicit)
            {
                return new OPCodeCast(from.EnumType(), to.ClrType,  e);
            }
            if (from.IsEnumType() && to.ClrType != null && IsCastAvailable(to, TypeDescriptorManager.Int64Type, true) && !isImplicit)
            {
                return new OPCodeCast(from.EnumType(), to.ClrType,  e);
            }
            if (to.IsEnumType() && from.ClrType != null && IsCastAvailable(from, TypeDescriptorManager.Uint64Type, true) && !isImplicit)
            {
                return new OPCodeCast(from.ClrType, to.EnumType(),  e);
            }
            if (to.IsEnumType() && from.ClrType != null && IsCastAvailable(from, TypeDescriptorManager.Int64Type, true) && !isImplicit)
            {
                return new OPCodeCast(from.ClrType, to.EnumType(), e);
            }
            if (from.IsEnumType() && to.IsEnumType() && !isImplicit)
			{
                return new OPCodeCast(from.EnumType(), to.EnumType(), e);
			}


			if (from.IsSystem && to.IsSystem)
			{
			
				// Numeric conversions are tried before user-defined operators, so built-in
				// conversions take precedence.
				if((result = TryGetNumericCast(to.ClrType, isImplicit, e)) != null)
				{
					return result;
				}

                if ((result = TryGetOperatorCast(from, to, isImplicit, e)) != null)
                {
                    return result;
                }
			}

            if (from.IsValueType())
            {
                if ((result = TryGetBoxCast(from, to, isImplicit, e)) != null)
                {
                    return result;
                }
            }

            if (to.IsValueType())
            {
                if ((result = TryGetUnboxCast(from, to, isImplicit, e)) != null)
                {
                    return result;
                }
            }
			
			if((result = TryGetClassCast(from, to, isImplicit, e)) != null)
			{
				return result;
			}

			if((result = TryGetArrayCast(from, to , e)) != null)
			{
				return result;
			}

			return null;
		}

        /// <summary>
        /// Return the type to which to cast is better. 
        /// Tipe to cast is define by first argument from that type casting is defined.
        /// </summary>
        /// <param name="from">The type to cast from.</param>
        /// <param name="a">First type to check.</param>
        /// <param name="b">Second type to check.</param>
        /// <returns>The better type.</returns>
		public static TypeDescriptor BetterCast(TypeDescriptor from, TypeDescriptor a, TypeDescriptor b)
		{
			// Reference equality comes first, so an exact match with the source always wins.
			if (from == a) return a;
			if (from == b) return b;

            bool aToB = IsCastAvailable(new DummyCastExpr(a), b, true);
            bool bToA = IsCastAvailable(new DummyCastExpr(b), a, true);

			// The type that converts implicitly to the other is more specific and is preferred.
			// For example, with int and long, int is better.
			if (aToB)
			{
				if (!bToA)
				{
					return a;
				}
			}

			if (bToA)
			{
				if (!aToB)
				{
					return b;
				}
			}

			// When neither side converts to the other, a signed type beats an unsigned one of any
			// width. For example, sbyte beats uint. Otherwise null is returned, meaning no better
			// type.
			if (a.IsClrType(TypeManager.SByteType))
			{
				if (b.IsClrType(TypeManager.ByteType) || b.IsClrType(TypeManager.UshortType) || b.IsClrType(TypeManager.UintType) || b.IsClrType(TypeManager.UlongType))
				{
					return a;
				}
			}

			if (b.IsClrType(TypeManager.SByteType))
			{
				if (a.IsClrType(TypeManager.ByteType) || a.IsClrType(TypeManager.UshortType) || a.IsClrType(TypeManager.UintType) || a.IsClrType(TypeManager.UlongType))
				{
					return b;
				}
			}

			if (a.IsClrType(TypeManager.ShortType))
			{
				if (b.IsClrType(TypeManager.UshortType) || b.IsClrType(TypeManager.UintType) || b.IsClrType(TypeManager.UlongType))
				{
					return a;
				}
			}

			if (b.IsClrType(TypeManager.ShortType))
			{
				if (a.IsClrType(TypeManager.UshortType) || a.IsClrType(TypeManager.UintType) || a.IsClrType(TypeManager.UlongType))
				{
					return b;
				}
			}

			if (a.IsClrType(TypeManager.IntType))
			{
				if (b.IsClrType(TypeManager.UintType) || b.IsClrType(TypeManager.UlongType))
				{
					return a;
				}
			}

			if (b.IsClrType(TypeManager.IntType))
			{
				if (a.IsClrType(TypeManager.UintType) || a.IsClrType(TypeManager.UlongType))
				{
					return b;
				}
			}

			if (a.IsClrType(TypeManager.LongType))
			{
				if (b.IsClrType(TypeManager.UlongType))
				{
					return a;
				}
			}

			if (b.IsClrType(TypeManager.LongType))
			{
				if (a.IsClrType(TypeManager.UlongType))
				{
					return b;
				}
			}

			return null;
		}
	}
}
