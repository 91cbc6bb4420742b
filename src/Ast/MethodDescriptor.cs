using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.XPath;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Method's descriptor.
    /// </summary>
    public class MethodDescriptor : Descriptor
    {
        #region Fields

        /// <summary>
        /// Shows that method is the property.
        /// </summary>
        private bool isProperty;

        /// <summary>
        /// Property of .NET.
        /// </summary>
        private PropertyDescriptor baseProperty;

        /// <summary>
        /// Descriptor of the submitted type's metadata.
        /// </summary>
        /// <remarks>
        /// This field is used to invoke generic method of .NET.
        /// </remarks>
        private TypeDescriptor ContainingType;

        /// <summary>
        /// Shows that method is defined in the interface.
        /// </summary>
        private bool isInInterface;

        /// <summary>
        /// Shows that method is defined in the parent type.
        /// </summary>
        private bool isInherited;

        /// <summary>
        /// Method of programming language which is applied at .NET.
        /// </summary>
        private MethodDecl foreMethod;

        /// <summary>
        /// Method of .NET.
        /// </summary>
        private MethodInfo clrMethod;

        /// <summary>
        /// Stores information for the parameters of a method.
        /// </summary>
        private IList<ParameterInfo> clrParameters;

        /// <summary>
        /// Identifiers' descriptors of the method's obligatory parameters.
        /// </summary>
        private TypeDescriptor[] paramTypes;
        #endregion

        #region Methods

        /// <summary>
        /// Returns string which xml document uses as identifier for some type.
        /// </summary>
        /// <param name="type">
        /// Accepted type.
        /// </param>
        /// <returns>
        /// String which xml document uses as identifier for some type.
        /// </returns>
        private static string GetXmlName(Type type)
        {
            // XML documentation ids for types use the "T:" prefix followed by the formatted type
            // name.
            var res = new StringBuilder();
            res.Append("T:");
            AppendTypeFormat(type, res);
            return res.ToString();
        }

        /// <summary>
        /// Parses xml and returns interior text.
        /// </summary>
        /// <param name="iter">
        /// XML iterator.
        /// </param>
        /// <returns>
        /// Interior text of accepted xml.
        /// </returns>
        private static string XmlToString(XPathNodeIterator iter)
        {
            // Reading a subtree limits the reader to the current element, so the loop stops at its
            // end.
            XmlReader subtreReader = iter.Current.ReadSubtree();

            StringBuilder res = new StringBuilder();
            if (subtreReader.Read())
            {
                while (true)
                {
                    switch (subtreReader.NodeType)
                    {
                        case XmlNodeType.Text:
                            // ReadString already moves the reader forward, so continue skips the
                            // Read at the bottom of the loop.
                            res.Append(subtreReader.ReadString());
                            continue;
                        case XmlNodeType.Element:
                            switch (subtreReader.Name)
                            {
                                case "see":
                                    // The first attribute of see is taken as the cref.
                                    if (subtreReader.MoveToFirstAttribute() && subtreReader.ReadAttributeValue())
                                    {
                                        // The cref keeps its two-character kind prefix (such as
                                        // "T:"), which is dropped; a backtick starts a generic
                                        // arity, which is cut off too. For example
                                        // "T:System.Collections.Generic.List`1" gives
                                        // "System.Collections.Generic.List".
                                        int Iout = subtreReader.Value.IndexOf('`');
                                        if (Iout != -1)
                                            res.Append(subtreReader.Value, 2, Iout - 2);
                                        else
                                            res.Append(subtreReader.Value, 2, subtreReader.Value.Length - 2);
                                    }
                                    break;
                            }
                            break;
                    }
                    if (!subtreReader.Read())
                        break;
                }
            }
            return res.ToString();
        }

        /// <summary>
        /// Appends format of type.
        /// </summary>
        /// <param name="curType">
        /// Type.
        /// </param>
        /// <param name="res">
        /// String builder which stores the result.
        /// </param>
        private static void AppendTypeFormat(Type curType, StringBuilder res)
        {
            if (curType.IsGenericType)
            {
                // Constructed generic types are replaced by their open definition, because
                // documentation ids refer to the definition.
                curType = curType.GetGenericTypeDefinition();
            }
            if (curType.IsGenericParameter)
            {
                // A generic parameter is written as a backtick and its position, so the first one
                // becomes "`0".
                res.Append('`');
                res.Append(curType.GenericParameterPosition);
                return;
            }
            if (curType.ContainsGenericParameters)
            {
                res.Append(curType.Namespace);
                res.Append('.');
                // removes the generic arity suffix from the type name
                res.Append(curType.Name.Substring(0, curType.Name.Length - 2));
                res.Append("`" + curType.GetGenericArguments().Length);
                return;
            }
            res.Append(curType.FullName);
            return;
        }

        /// <summary>
        /// Returns class for reading xml documents.
        /// </summary>
        /// <param name="asm">
        /// Enables you to perform common tasks against assemblies, for example, load and execute an assembly.
        /// </param>
        /// <returns>
        /// Class for reading xml documents.
        /// </returns>
        private static XPathDocument GetXPathDocument(Assembly asm)
        {
            // looking for culture specific xml doc
            CultureInfo curCult = Thread.CurrentThread.CurrentCulture;
            
            string location;
            try
            {
                // For dynamic assemblies Location can throw, and then no documentation is looked
                // up.
                location = asm.Location;
            }
            catch
            {
                // dynamic assemblies have no location
                return null;
            }

            string fname = Path.GetDirectoryName(location);
            string filename = Path.GetFileNameWithoutExtension(location) + ".xml";
            // Lookup order: a folder named after the full culture (such as "de-DE"), then the
            // neutral culture ("de"), then the assembly's own folder.
            string docPath = Path.Combine(Path.Combine(fname, curCult.Name), filename);
            if (asm.GlobalAssemblyCache)
            {
                // For GAC assemblies the fallbacks look in the folder of the core library, since
                // the GAC usually holds no XML files; the first candidate was already built from
                // the assembly's folder.
                fname = Path.GetDirectoryName(typeof(int).Assembly.Location);
            }

            if (!File.Exists(docPath))
            {
                int sep = curCult.Name.IndexOf('-');
                if (sep != -1)
                {
                    docPath = Path.Combine(Path.Combine(fname, curCult.Name.Substring(0, sep)), filename);
                }
                if (!File.Exists(docPath))
                {
                    docPath = Path.Combine(fname, filename);
                    if (!File.Exists(docPath))
                    {
                        return null;
                    }
                }
            }

            // DTDs are ignored and no resolver is set, so loading the file never fetches external
            // resources.
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(docPath, settings))
            {
                var res = new XPathDocument(reader);
                return res;
            }
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets summary about <see cref="MethodDescriptor"/>.
        /// </summary>
        /// <returns>
        /// Returns summary about <see cref="MethodDescriptor"/>.
        /// </returns>
        public string GetSummary()
        {
            string res = "";

            // Only .NET methods have XML documentation; script methods always get an empty
            // summary.
            if (!IsSystem)
                return res;

            if (DeclaringType != null && DeclaringType.ClrType != null)
            {
                // reading culture specific xml doc
                XPathDocument doc = GetXPathDocument(DeclaringType.ClrType.Assembly);
                if (doc == null)
                {
                    return "";
                }

                XPathNavigator nav = doc.CreateNavigator();

                // The lookup uses the declaring type's id, so the summary returned is the type's,
                // not this method's.
                string path = "/doc/members/member[@name='" + GetXmlName(clrMethod.DeclaringType) + "']/*";
                XPathNodeIterator iter = nav.Select(path);
                if (iter.Count != 0)
                {
                    // The loop ends at the first summary element that yields non-empty text.
                    while (iter.MoveNext() && res == "")
                    {
                        switch (iter.Current.Name)
                        {
                            case "summary":
                                res = XmlToString(iter);
                                break;
                        }
                    }
                }
                return res;
            }

            return "";
        }

        /// <summary>
        /// Gets a value indicating whether the member is public.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                if (IsInternal) return (foreMethod.TotalModificators & Modifers.Public) == Modifers.Public;
                if (IsSystem) return clrMethod.IsPublic;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is private.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                if (IsInternal) return (foreMethod.TotalModificators & Modifers.Private) == Modifers.Private;
                if (IsSystem) return clrMethod.IsPrivate;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is a friend.
        /// </summary>
        public bool IsFrend
        {
            get
            {
                if (IsInternal) return (foreMethod.TotalModificators & Modifers.Friend) == Modifers.Friend;
                if (IsSystem) return clrMethod.IsAssembly;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is a protected.
        /// </summary>
        public bool IsProtected
        {
            get
            {
                if (IsInternal) return (foreMethod.TotalModificators & Modifers.Protected) == Modifers.Protected;
                if (IsSystem) return clrMethod.IsFamily;

                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is a protected friend.
        /// </summary>
        public bool IsProtectedFriend
        {
            get
            {
                // IsFamilyOrAssembly matches Attributes, which maps FamORAssem to ProtectedFrend.
                if (IsInternal) return (foreMethod.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend;
                if (IsSystem) return clrMethod.IsFamilyOrAssembly;

                return false;
            }
        }

        public bool IsSpecialName()
        {
            return this.IsSpecialName(false);
        }

        /// <summary>
        /// Returns true is method has private specialname attribute
        /// </summary>
        /// <param name="CheckStarts">
        /// Boolean value if need to check name for GetX or SetX
        /// </param>
        public bool IsSpecialName(bool CheckStarts)
        {
            bool res = false;
            if (IsInternal)
            {
                // When IsInternal holds IsSystem does not, so only one of these two assignments
                // takes effect.
                res = (foreMethod.TotalModificators & Modifers.SpecialName) == Modifers.SpecialName;
            }
            if (IsSystem)
            {
                res = (clrMethod.IsSpecialName);
            }
            if (res)
            {
                if (CheckStarts)
                {
                    string methName = this.Name.ToString();
                    // With the prefix check only accessor-style names count, such as "get_Count"
                    // or "add_Click"; other special names such as operators are left out.
                    res = methName.StartsWith("set_") || methName.StartsWith("get_") || methName.StartsWith("add_") || methName.StartsWith("remove_");
                }
            }
            return res;
        }

        /// <summary>
        /// Gets name of accepted member.
        /// </summary>
        public override LongName Name
        {
            get
            {
                if (!string.IsNullOrEmpty(name.ToString()))
                    return name;

                if (IsInternal) return new LongName(foreMethod.Name.Text);
                if (IsSystem) return new LongName(clrMethod.Name);

                return new LongName(string.Empty);
            }
            set { name = value; }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Determines what type of member is accepted by <seealso cref="IAstVisitor"/>.
        /// </summary>
        /// <param name="visitor">
		/// Object which accepts the member.
		/// </param>
		/// <exception cref="ArgumentNullException">
        /// Visitor, which must accept the method, is empty.
        /// </exception>
		public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// Gets or sets accessors of property.
        /// </summary>
        public PropertyDescriptor BaseProperty
        {
            get { return baseProperty; }
            set { baseProperty = value; }
        }

        /// <summary>
        /// Gets descriptor of the type which declares the method.
        /// </summary>
        public TypeDescriptor DeclaringType
        {
            get
            {
                if (IsSystem)
                {
                    // A containing type passed to the constructor, for example a constructed
                    // generic type, wins over the method's own declaring type.
                    if (ContainingType != null) return ContainingType;

                    return TypeDescriptorManager.GetTypeDescriptor(clrMethod.DeclaringType);
                }
                if (IsInternal) return foreMethod.DeclaringType;

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is defined in the interface.
        /// </summary>
        public bool IsInInterface
        {
            get { return isInInterface; }
            set { isInInterface = value; }
        }

        /// <summary>
        /// Gets descriptor of method's ParamArray parameter.
        /// </summary>
        public TypeDescriptor ParamArrayType
        {
            get
            {
                int paramCount = ParametersCount;
                if (paramCount > 0)
                {
                    // For a script method the last declared parameter must be marked ParamArray,
                    // and its element type is returned.
                    if (IsInternal && foreMethod.Parameters[paramCount - 1].Modifier == ParamModifier.ParamArray)
                        return foreMethod.Parameters[paramCount - 1].Type.ArrayType;

                    // For a .NET method, a formal count smaller than the total shows that the last
                    // parameter has ParamArrayAttribute, so its array element type is used.
                    if (IsSystem && FormalParametersCount < paramCount)
                        return TypeDescriptorManager.GetTypeDescriptor(clrParameters[paramCount - 1].ParameterType.GetElementType());
                }
                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the method has ParamArray parameter.
        /// </summary>
        public bool HasParamArray
        {
            get
            {
                int paramCount = ParametersCount;
                if (paramCount > 0)
                {
                    if (IsInternal && foreMethod.Parameters[paramCount - 1].Modifier == ParamModifier.ParamArray)
                        return true;

                    if (IsSystem && FormalParametersCount < paramCount)
                        return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Returns max number formal parameter.
        /// </summary>
        /// <value>
        /// Number formal parameter. If last formal parameter is ParamArray it not count.
        /// </value>
        public int FormalParametersCount
        {
            get
            {
                if (IsSystem)
                {
                    int formalParamCount = clrParameters.Count;
                    if (formalParamCount > 0)
                    {
                        // Only the last CLR parameter can be a params array, so only its
                        // attributes are checked.
                        object[] customAttributes = clrParameters[formalParamCount - 1].GetCustomAttributes(true);
                        bool hasParamArray = false;
                        foreach (object customAttribute in customAttributes)
                        {
                            if (customAttribute is ParamArrayAttribute)
                            {
                                hasParamArray = true;
                                break;
                            }
                        }
                        if (hasParamArray)
                            formalParamCount--;
                    }
                    return formalParamCount;
                }

                if (IsInternal)
                {
                    int res;
                    // paramTypes may hold fewer or more entries than the declaration; it is used
                    // when set, but the ParamArray check still indexes foreMethod.Parameters.
                    if (paramTypes == null) res = foreMethod.Parameters.Count;
                    else res = paramTypes.Length;

                    if (res > 0 && foreMethod.Parameters[res - 1].Modifier == ParamModifier.ParamArray)
                        res--;
                    return res;
                }

                // An Unresolved descriptor, built from name and types, counts all its types as
                // formal; this throws when paramTypes is null.
                return paramTypes.Length;
            }
        }

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>
        /// A string that represents the current object.
        /// </returns>
        public override string ToString()
        {
            return DescriptorType +":"+ Name;
        }

        /// <summary>
        /// Serves as a hash function for a particular type.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="Descriptor"/>.
        /// </returns>
        public override int GetHashCode()
        {
            // The hash is not based on name and types as Equals is, so equal descriptors may hash
            // differently.
            return base.GetHashCode();
        }

        /// <summary>
        /// Gets or sets a value indicating whether the method is defined in the parent type.
        /// </summary>
        public bool IsInherited
        {
            get { return isInherited; }
            set { isInherited = value; }
        }

        /// <summary>
        /// Gets or sets the CLR parameters.
        /// </summary>
        public IList<ParameterInfo> ClrParameters
        {
            get { return clrParameters; }
            set { clrParameters = value; }
        }

        /// <summary>
        /// Returns array of obligatory method's parameter modifiers.
        /// </summary>
        /// <returns>
		/// ParamModifers array.
		/// </returns>
        public ParamModifier[] GetParamModifiers()
        {
            var result = new ParamModifier[FormalParametersCount];
            // Only formal parameters are included, so a trailing params array gets no entry.
            for (int i = 0; i < FormalParametersCount; i++)
            {
                result[i] = ParamModifer(i);
            }
            return result;
        }

        /// <summary>
        /// Gets or sets descriptors of method's obligatory parameters.
        /// </summary>
        public TypeDescriptor[] ParamTypes
        {
            get { return paramTypes; }
            set { paramTypes = value; }
        }
        #endregion

        /// <summary>
		/// Returns modifers of method's parameter.
		/// </summary>
		/// <param name="index">
		/// Parameter index.
		/// </param>
		/// <returns>
		/// Parameter modifers.
		/// </returns>
		public ParamModifier ParamModifer(int index)
        {
            if (IsInternal)
            {
                // Indexes at or past the formal count, which includes a params array, report None.
                if (index >= FormalParametersCount)
                    return ParamModifier.None;
                return foreMethod.Parameters[index].Modifier;
            }
            if (IsSystem)
            {
                if (index >= FormalParametersCount)
                    return ParamModifier.None;

                // Out parameters are by-ref types with the Out flag; a by-ref without Out is Var.
                bool isByRef = clrParameters[index].ParameterType.IsByRef;
                bool isOut = clrParameters[index].IsOut;
                if (!isByRef) return ParamModifier.None;
                if (isByRef && !isOut) return ParamModifier.Var;
                if (isByRef)
                    if (isOut) return ParamModifier.Out;
            }
            return ParamModifier.None;
        }

        /// <summary>
		/// Gets information about method.
		/// </summary>
		public MethodInfo MethodInfo
        {
            get
            {
                if (IsSystem) return clrMethod;
                if (IsInternal) return foreMethod.MethodBuilder;

                return null;
            }
        }

        /// <summary>
		/// Creates <see cref="MethodDescriptor" /> instance with application's method's declaration.
		/// </summary>
		/// <param name="foreMethod">
		/// Method of programming language of application.
		/// </param>
		public MethodDescriptor(MethodDecl foreMethod)
        {
            this.foreMethod = foreMethod;
            name = new LongName();
            // The declared identifier's text and its OriginalValue are both kept on the name.
            name.Names.Add(foreMethod.Name.Text);
            name.OriginalValue = foreMethod.Name.OriginalValue;
            var identifiers = new List<TypeDescriptor>();

            // A PropertyDescriptor is made even when the method is not a property accessor.
            baseProperty = new PropertyDescriptor(foreMethod.BaseProperty);

            IsProperty = foreMethod.IsProperty;

            foreach (Param param in foreMethod.Parameters)
            {
                identifiers.Add(param.Type);
            }

            // Parameter types are taken once here; later changes to foreMethod.Parameters do not
            // reach paramTypes.
            paramTypes = identifiers.ToArray();
        }

        /// <summary>
        /// Creates <see cref="MethodDescriptor" /> instance with .NET method's declaration.
        /// </summary>
        /// <param name="clrMethod">
        /// Method of .NET.
        /// </param>
        /// <param name="iContainingType">
        /// Descriptor of the type which contains the method.
        /// </param>
        public MethodDescriptor(MethodInfo clrMethod, TypeDescriptor iContainingType)
        {
            ContainingType = iContainingType;
            this.clrMethod = clrMethod;
            name = new LongName();
            name.Names.Add(clrMethod.Name);

            clrParameters = clrMethod.GetParameters();
            paramTypes = new TypeDescriptor[clrParameters.Count];

            for (int i = 0; i < clrParameters.Count; i++)
            {
                var param = clrParameters[i];
                TypeDescriptor type;
                // A generic parameter of the declaring type is replaced by the containing type's
                // matching argument; other parameter types are looked up directly. ContainingType
                // must not be null here.
                if (param.ParameterType.IsGenericParameter && (param.ParameterType.GenericParameterPosition < ContainingType.GenericParams.Count))
                {
                    type = ContainingType.GenericParams[param.ParameterType.GenericParameterPosition];
                }
                else
                {
                    type = TypeDescriptorManager.GetTypeDescriptor(param.ParameterType);
                }
                paramTypes[i] = type;
            }
        }

        /// <summary>
		/// Initializes a new instance of the <see cref="MethodDescriptor" /> class with specified name and 
		/// array of identifiers.
		/// </summary>
		/// <param name="name">
		/// Method's name.
		/// </param>
		/// <param name="paramTypes">
		/// Identifiers' descriptors of the method's obligatory parameters.
		/// </param>
        public MethodDescriptor(string name, TypeDescriptor[] paramTypes)
        {
            this.name = new LongName();
            this.name.Names.Add(name);
            this.paramTypes = paramTypes;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MethodDescriptor" /> class with specified name and 
        /// array of identifiers, return types.
        /// </summary>
        /// <param name="name">
        /// Method's name.
        /// </param>
        /// <param name="paramTypes">
        /// Identifiers' descriptors of the method's obligatory parameters.
        /// </param>
        /// <param name="retType">The return type identifier.</param>
        public MethodDescriptor(string name, TypeDescriptor[] paramTypes, TypeDescriptor retType)
        {
            // name is never assigned in this constructor, so this line relies on the base class
            // already holding a LongName.
            this.name.Names.Add(name);
            // A synthetic script declaration with parameters p0, p1, ... is built, so the
            // descriptor counts as Internal and has a return type.
            this.foreMethod = new MethodDecl();
            this.foreMethod.Name = new Identifier(name, new FileRange());
            for (int i = 0; i < paramTypes.Length; i++)
            {
                this.foreMethod.Parameters.Add(new Param(new Identifier("p" + i, new FileRange()), paramTypes[i], ParamModifier.None));
            }
            this.paramTypes = paramTypes;
            this.foreMethod.RetType = retType;
        }

        /// <summary>
        /// Shows that method is virutal.
        /// </summary>
        /// <returns><c>true</c> if method is virtual; otherwise <c>false</c>.</returns>
        public bool IsVirtual()
        {
            if (IsInternal) return foreMethod.IsVirtual;
            if (IsSystem) return ClrMethod.IsVirtual;
			
			return false;
        }

        /// <summary>
        /// Shows that method is abstract.
        /// </summary>
        /// <returns><c>true</c> if method is abstract; otherwise <c>false</c>.</returns>
        public bool IsAbstract()
        {
            if (IsInternal && (foreMethod.TotalModificators & Modifers.Abstract) == Modifers.Abstract)
                return true;
            if (IsSystem && ClrMethod.IsAbstract)
                return true;

			return false;
        }

        /// <summary>
        /// Shows that method is shared.
        /// </summary>
        /// <returns><c>true</c> if member is shared; otherwise <c>false</c>.</returns>
        public bool IsShared()
        {
            if (IsInternal && (foreMethod.TotalModificators & Modifers.Shared) == Modifers.Shared)
                return true;
            if (IsSystem && ClrMethod.IsStatic)
                return true;

			return false;
        }

        /// <summary>
        /// Gets type of the type descriptor.
        /// </summary>
        public override DescriptorType DescriptorType
        {
            get
            {
                // The .NET method is checked first; a descriptor wrapping neither is Unresolved
                // rather than Undefined.
                if (clrMethod != null) return DescriptorType.System;
                if (foreMethod != null) return DescriptorType.Internal;

                return DescriptorType.Unresolved;
            }
        }

        /// <summary>
        /// Shows that method is the property.
        /// </summary>
        /// <value><c>true</c> if method is the property; otherwise <c>false</c>.</value>
        public bool IsProperty
        {
            get
            {
                return isProperty;
            }
            set
            {
                isProperty = value;
            }
        }

        /// <summary>
        /// Gets or sets method of programming language whcih is applied by <see cref="Dorlalix.Fore"/>.
        /// </summary>
        public MethodDecl ForeMethod
        {
            get { return foreMethod; }
            set { foreMethod = value; }
        }

        /// <summary>
		/// Gets or sets method of .NET.
		/// </summary>
		public MethodInfo ClrMethod
        {
            get { return clrMethod; }
            set { clrMethod = value; }
        }

        /// <summary>
        /// Returns number of method's obligatory parameters.
        /// </summary>
        public int ParametersCount
        {
            get
            {
                if (IsSystem) return clrParameters.Count;
                if (IsInternal)
                {
                    if (paramTypes != null)
                        return paramTypes.Length;
                    
                    return foreMethod.Parameters.Count;
                }

                if (paramTypes == null)
                    return 0;
                
                return paramTypes.Length;
            }
        }

        /// <summary>
		/// Shows that parameters of the accepted method are equal parameters of the compared one.
		/// </summary>
		/// <param name="compared">
		/// Method Descriptor, which invocation signature must be compared to.
		/// </param>
		/// <param name="cmpModifiers">
		/// determine if need to compare modifiers
		/// <c>true</c> if need to compare modifiers; otherwise <c>false</c>.
		/// </param>
		/// <returns>
		/// <c>true</c> if parameters of the accepted method are equal parameters of the compared one; 
		/// otherwise <c>false</c>.
		/// </returns>
		/// <remarks>
		/// If methods do not have parameters, then they also are equal.
		/// </remarks>
		/// <exception cref="ArgumentNullException">
		/// Descriptor of method, which invocation signature is being compared to the accepted one, equals 
		/// <c>null</c>.
		/// </exception>
		public bool EqualsSig(MethodDescriptor compared, bool cmpModifiers)
        {
            if (compared == null)
                throw new ArgumentNullException("compared");

            // Counts include a params array, so one method with params and one without but the
            // same number of slots can still match.
            if (compared.ParametersCount != ParametersCount)
                return false;

            for (int i = 0; i < compared.ParametersCount; i++)
            {
                // ParamType maps indexes past the formal count to the params element type, so the
                // comparison uses element types there.
                if (!ParamType(i).Equals(compared.ParamType(i)))
                    return false;

                if (cmpModifiers && !ParamModifer(i).Equals(compared.ParamModifer(i)))
                    return false;
            }

            // Unlike Equals, the return type is part of the signature here.
            if (!ReturnType().Equals(compared.ReturnType()))
                return false;

            return true;
        }

        /// <summary>
		/// Returns a value indicating whether this instance is equal to a specified object.
		/// </summary>
		/// <param name="obj">
		/// An object to compare with this instance of <see cref="MethodDescriptor"/>.
		/// </param>
		/// <returns>
		/// <c>true</c> if obj is equal to this instance; otherwise, <c>false</c>.
		/// </returns>
		/// <remarks>
		/// obj is equal to this instance if it is the same type and has the same identifiers as this 
		/// instance.
		/// </remarks>
		public override bool Equals(object obj)
        {
            var compared = obj as MethodDescriptor;
            if (compared == null) return false;

            // Names are compared case-insensitively with the invariant culture, so "Foo" and "foo"
            // match; return types and modifiers are ignored.
            if (String.Compare(
                    compared.Name.ToString(),
                    Name.ToString(),true,CultureInfo.InvariantCulture) != 0 ||
                compared.ParametersCount != ParametersCount)
                return false;

            for (int i = 0; i < compared.ParametersCount; i++)
            {
                // The raw ParamTypes arrays are compared, so a params array is compared as its
                // array type, not its element type.
                if (!compared.ParamTypes[i].Equals(ParamTypes[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Gets descriptor of the method's result.
        /// </summary>
        /// <returns>
		/// Returns descriptor of the method's result.
		/// </returns>
		public TypeDescriptor ReturnType()
        {
            if (IsSystem)
            {
                // if this is generic method and return type is generic parameter
                if (clrMethod.ReturnType.IsGenericParameter && (clrMethod.ReturnType.GenericParameterPosition < ContainingType.GenericParams.Count))
                {
                    return ContainingType.GenericParams[clrMethod.ReturnType.GenericParameterPosition];
                }
                return TypeDescriptorManager.GetTypeDescriptor(clrMethod.ReturnType);
            }
            // Every non-System descriptor falls through to foreMethod, which is null for the
            // name-and-types constructor.
            return foreMethod.RetType;
        }

        /// <summary>
        /// Returns descriptors of method's formal parametrs.
        /// </summary>
        /// <param name="paramNo">
        /// This argument determines number of formal parameters in corresponding place.
        /// </param>
        /// <returns>
        /// Decriptors of method's formal parametrs.
        /// </returns>
        public TypeDescriptor ParamType(int paramNo)
        {
            if (paramNo < FormalParametersCount)
                return paramTypes[paramNo];
            // Any index at or past the formal count maps to the params element type, so a call
            // with many extra arguments checks each one against it.
            if (ParamArrayType != null && paramNo >= FormalParametersCount)
                return ParamArrayType;
            return null;
        }

        /// <summary>
        /// Returns descriptors of method's formal parameters.
        /// </summary>
        /// <param name="paramNo">
        /// This argument determines number of formal parameters in corresponding place.
        /// </param>
        /// <param name="argType">
        /// Type of actual parameter at position
        /// <paramref name="paramNo"/>.
        /// </param>
        /// <returns>
        /// Decriptors of method's formal parametrs.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Actual parameter type specified by <paramref name="argType"/> is invalid.
        /// </exception>
        public TypeDescriptor ParamType(int paramNo, TypeDescriptor argType)
        {
            if (paramNo < FormalParametersCount)
                return paramTypes[paramNo];
            if (argType == null)
                throw new ArgumentNullException("argType");
            if (ParamArrayType != null && paramNo >= FormalParametersCount)
            {
                // An array given in the params slot itself is matched against the array parameter
                // type rather than its element type.
                if (paramNo == FormalParametersCount && argType.IsArray())
                    return paramTypes[paramNo];

                return ParamArrayType;
            }
            return null;
        }

        /// <summary>
        /// Returns information about method.
        /// </summary>
        /// <returns>
        /// Information about method.
        /// </returns>
        public MethodInfo RetreiveMethodInfo()
        {
            if (IsSystem)
                return clrMethod;
            
            return foreMethod.MethodBuilder;
        }


        /// <summary>
        /// Gets modifers of method.
        /// </summary>
        public Modifers Attributes
        {
            get
            {
                if (IsSystem)
                {
                    Modifers atr = Modifers.None;
                    // MemberAccessMask picks out one access level, so at most one visibility is
                    // set; the flags below are then combined with it.
                    MethodAttributes methAtr = clrMethod.Attributes & MethodAttributes.MemberAccessMask;
                    if (methAtr == MethodAttributes.Public)
                        atr = Modifers.Public;
                    if (methAtr == MethodAttributes.Family)
                        atr = Modifers.Protected;
                    if (methAtr == MethodAttributes.Assembly)
                        atr = Modifers.Friend;
                    if (methAtr == MethodAttributes.FamORAssem)
                        atr = Modifers.ProtectedFrend;
                    if (methAtr == MethodAttributes.Private)
                        atr = Modifers.Private;
                    if ((clrMethod.Attributes & MethodAttributes.Static) == MethodAttributes.Static)
                        atr = atr | Modifers.Shared;
                    if ((clrMethod.Attributes & MethodAttributes.Virtual) == MethodAttributes.Virtual)
                        atr = atr | Modifers.Virtual;
                    if ((clrMethod.Attributes & MethodAttributes.Final) == MethodAttributes.Final)
                        atr = atr | Modifers.Final;
                    if ((clrMethod.Attributes & MethodAttributes.Abstract) == MethodAttributes.Abstract)
                        atr = atr | Modifers.Abstract;

                    return atr;
                }
                if (IsInternal) return foreMethod.TotalModificators;

                return Modifers.None;
            }
        }

    }
}
