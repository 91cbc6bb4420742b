/*
 * Defines the base of all expression nodes and the node for array initializers. Expr carries the
 * type descriptor resolved for an expression, an optional compile-time constant with its type, and
 * the source spellings of the operators. An ArrayInitializerExpr is built from the inside out: the
 * innermost braces become rank-1 nodes over element expressions, each enclosing level wraps a list
 * of inner initializers, and its constructor derives the rank and per-dimension sizes from its
 * children. Expressions holds a System.Array set elsewhere, and GenerateArrayRank reads its
 * bounds.
 */
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;
using System;

namespace Dorlalix.Fore.Ast
{
    /// <summary>
    /// Представляет выражение
    /// </summary>
    public abstract class Expr : Node
    {
        object constantValue;
        TypeDescriptor descriptor;
        TypeDescriptor ctype;
        /// <summary>
        /// Cand, Cor and Invalid have no spelling in the names map.
        /// </summary>
        public enum BinaryOper
        {
            Plus, Minus, Mul, Div, IDiv, IMod, And, Cand, Or, Cor, Xor, Equ, Neq,

            LT, GT, Lte, Gte, As, Is, Invalid
        }

        public enum UnaryOP
        {
            Plus, Negate, Not
        }

        public enum AssignOP
        {
            Assign, PlusEqu, MinusEqu
        }

        /// <summary>
        /// Has no entry for Cand, Cor or Invalid, so BinaryOperName throws KeyNotFoundException for
        /// them.
        /// </summary>
        static Dictionary<BinaryOper, string> binaryOperNamesMap = initBinaryOperNamesMap();

        private static Dictionary<BinaryOper, string> initBinaryOperNamesMap()
        {
            Dictionary<BinaryOper, string> binaryOperNamesMap = new Dictionary<BinaryOper, string>();
            binaryOperNamesMap[BinaryOper.Plus] = "+";
            binaryOperNamesMap[BinaryOper.Minus] = "-";
            binaryOperNamesMap[BinaryOper.Div] = "/";
            binaryOperNamesMap[BinaryOper.Mul] = "*";
            binaryOperNamesMap[BinaryOper.IDiv] = "div"; // целочисленное деление
            binaryOperNamesMap[BinaryOper.IMod] = "mod";
            binaryOperNamesMap[BinaryOper.And] = "and";
            binaryOperNamesMap[BinaryOper.Or] = "or";
            binaryOperNamesMap[BinaryOper.Xor] = "xor";
            binaryOperNamesMap[BinaryOper.Equ] = "=";
            binaryOperNamesMap[BinaryOper.Neq] = "<>";
            binaryOperNamesMap[BinaryOper.LT] = "<";
            binaryOperNamesMap[BinaryOper.GT] = ">";
            binaryOperNamesMap[BinaryOper.Lte] = "<=";
            binaryOperNamesMap[BinaryOper.Gte] = ">=";
            binaryOperNamesMap[BinaryOper.As] = "as";
            binaryOperNamesMap[BinaryOper.Is] = "is";

            return binaryOperNamesMap;
        }

        /// <summary>
        /// Вызывается при посещении обработчиком
        /// </summary>
        /// <param name="visitor">Обработчик узлов АСТ</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        public TypeDescriptor Descriptor
        {
            get { return descriptor; }
            set { descriptor = value; }
        }

        /// <summary>
        /// Тип выражения в константе
        /// </summary>
        public TypeDescriptor ConstantType
        {
            // Ctype, when set, takes precedence; otherwise a null constant counts as IntType, and
            // any other constant gets the descriptor for its runtime type, so a boxed double maps
            // to the descriptor returned for typeof(double).
            get
            {
                if (ctype != null) return ctype;

                if (ConstantValue == null)
                {
                    return TypeDescriptorManager.IntType;
                }


                return TypeDescriptorManager.GetTypeDescriptor(constantValue.GetType());
            }
        }

        /// <summary>
        /// константное значение
        /// </summary>
        public object ConstantValue
        {
            get { return constantValue; }
            set { constantValue = value; }
        }

        /// <summary>
        /// Определяет, разрешен ли тип выражения
        /// </summary>
        public bool isResolved;

        /// <summary>
        /// тип выражения в константе
        /// </summary>
        public TypeDescriptor Ctype
        {
            get { return ctype; }
            set { ctype = value; }
        }

