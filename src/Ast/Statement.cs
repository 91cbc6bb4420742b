/*
 * Defines the statement nodes of the syntax tree: blocks, assignments, expression statements,
 * branches (if, and switch with its case entries), loops (for, for-each, while, repeat) and jumps
 * (break, continue, return, raise). Each node keeps its parts in plain get/set properties, so
 * later code can replace children in place. Most nodes override AcceptVisitor to reject a null
 * visitor and then call the Visit overload for their own type. Case entries and except parts
 * derive from Node rather than Statement and go through the Node overload. Constructors copy their
 * arguments without checks; ExprStmt is the only one that validates its input.
 */
using System;
using System.Collections.Generic;
using Dorlalix.Fore.Ast.Visitors;

namespace Dorlalix.Fore.Ast
{
	/// <summary>
	/// Base for the statement nodes below; it adds nothing to Node and is created only through
	/// subclasses.
	/// </summary>
	public abstract class Statement
		: Node
	{
		protected Statement()
		{
		}
	}

	/// <summary>
	/// Ordered list of statements, the source ranges of the block's start and end, and a
	/// MarkOptions choice of which of those ends to mark.
	/// </summary>
	public class BlockStmt : Statement
	{
		public enum MarkOptionsEnum
		{
			/// <summary>разметить и начало и конец</summary>
			MarkAll,
			/// <summary>разметить только начало</summary>
			MarkOnlyStart,
			/// <summary>не разметить ничего</summary>
			MarkNothing
		} // enum MarkOptionsEnum
		/// <summary>
		/// Set only by the constructors and exposed read-only. The parameterless and one-list
		/// constructors choose MarkAll.
		/// </summary>
		MarkOptionsEnum markOptions;

		/// <summary>
		/// No constructor sets the start or end range; both keep their default until a caller
		/// assigns StartLocacation and EndLocation.
		/// </summary>
		FileRange startLocacation;
		
		FileRange endLocation;

		public MarkOptionsEnum MarkOptions
		{
			get { return markOptions; }
		}

		public FileRange StartLocacation
		{
			get {return startLocacation; }
			set { startLocacation = value; }
		}

		public FileRange EndLocation
		{
			get { return endLocation; }
			set { endLocation = value; }
		}

		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}


		/// <summary>
		/// The setter and the list constructors store the caller's list reference itself, so later
		/// changes to that list show in the block. Passing null leaves Opers null.
		/// </summary>
		public IList<Statement> Opers
		{
			get { return opers; }
			set { opers = value; }
		}

		/// <summary>
		/// The initializer runs before any constructor body, so the parameterless constructor
		/// yields an empty list that is ready for appending. The list constructors then replace it.
		/// </summary>
		IList<Statement> opers = new List<Statement>();	
	
		public BlockStmt() 
		{
			this.markOptions = MarkOptionsEnum.MarkAll;
		}

		/// <summary>
		/// Delegates to the two-argument constructor with MarkAll, so a block built from a list
		/// marks both ends by default.
		/// </summary>
		public BlockStmt(IList<Statement> iOpers) 
			: this(iOpers, MarkOptionsEnum.MarkAll)
		{
			
		}

