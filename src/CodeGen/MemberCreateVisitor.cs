/*
 * Walks the program tree and turns declarations into Reflection.Emit builders on the type builders
 * found in the context's TypeMap, storing each builder back on its node. Visit(Program) descends
 * through compile units and namespaces, and each namespace visits its interfaces, classes, enums,
 * delegates and then child namespaces. The fields tb and isInterface carry the current type, and
 * whether it is an interface, into the member visits, so a member visit relies on its enclosing
 * type visit having set them. CreateAttributeBuilder turns attribute declarations into
 * CustomAttributeBuilder objects, and members apply the ones that were built. Enum visits finish
 * their type with CreateType once all of its members are defined.
 */
#region Using directives
using Dorlalix.Fore.Ast.Visitors;
using System;
using Dorlalix.Fore.Ast;
using System.Runtime.CompilerServices;
using System.Reflection.Emit;
using System.Reflection;
using System.Collections.Generic;
using Dorlalix.Fore;
using Dorlalix.Fore.Semantic;

#endregion

namespace Dorlalix.Fore.CodeGen
{
	// Просмотр компилируемой программы для создания типов и членов.
	internal class MemberCreateVisitor : AbstractAstVisitor
	{
		/// <summary>
		/// Supplies the TypeMap, type resolution through GetTypeFromObjSig, and the CompilationInfo
		/// that receives attribute errors.
		/// </summary>
		private GenerationContext context;

		/// <summary>
		/// The type currently being filled; set by the class and interface visits and read by the
		/// field, constant, method, constructor, property and event visits.
		/// </summary>
		private TypeBuilder tb;
		private MethodBuilder mb;
		private ConstructorBuilder cb;

		/// <summary>
		/// True only while an interface's members are visited; it makes methods abstract and
		/// virtual and keeps their bodies from being walked.
		/// </summary>
		private bool isInterface = false;

		/// <summary>
		/// Holds either an EnumBuilder or a TypeBuilder; the member visit branches on which one it
		/// is.
		/// </summary>
		private Type currentEnumBuilder;
		/// <summary>
		/// Running value of the last enum member; null before the first member, so numbering starts
		/// at zero.
		/// </summary>
		private object currentEnumLiteral;

        public MemberCreateVisitor(GenerationContext context)
		{
		    this.context = context;
		}

		#region Program
        public override void Visit(Program node)
		{
            foreach (CompileUnit fcu in node.CompileUnits)
			{
                fcu.Accept(this);
            }
        }

        public override void Visit(CompileUnit node)
		{
            foreach (NamespacesDecl nd in node.NamespacesList)
			{
                nd.Accept(this);
            }
        }
		#endregion

		#region Namespaces
        /// <summary>
        /// Interfaces come before classes, and nested namespaces come last; each class or interface
        /// visit sets isInterface itself, so this order does not carry the flag across types.
        /// </summary>
        public override void Visit(NamespacesDecl node)
		{
            foreach (InterfaceDecl d in node.InterfaceList)
			{
                d.Accept(this);
            }
		    
            foreach (ClassDecl id in node.ClassList)
			{
                id.Accept(this);
            }

            foreach (EnumDecl ed in node.EnumList)
			{
                ed.Accept(this);
            }

            foreach (DelegateDecl dd in node.DelegateList)
			{
                dd.Accept(this);
            }

		    // Вложенные пространства имен
            foreach (NamespacesDecl ns in node.ChildNamespaces)
			{
                ns.Accept(this);
            }
        }
		#endregion

		#region EnumDecl
		/// <summary>
		/// The branch that matches the value's type converts the value with the matching Convert
		/// method and adds one. The sbyte, byte, short and ushort branches promote to int through
		/// the addition, so a byte 255 comes back as the int 256, while uint, long and ulong keep
		/// their type. Any other type yields null.
		/// </summary>
		private static object IncrementEnumVal(object val)
		{
			Type t = val.GetType();

