/*
 * Folds constant expressions at compile time. It sorts an expression's constant value by sign, and
 * it evaluates unary and binary operators on boxed constant operands, producing new literal nodes.
 * All three methods are stateless. Each one dispatches on the operand's numeric type through a
 * chain of checks against TypeManager, then unboxes the object with a cast to that exact type.
 * GetExprState reads ConstantValue and ConstantType from an Ast.Expr. DoUnaryOp and DoBinaryOp
 * take raw boxed values and return an IntLiter, DoubleLiter, DecimalLiter or BoolLiter, or null
 * when no case covers the pairing of type and operator.
 */
using System;

namespace Dorlalix.Fore.Semantic
{
    /// <summary>
    /// Статический класс, методы которого обеспечивают вычисления
    /// константных выражений во время компиляции
    /// </summary>
    public static class ConstantUtil
    {
        /// <summary>
        /// Состояние константного выражения
        /// </summary>
        public enum ExprState
        {
            /// <summary>
            /// Положительная константа
            /// </summary>
            PosConstant,
            /// <summary>
            /// Отрицательная константа
            /// </summary>
            NegConstant,
            /// <summary>
            /// Не константа
            /// </summary>
            NotConstant,
            /// <summary>
            /// Result for a constant that has no usable sign. GetExprState returns it for a numeric
            /// zero (including -0.0 and 0.00m), for a float or double NaN, and for any constant
            /// whose type is not in the numeric chain, such as a bool constant.
            /// </summary>
            WrongConstant
        }