		public BlockStmt(IList<Statement> iOpers, MarkOptionsEnum iMarkOptions)
		{
			Opers = iOpers;
			this.markOptions = iMarkOptions;
		}
	}

	public class EmptyStatement : Statement
	{
		public EmptyStatement() 
		{
		}
	}


	/// <summary>
	/// Assignment of RValue to LValue. The operator is stored separately, so the compound forms
	/// stay distinct from a plain assignment.
	/// </summary>
	public class AssignStmt : Statement
	{
		/// <summary>
		/// Defaults to false. Nothing in this class reads or sets it except the NeedAdditionalCheck
		/// property.
		/// </summary>
		bool needAdditionalCheck;

		Expr lValue;

		Expr rValue;

		Expr.AssignOP op;

		public bool NeedAdditionalCheck
		{
			get
			{
				return needAdditionalCheck;
			}
	
			set
			{				
				needAdditionalCheck = value;
			}
		}
		
		
		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		/// <summary>
		/// Gives the source spelling of an operator for text output. Values without a case,
		/// including any added to Expr.AssignOP later, yield an empty string instead of throwing.
		/// </summary>
		public static string AssignOPName(Expr.AssignOP op) 
		{
			switch (op) 
			{
				case Expr.AssignOP.Assign : return ":=";
				case Expr.AssignOP.PlusEqu : return "+=";
				case Expr.AssignOP.MinusEqu : return "-=";
				default : return "";
			}
		}
	
		public AssignStmt(Expr lValue, Expr rValue, Expr.AssignOP op) 
		{
			this.lValue= lValue;
			this.rValue=rValue;
			this.op=op;
		}

		public Expr.AssignOP OP 
		{
			get
			{
				return op;
			}
			set
			{
				op = value;
			}
		}

		public Expr RValue 
		{
			get
			{
				return rValue;
			}
			set
			{
				rValue = value;
			}
		}

		public Expr LValue 
		{
			get
			{
				return lValue;
			}
			set
			{
				lValue = value;
			}
		}
	}






	/// <summary>
	/// Statement made of a single expression, stored in LValue. Its source location is taken from
	/// that expression.
	/// </summary>
	public class ExprStmt : Statement
	{
		bool needAdditionalCheck;

		Expr lValue;

		public bool NeedAdditionalCheck
		{
			get
			{
				return needAdditionalCheck;
			}
	
			set
			{				
				needAdditionalCheck = value;
			}
		}

		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit(this);
		}

		/// <summary>
		/// A null expression throws ArgumentNullException unless CompilationInfo.isUtilCall is set.
		/// In that case the constructor returns early and leaves both LValue and Location unset.
		/// </summary>
		public ExprStmt(Expr lValue)
		{
			if (lValue == null)
			{
				if (CompilationInfo.isUtilCall)
					return;
				else
					throw new ArgumentNullException("lValue");
			}
			this.lValue=lValue;
			// Copies the expression's location onto the statement. This needs lValue to be
			// non-null, which the check above guarantees on this path.
			this.Location = lValue.Location;
		}

		

		public Expr LValue 
		{
			get
			{
				return lValue;
			}
			set
			{
				lValue = value;
			}
		}
	}

	/// <summary>
	/// One case entry of a SwitchStmt: its comma-separated labels and the block run for them. It
	/// derives from Node, not Statement, so it cannot be placed in a block's Opers list.
	/// </summary>
	public class CaseStmt : Node
	{
		ExprCommaList label;

		BlockStmt caseBlock;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			// The cast picks the Node overload of Visit, so visitors handle case entries in their
			// Node handler.
			visitor.Visit( (Node) this);
		}


		public CaseStmt(ExprCommaList labels)
		{
			this.label=labels;
            // Starts with an empty MarkAll block, so callers can add statements to CaseBlock.Opers
            // without creating a block first.
            this.caseBlock = new BlockStmt();
		}


		public ExprCommaList Label 
		{
			get
			{
				return label;
			}
			set
			{
				label=value;
			}
		}


		public BlockStmt CaseBlock 
		{
			get
			{
				return caseBlock;
			}
			set
			{
				caseBlock=value;
			}
		}
	}





	/// <summary>
	/// Base for statements that branch on one expression; IfStmt and SwitchStmt pass their tested
	/// expression to this constructor.
	/// </summary>
	public class SelectStmt:Statement
	{
		Expr expr;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}

		public SelectStmt(Expr expr)
		{
			this.expr=expr;
		}


		public Expr Expr 
		{
			get
			{
				return expr;
			}
			set
			{
				expr=value;
			}
		}
	}




	/// <summary>
	/// Both branches are stored as given, with no null check on either.
	/// </summary>
	public class IfStmt:SelectStmt
	{
		Statement thenStmt;
		Statement elseStmt;

		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public IfStmt(Expr expr, Statement sThen, Statement sElse):base(expr)
		{
			thenStmt = sThen;
			elseStmt = sElse;
		}

		public Statement ThenStmt 
		{
			get
			{
				return thenStmt;
			}
			set
			{
				thenStmt=value;
			}
		}


		public Statement ElseStmt 
		{
			get
			{
				return elseStmt;
			}
			set
			{
				elseStmt=value;
			}
		}
	}





	/// <summary>
	/// The case list starts empty, and ElseBlock stays null until it is assigned.
	/// </summary>
	public class SwitchStmt:SelectStmt
	{
		BlockStmt elseBlock;

		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		/// <summary>
		/// Created empty for each switch; the CaseStatements setter replaces it with the caller's
		/// list reference.
		/// </summary>
		IList<CaseStmt> caseStatements = new List<CaseStmt>();


		public SwitchStmt(Expr expr):base(expr)
		{
		}

		public IList<CaseStmt> CaseStatements
		{
			get { return caseStatements; }
			set { caseStatements = value; }
		}

		public BlockStmt ElseBlock 
		{
			get
			{
				return elseBlock;
			}
			set
			{
				elseBlock = value;
			}
		}
	}






	/// <summary>
	/// Counting loop. The constructor fills only the loop variable expression, the start, end and
	/// step expressions, and the body. PreEndCondStatement, StartStmt and StepStmt stay null until
	/// assigned.
	/// </summary>
	public class ForStmt : Statement
	{
		Expr idExpr;

		Expr startExpr;

        Statement preEndCondStatement;

		Expr endExpr;

		Expr step;

		BlockStmt body;

		/// <summary>
		/// Unlike the raw expressions above, these two are typed as assignments and have no
		/// constructor parameters.
		/// </summary>
		AssignStmt startStmt;

		AssignStmt stepStmt;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public ForStmt(Expr id, Expr startExpr, Expr endExpr, Expr stepExpr, BlockStmt body)
		{
			this.idExpr=id;
			this.startExpr = startExpr;
			this.endExpr = endExpr;
			this.step = stepExpr;
			this.body = body;
		} // ForStmt


		public Expr IdExpr 
		{
			get
			{
				return idExpr;
			}
			set
			{
				idExpr=value;
			}
		} // IdExpr


		public Expr StartExpr 
		{
			get
			{
				return startExpr;
			}
			set
			{
				startExpr=value;
			}
		} // StartExpr

        public Statement PreEndCondStatement
        {
            get
            {
                return preEndCondStatement;
            }
            set
            {
                preEndCondStatement = value;
            }
        } // PreEndCondStatement

		public Expr EndExpr 
		{
			get
			{
				return endExpr;
			}
			set
			{
				endExpr=value;
			}
		} // EndExpr


		public Expr Step 
		{
			get
			{
				return step;
			}
			set
			{
				step = value;
			}
		} // Step


		public BlockStmt Body 
		{
			get
			{
				return body;
			}
			set
			{
				body=value;
			}
		} // Body

		public AssignStmt StartStmt
		{
			get { return startStmt; }
			set { startStmt = value; }
		}

		public AssignStmt StepStmt
		{
			get { return stepStmt; }
			set { stepStmt = value; }
		}
	} // ForStmt


	/// <summary>
	/// The constructor takes the loop variable as an Identifier. IdExpr is a separate field that
	/// stays null until assigned.
	/// </summary>
	public class ForEachStmt : Statement
	{
		Identifier id;

		Expr idExpr;

		Expr inExpr;

		BlockStmt body;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		} // AcceptVisitor


		public ForEachStmt(Identifier id, Expr inExpr, BlockStmt body)
		{
			this.id = id;
			this.inExpr = inExpr;
			this.body = body;
		} // ForEachStmt


		public Identifier Id 
		{
			get
			{
				return id;
			}
			set
			{
				id=value;
			}
		} // Id


		public Expr InExpr 
		{
			get
			{
				return inExpr;
			}
			set
			{
				inExpr=value;
			}
		} // InExpr


		public BlockStmt Body 
		{
			get
			{
				return body;
			}
			set
			{
				body=value;
			}
		} // Body



		public Expr IdExpr 
		{
			get
			{
				return idExpr;
			}
			set
			{
				idExpr=value;
			}
		} // IdExpr
	} // ForEachStmt


	/// <summary>
	/// Condition loop over BoolExpr and Body. PreBoolStatement is not set by the constructor and
	/// stays null until assigned.
	/// </summary>
	public class WhileStmt : Statement
	{
        Statement preBoolStatement;

		Expr boolExpr;

		Statement body;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public WhileStmt(Expr expr, Statement body)
		{
			this.boolExpr=expr;
			this.body=body;
		}

        public Statement PreBoolStatement
        {
            get
            {
                return preBoolStatement;
            }
            set
            {
                preBoolStatement = value;
            }
        } // PreBoolStatement

		public Expr BoolExpr 
		{
			get
			{
				return boolExpr;
			}
			set
			{
				boolExpr=value;
			}
		}


		public Statement Body 
		{
			get
			{
				return body;
			}
			set
			{
				body=value;
			}
		}
	}






	/// <summary>
	/// Same fields as WhileStmt, but a separate type, so AcceptVisitor passes a RepeatStmt to the
	/// visitor's matching overload.
	/// </summary>
	public class RepeatStmt : Statement
	{
        Statement preBoolStatement;

		Expr boolExpr;

		Statement body;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public RepeatStmt(Expr expr, Statement body)
		{
			this.boolExpr=expr;
			this.body=body;
		}

        public Statement PreBoolStatement
        {
            get
            {
                return preBoolStatement;
            }
            set
            {
                preBoolStatement = value;
            }
        } // PreBoolStatement

		public Expr BoolExpr 
		{
			get
			{
				return boolExpr;
			}
			set
			{
				boolExpr=value;
			}
		}


		public Statement Body 
		{
			get
			{
				return body;
			}
			set
			{
				body=value;
			}
		}
	}

	/// <summary>
	/// Abstract base that groups break, continue, return and raise; it adds no members.
	/// </summary>
	public abstract class JumpStmt : Statement
	{
		protected JumpStmt()
		{
		}
	}

	public class BreakStmt : JumpStmt
	{
		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public BreakStmt()
		{
		}
	}

	public class ContinueStmt : JumpStmt
	{
		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		public ContinueStmt()
		{
		}
	}

	public class ReturnStmt : JumpStmt
	{
		Expr retExpr;


		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		/// <summary>
		/// The expression is stored without a null check.
		/// </summary>
		public ReturnStmt(Expr e)
		{
			retExpr = e;
		}


		public Expr RetExpr 
		{
			get
			{
				return retExpr;
			}
			set
			{
				retExpr=value;
			}
		}
	}

	public class RaiseStmt : JumpStmt
	{
		private Expr raiseExpr;

		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( this);
		}


		/// <summary>
		/// The raised expression is stored without a null check.
		/// </summary>
		public RaiseStmt(Expr expr)
		{
			raiseExpr=expr;
		}


		public Expr RaiseExpr 
		{
			get
			{
				return raiseExpr;
			}
			set
			{
				raiseExpr=value;
			}
		}
	}

	/// <summary>
	/// Node with no members of its own. Like CaseStmt, it casts itself to Node, so the visitor's
	/// Node overload handles it.
	/// </summary>
	public class ExceptPart:Node
	{
		public override void AcceptVisitor(IAstVisitor visitor )
		{
			if (visitor == null) throw new ArgumentNullException("visitor");
			visitor.Visit( (Node) this);
		}


        public ExceptPart()
		{
		}
	}
}
