/*
 * Collects CLR Type objects and caches TypeDescriptor instances so each type has one descriptor.
 * TypeManager holds typeof results, several under two names such as FloatType and SingleType.
 * TypeDescriptorManager creates descriptors lazily. CLR types go into one dictionary shared by all
 * threads and Fore type declarations into a dictionary private to each thread, which CheckFore
 * must create on a new thread before use.
 */
using System;
using Dorlalix.Fore.Ast;
using System.Collections.Generic;
using Dorlalix.Fore.CodeGen;

namespace Dorlalix.Fore
{
    public static class TypeManager
    {
        public static readonly Type SByteType = typeof(sbyte);
        public static readonly Type ByteType = typeof(byte);
        public static readonly Type Int16Type = typeof(short);
        public static readonly Type UInt16Type = typeof(ushort);
        public static readonly Type Int32Type = typeof(int);
        public static readonly Type UInt32Type = typeof(uint);
        public static readonly Type Int64Type = typeof(long);
        public static readonly Type UInt64Type = typeof(ulong);
        public static readonly Type CharType = typeof(char);
        public static readonly Type FloatType = typeof(float);
        public static readonly Type DoubleType = typeof(double);

        /// <summary>
        /// Aliases of the fields above: SingleType equals FloatType, ShortType equals Int16Type,
        /// IntType equals Int32Type and so on, so either name gives the same Type.
        /// </summary>
        public static readonly Type SingleType = typeof(float);
        public static readonly Type DecimalType = typeof(decimal);
        public static readonly Type ShortType = typeof(short);
        public static readonly Type UshortType = typeof(ushort);
        public static readonly Type IntType = typeof(int);
        public static readonly Type UintType = typeof(uint);
        public static readonly Type LongType = typeof(long);
        public static readonly Type UlongType = typeof(ulong);
        public static readonly Type BoolType = typeof(bool);
        public static readonly Type StringType = typeof(string);
        public static readonly Type ObjectType = typeof(object);
        public static readonly Type ArrayType = typeof(System.Array);
        public static readonly Type DelegateType = typeof(System.Delegate);
        public static readonly Type ValueTypeType = typeof(System.ValueType);
        public static readonly Type IntPtrType = typeof(IntPtr);
        public static readonly Type TypeType = typeof(Type);
        public static readonly Type VoidType = typeof(void);
        public static readonly Type ExceptionType = typeof(Exception);
        /// <summary>
        /// Parameter type of the Array.SetValue and GetValue overloads that take an index array.
        /// </summary>
        public static readonly Type IntArrType = typeof(int[]);
        public static readonly Type IEnumeratorType = typeof(System.Collections.IEnumerator);
        public static readonly Type IAsyncResultType = typeof(IAsyncResult);

        public static readonly Type ModifersType = typeof(Modifers);
        public static readonly Type EnumType = typeof(Enum);
        public static readonly Type MulticastDelegateType = typeof(MulticastDelegate);

        public static readonly Type AsyncCallbackType = typeof(AsyncCallback);

        /// <summary>
        /// These two fields are named after the types they hold; IntPtr is the same Type as
        /// IntPtrType.
        /// </summary>
        public static readonly Type UIntPtr = typeof(UIntPtr);
        public static readonly Type IntPtr = typeof(IntPtr);
    }

    public static class TypeDescriptorManager
    {
        #region For CLR Types

        /// <summary>
        /// One descriptor per CLR type for the life of the process; this field must stay declared
        /// above the cached fields below, which fill it during static initialization.
        /// </summary>
        private static Dictionary<Type, TypeDescriptor> clrDict = new Dictionary<Type, TypeDescriptor>();

        #endregion

        #region For Fore

        /// <summary>
        /// With ThreadStatic the initializer runs only on the thread that initializes the class; on
        /// any other thread the field starts null, and CheckFore must run there before
        /// GetTypeDescriptor or ClearFore.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<TypeDeclObj, TypeDescriptor> foreDict = new Dictionary<TypeDeclObj, TypeDescriptor>();

        public static void CheckFore()
        {
            if (foreDict == null)
            {
                foreDict = new Dictionary<TypeDeclObj, TypeDescriptor>();
            }
        }

