/*
 * Models array bounds and namespace descriptors for the syntax tree. RankSpecifier keeps one lower
 * bound, upper bound, simple flag and open flag per dimension in four parallel lists indexed by
 * dimension, and its Equals compares only dimensions whose bounds are closed constants.
 * NameSpaceDescriptor reuses the name storage of Descriptor and dispatches visitors through the
 * Node overload.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast {
    public class RankSpecifier : Node {
        private IList<Expr> lowerBounds;
        private IList<Expr> upperBounds;
        /// <summary>
        /// When true for a dimension, Equals treats that upper bound as exclusive and subtracts
        /// one.
        /// </summary>
        private IList<bool> isSimple;
        /// <summary>
        /// When true on either side, Equals skips that dimension.
        /// </summary>
        private IList<bool> isOpen;
        #region AcceptVisitor method
        public override void AcceptVisitor (IAstVisitor visitor)
        {
            if (visitor == null) {
                throw new ArgumentNullException ("visitor");
            }
            visitor.Visit (this);
        }
        #endregion

        public RankSpecifier (IEnumerable<Expr> lowerBounds, IEnumerable<Expr>
            upperBounds, IEnumerable<bool> isSimple, IEnumerable<bool> isOpen)
        {
            // Each sequence is copied into a new list, so later changes to the caller's sequences
            // do not reach this node.
            this.lowerBounds = new List<Expr> (lowerBounds);
            this.upperBounds = new List<Expr> (upperBounds);
            this.isSimple = new List<bool> (isSimple);
            this.isOpen = new List<bool> (isOpen);
        }

        /// <summary>
        /// Counts upper bounds only; Equals indexes all four lists up to this count, so they must
        /// be at least this long.
        /// </summary>
        public int Rank {
            get {
                return upperBounds.Count;
            }
        }

        public IList<Expr> LowerBounds {
            get {
                return lowerBounds;
            }
            // The setters store the given list itself, with no copy, so it is shared with the
            // caller.
            set {
                this.lowerBounds = value;
            }
        }

        public IList<Expr> UpperBounds {
            get {
                return upperBounds;
            }
            set {
                this.upperBounds = value;
            }
        }

        public IList<bool> IsSimple {
            get {
                return isSimple;
            }
            set {
                this.isSimple = value;
            }
        }

        public IList<bool> IsOpen {
            get {
                return isOpen;
            }
            set {
                this.isOpen = value;
            }
        }

        public override bool Equals (object obj)
        {
            RankSpecifier rs = obj as RankSpecifier;
            if (rs == null) {
                return false;
            }
            // Differing dimension counts never compare equal, whatever the bounds.
            if (Rank != rs.Rank) {
                return false;
            }
            for (int dim = 0; dim < Rank; dim++) {
                // A dimension is compared only when all four bounds are constant and neither side
                // is open; otherwise it counts as matching.
                if ((lowerBounds [dim].ConstantValue != null) &&
                        (upperBounds [dim].ConstantValue != null) &&
                        (rs.lowerBounds [dim].ConstantValue != null) &&
                        (rs.upperBounds [dim].ConstantValue != null) &&
                        isOpen [dim] == false && rs.isOpen [dim] == false) {
                    int lbound = (int)lowerBounds [dim].ConstantValue;
                    int ubound;
                    // Example: simple upper 10 gives ubound 9, which equals a non-simple dimension
                    // with upper bound 9 and the same lower bound.
                    if (isSimple [dim]) {
                        ubound = (int)upperBounds [dim].ConstantValue - 1;
                    } else {
                        ubound = (int)upperBounds [dim].ConstantValue;
                    }
                    int lbound1 = (int)rs.lowerBounds [dim].ConstantValue;
                    int ubound1;
                    if (rs.isSimple [dim]) {
                        ubound1 = (int)rs.upperBounds [dim].ConstantValue - 1;
                    } else {
                        ubound1 = (int)rs.upperBounds [dim].ConstantValue;
                    }
                    if (lbound != lbound1 || ubound != ubound1) {
                        return false;
                    }
                }
            }
            // Also reached when every dimension was skipped, so two open or non-constant
            // specifiers of equal rank are equal.
            return true;
            // we do not compare if either all or some of the bounds are open.
        }

        public override int GetHashCode ()
        {
            // Delegates to the base hash rather than hashing the bounds.
            return base.GetHashCode ();
        }
    }
}

namespace Dorlalix.Fore.Ast {
    /// <summary>
    /// Descriptor for name spaces.
    /// </summary>
    public class NameSpaceDescriptor : Descriptor {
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
            // The cast selects the Visit overload taking Node.
            visitor.Visit ((Node)this);
        }
        #endregion

        /// <summary>
        /// The name goes to the protected field in Descriptor, which Name then reads and replaces.
        /// </summary>
        public NameSpaceDescriptor (LongName name) : base (name)
        {
        }

        public override LongName Name {
            get {
                return name;
            }
            set {
                name = value;
            }
        }

        public override DescriptorType DescriptorType {
            get {
                // Reporting Undefined makes IsUndefined true for every namespace descriptor.
                return DescriptorType.Undefined;
            }
        }
    }
}
