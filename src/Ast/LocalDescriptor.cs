using System;
using System.Reflection.Emit;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Local variable descriptor.
    /// </summary>
    public class LocalDescriptor : Descriptor
    {
        #region Fields

        /// <summary>
        /// Local variable of .NET
        /// </summary>
        private LocalBuilder clrLocal;

        /// <summary>
        /// Local variable of programming language which is applied at .NET
        /// </summary>
        private VarDecl foreLocal;

        #endregion
        #region Methods

        /// <summary>
        /// Detemines what type of member is accepted by <seealso cref="IAstVisitor"/>.
        /// </summary>
        /// <param name="visitor">
		/// Object which accepts the local variable.
		/// </param>
		/// <exception cref="ArgumentNullException">
        /// Local variable, which must be accepted by <paramref name="visitor"/>, is empty.
        /// </exception>
		public override void AcceptVisitor(IAstVisitor visitor)
        {
            // Null is rejected here so that a missing visitor fails at this call rather than
            // inside the double dispatch.
            if (visitor == null)
                throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        #endregion
        #region Properties

        /// <summary>
        /// Gets name of accepted member.
        /// </summary>
        public override LongName Name
        {
            get
            {
                // A name set explicitly always takes precedence over the one derived from the
                // wrapped declaration.
                if (!string.IsNullOrEmpty(name.ToString()))
                    return name;

                // IsInternal and IsSystem come from DescriptorType, so only the wrapped object
                // that matches the kind is read here.
                if (IsInternal) return new LongName(foreLocal.Name.Text);
                // A .NET local has no name, so both this branch and the fall-through give an empty
                // name.
                if (IsSystem) return new LongName(string.Empty);

                return new LongName(string.Empty);
            }
            set { name = value; }
        }

        /// <summary>
        /// Gets descriptor of accepted local variable.
        /// </summary>
        public TypeDescriptor Type
        {
            get 
            {
                // A script local reports the type recorded on its declaration; a .NET local's type
                // is looked up from LocalType.
                if (IsInternal) return foreLocal.VarType;
                if (IsSystem) return TypeDescriptorManager.GetTypeDescriptor(clrLocal.LocalType);

                // A descriptor built from a name alone wraps nothing, so it has no type.
                return null;
            }
        }
        #endregion

        #region Constuctors

        /// <summary>
        /// Creates <see cref="LocalDescriptor" /> instance with .NET local variable's declaration.
        /// </summary>
        /// <param name="clrLocal">
		/// Local variable of .NET.
		/// </param>
        public LocalDescriptor(LocalBuilder clrLocal)
        {
            // The value is stored unchecked; passing null leaves the descriptor Undefined.
            this.clrLocal = clrLocal;
        }

        /// <summary>
        /// Creates <see cref="LocalDescriptor" /> instance with application's local variable's declaration.
        /// </summary>
        /// <param name="foreLocal">
		/// Local variable of programming language of application.
		/// </param>
        public LocalDescriptor(VarDecl foreLocal)
        {
            // A null declaration is ignored rather than rejected, leaving an Undefined descriptor
            // with nothing wrapped.
            if (foreLocal == null)
                return;

            this.foreLocal = foreLocal;
            // OriginalValue is copied only when a declaration is wrapped.
            OriginalValue = foreLocal.OriginalValue;
        }

        /// <summary>
		/// Initializes new instance of the <see cref="LocalDescriptor"/> class with specified name.
		/// </summary>
        /// <param name="name">
		/// Name of local variable.
		/// </param>
        public LocalDescriptor(LongName name)
            : base(name)
        {}
        #endregion

        #region Overrides

        /// <summary>
        /// Gets type of the type descriptor.
        /// </summary>
        public override DescriptorType DescriptorType
        {
            get 
            {
                // The .NET local is checked first, so when both are set through the properties the
                // descriptor counts as System.
                if (clrLocal != null) return DescriptorType.System;
                if (foreLocal != null) return DescriptorType.Internal;

                return DescriptorType.Undefined;
            }
        }
        #endregion
        #region Propertyes

        /// <summary>
        /// Gets information about local variable.
        /// </summary>
        public LocalBuilder LocalvalVariableInfo
        {
            get
            {
                // A script local has its emitted LocalBuilder on the declaration, while a .NET
                // local is the builder itself.
                if (IsInternal) return foreLocal.LocalBuilder;
                if (IsSystem) return clrLocal;

                return null;
            }
        }

        /// <summary>
        /// Local variable of .NET.
        /// </summary>
        public LocalBuilder ClrLocal
        {
            get { return clrLocal; }
            set { clrLocal = value; }
        }

        /// <summary>
        /// Local variable of programming language of application.
        /// </summary>
        public VarDecl ForeLocal
        {
            get { return foreLocal; }
            set { foreLocal = value; }
        }

        #endregion

    }
}
