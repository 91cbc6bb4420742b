/*
 * Defines syntax-tree nodes for casts, each built on EmptyCast around an inner expression and each
 * setting Descriptor to the cast's result type, except UnreferenceValueTypeCast. OPCodeCast picks
 * one IL conversion opcode for primitive numeric casts from static tables built once, when the
 * class is first initialized. It looks up the exact (source, target) pair in a wrapping-conversion
 * table and falls back to a table keyed by the target alone. A parallel table of overflow-checking
 * opcodes is built the same way. The other nodes carry a decimal constructor, an opcode the caller
 * picked with both endpoint descriptors, or just a target descriptor. Each node hands itself to an
 * IAstVisitor through AcceptVisitor, which rejects a null visitor.
 */
using System;
using System.Collections.Generic; 
using System.Reflection;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;
using System.Linq;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Holds one IL conversion opcode chosen at construction from the static tables below, and sets
    /// Descriptor to the target type so later code sees the cast's result type.
    /// </summary>
    public class OPCodeCast : EmptyCast
    {
        /// <summary>
        /// The chosen conversion opcode; OpCodes.Nop marks pairs whose bit pattern is reused
        /// unchanged as the target type.
        /// </summary>
        OpCode convertionOpCode;

        /// <summary>
        /// Arrays compare by reference by default, so without this comparer a lookup with a freshly
        /// built new Type[] { from, to } would never find a stored key; this compares contents in
        /// order instead, so {Int32, UInt32} and {UInt32, Int32} are different keys.
        /// </summary>
        private class TypePairComparer : IEqualityComparer<Type[]>
        {
            public bool Equals(Type[] x, Type[] y)
            {
                // The same reference, including both null, counts as equal before any element is
                // checked.
                if (x == y) {
                    return true;
                }
                // Exactly one null array is unequal; SequenceEqual would throw
                // ArgumentNullException on a null argument.
                if (x == null || y == null) {
                    return false;
                }
                // Element-wise, in order, using each Type's Equals; arrays of different lengths
                // are unequal.
                return x.SequenceEqual(y);
            }

            /// <summary>
            /// Folds the element hashes in order, with seed 17 and multiplier 31. For a pair with
            /// hashes a and b the result is (17*31 + a)*31 + b = 16337 + 31a + b, so swapping
            /// source and target usually changes the hash. A null array hashes to 0, and a null
            /// element adds 0.
            /// </summary>
            public int GetHashCode(Type[] types)
            {
                if (types == null) {
                    return 0;
                }
                // unchecked lets the multiply-and-add wrap on overflow instead of throwing if the
                // project is compiled with overflow checking on.
                unchecked {
                    int hash = 17;
                    foreach (Type t in types) {
                        hash = hash * 31 + (t == null ? 0 : t.GetHashCode());
                    }
                    return hash;
                }
            }
        }

        /// <summary>
        /// Double dispatch: because this has the static type OPCodeCast here, the call binds to the
        /// Visit overload best matching OPCodeCast, which is why each cast class repeats this
        /// override. A null visitor throws ArgumentNullException before any dispatch.
        /// </summary>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Fallback table keyed by the destination type alone; it gives the plain unchecked
        /// conversion into that type whatever the source. Char maps to Conv_U2 like UInt16 because
        /// both are 16-bit unsigned values. A target that is none of these keys makes the indexer
        /// in the constructor throw KeyNotFoundException.
        /// </summary>
        static Dictionary<Type, OpCode> initSimpleUncheckedConvertonsmap()
        {
            Dictionary<Type, OpCode> simpleUncheckedConvertonsmap = new Dictionary<Type, OpCode>();

            simpleUncheckedConvertonsmap[TypeManager.SByteType] = OpCodes.Conv_I1;
            simpleUncheckedConvertonsmap[TypeManager.ByteType] = OpCodes.Conv_U1;
            simpleUncheckedConvertonsmap[TypeManager.Int16Type] = OpCodes.Conv_I2;
            simpleUncheckedConvertonsmap[TypeManager.UInt16Type] = OpCodes.Conv_U2;
            simpleUncheckedConvertonsmap[TypeManager.Int32Type] = OpCodes.Conv_I4;
            simpleUncheckedConvertonsmap[TypeManager.UInt32Type] = OpCodes.Conv_U4;
            simpleUncheckedConvertonsmap[TypeManager.Int64Type] = OpCodes.Conv_I8;
            simpleUncheckedConvertonsmap[TypeManager.UInt64Type] = OpCodes.Conv_U8;
            simpleUncheckedConvertonsmap[TypeManager.CharType] = OpCodes.Conv_U2;
            simpleUncheckedConvertonsmap[TypeManager.FloatType] = OpCodes.Conv_R4;
            simpleUncheckedConvertonsmap[TypeManager.DoubleType] = OpCodes.Conv_R8;

            return simpleUncheckedConvertonsmap;
        }

        /// <summary>
        /// Pair-keyed table of overflow-checking conversions, with keys written as {source,
        /// target}. Conv_Ovf_* opcodes throw OverflowException when the value does not fit, and the
        /// _Un forms read the stack value as unsigned first. Example: UInt32 3000000000 to Int32
        /// uses Conv_Ovf_I4_Un and throws, while the signed form would see the bits as -1294967296
        /// and let them through. Signed sources going to unsigned targets use the signed-input
        /// forms, so SByte -1 to Byte fails in Conv_Ovf_U1.
        /// </summary>
        static Dictionary<Type[], OpCode> initCheckedConvertions()
        {
            Dictionary<Type[], OpCode> checkedConvertionsMap = new Dictionary<Type[], OpCode>(new TypePairComparer());

            checkedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.ByteType, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1_Un;
            // Every byte value from 0 to 255 is a valid char, so this pair cannot overflow and no
            // checking opcode is stored.
            checkedConvertionsMap[new Type[] { TypeManager.ByteType, TypeManager.CharType }] = OpCodes.Nop;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2_Un;
            // UInt16 and Char share the same 16-bit unsigned range, so no check is needed.
            checkedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.CharType }] = OpCodes.Nop;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.Int32Type }] = OpCodes.Conv_Ovf_I4_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.Int32Type }] = OpCodes.Conv_Ovf_I4;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int32Type }] = OpCodes.Conv_Ovf_I4_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int64Type }] = OpCodes.Conv_Ovf_I8_Un;
            checkedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1_Un;
            checkedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2_Un;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int32Type }] = OpCodes.Conv_Ovf_I4;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int64Type }] = OpCodes.Conv_Ovf_I8;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.SByteType }] = OpCodes.Conv_Ovf_I1;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.ByteType }] = OpCodes.Conv_Ovf_U1;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int16Type }] = OpCodes.Conv_Ovf_I2;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt16Type }] = OpCodes.Conv_Ovf_U2;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int32Type }] = OpCodes.Conv_Ovf_I4;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt32Type }] = OpCodes.Conv_Ovf_U4;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int64Type }] = OpCodes.Conv_Ovf_I8;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt64Type }] = OpCodes.Conv_Ovf_U8;
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.CharType }] = OpCodes.Conv_Ovf_U2;
            // Double to Single keeps plain Conv_R4 even in this table: floating-point narrowing
            // raises no overflow exception, and values beyond the float range become infinity.
            checkedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.SingleType }] = OpCodes.Conv_R4;
            
            return checkedConvertionsMap;
        }

        /// <summary>
        /// Pair-keyed table of wrapping conversions. Narrowing keeps the low bits and reinterprets
        /// them, for example Int32 300 through Conv_U1 gives Byte 44 (300 - 256). Pairs absent
        /// here, such as Int32 to Int64, are resolved by the constructor through the target-only
        /// table.
        /// </summary>
        static Dictionary<Type[], OpCode> initUncheckedConvertions()
        {
            Dictionary<Type[], OpCode> uncheckedConvertionsMap = new Dictionary<Type[], OpCode>(new TypePairComparer());

            uncheckedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            // Conv_I8 sign-extends, so SByte -1 becomes the all-ones 64-bit pattern, which reads
            // as UInt64 18446744073709551615.
            uncheckedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.UInt64Type }] = OpCodes.Conv_I8;
            uncheckedConvertionsMap[new Type[] { TypeManager.SByteType, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.ByteType, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.ByteType, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.UInt64Type }] = OpCodes.Conv_I8;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int16Type, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            // Same width and layout, so the 16-bit value is taken as a char unchanged.
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt16Type, TypeManager.CharType }] = OpCodes.Nop;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            // Nop reinterprets the same 32 bits: Int32 -1 read as UInt32 is 4294967295.
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt32Type }] = OpCodes.Nop;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.UInt64Type }] = OpCodes.Conv_I8;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int32Type, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.Int32Type }] = OpCodes.Nop;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.CharType }] = OpCodes.Conv_U2;
            // Conv_R_Un reads the integer on the stack as unsigned before making it a float, so
            // UInt32 4294967295 becomes 4294967295.0 rather than -1.0.
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.DoubleType }] = OpCodes.Conv_R_Un;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.SingleType }] = OpCodes.Conv_R_Un;
            // Widening an unsigned value zero-extends: 3000000000 stays 3000000000.
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.Int64Type }] = OpCodes.Conv_U8;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt32Type, TypeManager.UInt64Type }] = OpCodes.Conv_U8;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.Int32Type }] = OpCodes.Conv_I4;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            // Both types are 64-bit, so Nop reinterprets the bits; Int64 -1 becomes UInt64
            // 18446744073709551615.
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.UInt64Type }] = OpCodes.Nop;
            uncheckedConvertionsMap[new Type[] { TypeManager.Int64Type, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int32Type }] = OpCodes.Conv_I4;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.Int64Type }] = OpCodes.Nop;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.DoubleType }] = OpCodes.Conv_R_Un;
            uncheckedConvertionsMap[new Type[] { TypeManager.UInt64Type, TypeManager.SingleType }] = OpCodes.Conv_R_Un;
            uncheckedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.CharType, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            // Floating sources are truncated toward zero, so 3.9 gives 3. Unlike integer
            // narrowing, an out-of-range float in an unchecked conversion does not wrap; the
            // runtime leaves that result unspecified.
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int32Type }] = OpCodes.Conv_I4;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.Int64Type }] = OpCodes.Conv_I8;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.UInt64Type }] = OpCodes.Conv_U8;
            uncheckedConvertionsMap[new Type[] { TypeManager.SingleType, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.SByteType }] = OpCodes.Conv_I1;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.ByteType }] = OpCodes.Conv_U1;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int16Type }] = OpCodes.Conv_I2;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt16Type }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int32Type }] = OpCodes.Conv_I4;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt32Type }] = OpCodes.Conv_U4;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.Int64Type }] = OpCodes.Conv_I8;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.UInt64Type }] = OpCodes.Conv_U8;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.CharType }] = OpCodes.Conv_U2;
            uncheckedConvertionsMap[new Type[] { TypeManager.DoubleType, TypeManager.SingleType }] = OpCodes.Conv_R4;

            return uncheckedConvertionsMap;
        }

        /// <summary>
        /// Static initializers run in textual order when OPCodeCast is first initialized, and each
        /// init method reads TypeManager's type fields, so those must already be set. The tables
        /// are built once and shared by every instance, and nothing in this class writes to them
        /// afterwards.
        /// </summary>
        private static Dictionary<Type[], OpCode> checkedConvertionsMap = initCheckedConvertions();
        private static Dictionary<Type[], OpCode> uncheckedConvertionsMap = initUncheckedConvertions();
        private static Dictionary<Type, OpCode> simpleUncheckedConvertonsmap = initSimpleUncheckedConvertonsmap();

        /// <summary>
        /// The public setter lets the opcode chosen by the constructor be replaced after
        /// construction.
        /// </summary>
        public OpCode ConvertionOPCode
        {
            get
            {
                return convertionOpCode;
            }
            set
            {
                convertionOpCode = value;
            }
        }

        /// <summary>
        /// Looks up the exact {from, to} pair in the unchecked table first and, if it is absent,
        /// takes the plain conversion for the target alone. Example: Int32 to Int64 misses the pair
        /// table and gets Conv_I8 from the fallback, while UInt32 to Int64 hits its pair entry,
        /// Conv_U8. A target missing from both tables throws KeyNotFoundException from the indexer,
        /// so callers must pass only these primitive numeric types.
        /// </summary>
        public OPCodeCast(Type from, Type to, Expr e)
          : base(e)
        {
            // A new array on each call; TypePairComparer makes it match stored keys by content
            // rather than by reference.
            Type[] types = new Type[] { from, to };
            if (!uncheckedConvertionsMap.TryGetValue(types, out convertionOpCode)) {
                convertionOpCode = simpleUncheckedConvertonsmap[to];
            }
            // The node's result type is the target, whichever table supplied the opcode.
            Descriptor = TypeDescriptorManager.GetTypeDescriptor(to);
        }   
    }

    /// <summary>
    /// Cast node whose result type is always decimal; instead of an opcode it carries a
    /// ConstructorInfo from the caller.
    /// </summary>
    public class ToDecimalCast: EmptyCast
    {
        ConstructorInfo decimalConstructor;
        
        /// <summary>
        /// Same null check and double dispatch as OPCodeCast, binding to the overload for
        /// ToDecimalCast.
        /// </summary>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        public ConstructorInfo DecimalConstructor
        {
            get
            {
                return decimalConstructor;
            }
            set 
            { 
                decimalConstructor = value; 
            }
        }

        /// <summary>
        /// ci is stored without checks, and Descriptor is set to TypeDescriptorManager.DecimalType
        /// regardless of what ci is.
        /// </summary>
        public ToDecimalCast(ConstructorInfo ci, Expr e)
            : base(e)
        {
            decimalConstructor = ci;
            Descriptor = TypeDescriptorManager.DecimalType;
        }
    }

    /// <summary>
    /// General cast node that carries an opcode picked by the caller plus both endpoint
    /// descriptors; unlike OPCodeCast it does no table lookup of its own.
    /// </summary>
    public class TypeCast : EmptyCast
    {
        TypeDescriptor from;
        TypeDescriptor to;
        OpCode opcode;

        /// <summary>
        /// Null check, then dispatch to the overload for TypeCast.
        /// </summary>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        public OpCode Opcode
        {
            get
            {
                return opcode;
            }
            set 
            { 
                opcode = value; 
            }
        }

        public TypeDescriptor From
        {
            get
            {
                return from;
            }
            set { from = value; }
        }

        public TypeDescriptor To
        {
            get 
            { 
                return to; 
            }
            set 
            { 
                to = value; 
            }
        }

        /// <summary>
        /// Descriptor is set to the same object as To. The To setter later changes only the field
        /// and not Descriptor, so the two can differ after construction.
        /// </summary>
        public TypeCast(OpCode opcode, TypeDescriptor from, TypeDescriptor to, Expr e)
            : base(e)
        {
            this.opcode = opcode;
            this.from = from;
            this.to = to;
            Descriptor = to;
        }
    }


    /// <summary>
    /// Cast node that keeps only the inner expression and the target descriptor the caller
    /// supplies; it keeps no opcode or source type.
    /// </summary>
    public class ArrayCast : EmptyCast
    {
        /// <summary>
        /// Null check, then dispatch to the overload for ArrayCast.
        /// </summary>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Descriptor is taken directly from toDescr and is not checked against the inner
        /// expression's type.
        /// </summary>
        public ArrayCast(Expr from, TypeDescriptor toDescr)
            : base(from)
        {
            Descriptor = toDescr;
        }
    }

    /// <summary>
    /// Wraps an expression without a target type or opcode of its own.
    /// </summary>
    public class UnreferenceValueTypeCast : EmptyCast
    {
        /// <summary>
        /// Null check, then dispatch to the overload for UnreferenceValueTypeCast.
        /// </summary>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException("visitor");
            }

            visitor.Visit(this);
        }

        /// <summary>
        /// Sets no Descriptor, so the node keeps whatever the EmptyCast constructor leaves there.
        /// </summary>
        public UnreferenceValueTypeCast(Expr from)
            : base(from)
        {
        }
    }
}
