/*
 * Evaluates an expression tree to a runtime value by walking it as a visitor and delegating each
 * lookup to the IValEvaluate object passed to the constructor. Each Visit method leaves its result
 * in lastResoledObject, and a parent reads that field right after calling Accept on a child, so it
 * must save one child's result before visiting the next. Literals, locals, parameters, fields,
 * constants, calls and constructors are resolved by the evaluator. Unary and binary operators
 * instead unwrap their operands, compute with ConstantUtil and wrap the result again. Eval is the
 * entry point and copies the final value onto the root expression's ConstantValue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Ast.Visitors;
using Dorlalix.Fore.Semantic;
namespace Dorlalix.Fore.Util
{
    public class EvalExprVistor : AbstractAstVisitor
    {
        /// <summary>
        /// Result of the most recently visited node, shared by every Visit method; each visit
        /// overwrites it.
        /// </summary>
        protected object lastResoledObject;
        protected IValEvaluate evaluator;
        /// <summary>
        /// Returns false for an ErrorExpr, where only its StrLiter is evaluated (typically giving
        /// the error text as a value), and true for any other expression; a null expression throws
        /// ArgumentNullException.
        /// </summary>
        public bool Eval(Expr expr)
        {
            if (expr == null)
            {
                throw new ArgumentNullException("expr");
            }
            if (expr is ErrorExpr)
            {
                (expr as ErrorExpr).StrLiter.Accept(this);
                expr.ConstantValue = lastResoledObject;
                return false;
            }
            else
            {
                expr.Accept(this);
                expr.ConstantValue = lastResoledObject;
                return true;
            }

        }
        protected static void CheckNodeNull(Expr node)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }
        }
        public EvalExprVistor(IValEvaluate evaluator)
        {
            this.evaluator = evaluator;
        }

        /// <summary>
        /// The operand is visited first, and its wrapped value is unwrapped with GetValue.
        /// DoUnaryOp returns an Expr whose raw ConstantValue is wrapped again by CreateValue.
        /// </summary>
        public override void Visit(UnarExpr node)
        {
            CheckNodeNull(node);
            node.Left.Accept(this);
            node.Left.ConstantValue = lastResoledObject;
            Expr expr = ConstantUtil.DoUnaryOp(node.OP, ((IValEvaluable)node.Left.ConstantValue).GetValue());
            lastResoledObject = evaluator.CreateValue(expr.ConstantValue);
        }

        public override void Visit(BinarExpr node)
        {
            CheckNodeNull(node);
            // Left is evaluated before right, and its value is stored in Left.ConstantValue
            // because visiting Right overwrites lastResoledObject.
            node.Left.Accept(this);
            node.Left.ConstantValue = lastResoledObject;
            node.Right.Accept(this);
            node.Right.ConstantValue = lastResoledObject;
            Expr expr = ConstantUtil.DoBinaryOp(node.OP, ((IValEvaluable)node.Left.ConstantValue).GetValue(), ((IValEvaluable)node.Right.ConstantValue).GetValue());
            lastResoledObject = evaluator.CreateValue(expr.ConstantValue);
        }

        public override void Visit(OPCodeCast node)
        {
            CheckNodeNull(node);
            node.Expression.Accept(this);
            // Convert.ChangeType uses the invariant culture, so a double 2.5 cast to Int32 becomes
            // 2 and 3.7 becomes 4, since Convert rounds half to even; a value that cannot be
            // converted throws.
            node.ConstantValue = evaluator.CreateValue(Convert.ChangeType(((IValEvaluable)lastResoledObject).GetValue(), node.Descriptor.ClrType, CultureInfo.InvariantCulture));
            lastResoledObject = node.ConstantValue;
        }

        public override void Visit(ToDecimalCast node)
        {
            CheckNodeNull(node);
            node.Expression.Accept(this);
            node.ConstantValue = evaluator.CreateValue(Convert.ChangeType(((IValEvaluable)lastResoledObject).GetValue(), node.Descriptor.ClrType, CultureInfo.InvariantCulture));
            lastResoledObject = node.ConstantValue;
        }

        public override void Visit(TypeCast node)
        {
            CheckNodeNull(node);
            node.Expression.Accept(this);
            // A TypeCast does not convert: the inner value is passed through unchanged.
            node.ConstantValue = lastResoledObject ;
            lastResoledObject = node.ConstantValue;
        }

        public override void Visit(ArrayAccessExpr node)
        {
            CheckNodeNull(node);
            node.ArrExpr.Accept(this);
            // The array value is kept in this node's ConstantValue, not ArrExpr's, so it survives
            // the index visits below.
            node.ConstantValue = lastResoledObject;
            node.Index.Accept(this);
            // Each index is visited in order and collected, so a[i, j] passes two values. The
            // result of visiting the index list as a whole on the line above is overwritten here.
            IList<object> values = new List<object>();
            foreach (Expr exp in node.Index.EList)
            {
                exp.Accept(this);
                values.Add(lastResoledObject);
            }
            lastResoledObject = evaluator.GetArrayElementValue((IValEvaluable)node.ConstantValue, values);

        }

        public override void Visit(LocalAccessExpr node)
        {
            CheckNodeNull(node);
            // Locals are looked up by name through the evaluator.
            lastResoledObject = evaluator.GetLocalValue(node.LocalDescriptor.Name.ToString());
        }

        public override void Visit(IntLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue( node.ConstantValue);
        }

        public override void Visit(StringLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue(node.ConstantValue);
        }

        public override void Visit(BoolLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue(node.ConstantValue);
        }

        public override void Visit(DoubleLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue(node.ConstantValue);
        }

        public override void Visit(DecimalLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue(node.ConstantValue);
        }

        public override void Visit(CharLiter node)
        {
            CheckNodeNull(node);
            lastResoledObject = evaluator.CreateValue(node.ConstantValue);
        }

        public override void Visit(ConstAccessExpr node)
        {
            CheckNodeNull(node);
            // A string constant's literal node is unwrapped to its ConstantValue before wrapping.
            // Any other ConstValue is handed to CreateValue as it is.
            StringLiter str = node.ConstDescriptor.ForeLocal.ConstValue as StringLiter;
            if (str != null)
            {
                lastResoledObject = evaluator.CreateValue(str.ConstantValue);
                return;
            }
            lastResoledObject = evaluator.CreateValue(node.ConstDescriptor.ForeLocal.ConstValue);
        }


        public override void Visit(FieldAccessExpr node)
        {
            CheckNodeNull(node);
            object context;
            // Without a Left expression the field has no receiver, and the evaluator gets a null
            // context. The field is identified by its declaring type's full name and its own name.
            if (node.Left != null)
            {
                node.Left.Accept(this);
                node.Left.ConstantValue = lastResoledObject;
                context = lastResoledObject;
            }
            else
            {
                context = null;
            }
            lastResoledObject = evaluator.GetFieldValue((IValEvaluable)context, node.FieldDescriptor.DeclaringType.FullName.ToString(), node.FieldDescriptor.Name.ToString());
        }

        public override void Visit(StaticFieldAccessExpr node)
        {
            CheckNodeNull(node);
            // When ParentClass is unset, it is filled from the field's declaring type and the
            // assignment stays on the node for later evaluations.
            if (node.ParentClass == null)
            {
                node.ParentClass = node.FieldDescriptor.DeclaringType;
            }
            if (node.ParentClass == null)
            {
                node.ParentClass = node.FieldDescriptor.DeclaringType;
            }
            lastResoledObject = evaluator.GetStaticFieldValue(node.ParentClass.FullName.ToString(), node.FieldDescriptor.Name.ToString());
        }

        public override void Visit(TernarExpr node)
        {
            CheckNodeNull(node);
            // Only the branch that the condition chooses is evaluated, so the other one's calls
            // and failures do not happen.
            node.BoolOper.Accept(this);
            node.BoolOper.ConstantValue = lastResoledObject;
            // The condition must unwrap to a bool, or the cast throws InvalidCastException. If its
            // result is null, calling GetValue throws NullReferenceException.
            if ((bool)((IValEvaluable)node.BoolOper.ConstantValue).GetValue())
            {
                // The chosen branch leaves its value in lastResoledObject, which becomes the
                // ternary's result; this node's own ConstantValue is not set.
                node.ThenOper.Accept(this);
                node.ThenOper.ConstantValue = lastResoledObject;
            }
            else
            {
                node.ElseOper.Accept(this);
                node.ElseOper.ConstantValue = lastResoledObject;
            }
        }

        public override void Visit(NewExpr node)
        {
            // Arguments are evaluated left to right and each is cast to IValEvaluable. The
            // constructor is identified by the type's short Name, not its FullName.
            IList<IValEvaluable> values = new List<IValEvaluable>();
            foreach (Expr exp in node.Parameters.EList)
            {
                exp.Accept(this);
                values.Add((IValEvaluable)lastResoledObject);
            }
            lastResoledObject = evaluator.GetCtorValue(node.ObjectType.Name.ToString(), values);
        }

        public override void Visit(CallExpr node)
        {
            // Arguments are evaluated before the receiver, so any side effects in the evaluator
            // happen in that order. The method is then identified by its declaring type's short
            // Name.
            IList<IValEvaluable> values = new List<IValEvaluable>();
            foreach (Expr exp in node.Parametres.EList)
            {
                exp.Accept(this);
                values.Add((IValEvaluable)lastResoledObject);
            }
            object context;
            if (node.Left != null)
            {
                node.Left.Accept(this);
                node.Left.ConstantValue = lastResoledObject;
                context = lastResoledObject;
            }
            else
            {
                context = null;
            }
            lastResoledObject = evaluator.GetMethodValue((IValEvaluable)context, node.Method.DeclaringType.Name.ToString(), node.Method.Name.ToString(), values);
        }

        public override void Visit(NullExpr node)
        {
            // A null result has no GetValue, so unary, binary and cast visits that unwrap it throw
            // NullReferenceException.
            lastResoledObject = null;
        }

        public override void Visit(SelfExpr node)
        {
            lastResoledObject = evaluator.GetSelfValue();
        }

        public override void Visit(StaticCallExpr node)
        {
            IList<IValEvaluable> values = new List<IValEvaluable>();
            foreach (Expr exp in node.Parametres.EList)
            {
                exp.Accept(this);
                values.Add((IValEvaluable)lastResoledObject);
            }
            // As with static fields, a missing ParentClass is taken from the method's declaring
            // type and kept on the node.
            if (node.ParentClass == null)
            {
                node.ParentClass = node.Method.DeclaringType;
            }
            lastResoledObject = evaluator.GetStaticMethodValue(node.ParentClass.FullName.ToString(), node.Method.Name.ToString(), values);
        }

        public override void Visit(EmptyCast node)
        {
            node.Expression.Accept(this);
            // Converts exactly like OPCodeCast and ToDecimalCast, but without the null check on
            // the node.
            node.ConstantValue = evaluator.CreateValue(Convert.ChangeType(((IValEvaluable)lastResoledObject).GetValue(), node.Descriptor.ClrType, CultureInfo.InvariantCulture));
            lastResoledObject = node.ConstantValue;
        }

        public override void Visit(MethodGroup node)
        {
            node.Left.Accept(this);
            // A method group has no value of its own and takes the value of its Left expression.
            node.ConstantValue = lastResoledObject;
        }

        public override void Visit(ParamAccessExpr node)
        {
            CheckNodeNull(node);
            // Parameters are resolved by their slot number rather than by name, unlike locals.
            lastResoledObject = evaluator.GetParam(node.ParamDescriptor.Param.ParamSlot);
        }
    }
}