        /// <summary>
        /// Получает название унарной операции по ее типу
        /// </summary>
        public static string UnaryOperName(UnaryOP oper)
        {
            switch (oper)
            {
                case UnaryOP.Not: return "not";
                case UnaryOP.Negate: return "-";
                case UnaryOP.Plus: return "+";
            }
            // A UnaryOP value outside the three named members gives an empty string.
            return "";
        }

        /// <summary>
        /// Получает название бинарной операции по ее типу
        /// </summary>
        public static string BinaryOperName(BinaryOper oper)
        {
            return binaryOperNamesMap[oper];
        }
    }

    public class ArrayInitializerExpr : Expr
    {
        IList<ArrayInitializerExpr> innerArrays;
        IList<Expr> innerExpressions;

        int rank; //ранг
        int[] fullSize; //размеры

        Array expressions;

        /// <summary>
        /// Вызывается при посещении обработчиком
        /// </summary>
        /// <param name="visitor">Обработчик узлов АСТ</param>
        public override void AcceptVisitor(IAstVisitor visitor)
        {
            if (visitor == null) throw new ArgumentNullException("visitor");
            visitor.Visit(this);
        }

        /// <summary>
        /// Requires Expressions to be set. Each dimension gets literal lower and upper bounds with
        /// both modifier flags false, so a zero-based 2 by 3 array gives lower bounds 0, 0 and
        /// upper bounds 1, 2.
        /// </summary>
        public RankSpecifier GenerateArrayRank()
        {
            List<Expr> lowerBound = new List<Expr>();
            List<Expr> upperBound = new List<Expr>();
            List<bool> modifierFirst = new List<bool>();
            List<bool> modifierLast = new List<bool>();
            for (int i = 0; i < expressions.Rank; i++)
            {
                lowerBound.Add(new IntLiter(expressions.GetLowerBound(i)));
                upperBound.Add(new IntLiter(expressions.GetUpperBound(i)));
                modifierFirst.Add(false);
                modifierLast.Add(false);
            }

            return new RankSpecifier(lowerBound, upperBound, modifierFirst, modifierLast);
        }

        /// <summary>
        /// Needs at least one inner array, since innerArrays[0] is read. Dimension 0 is the number
        /// of children, and each further dimension starts from the first child's size and is raised
        /// to the largest size among all children. For example, children with FullSize [2] and [3]
        /// give rank 2 and FullSize [2, 3].
        /// </summary>
        public ArrayInitializerExpr(IList<ArrayInitializerExpr> innerArrays, FileRange location)
        {
            Location = location;
            this.innerArrays = innerArrays;

            rank = innerArrays[0].rank + 1;
            FullSize = new int[rank];

            // Size reads innerArrays, so the field must be assigned before this line.
            FullSize[0] = Size;
            for (int i = 1; i < rank; i++)
                FullSize[i] = innerArrays[0].FullSize[i - 1];

            // Starts at 1 because the first child already seeded the sizes.
            for (int i = 1; i < innerArrays.Count; i++)
            {
                for (int j = 1; j < rank; j++)
                {
                    if (FullSize[j] < innerArrays[i].FullSize[j - 1])
                        FullSize[j] = innerArrays[i].FullSize[j - 1];
                }
            }
        }

        /// <summary>
        /// Builds a leaf over element expressions: rank 1 and a size equal to the element count,
        /// while innerArrays stays null so HasInnerArrays is false.
        /// </summary>
        public ArrayInitializerExpr(IList<Expr> innerExpressions, FileRange location)
        {
            Location = location;
            this.innerExpressions = innerExpressions;
            rank = 1;
            FullSize = new int[rank];
            FullSize[0] = Size;
        }

        public IList<ArrayInitializerExpr> InnerArrays
        {
            get { return innerArrays; }
            set { innerArrays = value; }
        }

        public IList<Expr> InnerExpressions
        {
            get { return innerExpressions; }
            set { innerExpressions = value; }
        }

        /// <summary>
        /// Tells which constructor built the node, and with it which list Size counts.
        /// </summary>
        public bool HasInnerArrays
        {
            get { return innerArrays != null; }
        }

        public int Size
        {
            get
            {
                if (HasInnerArrays)
                    return innerArrays.Count;
                else
                    return innerExpressions.Count;
            }
        }

        public int Rank
        {
            get { return rank; }
            set { rank = value; }
        }


        public int[] FullSize
        {
            get { return fullSize; }
            set { fullSize = value; }
        }

        public Array Expressions
        {
            get { return expressions; }
            set { expressions = value; }
        }
    }
}