			if(t == TypeManager.SByteType)
			{
				return Convert.ToSByte(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
			}

		    if (t == TypeManager.ByteType)
            {
                return Convert.ToByte(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
            }

		    if(t == TypeManager.ShortType)
			{
				return Convert.ToInt16(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
			}

		    if (t == TypeManager.UshortType)
            {
                return Convert.ToUInt16(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
            }

		    if(t == TypeManager.IntType)
			{
				return Convert.ToInt32(val, System.Globalization.CultureInfo.CurrentCulture) + 1;
			}

		    if (t == TypeManager.UintType)
            {
                return Convert.ToUInt32(val, System.Globalization.CultureInfo.CurrentCulture) + 1u;
            }

		    if(t == TypeManager.LongType)
			{
				return Convert.ToInt64(val, System.Globalization.CultureInfo.CurrentCulture) + 1L;
			}

		    if (t == TypeManager.UlongType)
            {
                return Convert.ToUInt64(val, System.Globalization.CultureInfo.CurrentCulture) + 1ul;
            }

		    return null;
		}

        public override void Visit(EnumDecl node)
		{
			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

            currentEnumBuilder = node.EnumBuilder;

			// Reset so that each enum numbers its members from zero, whatever the previous enum
			// reached.
			currentEnumLiteral = null;

            foreach (EnumMembersDecl emd in node.Members)
			{
                emd.Accept(this);
            }

		    // CreateType runs only after every literal is defined; the finished builder is stored
		    // back on the node.
		    EnumBuilder innerEB = currentEnumBuilder as EnumBuilder;
		    if (innerEB != null)
		    {
		        innerEB.CreateType();
                node.EnumBuilder = innerEB;
		    }
            else
		    {
                // This local tb shadows the field, so the enclosing class's builder is still in
                // place after an enum nested in that class.
                TypeBuilder tb = currentEnumBuilder as TypeBuilder;
                tb.CreateType();
                node.EnumBuilder = tb; 
		    }
		}

		public override void Visit(EnumMembersDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach(AttribDecl ad in node.Attributes)
				ad.Accept(this);


			// The first member gets 0 and each later member gets the previous value plus one; an
			// IntLiter initializer then replaces that value. Example: A, B = 5, C gives A 0, then
			// B counts to 1 but is replaced by 5, then C becomes 6.
			if (currentEnumLiteral == null)
			{
				currentEnumLiteral = 0;
			}
			else
			{
				currentEnumLiteral = IncrementEnumVal(currentEnumLiteral);
			}

			// Only an IntLiter initializer is read here; for any other ConstExpr the counted value
			// stands.
			IntLiter il = node.ConstExpr as IntLiter;

		    if (il != null)
		    {
		        currentEnumLiteral = il.ConstantValue;
		    }

		    object constVal = null;

		    // TypeBuilder enums store int values, and EnumBuilder enums convert to their
		    // underlying type, so a running int 6 becomes a byte 6 for a byte enum;
		    // Convert.ChangeType throws OverflowException when the value does not fit.
		    if (currentEnumBuilder is TypeBuilder)
		    {
		        constVal = Convert.ChangeType(currentEnumLiteral, TypeManager.IntType, null);
		    }
		    else
		    {
		        constVal = Convert.ChangeType(currentEnumLiteral, ((EnumBuilder) currentEnumBuilder).UnderlyingSystemType, null);
		    }
			// The initializer is replaced with the resolved constant, so the node now carries the
			// final value.
			node.ConstExpr = new IntLiter(constVal);

			EnumBuilder eb1 = currentEnumBuilder as EnumBuilder;
			if (eb1 != null)
			{
			    // DefineLiteral adds a public static literal field of the enum type, and the
			    // member's attributes built above are applied to it.
			    FieldBuilder literal = eb1.DefineLiteral(node.Name.Text, constVal);
			    foreach (AttribDecl ad in node.Attributes)
			        literal.SetCustomAttribute(ad.AttributeBuilder);
			    return;
			}

			{
				TypeBuilder tb = currentEnumBuilder as TypeBuilder;
				// In the TypeBuilder form each member is a public static literal int field
				// carrying the constant.
				FieldBuilder fb = tb.DefineField(node.Name.Text, TypeManager.IntType, FieldAttributes.Public | FieldAttributes.Static | FieldAttributes.Literal);
				fb.SetConstant(constVal);
			}
		}
		#endregion

		#region ClassDecl
		public override void Visit(ClassDecl node)
		{
			isInterface = false;

			// The builder was created earlier and is looked up by the class name text; an entry
			// that is not a TypeBuilder leaves tb null.
			tb = context.TypeMap[node.Name.ToString()] as TypeBuilder;

			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

            foreach (ConstructorDecl cd in node.ConstructorList)
			{
                cd.Accept(this);
            }

			foreach (FieldDecl fd in node.FieldList)
			{
				fd.Accept(this);
			}

			foreach (ConstDecl cd in node.ConstantList)
			{
				cd.Accept(this);
			}

			foreach (MethodDecl md in node.MethodList)
			{
                md.Accept(this);
            }

			// Properties come after methods because a property whose accessor is declared outside
			// it picks up the MethodBuilder that the method loop stored on that method.
			foreach (PropertyDecl pd in node.PropertyList)
			{
                pd.Accept(this);
            }

			foreach (EventDecl ed in node.EventList)
			{
				ed.Accept(this);
			}

			foreach (EnumDecl ed in node.EnumList)
			{
				ed.Accept(this);
			}
		}
		#endregion

		#region FieldDecl
		public override void Visit(FieldDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

			FieldAttributes fa = EnumConverter.GenFieldAttributes(node.TotalModificators);

			FieldBuilder fb;

            // Volatile is not a field attribute flag, so it is emitted as the required IsVolatile
            // custom modifier on the field signature.
            if ((node.TotalModificators & Modifers.Volatile) == Modifers.Volatile)
			{
                Type[] requiredCustomModifiers = new Type[1] { typeof(IsVolatile) };
				Type[] optionalCustomModifiers = new Type[] { };
				fb = tb.DefineField(node.FieldVar.Name.Text,
                    context.GetTypeFromObjSig(node.FieldVar.VarType, node),
                    requiredCustomModifiers, optionalCustomModifiers, fa);
            }
			else
			{
				fb = tb.DefineField(node.FieldVar.Name.Text,
					context.GetTypeFromObjSig(node.FieldVar.VarType, node),
					fa);
			}
		    
            // Each Accept rebuilds the attribute's builder through CreateAttributeBuilder, and
            // only an attribute that has a builder is applied.
            foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
				if (ad.AttributeBuilder != null)
		        fb.SetCustomAttribute(ad.AttributeBuilder);
			}

		    node.FieldBuilder = fb;
		}
		#endregion

		#region ConstDecl
		public override void Visit(ConstDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

			FieldAttributes fa = EnumConverter.GenConstAttributes(node.TotalModificators);

			// Literal and Static are forced on because a constant is emitted as a static literal
			// field, whatever its modifiers say.
			fa |= FieldAttributes.Literal;
			fa |= FieldAttributes.Static;

			object constVal = node.ConstValue.ConstantValue;

			// The field type is the runtime type of the value, so a constant 5 stored as int gives
			// an int field; a null value defines no field at all.
			if(constVal != null)
			{
				FieldBuilder fb = tb.DefineField(node.Name.Text, constVal.GetType(), fa);
                    fb.SetConstant(constVal);

                foreach (AttribDecl ad in node.Attributes)
			    {
				    ad.Accept(this);
					if (ad.AttributeBuilder != null)
					fb.SetCustomAttribute(ad.AttributeBuilder);
			    }
			}
		}
		#endregion

		#region MethodDecl
		public override void Visit(MethodDecl node)
		{
			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

			MethodAttributes ma = EnumConverter.GenMethodAttributes(node.TotalModificators);

			// FamANDAssem (2) ORed with Family (4) gives 6, the Public access value, and
			// VtableLayoutMask has the NewSlot value. When the modifiers set no other access bits,
			// interface methods therefore come out public, abstract and virtual in new slots.
			if(isInterface)
			{
                ma |= MethodAttributes.Abstract;
				ma |= MethodAttributes.Virtual;
				ma |= MethodAttributes.FamANDAssem;
				ma |= MethodAttributes.Family;
				ma |= MethodAttributes.VtableLayoutMask;
			}
			else
			{
				// An override reuses the slot of the method it overrides.
				if ((node.TotalModificators & Modifers.Virtual) == Modifers.Virtual && node.OverrideMethod == null)
					ma |= MethodAttributes.VtableLayoutMask;
			}
			
			List<Type> parTypes = new List<Type>();
			
			foreach(Param p in node.Parameters)
			{
			    Type type = context.GetTypeFromObjSig(p.Type, node);
				// Var and Out parameters are passed by reference, so their types become ByRef
				// types; for example, an int parameter is declared as int&.
				if (p.Modifier == ParamModifier.Var || p.Modifier == ParamModifier.Out)
				{
					type = type.MakeByRefType();
				}

				parTypes.Add(type);
			}

			context.GetTypeFromObjSig(node.RetType, node);

			// A missing or undefined return type is written back to the node as void, so the
			// DefineMethod call below and any later reader of the node see void.
			if (node.RetType == null || node.RetType.IsUndefined)
			{
				node.RetType = TypeDescriptorManager.VoidType;
			}

			mb = tb.DefineMethod(node.Name.Text, ma, context.GetTypeFromObjSig(node.RetType, node), parTypes.ToArray());

			// Parameter positions start at 1 because position 0 of DefineParameter denotes the
			// return value.
			int i=1;
			foreach(Param p in node.Parameters)
			{
				ParameterBuilder pb = mb.DefineParameter(i, ParameterAttributes.None, p.ParamName.Text);

				foreach (AttribDecl ad in p.Attributes)
				{
					ad.Accept(this);
					if (ad.AttributeBuilder != null)
					pb.SetCustomAttribute(ad.AttributeBuilder);
				}

				i++;
			}

			node.MethodBuilder = mb;

			if (!isInterface && node.FullBody.Body != null)
			{
				node.FullBody.Body.Accept(this);
            }
		}
		#endregion

		#region ConstructorDecl
		public override void Visit(ConstructorDecl node)
		{
			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

			MethodAttributes ma = EnumConverter.GenMethodAttributes(node.TotalModificators);

			if (isInterface)
			{
				ma |= MethodAttributes.Abstract;
				ma |= MethodAttributes.Virtual;
				ma |= MethodAttributes.FamANDAssem;
				ma |= MethodAttributes.Family;
			}

		    // A static constructor takes no parameters, so any declared ones are removed from the
		    // node, and its attributes are replaced by the fixed set for a type initializer.
		    if ((ma & MethodAttributes.Static) == MethodAttributes.Static)
		    {
		        node.Parameters.Clear();
		        ma = MethodAttributes.Static | MethodAttributes.Private | MethodAttributes.HideBySig | MethodAttributes.SpecialName | MethodAttributes.RTSpecialName;
		    }

			List<Type> parTypes = new List<Type>();
			
			foreach(Param p in node.Parameters)
			{
			    Type type = context.GetTypeFromObjSig(p.Type, node);
				if (p.Modifier == ParamModifier.Var || p.Modifier == ParamModifier.Out)
				{
					type = type.MakeByRefType();
				}

				parTypes.Add(type);
			}

		    // Static constructors use the Standard convention; instance constructors receive this
		    // and need HasThis.
		    CallingConventions cc = (ma & MethodAttributes.Static) == MethodAttributes.Static ? CallingConventions.Standard : CallingConventions.HasThis;
		    cb = tb.DefineConstructor(ma, cc, parTypes.ToArray());
			
			int i=1;
			foreach(Param p in node.Parameters)
			{
				cb.DefineParameter(i, ParameterAttributes.None, p.ParamName.Text);
				i++;
			}

			node.ConstructorBuilder = cb;

			if (!isInterface && node.FullBody.Body != null)
			{
				node.FullBody.Body.Accept(this);
            }
		}
		#endregion

		#region PropertyDecl
		public override void Visit(PropertyDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}
			
			PropertyBuilder pb = tb.DefineProperty(node.Name.Text, PropertyAttributes.None, 
				context.GetTypeFromObjSig(node.RetType, node), node.GetIndexersTypes());

			node.PropertyBuilder = pb;

			if (node.GetBody != null)
			{
				// An accessor declared inside the property is defined here; otherwise its
				// MethodBuilder must already exist from the method loop, which both the class and
				// interface visits run first.
				if (node.GetMethod.IsPropertyInside)
				{
					node.GetMethod.Accept(this);
				}

				pb.SetGetMethod(node.GetMethod.MethodBuilder);
			}

			if (node.SetBody != null)
			{
				if (node.SetMethod.IsPropertyInside)
				{
					node.SetMethod.Accept(this);
				}

				pb.SetSetMethod(node.SetMethod.MethodBuilder);
			}
		}
		#endregion

		#region EventDecl
		public override void Visit(EventDecl node)
		{
			if (node == null)
				throw new ArgumentNullException("node");

			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}
			
			EventAttributes ea = EventAttributes.None;

		    // The event's type comes from its BaseType; only the event and its attributes are
		    // defined here.
		    EventBuilder eb = tb.DefineEvent(node.Name.Text, ea, 
                context.GetTypeFromObjSig(node.BaseType, node));

		    node.Builder = eb;

		    foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
				if (ad.AttributeBuilder != null)
				eb.SetCustomAttribute(ad.AttributeBuilder);
			}
		}
		#endregion

