/*
 * Checks how attributes are used across the program. The visitor walks every compile unit,
 * namespace and declaration that can carry attributes, applies AttributeUsageRule to each
 * attribute, and then checks each declaration's own list for repeated names. Problems are reported
 * through the shared CompilationInfo. ErrorMessageException carries a message together with its
 * source range, AST node and parameters.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic.Rules;


namespace Dorlalix.Fore.Semantic
{
	internal class AttribUsageVisitor : AbstractAstVisitor
	{
		private CompilationInfo compilationInfo;
		
		public AttribUsageVisitor(CompilationInfo compilationInfo):base()
		{
			this.compilationInfo = compilationInfo;
		}

        /// <summary>
        /// Set to the attribute list of the declaration being visited. Each Visit passes it to
        /// CheckMultiple right after its attributes have been visited.
        /// </summary>
        private IList <AttribDecl> currentAttribList;

        public override void Visit(Program node)
        {
            foreach (var cu in node.CompileUnits)
            {
                cu.Accept(this);
            }
        }

        public override void Visit(CompileUnit node)
        {
            // The global attributes of the unit receive the usage rule, but they are not passed to
            // CheckMultiple here.
            currentAttribList = node.GlobalAtributes;

            foreach (var n in node.GlobalAtributes)
            {
                n.Accept(this);
            }
            foreach (var n in node.NamespacesList)
            {
                n.Accept(this);
            }
        }

        /// <summary>
        /// Namespace members are visited by kind, and child namespaces last, so nested namespaces
        /// are reached recursively.
        /// </summary>
        public override void Visit(NamespacesDecl node)
        {
            foreach (var n in node.ClassList)
            {
                n.Accept(this);
            }
            foreach (var n in node.InterfaceList)
            {
                n.Accept(this);
            }
            foreach (var n in node.StructList)
            {
                n.Accept(this);
            }
            foreach (var n in node.EnumList)
            {
                n.Accept(this);
            }
            foreach (var n in node.DelegateList)
            {
                n.Accept(this);
            }
            foreach (var n in node.GlobalConstants)
            {
                n.Accept(this);
            }
            foreach (var n in node.GlobalMethods)
            {
                n.Accept(this);
            }
            foreach (var n in node.ChildNamespaces)
            {
                n.Accept(this);
            }
        }

        public override void Visit(ClassDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            // The class's own list is checked before its members. Each member then resets
            // currentAttribList to its own list, so lists are never mixed.
            CheckMultiple(currentAttribList);
            foreach (var n in node.ConstantList)
            {
                n.Accept(this);
            }
            foreach (var n in node.FieldList)
            {
                n.Accept(this);
            }
            foreach (var n in node.PropertyList)
            {
                n.Accept(this);
            }
            foreach (var n in node.MethodList)
            {
                n.Accept(this);
            }
            foreach (var n in node.ConstructorList)
            {
                n.Accept(this);
            }
            foreach (var n in node.EventList)
            {
                n.Accept(this);
            }
        }

        public override void Visit(InterfaceDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
            foreach (var n in node.MethodList)
            {
                n.Accept(this);
            }
            foreach (var n in node.PropertyList)
            {
                n.Accept(this);
            }
            foreach (var n in node.EventList)
            {
                n.Accept(this);
            }
        }

        public override void Visit(EnumDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
            // Each enum member is checked as a separate list, after the enum's own attributes.
            foreach (EnumMembersDecl n in node.Members)
            {
                n.Accept(this);
            }
        }

        public override void Visit(EnumMembersDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(DelegateDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(ConstDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(FieldDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(Param node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(MethodDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);

            // Parameters are visited after the method's own check, so each parameter's attributes
            // form a separate list with their own duplicate check.
            foreach (var n in node.Parameters)
            {
                n.Accept(this);
            }
        }

        public override void Visit(ConstructorDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);

            foreach (var n in node.Parameters)
            {
                n.Accept(this);
            }
        }

        public override void Visit(PropertyDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        public override void Visit(EventDecl node)
        {
            currentAttribList = node.Attributes;

            foreach (var attr in node.Attributes)
            {
                attr.Accept(this);
            }
            CheckMultiple(currentAttribList);
        }

        /// <summary>
        /// For each attribute, collects every entry in the list with an equal Name. If there are
        /// two or more and the first match has AllowMultiple set to false, WrongUsage is reported
        /// at the current attribute and the method stops, so each list yields at most one such
        /// error. For example, [A, B, A] with a single-use A reports at the first A. The list must
        /// be a List&lt;AttribDecl&gt;, since FindAll is called through that cast.
        /// </summary>
        private void CheckMultiple(IList<AttribDecl> attribList)
        {
            foreach (var attrib in attribList)
            {
                Predicate<AttribDecl> testSameName = searchMultiple => attrib.Name.Equals(searchMultiple.Name) ? true : false;

                var sameAttr = (attribList as List<AttribDecl>).FindAll(testSameName);
                
                // AllowMultiple is read from the first match only. An empty list, or one whose
                // names are all distinct, reports nothing.
                if (sameAttr.Count > 1 && !sameAttr[0].AllowMultiple)
                {
                    compilationInfo.AddErrorMessage("WrongUsage", attrib.Location, attrib, attrib.Name.OriginalValue);
                    return;
                }
            }
        }

        public override void Visit(AttribDecl node)
        {
            (new AttributeUsageRule()).ApplyRule(compilationInfo, node);
        }

    }

    /// <summary>
    /// An exception that carries a message together with where it applies: the source range, the
    /// AST node and the message parameters.
    /// </summary>
    internal class ErrorMessageException : Exception
    {
        private FileRange location;
        private string[] messageParams;
        private Ast.Node node;

        public Ast.Node Node
		{
			get { return node; }
			set { node = value; }
		}

        public ErrorMessageException()
        {
        }

        /// <summary>
        /// Restores only the base Exception state; the range, node and parameters keep their
        /// defaults.
        /// </summary>
        public ErrorMessageException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public ErrorMessageException(string message, Exception innerException)
            : base(message, innerException)
        {
        }

        public ErrorMessageException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// The message becomes Exception.Message. The params array lets callers pass any number of
        /// strings, and it is empty when they pass none.
        /// </summary>
        public ErrorMessageException(string msg, FileRange location, Ast.Node node, params string[] messageParams)
            : this(msg)
        {
            Location = location;
            MessageParams = messageParams;
            this.node = node;
        }

        public FileRange Location
        {
            get { return location; }
            set { location = value; }
        }

        public string[] MessageParams
        {
            get { return messageParams; }
            set { messageParams = value; }
        }
    }
}