        /// <summary>
        /// Clears only the calling thread's descriptors; the next lookup of a declaration creates a
        /// new descriptor.
        /// </summary>
        public static void ClearFore()
        {
            foreDict.Clear();
        }

        public static object tdmLock = new object();

        #endregion

        /// <summary>
        /// Returns the cached descriptor or creates and caches one, so two lookups of typeof(int)
        /// give the same instance and descriptors can be compared by reference.
        /// </summary>
        public static TypeDescriptor GetTypeDescriptor(Type key)
        {
            TypeDescriptor value;
            if (!clrDict.TryGetValue(key, out value))
            {
                value = new TypeDescriptor(key);
                clrDict.Add(key, value);
            }
            return value;
        }

        public static TypeDescriptor GetTypeDescriptor(TypeDeclObj key)
        {
            TypeDescriptor value;
            if (!foreDict.TryGetValue(key, out value))
            {
                value = new TypeDescriptor(key);
                foreDict.Add(key, value);
            }
            return value;
        }

        /// <summary>
        /// Static initializers run in declaration order after clrDict exists, so each of these is
        /// the same instance that GetTypeDescriptor later returns for that Type.
        /// </summary>
        private static TypeDescriptor decimalType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.DecimalType);
        private static TypeDescriptor delegateType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.DelegateType);
        private static TypeDescriptor valueTypeType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.ValueTypeType);
        private static TypeDescriptor objectType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.ObjectType);
        private static TypeDescriptor intPtrType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.IntPtrType);
        private static TypeDescriptor voidType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.VoidType);
        private static TypeDescriptor asyncCallbackType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.AsyncCallbackType);
        private static TypeDescriptor iAsyncResultType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.IAsyncResultType);
        private static TypeDescriptor intType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.IntType);
        private static TypeDescriptor boolType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.BoolType);
        private static TypeDescriptor floatType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.FloatType);
        private static TypeDescriptor exceptionType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.ExceptionType);
        private static TypeDescriptor uint64Type = TypeDescriptorManager.GetTypeDescriptor(TypeManager.UInt64Type);
        private static TypeDescriptor int64Type = TypeDescriptorManager.GetTypeDescriptor(TypeManager.Int64Type);
        private static TypeDescriptor byteType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.ByteType);
        private static TypeDescriptor multicastDelegateType = TypeDescriptorManager.GetTypeDescriptor(TypeManager.MulticastDelegateType);

        /// <summary>
        /// Unlike the read-only properties below, Int64Type, Uint64Type and ByteType can be
        /// replaced; doing so changes only what the property returns, not the entry
        /// GetTypeDescriptor hands out.
        /// </summary>
        public static TypeDescriptor Int64Type
        {
            get { return int64Type; }
            set { int64Type = value; }
        }

        public static TypeDescriptor Uint64Type
        {
            get { return uint64Type; }
            set { uint64Type = value; }
        }

        public static TypeDescriptor ByteType
        {
            get { return byteType; }
            set { byteType = value; }
        }

        /// <summary>
        /// Read-only access to a descriptor cached at startup.
        /// </summary>
        public static TypeDescriptor DecimalType
        {
            get { return decimalType; }
        }

        public static TypeDescriptor DelegateType
        {
            get { return delegateType; }
        }

        public static TypeDescriptor ValueTypeType
        {
            get { return valueTypeType; }
        }

        public static TypeDescriptor ObjectType
        {
            get { return objectType; }
        }

        public static TypeDescriptor IntPtrType
        {
            get { return intPtrType; }
        }

        public static TypeDescriptor VoidType
        {
            get { return voidType; }
        }

        public static TypeDescriptor AsyncCallbackType
        {
            get { return asyncCallbackType; }
        }

        public static TypeDescriptor IAsyncResultType
        {
            get { return iAsyncResultType; }
        }

        public static TypeDescriptor IntType
        {
            get { return intType; }
        }

        public static TypeDescriptor BoolType
        {
            get { return boolType; }
        }

        public static TypeDescriptor FloatType
        {
            get { return floatType; }
        }

        public static TypeDescriptor ExceptionType
        {
            get { return exceptionType; }
        }

        public static TypeDescriptor MulticastDelegateType
        {
            get { return multicastDelegateType; }
        }
    }
}
