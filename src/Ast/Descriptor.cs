using System;

namespace Dorlalix.Fore.Ast {
    /// <summary>
    /// Represents the elements that can be referred by name (packages, types,
    /// methods, properties, etc). 
    /// </summary>
    public abstract class Descriptor : Node {
        protected LongName name;

        public abstract LongName Name { get; set; }
        public abstract DescriptorType DescriptorType { get; }

        #region AcceptVisitor method

        /// <summary>
        /// Enables support for <see cref="Dorlalix.Fore.Ast.Visitors.IAstVisitor"/>.
        /// </summary>
        /// <param name="visitor">A visitor object that follows the visitor pattern.</param>
        public override void AcceptVisitor (Dorlalix.Fore.Ast.Visitors.IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException ("visitor");
            }
            // The cast picks the Node overload of Visit, so visitors see every descriptor as a
            // plain node.
            visitor.Visit ((Node)this);
        }
        #endregion

        protected Descriptor ()
        {
            // The default constructor starts with an empty name so that the name field is never
            // null unless a null is passed in.
            name = new LongName ();
        }

        protected Descriptor (LongName name)
        {
            this.name = name;
        }

        #region Some helpers

        public bool IsSystem {
            get {
                return DescriptorType == DescriptorType.System;
            }
        }

        public bool IsInternal {
            get {
                return DescriptorType == DescriptorType.Internal;
            }
        }

        public bool IsUndefined {
            get {
                return DescriptorType == DescriptorType.Undefined;
            }
        }

        public bool IsUnresolved {
            get {
                return DescriptorType == DescriptorType.Unresolved;
            }
        }
        #endregion

        /// <summary>
        /// Return a shallow copy of current descriptor (member wise).
        /// </summary>
        public Descriptor ShallowClone ()
        {
            // Fields are copied by reference, so the clone shares the same LongName instance with
            // this descriptor.
            return MemberwiseClone () as Descriptor;
        }
    }
}
