/*
 * Picks the System.Array SetValue or GetValue overload to use for an array of a given rank. Both
 * tables are resolved once by reflection when the class is first used; ranks 1 to 3 take the
 * overloads with that many int indices and higher ranks take the overload with an int[] of
 * indices.
 */
using System;
using System.Reflection.Emit;
using System.Reflection;

namespace Dorlalix.Fore.CodeGen.Util
{
    static class ArrayUtil
    {
        /// <summary>
        /// Order matters: index 0 to 2 hold the overloads with one to three int indices and index 3
        /// the int[] overload; in each the value argument comes first.
        /// </summary>
        static MethodInfo[] setMethods = new MethodInfo[] { 
            TypeManager.ArrayType.GetMethod("SetValue", 
                new Type[]{TypeManager.ObjectType, TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("SetValue", 
                new Type[]{TypeManager.ObjectType, TypeManager.IntType, TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("SetValue", 
                new Type[]{TypeManager.ObjectType, TypeManager.IntType, TypeManager.IntType, TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("SetValue", 
                new Type[]{TypeManager.ObjectType, TypeManager.IntArrType})
            };
        static MethodInfo[] getMethods = new MethodInfo[] { 
            TypeManager.ArrayType.GetMethod("GetValue", 
                new Type[]{TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("GetValue", 
                new Type[]{TypeManager.IntType, TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("GetValue", 
                new Type[]{TypeManager.IntType, TypeManager.IntType, TypeManager.IntType}),
            TypeManager.ArrayType.GetMethod("GetValue", 
                new Type[]{TypeManager.IntArrType})
            };

        /// <summary>
        /// Rank 2 returns SetValue(object, int, int); rank 5 falls to default and, being above 3,
        /// returns the int[] overload; rank 0 or a negative rank returns null, which callers must
        /// handle.
        /// </summary>
        internal static MethodInfo getSetMethod(int rank)
        {
            switch (rank)
            {
                case 1: return setMethods[0];
                case 2: return setMethods[1];
                case 3: return setMethods[2];
                default:
                    if (rank <= 3)
                    {
                        return null;
                    }
                    else
                    {
                        return setMethods[3];
                    }
            }
        }

        /// <summary>
        /// Mirrors getSetMethod over getMethods: ranks 1 to 3 use the int-index overloads, ranks
        /// above 3 the int[] overload, and 0 or less gives null.
        /// </summary>
        internal static MethodInfo getGetMethod(int rank)
        {
            switch (rank)
            {
                case 1: return getMethods[0];
                case 2: return getMethods[1];
                case 3: return getMethods[2];
                default:
                    if (rank <= 3)
                    {
                        return null;
                    }
                    else
                    {
                        return getMethods[3];
                    }
            }
        }
    }
}
