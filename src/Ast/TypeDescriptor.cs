/*
 * Describes one type for the compiler's AST in one of three forms, chosen by which field is set: a
 * CLR type read through reflection, a type declared in script source (a TypeDeclObj), or only a
 * name when neither is known. Almost every query about kind, name, equality, base type, interfaces
 * and members branches on that form. Member lookups go through two per-instance dictionaries,
 * methodCache and memberCache. Each is filled on first use and then read by later calls, and
 * method lookup also reads the base type's cache. Overload choice first keeps candidates whose
 * parameters accept the arguments through CastUtil.IsCastAvailable, then compares them in pairs
 * with CastUtil.BetterCast.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Globalization;
using System.ComponentModel;
 
using System.Xml.Serialization;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// The kind of a descriptor is not stored but recomputed from the two fields below on every
	/// call to DescriptorType. Equality is by value through the overloaded operators and Equals, so
	/// two descriptors wrapping the same non-array CLR Type compare equal even when they are
	/// separate objects.
	/// </summary>
	public class TypeDescriptor : Descriptor
	{
        /// <summary>
        /// Set for CLR types. DescriptorType tests it before foreType, so a descriptor with both
        /// fields set counts as System.
        /// </summary>
        private Type clrType;
        /// <summary>
        /// Set for types declared in script source; used by the Internal branches when clrType is
        /// null.
        /// </summary>
        private TypeDeclObj foreType;

        /// <summary>
        /// Builds a fresh list on every read, so callers may change it without touching the type.
        /// </summary>
        public IList<EventDescriptor> EventList
        {
            get
            {
                IList<EventDescriptor> list = new List<EventDescriptor>();
                
                // GetEvents() without binding flags returns the public events of the CLR type,
                // declared or inherited.
                if (IsSystem)
                {
                    EventInfo[] eiList = clrType.GetEvents();
                    foreach (EventInfo ei in eiList)
                    {
                        list.Add(new EventDescriptor(ei));
                    }
                }
                else
                    if (IsInternal)
                    {
                        // Only class and interface declarations carry an event list here; enums
                        // and other declarations, like undefined descriptors, yield an empty list.
                        if (foreType is ClassDecl || foreType is InterfaceDecl)
                        {
                            IList<EventDecl> declList;
                            if (foreType is ClassDecl)
                                declList = (foreType as ClassDecl).EventList;
                            else
                                declList = (foreType as InterfaceDecl).EventList;
                            foreach (EventDecl ed in declList)
                            {
                                list.Add(new EventDescriptor(ed));
                            }
                        }
                    }

              return list;
            }
        }

		//=====================Аттрибуты================================
		#region Аттрибуты

        [XmlIgnore]
        public bool IsPublic
		{
			// Internal types test the Public bit of the combined modifiers and system types ask
			// reflection; an undefined descriptor is never public.
			get
			{
				if (IsInternal)
					return ((foreType.TotalModifers & Modifers.Public) == Modifers.Public);
				else if (IsSystem)
					return clrType.IsPublic; 
				
				return false;
			}
		}

        /// <summary>
        /// Имя типа (для массива - вид "array [ ] of ...")
        /// </summary>
        public override LongName Name
        {
            // IsArray() is true only for system descriptors, so the composed "array [ ... ] of"
            // form appears only for CLR array types, or for System.Array once an element type has
            // been assigned. In that case the stored name is ignored.
            get
            {
                if (IsArray() && ArrayType != null)
                {
                    string arrayName = "array [ ";
                    if (ArrayRank != null && ArrayRank.Rank > 1)
                    {
                        // Adds one ", " per extra dimension. For a rank-2 array of integers this
                        // gives "array [ , " and then "array [ , ] of System.Int32", because the
                        // element's Name is the namespace-qualified name set by the Type
                        // constructor.
                        for (int i = 0; i < ArrayRank.Rank - 1; i++)
                            arrayName += ", ";
                    }
                    arrayName = arrayName + "] of " + ArrayType.NameWithGenerics;
                    return new LongName(arrayName);
                }
                // A non-empty stored name wins over both fallbacks. For descriptors built from a
                // Type this is the namespace-qualified name set in that constructor.
                if (!string.IsNullOrEmpty(name.ToString()))
                    return name;
                // The fallbacks apply only when no name was stored; an undefined descriptor with
                // no name yields an empty LongName.
                if (IsInternal)
                    return new LongName(foreType.Name.ToString());
                if (IsSystem)
                    return new LongName(clrType.Name);
                return new LongName("");
            }
            // Writes the stored name, but array descriptors matched above still report the
            // composed name.
            set { name = value; }
        }

        /// <summary>
        /// Имя типа вместе с параметрами дженерика
        /// </summary>
        public string NameWithGenerics
        {
            // Appends each generic argument recursively, so nesting is kept. Example: Name "List"
            // with arguments for Int32 and String gives "List<System.Int32, System.String>".
            get
            {
                string result = Name.ToString();
                if (GenericParams.Count > 0)
                {
                    result += "<";
                    foreach (TypeDescriptor td in GenericParams)
                        result = result + td.NameWithGenerics + ", ";
                    // Strips the trailing ", " left by the last argument; the loop has added at
                    // least one, so two characters are always there to remove.
                    result = result.Remove(result.Length - 2);
                    result += ">";
                }
                return result;
            }
        }

		#region HasCoClass
        /// <summary>
        /// Set to true by GetConstructors when a CLR type has no constructors of its own but
        /// carries a CoClassAttribute. Nothing in this class resets it to false.
        /// </summary>
        private bool hasCoClass = false;
		public bool HasCoClass
		{
			get { return hasCoClass; }
			set{ hasCoClass = value;}
		}
		#endregion
		#endregion

		#region Выполнить действие обхода AST
		/// <summary>
		/// Выполнить действие обхода AST
		/// </summary>
		/// <param name="visitor">Посетитель</param>
		/// <exception cref="ArgumentNullException">Параметр <paramref name="visitor"/> равен <c>null</c>.</exception>
		/// <remarks>Аргумент <paramref name="visitor"/> не должен равняться null.</remarks>
		public override void AcceptVisitor(IAstVisitor visitor)
		{
			// Rejects a null visitor before dispatch, so Visit is never called with a null
			// receiver.
			if(visitor == null) 
				throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}
		#endregion
        #region ArrayRank, ArrayInit, ArrayType
        /// <summary>
        /// Stored rank; for CLR array types the ArrayRank getter builds and caches it on first
        /// read.
        /// </summary>
        private RankSpecifier arrayRank;
        /// <summary>
        /// Array initializer expression, held for the AST and not read by any logic in this class.
        /// </summary>
        private ArrayInitializerExpr arrayInit;
        /// <summary>
        /// Stored element type. For CLR array types the ArrayType getter ignores it and asks the
        /// manager for the element type.
        /// </summary>
        private TypeDescriptor arrayType;

        public bool IsStruct
        {
            // A system type is a struct when it is a value type that is not primitive, not decimal
            // and not an enum. DateTime qualifies, while Int32, Decimal and any enum do not.
            // Script types defer to the class declaration's own flag, and everything else is
            // false.
            get
            {
                if (IsSystem)
                    return clrType.IsValueType
                        && !clrType.IsPrimitive
                        && clrType != typeof(decimal)
                        && !clrType.IsEnum;
                if (foreType is ClassDecl)
                    return ((ClassDecl)foreType).IsStruct;
                return false;
            }
        }

        /// <summary>
        /// Only system types can match, by identity against the static table. Decimal counts as a
        /// float type here.
        /// </summary>
        public bool IsFloatType
        {
            get
            {
              return IsSystem && Array.IndexOf(floatTypes, clrType) != -1;
            }
        }
        /// <summary>
        /// Only system types can match. Char and Boolean are not in the table, so they are not
        /// numeric.
        /// </summary>
        public bool IsNumericType
        {
            get
            {
              return IsSystem && Array.IndexOf(numericTypes, clrType) != -1;
            }
        }

        /// <summary>
        /// Eleven CLR types: the eight integer types plus float, double and decimal.
        /// </summary>
        private static Type[] numericTypes = {
							   TypeManager.SByteType,
							   TypeManager.ByteType,
							   TypeManager.ShortType,
							   TypeManager.UshortType,
							   TypeManager.IntType,
							   TypeManager.UintType,
							   TypeManager.LongType,
							   TypeManager.UlongType,
							   TypeManager.FloatType,
							   TypeManager.DoubleType,
							   TypeManager.DecimalType
						   };
        /// <summary>
        /// Subset of numericTypes that IsFloatType treats as non-integer.
        /// </summary>
        private static Type[] floatTypes = {
							   TypeManager.FloatType,
							   TypeManager.DoubleType,
							   TypeManager.DecimalType
						   };

        /// <summary>
        /// Maps each built-in CLR type to the keyword ToString prints for it. For example, Int32
        /// becomes "integer", UInt32 "uinteger" and Boolean "boolean".
        /// </summary>
        static Dictionary<Type, string> initDefaultTypesnames()
        {
            Dictionary<Type, string> dict = new Dictionary<Type, string>();
            dict[TypeManager.ShortType] = "short";
            dict[TypeManager.UshortType] = "ushort";
            dict[TypeManager.ByteType] = "byte";
            dict[TypeManager.SByteType] = "sbyte";
            // The script keyword for Int32 is "integer" and not "int", so printed names follow the
            // script language.
            dict[TypeManager.IntType] = "integer";
            dict[TypeManager.LongType] = "long";
            dict[TypeManager.DoubleType] = "double";
            dict[TypeManager.FloatType] = "float";
            dict[TypeManager.UlongType] = "ulong";
            dict[TypeManager.UintType] = "uinteger";
            dict[TypeManager.CharType] = "char";
            dict[TypeManager.BoolType] = "boolean";
            dict[TypeManager.StringType] = "string";
            dict[TypeManager.ObjectType] = "object";
            dict[TypeManager.DecimalType] = "decimal";
            return dict;
        }

        /// <summary>
        /// Built once by the static initializer and shared by every instance; nothing in this class
        /// writes to it afterwards.
        /// </summary>
        static Dictionary<Type, string> defaultTypesNames = initDefaultTypesnames();

        /// <summary>
        /// For a script type this returns the name as written in the source, and for a descriptor
        /// that is not resolved yet its name.
        /// </summary>
        public override string ToString()
        {
            // Keyword spelling wins for built-in CLR types. Other CLR types use Type.ToString(),
            // which for a constructed generic includes the argument list, e.g.
            // "System.Collections.Generic.List`1[System.Int32]".
            if (IsSystem)
            {
                string value;
                // TryGetValue avoids a second lookup and covers CLR types that have no keyword.
                if (defaultTypesNames.TryGetValue(clrType, out value))
                    return value;
                else
                    return clrType.ToString();
            }
            else if (foreType != null)
                return foreType.Name.OriginalValue;
            else
                return Name.ToString();
        }

        /// <summary>
        /// Размерность массива
        /// </summary>
        public RankSpecifier ArrayRank
        {
            get
            {
                // Builds a rank only for CLR array types that have none stored. For int[,] that is
                // two dimensions, each with a zero lower bound marked omitted and a zero size
                // marked present.
                if (arrayRank == null && IsSystem && ClrType.IsArray)
                {
                    int rank = ClrType.GetArrayRank();
                    
                    List<Expr> lowerBounds = new List<Expr>(rank);
                    List<Expr> sizes = new List<Expr>(rank);
                    List<bool> isOmittedSizes = new List<bool>(rank);
                    List<bool> isOmittedLowerBounds = new List<bool>(rank);
                    // One IntLiter instance serves as every lower bound and size of the
                    // synthesized rank.
                    Expr zeroBound = new IntLiter(0);
                    for (int i = 0; i < rank; i++)
                    {
                        lowerBounds.Add(zeroBound);
                        sizes.Add(zeroBound);
                        isOmittedSizes.Add(false);
                        isOmittedLowerBounds.Add(true);
                    }
                    // Cached in the field, so repeated reads return the same RankSpecifier. Equals
                    // depends on this when it first tries a reference comparison of ranks.
                    arrayRank = new RankSpecifier(lowerBounds, sizes, isOmittedSizes, isOmittedLowerBounds);
                }

                return arrayRank;
            }
            // A stored value also takes precedence for CLR arrays, because the getter only
            // synthesizes a rank when the field is null.
            set { arrayRank = value; }
        }
        /// <summary>
        /// Инициализация массива
        /// </summary>
        public ArrayInitializerExpr ArrayInit
        {
            get { return arrayInit; }
            set { arrayInit = value; }
        }
		/// <summary>
		/// Тип массива
		/// </summary>
		public TypeDescriptor ArrayType
		{
            get
            {
                // A CLR array type reports its element type from the manager on every read,
                // whatever was assigned through the setter.
                if( IsSystem && ClrType.IsArray)
                    return TypeDescriptorManager.GetTypeDescriptor(ClrType.GetElementType());
                return arrayType;
            }
            set
            {
                arrayType = value;
            }
		}
        #endregion        
        /// <summary>
		/// Конструктор копии для массивов
		/// </summary>
		public TypeDescriptor(LongName name,RankSpecifier rank,TypeDescriptor arrayType):this(name)
		{
            // The base constructor leaves clrType and foreType null, so this array descriptor is
            // of the Undefined kind. IsArray() therefore returns false for it, and Equals compares
            // it with other undefined descriptors by name only.
            arrayRank = rank;
			this.arrayType=arrayType;
		}
        /// <summary>
		/// Является дескриптор массивом
		/// </summary>
        public bool IsArray()
        {
            // True for System.Array itself and for any CLR array type such as int[]; script and
            // undefined descriptors are never arrays here.
            if( IsSystem && ClrType != null)
                if( ClrType == TypeManager.ArrayType || ClrType.IsArray)
                    return true;
            return false;
        }
        /// <summary>
        /// является ли дескриптор делегатом
        /// </summary>
        public bool IsDelegate()
        {
            // Passes classesOnly as true, so only the base-class chain is searched for
            // System.Delegate and interfaces are not considered.
            return IsDerivedFrom(TypeDescriptorManager.DelegateType, true);
        }
        #region GenericParams
        /// <summary>
        /// Starts empty and is never null unless the setter assigns null. The setter stores the
        /// caller's list itself, so later changes to that list show up here.
        /// </summary>
        private IList<TypeDescriptor> genericParams = new List<TypeDescriptor>();
        
		public bool HasGenericParams()
        {
			return genericParams.Count != 0;
        }

        [XmlIgnore]
        public bool HasForeGenericParam
        {
            // Recurses into each argument, so a script type nested at any depth counts.
            // List<List<MyClass>> is true when MyClass is declared in script.
            get
            {
                foreach (TypeDescriptor td in genericParams)
                {
                    if (td.IsInternal)
                        return true;
                    if (td.HasForeGenericParam)
                        return true;
                }
                return false;
            }
        }

        public IList<TypeDescriptor> GenericParams
        {
            get { return genericParams; }
            set { genericParams = value; }
        }
        
        #endregion


        /// <summary>
        /// The reference test covers both sides being null. The casts to object keep the null
        /// checks from calling this operator again.
        /// </summary>
        public static bool operator ==(TypeDescriptor compareFrom, TypeDescriptor compareTo)
        {
            // Same object, or both null, is equal without calling Equals.
            if (object.ReferenceEquals(compareTo, compareFrom))
                return true;

            // Exactly one null side makes the operands unequal.
            if (((object)compareFrom) == null)
                return false;

            if (((object)compareTo) == null)
                return false;

            return (compareFrom.Equals(compareTo));
        }

        /// <summary>
        /// Mirror of ==, with each result negated, so both operators agree on every input.
        /// </summary>
        public static bool operator !=(TypeDescriptor compareFrom, TypeDescriptor compareTo)
        {
            if (object.ReferenceEquals(compareTo, compareFrom))
                return false;

            if (((object)compareFrom) == null)
                return true;

            if (((object)compareTo) == null)
                return true;

            return !(compareFrom.Equals(compareTo));
        }

        /// <summary>
        /// Descriptors of different kinds are never equal, and neither is a non-TypeDescriptor
        /// argument.
        /// </summary>
        public override bool Equals(object obj)
        {
            TypeDescriptor inObj = obj as TypeDescriptor;
            if (inObj == null)
                return false;
            
            // Two script types compare their declarations with TypeDeclObj's == operator.
            if (IsInternal && inObj.IsInternal)
            {
                return ForeType == inObj.ForeType;
            }
            else
                if (IsSystem && inObj.IsSystem)
                {
                    // Used when both sides are System.Array or CLR array types. They match when
                    // their element types match and their ranks match by reference or by
                    // RankSpecifier.Equals.
                    if ((ClrType == TypeManager.ArrayType || ClrType.IsArray) &&
                        (inObj.ClrType == TypeManager.ArrayType || inObj.ClrType.IsArray))
                    {
                        // The overloaded == recurses into Equals for the element descriptors. Two
                        // int[] descriptors pass here, and their separately synthesized ranks then
                        // fall through to RankSpecifier.Equals.
                        if (ArrayType == inObj.ArrayType)
                        {
                            if (ArrayRank == inObj.ArrayRank)
                                return true;
                            // A null rank on this side equals only a null rank on the other side,
                            // which the reference test above has already accepted.
                            return ArrayRank != null && ArrayRank.Equals(inObj.ArrayRank);
                        }
                        else
                            if (ArrayType != null)
                            {
                                if (ArrayType.Equals(inObj.ArrayType))
                                {
                                    if (ArrayRank == inObj.ArrayRank)
                                        return true;
                                    return ArrayRank != null && ArrayRank.Equals(inObj.ArrayRank);
                                }
                                else
                                    return false;
                            }
                            else
                                return false;
                    }

                    // Also reached when only one side is an array, in which case the CLR types
                    // decide.
                    return ClrType == inObj.ClrType;
                }
                else
                    if (IsUndefined && inObj.IsUndefined)
                        return Name.Equals(inObj.Name);
                    
            // Mixed kinds, for example a script type against a CLR type, end here as not equal.
            return false;
        }


        /// <summary>
        /// Two script declarations count as the same when their full names match ignoring case
        /// under the invariant culture, so "A.B" matches "a.b". Any other pairing gives false.
        /// </summary>
        public bool PartialsEquals(TypeDescriptor obj)
        {
            bool ret = false;
            if (IsInternal && obj.IsInternal && ForeType != null && obj.ForeType != null)
                ret = this.FullName.Equals(obj.FullName, StringComparison.InvariantCultureIgnoreCase);
            else
                ret = false;
            return ret;
        }

        /// <summary>
        /// Uses Descriptor's hash. Dictionaries keyed by TypeDescriptor, as in GetAllMethodsHelp,
        /// bucket keys by this hash and then match them with Equals above.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Keyed by method name with an invariant case-insensitive comparer. It is filled in bulk
        /// by FillMethodCache while empty, and GetMethods also adds per-name entries for script
        /// types.
        /// </summary>
        [XmlIgnore]
        Dictionary<string, IList<MethodDescriptor>> methodCache = new Dictionary<string, IList<MethodDescriptor>>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Keyed by the invariant upper-cased name with the default case-sensitive comparer, so
        /// every writer and reader upper-cases names first. It holds fields, properties, events,
        /// and methods when filled by GetAllMembersSysHelp.
        /// </summary>
        [XmlIgnore]
        Dictionary<string, IList<Descriptor>> memberCache = new Dictionary<string, IList<Descriptor>>();

        /// <summary>
        /// Leaves both clrType and foreType null, so the descriptor is of the Undefined kind until
        /// one of them is set.
        /// </summary>
        public TypeDescriptor()
        {
        }
        /// <summary>
        /// False for script and undefined descriptors even when type is null.
        /// </summary>
        public bool IsClrType(Type type)
        {
            return IsSystem && ClrType == type;
        }
        
		/// <summary>
		/// Конструктор дескриптора типа CLR
		/// </summary>
		/// <param name="clrType">Тип CLR</param>
        public TypeDescriptor(Type clrType)
		{
			// A null type would leave the descriptor undefined while being built as a CLR one, so
			// it is rejected.
			if (clrType == null)
				throw new ArgumentNullException("clrType");
			this.clrType = clrType;
            // FullName is null for some types, such as generic parameters, and Name is used then.
            String cname = clrType.FullName ?? clrType.Name;
            // For generic types the name is built as namespace plus reflection name instead, so
            // List<int> becomes "System.Collections.Generic.List`1" without the bracketed argument
            // list that FullName carries.
            if (clrType.IsGenericType)
            {
                cname = clrType.Namespace + "." + clrType.Name;
            }
            // Name and OriginalValue get the same string; for generic types the backtick arity
            // stays in both.
            this.Name = new LongName(cname);
            this.OriginalValue = cname;
		}
		/// <summary>
		/// Конструктор дескрипторов типов пользователя
		/// </summary>
		/// <param name="foreType">Тип пользователя</param>
		public TypeDescriptor(TypeDeclObj foreType)
		{
			// Name and source spelling are taken from the declaration; the Name getter later
			// returns this stored name in preference to the declaration's.
			if (foreType == null)
				throw new ArgumentNullException("foreType");
			this.Name = foreType.Name;
            this.OriginalValue = foreType.OriginalValue;
			this.foreType = foreType;
			
		}
		/// <summary>
		/// Конструктор для неопределенного описателя типа
		/// </summary>
		public TypeDescriptor(LongName name) : base(name) { }

		/// <summary>
		/// Конструктор для неопределенного описателя типа с дженериком
		/// </summary>
		public TypeDescriptor(LongName name,TypeDescriptor[] typeParams) : base(name)
        {
            // Copies the elements into this descriptor's own list, so later changes to the array
            // do not affect it.
            foreach (TypeDescriptor td in typeParams)
                genericParams.Add(td);
        }
        /// <summary>
		/// Абстрактный ли тип
		/// </summary>
		public bool IsAbstract()
		{
			// System types ask reflection; every other kind reads the Abstract bit of the
			// declaration's combined modifiers.
			if (IsSystem)
				return clrType.IsAbstract;
			else
				return ((int)(foreType.TotalModifers & Modifers.Abstract) == (int)Modifers.Abstract);
		}
		/// <summary>
		/// Является ли тип "sealed"
		/// </summary>
		public bool IsFinal()
		{
			// CLR sealed maps to the script Final modifier on the declaration side.
			if (IsSystem)
				return clrType.IsSealed;
			else
				return ((int)(foreType.TotalModifers & Modifers.Final) == (int)Modifers.Final);
		}
		/// <summary>
		/// Вид дескриптора
		/// </summary>
        public override DescriptorType DescriptorType
		{
			// Recomputed on every call, so assigning ClrType or ForeType later changes the kind at
			// once.
			get
			{
				if (clrType != null)
					return DescriptorType.System; 
				else if (foreType != null) 
					return DescriptorType.Internal; 
				else
					return DescriptorType.Undefined;
			}
		}
        
        /// <summary>
        /// Setting this switches the descriptor's kind through DescriptorType. Nothing here clears
        /// methodCache or memberCache when it changes.
        /// </summary>
        public Type ClrType
        {
            get{ return clrType;}
            set{ clrType = value;}
        }
       

		/// <summary>
		/// Setting this makes the descriptor Internal only while clrType stays null.
		/// </summary>
		public TypeDeclObj ForeType
		{
			get{return foreType;}
			set{foreType = value;}
		}

		/// <summary>
		/// является ли тип типом-значением
		/// </summary>
		public bool IsValueType()
		{
			// System types answer directly. A script enum is a value type, and any other script
			// type counts when System.ValueType is reached through its base-class chain,
			// interfaces excluded.
			if ((int)this.DescriptorType == (int)DescriptorType.System)
				return clrType.IsValueType;
            // Script enums have System.Enum as their BaseType, but they are answered here without
            // walking the chain.
            if (foreType is EnumDecl)
				return true;
            // classesOnly true keeps interfaces out of the search.
            if (IsDerivedFrom(TypeDescriptorManager.ValueTypeType, true))
                return true;
            
            return false;
		}
		/// <summary>
		/// является ли тип интерфейсом
		/// </summary>
		public bool IsInterfaceType()
		{
			// Script types are interfaces exactly when their declaration is an InterfaceDecl.
			if ((int)this.DescriptorType == (int)DescriptorType.System)
				return clrType.IsInterface;
			else
				return foreType is InterfaceDecl;
		}
		/// <summary>
		/// Реализует ли тип этот интерфейс или его родителя
		/// </summary>
        public bool ImplementsInterface(TypeDescriptor iface)
		{
			// Searches classes and interfaces alike; the null check runs before IsDerivedFrom's
			// own.
			if (iface== null)
                throw new ArgumentNullException("iface");
			return IsDerivedFrom(iface);
		}
		/// <summary>
		/// Является ли предок этого тип предком 'parent'
		/// </summary>
		public bool HasParentOrInterface(TypeDescriptor parent)
		{
			// Same search as ImplementsInterface, including the type itself, its base classes and
			// all interfaces.
			if (parent == null)
                throw new ArgumentNullException("parent");
			return IsDerivedFrom(parent);
		}

		/// <summary>
		/// The last segment of the LongName, e.g. "C" for "A.B.C", or an empty string when the name
		/// has no segments.
		/// </summary>
		public string SimpleName
		{
			get
			{
                // Name is evaluated through the getter, so for array descriptors the last segment
                // comes from the composed name.
                if (Name == null || Name.Names.Count == 0)
					return "";
				else
					return Name.Names[Name.Names.Count - 1];
			}
		}
        /// <summary>
        /// является ли тип object
        /// </summary>
        /// <returns></returns>
        public bool IsObject() {
            // Identity with System.Object; script types never match, even if they derive from it.
            return DescriptorType == DescriptorType.System && clrType == TypeManager.ObjectType;
        }

        /// <summary>
        /// Находится ли в иерархии предков указанный тип
        /// </summary>
        public bool IsDerivedFrom(TypeDescriptor requiredBaseType)
        {
            // Includes interfaces in the search.
            return IsDerivedFrom(requiredBaseType, false);
        }

        /// <summary>
        /// Находится ли в иерархии классов (и интерфейснов - если classesOnly = false)
        /// </summary>
        public bool IsDerivedFrom(TypeDescriptor requiredBaseType, bool classesOnly)
        {
            // Searches in three stages: direct interfaces, then the base-class chain with each
            // base's interfaces, then level by level through the interfaces of all queued
            // interfaces. Any match returns true at once.
            if (requiredBaseType == null)
                throw new ArgumentNullException("requiredBaseType");

            // An interface's CLR BaseType is null, so object is accepted explicitly for
            // interfaces.
            if ( IsInterfaceType() && requiredBaseType.Equals(TypeDescriptorManager.ObjectType) )
                return true;

            // A type counts as derived from itself.
            if (Equals(requiredBaseType))
                return true;

            // Undefined or unresolved targets are only matched by the equality test above and
            // never by the hierarchy walk.
            if (requiredBaseType == null || requiredBaseType.IsUndefined || requiredBaseType.IsUnresolved)
                return false;

            TypeDescriptor[] interfaces = Interfaces;
            TypeDescriptor baseType = BaseType;
            // With neither a base type nor interfaces there is nothing to walk.
            if (baseType == null)
            {
                if (interfaces == null || interfaces.Length == 0)
                    return false;
            }

            // Interfaces met along the way are queued here for the level-by-level pass after the
            // class chain.
            List<TypeDescriptor> pending = new List<TypeDescriptor>();
            TypeDescriptor next = BaseType;
            bool isFirstBase = true;

            // Interfaces of this type are tested first, before any base class.
            if (!classesOnly)
            {
                if (isFirstBase && interfaces != null)
                    foreach (TypeDescriptor iface in interfaces)
                    {
                        if (iface.Equals(requiredBaseType))
                            return true;
                        pending.Add(iface);
                    }
            }
            // visitedTypes ends the walk if a script base list leads back to a type already seen.
            IList<TypeDescriptor> visitedTypes = new List<TypeDescriptor>();
            while (next != null)
            {
                // Uses Contains, which matches by Equals, so a repeated type ends the chain even
                // when a different descriptor object represents it.
                if (visitedTypes.Contains(next))
                    break;
                visitedTypes.Add(next);
                if (next.Equals(requiredBaseType))
                    return true;
                if (!classesOnly)
                {
                    if (next.Interfaces != null)
                        foreach (TypeDescriptor iface in next.Interfaces)
                        {
                            if (iface.Equals(requiredBaseType))
                                return true;
                            pending.Add(iface);
                        }
                }
                next = next.BaseType;
                isFirstBase = false;
            }

            // Keys are upper-cased with the invariant culture, so interfaces whose names differ
            // only in case are expanded once.
            Dictionary<String, Object> processed = new Dictionary<String, Object>();
            // The interfaces queued from the base classes are searched even when the type has no
            // direct interfaces.
            if (pending.Count != 0 || (interfaces != null && interfaces.Length != 0))
            {
                // Direct interfaces are appended here whatever classesOnly is, so the
                // level-by-level pass below starts from them as well.
                if (interfaces != null)
                    pending.AddRange(interfaces);

                List<TypeDescriptor> nextLevel;
                // Each round tests every queued interface and collects its unseen interfaces into
                // the next round, ending when a round adds nothing. Example: T implements I1 and
                // I1 extends I2; the first round tests I1 and queues I2, and the second round
                // finds I2.
                for (; pending != null && pending.Count != 0; pending = nextLevel)
                {
                    nextLevel = new List<TypeDescriptor>();
                    for (int i = 0; i < pending.Count; ++i)
                    {
                        if (pending[i].Equals(requiredBaseType))
                            return true;

                        // The queued interface's own name is recorded too, so it is not queued
                        // again when another interface lists it.
                        String name = pending[i].Name.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                        if (!processed.ContainsKey(name))
                            processed.Add(name, new object());

                        // Interfaces reached from several paths are queued once, by their
                        // upper-cased name.
                        foreach (TypeDescriptor td in pending[i].Interfaces)
                        {
                            name = td.Name.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture);
                            if (!processed.ContainsKey(name))
                            {
                                nextLevel.Add(td);
                                processed.Add(name, new object());
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Базовый тип для этого
        /// </summary>
        public TypeDescriptor BaseType
        {
            // Only the direct base is returned, not a chain.
            get
            {
                if (IsSystem)
                {
                    // System.Array with an assigned element type reports the manager's descriptor
                    // for System.Array itself rather than its CLR base.
                    if (clrType == TypeManager.ArrayType && ArrayType != null)
                        return TypeDescriptorManager.GetTypeDescriptor(TypeManager.ArrayType);
                    else
                        if (clrType.BaseType != null)
                            return TypeDescriptorManager.GetTypeDescriptor(clrType.BaseType);
                        else
                            return null;
                }
                else
                {
                    // Script types take their base from the declaration; undefined descriptors
                    // have none.
                    if (foreType != null)
                    {
                        // Script enums report System.Enum from the manager.
                        if (foreType is EnumDecl)
                            return TypeDescriptorManager.GetTypeDescriptor(TypeManager.EnumType);
                        else
                        {
                            // The first entry of the base list is the base type, whatever kind it
                            // is, so a script class listing only an interface reports that
                            // interface.
                            IList<TypeDescriptor> baseList = foreType.BaseList;
                            if (baseList != null && baseList.Count > 0)
                                return baseList[0];
                        }
                    }
                }
                return null;
            }
        }
        /// <summary>
		/// Полное имя типа
		/// </summary>
		public string FullName
		{
			// Descriptors that are neither system nor script use the declaration path and so need
			// foreType to be set.
			get
			{
				if (IsSystem)
				{
					// Arrays use the composed Name, e.g. "array [ ] of System.Int32", because
					// Type.FullName would not give the script form.
					if (IsArray())
						return Name.ToString();
					else
						return clrType.FullName;
				}
				else
					return System.String.Concat(foreType.Name);
			}
		}

		/// <summary>
		/// Возвращает аттрибуты соответствующие данному типу
		/// </summary>
		public TypeAttributes RetreiveTypeAttributes()
		{
			// Script modifiers are converted to CLR TypeAttributes by
			// EnumConverter.GenTypeAttributes.
			if (IsSystem) 
				return clrType.Attributes; 
			else 
				return Semantic.EnumConverter.GenTypeAttributes(foreType.TotalModifers);
		}
		/// <summary>
		/// Интерфейсы данного типа
		/// </summary>
		public TypeDescriptor[] Interfaces
		{
			// Returns null rather than an empty array when a script type has no interfaces, so
			// callers test for null. Undefined descriptors also give null.
			get
			{
                if (IsSystem)
                {
                    // GetInterfaces returns every interface the CLR type implements, including
                    // those inherited from base types and base interfaces. Each one is wrapped
                    // through the manager.
                    Type[] interfacesList = clrType.GetInterfaces();
                    if (interfacesList != null)
                    {
                        TypeDescriptor[] list = new TypeDescriptor[interfacesList.Length];
                        for (int i = 0; i < list.Length; i++)
                        {
                            list[i] = TypeDescriptorManager.GetTypeDescriptor(interfacesList[i]);
                        }
                        return list;
                    }
                }
                else if (IsInternal)
                {
                    // The cast requires BaseList to be a List<TypeDescriptor>; another IList
                    // implementation would throw InvalidCastException.
                    List<TypeDescriptor> baseList = (List<TypeDescriptor>)foreType.BaseList;
                    if (baseList != null)
                    {
                        // For a script interface every base-list entry counts as a base interface.
                        if (IsInterfaceType())
                            return baseList.ToArray();
                        else
                        {
                            List<TypeDescriptor> interfaceList = new List<TypeDescriptor>();
                            foreach (TypeDescriptor td in baseList)
                            {
                                if (td.IsInterfaceType())
                                    interfaceList.Add(td);
                            }
                            // A class whose base list holds no interfaces falls through to the
                            // null at the end.
                            if (interfaceList.Count > 0)
                                return interfaceList.ToArray();
                        }
                    }
                }
				return null;
			}
		}
		/// <summary>
		/// Получение разделяемого метода
		/// </summary>
		/// <param name="name">
		/// Имя метода</param>
		/// <param name="types">
		/// Типы параметров
		/// </param>
		public MethodDescriptor GetSharedMethod(string name, TypeDescriptor[] types)
		{
			// Looks only in this type, with no modifier filter. The single best overload must be
			// shared, so a non-shared best match yields null even when a shared overload exists.
			MethodDescriptor md = GetMethod(name, types, false, (Modifers)0);
			if (md == null)
				return null;
			// Decided after overload choice, not before.
			if (md.IsShared())
				return md;
			else 
				return null;
		}
		/// <summary>
		/// Является ли тип перечислением [Enum]
		/// </summary>
		public bool IsEnumType()
		{  
			// Script enums are recognized by their declaration type.
			if (IsSystem)
				return clrType.IsEnum;
			else
				return foreType is EnumDecl;
		}
		/// <summary>
		/// Описание типа элемента (перечисления)
		/// </summary>
		/// <returns></returns>
		public Type EnumType()
		{
			// For CLR types this is Enum.GetUnderlyingType, which throws ArgumentException when
			// the type is not an enum. For script enums it is the CLR type of the declaration's
			// BaseClass descriptor.
			if (IsSystem)
				return System.Enum.GetUnderlyingType(clrType); 
			else
				return (foreType as Ast.EnumDecl).BaseClass.clrType;
		}
		/// <summary>
		/// Поиск интерфейса по имени
		/// </summary>
		public TypeDescriptor FindInterfaceByLongName(LongName iName)
		{
            // Matches this type first: by LongName equality, then by case-insensitive full name,
            // then by suffix.
            if (Name == iName)
            {
                return this;
            }
            // FullName is read once and compared as plain strings below.
            string str1 = FullName;
            string str2 = iName.ToString();
            if (str1.Equals(str2, StringComparison.InvariantCultureIgnoreCase))
                return this;
            // Suffix match after a dot: FullName "System.IDisposable" matches the name
            // "IDisposable" because it ends with ".IDisposable". The length check ensures there is
            // a prefix before the dot.
            if (str1.Length > str2.Length && str1.EndsWith("." + str2, StringComparison.InvariantCultureIgnoreCase))
                return this;

			TypeDescriptor res = null;
			// Only interfaces search further, through their base interfaces recursively. A class
			// whose own name does not match returns null without looking at the interfaces it
			// implements.
			if (IsInterfaceType())
			{
				TypeDescriptor[] iList = Interfaces;
				foreach (TypeDescriptor td in iList)
				{
					res = td.FindInterfaceByLongName(iName);
					if (res != null)
						return res;
				}
			}
			return null;
		}
        #region TypeDescriptor.GetMethod()
        /// <summary>
        /// Keeps each method whose parameter count is at most the argument count and whose formal
        /// type for every argument position accepts that argument. Example: with arguments
        /// (integer, integer), a method (integer, double) stays if an integer casts to double.
        /// </summary>
        private static MethodDescriptor[] AcceptableMethods(TypeDescriptor[] types, IList<MethodDescriptor> methods, bool ExactTypes)
        {
            List<MethodDescriptor> acceptable = new List<MethodDescriptor>();

            foreach (MethodDescriptor md in methods)
            {
                // Methods needing more parameters than there are arguments are dropped here.
                // Methods with fewer parameters depend on ParamType supplying a formal type for
                // the extra positions.
                if (md.ParametersCount <= types.Length)
                {
                    // A call with no arguments matches only parameterless methods.
                    if (types.Length == 0 && md.ParametersCount == 0)
                        acceptable.Add(md);
                    else
                    {
                        bool method_is_acceptable = true;
                        for (int i = 0; i < types.Length; i++)
                        {
                            // ParamType receives the argument as well, and null means there is no
                            // parameter at that position.
                            TypeDescriptor famType = md.ParamType(i, types[i]);
                            // && binds tighter than ||. A method is rejected when the formal is
                            // null, or when exact mode requires identical descriptors and they
                            // differ, or when cast mode finds no available cast.
                            if (famType == null || ExactTypes && types[i] != famType || !ExactTypes && !CodeGen.CastUtil.IsCastAvailable(types[i], famType, true))
                            {
                                method_is_acceptable = false;
                                break;
                            }
                        }
                        if (method_is_acceptable)
                            acceptable.Add(md);
                    }

                }

            }
			return acceptable.ToArray();
		}

        /// <summary>
        /// Works like AcceptableMethods but on argument expressions. It also admits methods with a
        /// param array whatever their parameter count, and rejects calls with fewer arguments than
        /// FormalParametersCount.
        /// </summary>
        private static MethodDescriptor[] AcceptableMethodsfromExpr(IList<Expr> types, IList<MethodDescriptor> methods)
        {
            List<MethodDescriptor> acceptable = new List<MethodDescriptor>();

            foreach (MethodDescriptor md in methods)
            {
                // A param array lets one method take more arguments than its declared parameters.
                if (md.ParametersCount <= types.Count || md.ParamArrayType != null)
                {
                    if (types.Count == 0 && md.ParametersCount == 0)
                        acceptable.Add(md);
                    else
                    {
                        bool method_is_acceptable = true;
                        // Too few arguments marks the method unacceptable, and the loop below
                        // cannot set it back.
                        if (types.Count < md.FormalParametersCount)
                        {
                            method_is_acceptable = false;
                        }
                        for (int i = 0; i < types.Count; i++)
                        {
                            // A method-group argument has no value type, so ParamType is given the
                            // void descriptor for it.
                            TypeDescriptor famType = md.ParamType(i, ((types[i] is Ast.MethodGroup) ? TypeDescriptorManager.VoidType : types[i].Descriptor));
                            if (famType == null || !CodeGen.CastUtil.IsCastAvailable(types[i], famType, true))
                            {
                                if (famType == null)
                                {
                                    method_is_acceptable = false;
                                    break;
                                }
                                else if (famType.IsSystem)
                                {
                                    // When the cast test fails against a CLR formal, the argument
                                    // is still accepted if its CLR type equals the formal's
                                    // element type. With formal int[] and an integer argument,
                                    // GetElementType gives Int32 and the method stays.
                                    Type clrType = famType.clrType.GetElementType();

                                    if (clrType == null
                                        || types[i].Descriptor.IsInternal
                                        || !clrType.Equals(types[i].Descriptor.clrType))
                                    {
                                        method_is_acceptable = false;
                                        break;
                                    }
                                }
                            }
                        }
                        if (method_is_acceptable)
                            acceptable.Add(md);
                    }
                }
            }
            return acceptable.ToArray();
        }
		/// <summary>
		/// Counts, position by position, which method's parameter BetterCast prefers. More wins
		/// selects that method; on a tie the first is kept only when it has no param array and the
		/// second has one, and otherwise the second is returned.
		/// </summary>
		private static MethodDescriptor BestOverloadedMethod(TypeDescriptor[] types, MethodDescriptor firstMethod, MethodDescriptor secondMethod)
		{
			int firstBetter = 0;
			int secondBetter = 0;
			// Only positions covered by the arguments are counted, so extra parameters do not take
			// part.
			for (int i = 0; i < types.Length; i++)
			{
				TypeDescriptor firstParam = firstMethod.ParamType(i),
					secondParam = secondMethod.ParamType(i);
				// Example: argument integer, first parameter long, second double. If BetterCast
				// returns long, only firstBetter rises and the first method wins.
				TypeDescriptor bestParam = CodeGen.CastUtil.BetterCast(types[i], firstParam, secondParam);

				// Both counters can rise at one position when the two parameters are equal, so
				// identical positions do not tip the balance.
				if (bestParam == firstParam) ++firstBetter;
				if (bestParam == secondParam) ++secondBetter;
			}
            // GetMethod and the other callers pass the current best as the second argument, so on
            // ties the earlier best is kept.
            if (firstBetter <= secondBetter)
            {
                // On a tie, a method without a param array is preferred over one that has it.
                if ((firstBetter == secondBetter)
                    && (firstMethod.ParamArrayType == null)
                    && (secondMethod.ParamArrayType != null))
                {
                    return firstMethod;
                }
                else
                    return secondMethod;
            }
            else
                return firstMethod;
		}

        /// <summary>
        /// Scores like BestOverloadedMethod but returns null when each constructor wins some
        /// position, leaving the choice ambiguous. Otherwise it returns the one with more wins, and
        /// the second on a tie.
        /// </summary>
        public static ConstructorDescriptor BestOverloadedConstructor(TypeDescriptor[] types, ConstructorDescriptor firstCtor, ConstructorDescriptor secondCtor)
        {
            if (firstCtor == null) throw new ArgumentNullException("firstCtor");
            if (secondCtor == null) throw new ArgumentNullException("secondCtor");

            int firstBetter = 0;
            int secondBetter = 0;
            // Positions beyond the argument list are not scored.
            for (int i = 0; i < types.Length; i++)
            {
                TypeDescriptor firstParam = firstCtor.ParamType(i),
                    secondParam = secondCtor.ParamType(i);
                TypeDescriptor bestParam = CodeGen.CastUtil.BetterCast(types[i], firstParam, secondParam);

                // else-if means a position where both parameters are the same type counts for the
                // first constructor only. Two constructors both taking (integer) therefore score 1
                // to 0, and the first wins.
                if (bestParam == firstParam) ++firstBetter;
                else if (bestParam == secondParam) ++secondBetter;
            }
            // Mixed wins mean neither constructor is better at every position.
            if (firstBetter > 0 && secondBetter > 0)
                return null;

            // A tie, including 0 to 0, returns the second constructor.
            if (firstBetter > secondBetter)
                return firstCtor;
            else
                return secondCtor;
        }

        /// <summary>
        /// Filters constructors by access and argument fit. It returns null, not an empty array,
        /// when the input list is null, so callers check both cases.
        /// </summary>
        private static ConstructorDescriptor[] AcceptableConstructors(TypeDescriptor[] types, IList<ConstructorDescriptor> ctors)
        {
            List<ConstructorDescriptor> acceptable = new List<ConstructorDescriptor>();

            // The result list is created before this check, but a null input still yields null.
            if (ctors == null)
                return null;
            foreach (ConstructorDescriptor cd in ctors)
            {
                // CLR constructors are skipped when their attributes have the
                // MethodAttributes.Private bit set, and script constructors when their modifiers
                // include Private.
                if (cd.IsSystem)
                {
                    if ((cd.ClrConstructor.Attributes & MethodAttributes.Private) == MethodAttributes.Private)
                        continue;
                }
                else
                    if ((cd.ForeConstructor.TotalModificators & Modifers.Private) == Modifers.Private)
                        continue;

                // The parameter count decides which of the three cases below applies.
                int ctorPCount = cd.ParametersCount;
                // More parameters than arguments.
                if (ctorPCount > types.Length)
                {
                    // Exactly one parameter more than the arguments is accepted when the
                    // constructor has a param array, for a call that passes nothing to it. The
                    // given arguments are not type-checked in this case.
                    if (ctorPCount - types.Length == 1)
                    {
                        if( cd.ParamArrayType != null)
                            acceptable.Add(cd);

                    }

                }
                else
                    if (ctorPCount == 0 && types.Length > 0)
                    {
                        //ничего не делать
                    }
                    else
                        if (types.Length == 0 && ctorPCount == 0)
                            acceptable.Add(cd);
                        else
                        {
                            // Same counts, or fewer parameters with at least one: each argument
                            // must cast to the formal at its position.
                            bool method_is_acceptable = true;
                            for (int i = 0; i < types.Length; ++i)
                            {
                                TypeDescriptor famType = cd.ParamType(i);
                                // A null formal, or one with no available cast, rejects the
                                // constructor unless the delegate exception below applies.
                                if (famType == null || !CodeGen.CastUtil.IsCastAvailable(types[i], famType, true))
                                {
                                    // For delegate constructors, an argument of TypeManager.IntPtr
                                    // is accepted where TypeManager.UIntPtr is the formal.
                                    if (cd.DeclaringType.IsDelegate() && famType == TypeDescriptorManager.GetTypeDescriptor(TypeManager.UIntPtr)
                                        && types[i] == TypeDescriptorManager.GetTypeDescriptor(TypeManager.IntPtr))
                                        continue;
                                    method_is_acceptable = false;
                                    break;
                                }
                            }
                            if (method_is_acceptable)
                                acceptable.Add(cd);
                        }
            }

            // Non-null, possibly empty, once the input list was non-null.
            return acceptable.ToArray();
        }
		#endregion


        /// <summary>
        /// Collects properties of the given name from this type. For script types it then recurses
        /// into every base listed by the main declaration and by each partial part. CLR types do
        /// not recurse here.
        /// </summary>
        private IList<PropertyDescriptor> GetAllPropertiesHelp(string name, IList<TypeDescriptor> typeVisited)
        {
            IList<PropertyDescriptor> ret = GetPropertys(name, BindingFlags.Default);
            // Only script declarations are walked, and their partial parts count as the same type.
            if (IsInternal)
            {
                List<TypeDeclObj> currents = new List<TypeDeclObj>();
                currents.Add(foreType);
                // Partial parts are included so bases listed on any part are searched.
                currents.AddRange(foreType.PartialTypes);
                foreach (TypeDeclObj tdo in currents)
                {
                    // The shared typeVisited list makes each base contribute once per top-level
                    // call, even when several parts or paths list it.
                    foreach (TypeDescriptor td in tdo.BaseList)
                    {
                        // Contains matches by Equals, so two descriptors for the same base count
                        // as one.
                        if (typeVisited.Contains(td))
                            continue;
                        typeVisited.Add(td);
                        ((List<PropertyDescriptor>)ret).AddRange(td.GetAllPropertiesHelp(name, typeVisited));
                    }
                }
                currents.Clear();
            }
            return ret;
        }

        /// <summary>
        /// Starts a fresh visited list for each call.
        /// </summary>
        public IList<PropertyDescriptor> GetAllProperties(string name)
        {
            return GetAllPropertiesHelp(name, new List<TypeDescriptor>());
        }

		/// <summary>
		/// Получение интерфейсного свойства с точной сигнатурой
		/// </summary>
		/// <param name="name">
		/// Имя свойства</param>
		/// <param name="types">
		/// Типы параметров
		/// </param>
		/// <param name="retType">
		/// Тип возвращаемого значения
		/// </param>
        public IList<PropertyDescriptor> GetExactSigInterfaceProperties(string name, TypeDescriptor[] types, TypeDescriptor retType)
        {
            // Gathers properties from the whole hierarchy and then keeps those whose signature
            // equals a probe built from name, index types and return type.
            IList<PropertyDescriptor> res = GetAllProperties(name);
            PropertyDescriptor newProp = new PropertyDescriptor(name, types, retType);
            // Walks from the end so removals do not shift the entries still to be checked.
            for (int i = res.Count - 1; i >= 0; --i)
            {
                PropertyDescriptor prop = res[i];
                if( !prop.EqualsSig(newProp))
                    res.Remove(prop);
            }
            return res;
        }
        /// <summary>
        /// Gathers candidates from this type, then from each direct base one level down, and, for
        /// script types, recursively through the first base unless it is object. The first
        /// candidate whose signature matches wins, in that order.
        /// </summary>
        public PropertyDescriptor GetExactSigInterfaceProperty(string name, TypeDescriptor[] types, TypeDescriptor retType)
        {
            IList<PropertyDescriptor> res = GetPropertys(name, BindingFlags.Default);
            if (IsInternal)
            {
               
                // Only the direct bases' own properties are added here; deeper levels come through
                // the recursive call below.
                foreach (TypeDescriptor tdChildInter in foreType.BaseList)
                {
                    ((List<PropertyDescriptor>)(IList<PropertyDescriptor>)res).AddRange(tdChildInter.GetPropertys(name, BindingFlags.Default));
                }

                // The first base is searched recursively, which reaches its bases in turn. Object
                // is excluded because the recursion is meant for script base chains.
                if (foreType.BaseList != null && foreType.BaseList.Count > 0
                    && foreType.BaseList[0] != null && foreType.BaseList[0] != TypeDescriptorManager.GetTypeDescriptor(TypeManager.ObjectType))
                {
                    PropertyDescriptor parentIntf = foreType.BaseList[0].GetExactSigInterfaceProperty(name, types, retType);
                    if (parentIntf != null)
                        res.Add(parentIntf);
                }
          
            }
            {
                PropertyDescriptor ret = null;
                PropertyDescriptor newProp = new PropertyDescriptor(name, types, retType);

                if (res == null || res.Count == 0)
                    return null;

                // The first signature match in gathering order is returned, so this type's own
                // property wins over any base's.
                foreach (PropertyDescriptor propertyDesc in res)
                {
                    if (propertyDesc.EqualsSig(newProp))
                    {
                        ret = propertyDesc;
                        break;
                    }
                }

                return ret;
            }
        }
     
		/// <summary>
		/// Получение интерфейсного метода с точной сигнатурой
		/// </summary>
		/// <param name="name">
		/// Имя метода</param>
		/// <param name="types">
		/// Типы параметров
		/// </param>
		/// <param name="retType">
		/// Тип возвращаемого значения
		/// </param>
		/// <param name="isInherited">
		/// Проверять ли родителей
		/// </param>
        public MethodDescriptor GetExactSigInterfaceMethod(string name, TypeDescriptor[] types, TypeDescriptor retType, bool isInherited)
        {
            // Same gathering order as GetExactSigInterfaceProperty: own methods, direct bases,
            // then the first base recursively. The cast works because GetMethods returns a List.
            IList<MethodDescriptor> res = GetMethods(name, isInherited, 0);
            if(IsInternal)
            {
                // Each direct base contributes the methods GetMethods finds on it for this name.
                foreach (TypeDescriptor tdChildInter in foreType.BaseList)
                {
                    ((List<MethodDescriptor>)(IList<MethodDescriptor>)res).AddRange(tdChildInter.GetMethods(name, isInherited, 0));
                }

                // The first base is searched recursively unless it is object.
                if (foreType.BaseList != null && foreType.BaseList.Count > 0
                    && foreType.BaseList[0] != null && foreType.BaseList[0] != TypeDescriptorManager.GetTypeDescriptor(TypeManager.ObjectType))
                {
                    MethodDescriptor parentIntf = foreType.BaseList[0].GetExactSigInterfaceMethod(name, types, retType, isInherited);
                    if (parentIntf != null)
                        res.Add(parentIntf);
                }
          
            }
            {
                MethodDescriptor ret = null;
                MethodDescriptor newMethod = new MethodDescriptor(name, types, retType);

                if (res == null || res.Count == 0)
                    return null;

                // The false argument is passed to EqualsSig for every candidate, and the probe
                // carries the return type.
                foreach (MethodDescriptor methodDesc in res)
                {
                    if (methodDesc.EqualsSig(newMethod, false))
                    {
                        ret = methodDesc;
                        break;
                    }
                }

                return ret;
            }
        }

		/// <summary>
		/// Получение метода с точной сигнатурой
		/// </summary>
		/// <param name="name">
		/// Имя метода</param>
		/// <param name="types">
		/// Типы параметров
		/// </param>
		/// <param name="isInherited">
		/// Проверять ли родителей
		/// </param>
        public MethodDescriptor GetExactSigMethod(string name, TypeDescriptor[] types, bool isInherited)
        {
            // Searches only what GetMethods finds for this name, with no modifier filter and no
            // base-list walk of its own.
            IList<MethodDescriptor> res = GetMethods(name, isInherited, 0);
            MethodDescriptor ret = null;
            MethodDescriptor newMethod = new MethodDescriptor(name, types);

            if (res == null || res.Count == 0)
                return null;

            foreach (MethodDescriptor methodDesc in res)
            {
                // The probe has no return type, so only name and parameter types take part.
                if (methodDesc.EqualsSig(newMethod, false))
                {
                    ret = methodDesc;
                    break;
                }
            }

            return ret;

        }

        #region Методы для доступа и заполнения кэшов данных
       
        /// <summary>
        /// Кэш методов
        /// </summary>
        public Dictionary<string, IList<MethodDescriptor>> MethodCache
        {
            // Exposes the live dictionary, so GetMethods on a derived type can read and share it.
            get
            {
                return methodCache;
            }
        }

        /// <summary>
        /// Кэш методов базового класса
        /// </summary>
        public Dictionary<string, IList<MethodDescriptor>> MethodBaseCache
        {
            // The base type's own live cache, looked up again on each read; null when there is no
            // base.
            get
            {
                if (BaseType != null)
                    return BaseType.MethodCache;
                return null;
            }
        }

        /// <summary>
        /// Поиск метода с наиболее подходящей сигнатурой
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="types">
        /// Типы аргументов
        /// </param>
        /// <param name="isInherited">
        /// Искать также и в базовых класса
        /// </param>
        /// <param name="attrib">
        /// Атрибуты
        /// </param>
        /// <returns>
        /// Дескриптор для метода
        /// </returns>
        public MethodDescriptor GetMethod(string name, TypeDescriptor[] types, bool isInherited, Modifers attrib)
        {
            // Candidates come from GetMethods, are filtered for cast compatibility, and a single
            // survivor is returned at once. Several survivors go through pairwise comparison.
            IList<MethodDescriptor> mdList = GetMethods(name, isInherited, attrib);
            MethodDescriptor[] exactlyAcceptable = null;
            // Cast mode (false) is used, so arguments only need an available conversion.
            exactlyAcceptable = AcceptableMethods(types, mdList, false);
            if (exactlyAcceptable == null || exactlyAcceptable.Length == 0)
                return null;
            // A single match skips ranking.
            if (exactlyAcceptable.Length == 1)
                return exactlyAcceptable[0];

            if (exactlyAcceptable.Length > 0)
            {
                // Starts from the first candidate; the first comparison is that candidate against
                // itself.
                MethodDescriptor best = exactlyAcceptable[0];
                foreach (MethodDescriptor md in exactlyAcceptable)
                {
                    // Each candidate is compared with the current best, and the winner becomes the
                    // new best.
                    MethodDescriptor boresult = BestOverloadedMethod(types, md, best);
                    if (boresult != null)
                    {
                        best = boresult;
                    }
                }

                return best;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Same selection as GetMethod but from argument expressions, so param-array and
        /// element-type matches are also admitted.
        /// </summary>
        public MethodDescriptor GetMethodfromExpr(string name, IList<Expr> types, bool isInherited, Modifers attrib)
        {
            IList<MethodDescriptor> mdList = GetMethods(name, isInherited, attrib);
            MethodDescriptor[] exactlyAcceptable = null;
            exactlyAcceptable = AcceptableMethodsfromExpr(types, mdList);
            if (exactlyAcceptable == null || exactlyAcceptable.Length == 0)
                return null;
            if (exactlyAcceptable.Length == 1)
                return exactlyAcceptable[0];

            if (exactlyAcceptable.Length > 0)
            {
                // Ranking needs descriptors, so each argument's Descriptor is taken in order.
                TypeDescriptor[] driftTypes = new TypeDescriptor[types.Count];
                for (int i = 0; i < types.Count; i++)
                {
                    driftTypes[i] = types[i].Descriptor;
                }

                MethodDescriptor best = exactlyAcceptable[0];
                foreach (MethodDescriptor md in exactlyAcceptable)
                {
                    MethodDescriptor boresult = BestOverloadedMethod(driftTypes, md, best);
                    if (boresult != null)
                    {
                        best = boresult;
                    }
                }

                return best;
            }
            else
            {
                return null;
            }

        }

        /// <summary>
        /// Поиск метода с наиболее подходящей сигнатурой в данном классе
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="types">
        /// Типы аргументов
        /// </param>
        /// <param name="isProperty">
        /// Является ли метод методом доступа свойства
        /// </param>
        /// <param name="modifiers">
        /// Модификаторы параметров
        /// </param>
        /// <returns>
        /// Дескриптор для метода
        /// </returns>
        public MethodDescriptor GetMethodForOverride(string name, TypeDescriptor[] types, bool isProperty, ParamModifier[] modifiers)
        {
            // Finds the member of this script type that an override would match, with exact
            // parameter types and matching parameter modifiers. CLR types return null.
            if (!IsInternal)
                return null;
            
            IList<MethodDescriptor> attributes = new List<MethodDescriptor>();
            // Plain methods are matched by name and parameter types; accessors are matched through
            // their property.
            if (!isProperty)
            {
                MethodDescriptor md = new MethodDescriptor(name, types);
                // Only this type's own methods are searched, with every accessibility except
                // private.
                IList<MethodDescriptor> mdList = GetMethods(name, false, Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend);

                foreach (MethodDescriptor md1 in mdList)
                {
                    if (md1.Equals(md))
                        attributes.Add(md1);
                }
            }
            else
                if (isProperty)
                {
                    // Keeps the prefixed name, because name is overwritten on the next line.
                    string newName = (string)name.Clone();
                    // Drops the four-character accessor prefix: "get_Count" becomes "Count".
                    name = name.Remove(0, 4);
                    // The property is looked up non-inherited, with all accessibilities except
                    // private.
                    PropertyDescriptor pd = GetMember(name, BindAttr.Public | BindAttr.Protected | BindAttr.Friend | BindAttr.ProtectedFrend) as PropertyDescriptor;
                    if (pd != null)
                    {
                        // The getter is offered only when the requested name starts with "get_",
                        // and the setter only when it starts with "set_".
                        if (pd.GetMethod != null && newName.ToString().IndexOf("get_") == 0)
                            attributes.Add(pd.GetMethod);
                        if (pd.SetMethod != null && newName.ToString().IndexOf("set_") == 0)
                            attributes.Add(pd.SetMethod);
                    }
                }
            MethodDescriptor[] exactlyAcceptable = null;
            // Exact mode: each argument descriptor must equal the formal type.
            exactlyAcceptable = AcceptableMethods(types, attributes, true);
            if (exactlyAcceptable == null || exactlyAcceptable.Length == 0)
                return null;

            // Sized for the worst case; only the first count entries are filled.
            MethodDescriptor[] forAnalyzeOfModifer = new MethodDescriptor[exactlyAcceptable.Length];
            {
                int numberOFForAnalyzeOfModifer = 0;
                foreach (MethodDescriptor methodDesc1 in exactlyAcceptable)
                {
                    ParamModifier[] anothersModifiers = methodDesc1.GetParamModifiers();
                    // A candidate survives only when it has as many modifiers as requested and
                    // each one matches at its position, so a by-reference parameter never matches
                    // a by-value one.
                    if (anothersModifiers.Length == modifiers.Length)
                    {
                        bool isBegining = true;
                        for (int i = 0; i < anothersModifiers.Length; i++)
                        {
                            if (modifiers[i] != anothersModifiers[i])
                            {
                                isBegining = false;
                                break;
                            }
                        }
                        if (isBegining)
                        {
                            forAnalyzeOfModifer[numberOFForAnalyzeOfModifer] = methodDesc1;
                            numberOFForAnalyzeOfModifer++;
                        }
                    }
                }

                // The array is rebuilt only when some candidates were dropped. It can become
                // empty, and the final branch then returns null.
                if (numberOFForAnalyzeOfModifer != exactlyAcceptable.Length)
                {
                    exactlyAcceptable = new MethodDescriptor[numberOFForAnalyzeOfModifer];
                    for (int i = 0; i < numberOFForAnalyzeOfModifer; i++)
                        exactlyAcceptable[i] = forAnalyzeOfModifer[i];
                }
            }
            // After the modifier filter a single candidate is returned as is; several are ranked
            // like GetMethod.
            if (exactlyAcceptable.Length == 1)
                return exactlyAcceptable[0];

            if (exactlyAcceptable.Length > 0)
            {
                MethodDescriptor best = exactlyAcceptable[0];
                foreach (MethodDescriptor md in exactlyAcceptable)
                {
                    MethodDescriptor boresult = BestOverloadedMethod(types, md, best);
                    if (boresult != null)
                    {
                        best = boresult;
                    }
                }

                return best;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Генерация всех методов интерфейса
        /// </summary>
        public IList<MethodDescriptor> GenerateInterfaceMethods()
        {
            // Lists every method an implementer of this interface must supply, with property
            // accessors marked as such. Non-interface types give an empty list.
            List<MethodDescriptor> ret = new List<MethodDescriptor>();
            
            // For CLR interfaces the cache is filled with interface methods included, which adds
            // the methods of base interfaces.
            if (IsSystem && clrType.IsInterface)
            {
                FillMethodCache();
                foreach (IList<MethodDescriptor> mds in methodCache.Values)
                {
                    foreach (MethodDescriptor md in mds)
                    {
                        MethodInfo mi = md.ClrMethod;
                        // Special-name get_/set_ methods are flagged as property accessors on the
                        // cached descriptors themselves, so the mark stays for later users of the
                        // cache.
                        if (mi.IsSpecialName)
                        {
                            if (md.Name.ToString().IndexOf("get_") == 0 || md.Name.ToString().IndexOf("set_") == 0)
                                md.IsProperty = true;
                        }
                        
                        // IndexOf matches by Equals, so a method reached twice is listed once.
                        if (ret.IndexOf(md) == -1)
                            ret.Add(md);
                        
                    }
                }
                
            }
            else
                if (IsInternal && foreType is InterfaceDecl)
                {
                    // Script interfaces are read from the declaration's symbol table: methods
                    // directly, and properties through their setter and getter descriptors.
                    foreach (Semantic.RepresentationItem ri in foreType.SymbolTable.Representations.Values)
                    {
                        foreach (Semantic.IdentifierItem ii in ri.Identifiers)
                        {
                            MethodDescriptor md = ii.Type as MethodDescriptor;
                            if (md != null)
                                if (ret.IndexOf(md) == -1)
                                    ret.Add(md);
                            
                            // Both accessors are marked IsProperty and linked back to their
                            // property before being listed.
                            PropertyDescriptor pd = ii.Type as PropertyDescriptor;
                            if (pd != null)
                            {
                                // Accessors are taken only when the property's declaration has
                                // them.
                                if (pd.ForeProperty.SetMethod != null)
                                {
                                    md = pd.SetMethod;
                                    md.IsProperty = true;
                                    md.BaseProperty = pd;
                                    if (md != null)
                                        if (ret.IndexOf(md) == -1)
                                            ret.Add(md);
                                }
                                if (pd.ForeProperty.GetMethod != null)
                                {
                                    md = pd.GetMethod;
                                    md.IsProperty = true;
                                    md.BaseProperty = pd;
                                    if (md != null)
                                        if (ret.IndexOf(md) == -1)
                                            ret.Add(md);
                                }
                            }
                        }
                    }

                    // Base interfaces listed on the main declaration and on each partial part are
                    // expanded recursively, and their methods added without duplicates.
                    List<TypeDeclObj> currents = new List<TypeDeclObj>();
                    currents.Add(foreType);
                    currents.AddRange(foreType.PartialTypes);
                    foreach (TypeDeclObj tdo in currents)
                    {
                        foreach (TypeDescriptor td in tdo.BaseList)
                        {
                            // Recursion goes through every base-list entry; a base that is not an
                            // interface yields an empty list.
                            IList<MethodDescriptor> methodList = td.GenerateInterfaceMethods();
                            foreach (MethodDescriptor methodDesc in methodList)
                            {
                                if (ret.IndexOf(methodDesc) == -1)
                                    ret.Add(methodDesc);
                            }
                        }
                    }
                    currents.Clear();
                }
            return ret;
        }

        /// <summary>
        /// Gathers methods of this name from this type, then from each interface and each base
        /// recursively. The dictionary records types already expanded during one top-level call.
        /// </summary>
        private IList<MethodDescriptor> GetAllMethodsHelp(string name, bool isInherited, Modifers attrib,
            Dictionary<TypeDescriptor, Object> typeVisited)
        {
            IList<MethodDescriptor> ret = new List<MethodDescriptor>();
            // Only this first lookup uses the caller's modifier filter.
            IList<MethodDescriptor> currentList = GetMethods(name, isInherited, attrib);
            if (currentList != null)
                ((List<MethodDescriptor>)ret).AddRange(currentList);
            // Interfaces and bases are filtered with every accessibility except private, whatever
            // the caller asked for.
            attrib = Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend;
            // Interfaces is read anew on each access, so the null test and the loop each rebuild
            // the array.
            if (Interfaces != null)
            {
                foreach (TypeDescriptor intface in Interfaces)
                {
                    if (typeVisited.ContainsKey(intface))
                        continue;
                    typeVisited.Add(intface, new Object());
                    currentList = intface.GetAllMethodsHelp(name, isInherited, attrib, typeVisited);
                    foreach (MethodDescriptor methodDesc in currentList)
                    {
                        if (ret.Contains(methodDesc))
                            continue;
                        // Methods that arrive through an interface are flagged IsInInterface on
                        // the shared descriptor itself. GetMethods keeps such entries when it
                        // filters inherited methods.
                        methodDesc.IsInInterface = true;
                        ret.Add(methodDesc);
                    }
                    
                }
            }


            // The recursive call on a base already walks that base's own chain, so the next step
            // finds a visited type and stops.
            TypeDescriptor baseType = BaseType;
            for (; baseType != null; baseType = baseType.BaseType)
            {
                if (typeVisited.ContainsKey(baseType))
                    break;
                typeVisited.Add(baseType, new Object());

                currentList = baseType.GetAllMethodsHelp(name, isInherited, attrib, typeVisited);
                foreach (MethodDescriptor methodDesc in currentList)
                {
                    if (ret.Contains(methodDesc))
                        continue;
                    ret.Add(methodDesc);
                }
                // Stops at the first CLR base.
                if (baseType.IsSystem)
                    break;
            }

            return ret;
        }
        
        /// <summary>
        /// Получение всех методов данного класса и базового с указанным именем
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <param name="attrib">
        /// Атрибуты
        /// </param>
        public IList<MethodDescriptor> GetAllMethods(string name, bool isInherited, Modifers attrib)
        {
            // Starts a fresh visited dictionary for each call.
            return GetAllMethodsHelp(name, isInherited, attrib, new Dictionary<TypeDescriptor, Object>());
        }

        /// <summary>
        /// Получение всех методов данного типа
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <param name="attrib">
        /// Атрибуты
        /// </param>
        /// <returns>
        /// Дескриптора с подходящими методами
        /// </returns>
        public IList<MethodDescriptor> GetMethods(string name, bool isInherited, Modifers attrib)
        {
            // Splits the results into this type's methods and inherited ones, and applies the
            // modifier filter to each part.
            List<MethodDescriptor> Current;
            List<MethodDescriptor> Parent;
            GetMethods(name, isInherited, out Current, out Parent);

            IList<MethodDescriptor> res = new List<MethodDescriptor>();
            foreach (MethodDescriptor md in Current)
            {
                // Own methods are filtered by the caller's attrib.
                if (Semantic.SemanticVisitor.CheckFlags(md.Attributes, attrib))
                    res.Add(md);
            }
            // Inherited methods are filtered by every accessibility except private, so a base's
            // private methods are dropped whatever attrib was.
            attrib = Modifers.Public | Modifers.Protected | Modifers.Friend | Modifers.ProtectedFrend;
            foreach (MethodDescriptor md1 in Parent)
            {
                if (Semantic.SemanticVisitor.CheckFlags(md1.Attributes, attrib))
                    res.Add(md1);
            }
            return res;
        }


        /// <summary>
        /// Получение всех методов данного типа
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <returns>
        /// Дескриптора с подходящими методами
        /// </returns>
        public IList<MethodDescriptor> GetMethods(string name, bool isInherited)
        {
            // Same lookup with no filtering; inherited methods follow own methods in the result.
            List<MethodDescriptor> Current;
            List<MethodDescriptor> Parent;
            GetMethods(name, isInherited, out Current, out Parent);
            
            // Both lists are freshly built by the out-parameter overload, so appending here
            // changes no cache.
            Current.AddRange(Parent);
            return Current;
        }

        /// <summary>
        /// Список методов в хэш-таблицу
        /// </summary>
        /// <param name="list">
        /// Список методов
        /// </param>
        /// <param name="MCache">
        /// Таблица
        /// </param>
        private void MethodList2Dictionary(IList<MethodDescriptor> list, Dictionary<string, IList<MethodDescriptor>> MCache)
        {
            // Groups methods by simple name, appending to an existing group when the name is
            // already a key. A null list or dictionary is ignored.
            if (list == null || MCache == null)
                return;

            foreach (MethodDescriptor method in list)
            {
                // A dotted name such as "System.IDisposable.Dispose" is keyed by its last segment,
                // "Dispose".
                string CName = method.Name.ToString();
                if (CName.Contains("."))
                {
                    string[] CNames = CName.Split('.');
                    CName = CNames[CNames.Length - 1];
                }

                // Case is folded by the dictionary's comparer; both method caches are created with
                // InvariantCultureIgnoreCase.
                if (MCache.ContainsKey(CName))
                {
                    MCache[CName].Add(method);
                }
                else
                {
                    IList<MethodDescriptor> listType = new List<MethodDescriptor>();
                    listType.Add(method);
                    MCache.Add(CName, listType);
                }
            }
        }


        /// <summary>
        /// Заполнение кэша методов
        /// </summary>
        public void FillMethodCache()
        {
            // Fills the cache only while it is empty, and interface methods are included. A type
            // with no methods leaves it empty, so the fill is attempted again on each call.
            if (methodCache != null && methodCache.Count == 0)
            {
                MethodList2Dictionary(GetAllMethodsWithoutParent(true), methodCache);
            }
        }
        /// <summary>
        /// Merges the methods of each base into BaseMCache: the direct CLR base for system types,
        /// or every base-list entry for script types. Script bases are then expanded recursively.
        /// </summary>
        private void FillMethodBaseCacheHelp(Dictionary<string, IList<MethodDescriptor>> BaseMCache, IList<TypeDescriptor> typeVisited)
        {
            List<TypeDescriptor> currents = new List<TypeDescriptor>();
            // A system type contributes only its direct base here.
            if (IsSystem)
                currents.Add(BaseType);
            else
            {
                if (foreType != null)
                    currents.AddRange(foreType.BaseList);
            }

            // Each base adds its own methods without interface methods, unless its cache is
            // already filled, in which case the cached list is used as it is.
            foreach (TypeDescriptor curr in currents)
            {
                MethodList2Dictionary(curr.GetAllMethodsWithoutParent(false), BaseMCache);

                // Only script bases are descended into, each once per call through typeVisited.
                // CLR bases are not expanded further.
                if (!curr.IsSystem && !typeVisited.Contains(curr))
                {
                    typeVisited.Add(curr);
                    curr.FillMethodBaseCacheHelp(BaseMCache, typeVisited);
                }
            }
        }
        /// <summary>
        /// Заполнение кэша методов базовых классов
        /// </summary>
        public void FillMethodBaseCache(Dictionary<string, IList<MethodDescriptor>> BaseMCache)
        {
            // Starts a fresh visited list; the caller owns the dictionary being filled.
            FillMethodBaseCacheHelp(BaseMCache, new List<TypeDescriptor>());
        }

        /// <summary>
        /// Получение всех методов из кэша
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <param name="Current">
        /// Список методов
        /// </param>
        /// <param name="Parents">
        /// Список методов базовых классов
        /// </param>
        public void GetMethods(string name, bool isInherited, out List<MethodDescriptor> Current, out List<MethodDescriptor> Parents)
        {
            // Returns this type's methods of the given name in Current and inherited ones in
            // Parents. Both are new lists on every call, so callers may modify them.
            Current = new List<MethodDescriptor>();
            Parents = new List<MethodDescriptor>();
            // Fills this type's own cache first, so the lookups below read it.
            FillMethodCache();

            Dictionary<string, IList<MethodDescriptor>> tMethodBaseCache;

            // When the base's cache is still empty, a temporary case-insensitive dictionary is
            // built from all base types instead. It is used for this call only and is not stored.
            if (MethodBaseCache != null && MethodBaseCache.Count == 0 && BaseType != null)
            {
                tMethodBaseCache = new Dictionary<string, IList<MethodDescriptor>>(StringComparer.InvariantCultureIgnoreCase);
                FillMethodBaseCache(tMethodBaseCache);
            }
            else
                tMethodBaseCache = MethodBaseCache;
            // CLR types read their own cache, since reflection on the type already lists inherited
            // methods.
            if (IsSystem)
                tMethodBaseCache = this.methodCache;

            IList<MethodDescriptor> found;
            // Both CLR types and script types with a base reach this block.
            if (tMethodBaseCache != null)
            {
                if (!tMethodBaseCache.TryGetValue(name, out found))
                    found = new List<MethodDescriptor>();
                else
                    found = new List<MethodDescriptor>(found);

                // The list is a copy, so removing entries here leaves the base-method dictionary,
                // which may be the base type's own cache, as it was. Walking from the end keeps
                // the remaining indices valid while items are removed. Methods marked
                // IsInInterface are always kept. When isInherited is set, a script-declared type
                // drops every other entry.
                for (int i = found.Count - 1; i >= 0; --i)
                {
                    MethodDescriptor md = found[i];
                    if (md.IsInInterface)
                        continue;
                    if (isInherited)
                    {
                        if (!IsSystem)
                            found.RemoveAt(i);
                    }
                }

                // CLR types, and script types asked for inherited methods with a base, return here
                // with Parents empty. For the latter, Current holds only the base methods flagged
                // IsInInterface.
                if ((isInherited && BaseType != null) || IsSystem)
                {
                    Current = new List<MethodDescriptor>(found);

                    return;
                }
            }

            // The rest of the method serves script types, and system types whose cache lookup
            // returned null.
            List<MethodDescriptor> aryMD = new List<MethodDescriptor>();
            // A name already in the cache is answered from it, which covers every method the bulk
            // fill found.
            if (methodCache.TryGetValue(name, out found))
            {
                aryMD.AddRange(found);
            }
            else
            {
                List<MethodDescriptor> aryCurrent = new List<MethodDescriptor>();

                // Undefined descriptors have no symbol table, and their Current stays empty.
                if (ForeType != null)
                {
                    bool fuckThis = false;
                    // Looks the name up in the declaration's symbol table. The flag passed by
                    // reference is not read afterwards.
                    IList<Semantic.IdentifierItem> IIList = ForeType.SymbolTable.LookUp(name, true, ref fuckThis, false);

                    if (IIList != null && IIList.Count > 0)
                    {
                        foreach (Semantic.IdentifierItem II in IIList)
                        {
                            if (II.Type is MethodDescriptor)
                                aryCurrent.Add((MethodDescriptor)II.Type);
                        }
                        // Only a non-empty result is cached, so a name with no methods is looked
                        // up again on every call.
                        methodCache.Add(name, aryCurrent);
                        aryMD.AddRange(aryCurrent);
                    }
                }
            }

            // The parent list starts empty and is filled walking up the base chain.
            Current = aryMD;
            
            aryMD = new List<MethodDescriptor>();
                // The walk starts at the direct base and follows BaseType, so script types follow
                // the first base-list entry at each step.
                TypeDescriptor BType = BaseType;

                IList<TypeDescriptor> visitedTypes = new List<TypeDescriptor>();
                // visitedTypes ends the walk if the chain returns to a type already seen.
                while (BType != null)
                {
                    if (visitedTypes.Contains(BType))
                        break;
                    visitedTypes.Add(BType);
                    // Each base's own cache is filled before it is read.
                    BType.FillMethodCache();

                    if (BType.MethodCache.TryGetValue(name, out found))
                    {

                        // A method is skipped when one already collected has the same signature
                        // and the same attributes. The nearest base's version is the one kept.
                        foreach (MethodDescriptor C in found)
                        {
                            bool IsAdd = true;
                            foreach (MethodDescriptor Par in aryMD)
                            {
                                // EqualsSig is called with true here, unlike the exact-signature
                                // lookups above, which pass false.
                                if (C.EqualsSig(Par, true) && C.Attributes == Par.Attributes)
                                {
                                    IsAdd = false;
                                    break;
                                }
                            }

                            if (IsAdd)
                                aryMD.Add(C);
                        }
                    }
                    // The walk ends at the first CLR base.
                    if (BType.IsSystem)
                        break;
                    BType = BType.BaseType;
                }

                Parents = aryMD;
        }

        /// <summary>
        /// Получение всех методов
        /// </summary>
        public IList<MethodDescriptor> GetAllMethods()
        {
            // For CLR types, the cached methods after filling, including interface methods. For
            // script types, every method in the symbol table plus, recursively, all methods of the
            // base chain through BaseType, duplicates included.
            if(IsSystem)
            {
                FillMethodCache();
                return GetAllMethodsWithoutParent(false);
            }
            else
            {
                List<MethodDescriptor> res = new List<MethodDescriptor>();
                // Script types need a declaration here, since this branch is also taken by
                // undefined descriptors.
                foreach (Semantic.RepresentationItem ri in ForeType.SymbolTable.Representations.Values)
                {
                    foreach (Semantic.IdentifierItem ii in ri.Identifiers)
                    {
                        MethodDescriptor md = ii.Type as MethodDescriptor;
                        if (md != null)
                            res.Add(md);
                    }
                }
                // Each base adds its whole result, so overridden methods can appear more than
                // once.
                if (BaseType != null)
                    res.AddRange(BaseType.GetAllMethods());
                return res;
            }
       }

        /// <summary>
        /// Проверяет есть ли во входной строке привязка к имени метода для get|set|add|remove
        /// </summary>
        private static bool TestNameString(string str)
        {
            // Switches on the first character before the prefix test, so most names cost one
            // comparison. "get_Item" gives true; "Getter" gives false because the test is ordinal
            // and case-sensitive.
            switch (str[0])
            {
                case 'a':
                    if (str.StartsWith("add_", StringComparison.Ordinal)) return true;
                    break;
                case 'g':
                    if (str.StartsWith("get_", StringComparison.Ordinal)) return true;
                    break;
                case 's':
                    if (str.StartsWith("set_", StringComparison.Ordinal)) return true;
                    break;
                case 'r':
                    if (str.StartsWith("remove_", StringComparison.Ordinal)) return true;
                    break;
                default:
                    return false;
            }
            return false;
        }


        /// <summary>
        /// Получение всех методов из clr
        /// </summary>
        /// <param name="WInterfaces">
        /// Получать ли методы из интерфейса
        /// </param>
        public IList<MethodDescriptor> GetAllMethodsWithoutParent(bool WInterfaces)
        {
            // Returns the flattened cache when it is filled, and the WInterfaces argument is then
            // ignored. Otherwise it builds the list from reflection for CLR types or from the
            // symbol table for script types, without storing it.
            if (methodCache != null && methodCache.Count > 0)
            {
                List<MethodDescriptor> AryMethods = new List<MethodDescriptor>();

                foreach (IList<MethodDescriptor> value in methodCache.Values)
                {
                    AryMethods.AddRange(value);
                }
                return AryMethods;
            }
            else
            {
                // CLR methods are read with instance, static, public and non-public flags, then
                // filtered by access below.
                if (IsSystem)
                {
                    // Without FlattenHierarchy, inherited static methods are not returned, while
                    // inherited public and protected instance methods are.
                    MethodInfo[] ClrMethods = clrType.GetMethods(BindingFlags.IgnoreCase | BindingFlags.Instance |
                        BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                    List<MethodInfo> ClrMethodsList = new List<MethodInfo>();
                    ClrMethodsList.AddRange(ClrMethods);
                    if (ClrMethods == null)
                        return null;
                    // Records where the type's own methods end, so entries appended from
                    // interfaces can be told apart.
                    int Indexcur = ClrMethodsList.Count - 1;

                    IList<MethodDescriptor> methodInfos = new List<MethodDescriptor>();
                    Type[] interfacesList = null;
                    // Interface methods are gathered only on request, as FillMethodCache requests
                    // them.
                    if (WInterfaces)
                        interfacesList = clrType.GetInterfaces();
                    if (interfacesList != null)
                    {
                        // Each interface method is added once, with duplicates detected by
                        // MethodInfo equality.
                        foreach (Type fit in interfacesList)
                        {
                            foreach (MethodInfo mi in fit.GetMethods(BindingFlags.IgnoreCase | BindingFlags.Instance |
                                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                            {
                                // An interface method already in the list from the type itself is
                                // not added again.
                                if (ClrMethodsList.IndexOf(mi) < 0)
                                    ClrMethodsList.Add(mi);
                            }
                        }
                    }
                    int count = 0;
                    foreach (MethodInfo mi in ClrMethodsList.ToArray())
                    {
                        // Only public, family and family-or-assembly methods are kept.
                        MethodAttributes attr = mi.Attributes & MethodAttributes.MemberAccessMask;
                        if (attr == MethodAttributes.Public || attr == MethodAttributes.FamORAssem || attr == MethodAttributes.Family)
                        {
                            // Names beginning with add_, get_, set_ or remove_ are kept only when
                            // marked SpecialName, which keeps the compiler-made accessors. A plain
                            // method such as "get_x" without that mark is dropped.
                            if (!TestNameString(mi.Name))
                                methodInfos.Add(new MethodDescriptor(mi, this));
                            else
                                if ((mi.Attributes & MethodAttributes.SpecialName) == MethodAttributes.SpecialName)
                                    methodInfos.Add(new MethodDescriptor(mi, this));

                            // Entries past Indexcur came from the interface list and are flagged
                            // IsInInterface.
                            if (count > Indexcur)
                                methodInfos[methodInfos.Count - 1].IsInInterface = true;
                        }
                        ++count;
                    }

                    return methodInfos;
                }

                // Script types list every method descriptor in the declaration's symbol table;
                // undefined descriptors give an empty list.
                List<MethodDescriptor> methods = new List<MethodDescriptor>();
                if (ForeType != null)
                {
                    foreach (Semantic.RepresentationItem ri in ForeType.SymbolTable.Representations.Values)
                    {
                        foreach (Semantic.IdentifierItem ii in ri.Identifiers)
                        {
                            MethodDescriptor md = ii.Type as MethodDescriptor;
                            if (md != null)
                                methods.Add(md);
                        }
                    }
                }
                return methods;
            }
        }

        /// <summary>
        /// Получение всех конструкторов класса
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="attrib">
        /// Атрибуты
        /// </param>
        /// <returns>
        /// Дескриптор с подходящими конструкторами
        /// </returns>
        public IList<ConstructorDescriptor> GetConstructorsClass(string name, Modifers attrib)
        {
            // Lists constructors by name. For CLR types the reflection constructors are kept when
            // their name matches the simple name plus the generic arity and the modifiers pass.
            // For script types the symbol-table entries for the given name are used.
            List<ConstructorDescriptor> constructors = new List<ConstructorDescriptor>();
            if (IsSystem)
            {
                ConstructorInfo[] ctors = clrType.GetConstructors(BindingFlags.IgnoreCase | BindingFlags.Instance |
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);

                if (ctors == null)
                    return null;

                foreach (ConstructorInfo ci in ctors)
                {
                    // The expected name is SimpleName with "`" and the argument count appended for
                    // generics, e.g. "List`1".
                    StringBuilder sb = new StringBuilder(this.SimpleName);
                    // The arity comes from this descriptor's genericParams, not from the CLR type.
                    if (genericParams != null && genericParams.Count > 0)
                    {
                        sb.Append("`").Append(genericParams.Count);
                    }
                    ConstructorDescriptor cd = new ConstructorDescriptor(ci);
                    // The comparison ignores case under the invariant culture, and attrib is
                    // checked through CheckFlags.
                    if (String.Compare(String.Concat(cd.Name), sb.ToString(), true, CultureInfo.InvariantCulture) == 0 && Semantic.SemanticVisitor.CheckFlags(cd.Attributes, attrib))
                    {
                        constructors.Add(cd);
                    }
                }
            }

            else
            {
                // Script types look up the name as given, without mapping "Create".
                IList<Semantic.IdentifierItem> IIList = ForeType.SymbolTable.LookUp(name);

                foreach (Semantic.IdentifierItem II in IIList)
                {
                    if (II.Type is ConstructorDescriptor)
                        constructors.Add((ConstructorDescriptor)II.Type);
                }
            }
            return constructors;
        }

        /// <summary>
        /// Получение всех конструкторов данного типа
        /// </summary>
        /// <param name="name">
        /// Имя метода
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <param name="attrib">
        /// Атрибуты
        /// </param>
        /// <returns>
        /// Дескриптора с подходящими конструкторами
        /// </returns>
        public IList<ConstructorDescriptor> GetConstructors(string name, bool isInherited, Modifers attrib)
        {
            // The type's constructors by name, or with isInherited the base type's constructors
            // under a widened modifier filter. CLR types can fall back to the constructors of a
            // COM coclass.
            Type rectype = null;
            if (isInherited && BaseType != null)
            {
                // The base is searched non-inherited, with public, protected and friend added to
                // the caller's modifiers.
                Modifers tattrib = Modifers.Public | Modifers.Protected | Modifers.Friend | attrib;
                // Utility calls also admit private and protected-friend constructors.
                if( CompilationInfo.isUtilCall)
                    tattrib |= Modifers.Private | Modifers.Friend | Modifers.ProtectedFrend;
                return BaseType.GetConstructors(name, false, tattrib);
            }
            // CLR types accept either the literal "CREATE" or the type's own name.
            if (IsSystem)
            {
                // Both this and the requested name below are upper-cased with the invariant
                // culture, so they compare alike under any UI culture.
                String nameSimple = clrType.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                // Drops the two-character arity suffix; for "LIST`1", of length 6, the remove
                // starts at index 4 and leaves "LIST".
                if(clrType.IsGenericType)
                {
                    //"aaa`1".Length
                    nameSimple = nameSimple.Remove(nameSimple.Length - 2);
                }
                    
                
                // The literal test is case-sensitive, while the type-name test upper-cases the
                // argument, so "Create" passes only if it matches the type's name.
                if (name != "CREATE" && name.ToUpper(System.Globalization.CultureInfo.InvariantCulture) != nameSimple)
                    return null;

                ConstructorInfo[] ctors = clrType.GetConstructors(BindingFlags.IgnoreCase | BindingFlags.Instance |
                    BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                // A type with no constructors, such as an interface, may name a coclass through
                // CoClassAttribute, whose constructors are used instead.
                if (ctors == null || ctors.Length == 0)
                {
                    // Only attributes declared on the type itself are read, because inherit is
                    // false.
                    object[] attributes = clrType.GetCustomAttributes(false);
                    foreach (object attrib1 in attributes)
                    {
                        CoClassAttribute coClassAttr = attrib1 as CoClassAttribute;
                        if (coClassAttr != null)
                        {
                            // A later CoClassAttribute would overwrite both rectype and the
                            // constructor list.
                            hasCoClass = true;
                            rectype = coClassAttr.CoClass;
                            ctors = rectype.GetConstructors(BindingFlags.IgnoreCase | BindingFlags.Instance |
                                BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        }
                    }
                }

                if (ctors == null || ctors.Length == 0)
                    return null;

                // Each reflection constructor is wrapped and kept when its name and modifiers
                // match.
                IList<ConstructorDescriptor> constructors = new List<ConstructorDescriptor>();
                foreach (ConstructorInfo ci in ctors)
                {
                    string newRealName = this.SimpleName ?? "";
                    // For a coclass the expected name is the coclass's reflection name.
                    if (rectype != null)
                    {
                        newRealName = rectype.Name;
                    }

                    // Generic arity is appended as for GetConstructorsClass, e.g. "Dictionary`2".
                    if (genericParams != null && genericParams.Count > 0)
                    {
                        newRealName += "`" + genericParams.Count;
                    }
                    ConstructorDescriptor cd = new ConstructorDescriptor(ci);
                    // Case-insensitive name test combined with the caller's modifier filter.
                    if (String.Compare(String.Concat(cd.Name), newRealName, true, CultureInfo.InvariantCulture) == 0 && Semantic.SemanticVisitor.CheckFlags(cd.Attributes, attrib))
                    {
                        constructors.Add(cd);
                    }
                }
                return constructors;
            }
            else
            {
                // "Create" in any case is mapped to the last segment of the type's name, which is
                // how script constructors are registered.
                if (String.Compare(name, "Create", true, CultureInfo.InvariantCulture) == 0)
                {
                    name = Name.Names[Name.Names.Count - 1];
                }

                List<ConstructorDescriptor> ctors = new List<ConstructorDescriptor>();
                // The second argument of LookUp differs from the call in GetConstructorsClass.
                IList<Semantic.IdentifierItem> IIList = ForeType.SymbolTable.LookUp(name, true);

                foreach (Semantic.IdentifierItem II in IIList)
                {
                    if (II.Type is ConstructorDescriptor)
                        ctors.Add((ConstructorDescriptor)II.Type);
                }

                return ctors;
            }
        }

        /// <summary>
        /// Получение всех конструкторов данного класса
        /// </summary>
        public IList<ConstructorDescriptor> GetAllConstructors
        {
            get
            {
                // Script types only: every constructor descriptor in the declaration's symbol
                // table. CLR types give null.
                if (!IsSystem)
                {
                    List<ConstructorDescriptor> ctors = new List<ConstructorDescriptor>();
                    IList<Semantic.IdentifierItem> IIList = foreType.SymbolTable.ReturnAll();

                    foreach (Semantic.IdentifierItem II in IIList)
                    {
                        if (II.Type is ConstructorDescriptor)
                            ctors.Add((ConstructorDescriptor)II.Type);
                    }
                    return ctors;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Получение всех конструкторов данного класса без родителя
        /// </summary>
        public IList<ConstructorDescriptor> GetAllConstructorsWithoutParent
        {
            get
            {
                // Same scan as GetAllConstructors.
                if (!IsSystem)
                {
                    List<ConstructorDescriptor> ctors = new List<ConstructorDescriptor>();
                    IList<Semantic.IdentifierItem> IIList = foreType.SymbolTable.ReturnAll();

                    foreach (Semantic.IdentifierItem II in IIList)
                    {
                        if (II.Type is ConstructorDescriptor)
                            ctors.Add((ConstructorDescriptor)II.Type);
                    }
                    return ctors;
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Поиск конструктора с наиболее подходящей сигнатурой
        /// </summary>
        /// <param name="name">
        /// Имя конструктора
        /// </param>
        /// <param name="types">
        /// Типы аргументов
        /// </param>
        /// <param name="isInherited">
        /// Искать ли в базовых класса
        /// </param>
        /// <param name="attr">
        /// Аттрибуты
        /// </param>
        /// <returns>
        /// Дескриптор для конструктора
        /// </returns>
        public ConstructorDescriptor GetConstructor(string name, TypeDescriptor[] types, bool isInherited, Modifers attr)
        {
            // Shared constructors stay eligible (isShared is true).
            return GetConstructor(name, types, isInherited, attr, true);
        }

        /// <summary>
        /// Returns a new list without shared constructors, or null when given null.
        /// </summary>
        private IList<ConstructorDescriptor> GetNotSharedCtors(IList<ConstructorDescriptor> ctors)
        {
            IList<ConstructorDescriptor> result = new List<ConstructorDescriptor>();
            if (ctors == null)
                return null;
            foreach (ConstructorDescriptor ctor in ctors)
            {
                if (ctor.IsShared())
                    continue;
                result.Add(ctor);
            }
            ctors = result;
            return ctors;
        }

        /// <summary>
        /// Picks the constructor that best fits the argument types. It can exclude shared
        /// constructors, and it can fall back to scanning every script constructor.
        /// </summary>
        public ConstructorDescriptor GetConstructor(string name, TypeDescriptor[] types, bool isInherited, Modifers attr, bool isShared)
        {
            IList<ConstructorDescriptor> ctors = GetConstructors(name, isInherited, attr);
            // With isShared false, static constructors are dropped before matching.
            if (!isShared)
                ctors = GetNotSharedCtors(ctors);

            // Null here means GetConstructors returned null, for example for a CLR name mismatch.
            ConstructorDescriptor[] exactlyAcceptable = AcceptableConstructors(types, ctors);

            //Если не нашлись подходящие конструкторы, то поискать среди всех
            if (exactlyAcceptable == null || exactlyAcceptable.Length == 0
                && name.Equals(Name.ToString().ToUpper(System.Globalization.CultureInfo.InvariantCulture)))
            {
                // && binds tighter than ||, so this runs when the filtered result is null, or when
                // it is empty and name equals the upper-cased type name, e.g. "POINT" for Point.
                // Shared constructors are dropped here whatever isShared was.
                ctors = GetAllConstructors;
                ctors = GetNotSharedCtors(ctors);
                exactlyAcceptable = AcceptableConstructors(types, ctors);
            }


            // The fallback also gives null for CLR types, since GetAllConstructors returns null
            // for them.
            if (exactlyAcceptable == null || exactlyAcceptable.Length == 0)
                return null;
            if (exactlyAcceptable.Length == 1)
                return exactlyAcceptable[0];

            if (exactlyAcceptable.Length > 0)
            {
                // Starts from the first candidate and compares each one against the current best.
                ConstructorDescriptor best = exactlyAcceptable[0];
                foreach (ConstructorDescriptor cd in exactlyAcceptable)
                {
                    // An ambiguous comparison returns null, and the current best is kept.
                    ConstructorDescriptor boresult = BestOverloadedConstructor(types, cd, best);
                    if (boresult != null)
                    {
                        best = boresult;
                    }
                }

                return best;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Поиск конструктора с наиболее подходящей сигнатурой
        /// </summary>
        /// <param name="types">
        /// Типы аргументов
        /// </param>
        /// <returns>
        /// Дескриптор для конструктора
        /// </returns>
        public ConstructorDescriptor GetConstructor(TypeDescriptor[] types)
        {
            // Uses the last segment of the type's name, searches this type only and applies no
            // modifier filter.
            string name = Name.Names[Name.Names.Count - 1];
            return GetConstructor(name, types, false, 0);
        }

        /// <summary>
        /// Like the overload above, but lets the caller say whether a shared or an instance
        /// constructor is wanted.
        /// </summary>
        public ConstructorDescriptor GetConstructor(TypeDescriptor[] types, bool isShared)
        {
            string name = Name.Names[Name.Names.Count - 1];

            // With no arguments, a script type's parameterless constructor of the requested
            // sharedness is returned directly.
            if (types.Length == 0)
            {
                IList<ConstructorDescriptor> list = GetAllConstructors;
                if (list != null)
                {
                    foreach (ConstructorDescriptor ctor in list)
                    {
                        if (ctor.ParametersCount == 0 && ctor.IsShared() == isShared)
                            return ctor;
                    }
                }
            }
            // Otherwise the general lookup runs with the requested sharedness.
            return GetConstructor(name, types, false, 0, isShared);
        }

        /// <summary>
        /// Получение свойства с указанным именем и параметрами
        /// </summary>
        /// <param name="name">
        /// Имя свойства
        /// </param>
        /// <param name="flags">
        /// Флаги доступа
        /// </param>
        /// <param name="attrib">
        /// Аттрибуты
        /// </param>
        /// <param name="indexerParams">
        /// Параметры индексатора
        /// </param>
        public PropertyDescriptor GetProperty(string name, BindingFlags flags, Modifers attrib, TypeDescriptor[] indexerParams)
        {
            // CLR types try an exact indexer match first, then a plain reflection lookup. Script
            // types search the main declaration's properties and then the first base recursively.
            if (IsSystem)
            {
                // Index types must match the CLR parameter types exactly, with no conversions and
                // no script types.
                if (indexerParams != null && indexerParams.Length != 0)
                {
                    PropertyInfo[] properties = clrType.GetProperties(flags);

                    foreach (PropertyInfo pi in properties)
                    {
                        // Name compared case-insensitively, and the index parameter count must be
                        // equal.
                        if (String.Compare(name, pi.Name, true, CultureInfo.InvariantCulture) == 0 && pi.GetIndexParameters().Length == indexerParams.Length)
                        {
                            bool parameterMatch = true;
                            for (int i = 0; i < indexerParams.Length; i++)
                            {
                                // A script-type index argument never matches a CLR indexer.
                                if (!indexerParams[i].IsSystem || !indexerParams[i].IsClrType(pi.GetIndexParameters()[i].ParameterType))
                                {
                                    parameterMatch = false;
                                    break;
                                }
                            }
                            if (parameterMatch)
                                return new PropertyDescriptor(pi, this);
                        }
                    }
                }
                // When attrib carries the 4096 bit, non-public properties are also searched.
                if (((int)attrib & 4096) == 4096) // CodeModel.DefaultFlag
                    flags |= BindingFlags.NonPublic;
                // Static and IgnoreCase are always added. Reflection throws
                // AmbiguousMatchException if several properties share the name.
                PropertyInfo ret = clrType.GetProperty(name,
                       flags | BindingFlags.Static | BindingFlags.IgnoreCase);
                if (ret != null)
                    return new PropertyDescriptor(ret, this);
            }

            // CLR types that found nothing fall through to the final null.
            if (IsInternal)
            {
                if (foreType != null)
                {
                    TypeDeclObj curT = foreType;
                    // The script lookup compares Name.Text exactly, so case matters here, unlike
                    // in GetPropertys.
                    Predicate<PropertyDecl> prop = propertyDecl => propertyDecl.Name.Text == name;

                    PropertyDecl fpdecl = null;
                    PropertyDescriptor tretsDesc = null;
                    // Only the main declaration's property list is searched; partial parts are
                    // not.
                    if (curT.PropertyList.Count > 0)
                    {
                        // The cast requires PropertyList to be a List<PropertyDecl>.
                        fpdecl = ((List<PropertyDecl>)(IList<PropertyDecl>)curT.PropertyList).Find(prop);
                        if (fpdecl != null)
                            tretsDesc = new PropertyDescriptor(fpdecl);
                        // A match whose modifiers fail the caller's attrib is discarded, and the
                        // search moves on to the base.
                        if (tretsDesc != null && !Semantic.SemanticVisitor.CheckFlags(tretsDesc.Attributes, attrib))
                            tretsDesc = null;
                    }
                    // Recurses through the first base only, without indexer parameters, with the
                    // same flags and attrib.
                    if (tretsDesc == null && curT.BaseList.Count > 0)
                        tretsDesc = curT.BaseList[0].GetProperty(name, flags, attrib, null);
                    return tretsDesc;
                }
            }

            return null;
        }



#region Функции для доступа к кэшу свойств и полей
      /// <summary>
        /// Возврат всех видимых свойств данного типа и его родителей
        /// </summary>
        /// <param name="name">
        /// имя свойства (или часть имени)
        /// </param>
        /// <param name="flags">
        /// Флаги доступа
        /// </param>
        /// <returns>
        /// Дескриптора свойств
        /// </returns>
        public IList<PropertyDescriptor> GetPropertys(string name, BindingFlags flags)
        {

            // Collects every property of the given name, ignoring case, from this type alone. No
            // base types are searched.
            IList<PropertyDescriptor> FormResult = new List<PropertyDescriptor>();

            // CLR properties come from GetProperties(flags), so the caller's flags decide which
            // ones reflection returns.
            if (IsSystem)
            {

                // Name filtering is done below rather than by reflection, so overloaded indexers
                // sharing a name are all returned.
                PropertyInfo[] ret = clrType.GetProperties(flags);

                foreach (PropertyInfo pi in ret)
                {
                    if (String.Compare(name, pi.Name, true, CultureInfo.InvariantCulture) == 0)
                    {
                        FormResult.Add(new PropertyDescriptor(pi, this));
                    }
                }
            }
            // Script properties come from the main declaration and every partial part.
            if (IsInternal)
            {
                List<TypeDeclObj> currents;
                if (foreType != null)
                {
                    currents = new List<TypeDeclObj>();
                    currents.Add(foreType);
                    // Partial parts are searched so a property declared in any part is found.
                    currents.AddRange(foreType.PartialTypes);
                    foreach (TypeDeclObj tdo in currents)
                    {
                        foreach (Ast.PropertyDecl prop in tdo.PropertyList)
                        {
                            // Case-insensitive comparison under the invariant culture.
                            if (String.Compare(prop.Name.ToString(), name, true, CultureInfo.InvariantCulture) == 0)
                            {
                                FormResult.Add(new PropertyDescriptor(prop));
                            }
                        }
                    }
                    currents.Clear();
                }
            }
            return FormResult;
        }
        #endregion
		/// <summary>
		/// Получение свойство с указанным именем
		/// </summary>
		/// <param name="name">
		/// Имя свойства
		/// </param>
		/// <param name="attrib">
		/// Атрибуты
		/// </param>
        public PropertyDescriptor GetProperty(string name, Modifers attrib)
        {
            // Utility calls also see non-public CLR properties.
            if (CompilationInfo.isUtilCall)
                return GetProperty(name, 
                    BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public |BindingFlags.NonPublic, attrib, null);
            return GetProperty(name, 
                BindingFlags.Instance |
                BindingFlags.Static |
                BindingFlags.Public , attrib, null);
        }
		/// <summary>
		/// Получение свойство с указанным именем
		/// </summary>
		/// <param name="name">
		/// Имя свойства
		/// </param>
		/// <param name="attrib">
		/// Атрибуты
		/// </param>
		/// <param name="indexerParams">
		/// Параметры индексатора
		/// </param>
        public PropertyDescriptor GetProperty(string name, Modifers attrib, TypeDescriptor[] indexerParams)
        {
            // Same choice of flags as the overload above, with indexer parameters passed through.
            if (CompilationInfo.isUtilCall)
                return GetProperty(name, BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public | BindingFlags.NonPublic, attrib, indexerParams);
            return GetProperty(name, BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public, attrib, indexerParams);
        }
        #endregion
        /// <summary>
        /// Поиск поля (или вложенного типа) по заданному имени
        /// </summary>
        /// <param name="name">
        /// Имя (или часть имени) поля
        /// </param>
        /// <param name="flag">
        /// флаги доступа
        /// </param>
        public Descriptor GetMember(string name, BindAttr flag)
        {
            // Looks in this type only, without the inherited path.
            return GetMember(name, false, flag);
        }

        /// <summary>
        /// Кэш свойств, полей, событий и вложенных типов
        /// </summary>
        public Dictionary<string, IList<Descriptor>> MemberCache
        {
            // Exposes the live dictionary; entries are keyed by upper-cased names.
            get
            {
                return memberCache;
            }
        }

        /// <summary>
        /// Добавление в кэш полей, стойств, событий или вложенных типов
        /// </summary>
        /// <param name="name">
        /// Имя поличества
        /// </param>
        /// <param name="item">
        /// Дескриптор, которое надо вставить
        /// </param>
        private void AddToMemberCache(string name, Descriptor item)
        {
            // Appends under an existing key, so overloads and same-named members share one list.
            // The caller must pass an upper-cased key.
            if (memberCache.ContainsKey(name))
            {
                memberCache[name].Add(item);
            }
            else
            {
                IList<Descriptor> list = new List<Descriptor>();
                list.Add(item);
                memberCache.Add(name, list);
            }
        }

        /// <summary>
        /// Вспомогательная функция для GetAllMembers с CLR типами
        /// </summary>
        private IList<Descriptor> GetAllMembersSysHelp(Type curType, bool dontNeedBase, List<TypeDescriptor> typeVisited)
        {
            // Fills memberCache from the reflection members of curType and, unless dontNeedBase,
            // of its interfaces recursively. Each call returns the whole contents of this type's
            // cache, so interface members end up under this type's cache as well.
            List<Descriptor> ret = new List<Descriptor>();
            if (curType == null)
            {
                return ret;
            }

            // FlattenHierarchy also brings in inherited public and protected static members.
            BindingFlags BFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
            MemberInfo[] members = curType.GetMembers(BFlags);

            if (members != null)
            {
                foreach (MemberInfo member in members)
                {// Дополнение кеша
                    MethodInfo mi = member as MethodInfo;

                    if (mi != null)
                    {
                        // Property and event accessors are skipped; the owning property or event
                        // is cached instead.
                        if (mi.IsSpecialName && (mi.Name.StartsWith("set_") || mi.Name.StartsWith("get_") || mi.Name.StartsWith("add_") || mi.Name.StartsWith("remove_")))
                        {
                            continue;
                        }

                        // Methods are created with this descriptor as owner, even when they come
                        // from an interface.
                        MethodDescriptor method = new MethodDescriptor(mi, this);
                        AddToMemberCache(mi.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), method);
                        continue;
                    }

                    FieldInfo fi = member as FieldInfo;

                    // Of the CLR field access values, this keeps Family (4) and Public (6).
                    // FamORAssem (5) has the Private bit set and is excluded.
                    if (fi != null && (fi.Attributes & FieldAttributes.Private) != FieldAttributes.Private
                       && (fi.Attributes & FieldAttributes.Assembly) != FieldAttributes.Assembly
                       && (fi.Attributes & FieldAttributes.Family) == FieldAttributes.Family)
                    {
                        FieldDescriptor field = new FieldDescriptor(fi);
                        AddToMemberCache(fi.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), field);
                        continue;
                    }

                    EventInfo ei = member as EventInfo;

                    // Events are cached without an access check.
                    if (ei != null)
                    {
                        EventDescriptor ev = new EventDescriptor(ei);
                        AddToMemberCache(ei.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), ev);
                        continue;
                    }

                    PropertyInfo pi = member as PropertyInfo;

                    if (pi != null)
                    {
                        // The getter is looked up including non-public ones.
                        MethodInfo getmi = pi.GetGetMethod(true);
                        // The setter includes non-public ones only during utility calls.
                        MethodInfo setmi = pi.GetSetMethod(CompilationInfo.isUtilCall);

                        // The same bit tests as for fields apply to each accessor, so a property
                        // is cached when its getter or setter is Family or Public.
                        if ((getmi != null && (getmi.Attributes & MethodAttributes.Private) != MethodAttributes.Private
                            && (getmi.Attributes & MethodAttributes.Assembly) != MethodAttributes.Assembly
                            && (getmi.Attributes & MethodAttributes.Family) == MethodAttributes.Family)
                            || (setmi != null && (setmi.Attributes & MethodAttributes.Private) != MethodAttributes.Private
                            && (setmi.Attributes & MethodAttributes.Assembly) != MethodAttributes.Assembly
                            && (setmi.Attributes & MethodAttributes.Family) == MethodAttributes.Family))
                        {
                            PropertyDescriptor prop = new PropertyDescriptor(pi, this);
                            AddToMemberCache(pi.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), prop);
                        }

                        continue;
                    }

                    // Остальные (конструкторы) не нужны

                }
            }
            // Interfaces are skipped when only this type is wanted.
            Type[] baseList = dontNeedBase ? null : curType.GetInterfaces();
            if (baseList != null)
            {
                foreach (Type baseType in baseList)
                {
                    ret.AddRange(GetAllMembersSysHelp(baseType, dontNeedBase, typeVisited));
                }
            }

            // The result is the whole cache at this point, including entries added by the
            // recursive calls.
            foreach (IList<Descriptor> cache in memberCache.Values)
            {
                ret.AddRange(cache);
            }

            return ret;
        }


        /// <summary>
        /// Вспомогательная функция для GetAllMembers с Fore типами
        /// </summary>
        private IList<Descriptor> GetAllMembersNotSysHelp(TypeDescriptor curType, bool dontNeedBase, List<TypeDescriptor> typeVisited)
        {
            // Lists the non-private constants, methods, fields, events and properties of curType,
            // including those curType gets from its own bases. Other descriptors, such as nested
            // types, are dropped.
            List<Descriptor> ret = new List<Descriptor>();

            // Always asks for curType's own bases (dontNeedBase false), whatever this call's flag.
            IList<Descriptor> strMembers = curType.GetAllMembersHelp(false, false, typeVisited);

            foreach (Descriptor member in strMembers)
            {
                ConstantDescriptor cd = member as ConstantDescriptor;
                MethodDescriptor md = member as MethodDescriptor;
                FieldDescriptor fd = member as FieldDescriptor;
                EventDescriptor ed = member as EventDescriptor;
                PropertyDescriptor pd = member as PropertyDescriptor;

                // Each kind is checked through its own IsPrivate.
                if ((cd != null && !cd.IsPrivate)
                    || (md != null && !md.IsPrivate)
                    || (fd != null && !fd.IsPrivate)
                    || (ed != null && !ed.IsPrivate)
                    || (pd != null && !pd.IsPrivate))
                {
                    ret.Add(member);
                }


            }
            return ret;
        }


        /// <summary>
        /// Вспомогательная функция для GetAllMembers
        /// </summary>
        private IList<Descriptor> GetAllMembersHelp(bool isInherited, bool dontNeedBase, List<TypeDescriptor> typeVisited)
        {
            // typeVisited returns an empty list for a type already expanded in this call, which
            // stops cycles in script base lists.
            List<Descriptor> ret = new List<Descriptor>();
            // Contains matches by Equals, so any descriptor equal to this type counts as visited.
            if (typeVisited.Contains(this))
                return ret;

            typeVisited.Add(this);
            // With isInherited and a defined base, only the base's members are returned, not this
            // type's.
            if (isInherited && BaseType != null && BaseType.DescriptorType != DescriptorType.Undefined)
            {
                return BaseType.GetAllMembersHelp(false, dontNeedBase, typeVisited);
            }
            else
            {
                // CLR types rebuild their member cache.
                if (IsSystem)
                {
                    // The cache is cleared and refilled. The refilled cache is the one
                    // GetMemberHelp reads when it is non-empty, so its contents, methods included,
                    // decide later member lookups on this type.
                    memberCache.Clear();
                    return GetAllMembersSysHelp(clrType, dontNeedBase, typeVisited);
                }
                else
                {
                    //Такой же код после if(isInherited) в GetMemberHelp
                    //Ищем среди полей в этом классе
                    foreach (Semantic.RepresentationItem ri in ForeType.SymbolTable.Representations.Values)
                    {
                        // Every symbol-table entry is taken except special-name methods such as
                        // accessors.
                        foreach (Semantic.IdentifierItem ii in ri.Identifiers)
                        {
                            MethodDescriptor md = ii.Type as MethodDescriptor;
                            // IsSpecialName is called with true as its argument.
                            if (md != null && md.IsSpecialName(true))
                                continue;
                            ret.Add(ii.Type);
                        }
                    }


                    // With a declaration, every base-list entry contributes its non-private
                    // members.
                    if (foreType != null)
                    {
                        // dontNeedBase restricts the result to this type's own members.
                        if (!dontNeedBase)
                        {
                            foreach (TypeDescriptor baseType in foreType.BaseList)
                            {
                                ret.AddRange(GetAllMembersNotSysHelp(baseType, dontNeedBase, typeVisited));
                            }
                        }
                    }
                    else
                    {
                        // The path without a declaration goes through BaseType instead.
                        if (BaseType != null && !dontNeedBase && BaseType.DescriptorType != DescriptorType.Undefined)
                        {
                            ret.AddRange(GetAllMembersNotSysHelp(BaseType, dontNeedBase, typeVisited));
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// /Список свойств, полей, событий и типов для данного класса и его базовых классов
        /// </summary>
        /// <param name="isInherited">
        /// Искать ли в базовых классах
        /// </param>
        /// <param name="dontNeedBase">
        /// Если нужно только по данному типу
        /// </param>
        /// <returns>
        /// Список дескрипторов
        /// </returns>
        public IList<Descriptor> GetAllMembers(bool isInherited, bool dontNeedBase)
        {
            // Starts a fresh visited list for each call.
            return GetAllMembersHelp(isInherited, dontNeedBase, new List<TypeDescriptor>());
        }

        /// <summary>
        /// Вспомогательная функция для поиска
        /// </summary>
        private Descriptor GetMemberHelp(string name, bool isInherited, BindAttr flag, int isArrayAccess,
            IList<TypeDescriptor> typeVisited)
        {
            //для проверки, чтобы не зацикливалось при поиске в базовых класcах
            if (typeVisited.Contains(this))
                return null;
            // Marks this type for the rest of the lookup; reaching it a second time returns null.
            typeVisited.Add(this);

            //Поиск в данном классе/интерфейсе
            if (IsSystem)
            {
                // With the member cache filled, CLR types answer from it first, then from the
                // method cache, then from nested types, and last from the base type.
                if (memberCache.Count > 0)
                {
                    IList<Descriptor> ret;
                    // The cache is keyed by upper-cased names, so the requested name is
                    // upper-cased the same way.
                    if (memberCache.TryGetValue(name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), out ret))
                    {
                        // The BindAttr flags are converted to modifiers for the access checks
                        // below.
                        Modifers tModif = Semantic.EnumConverter.GenBindAttributes(flag);

                        // Only the first entry under the name is examined. Fields, properties and
                        // events must pass the access check, and other descriptors are returned
                        // unchecked.
                        Descriptor elementRet = ret[0];
                        FieldDescriptor fd = elementRet as FieldDescriptor;
                        if (fd != null && !Semantic.SemanticVisitor.CheckFlags(fd.Attributes, tModif))
                            elementRet = null;
                        PropertyDescriptor pd = elementRet as PropertyDescriptor;
                        if (pd != null && !Semantic.SemanticVisitor.CheckFlags(pd.Attributes, tModif))
                            elementRet = null;
                        EventDescriptor ed = elementRet as EventDescriptor;
                        if (ed != null && !Semantic.SemanticVisitor.CheckFlags(ed.Attributes, tModif))
                            elementRet = null;

                        return elementRet;
                    }
                    // Methods are found through methodCache, whose comparer ignores case, and the
                    // first overload is returned.
                    FillMethodCache();
                    IList < MethodDescriptor> methodDescs;
                    // A miss continues with nested types.
                    if (methodCache.TryGetValue(name, out methodDescs))
                    {
                        return methodDescs[0];
                    }
                    Type ClrType = null;



                    // This test repeats the enclosing branch's condition.
                    if (IsSystem)
                    {
                        ClrType = clrType.GetNestedType(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        if (ClrType != null)
                            return TypeDescriptorManager.GetTypeDescriptor(ClrType);
                    }

                    // With isInherited false, curType is the type itself, so the test below
                    // depends only on the CLR base.
                    Type curType = isInherited ? clrType.BaseType : clrType;
                    // The search moves to the direct CLR base through the public GetMember, which
                    // starts a new visited list, is non-inherited, and stops before object.
                    if (curType != null && clrType.BaseType != null && clrType.BaseType != TypeManager.ObjectType)
                        return TypeDescriptorManager.GetTypeDescriptor(clrType.BaseType).GetMember(name, flag);

                    return null;
                }
                else
                {
                    // With an empty member cache, it is filled here from reflection and the same
                    // sequence of lookups follows.
                    Type curType = isInherited ? clrType.BaseType : clrType;
                    if (curType == null)
                        return null;
                    // FlattenHierarchy also brings in inherited static members.
                    BindingFlags BFlags = BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
                    // The cache is this type's own, read by every later lookup whatever its
                    // isInherited, so it is filled from this type and not from its base.
                    MemberInfo[] members = clrType.GetMembers(BFlags);


                    // Reached for interfaces only when isInherited is false, since an interface's
                    // BaseType is null and the check above returns. Base interfaces' members are
                    // added because reflection on an interface does not include them.
                    if (curType.IsInterface)
                    {
                        List<MemberInfo> members_lst = new List<MemberInfo>();
                        members_lst.AddRange(members);
                        Type[] ies = curType.GetInterfaces();
                        foreach (Type ti in ies)
                        {
                            members_lst.AddRange(ti.GetMembers(BFlags));
                        }
                        members = members_lst.ToArray();
                    }

                    foreach (MemberInfo member in members)
                    {// Дополнение кеша

                        // Methods are left out of this fill; the method cache answers for them
                        // later.
                        MethodInfo mi; if (members != null && members.Length > 0 && (mi = member as MethodInfo) == null)
                        {
                            FieldInfo fit; if (members != null && members.Length > 0 && (fit = member as FieldInfo) != null)
                            {
                                FieldAttributes attr = fit.Attributes & FieldAttributes.FieldAccessMask;
                                // Fields are cached when Family, FamORAssem or Public, or for any
                                // access during utility calls.
                                if (attr == FieldAttributes.Family || attr == FieldAttributes.FamORAssem || attr == FieldAttributes.Public || CompilationInfo.isUtilCall)
                                {
                                    FieldDescriptor field = new FieldDescriptor(fit);
                                    AddToMemberCache(fit.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), field);
                                    continue;
                                }
                            }
                            EventInfo eit; if (members != null && members.Length > 0 && (eit = member as EventInfo) != null)
                            {
                                EventDescriptor ev = new EventDescriptor(eit);
                                AddToMemberCache(eit.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), ev);
                                continue;
                            }
                            PropertyInfo pit; if (members != null && members.Length > 0 && (pit = member as PropertyInfo) != null)
                            {
                                // Both accessors are read including non-public ones, and each is
                                // judged by its access level.
                                MethodInfo getmit = pit.GetGetMethod(true);
                                MethodInfo setmit = pit.GetSetMethod(true);
                                
                                bool getable = false;
                                bool setable = false;

                            
                                if (getmit != null)
                                {
                                    MethodAttributes attr = getmit.Attributes & MethodAttributes.MemberAccessMask;

                                    if (attr == MethodAttributes.Public || attr == MethodAttributes.FamORAssem || attr == MethodAttributes.Family)
                                    {
                                        getable = true;
                                    }
                                }

                                if (setmit != null)
                                {
                                    MethodAttributes attr = setmit.Attributes & MethodAttributes.MemberAccessMask;

                                    if (attr == MethodAttributes.Public || attr == MethodAttributes.FamORAssem || attr == MethodAttributes.Family)
                                    {
                                        setable = true;
                                    }
                                }

                                // A property is cached when either accessor is public, family or
                                // family-or-assembly, or always during utility calls.
                                if (getable || setable || CompilationInfo.isUtilCall)
                                {
                                    PropertyDescriptor prop = new PropertyDescriptor(pit, this);
                                    AddToMemberCache(pit.Name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), prop);
                                }
                                continue;
                            }

                            // Other members, such as constructors and nested types, are not
                            // cached.
                            continue;
                        }
                    }

                    IList<Descriptor> typeRet;
                    // Same lookup as the cached branch. Here only fields and properties are
                    // access-checked, and events are returned as found.
                    if (memberCache.TryGetValue(name.ToUpper(System.Globalization.CultureInfo.InvariantCulture), out typeRet))
                    {
                        Modifers tModif = Semantic.EnumConverter.GenBindAttributes(flag);

                        // Only the first entry under the name is considered.
                        Descriptor elementRet = typeRet[0];
                        FieldDescriptor fd = elementRet as FieldDescriptor;
                        if (fd != null && !Semantic.SemanticVisitor.CheckFlags(fd.Attributes, tModif))
                            elementRet = null;
                        PropertyDescriptor pd = elementRet as PropertyDescriptor;
                        if (pd != null && !Semantic.SemanticVisitor.CheckFlags(pd.Attributes, tModif))
                            elementRet = null;

                        return elementRet;
                    }
                    // As in the cached branch, methods come next, then nested types, then the
                    // base.
                    FillMethodCache();
                    IList < MethodDescriptor> methodDescs;
                    if (methodCache.TryGetValue(name, out methodDescs))
                    {
                        return methodDescs[0];
                    }

                    // cur is the CLR base with isInherited, otherwise the type itself; the check
                    // at the top of this branch keeps it non-null.
                    Type cur = isInherited ? clrType.BaseType : clrType;

                    Type ClrType = null;

                    if (IsSystem)
                    {
                        ClrType = clrType.GetNestedType(name, BindingFlags.IgnoreCase | BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                        if (ClrType != null)
                            return TypeDescriptorManager.GetTypeDescriptor(ClrType);
                    }
                    // The recursion target is the direct CLR base in every case. With isInherited
                    // the test looks one level further up, at the base's own base.
                    if (cur.BaseType != null && cur.BaseType != TypeManager.ObjectType)
                        return TypeDescriptorManager.GetTypeDescriptor(clrType.BaseType).GetMember(name, flag);

                    return null;
                }
            }
            {
                // Script types search their symbol table: this declaration's own, or with
                // isInherited each script base in turn.
                bool isThis = false;
                IList<Semantic.IdentifierItem> IIList = null;

                if (foreType != null)
                {
                    // With isInherited, a base that finds the member through the recursive lookup
                    // returns it at once. Otherwise that base's raw symbol-table matches are
                    // collected for filtering here.
                    if (isInherited)
                    {
                        IIList = new List<Semantic.IdentifierItem>();
                        foreach (TypeDescriptor tbl in foreType.BaseList)
                        {
                            if (tbl.ForeType != null)
                            {
                                // The recursion shares typeVisited, so a base reached twice
                                // contributes nothing the second time.
                                Descriptor ttst = tbl.GetMemberHelp(name, isInherited, flag, isArrayAccess, typeVisited);
                                if (ttst == null)
                                    ((List<Semantic.IdentifierItem>)IIList).AddRange(tbl.ForeType.SymbolTable.LookUp(name, ref isThis, false));
                                else
                                    return ttst;
                            }
                        }
                    }
                    else
                        IIList = foreType.SymbolTable.LookUp(name, ref isThis, false);
                }
                // II stays null until a candidate survives the filters below.
                Semantic.IdentifierItem II = null;
                if (IIList != null && IIList.Count > 0)
                {
                    // With no flags given, matches reached through this or through inheritance are
                    // filtered with every accessibility except private; otherwise no filter
                    // applies.
                    if ((int)flag == 0)
                    {
                        if (isThis || isInherited)
                            flag = BindAttr.Public | BindAttr.Protected | BindAttr.Friend | BindAttr.ProtectedFrend;
                    }
                    // Stays zero, meaning no filtering, when flag is still zero.
                    Modifers tModif = (Modifers)0;
                    if ((int)flag != 0)
                    {
                        tModif = Semantic.EnumConverter.GenBindAttributes(flag);
                        IList<Semantic.IdentifierItem> tiiList = new List<Semantic.IdentifierItem>();
                        // Each candidate's modifiers are read according to its descriptor kind.
                        foreach (Semantic.IdentifierItem oi in IIList)
                        {
                            MethodDescriptor md = oi.Type as MethodDescriptor;
                            EventDescriptor ed = oi.Type as EventDescriptor;
                            PropertyDescriptor pd = oi.Type as PropertyDescriptor;
                            FieldDescriptor fd = oi.Type as FieldDescriptor;
                            ConstantDescriptor cd = oi.Type as ConstantDescriptor;
                            // Kinds other than these five keep modifiers of zero and are judged by
                            // CheckFlags on that value.
                            Modifers tmod = (Modifers)0;
                            if (md != null)
                                tmod = md.Attributes;
                            if (ed != null)
                                tmod = ed.Attributes;
                            if (pd != null)
                                tmod = pd.Attributes;
                            if (fd != null)
                                tmod = fd.Attributes;
                            if (cd != null)
                                tmod = cd.Attributes;
                            // Only candidates whose modifiers pass the converted flags remain.
                            if (Semantic.SemanticVisitor.CheckFlags(tmod, tModif))
                                tiiList.Add(oi);
                        }
                        IIList = tiiList;
                    }

                    // By default the last remaining candidate is chosen.
                    if (IIList.Count > 0)
                        II = IIList[IIList.Count - 1];
                    // With array access, the first property whose indexer status matches is
                    // preferred. A value of 3 wants an indexed property and any other positive
                    // value a non-indexed one; with 3 and properties Item[index] and Count, Item
                    // is chosen.
                    if (isArrayAccess > 0)
                    {
                        foreach (Semantic.IdentifierItem ti in IIList)
                        {
                            // IndexersCount above zero marks an indexed property.
                            if (ti.Type is PropertyDescriptor && (isArrayAccess == 3) == (((PropertyDescriptor)ti.Type).IndexersCount > 0))
                            {
                                II = ti;
                                break;
                            }
                        }
                    }
                    // When flags are in force and the chosen entry is a constructor, the first
                    // candidate is taken instead.
                    if ((int)flag != 0 && II != null)
                    {
                        ConstructorDescriptor cons = II.Type as ConstructorDescriptor;
                        if (cons != null)
                        {
                            II = IIList[0];
                        }
                    }
                    // Every candidate may have been filtered out.
                    if (II == null)
                        return null;
                    // The caller receives the result of ShallowClone() on the chosen item's
                    // descriptor.
                    return II.Type.ShallowClone();
                }
                else
                {
                    // Nothing in the symbol tables: the base chain is walked to the first CLR
                    // base, which is then searched non-inherited. Script bases in between are
                    // passed over here.
                    TypeDescriptor curType = BaseType;

                    // Guards the walk against a base chain that loops back on itself.
                    IList<TypeDescriptor> visitedTypes = new List<TypeDescriptor>();
                    for (; curType != null; curType = curType.BaseType)
                    {
                        if (visitedTypes.Contains(curType))
                            break;
                        visitedTypes.Add(curType);
                        // Only a CLR base is searched; the walk returns from there in both
                        // branches.
                        if (curType != null && curType.IsSystem)
                        {
                            // Utility calls add private members to the search.
                            if (CompilationInfo.isUtilCall)
                                return curType.GetMemberHelp(name, false, BindAttr.Public | BindAttr.Protected | BindAttr.Private | BindAttr.Friend | BindAttr.ProtectedFrend, isArrayAccess, typeVisited);
                            return curType.GetMemberHelp(name, false, BindAttr.Public | BindAttr.Protected | BindAttr.Friend | BindAttr.ProtectedFrend, isArrayAccess, typeVisited);
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Поиск свойства поля (или вложенного типа) по заданному имени с учетом или без учета базовых классов
        /// </summary>
        /// <param name="name">
        /// Имя свойства поля или вложенного типа
        /// </param>
        /// <param name="isInherited">
        /// проверять ли базовые клас
        /// </param>
        /// <param name="flag">
        /// флаги доступа
        /// </param>
        /// <param name="isArrayAccess">
        /// для массива (индексатор или нет)
        /// </param>
        /// <returns>
        /// Дескриптор найденного элемента или null
        /// </returns>
        public Descriptor GetMember(string name, bool isInherited, BindAttr flag, int isArrayAccess)
        {
            // Starts a fresh visited list; isArrayAccess selects between indexed and non-indexed
            // properties.
            Descriptor ret = GetMemberHelp(name, isInherited, flag, isArrayAccess, new List<TypeDescriptor>());
            return ret;
        }

        /// <summary>
        /// Поиск поля (или вложенного типа) по заданному имени
        /// </summary>
        /// <param name="name">
        /// Имя (или часть имени) поля
        /// </param>
        /// <param name="isInherited">
        /// базовые поля
        /// </param>
        /// <param name="flag">
        /// флаги доступа
        /// </param>
        public Descriptor GetMember(string name, bool isInherited, BindAttr flag)
        {
            // Same search with no indexer preference (isArrayAccess 0).
            return GetMemberHelp(name, isInherited, flag, 0, new List<TypeDescriptor>());
        }

        public bool IsArrayDefined()
        {
            // Reads the stored fields, not the properties, so a CLR array whose rank and element
            // type were only synthesized by the getters reports false.
            return arrayRank != null && arrayType != null;
        }

        [XmlIgnore]
        public Modifers Attributes
        {
            // CLR types map the Public, Abstract and Sealed bits to the matching modifiers, with
            // Sealed becoming Final. Script types return their combined modifiers, and undefined
            // descriptors zero.
            get
            {
                if (IsSystem)
                {
                    Modifers ret = (Modifers)0;
                    // Only the Public bit is tested, and no other attribute is translated into
                    // visibility.
                    if ((clrType.Attributes & TypeAttributes.Public) == TypeAttributes.Public)
                        ret |= Modifers.Public;
                    if ((clrType.Attributes & TypeAttributes.Abstract) == TypeAttributes.Abstract)
                        ret |= Modifers.Abstract;
                    if ((clrType.Attributes & TypeAttributes.Sealed) == TypeAttributes.Sealed)
                        ret |= Modifers.Final;
                    return ret;
                }
                else
                    if (IsInternal)
                        return foreType.TotalModifers;
                    else return 0;
            }
        }
        #region IsByRef
        /// <summary>
        /// A plain flag set by callers; it is not derived from the CLR type.
        /// </summary>
        private bool isByRef = false;
        public bool IsByRef
        {
            get { return isByRef; }
            set { isByRef = value; }
        }
        #endregion

        /// <summary>
        /// Copies only the name, the generic arguments (cloned recursively) and the element type
        /// (cloned). The result is of the Undefined kind. Cloning a CLR int[] gives an undefined
        /// descriptor named "array [ ] of System.Int32" whose ArrayType is a clone of the Int32
        /// descriptor.
        /// </summary>
        public TypeDescriptor NamedClone()
        {
            // The name is taken through the getter, so array descriptors pass their composed name.
            TypeDescriptor td = new TypeDescriptor(Name);
            // Each generic argument is cloned into a new list, so the clone shares no argument
            // descriptors with this one.
            if(GenericParams!=null && GenericParams.Count>0)
            {
                td.GenericParams = new List<TypeDescriptor>(GenericParams.Count);
                foreach(TypeDescriptor gktd  in GenericParams)
                {
                    td.GenericParams.Add(gktd.NamedClone());
                }
            }
            // The rank is not copied, only the element type.
            if (ArrayType != null)
            {
                td.ArrayType = ArrayType.NamedClone();
            }
            return td;
        }
    }
}
