/*
 * Converts the compiler's Modifers flags into System.Reflection attribute flags for types,
 * methods, fields, constants, constructors, nested classes, enums and delegates, and converts
 * BindAttr flags into Modifers. Each conversion has a static dictionary, filled once at class
 * initialisation, that maps single modifier values to target flags. Each Gen method walks every
 * value of the source enum and keeps those whose bits are all present in the input. It looks each
 * kept value up in a table and ORs any hit onto a zero starting value. Modifiers missing from a
 * table are silently dropped, so the same input gives different results per member kind.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using System.Reflection;

namespace Dorlalix.Fore.Semantic
{
	public static class EnumConverter
	{
		/// <summary>
		/// Static readonly initializers run before any static member is used, so every table is
		/// filled before a Gen method can read it.
		/// </summary>
		private static readonly Dictionary<Modifers, TypeAttributes> TypeAttributesMap = initTypeAttributes();
		private static Dictionary<Modifers, TypeAttributes> initTypeAttributes()
		{
			Dictionary<Modifers, TypeAttributes> m_TypeAttributesMap = new Dictionary<Modifers, TypeAttributes>();
			m_TypeAttributesMap[Modifers.Final] = TypeAttributes.Sealed;
			m_TypeAttributesMap[Modifers.Public] = TypeAttributes.Public;
			m_TypeAttributesMap[Modifers.Friend] = TypeAttributes.NotPublic;
			m_TypeAttributesMap[Modifers.Abstract] = TypeAttributes.Abstract;
			return m_TypeAttributesMap;
		}

		/// <summary>
		/// Starts from NotPublic, which is zero, so a type with no mapped modifier stays
		/// non-public. Example: Public | Final hits the Public and Final entries and gives Public |
		/// Sealed; Protected has no entry here and adds nothing.
		/// </summary>
		public static TypeAttributes GenTypeAttributes(Modifers mod)
		{
			TypeAttributes ret = TypeAttributes.NotPublic;			
			TypeAttributes curAttrByMod;
			// The test (mod & m) == m accepts any enum value whose bits all lie in mod. A combined
			// enum value therefore adds its own table entry on top of its parts, and a zero-valued
			// member would pass for every input.
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (TypeAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}
		private static readonly Dictionary<Modifers, MethodAttributes> MethodAttributesMap = initMethodAttributes();
		/// <summary>
		/// Override maps to Virtual, the same as Virtual. VtableLayoutMask has the same value as
		/// NewSlot in MethodAttributes, so the NewSlot entry sets the new-slot bit.
		/// </summary>
		private static Dictionary<Modifers, MethodAttributes> initMethodAttributes()
		{
			Dictionary<Modifers, MethodAttributes> m_MethodAttributesMap = new Dictionary<Modifers, MethodAttributes>();
			m_MethodAttributesMap[Modifers.Public] = MethodAttributes.Public;
			m_MethodAttributesMap[Modifers.Private] = MethodAttributes.Private;
			m_MethodAttributesMap[Modifers.Protected] = MethodAttributes.Family;
			m_MethodAttributesMap[Modifers.Virtual] = MethodAttributes.Virtual;
			m_MethodAttributesMap[Modifers.Shared] = MethodAttributes.Static;
			m_MethodAttributesMap[Modifers.Final] = MethodAttributes.Final; 
			m_MethodAttributesMap[Modifers.Abstract] = MethodAttributes.Abstract;
			m_MethodAttributesMap[Modifers.Friend] = MethodAttributes.Assembly;
			m_MethodAttributesMap[Modifers.SpecialName] = MethodAttributes.SpecialName;
			m_MethodAttributesMap[Modifers.Override] = MethodAttributes.Virtual;
			//Метод реализации интерфейсов не скрывает метод в субклассах по имени
			m_MethodAttributesMap[Modifers.HideBySig] = MethodAttributes.HideBySig;
			//Метод реализации интерфейсов реализует новый слот в виртуальной таблице
			m_MethodAttributesMap[Modifers.NewSlot] = MethodAttributes.VtableLayoutMask;
			m_MethodAttributesMap[Modifers.ProtectedFrend] = MethodAttributes.FamORAssem;
			return m_MethodAttributesMap;
		}		
		/// <summary>
		/// Starts from PrivateScope, which is zero. Example: Public | Virtual | Override gives
		/// Public | Virtual, because Virtual and Override both add the same bit.
		/// </summary>
		public static MethodAttributes GenMethodAttributes(Modifers mod)
		{
			MethodAttributes ret = MethodAttributes.PrivateScope;			
			MethodAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (MethodAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}		
		private static readonly Dictionary<Modifers, FieldAttributes> FieldAttributesMap = initFieldAttributes();
		/// <summary>
		/// Readonly maps to InitOnly. Final, Virtual and Abstract have no entry, so they are
		/// dropped for fields.
		/// </summary>
		private static Dictionary<Modifers, FieldAttributes> initFieldAttributes()
		{
			Dictionary<Modifers, FieldAttributes> m_FieldAttributesMap = new Dictionary<Modifers, FieldAttributes>();
			m_FieldAttributesMap[Modifers.Private] = FieldAttributes.Private;
			m_FieldAttributesMap[Modifers.Protected] = FieldAttributes.Family;
			m_FieldAttributesMap[Modifers.Public] = FieldAttributes.Public;
			m_FieldAttributesMap[Modifers.Shared] = FieldAttributes.Static;
			m_FieldAttributesMap[Modifers.Readonly] = FieldAttributes.InitOnly;
			m_FieldAttributesMap[Modifers.Friend] = FieldAttributes.Assembly;			
			m_FieldAttributesMap[Modifers.ProtectedFrend] = FieldAttributes.FamORAssem;
			return m_FieldAttributesMap;
		}		
		/// <summary>
		/// Example: Private | Shared | Readonly gives Private | Static | InitOnly.
		/// </summary>
		public static FieldAttributes GenFieldAttributes(Modifers mod)
		{
			FieldAttributes ret = FieldAttributes.PrivateScope;			
			FieldAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (FieldAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<Modifers, TypeAttributes> StructAttributesMap = initStructAttributes();
		/// <summary>
		/// Covers access only. Protected and Private map to NestedFamily and NestedPrivate, which
		/// the runtime accepts only on types declared inside another type.
		/// </summary>
		private static Dictionary<Modifers, TypeAttributes> initStructAttributes()
		{
			Dictionary<Modifers, TypeAttributes> m_StructAttributesMap = new Dictionary<Modifers, TypeAttributes>();
			m_StructAttributesMap[Modifers.Public] = TypeAttributes.Public;
			m_StructAttributesMap[Modifers.Protected] = TypeAttributes.NestedFamily;
			m_StructAttributesMap[Modifers.Private] = TypeAttributes.NestedPrivate;			
			m_StructAttributesMap[Modifers.Friend] = TypeAttributes.NotPublic;
			return m_StructAttributesMap;
		}
		/// <summary>
		/// Reads the access-only table above, so Final and Abstract never reach a class's flags
		/// here, unlike in GenTypeAttributes.
		/// </summary>
		public static TypeAttributes GenClassAttributes(Modifers mod)
		{
			TypeAttributes ret = TypeAttributes.NotPublic;			
			TypeAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (StructAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}
		private static readonly Dictionary<Modifers, FieldAttributes> ConstAttributesMap = initConstAttributes();
		/// <summary>
		/// Access modifiers only; Shared and Readonly have no entry, so constants get no Static,
		/// Literal or InitOnly bit from this table.
		/// </summary>
		private static Dictionary<Modifers, FieldAttributes> initConstAttributes()
		{
			Dictionary<Modifers, FieldAttributes> m_ConstAttributesMap = new Dictionary<Modifers, FieldAttributes>();
			m_ConstAttributesMap[Modifers.Protected] = FieldAttributes.Family;
			m_ConstAttributesMap[Modifers.Public] = FieldAttributes.Public;
			m_ConstAttributesMap[Modifers.Private] = FieldAttributes.Private;
			m_ConstAttributesMap[Modifers.Friend] = FieldAttributes.Assembly;
			return m_ConstAttributesMap;
		}
		public static FieldAttributes GenConstAttributes(Modifers mod)
		{
			FieldAttributes ret = FieldAttributes.PrivateScope;			
			FieldAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (ConstAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<Modifers, TypeAttributes> EnumDelegateAttributesMap = initEnumDelegateAttributes();
		/// <summary>
		/// Same access entries as the class table, so Final or Abstract on an enum or delegate adds
		/// nothing here.
		/// </summary>
		private static Dictionary<Modifers, TypeAttributes> initEnumDelegateAttributes()
		{
			Dictionary<Modifers, TypeAttributes> m_EnumDelegateAttributesMap = new Dictionary<Modifers, TypeAttributes>();
			m_EnumDelegateAttributesMap[Modifers.Protected] = TypeAttributes.NestedFamily;
			m_EnumDelegateAttributesMap[Modifers.Public] = TypeAttributes.Public;
			m_EnumDelegateAttributesMap[Modifers.Private] = TypeAttributes.NestedPrivate;
			m_EnumDelegateAttributesMap[Modifers.Friend] = TypeAttributes.NotPublic;	
			return m_EnumDelegateAttributesMap;
		}
		public static TypeAttributes GenEnumDelegateAttributes(Modifers mod)
		{
			TypeAttributes ret = TypeAttributes.NotPublic;			
			TypeAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (EnumDelegateAttributesMap.TryGetValue(m, out curAttrByMod))						
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<Modifers, TypeAttributes> InterfaceAttributesMap = initInterfaceAttributes();
		/// <summary>
		/// Final maps to Sealed and Private to NestedPrivate. Abstract has no entry, so this table
		/// never supplies the Interface or Abstract bit.
		/// </summary>
		private static Dictionary<Modifers, TypeAttributes> initInterfaceAttributes()
		{
			Dictionary<Modifers, TypeAttributes> m_InterfaceAttributesMap = new Dictionary<Modifers, TypeAttributes>();
			m_InterfaceAttributesMap[Modifers.Final] = TypeAttributes.Sealed;
			m_InterfaceAttributesMap[Modifers.Public] = TypeAttributes.Public;
			m_InterfaceAttributesMap[Modifers.Friend] = TypeAttributes.NotPublic;
			m_InterfaceAttributesMap[Modifers.Private] = TypeAttributes.NestedPrivate;
			return m_InterfaceAttributesMap;
		}
		public static TypeAttributes GenInterfaceAttributes(Modifers mod)
		{
			TypeAttributes ret = TypeAttributes.NotPublic;			
			TypeAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (InterfaceAttributesMap.TryGetValue(m, out curAttrByMod))						
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<Modifers, MethodAttributes> ConstructorAttributesMap = initConstructorAttributes();
		/// <summary>
		/// Covers access plus SpecialName, RTSpecialName, HideBySig and NewSlot. Virtual, Shared,
		/// Abstract and Final have no entry, so they never reach a constructor's flags.
		/// </summary>
		private static Dictionary<Modifers, MethodAttributes> initConstructorAttributes()
		{
			Dictionary<Modifers, MethodAttributes> m_ConstructorAttributesMap = new Dictionary<Modifers, MethodAttributes>();
			m_ConstructorAttributesMap[Modifers.Public] = MethodAttributes.Public;
			m_ConstructorAttributesMap[Modifers.Private] = MethodAttributes.Private;
			m_ConstructorAttributesMap[Modifers.Friend] = MethodAttributes.Assembly;
			m_ConstructorAttributesMap[Modifers.Protected] = MethodAttributes.Family;
			m_ConstructorAttributesMap[Modifers.Friend] = MethodAttributes.Assembly;
			m_ConstructorAttributesMap[Modifers.SpecialName] = MethodAttributes.SpecialName;
			//Метод реализации интерфейсов не скрывает метод в субклассах по имени
			m_ConstructorAttributesMap[Modifers.HideBySig] = MethodAttributes.HideBySig;
			//Метод реализации интерфейсов реализует новый слот в виртуальной таблице
			m_ConstructorAttributesMap[Modifers.NewSlot] = MethodAttributes.VtableLayoutMask;
			m_ConstructorAttributesMap[Modifers.RTSpecialName] = MethodAttributes.RTSpecialName;
			return m_ConstructorAttributesMap;
		}		
		public static MethodAttributes GenConstructorAttributes(Modifers mod)
		{
			MethodAttributes ret = MethodAttributes.PrivateScope;			
			MethodAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (ConstructorAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<Modifers, MethodAttributes> GlobalAttributesMap = initGlobalAttributes();
		/// <summary>
		/// Access modifiers only, mapped to the same MethodAttributes access values as in the
		/// method table.
		/// </summary>
		private static Dictionary<Modifers, MethodAttributes> initGlobalAttributes()
		{
			Dictionary<Modifers, MethodAttributes> m_GlobalAttributesMap = new Dictionary<Modifers, MethodAttributes>();
			m_GlobalAttributesMap[Modifers.Public] = MethodAttributes.Public;
			m_GlobalAttributesMap[Modifers.Private] = MethodAttributes.Private;
			m_GlobalAttributesMap[Modifers.Protected] = MethodAttributes.Family;
			m_GlobalAttributesMap[Modifers.Friend] = MethodAttributes.Assembly;
			return m_GlobalAttributesMap;
		}	
		public static MethodAttributes GenGlobalAttributes(Modifers mod)
		{
			MethodAttributes ret = MethodAttributes.PrivateScope;			
			MethodAttributes curAttrByMod;
			foreach (Modifers m in Enum.GetValues(TypeManager.ModifersType))
				if ((mod & m) == m)
					if (MethodAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}

		private static readonly Dictionary<BindAttr, Modifers> BindAttributesMap = initBindAttributes();
		/// <summary>
		/// Maps the other way, from BindAttr to Modifers, one entry per BindAttr listed.
		/// </summary>
		private static Dictionary<BindAttr, Modifers> initBindAttributes()
		{
			Dictionary<BindAttr, Modifers> m_BindAttributesMap = new Dictionary<BindAttr, Modifers>();
			m_BindAttributesMap[BindAttr.Public] = Modifers.Public;
			m_BindAttributesMap[BindAttr.Private] = Modifers.Private;
			m_BindAttributesMap[BindAttr.Protected] = Modifers.Protected;
			m_BindAttributesMap[BindAttr.Friend] = Modifers.Friend;
			m_BindAttributesMap[BindAttr.Shared] = Modifers.Shared;
			m_BindAttributesMap[BindAttr.Virtual] = Modifers.Virtual;
			m_BindAttributesMap[BindAttr.Abstract] = Modifers.Abstract;
			m_BindAttributesMap[BindAttr.Final] = Modifers.Final;
			m_BindAttributesMap[BindAttr.ProtectedFrend] = Modifers.ProtectedFrend;
			return m_BindAttributesMap;
		}	
		/// <summary>
		/// Starts from 0 and walks typeof(BindAttr) directly. Example: Public | Shared gives
		/// Modifers.Public | Modifers.Shared; a BindAttr value without an entry is dropped.
		/// </summary>
		public static Modifers GenBindAttributes(BindAttr mod)
		{
			Modifers ret = 0;			
			Modifers curAttrByMod;
			foreach (BindAttr m in Enum.GetValues(typeof(BindAttr)))
				if ((mod & m) == m)
					if (BindAttributesMap.TryGetValue(m, out curAttrByMod))
						ret = ret | curAttrByMod;
			return ret;
		}
	}
}