        /// <summary>
        /// Определяет состояние константного выражения
        /// </summary>
        /// <param name="e">Выражение</param>
        /// <returns>Возвращается состояние константного выражения</returns>
        public static ExprState GetExprState(Dorlalix.Fore.Ast.Expr e)
        {
            // A null ConstantValue means the expression was not folded to a constant, so control
            // skips the whole chain and reaches the NotConstant return at the end. A non-null
            // value is tested against each numeric type in turn until one of its comparisons
            // returns.
            if (e.ConstantValue != null)
            {
                // Each branch unboxes ConstantValue with a cast to exactly the type that
                // ConstantType reports. If the two disagree, for example ConstantType matches int
                // but the boxed value is a long, the unboxing cast throws InvalidCastException
                // instead of returning a state.
                if (e.ConstantType.IsClrType(TypeManager.IntType))
                {
                    if ((int)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((int)e.ConstantValue < 0) return ExprState.NegConstant;
                    // Zero counts as WrongConstant, not as a sign. A constant 0 therefore gives
                    // WrongConstant, while 7 gives PosConstant and -7 gives NegConstant.
                    if ((int)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                // An unsigned value can never compare below zero. Any nonzero uint gives
                // PosConstant and 0 gives WrongConstant; the same holds for the byte, ushort and
                // ulong branches below.
                if (e.ConstantType.IsClrType(TypeManager.UintType))
                {
                    if ((uint)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((uint)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((uint)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                // Within the signed small-type branches the comparison is done after promotion to
                // int. For example, (sbyte)-128 compares below zero and gives NegConstant.
                if (e.ConstantType.IsClrType(TypeManager.SByteType))
                {
                    if ((sbyte)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((sbyte)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((sbyte)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                if (e.ConstantType.IsClrType(TypeManager.ByteType))
                {
                    if ((byte)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((byte)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((byte)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                if (e.ConstantType.IsClrType(TypeManager.ShortType))
                {
                    if ((short)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((short)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((short)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                if (e.ConstantType.IsClrType(TypeManager.UshortType))
                {
                    if ((ushort)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((ushort)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((ushort)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                if (e.ConstantType.IsClrType(TypeManager.LongType))
                {
                    if ((long)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((long)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((long)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                if (e.ConstantType.IsClrType(TypeManager.UlongType))
                {
                    if ((ulong)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((ulong)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((ulong)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                // For float, -0.0f compares equal to 0, so it gives WrongConstant. A NaN value
                // fails all three comparisons. It then keeps going through the remaining type
                // checks and ends at the WrongConstant return after the chain.
                if (e.ConstantType.IsClrType(TypeManager.FloatType))
                {
                    if ((float)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((float)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((float)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                // Double follows the same rules as float. Positive and negative infinity compare
                // above and below zero, so they give PosConstant and NegConstant; NaN falls
                // through to the final WrongConstant.
                if (e.ConstantType.IsClrType(TypeManager.DoubleType))
                {
                    if ((double)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((double)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((double)e.ConstantValue == 0) return ExprState.WrongConstant;
                }
                // Decimal zero with any scale, such as 0.00m, compares equal to 0 and gives
                // WrongConstant.
                if (e.ConstantType.IsClrType(TypeManager.DecimalType))
                {
                    if ((decimal)e.ConstantValue > 0) return ExprState.PosConstant;
                    if ((decimal)e.ConstantValue < 0) return ExprState.NegConstant;
                    if ((decimal)e.ConstantValue == 0) return ExprState.WrongConstant;
                }

                // Reached when ConstantType matched none of the numeric checks, or when a float or
                // double NaN failed all of its comparisons. In both cases the constant is reported
                // as WrongConstant.
                return ExprState.WrongConstant;
            }

            // Only expressions without a constant value reach this line.
            return ExprState.NotConstant;
        }

        /// <summary>
        /// Производит унарную операцию над константой
        /// </summary>
        /// <param name="unaryOper">Тип унарной операции</param>
        /// <param name="left">Левый операнд</param>
        /// <returns>В случае усепшной операции, возвращается выражение-резульат
        ///          в противном случае возвращается null
        /// </returns>
        public static Dorlalix.Fore.Ast.Expr DoUnaryOp(Dorlalix.Fore.Ast.Expr.UnaryOP unaryOper, object left)
        {
            // Dispatch uses the runtime type of the boxed operand, so left must not be null,
            // because GetType on a null reference throws NullReferenceException. An operator that
            // has no case in the matched block leaves the switch. Since no later type check can
            // match the same type, control ends at the final null return.
            if (left.GetType() == TypeManager.IntType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // In an unchecked context, negating Int32.MinValue wraps back to
                        // Int32.MinValue, because +2147483648 does not fit in int.
                        return new Dorlalix.Fore.Ast.IntLiter(-(int)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // Bitwise complement flips all 32 bits, so ~5 is -6 and ~0 is -1.
                        return new Dorlalix.Fore.Ast.IntLiter(~(int)left);
                }
            }
            if (left.GetType() == TypeManager.UintType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        // Plus keeps the uint value and its uint type. For example, 3000000000u
                        // stays 3000000000u.
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        {
                            //Тип uint не может храниь число -, поэтому работаем с типом long
                            object tmp = -(long)(uint)left;

                            //Если результат находится в диапазоне типа int
                            //то конвертируем его в тип int
                            if ((long)tmp >= Int32.MinValue && (long)tmp <= Int32.MaxValue)
                            {
                                // The negated value is narrowed to int only when it fits. -5L
                                // becomes int -5, while -3000000000L is below Int32.MinValue
                                // (-2147483648) and stays long.
                                tmp = Convert.ToInt32(tmp);
                            }

                            // tmp is a boxed int or a boxed long, depending on the range check
                            // above, and the literal is built from that object.
                            return new Dorlalix.Fore.Ast.IntLiter(tmp);
                        }

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The complement stays within uint: ~0u is 4294967295u and ~4294967295u is
                        // 0u.
                        return new Dorlalix.Fore.Ast.IntLiter(~(uint)left);
                }
            }
            if (left.GetType() == TypeManager.SByteType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        // C# promotes sbyte to int for unary operators, so every result in this
                        // block reaches IntLiter as an int.
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // Because of the promotion, -(sbyte)-128 gives int 128 without wrapping,
                        // even though 128 does not fit in sbyte.
                        return new Dorlalix.Fore.Ast.IntLiter(-(sbyte)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The complement is sign-extended to int: ~(sbyte)0 is -1 and ~(sbyte)-1
                        // is 0.
                        return new Dorlalix.Fore.Ast.IntLiter(~(sbyte)left);
                }
            }
            if (left.GetType() == TypeManager.ByteType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // Negation is done after promotion to int, so byte 255 gives int -255.
                        return new Dorlalix.Fore.Ast.IntLiter(-(byte)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // Complement is applied to the promoted int, so ~(byte)0 is int -1, not
                        // 255, and ~(byte)255 is int -256.
                        return new Dorlalix.Fore.Ast.IntLiter(~(byte)left);
                }
            }
            if (left.GetType() == TypeManager.ShortType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // Short operands are also promoted to int, so -(short)-32768 gives int
                        // 32768.
                        return new Dorlalix.Fore.Ast.IntLiter(-(short)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The int complement of a short is sign-extended: ~(short)5 is -6.
                        return new Dorlalix.Fore.Ast.IntLiter(~(short)left);
                }
            }
            if (left.GetType() == TypeManager.UshortType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        // Plus on ushort passes the value as int after promotion. For example,
                        // 65535 arrives as int 65535.
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        {
                            //Тип ushort не может хранить число "-", поэтому работаем с типом int
                            object tmp = -(ushort)left;

                            // The result is narrowed to short when it fits in Int16. For example,
                            // 5 becomes short -5, while 40000 gives -40000, which is below
                            // Int16.MinValue (-32768) and stays int. This differs from the uint
                            // branch, which narrows to int.
                            if ((int)tmp >= Int16.MinValue && (int)tmp <= Int16.MaxValue) tmp = Convert.ToInt16(tmp);

                            return new Dorlalix.Fore.Ast.IntLiter(tmp);
                        }

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The complement is taken on the promoted int, so ~(ushort)0 is int -1 and
                        // ~(ushort)65535 is int -65536.
                        return new Dorlalix.Fore.Ast.IntLiter(~(ushort)left);
                }
            }
            if (left.GetType() == TypeManager.LongType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // In an unchecked context, negating Int64.MinValue wraps back to
                        // Int64.MinValue. Every other long value negates exactly.
                        return new Dorlalix.Fore.Ast.IntLiter(-(long)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The 64-bit complement gives ~0L = -1L and ~-1L = 0L.
                        return new Dorlalix.Fore.Ast.IntLiter(~(long)left);
                }
            }
            if (left.GetType() == TypeManager.UlongType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // Int64.MaxValue + 1UL is 9223372036854775808, the one ulong magnitude
                        // whose negation, Int64.MinValue, fits in long even though the magnitude
                        // itself does not.
                        if ((ulong)left == Int64.MaxValue + 1UL)
                        {
                            return new Dorlalix.Fore.Ast.IntLiter(Int64.MinValue);
                        }
                        // Any other ulong value leaves the switch without a result. No later type
                        // check matches ulong, so the method returns null for that negation.
                        break;

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        // Plus keeps the ulong value unchanged, so values above Int64.MaxValue are
                        // passed through as ulong.
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Not:
                        // The ulong complement gives ~0UL = 18446744073709551615UL.
                        return new Dorlalix.Fore.Ast.IntLiter(~(ulong)left);
                }
            }
            // Float results are widened to double for DoubleLiter. The widening can expose float
            // rounding: 0.1f becomes 0.100000001490116... as a double. The block has no Not case,
            // so complement on a float returns null.
            if (left.GetType() == TypeManager.FloatType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        // Negation is done in float and then widened, so -0.0f becomes double
                        // -0.0, and NaN stays NaN.
                        return new Dorlalix.Fore.Ast.DoubleLiter(-(float)left);
                }
            }
            // A double operand supports only Plus and Negate here. Not on a double leaves the
            // switch and ends at the null return.
            if (left.GetType() == TypeManager.DoubleType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        return new Dorlalix.Fore.Ast.DoubleLiter(-(double)left);
                }
            }
            // Decimal keeps its own literal type and precision; negation flips the sign and keeps
            // the scale, so 1.50m becomes -1.50m. Not on a decimal returns null.
            if (left.GetType() == TypeManager.DecimalType)
            {
                switch (unaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Plus:
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left);

                    case Dorlalix.Fore.Ast.Expr.UnaryOP.Negate:
                        return new Dorlalix.Fore.Ast.DecimalLiter(-(decimal)left);
                }
            }
            // Bool supports only logical negation. Plus or Negate on a bool constant falls through
            // to the null return.
            if (left.GetType() == TypeManager.BoolType)
            {
                if (unaryOper == Dorlalix.Fore.Ast.Expr.UnaryOP.Not)
                {
                    // The result is the logical inverse: true becomes false and false becomes
                    // true.
                    return new Dorlalix.Fore.Ast.BoolLiter(!((bool)left));
                }
            }

            // Reached for any operand type outside the chain, such as a string, and for any
            // operator that its type's block does not handle.
            return null;
        }

        /// <summary>
        /// Производит бинарную операцию над константой
        /// </summary>
        /// <param name="binaryOper">Тип бинарной операции</param>
        /// <param name="left">Левый операнд</param>
        /// <param name="right">Правый операнд</param>
        /// <returns>В случае успешной операции, возвращается выражение-результат
        ///          в противном случае возвращается null
        /// </returns>
        public static Dorlalix.Fore.Ast.Expr DoBinaryOp(Dorlalix.Fore.Ast.Expr.BinaryOper binaryOper, object left, object right)
        {
            // The left operand's runtime type alone selects the branch, and right is unboxed with
            // a cast to that same type. Both operands must therefore be boxed as the same type
            // beforehand: an int with a long right operand throws InvalidCastException. A null
            // left throws NullReferenceException at GetType.
            if (left.GetType() == TypeManager.IntType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // In an unchecked context, int addition, subtraction and multiplication
                        // wrap. Int32.MaxValue + 1 gives Int32.MinValue.
                        return new Dorlalix.Fore.Ast.IntLiter((int)left + (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left - (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left * (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Div and IDiv perform the same truncating integer division, which rounds
                        // toward zero. For example, 7 / 2 is 3 and -7 / 2 is -3. A zero divisor
                        // throws DivideByZeroException.
                        return new Dorlalix.Fore.Ast.IntLiter((int)left / (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left / (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        // The remainder takes the sign of the dividend: -7 % 2 is -1 and 7 % -2 is
                        // 1. A zero divisor throws DivideByZeroException.
                        return new Dorlalix.Fore.Ast.IntLiter((int)left % (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        // Comparison and equality operators produce a BoolLiter, while arithmetic
                        // and bitwise operators produce an IntLiter.
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left > (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left < (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left >= (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left <= (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left == (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((int)left != (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        // And, Or and Xor are bitwise on integer types. For example, 6 & 3 is 2, 6
                        // | 3 is 7 and 6 ^ 3 is 5.
                        return new Dorlalix.Fore.Ast.IntLiter((int)left & (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left | (int)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((int)left ^ (int)right);
                }
            }
            if (left.GetType() == TypeManager.UintType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Uint arithmetic stays in uint, so the result passed to IntLiter is a
                        // uint, unlike the small types, which promote to int.
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left + (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        // In an unchecked context, uint subtraction wraps: 3u - 5u gives
                        // 4294967294u.
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left - (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left * (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Division of uint values is unsigned: 4294967295u / 2u is 2147483647u.
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left / (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left / (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left % (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left > (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left < (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left >= (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left <= (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left == (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((uint)left != (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left & (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left | (uint)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((uint)left ^ (uint)right);
                }
            }
            if (left.GetType() == TypeManager.SByteType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Sbyte operands are promoted to int before the operation, so 100 + 100
                        // gives int 200 with no wrap to sbyte.
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left + (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left - (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        // The product is also an int, so -128 * -128 gives 16384.
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left * (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left / (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left / (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left % (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left > (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left < (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left >= (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left <= (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left == (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((sbyte)left != (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        // Bitwise operations on sbyte work on sign-extended int values: (sbyte)-1
                        // & (sbyte)15 is 15 and (sbyte)-1 | 0 is -1.
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left & (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left | (sbyte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((sbyte)left ^ (sbyte)right);
                }
            }
            if (left.GetType() == TypeManager.ByteType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Byte operands are promoted to int, so 200 + 100 gives int 300 rather
                        // than wrapping to 44.
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left + (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        // Subtraction can go negative after promotion: byte 1 - byte 2 gives int
                        // -1.
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left - (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left * (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left / (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left / (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left % (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left > (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left < (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left >= (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left <= (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left == (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((byte)left != (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left & (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left | (byte)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((byte)left ^ (byte)right);
                }
            }
            if (left.GetType() == TypeManager.ShortType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Short operands are promoted to int, so 30000 + 30000 gives int 60000.
                        return new Dorlalix.Fore.Ast.IntLiter((short)left + (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left - (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left * (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Division of promoted shorts uses int division, so -32768 / -1 gives int
                        // 32768 without overflow.
                        return new Dorlalix.Fore.Ast.IntLiter((short)left / (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left / (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left % (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left > (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left < (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left >= (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left <= (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left == (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((short)left != (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left & (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left | (short)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((short)left ^ (short)right);
                }
            }
            if (left.GetType() == TypeManager.UshortType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Ushort operands are promoted to int, so 65535 + 1 gives int 65536.
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left + (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        // Subtraction can go below zero after promotion: 0 - 1 gives int -1.
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left - (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left * (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left / (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left / (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left % (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left > (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left < (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left >= (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left <= (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left == (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((ushort)left != (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left & (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left | (ushort)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((ushort)left ^ (ushort)right);
                }
            }
            if (left.GetType() == TypeManager.LongType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // In an unchecked context, long arithmetic wraps: Int64.MaxValue + 1 gives
                        // Int64.MinValue.
                        return new Dorlalix.Fore.Ast.IntLiter((long)left + (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left - (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left * (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left / (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        // IDiv truncates toward zero exactly like Div, so -9L / 4L is -2L.
                        return new Dorlalix.Fore.Ast.IntLiter((long)left / (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left % (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left > (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left < (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left >= (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left <= (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left == (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((long)left != (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left & (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left | (long)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((long)left ^ (long)right);
                }
            }
            if (left.GetType() == TypeManager.UlongType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Ulong arithmetic stays in ulong, and in an unchecked context it wraps:
                        // UInt64.MaxValue + 1UL gives 0UL.
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left + (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        // In an unchecked context, ulong subtraction wraps: 0UL - 1UL gives
                        // 18446744073709551615UL.
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left - (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left * (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left / (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left / (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left % (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left > (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left < (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left >= (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left <= (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left == (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((ulong)left != (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.And:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left & (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Or:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left | (ulong)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        return new Dorlalix.Fore.Ast.IntLiter((ulong)left ^ (ulong)right);
                }
            }
            // The double block has no bitwise or logical cases. And, Or, Xor, Cand and Cor on
            // doubles leave the switch and end at the null return.
            if (left.GetType() == TypeManager.DoubleType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left + (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left - (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left * (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Floating division never throws. 1.0 / 0.0 gives positive infinity, -1.0
                        // / 0.0 gives negative infinity, and 0.0 / 0.0 gives NaN.
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left / (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        // IDiv performs the same floating division as Div with no truncation, so
                        // 7.0 and 2.0 give 3.5.
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left / (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        // The floating remainder keeps the sign of the dividend: 7.5 % 2.0 is 1.5
                        // and -7.5 % 2.0 is -1.5. A zero divisor gives NaN.
                        return new Dorlalix.Fore.Ast.DoubleLiter((double)left % (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left > (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left < (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left >= (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left <= (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        // Equality on doubles follows IEEE rules: NaN == NaN is false and NaN !=
                        // NaN is true, while 0.0 == -0.0 is true.
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left == (double)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((double)left != (double)right);
                }
            }
            // Float arithmetic is done on float operands and the result is widened to double for
            // the literal. The block handles the same operators as the double block and returns
            // null for the rest.
            if (left.GetType() == TypeManager.FloatType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Because the sum is computed as float before widening, 0.1f + 0.2f
                        // carries float rounding into the double literal.
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left + (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left - (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left * (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Division by zero follows the floating rules: 1f / 0f becomes positive
                        // infinity and 0f / 0f becomes NaN after widening.
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left / (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left / (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        // IMod returns the float remainder with the sign of the dividend. For
                        // example, -5.5f % 2f is -1.5.
                        return new Dorlalix.Fore.Ast.DoubleLiter((float)left % (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left > (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left < (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left >= (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left <= (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left == (float)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((float)left != (float)right);
                }
            }
            if (left.GetType() == TypeManager.DecimalType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Plus:
                        // Decimal arithmetic throws OverflowException when a result exceeds the
                        // decimal range, whether or not the context is checked.
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left + (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Minus:
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left - (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Mul:
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left * (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Div:
                        // Decimal division rounds to the available precision, so 1m / 3m gives
                        // 0.3333333333333333333333333333. A zero divisor throws
                        // DivideByZeroException.
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left / (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IDiv:
                        // IDiv on decimals is the same non-truncating division as Div, so 7m and
                        // 2m give 3.5m.
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left / (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.IMod:
                        // The decimal remainder keeps the sign of the dividend: 7.5m % 2m is 1.5m
                        // and -7.5m % 2m is -1.5m.
                        return new Dorlalix.Fore.Ast.DecimalLiter((decimal)left % (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.GT:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left > (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.LT:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left < (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Gte:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left >= (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Lte:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left <= (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left == (decimal)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((decimal)left != (decimal)right);
                }
            }
            // Bool operands support only equality, the two logical connectives and Xor. And and Or
            // on bools have no case here and return null.
            if (left.GetType() == TypeManager.BoolType)
            {
                switch (binaryOper)
                {
                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Equ:
                        return new Dorlalix.Fore.Ast.BoolLiter((bool)left == (bool)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Neq:
                        return new Dorlalix.Fore.Ast.BoolLiter((bool)left != (bool)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Cand:
                        // Both operand values are already evaluated, so Cand and Cor simply
                        // combine them. Short-circuiting has no effect at this point: true Cand
                        // false gives false, and false Cor true gives true.
                        return new Dorlalix.Fore.Ast.BoolLiter((bool)left && (bool)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Cor:
                        return new Dorlalix.Fore.Ast.BoolLiter((bool)left || (bool)right);

                    case Dorlalix.Fore.Ast.Expr.BinaryOper.Xor:
                        // Xor on bools is logical exclusive or: true ^ false is true and true ^
                        // true is false.
                        return new Dorlalix.Fore.Ast.BoolLiter((bool)left ^ (bool)right);
                }
            }

            // Reached when left's type is outside the chain, or when its type block has no case
            // for binaryOper; callers treat null as "not folded".
            return null;
        }
    }
}
