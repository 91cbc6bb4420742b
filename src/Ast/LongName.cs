/*
 * Stores a dotted name as a list of parts, so "A.B.C" becomes ["A", "B", "C"]. Equality and
 * hashing ignore case under the invariant culture, which lets LongName serve as a case-insensitive
 * key, and ToString joins the parts with dots.
 */
using Dorlalix.Fore.Ast.Visitors;
using System;
using System.Collections.Generic;

namespace Dorlalix.Fore.Ast
{
    public class LongName : Node
    {
        IList<string> names = new List<string>();

        public LongName() { }

        /// <summary>
        /// A single argument containing a dot is split into parts, while several arguments are
        /// taken as parts unchanged. LongName("A.B") gives ["A", "B"], but LongName("A.B", "C")
        /// gives ["A.B", "C"].
        /// </summary>
        public LongName(params string[] names)
        {
            IList<string> splitted = names;
            if (names.Length == 1 && names[0].IndexOf('.') != -1)
            {
                splitted = names[0].Split('.');
            }
            foreach (string name in splitted)
            {
                this.names.Add(name);
            }
        }

        public IList<string> Names
        {
            get { return names; }
            set { names = value; }
        }

        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");

            visitor.Visit(this);
        }

        /// <summary>
        /// Prefixes the namespace's parts. Concatenating with "" turns node.Name into its ToString
        /// text, or into an empty string when it is null, so an unnamed namespace adds nothing. A
        /// name ["C"] inside namespace A.B becomes ["A", "B", "C"]. The cast needs Names to be a
        /// List&lt;string&gt;.
        /// </summary>
        public void AppendNamespace(NamespacesDecl node)
        {
            if (!String.IsNullOrEmpty(node.Name + ""))
                ((List<string>)names).InsertRange(0, node.Name.Names);
        }

        public static bool operator ==(LongName compareFrom, LongName compareTo)
        {
            if (ReferenceEquals(compareTo, compareFrom))
                return true;

            // The cast to object keeps this null test from calling the operator recursively.
            if ((object)compareFrom == null)
                return false;

            if ((object)compareTo == null)
                return false;
            return compareFrom.Equals(compareTo);
        }
        public static bool operator !=(LongName compareFrom, LongName compareTo)
        {
            if (ReferenceEquals(compareTo, compareFrom))
                return false;

            if ((object)compareFrom == null)
                return true;

            if ((object)compareTo == null)
                return true;
            return !compareFrom.Equals(compareTo);
        }

        /// <summary>
        /// Compares the parts pairwise, ignoring case, so "a.B" equals "A.b", while names with
        /// different part counts are unequal.
        /// </summary>
        public override bool Equals(Object obj)
        {
            LongName test = obj as LongName;
            if (test == null)
                return false;
            if (Names.Count != test.Names.Count)
                return false;
            for (int i = 0; i < Names.Count; i++)
            {
                if (!Names[i].Equals(test.Names[i], StringComparison.InvariantCultureIgnoreCase))
                    return false;
            }
            return true;
        }

        public override int GetHashCode()
        {
            // The parts are hashed the same way Equals compares them, so equal names hash alike.
            int hash = 17;
            if (names != null)
            {
                foreach (string name in names)
                {
                    hash = unchecked(hash * 31 + (name == null ? 0 : StringComparer.InvariantCultureIgnoreCase.GetHashCode(name)));
                }
            }
            return hash;
        }

        public override string ToString()
        {
            // A null or empty list of parts gives an empty string.
            if (names != null && names.Count > 0)
            {
                if (names.Count > 1)
                {
                    return String.Join(".", ((List<string>)names).ToArray());
                }
                else
                {
                    return names[0];
                }
            }
            return "";
        }
    }
}