		public override void Visit(InterfaceDecl node)
		{
			foreach (AttribDecl ad in node.Attributes)
			{
				ad.Accept(this);
			}

			// The flag is set only after the interface's own attributes are built, and it is
			// cleared once the interface's members are done.
			isInterface = true;
			tb = context.TypeMap[node.Name.ToString()] as TypeBuilder;

			node.TypeOrTB = tb;

			foreach (MethodDecl md in node.MethodList)
			{
				md.Accept(this);
			}

			foreach (PropertyDecl pd in node.PropertyList)
			{
				pd.Accept(this);
			}

			foreach (EventDecl ed in node.EventList)
			{
				ed.Accept(this);
			}
			
			isInterface = false;
		}

		/// <summary>
		/// Builds attr.AttributeBuilder and returns whether it succeeded, with errors recorded in
		/// the context's CompilationInfo. It resolves the constructor from the positional argument
		/// types, maps each named argument to a property, and passes the named values converted to
		/// those property types.
		/// </summary>
		public bool CreateAttributeBuilder(AttribDecl attr)
		{
			CompilationInfo ci = context.Info;

			ConstructorDescriptor consDesc = attr.AttributeType.GetConstructor(attr.GetPosParamsTypes());

            if (consDesc == null)
			{
                ci.AddErrorMessage("ConstructorNotFound", null, attr.Location, attr);
                return false;
			}
            
            ConstructorInfo ci1;
            DescriptorType dt = consDesc.DescriptorType;

			// System descriptors wrap a loaded CLR constructor and Internal ones a constructor
			// built in this compilation; any other kind is reported as not found.
			switch (dt)
		    {
                case DescriptorType.System:
                    ci1 = consDesc.ClrConstructor;
                    break;

                case DescriptorType.Internal:
                    ci1 = consDesc.ForeConstructor.ConstructorBuilder;
                    break;

                default:
                    ci.AddErrorMessage("ConstructorNotFound", null, attr.Location, attr);
                    return false;
		    }

		    object[] constructorParams = attr.GetPosParamsValues();

            List<PropertyInfo> attrPorps = new List<PropertyInfo>();

			AttribParams[] aps = attr.GetNamedParams();
		    Dictionary<string, string> cache = new Dictionary<string, string>();

		    // Named arguments are compared through an invariant upper-case key, so Name and NAME
		    // are flagged as duplicates; reporting a duplicate does not stop the build.
		    foreach (AttribParams attribParams in aps)
		    {
                string key = attribParams.ParamName.ToUpper(System.Globalization.CultureInfo.InvariantCulture);

                if (cache.ContainsKey(key))
                {
                    ci.AddErrorMessage("DoublingParamsInAttr", attribParams.Location, attr, attribParams.ParamName);
                }
                else
                {
                    cache.Add(key, string.Empty);
                }
            }

            foreach (AttribParams attribParams in aps)
		    {
                // The property search ignores case, matching the duplicate check above, and only
                // properties are accepted as named arguments.
                BindingFlags filter = BindingFlags.Public
                    | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase;

                PropertyDescriptor propDesc = attr.AttributeType.GetProperty(attribParams.ParamName, filter, Modifers.None, null);

                if (propDesc == null)
                {
                    ci.AddErrorMessage("WrongAttributeParam", attribParams.Location, attr, attribParams.ParamName);
                    return false;
                }

                DescriptorType dt1 = propDesc.DescriptorType;

                switch (dt1)
                {
                    case DescriptorType.System:
                        attrPorps.Add(propDesc.ClrProperty);
                        break;
                    case DescriptorType.Internal:
                        attrPorps.Add(propDesc.ForeProperty.PropertyBuilder);
                        break;
                    default:
                        ci.AddErrorMessage("WrongAttributeParam", attribParams.Location, attr, attribParams.ParamName);
                        return false;
                }
            }

            // The property types are collected in the same order as the named arguments, so
            // GetNamedParamsValues can convert each value to its own property's type.
            List<TypeDescriptor> paramsTypes = new List<TypeDescriptor>();

            foreach (PropertyInfo pi in attrPorps)
            {
                paramsTypes.Add(TypeDescriptorManager.GetTypeDescriptor(pi.PropertyType));
            }

			object[] attrPropsValues = attr.GetNamedParamsValues(paramsTypes);
			
			// CustomAttributeBuilder throws ArgumentException for arguments it rejects, and that
			// failure returns false without adding a message.
			try
            {
                attr.AttributeBuilder = new CustomAttributeBuilder(ci1, constructorParams, attrPorps.ToArray(), attrPropsValues);

			}
            catch (ArgumentException)
            {
                return false;
			}


		    return true;
		}


		/// <summary>
		/// The success flag is ignored; a failed build does not assign the node's AttributeBuilder,
		/// and the member visits apply a builder only when it is not null.
		/// </summary>
		public override void Visit(AttribDecl node)
		{
			CreateAttributeBuilder(node);
		}

	}
}
