/*
 * Accept is the entry point for visiting a node. It filters the call, optionally saves the
 * visitor's context, and then calls the node's own AcceptVisitor, which is empty here and
 * overridden by node types.
 */
using System;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast.Visitors
{
    public class AbstractVisitable : IVisitable
    {
        #region IVisitable Members

        public virtual void AcceptVisitor(IAstVisitor visitor)
        {

        }

        public virtual void Accept(IAstVisitor visitor)
        {
            if (visitor == null) return;
            // Casts this to Node, so the object must be a Node. Error nodes are skipped only when
            // isUtilCall is set.
            if (((Node)this).IsErrorNode && CompilationInfo.isUtilCall)
            {
                return;
            }
            bool cloningOn = false;
            IContextCloning visitorCC = visitor as IContextCloning;
            if (visitorCC != null)
            {
                cloningOn = visitorCC.IsCloning;
            }
            ICloneable lastContextObj = null;            
            try
            {
                // Saves a copy of the current context and turns cloning off, so nested Accept
                // calls during this visit do not clone again.
                if (cloningOn)
                {
                    lastContextObj = (ICloneable)visitorCC.CurrentContextObj.Clone();
                    visitorCC.IsCloning = false;
                }
                AcceptVisitor(visitor);
            }
            finally
            {
                // Runs even if the visit throws. The context the visit ended with goes to
                // LastContextObj, the saved copy becomes current again, and the cloning flag is
                // restored.
                if (cloningOn)
                {
                    visitorCC.LastContextObj = visitorCC.CurrentContextObj;
                    visitorCC.CurrentContextObj = lastContextObj;
                    visitorCC.IsCloning = cloningOn;
                }
            }
        }
        
        #endregion
    }
}
