using System;
using System.Reflection;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Fields descriptor.
    /// </summary>
    public class FieldDescriptor : Descriptor
    {
        #region Fields

        /// <summary>
        /// Field of .NET.
        /// </summary>
        private FieldInfo clrField;

        /// <summary>
        /// Field of programming language which is applied at .NET.
        /// </summary>
        private FieldDecl foreField;

        /// <summary>
        /// Set only by the enum-member constructor or the EnumMember setter; a non-null value marks
        /// the descriptor as an enum literal.
        /// </summary>
        private EnumMembersDecl emd;    
        #endregion

        #region Properties

        /// <summary>
        /// Only script fields can be events; a .NET field always reports false here.
        /// </summary>
        public bool isEvent
        {
            get
            {
                return (IsInternal && ForeField.IsEvent);
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is public.
        /// </summary>
        public bool IsPublic
        {
            get
            {
                // Script modifiers are flags, so each visibility is tested by masking the combined
                // TotalModificators.
                if (IsInternal) return (foreField.TotalModificators & Modifers.Public) == Modifers.Public;
                if (IsSystem) return clrField.IsPublic;

                return false;
            }
        }

        public TypeDescriptor DeclaringType
        {
            get
            {
                // System is tested before Internal here, the reverse of the other accessors; the
                // two kinds exclude each other, so the order gives the same result.
                if (IsSystem) return TypeDescriptorManager.GetTypeDescriptor(clrField.DeclaringType);
                if (IsInternal) return foreField.DeclaringType;

                return null;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the member is private.
        /// </summary>
        public bool IsPrivate
        {
            get
            {
                if (IsInternal) return (foreField.TotalModificators & Modifers.Private) == Modifers.Private;
                if (IsSystem) return clrField.IsPrivate;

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
                if (IsInternal) return (foreField.TotalModificators & Modifers.Friend) == Modifers.Friend;
                // The script "friend" maps to the CLR assembly (internal) access level.
                if (IsSystem) return clrField.IsAssembly;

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
                if (IsInternal) return (foreField.TotalModificators & Modifers.Protected) == Modifers.Protected;
                if (IsSystem) return clrField.IsFamily;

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
                if (IsInternal) return (foreField.TotalModificators & Modifers.ProtectedFrend) == Modifers.ProtectedFrend;
                // IsFamilyOrAssembly matches Attributes, which maps FamORAssem to ProtectedFrend.
                if (IsSystem) return clrField.IsFamilyOrAssembly;

                return false;
            }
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

                // An enum literal wraps neither a .NET nor a script field, so it is named before
                // the Internal and System checks.
                if (IsEnumLiteral()) return new LongName(EnumMember.Name.Text);

                if (IsInternal) return new LongName(foreField.Name.Text);
                if (IsSystem) return new LongName(clrField.Name);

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
        /// Visitor, which must accept the field, is empty.
        /// </exception>
		public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null)
                throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Shows that field is read only.
        /// </summary>
        /// <returns><c>true</c> if field is read only; otherwise <c>false</c>.</returns>
        public bool IsReadOnly()
        {
            // .NET fields always report false here, even those marked initonly.
            if (!IsInternal)
                return false;
            return (foreField.TotalModificators & Modifers.Readonly) == Modifers.Readonly;
        }

        /// <summary>
        /// Gets descriptor of the field's value.
        /// </summary>
        /// <returns>
		/// Returns descriptor of the field's value.
		/// </returns>
		public TypeDescriptor GenerateDescriptor()
        {
            // The order is .NET field, script field, enum member; an enum literal takes its type
            // from the enum declaration.
            if (clrField != null)
                return TypeDescriptorManager.GetTypeDescriptor(clrField.FieldType);

            if (foreField != null)
                return foreField.FieldVar.VarType;

            if (emd != null)
                return emd.TypeDescriptor;

            return null;
        }

        public EnumMembersDecl EnumMember
        {
            get { return emd; }
            set { emd = value; }
        }

        public bool IsEnumLiteral()
        {
            // Being an enum literal depends only on emd, whatever DescriptorType reports.
            return !(emd == null);
        }

        public bool IsShared()
        {
            // Enum literals are neither Internal nor System, so they report false here, while
            // Attributes gives them Shared.
            if (IsInternal && (foreField.TotalModificators & Modifers.Shared) == Modifers.Shared)
                return true;

            if (IsSystem && clrField.IsStatic)
                return true;

            return false;
        }

        #endregion      

        #region Constructors


        public FieldDescriptor(EnumMembersDecl emd)
        {
            // Unlike the other constructors, this one throws on null rather than leaving the
            // descriptor empty.
            if (emd == null)
                throw new ArgumentNullException("emd");

            this.emd = emd;
            OriginalValue = emd.OriginalValue;
        }

        /// <summary>
        /// Creates <see cref="FieldDescriptor" /> instance with .NET field's declaration.
        /// </summary>
        /// <param name="clrLocal">
		/// Field of .NET.
		/// </param>
        public FieldDescriptor(FieldInfo clrLocal)
        {
            // The value is stored unchecked; a null leaves the descriptor Undefined.
            clrField = clrLocal;
        }

        /// <summary>
        /// Creates <see cref="FieldDescriptor" /> instance with application's field's declaration.
        /// </summary>
        /// <param name="foreField">
		/// Field of programming language of application.
		/// </param>
        public FieldDescriptor(FieldDecl foreField)
        {
            // A null declaration is ignored, leaving an Undefined descriptor.
            if (foreField == null)
                return;
            
            this.foreField = foreField;
            OriginalValue = foreField.OriginalValue;
        }

        /// <summary>
		/// Initializes new instance of the <see cref="FieldDescriptor"/> class with specified name.
		/// </summary>
        /// <param name="name">
		/// Name of field.
		/// </param>
        public FieldDescriptor(LongName name)
            : base(name)
        {
            
        }
        #endregion

        #region Overrides

        /// <summary>
		/// Gets type of the type descriptor.
		/// </summary>
		public override DescriptorType DescriptorType
        {
            get
            {
                // The .NET field is checked first, so a descriptor with both set counts as System.
                if (clrField != null) return DescriptorType.System;
                if (foreField != null) return DescriptorType.Internal;

                return DescriptorType.Undefined;
            }
        }
        #endregion   
        #region Propertyes

        /// <summary>
        /// Gets or sets field of .NET.
        /// </summary>
        public FieldInfo ClrField
        {
            get { return clrField; }
            set { clrField = value; }
        }

        /// <summary>
        /// Gets type of accepted field.
        /// </summary>
        public TypeDescriptor FieldType
        {
            get
            {
                if (IsSystem) return TypeDescriptorManager.GetTypeDescriptor(clrField.FieldType);
                
                // A script field gives its variable type, an enum literal the type of its enum
                // declaration; a name-only descriptor has no type.
                if (foreField != null) return foreField.FieldVar.VarType;
                if (emd != null) return emd.TypeDescriptor;

                return null;
            }
        }

        /// <summary>
        /// Gets or sets field of programming language of application.
        /// </summary>
        public FieldDecl ForeField
        {
            get { return foreField; }
            set { foreField = value; }
        }

        /// <summary>
        /// Gets information about field.
        /// </summary>
        public FieldInfo FieldInfo
        {
            get
            {
                if (IsSystem) return clrField;
                // A script field exposes its emitted FieldBuilder, which derives from FieldInfo.
                if (IsInternal) return foreField.FieldBuilder;

                return null;
            }
        }

        /// <summary>
        /// Gets modifiers of accepted field.
        /// </summary>
        public Modifers Attributes
        {
            get
            {
                if (IsSystem)
                {
                    // FieldAccessMask pulls out the single access level, so at most one of the
                    // checks below sets the visibility; Static is then added as a flag.
                    Modifers atr = Modifers.None;
                    if ((clrField.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Public)
                        atr = Modifers.Public;
                    if ((clrField.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Family)
                        atr = Modifers.Protected;
                    if ((clrField.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Assembly)
                        atr = Modifers.Friend;
                    // FamORAssem (protected or internal) maps to ProtectedFrend, which
                    // IsProtectedFriend reads as FamilyAndAssembly.
                    if ((clrField.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.FamORAssem)
                        atr = Modifers.ProtectedFrend;
                    if ((clrField.Attributes & FieldAttributes.FieldAccessMask) == FieldAttributes.Private)
                        atr = Modifers.Private;
                    if ((clrField.Attributes & FieldAttributes.Static) == FieldAttributes.Static)
                        atr = atr | Modifers.Shared;

                    return atr;
                }
                if (IsInternal) return foreField.TotalModificators;
                // Enum literals are always reported as public and shared.
                if (emd != null)
                    return Modifers.Public | Modifers.Shared;

                return Modifers.None;
            }
        }
        #endregion
    }
}
