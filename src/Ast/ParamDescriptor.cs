using System;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Descriptor of method's parameters.
    /// </summary>
    public class ParamDescriptor : Descriptor
    {

        #region Fields

        private Param param;
        #endregion

        #region Methods

        /// <summary>
        /// Determines what type of member is accepted by <seealso cref="IAstVisitor"/>.
        /// </summary>
        /// <param name="visitor">
		/// Object which accepts the method's parameter.
		/// </param>
		/// <exception cref="ArgumentNullException">
        /// Method's parameter, which must be accepted by <paramref name="visitor"/>, is empty.
        /// </exception>
		public override void AcceptVisitor(IAstVisitor visitor)
        {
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
                // Unlike the other descriptors, a parameter's name is never taken from the wrapped
                // Param; it is only what was set.
                return name;
            }
            set { name = value; }
        }

        /// <summary>
        /// Gets a value indicating whether the passed parameter is by reference.
        /// </summary>
        public bool ByRef
        {
            get
            {
                // Var and Out parameters are both passed by reference; any other modifier is
                // passed by value.
                return (param.Modifier == ParamModifier.Var ||
                    param.Modifier == ParamModifier.Out);
            }
        }
        #endregion


        /// <summary>
		/// Initializes a new instance of the <see cref="ParamDescriptor" /> class.
		/// </summary>
		/// <param name="param">
		/// Method's parameter.
		/// </param>
		public ParamDescriptor(Param param)
        {
            // The value is stored unchecked; ByRef then needs a non-null param.
            this.param = param;
        }

        /// <summary>
		/// Gets or sets method's parameter.
		/// </summary>
		public Param Param
        {
            get { return param; }
            set { param = value; }
        }

        /// <summary>
		/// Gets type of the type descriptor.
		/// </summary>
		public override DescriptorType DescriptorType
        {
            get
            {
                // Always Internal, because parameters are described only from script declarations.
                return DescriptorType.Internal;
            }
        }
    }
}
