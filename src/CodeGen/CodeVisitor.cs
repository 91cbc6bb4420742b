/*
 * Walks the checked syntax tree of a program and emits IL through System.Reflection.Emit into
 * type, method and constructor builders that the GenerationContext already holds. Control runs
 * from Program to compile units, namespaces, interfaces and classes, then to each constructor,
 * method, property and event. Each method or constructor first resets the per-method state: the IL
 * generator, the scratch locals, the return local and the return label. Expressions are emitted
 * through generateAs, which sets the shared generateMode (load a value, prepare or finish a store,
 * or load an address), and each Visit reads that mode to choose its opcodes. Calls collect array
 * elements passed by reference and write them back after the call. Loops push LoopFrame entries
 * for break and continue, and TryDepth decides between br and leave when a return is emitted.
 */
namespace Dorlalix.Fore.CodeGen
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Globalization;
	using System.Reflection;
	using System.Reflection.Emit;
	using Dorlalix.Fore.Ast;
	using Dorlalix.Fore.Ast.Visitors;
	using Dorlalix.Fore.CodeGen.Util;
	using Dorlalix.Fore.Semantic;

	/// <summary>
	/// Class for code generation
	/// </summary>
	public class CodeVisitor : AbstractAstVisitor
	{
		/// <summary>
		/// The operand's value is pushed and handed to the decimal constructor stored on the node,
		/// so newobj leaves a decimal built from it. That constructor's parameter must match the
		/// type the operand leaves on the stack.
		/// </summary>
		public override void Visit(ToDecimalCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			generateAsRight(node.Expression);
			ilGen.Emit(OpCodes.Newobj, node.DecimalConstructor);
		}

		/// <summary>
		/// A conversion that a single IL opcode performs, chosen earlier and stored on the node.
		/// The operand is loaded as a value and the opcode converts the top of the stack in place.
		/// </summary>
		public override void Visit(OPCodeCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			generateAsRight(node.Expression);
			ilGen.Emit(node.ConvertionOPCode);
		}

		/// <summary>
		/// No IL is needed here. The operand is visited in whatever mode is current, so an address
		/// or store request passes straight through to it.
		/// </summary>
		public override void Visit(EmptyCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Expression.Accept(this);
		}

		/// <summary>
		/// box needs the value type being boxed, so the source type is named for it. Every other
		/// opcode names the target type, for example the class for castclass.
		/// </summary>
		public override void Visit(TypeCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			generateAsRight(node.Expression);
			System.Type targetType = node.Opcode == OpCodes.Box ? context.GetTypeFromObjSig(node.From, node) : context.GetTypeFromObjSig(node.To, node);
			ilGen.Emit(node.Opcode, targetType);
		}

		/// <summary>
		/// Converts an array to another array type at run time by calling the CastArray helper,
		/// which is found on a utility type through the program's symbol table. The stack holds the
		/// source array and a System.Type for the target's ArrayType descriptor. If the symbol is
		/// not a TypeDescriptor, nothing is emitted, not even the operand.
		/// </summary>
		public override void Visit(ArrayCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// Only the first entry found under this name is used.
			IList<IdentifierItem> lst = context.Info.CompilationResult.ProgramAst.SymbolTable.LookUp("Fore.Compiler.ForeUtils");
			TypeDescriptor td = lst[0].Type as TypeDescriptor;
			if (td != null)
			{
				td.FillMethodCache();
				IList<MethodDescriptor> cacheArray;
				// The first overload in the method cache is the one called, so that overload has
				// to accept the array followed by a System.Type.
				td.MethodCache.TryGetValue("CastArray", out cacheArray);
				generateAsRight(node.Expression);
				// ldtoken pushes a runtime type handle, and Type.GetTypeFromHandle turns it into
				// the System.Type object that the helper takes as its second argument.
				MethodInfo getTypeFromHandle = TypeManager.TypeType.GetMethod("GetTypeFromHandle", new System.Type[] { typeof(RuntimeTypeHandle) });
				ilGen.Emit(OpCodes.Ldtoken, context.GetTypeFromObjSig(node.Descriptor.ArrayType, node));
				ilGen.Emit(OpCodes.Call, getTypeFromHandle);
				ilGen.Emit(OpCodes.Call, cacheArray[0].RetreiveMethodInfo());
			}
		}
		/// <summary>
		/// The operand leaves a managed reference to a value type. ldobj copies the value it points
		/// to onto the stack, and the copy is typed by the operand's descriptor.
		/// </summary>
		public override void Visit(UnreferenceValueTypeCast node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			generateAsRight(node.Expression);
			ilGen.Emit(OpCodes.Ldobj, context.GetTypeFromObjSig(node.Expression.Descriptor, node));
		}

		/// <summary>
		/// A pool of Array-typed locals. tmpArraysUsing[i] tells whether tmpArrays[i] is handed
		/// out, and the two lists always grow and clear together. tmpArraysCount counts the locals
		/// currently in use.
		/// </summary>
		private List<LocalBuilder> tmpArrays = new List<LocalBuilder>();
		private List<bool> tmpArraysUsing = new List<bool>();

		/// <summary>
		/// A free local is searched for only when fewer locals are in use than exist; otherwise a
		/// new one is declared. num returns the slot, which ReleaseTmpArray needs. Example: with 2
		/// locals both in use (count 2), a call declares a third and returns num 2. After
		/// ReleaseTmpArray(0) the count is 2, which is less than 3, so the next call hands back
		/// local 0.
		/// </summary>
		public LocalBuilder GetTmpArray(out int num)
		{
			if (tmpArraysCount < tmpArrays.Count)
			{
				for (int i = 0; i < tmpArrays.Count; i++)
				{
					if (!tmpArraysUsing[i])
					{
						tmpArraysUsing[i] = true;
						tmpArraysCount++;
						num = i;
						return tmpArrays[i];
					}
				}
			}
			num = tmpArrays.Count;
			tmpArraysCount++;
			tmpArraysUsing.Add(true);
			tmpArrays.Add(ilGen.DeclareLocal(typeof(Array)));
			return tmpArrays[num];
		}
		/// <summary>
		/// Must be given the num that GetTmpArray returned, once per borrow, so that the count and
		/// the flags describe the same locals.
		/// </summary>
		public void ReleaseTmpArray(int num)
		{
			tmpArraysCount--;
			tmpArraysUsing[num] = false;
		}
		/// <summary>
		/// LocalBuilder objects belong to one ILGenerator, so the pool is emptied at the start of
		/// every method and constructor rather than carried over.
		/// </summary>
		public void ClearTmpArrays()
		{
			tmpArrays.Clear();
			tmpArraysUsing.Clear();
			tmpArraysCount = 0;
		}

		/// <summary>
		/// These tables are built once per visitor. They map a parameter type to its ldind or stind
		/// opcode, and a binary operator to the single IL opcode that computes it.
		/// </summary>
		Dictionary<System.Type, OpCode> LoadRefParamsMap = initLoadRefParamsMap();
		Dictionary<System.Type, OpCode> SetRefParamsMap = initSetRefParamsMap();
		Dictionary<Expr.BinaryOper, OpCode> opcodesMap = initOpcodesMap();

		/// <summary>
		/// Index of the last entry in addrArreyVar and tempArrExpr, or -1 while they are empty. The
		/// call visitors save it and reset it around their own arguments.
		/// </summary>
		int idxTmpArray = -1;

		/// <summary>
		/// Returns local vars type of TMP.
		/// </summary>
		private LocalBuilder GetTmpVar(System.Type type)
		{
			if (!tmpVarMap.ContainsKey(type))
			{
				tmpVarMap[type] = ilGen.DeclareLocal(type);
			}
			return tmpVarMap[type];
		}

		/// <summary>
		/// Recurses over the dimensions. index holds the zero-based positions fixed so far, and mas
		/// extends it by one for the current dimension. At the last dimension each element
		/// expression is read from exprs with GetValue(mas) and stored through GenerateArraySet,
		/// with every position shifted by its dimension's lower bound. Example: rank 2 with lower
		/// bounds 1 and 0 turns initializer position (0,2) into a store to [1,2].
		/// </summary>
		private void EmitArrayInitialize(LocalAccessExpr ArrayLocal, RankSpecifier rank, System.Array exprs, ArrayInitializerExpr node, int[] index)
		{
			int i;
			int[] mas = new int[index.Length + 1];
			for (i = 0; i < index.Length; i++)
			{
				mas[i] = index[i];
			}

			if (index.Length + 1 == rank.Rank)
			{
				for (i = 0; i < node.Size; i++)
				{
					mas[index.Length] = i;
					int[] tmp = (int[])mas.Clone();

					Expr expr = (Expr)exprs.GetValue(mas);
					Expr[] realIndices = new Expr[tmp.Length];

					for (int k = 0; k < tmp.Length; k++)
					{
						// A constant lower bound is added at compile time. Otherwise an addition
						// node is built so that the bound expression is evaluated at run time.
						if (rank.LowerBounds[k].ConstantValue != null)
						{
							realIndices[k] = new IntLiter(tmp[k] + (int)rank.LowerBounds[k].ConstantValue);
						}
						else
						{
							realIndices[k] = new BinarExpr(new IntLiter(tmp[k]), rank.LowerBounds[k], Expr.BinaryOper.Plus, rank.LowerBounds[k].Location);
						}
					}
					GenerateArraySet(new ArrayAccessExpr(ArrayLocal, new ExprCommaList(realIndices)), expr);
				}
				return;
			}
			else
			{
				for (i = 0; i < node.Size; i++)
				{
					mas[index.Length] = i;
					EmitArrayInitialize(ArrayLocal, rank, exprs, node.InnerArrays[i], mas);
				}
			}
		}

		/// <summary>
		/// The same recursion as EmitArrayInitialize, but for a zero-based CLR multi-dimensional
		/// array whose own Set(int,…,T) method is called. The array stays on the stack and is
		/// duplicated for each element, so it is still there when the recursion ends.
		/// </summary>
		private void EmitSimpleArrayInitialize(System.Type typeArray, RankSpecifier rank, System.Array exprs, ArrayInitializerExpr node, int[] index)
		{
			int i;
			int[] mas = new int[index.Length + 1];
			for (i = 0; i < index.Length; i++)
			{
				mas[i] = index[i];
			}

			if (index.Length + 1 == rank.Rank)
			{
				for (i = 0; i < node.Size; i++)
				{
					ilGen.Emit(OpCodes.Dup);
					// Set takes one Int32 per dimension and then the element type. GetMethod uses
					// this signature to find the runtime method of the array type. Example: rank 2
					// of double gives (int, int, double).
					System.Type[] retParams = new System.Type[rank.Rank + 1];
					mas[index.Length] = i;
					int[] tmp = (int[])mas.Clone();

					Expr expr = (Expr)exprs.GetValue(mas);
					Expr[] realIndices = new Expr[tmp.Length];

					for (int k = 0; k < tmp.Length; k++)
					{
						if (rank.LowerBounds[k].ConstantValue != null)
						{
							realIndices[k] = new IntLiter(tmp[k] + (int)rank.LowerBounds[k].ConstantValue);
						}
						else
						{
							realIndices[k] = new BinarExpr(new IntLiter(tmp[k]), rank.LowerBounds[k], Expr.BinaryOper.Plus, rank.LowerBounds[k].Location);
						}
						retParams[k] = TypeManager.Int32Type;
						generateAsRight(realIndices[k]);
					}
					retParams[rank.Rank] = typeArray.GetElementType();
					generateAsRight(expr);
					MethodInfo mi = typeArray.GetMethod("Set", retParams);
					ilGen.Emit(OpCodes.Call, mi);
				}
				return;
			}
			else
			{
				for (i = 0; i < node.Size; i++)
				{
					mas[index.Length] = i;
					EmitSimpleArrayInitialize(typeArray, rank, exprs, node.InnerArrays[i], mas);
				}
			}
		}

		/// <summary>
		/// Right loads a value. LeftPre pushes whatever a store needs before the value, such as a
		/// receiver or a by-ref parameter's address. LeftPost emits the store itself. Addr loads an
		/// address. The New variants let a struct constructor run on a local's address, so the
		/// local is built in place.
		/// </summary>
		private enum ExprGenerateMode { LeftPreNew, LeftPre, LeftPostNew, LeftPost, Right, Addr };
		private ExprGenerateMode generateMode = ExprGenerateMode.Right;
		/// <summary>
		/// Set while call or constructor arguments are being emitted. NewExpr reads it and chooses
		/// newobj instead of an in-place call for value types.
		/// </summary>
		private bool atParam = false;
		/// <summary>
		/// These are per-call lists. Entry i pairs a temp local with the array access it copies,
		/// for each array element passed by reference.
		/// </summary>
		private List<LocalBuilder> addrArreyVar;
		private List<ArrayAccessExpr> tempArrExpr;

		/// <summary>
		/// Records an array element whose field is being assigned. ArrayAccessExpr fills these
		/// while ArrayFlush is set, and FlushArray stores the modified copy back after the
		/// assignment.
		/// </summary>
		private ArrayAccessExpr FlushArrayExpr;
		private Expr FlushVaueExpr;
		private bool ArrayFlush;

		/// <summary>
		/// The params array is built in a temp local of its own rather than left on the stack, so a
		/// nested call that needs the same array type does not overwrite it. The caller loads it
		/// back with ldloc.
		/// </summary>
		private LocalBuilder CreateAndFillArray(System.Type arrayType, Expr[] exprs)
		{
			LocalBuilder ArrayLocal = ilGen.DeclareLocal(arrayType.MakeArrayType());

			IntLiter count = new IntLiter(exprs.Length);
			generateAsRight(count);
			ilGen.Emit(OpCodes.Newarr, arrayType);
			ilGen.Emit(OpCodes.Stloc, ArrayLocal);
			for (int i = 0; i < exprs.Length; i++)
			{
				ilGen.Emit(OpCodes.Ldloc, ArrayLocal);
				IntLiter index = new IntLiter(i);
				generateAsRight(index);
				generateAsRight(exprs[i]);
				// stelem with a type token handles both reference and value element types, so one
				// form serves every params array.
				ilGen.Emit(OpCodes.Stelem, arrayType);
			}
			return ArrayLocal;
		}
		/// <summary>
		/// Leaves on the stack a new zero-based one-dimensional array of Size elements. If exprs is
		/// given, its elements fill indices 0 up to exprs.Count-1 in order, and dup keeps the array
		/// beneath each store. If exprs is null, every element keeps its default.
		/// </summary>
		private void CreateAndFillVector(System.Type arrayType, Expr Size, IList<Expr> exprs)
		{
			generateAsRight(Size);
			ilGen.Emit(OpCodes.Newarr, arrayType);
			if (exprs != null)
			{
				for (int i = 0; i < exprs.Count; i++)
				{
					ilGen.Emit(OpCodes.Dup);
					IntLiter index = new IntLiter(i);
					generateAsRight(index);
					generateAsRight(exprs[i]);
					ilGen.Emit(OpCodes.Stelem, arrayType);
				}
			}
		}

		/// <summary>
		/// Goes through IntLiter so that small values get the short ldc.i4 forms.
		/// </summary>
		private void PushInt(int i)
		{
			IntLiter index = new IntLiter(i);
			generateAsRight(index);
		}

		/// <summary>
		/// True only when every dimension is closed and both of its bounds are compile-time
		/// constants, which means the whole size is known when the variable is declared. Rank 0
		/// also yields true.
		/// </summary>
		private bool isConcreteArray(TypeDescriptor typeArray)
		{
			for (int i = 0; i < typeArray.ArrayRank.Rank; i++)
			{
				if ((typeArray.ArrayRank.IsOpen[i] ||
					typeArray.ArrayRank.LowerBounds[i].ConstantValue == null ||
					typeArray.ArrayRank.UpperBounds[i].ConstantValue == null))
					return false;
			}
			return true;
		}
		/// <summary>
		/// True when each dimension is marked simple or has a constant lower bound of 0. Such an
		/// array maps onto a zero-based CLR array with no lower-bound bookkeeping.
		/// </summary>
		private bool isSimpleArray(TypeDescriptor typeArray)
		{
			for (int i = 0; i < typeArray.ArrayRank.Rank; i++)
			{
				if (!typeArray.ArrayRank.IsSimple[i])
				{
					if (typeArray.ArrayRank.LowerBounds[i].ConstantValue == null ||
						(int)typeArray.ArrayRank.LowerBounds[i].ConstantValue != 0)
						return false;
				}
			}
			return true;
		}
		/// <summary>
		/// Turns a dimension's upper bound into an element count. CreateArray computes a length as
		/// upper minus lower, plus one when the dimension is not simple, so a non-simple bound is
		/// inclusive. Example: non-simple bound 9 from 0 gives 10, while a simple bound of 9 gives
		/// 9. A constant is folded at compile time; otherwise a runtime addition is built.
		/// </summary>
		private Expr CorrectRankCount(Expr Count, bool isSimple)
		{
			if (!isSimple)
			{
				if (Count.ConstantValue != null)
				{
					Count = new IntLiter(1 + (int)Count.ConstantValue);
				}
				else
				{
					Count = new BinarExpr(Count, new IntLiter(1), Expr.BinaryOper.Plus, Count.Location);
				}
			}
			return Count;
		}
		/// <summary>
		/// Chooses one of three constructions and leaves the array on the stack. A zero-based
		/// rank-1 array uses newarr. A zero-based multi-dimensional array of a system element type
		/// calls the CLR array constructor. Every other case uses Array.CreateInstance with real
		/// lower bounds and stores elements through the array helper.
		/// </summary>
		private void CreateAndInitArray(TypeDescriptor typeArray, ArrayInitializerExpr arrayInit)
		{
			if (isSimpleArray(typeArray))
			{
				// Zero-based rank-1 arrays always become vectors, whatever the element type.
				// Higher ranks take the constructor path only when the element type is a system
				// type.
				if (typeArray.ArrayType.IsSystem || typeArray.ArrayRank.Rank == 1)
				{
					if (typeArray.ArrayRank.Rank == 1)
					{
						IList<Expr> exprs = null;
						if (arrayInit != null)
						{
							exprs = new List<Expr>();
							foreach (Expr e in arrayInit.Expressions)
							{
								exprs.Add(e);
							}							
						}
						Expr count = CorrectRankCount(typeArray.ArrayRank.UpperBounds[0], typeArray.ArrayRank.IsSimple[0]);
						CreateAndFillVector(context.GetTypeFromObjSig(typeArray.ArrayType, typeArray), count, exprs);
					}
					else
					{
						CreateSimpleArray(typeArray);
						if (arrayInit != null)
						{
							System.Type arrayType = context.GetTypeFromObjSig(typeArray, typeArray);
							EmitSimpleArrayInitialize(arrayType, typeArray.ArrayRank, arrayInit.Expressions, arrayInit, new int[0]);
						}
					}
					return;
				}
			}
			CreateArray(typeArray);

			if (arrayInit != null)
			{
				// The array is parked in a borrowed Array local because GenerateArraySet reloads
				// the array for every element. It is loaded back afterwards so that the array is
				// left on the stack as in the other paths.
				using (TmpArray tmpArray = new TmpArray(this))
				{
					LocalBuilder ArrayLocal = tmpArray.Array;
					LocalAccessExpr accessExpr = new LocalAccessExpr(new LocalDescriptor(ArrayLocal));
					ilGen.Emit(OpCodes.Stloc, ArrayLocal);
					EmitArrayInitialize(accessExpr, typeArray.ArrayRank, arrayInit.Expressions, arrayInit, new int[0]);
					ilGen.Emit(OpCodes.Ldloc, ArrayLocal);
				}
			}
		}
		/// <summary>
		/// Pushes one element count per dimension and then calls the array type's constructor that
		/// takes that many Int32 values. Example: rank 2 resolves ctor(int, int).
		/// </summary>
		private void CreateSimpleArray(TypeDescriptor typeArray)
		{
			System.Type arrayType = context.GetTypeFromObjSig(typeArray, typeArray);
			System.Type[] ctorTypes = new System.Type[typeArray.ArrayRank.Rank];
			int i;
			for (i = 0; i < typeArray.ArrayRank.Rank; i++)
			{
				generateAsRight(CorrectRankCount(typeArray.ArrayRank.UpperBounds[i], typeArray.ArrayRank.IsSimple[i]));
				ctorTypes[i] = TypeManager.Int32Type;
			}

			ConstructorInfo consArray = arrayType.GetConstructor(ctorTypes);
			ilGen.Emit(OpCodes.Newobj, consArray);
		}
		/// <summary>
		/// Builds two int arrays, one of lower bounds and one of lengths, then calls
		/// Array.CreateInstance(elementType, lengths, lowerBounds). Each length is upper minus
		/// lower, plus one for a non-simple dimension. Example: a non-simple dimension from 1 to 5
		/// gives length 5 with lower bound 1.
		/// </summary>
		private void CreateArray(TypeDescriptor typeArray)
		{
			IntLiter rank = new IntLiter(typeArray.ArrayRank.Rank);
			LocalBuilder realBoundBuilder = ilGen.DeclareLocal(TypeManager.IntType.MakeArrayType());
			generateAsRight(rank);
			ilGen.Emit(OpCodes.Newarr, TypeManager.IntType);
			ilGen.Emit(OpCodes.Stloc, realBoundBuilder);

			LocalBuilder arrLenBuilder = ilGen.DeclareLocal(TypeManager.IntType.MakeArrayType());
			generateAsRight(rank);
			ilGen.Emit(OpCodes.Newarr, TypeManager.IntType);
			ilGen.Emit(OpCodes.Stloc, arrLenBuilder);

			// The lower bound just stored is kept in the int scratch local, so the length can
			// subtract it without evaluating the bound expression a second time.
			LocalBuilder tmpBuilder = GetTmpInt();

			for (int i = 0; i < typeArray.ArrayRank.Rank; i++)
			{
				ilGen.Emit(OpCodes.Ldloc, realBoundBuilder);
				PushInt(i);
				generateAsRight(typeArray.ArrayRank.LowerBounds[i]);
				ilGen.Emit(OpCodes.Dup);
				ilGen.Emit(OpCodes.Stloc, tmpBuilder);
				ilGen.Emit(OpCodes.Stelem, TypeManager.IntType);

				ilGen.Emit(OpCodes.Ldloc, arrLenBuilder);
				PushInt(i);
				generateAsRight(typeArray.ArrayRank.UpperBounds[i]);
				ilGen.Emit(OpCodes.Ldloc, tmpBuilder);
				ilGen.Emit(OpCodes.Sub);
				if (!typeArray.ArrayRank.IsSimple[i])
				{
					PushInt(1);
					ilGen.Emit(OpCodes.Add);
				}
				ilGen.Emit(OpCodes.Stelem, TypeManager.IntType);
			}
			MethodInfo createArrayR2 = TypeManager.ArrayType.GetMethod("CreateInstance",
				new System.Type[] { TypeManager.TypeType, TypeManager.IntArrType, TypeManager.IntArrType });

			MethodInfo getTypeFromHandle = TypeManager.TypeType.GetMethod("GetTypeFromHandle", new System.Type[] { typeof(RuntimeTypeHandle) });
			ilGen.Emit(OpCodes.Ldtoken, context.GetTypeFromObjSig(typeArray.ArrayType, typeArray));
			ilGen.Emit(OpCodes.Call, getTypeFromHandle);
			ilGen.Emit(OpCodes.Ldloc, arrLenBuilder);
			ilGen.Emit(OpCodes.Ldloc, realBoundBuilder);
			ilGen.Emit(OpCodes.Call, createArrayR2);

			// When the element type is itself a defined array, every element receives its own
			// nested array. Loops over all index combinations create each one by recursion and
			// store it. These loops rely on constant bounds.
			if (typeArray.ArrayType.IsArray() && typeArray.ArrayType.ArrayRank != null)
			{
				// The outer array is parked here so that it can be reloaded as the target of each
				// store.
				LocalBuilder tmpVar = GetTmpVar(typeof(Array));
				ilGen.Emit(OpCodes.Stloc, tmpVar);

				LocalBuilder[] locs = new LocalBuilder[typeArray.ArrayRank.Rank];
				Label[] startLabels = new Label[typeArray.ArrayRank.Rank];
				Label[] endLabels = new Label[typeArray.ArrayRank.Rank];
				List<Expr> list = new List<Expr>();
				for (int i = 0; i < typeArray.ArrayRank.Rank; i++)
				{
					// Each dimension's counter starts at its constant lower bound, and its start
					// label is marked just after that initialisation. Jumping back to an outer
					// start label therefore resets every inner counter.
					startLabels[i] = ilGen.DefineLabel();
					endLabels[i] = ilGen.DefineLabel();
					locs[i] = ilGen.DeclareLocal(TypeManager.IntType);
					PushInt((int)typeArray.ArrayRank.LowerBounds[i].ConstantValue);
					ilGen.Emit(OpCodes.Stloc, locs[i]);
					ilGen.MarkLabel(startLabels[i]);
					list.Add(new LocalAccessExpr(new LocalDescriptor(locs[i])));
				}

				// The stack for the set helper is built as the outer array, then the new inner
				// array, then the counters as indices. This is the same array, value, indices
				// order that GenerateArraySet uses.
				ilGen.Emit(OpCodes.Ldloc, tmpVar);
				CreateArray(typeArray.ArrayType);

				GenerateArrayIndex(list);

				ilGen.Emit(OpCodes.Callvirt, ArrayUtil.getSetMethod(typeArray.ArrayRank.Rank));

				// Counters are advanced innermost first. Each is compared with its last valid
				// index, which is the upper bound minus one for simple dimensions, and jumps back
				// to its start while it has not passed it. Otherwise control falls through to the
				// next outer counter. Example: rank 2 with inclusive bounds 1..2 visits (1,1),
				// (1,2), (2,1), (2,2).
				for (int i = typeArray.ArrayRank.Rank - 1; i >= 0; i--)
				{
					ilGen.Emit(OpCodes.Ldloc, locs[i]);
					PushInt(1);
					ilGen.Emit(OpCodes.Add);
					ilGen.Emit(OpCodes.Dup);
					ilGen.Emit(OpCodes.Stloc, locs[i]);
					PushInt((int)typeArray.ArrayRank.UpperBounds[i].ConstantValue - (typeArray.ArrayRank.IsSimple[i] ? 1 : 0));
					ilGen.Emit(OpCodes.Cgt);
					ilGen.Emit(OpCodes.Brtrue, endLabels[i]);
					ilGen.Emit(OpCodes.Br, startLabels[i]);
					ilGen.MarkLabel(endLabels[i]);
				}
				ilGen.Emit(OpCodes.Ldloc, tmpVar);
			}
		}
		
		/// <summary>
		/// The int scratch local used by CreateArray. It is declared lazily and set back to null at
		/// the start of each method.
		/// </summary>
		private LocalBuilder tmpInt = null;
		private LocalBuilder GetTmpInt()
		{
			if (tmpInt == null)
			{
				tmpInt = ilGen.DeclareLocal(typeof(int));
			}

			return tmpInt;
		}

		GenerationContext context;
		TypeBuilder tb;
		/// <summary>
		/// The generator of the method or constructor currently being emitted. Every Visit writes
		/// into it.
		/// </summary>
		ILGenerator ilGen;
		ClassDecl currentClass;
		MethodDecl currentMethod;
		PropertyDecl currentProperty;
		/// <summary>
		/// returnLoc holds the return value. lblReturn marks the single exit that every return
		/// statement branches to.
		/// </summary>
		LocalBuilder returnLoc;
		Label lblReturn;

		Dictionary<System.Type, LocalBuilder> tmpVarMap;

		/// <summary>
		/// An int[] local used to pass indices of arrays whose rank is above 3. It is declared once
		/// per method.
		/// </summary>
		LocalBuilder bigArrayIndex = null;
		int tmpArraysCount = 0;
		/// <summary>
		/// TryDepth is the number of protected blocks around the code being emitted. loopFrameTop
		/// is the head of the linked stack of loop frames.
		/// </summary>
		int TryDepth;
		LoopFrame loopFrameTop;

		/// <summary>
		/// baseAccessMode is set from MethodGroup.IsInherited and cleared after a call. nowInCtor
		/// changes how return statements behave.
		/// </summary>
		bool baseAccessMode;
		bool nowInCtor;

		/// <summary>
		/// Creates an instance of CodeVisitor.
		/// </summary>
		/// <param name="context">Context of code generation.</param>
		public CodeVisitor(GenerationContext context)
		{
			this.context = context;
		}

		/// <summary>
		/// Each compile unit's document is made current in the symbol writer before its code is
		/// emitted, so sequence points point into the right source file.
		/// </summary>
		public override void Visit(Program node)
		{
			foreach (CompileUnit cu in node.CompileUnits)
			{
				context.Info.PdbWriter.SwitchDoc(cu.Num);
				cu.Accept(this);
			}
		}

		/// <summary>
		/// Global attributes are built first and then attached to the assembly or the module
		/// according to their target. Attributes with any other target are built but attached to
		/// neither.
		/// </summary>
		public override void Visit(CompileUnit node)
		{
			foreach (AttribDecl attrDecl in node.GlobalAtributes)
			{
				attrDecl.Accept(this);
				switch (attrDecl.Target)
				{
					case Targets.Assembly:
						context.BldAssembly.SetCustomAttribute(attrDecl.AttributeBuilder);
						break;
					case Targets.Module:
						context.BldModule.SetCustomAttribute(attrDecl.AttributeBuilder);
						break;
				}
			}

			foreach (NamespacesDecl namespaceDecl in node.NamespacesList)
			{
				namespaceDecl.Accept(this);
			}
		}

		/// <summary>
		/// Interfaces are emitted before classes, and classes before child namespaces.
		/// </summary>
		public override void Visit(NamespacesDecl node)
		{
			foreach (InterfaceDecl interfaceDecl in node.InterfaceList)
			{
				interfaceDecl.Accept(this);
			}

			foreach (ClassDecl classDecl in node.ClassList)
			{
				classDecl.Accept(this);
			}

			foreach (NamespacesDecl childNamespaceDecl in node.ChildNamespaces)
			{
				childNamespaceDecl.Accept(this);
			}
		}

		/// <summary>
		/// tb becomes the builder registered under the type's name, and the members visited
		/// afterwards read it.
		/// </summary>
		public override void Visit(InterfaceDecl node)
		{
			tb = context.TypeMap[node.Name.ToString()];

			foreach (MethodDecl methodDecl in node.MethodList)
			{
				methodDecl.Accept(this);
			}
			foreach (PropertyDecl propertyDecl in node.PropertyList)
			{
				propertyDecl.Accept(this);
			}
			foreach (EventDecl eventDecl in node.EventList)
			{
				eventDecl.Accept(this);
			}
		}

		/// <summary>
		/// currentClass is set before the constructors are visited because ConstructorDecl reads
		/// its field list to emit the field initializers.
		/// </summary>
		public override void Visit(ClassDecl node)
		{
			currentClass = node;
			tb = context.TypeMap[node.Name.ToString()];
			foreach (ConstructorDecl ctorDecl in node.ConstructorList)
			{
				ctorDecl.Accept(this);
			}

			foreach (MethodDecl methodDecl in node.MethodList)
			{
				methodDecl.Accept(this);
			}
			foreach (PropertyDecl propertyDecl in node.PropertyList)
			{
				propertyDecl.Accept(this);
			}

			foreach (AttribDecl attrDecl in node.Attributes)
			{
				attrDecl.Accept(this);
				tb.SetCustomAttribute(attrDecl.AttributeBuilder);
			}

			foreach (EventDecl eventDecl in node.EventList)
			{
				eventDecl.Accept(this);
			}

		}

		/// <summary>
		/// Links the already-built add and remove accessor methods to the event builder. Their
		/// bodies are emitted elsewhere as ordinary methods.
		/// </summary>
		public override void Visit(EventDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			node.Builder.SetAddOnMethod(node.AddMethod.MethodBuilder);
			node.Builder.SetRemoveOnMethod(node.RemoveMethod.MethodBuilder);

		}

		/// <summary>
		/// A method with the name of the one it overrides or implements is bound by the runtime by
		/// name and signature (Mono cannot save an explicit override of another TypeBuilder's
		/// method); an explicit override is kept where the names differ.
		/// </summary>
		private void DefineOverride(MethodBuilder method, MethodInfo target)
		{
			if (target.Name != method.Name)
			{
				tb.DefineMethodOverride(method, target);
			}
		}

		public override void Visit(MethodDecl node)
		{
			MethodBuilder method = node.MethodBuilder;

			// Debug information for the method is opened with its metadata token and closed at the
			// end of this Visit.
			context.Info.PdbWriter.EnterMethod(method.GetToken());

			ilGen = method.GetILGenerator();

			// Per-method state is reset because the locals of the previous method belong to
			// another generator.
			ClearTmpArrays();
			tmpVarMap = new Dictionary<System.Type, LocalBuilder>();
			tmpInt = null;

			// A return local is declared only for a non-void result. Return statements store into
			// it, and the exit code loads it.
			if (!node.RetType.IsClrType(TypeManager.VoidType))
			{
				returnLoc = ilGen.DeclareLocal(context.GetTypeFromObjSig(node.RetType, node));
			}

			bigArrayIndex = ilGen.DeclareLocal(TypeManager.IntArrType);

			currentMethod = node;

			if (node.OverrideMethod != null)
			{
				if (!node.IsProperty)
				{
					DefineOverride(method, node.OverrideMethod.RetreiveMethodInfo());
				}
				else
				{
					DefineOverride(method, node.OverrideMethod.RetreiveMethodInfo());
				}
			}
			// Each interface method this method implements gets its own binding through
			// DefineOverride.
			foreach (MethodDescriptor md in node.ImplementMethods)
			{
				DefineOverride(method, md.RetreiveMethodInfo());
			}

			foreach (AttribDecl attrDecl in node.Attributes)
			{
				attrDecl.Accept(this);
				method.SetCustomAttribute(attrDecl.AttributeBuilder);
			}

			foreach (VarDecl vd in node.LocalVariables)
			{
				vd.Accept(this);
			}

			// Methods without a body, for example abstract ones, get only their implementation
			// flags set.
			if (node.FullBody.Body != null)
			{
				MarkSequencePoint(node.MethodStartLocation);
				AddNop();
				lblReturn = ilGen.DefineLabel();
				node.FullBody.Body.Accept(this);

				// A method named MAIN in any letter case, public and shared, that returns void or
				// int is added to context.EntryPoints.
				if (string.Compare(node.Name.Text, "MAIN", true, CultureInfo.InvariantCulture) == 0 &&
					(node.TotalModificators & Modifers.Public) == Modifers.Public &&
					(node.TotalModificators & Modifers.Shared) == Modifers.Shared)
				{
					if (node.RetType.IsClrType(TypeManager.VoidType) ||
						node.RetType.IsClrType(TypeManager.IntType))
					{
						context.EntryPoints.Add(new MethodDescriptor(node));
					}
				}

				MarkSequencePoint(node.MethodEndLocation);
				// Every return statement branches to this label after storing its value, so this
				// single exit loads returnLoc and returns. Falling off the end of the body reaches
				// the same exit.
				ilGen.MarkLabel(lblReturn);
				if (!node.RetType.IsClrType(typeof(void)))
				{
					ilGen.Emit(OpCodes.Ldloc, returnLoc);
				}

				ilGen.Emit(OpCodes.Ret);
			}
			node.MethodBuilder.SetImplementationFlags(node.ImplementationFlags);
			context.Info.PdbWriter.LeaveMethod();
		}

		public override void Visit(BlockStmt node)
		{
			// MarkOnlyStart marks only the block's start. MarkAll also marks each statement and
			// the block's end. Nested blocks and empty statements are not marked here.
			if (node.MarkOptions == BlockStmt.MarkOptionsEnum.MarkOnlyStart || node.MarkOptions == BlockStmt.MarkOptionsEnum.MarkAll)
			{
				MarkSequencePoint(node.StartLocacation);
				AddNop();
			}

			foreach (Statement s in node.Opers)
			{
				if (!(s is EmptyStatement || s is BlockStmt) && node.MarkOptions == BlockStmt.MarkOptionsEnum.MarkAll)
				{
					MarkSequencePoint(s.Location);
				}
				s.Accept(this);
			}

			if (node.MarkOptions == BlockStmt.MarkOptionsEnum.MarkAll)
			{
				MarkSequencePoint(node.EndLocation);
				AddNop();
			}
		}

		public override void Visit(ExprStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// LValue holds the statement's expression, whatever its kind.
			if (node.LValue != null)
			{
				node.LValue.Accept(this);
			}

			// если вызов метода ничего не вернул, то ничего не выдергиваем
			CallExpr ce = node.LValue as CallExpr;
			if (ce != null && ce.Method != null && !ce.Method.ReturnType().IsClrType(TypeManager.VoidType))
				ilGen.Emit(OpCodes.Pop);
		}

		/// <summary>
		/// Emits a call without a receiver. Fixed arguments are pushed first. The params tail is
		/// then either the single passed array of the params element type, or a fresh array built
		/// from the extra arguments. Array elements passed by reference are recorded while the
		/// arguments are emitted and written back in finally, after the call. The saved lists are
		/// then restored for the enclosing call.
		/// </summary>
		public override void Visit(StaticCallExpr node)
		{
			List<LocalBuilder> oldAddrArreyVar = addrArreyVar;
			List<ArrayAccessExpr> oldTempArrExpr = tempArrExpr;
			int oldIdxTmpArray = idxTmpArray;
			try
			{
				addrArreyVar = new List<LocalBuilder>();
				tempArrExpr = new List<ArrayAccessExpr>();
				idxTmpArray = -1;
				ExprGenerateMode oldMode = generateMode;
				if (node.Method != null)
				{
					for (int i = 0; i < node.Method.FormalParametersCount; i++)
					{
						// A non-zero argument modifier marks a by-reference argument, so the
						// argument's address is passed instead of its value.
						ExprGenerateMode mode = node.Parametres.ArgumentModifiers[i] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
						generateAs(node.Parametres.EList[i], mode, true);
					}

					if (node.Method.FormalParametersCount <= node.Parametres.EList.Count &&
						node.Method.HasParamArray)
					{
						// Exactly one extra argument that is already an array of the params
						// element type is passed as the params array itself. Example: f(a, arr)
						// with arr of that element type passes arr.
						if (node.Parametres.EList.Count - node.Method.FormalParametersCount == 1 &&
							node.Parametres.EList[node.Method.FormalParametersCount].Descriptor.IsArray() &&
							node.Parametres.EList[node.Method.FormalParametersCount].Descriptor.ArrayType.Equals(node.Method.ParamArrayType))
						{
							ExprGenerateMode mode = node.Parametres.ArgumentModifiers.Count <= node.Method.FormalParametersCount
								|| node.Parametres.ArgumentModifiers[node.Method.FormalParametersCount] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
							generateAs(node.Parametres.EList[node.Method.FormalParametersCount], mode, true);
						}
						else
						{
							List<Expr> l = new List<Expr>();
							for (int i = node.Method.FormalParametersCount; i < node.Parametres.EList.Count; i++)
							{
								l.Add(node.Parametres.EList[i]);
							}
							LocalBuilder arr = CreateAndFillArray(context.GetTypeFromObjSig(node.Method.ParamArrayType, node), l.ToArray());
							ilGen.Emit(OpCodes.Ldloc, arr);
						}
					}
					MethodInfo mi = null;
					Expr exprLeft = node.Left is MethodGroup ? (node.Left as MethodGroup).Left : node.Left;
					// When the receiver's type carries generic arguments declared in this program,
					// TypeBuilder.GetMethod maps the generic definition's method onto the
					// constructed type.
					if (exprLeft != null && exprLeft.Descriptor.HasGenericParams() && exprLeft.Descriptor.HasForeGenericParam)
					{
						mi = TypeBuilder.GetMethod(context.GetTypeFromObjSig(node.Descriptor, node), node.Method.ClrMethod);
					}
					else
					{
						mi = node.Method.RetreiveMethodInfo();
					}
					ilGen.Emit(OpCodes.Call, mi);
				}
				else if (node.Constructor != null)
				{
					for (int i = 0; i < node.Constructor.FormalParametersCount; i++)
					{
						ExprGenerateMode mode = node.Parametres.ArgumentModifiers[i] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
						generateAs(node.Parametres.EList[i], mode, true);
					}

					if (node.Constructor.FormalParametersCount < node.Parametres.EList.Count)
					{
						List<Expr> l = new List<Expr>();
						for (int i = node.Constructor.FormalParametersCount; i < node.Parametres.EList.Count; i++)
						{
							l.Add(node.Parametres.EList[i]);
						}
						LocalBuilder arr = CreateAndFillArray(context.GetTypeFromObjSig(node.Constructor.ParamArrayType, node), l.ToArray());
						ilGen.Emit(OpCodes.Ldloc, arr);
					}
					ConstructorInfo ci = null;
					Expr exprLeft = node.Left is MethodGroup ? (node.Left as MethodGroup).Left : node.Left;
					if (exprLeft.Descriptor.HasGenericParams() && exprLeft.Descriptor.HasForeGenericParam)
					{
						ci = TypeBuilder.GetConstructor(context.GetTypeFromObjSig(node.Descriptor, node), node.Constructor.ClrConstructor);
					}
					else
					{
						ci = node.Constructor.IsSystem ? node.Constructor.ClrConstructor : node.Constructor.ForeConstructor.ConstructorBuilder;
					}
					ilGen.Emit(OpCodes.Call, ci);
				}
				// When an address is wanted, the result goes into the scratch local of its type
				// and that local's address is pushed.
				if (oldMode == ExprGenerateMode.Addr && !node.Descriptor.Equals(TypeDescriptorManager.VoidType))
				{
					LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
					ilGen.Emit(OpCodes.Stloc, local);
					ilGen.Emit(OpCodes.Ldloca, local);
				}
			}
			finally
			{
				// Each recorded element gets its temp's value stored back into the array, in the
				// order the elements were recorded.
				if (idxTmpArray >= 0)
				{
					for (int i = 0; i <= idxTmpArray; i++)
					{
						GenerateArraySetForOut(tempArrExpr[i], addrArreyVar[i]);
					}
				}

				addrArreyVar = oldAddrArreyVar;
				tempArrExpr = oldTempArrExpr;
				idxTmpArray = oldIdxTmpArray;
			}
		}

		/// <summary>
		/// Uses the last entry that LookUp returns for the name. The result is a LocalBuilder, a
		/// FieldBuilder for an internal field, a FieldInfo for a system field, or null.
		/// </summary>
		private object GetVariableInfo(string name)
		{
			IList<IdentifierItem> idList = currentMethod.SymbolTable.LookUp(name);
			Descriptor desc = idList[idList.Count-1].Type;
			LocalDescriptor local = desc as LocalDescriptor;
			FieldDescriptor field = desc as FieldDescriptor;

			if (local != null)
			{
				return local.ForeLocal.LocalBuilder;
			}
			if (field != null)
			{
				if (field.IsInternal)
				{
					return field.ForeField.FieldBuilder;
				}
				else
				{
					return field.ClrField;
				}
			}			
			return null;
		}

		public override void Visit(NullExpr node)
		{
			ilGen.Emit(OpCodes.Ldnull);
		}

		
		public override void Visit(NewExpr node)
		{
			// An array type with defined dimensions is built by CreateAndInitArray, which also
			// applies any initializer.
			if (node.ObjectType.IsClrType(TypeManager.ArrayType) && node.ObjectType.IsArrayDefined())
			{
				CreateAndInitArray(node.ObjectType, node.ArrayInit);
			}
			else if (node.Constructor != null)
			{
				// Constructor arguments follow the same by-value and by-reference rules as method
				// calls.
				for (int i = 0; i < node.Constructor.FormalParametersCount; i++)
				{
					ExprGenerateMode mode = node.Parameters.ArgumentModifiers[i] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
					generateAs(node.Parameters.EList[i], mode, true);
				}

				// A params tail is built when extra arguments exist, and also when a params
				// constructor has no fixed parameters. A single extra array argument is passed as
				// the params array itself.
				if (node.Constructor.FormalParametersCount < node.Parameters.EList.Count ||
					node.Constructor.FormalParametersCount == 0 &&
					node.Constructor.HasParamArray)
				{
					if (node.Parameters.EList.Count == node.Constructor.FormalParametersCount + 1 && node.Parameters.EList[node.Parameters.EList.Count - 1].Descriptor.IsArray())
					{
						ExprGenerateMode mode = node.Parameters.ArgumentModifiers[node.Parameters.EList.Count - 1] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
						generateAs(node.Parameters.EList[node.Parameters.EList.Count - 1], mode, true);
					}
					else
					{
						List<Expr> l = new List<Expr>();
						for (int i = node.Constructor.FormalParametersCount; i < node.Parameters.EList.Count; i++)
						{
							l.Add(node.Parameters.EList[i]);
						}
						LocalBuilder arr = CreateAndFillArray(context.GetTypeFromObjSig(node.Constructor.ParamArrayType, node), l.ToArray());
						ilGen.Emit(OpCodes.Ldloc, arr);
					}
				}

				ConstructorInfo ctor = null;
				// A constructor of a type built from this program's generic arguments is mapped
				// onto the constructed type.
				if (node.Descriptor.HasGenericParams() && node.Descriptor.HasForeGenericParam)
				{
					ctor = TypeBuilder.GetConstructor(context.GetTypeFromObjSig(node.Descriptor, node), node.Constructor.ClrConstructor);
				}
				else
				{
					ctor = node.Constructor.ConstructorInfo;
				}

				// For a value type outside an argument list, call runs the constructor on the
				// address that LeftPreNew pushed, so the local is initialised in place. Inside
				// arguments, newobj pushes a new value instead.
				if (node.ObjectType.IsValueType() && !atParam)
				{
					ilGen.Emit(OpCodes.Call, ctor);
				}
				else
				{
					ilGen.Emit(OpCodes.Newobj, ctor);
				}
			}
			else if (node.ObjectType.IsValueType())
			{
				System.Type type = node.Descriptor.ClrType ?? node.Descriptor.ForeType.TypeOrTB;
				if (type.IsPrimitive)
				{
					generateAsRight(new IntLiter(0));
				}
				else
				{
					ilGen.Emit(OpCodes.Initobj, type);
				}
			}
		}

		public override void Visit(AssignStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// смотрим, нужно ли делать Expand или чтобы выражение было одно-разу вычислено
			ArrayAccessExpr arAst;
			if ((arAst = node.LValue as ArrayAccessExpr) != null)
			{
				// An array element target is stored entirely by GenerateArraySet, which evaluates
				// the array, the value and the indices itself.
				GenerateArraySet(arAst, node.RValue);
			}
			else
			{
				// редкий случай вызова Pre когда нужно взять указатель
				if (node.RValue is NewExpr && node.LValue is LocalAccessExpr)
				{
					// LeftPreNew pushes the local's address only for a non-primitive value type.
					// NewExpr then runs the constructor on it, and LeftPostNew stores only when no
					// address was pushed.
					generateAs(node.LValue, ExprGenerateMode.LeftPreNew);
					generateAs(node.RValue, ExprGenerateMode.Right);
					generateAs(node.LValue, ExprGenerateMode.LeftPostNew);
				}
				else
				{
					// The usual store order: whatever the target needs before the value, then the
					// value, then the store opcode. Example: for a.x := 1 the receiver a is
					// pushed, then 1, then stfld.
					generateAsLeftPre(node.LValue);
					generateAsRight(node.RValue);
					generateAsLeftPost(node.LValue);
				}
				// If the target was a field of an array element, the element was changed in a temp
				// copy, and FlushArray writes that copy back into the array.
				FlushArray();
			}

		}

		/// <summary>
		/// ArrayFlush is cleared even when the write-back throws, so a later assignment does not
		/// repeat a stale write-back.
		/// </summary>
		public void FlushArray()
		{
			if (ArrayFlush)
			{
				try
				{
					GenerateArraySet(FlushArrayExpr, FlushVaueExpr);
				}
				finally
				{
					ArrayFlush = false;
				}
			}
		}

		/// <summary>
		/// TryDepth counts the enclosing protected blocks, which EmitReturn reads to decide between
		/// br and leave.
		/// </summary>
		private int EnterProtectedBlock()
		{
			TryDepth++;

			return TryDepth;
		}

		private void ExitProtectedBlock(int OldDepth)
		{
			TryDepth--;
		}

		public override void Visit(TryStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			int depth = EnterProtectedBlock();

			// With a finally clause, any except handlers form an inner try/catch nested inside the
			// try part of the outer try/finally. Without one, only the try/catch is emitted.
			if (node.FinallyBlock != null)
			{
				ilGen.BeginExceptionBlock();
				if (node.ExceptBlock != null)
				{
					EmitCatches(node);
				}
				else
				{
					node.TryBlock.Accept(this);
				}
				ilGen.BeginFinallyBlock();
				node.FinallyBlock.Accept(this);
				ilGen.EndExceptionBlock();
			}
			else
			{
				EmitCatches(node);
			}

			ExitProtectedBlock(depth);
		}

		private void EmitCatches(TryStmt node)
		{
			ilGen.BeginExceptionBlock();
			node.TryBlock.Accept(this);
			node.ExceptBlock.Accept(this);
			ilGen.EndExceptionBlock();
		}

		/// <summary>
		/// Catches every exception of the base type. The exception object that the handler receives
		/// on the stack is popped because it is not bound to a variable.
		/// </summary>
		private void EmitCatchAll(Statement stmt)
		{
			ilGen.BeginCatchBlock(TypeManager.ExceptionType);
			ilGen.Emit(OpCodes.Pop);
			stmt.Accept(this);
		}

		public override void Visit(ExceptSimple node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			EmitCatchAll(node.Body);
		}

		/// <summary>
		/// Each on-clause becomes a catch block for its type, in source order. The else statement
		/// becomes a last catch for the base exception type, so it handles whatever the earlier
		/// clauses did not.
		/// </summary>
		public override void Visit(ExceptSpecific node)
		{
			foreach (ExceptOnClause excClause in node.ExceptOnList)
			{
				excClause.Accept(this);
			}

			if (node.ElseStmt != null)
			{
				EmitCatchAll(node.ElseStmt);
			}
		}

		public override void Visit(ExceptOnClause node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			ilGen.BeginCatchBlock(context.GetTypeFromObjSig(node.Type, node));

			// Visiting Var declares its local. The exception object on the stack is then stored
			// into that local, or popped when there is no variable.
			if (node.Var != null)
			{
				node.Var.Accept(this);
				ilGen.Emit(OpCodes.Stloc, node.Var.LocalBuilder);
			}
			else
			{
				ilGen.Emit(OpCodes.Pop);
			}

			if (node.Stmt != null && !(node.Stmt is EmptyStatement))
			{
				MarkSequencePoint(node.Stmt.Location);
				node.Stmt.Accept(this);
			}
		}

		/// <summary>
		/// For calls on generic types whose CLR type is not already a TypeBuilder instantiation,
		/// this maps each generic parameter name of the type to its argument descriptor. It then
		/// resolves those arguments to CLR types, rebuilds the receiver's type from its generic
		/// definition over them, and maps the method onto that type. node and left are rewritten
		/// through ref. Example: a receiver of List&lt;T&gt; with T bound to a program class C
		/// becomes List&lt;&gt;.MakeGenericType(C's builder).
		/// </summary>
		MethodInfo CreateGenericMethod(ref CallExpr node, ref Expr left)
		{
			MethodInfo mi;
			// The check compares the name of the reflection class behind the CLR type with
			// TypeBuilderInstantiation.
			if (String.Compare(left.Descriptor.ClrType.GetType().Name.ToString(), "TypeBuilderInstantiation") != 0)
			{
				Dictionary<string, TypeDescriptor> mapping = new Dictionary<string, TypeDescriptor>();
				System.Type[] paramsGenericTypes;
				TypeDescriptor containtDesc;

				PropertyAccessExpr prop = left as PropertyAccessExpr;
				System.Type exprLeftClrType = left.Descriptor.ClrType;

				// Without a CLR type, no method is produced and null is returned.
				if (exprLeftClrType == null) return null;

				// For a property receiver, the generic arguments come from the property's
				// declaring type and the descriptor comes from the object the property is read on.
				if (prop != null)
				{
					paramsGenericTypes = prop.PropDesc.DeclaringType.ClrType.GetGenericArguments();
					containtDesc = prop.Left.Descriptor;
				}
				else
				{
					paramsGenericTypes = exprLeftClrType.GetGenericArguments();
					containtDesc = left.Descriptor;
				}

				// заполняем mapping, он нам еще будет нужен
				for (int i = 0; i < paramsGenericTypes.Length; i++)
				{
					mapping.Add(paramsGenericTypes[i].Name, containtDesc.GenericParams[i]);
				}

				// если это property - по возвращаемому типу расчитываем - что вернулось
				if (prop != null)
				{
					// The call's result descriptor is looked up through the mapping by the name of
					// the method's generic return type.
					node.Descriptor = mapping[node.Method.ClrMethod.ReturnType.Name];
				}

				// создаем параметры типа
				List<System.Type> typeArgs = new List<System.Type>();
				System.Type[] currentMethodParams = exprLeftClrType.GetGenericArguments();
				foreach (System.Type argType in currentMethodParams)
				{
					typeArgs.Add(context.GetTypeFromObjSig(mapping[argType.Name], node));
				}

				// если тип - еще не готов
				if (exprLeftClrType.IsGenericType && !exprLeftClrType.IsGenericTypeDefinition)
				{
					// заменяем left на IsGenericTypeDefinition-овый тип
					left.Descriptor = new TypeDescriptor(exprLeftClrType.GetGenericTypeDefinition());
					exprLeftClrType = left.Descriptor.ClrType;
				
					// заменяем метод на IsGenericTypeDefinition-вый метод
					node.Method = new MethodDescriptor(exprLeftClrType.GetMethod(node.Method.Name.ToString()), left.Descriptor);
					// mapping уже дает нам вообще-то тип для метода!
				}
				// теперь создаем непосредственно тип
				left.Descriptor = new TypeDescriptor(exprLeftClrType.MakeGenericType(typeArgs.ToArray()));
			}

			// Both paths end here. TypeBuilder.GetMethod maps the definition's method onto the
			// constructed receiver type.
			mi = TypeBuilder.GetMethod(left.Descriptor.ClrType, node.Method.ClrMethod);
			return mi;
		}

		/// <summary>
		/// Emits only reads, and does so by calling the getter. Nothing is emitted when the
		/// property has no getter.
		/// </summary>
		public override void Visit(PropertyAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			PropertyDescriptor propDesc = node.PropDesc;
			if (propDesc.GetMethod != null)
			{
				ExprGenerateMode mode = ExprGenerateMode.Right;

				Expr left = node.Left;

				// A value-type receiver calling a getter declared on a value type passes its
				// address, so the getter works on the receiver itself rather than on a boxed copy.
				if (left != null && left.Descriptor != null && left.Descriptor.IsValueType() && !(node.Left is SelfExpr) && propDesc.GetMethod.DeclaringType.IsValueType())
				{
					mode = ExprGenerateMode.Addr;
				}
				if (left != null)
				{
					generateAs(left, mode);
				}

				// Any other value-type receiver is boxed, because the getter then expects an
				// object reference.
				if (left != null && left.Descriptor != null && left.Descriptor.IsValueType() && !(left is SelfExpr) && mode != ExprGenerateMode.Addr)
				{
					ilGen.Emit(OpCodes.Box, context.GetTypeFromObjSig(left.Descriptor, node));
				}
				MethodInfo mi = null;
				mi = propDesc.GetMethod.RetreiveMethodInfo();
				// Shared getters and getters on structs use call. All others use callvirt.
				if (propDesc.GetMethod.IsShared() || (propDesc.GetMethod.DeclaringType != null && propDesc.GetMethod.DeclaringType.IsStruct))
				{
					ilGen.Emit(OpCodes.Call, mi);
				}
				else
				{
					ilGen.Emit(OpCodes.Callvirt, mi);
				}
			}
		}

		/// <summary>
		/// Emits a call on a receiver and then the arguments, using the same params and write-back
		/// rules as StaticCallExpr. A constructor target means a chained constructor call on this.
		/// </summary>
		public override void Visit(CallExpr node)
		{
			List<LocalBuilder> oldAddrArreyVar = addrArreyVar;
			List<ArrayAccessExpr> oldTempArrExpr = tempArrExpr;
			int oldIdxTmpArray = idxTmpArray;
			try
			{
				addrArreyVar = new List<LocalBuilder>();
				tempArrExpr = new List<ArrayAccessExpr>();
				idxTmpArray = -1;

				ExprGenerateMode oldMode = generateMode;
				ExprGenerateMode methodCallMode = ExprGenerateMode.Right;

				Expr exprLeft = node.Left;
				MethodGroup exprGroup = exprLeft as MethodGroup;
				if (exprGroup != null)
				{
					exprLeft = exprGroup.Left;
				}

				// A non-enum value-type receiver that is not self, calling a method declared on a
				// value type, is passed by address so the method works on the receiver itself.
				if (exprLeft != null && exprLeft.Descriptor != null && exprLeft.Descriptor.IsValueType() && !exprLeft.Descriptor.IsEnumType() && !(node.Left is SelfExpr) && node.Method.DeclaringType.IsValueType())
				{
					methodCallMode = ExprGenerateMode.Addr;
				}

				// For ToString on an enum, NeedCall is cleared so that flag alone cannot force
				// call. The boxed enum then reaches callvirt unless another condition below
				// applies.
				if ((node.Method != null) && (node.Method.Name.ToString().ToUpper(CultureInfo.InvariantCulture) == "TOSTRING") && exprLeft.Descriptor.IsEnumType())
				{
					node.NeedCall = false;
				}

				if (exprLeft != null)
				{
					generateAs(exprLeft, methodCallMode);
				}

				// A value-type receiver not passed by address is boxed, so that methods inherited
				// from a reference type receive an object.
				if (exprLeft != null && exprLeft.Descriptor != null && exprLeft.Descriptor.IsValueType() && !(exprLeft is SelfExpr) && methodCallMode != ExprGenerateMode.Addr)
				{
					ilGen.Emit(OpCodes.Box, context.GetTypeFromObjSig(exprLeft.Descriptor, node));
				}

				if (node.Method != null)
				{
					for (int i = 0; i < node.Method.FormalParametersCount; i++)
					{
						// When there are fewer modifiers than parameters, the missing entries
						// count as by-value.
						ExprGenerateMode mode = node.Parametres.ArgumentModifiers.Count <= i || node.Parametres.ArgumentModifiers[i] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
						generateAs(node.Parametres.EList[i], mode, true);
					}

					if (node.Method.FormalParametersCount <= node.Parametres.EList.Count &&
						node.Method.HasParamArray)
					{
						if (node.Parametres.EList.Count - node.Method.FormalParametersCount == 1 &&
							node.Parametres.EList[node.Method.FormalParametersCount].Descriptor.IsArray() &&
							node.Parametres.EList[node.Method.FormalParametersCount].Descriptor.ArrayType.Equals(node.Method.ParamArrayType))
						{
							ExprGenerateMode mode = node.Parametres.ArgumentModifiers.Count <= node.Method.FormalParametersCount
								|| node.Parametres.ArgumentModifiers[node.Method.FormalParametersCount] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
							generateAs(node.Parametres.EList[node.Method.FormalParametersCount], mode, true);
						}
						else
						{
							List<Expr> l = new List<Expr>();
							for (int i = node.Method.FormalParametersCount; i < node.Parametres.EList.Count; i++)
							{
								l.Add(node.Parametres.EList[i]);
							}
							LocalBuilder arr = CreateAndFillArray(context.GetTypeFromObjSig(node.Method.ParamArrayType, node), l.ToArray());
							ilGen.Emit(OpCodes.Ldloc, arr);
						}
					}
					MethodInfo mi = null;
					Expr left = node.Left is MethodGroup ? (node.Left as MethodGroup).Left : node.Left;
					// Generic receivers built from this program's types, and system types with
					// open generic parameters, get their method through CreateGenericMethod.
					if ((left.Descriptor.HasGenericParams() && left.Descriptor.HasForeGenericParam) || 
						(left.Descriptor.IsSystem && left.Descriptor.ClrType.ContainsGenericParameters))
					{
						mi = CreateGenericMethod(ref node, ref left);
					}
					else
					{
						mi = node.Method.RetreiveMethodInfo();
					}
					// call is used for shared methods, methods of structs or enums, calls flagged
					// NeedCall, and inherited (base) calls. Everything else uses callvirt, which
					// dispatches virtually.
					if (node.Method.IsShared() || (node.Method.DeclaringType != null && (node.Method.DeclaringType.IsStruct || node.Method.DeclaringType.IsEnumType()) || node.NeedCall) || node.IsInherited)
					{
						ilGen.Emit(OpCodes.Call, mi);
					}
					else
					{
						ilGen.Emit(OpCodes.Callvirt, mi);
					}
				}
				else if (node.Constructor != null)
				{
					// The chained constructor runs on the current object, so this is pushed before
					// its arguments.
					ilGen.Emit(OpCodes.Ldarg_0);
					for (int i = 0; i < node.Constructor.FormalParametersCount; i++)
					{
						ExprGenerateMode mode = node.Parametres.ArgumentModifiers[i] == 0 ? ExprGenerateMode.Right : ExprGenerateMode.Addr;
						generateAs(node.Parametres.EList[i], mode, true);
					}

					if (node.Constructor.FormalParametersCount < node.Parametres.EList.Count)
					{
						List<Expr> l = new List<Expr>();
						for (int i = node.Constructor.FormalParametersCount; i < node.Parametres.EList.Count; i++)
						{
							l.Add(node.Parametres.EList[i]);
						}
						LocalBuilder arr = CreateAndFillArray(context.GetTypeFromObjSig(node.Constructor.ParamArrayType, node), l.ToArray());
						ilGen.Emit(OpCodes.Ldloc, arr);
					}
					ConstructorInfo ci = null;
					Expr left = node.Left is MethodGroup ? (node.Left as MethodGroup).Left : node.Left;
					if (left.Descriptor.HasGenericParams() && left.Descriptor.HasForeGenericParam)
					{
						ci = TypeBuilder.GetConstructor(context.GetTypeFromObjSig(node.Descriptor, node), node.Constructor.ClrConstructor);
					}
					else
					{
						ci = node.Constructor.IsSystem ? node.Constructor.ClrConstructor : node.Constructor.ForeConstructor.ConstructorBuilder;
					}
					ilGen.Emit(OpCodes.Call, ci);
				}
				if (oldMode == ExprGenerateMode.Addr && !node.Descriptor.Equals(TypeDescriptorManager.VoidType))
				{
					LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
					ilGen.Emit(OpCodes.Stloc, local);
					ilGen.Emit(OpCodes.Ldloca, local);
				}
				// The inherited flag set by MethodGroup applies to one call only.
				baseAccessMode = false;
			}
			finally
			{
				if (idxTmpArray >= 0)
				{
					for (int i = 0; i <= idxTmpArray; i++)
					{
						GenerateArraySetForOut(tempArrExpr[i], addrArreyVar[i]);
					}
				}

				addrArreyVar = oldAddrArreyVar;
				tempArrExpr = oldTempArrExpr;
				idxTmpArray = oldIdxTmpArray;
			}
		}



		public override void Visit(PropertyDecl node)
		{
			currentProperty = node;
			PropertyBuilder prop = node.PropertyBuilder;
			foreach (AttribDecl attrDecl in node.Attributes)
			{
				attrDecl.Accept(this);
				prop.SetCustomAttribute(attrDecl.AttributeBuilder);
			}

			// Only accessors whose bodies lie inside the property declaration are emitted here.
			if (node.GetBody != null && node.GetMethod.IsPropertyInside)
			{
				node.GetMethod.Accept(this);
			}
			if (node.SetBody != null && node.SetMethod.IsPropertyInside)
			{
				node.SetMethod.Accept(this);
			}
		}

		/// <summary>
		/// Uses the same single-exit pattern as a method: a result local, one return label, and one
		/// ret.
		/// </summary>
		public override void Visit(InlineAccessor node)
		{
			if (!currentProperty.RetType.IsClrType(TypeManager.VoidType))
			{
				returnLoc = ilGen.DeclareLocal(context.GetTypeFromObjSig(currentProperty.RetType, node));
			}

			foreach (VarDecl vd in node.LocalVariables)
			{
				vd.Accept(this);
			}

			lblReturn = ilGen.DefineLabel();
			node.Body.Body.Accept(this);
			ilGen.MarkLabel(lblReturn);
			if (!currentProperty.RetType.IsClrType(TypeManager.VoidType))
			{
				ilGen.Emit(OpCodes.Ldloc, returnLoc);
			}
			ilGen.Emit(OpCodes.Ret);
		}
		/// <summary>
		/// Every constructor starts by initialising the fields of its own kind. Instance
		/// constructors handle instance fields and the shared constructor handles shared fields,
		/// including fields of partial parts. Then, if there is a body, it declares the locals,
		/// calls the base parameterless constructor when one is needed and not written explicitly,
		/// and runs the body. Field initialisers therefore run before the base constructor call.
		/// </summary>
		public override void Visit(ConstructorDecl node)
		{
			nowInCtor = true;
			ConstructorBuilder ctor = node.ConstructorBuilder;
			ClearTmpArrays();
			tmpVarMap = new Dictionary<System.Type, LocalBuilder>();
			tmpInt = null;

			context.Info.PdbWriter.EnterMethod(ctor.GetToken());

			bool shared = false;

			if ((node.TotalModificators & Modifers.Shared) == Modifers.Shared)
			{
				shared = true;
			}

			ilGen = ctor.GetILGenerator();
			bigArrayIndex = ilGen.DeclareLocal(TypeManager.IntArrType);

			foreach (AttribDecl attrDecl in node.Attributes)
			{
				attrDecl.Accept(this);
				ctor.SetCustomAttribute(attrDecl.AttributeBuilder);
			}

			foreach (FieldDecl field in currentClass.FieldList)
			{
				// Example: in the shared constructor, only fields that carry the Shared modifier
				// pass this test.
				if (shared == ((field.TotalModificators & Modifers.Shared) == Modifers.Shared))
				{
					// An array field with defined dimensions gets its array created first, and any
					// initializer that follows replaces it.
					if (field.FieldVar.VarType.IsClrType(TypeManager.ArrayType) && field.FieldVar.VarType.IsArrayDefined())
					{
						if (!shared)
						{
							// For an instance field, this is pushed before the value so that stfld
							// has its target object.
							ilGen.Emit(OpCodes.Ldarg_0);
						}
						CreateAndInitArray(field.FieldVar.VarType, null);
						ilGen.Emit(shared ? OpCodes.Stsfld : OpCodes.Stfld, field.FieldBuilder);
					}

					if (field.FieldVar.Init != null)
					{
						if (!shared)
						{
							ilGen.Emit(OpCodes.Ldarg_0);
						}
						generateAsRight(field.FieldVar.Init);
						ilGen.Emit(shared ? OpCodes.Stsfld : OpCodes.Stfld, field.FieldBuilder);
					}
				}
			}

			ClassDecl cd;
			// Initialisers of fields declared in the other partial parts of the class run after
			// those of this part.
			foreach (TypeDeclObj tdo in currentClass.PartialTypes)
			{
				cd = tdo as ClassDecl;
				foreach (FieldDecl field in cd.FieldList)
				{
					if (field.FieldVar.Init != null && (shared == ((field.TotalModificators & Modifers.Shared) == Modifers.Shared)))
					{
						if (!shared)
						{
							ilGen.Emit(OpCodes.Ldarg_0);
						}
						generateAsRight(field.FieldVar.Init);
						ilGen.Emit(shared ? OpCodes.Stsfld : OpCodes.Stfld, field.FieldBuilder);
					}
				}
			}

			if (node.FullBody.Body != null)
			{
				foreach (VarDecl vd in node.LocalVariables)
				{
					vd.Accept(this);
				}

				// The implicit base call uses the first entry of BaseList and its parameterless
				// constructor, called on this.
				if (node.NeedCtor && !shared && !node.HaveInherited)
				{
					ilGen.Emit(OpCodes.Ldarg_0);
					// The implicit call gets a sequence point in the class's file with a fixed
					// line value rather than a real source position.
					FileLocation fLoc = new FileLocation();
					fLoc.Line = 16707566;
					MarkSequencePoint(new FileRange(currentClass.Location.FileName, fLoc, fLoc));
					ConstructorDescriptor consDesc = currentClass.BaseList[0].GetConstructor(new TypeDescriptor[0], false);
					if (consDesc.IsSystem)
					{
						ilGen.Emit(OpCodes.Call, consDesc.ClrConstructor);
					}
					else if (consDesc.IsInternal)
					{
						ilGen.Emit(OpCodes.Call, consDesc.ForeConstructor.ConstructorBuilder);
					}
				}

				lblReturn = ilGen.DefineLabel();
				node.FullBody.Body.Accept(this);
				MarkSequencePoint(node.MethodEndLocation);
				ilGen.MarkLabel(lblReturn);
				ilGen.Emit(OpCodes.Ret);
			}
			node.ConstructorBuilder.SetImplementationFlags(node.ImplementationFlags);
			context.Info.PdbWriter.LeaveMethod();
			nowInCtor = false;
		}

		/// <summary>
		/// Declares the local, naming it in debug builds, and runs any pre-initialisation
		/// statement. An array local whose size is known, or that has an initializer, gets its
		/// array created unless WillBeInitialized is set. Non-primitive value types are zeroed, and
		/// then the initialising assignment runs.
		/// </summary>
		public override void Visit(VarDecl node)
		{
			bool needSequencePoint = false;

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			System.Type type = context.GetTypeFromObjSig(node.VarType, node);

			// at this point generics will be defined
			if(node.VarType.HasGenericParams() && node.VarType.HasForeGenericParam)
				node.VarType.ClrType = type;

			LocalBuilder local = ilGen.DeclareLocal(type);
			if (context.Info.CompilationConfig.Debug)
			{
				local.SetLocalSymInfo(node.Name.Text);
			}

			if (node.PreInitStatement != null)
			{
				MarkSequencePoint(node.Location);
				needSequencePoint = true;
				node.PreInitStatement.Accept(this);
			}

			if (node.VarType.IsClrType(TypeManager.ArrayType) && node.VarType.IsArrayDefined())
			{
				if (node.VarType.ArrayInit != null)
				{
					// The initializer's own descriptor takes precedence over the declared type
					// when the array is built.
					CreateAndInitArray(node.VarType.ArrayInit.Descriptor ?? node.VarType, node.VarType.ArrayInit);
					ilGen.Emit(OpCodes.Stloc, local);
				}
				else if (isConcreteArray(node.VarType) && !node.WillBeInitialized)
				{
					CreateAndInitArray(node.VarType, null);
					ilGen.Emit(OpCodes.Stloc, local);
				}
			}

			// initobj on the local's address zeroes every field of the struct. It is skipped when
			// an assignment will fill the local anyway.
			if (type.IsValueType && !type.IsPrimitive && !node.WillBeInitialized)
			{
				ilGen.Emit(OpCodes.Ldloca, local);
				ilGen.Emit(OpCodes.Initobj, type);
			}

			// The local is stored on the node before the initialising assignment is emitted.
			node.LocalBuilder = local;

			if (node.InitAssgn != null)
			{
				if (!needSequencePoint)
				{
					MarkSequencePoint(node.Location);
				}
				node.InitAssgn.Accept(this);
			}
			else
			{
				// A string local without an initializer is given an empty string instead of being
				// left null.
				if (type == TypeManager.StringType)
				{
					ilGen.Emit(OpCodes.Ldstr, "");
					ilGen.Emit(OpCodes.Stloc, local);
				}
			}
		}

		public override void Visit(SelfExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ilGen.Emit(OpCodes.Ldarg_0);
		}

		/// <summary>
		/// A by-reference parameter slot holds an address. LeftPre pushes that address for the
		/// later stind. Right loads the address and then reads through it with the ldind for the
		/// parameter type. Addr passes the address on unchanged, or uses ldarga for a by-value
		/// parameter. LeftPost uses stind or starg. Example: for by-ref int x, x := 5 emits ldarg
		/// x, ldc.i4.5, stind.i4.
		/// </summary>
		public override void Visit(ParamAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			OpCode Setter;
			switch (generateMode)
			{
				case ExprGenerateMode.LeftPre:
					if (node.ParamDescriptor.ByRef)
					{
						ilGen.Emit(OpCodes.Ldarg, node.ParamDescriptor.Param.ParamSlot);
					}
					break;
				case ExprGenerateMode.Right:
					ilGen.Emit(OpCodes.Ldarg, node.ParamDescriptor.Param.ParamSlot);
					if (node.ParamDescriptor.ByRef)
					{
						OpCode refGetter = GenerateLoadParamRefOpCode(context.GetTypeFromObjSig(node.ParamDescriptor.Param.Type, node));
						ilGen.Emit(refGetter);
					}
					break;
				case ExprGenerateMode.Addr:
					if (node.ParamDescriptor.ByRef)
					{
						ilGen.Emit(OpCodes.Ldarg, node.ParamDescriptor.Param.ParamSlot);
					}
					else
					{
						ilGen.Emit(OpCodes.Ldarga, node.ParamDescriptor.Param.ParamSlot);
					}
					break;
				case ExprGenerateMode.LeftPost:
					if (node.ParamDescriptor.ByRef)
					{
						Setter = GenerateSetParamRefOpCode(context.GetTypeFromObjSig(node.ParamDescriptor.Param.Type, node));
						ilGen.Emit(Setter);
					}
					else
					{
						ilGen.Emit(OpCodes.Starg, node.ParamDescriptor.Param.ParamSlot);
					}
					break;
			}
		}

		/// <summary>
		/// The loop frames form a linked stack through Next. BreakStmt and ContinueStmt branch to
		/// the labels of the top frame.
		/// </summary>
		void PushLoopFrame(LoopFrame frame)
		{
			frame.Next = loopFrameTop;
			loopFrameTop = frame;
		}
		LoopFrame TopLoopFrame()
		{
			return loopFrameTop;
		}
		void PopLoopFrame()
		{
			loopFrameTop = loopFrameTop.Next;
		}

		/// <summary>
		/// Any type not in this table is read through ldind.ref by GenerateLoadParamRefOpCode.
		/// </summary>
		private static Dictionary<System.Type, OpCode> initLoadRefParamsMap()
		{
			Dictionary<System.Type, OpCode> LoadRefParamsMap = new Dictionary<System.Type, OpCode>();
			LoadRefParamsMap[typeof(IntPtr)] = OpCodes.Ldind_I;
			LoadRefParamsMap[TypeManager.Int16Type] = OpCodes.Ldind_I2;
			LoadRefParamsMap[TypeManager.Int32Type] = OpCodes.Ldind_I4;
			LoadRefParamsMap[TypeManager.Int64Type] = OpCodes.Ldind_I8;
			LoadRefParamsMap[TypeManager.UInt16Type] = OpCodes.Ldind_U2;
			LoadRefParamsMap[TypeManager.UInt32Type] = OpCodes.Ldind_U4;
			LoadRefParamsMap[typeof(UInt64)] = OpCodes.Ldind_I8;
			LoadRefParamsMap[TypeManager.ByteType] = OpCodes.Ldind_U1;
			LoadRefParamsMap[TypeManager.SByteType] = OpCodes.Ldind_I1;
			LoadRefParamsMap[TypeManager.FloatType] = OpCodes.Ldind_R4;
			LoadRefParamsMap[TypeManager.DoubleType] = OpCodes.Ldind_R8;

			return LoadRefParamsMap;
		}

		private OpCode GenerateLoadParamRefOpCode(System.Type type)
		{
			OpCode getter;
			if (!LoadRefParamsMap.TryGetValue(type, out getter))
			{
				getter = OpCodes.Ldind_Ref;
			}
			return getter;
		}

		/// <summary>
		/// Any type not in this table is written through stind.ref by GenerateSetParamRefOpCode.
		/// </summary>
		private static Dictionary<System.Type, OpCode> initSetRefParamsMap()
		{
			Dictionary<System.Type, OpCode> SetRefParamsMap = new Dictionary<System.Type, OpCode>();
			SetRefParamsMap[TypeManager.IntPtrType] = OpCodes.Stind_I;
			SetRefParamsMap[TypeManager.Int16Type] = OpCodes.Stind_I2;
			SetRefParamsMap[TypeManager.Int32Type] = OpCodes.Stind_I4;
			SetRefParamsMap[TypeManager.Int64Type] = OpCodes.Stind_I8;
			SetRefParamsMap[TypeManager.UInt16Type] = OpCodes.Stind_I2;
			SetRefParamsMap[TypeManager.UInt32Type] = OpCodes.Stind_I4;
			SetRefParamsMap[TypeManager.UInt64Type] = OpCodes.Stind_I8;
			SetRefParamsMap[TypeManager.SByteType] = OpCodes.Stind_I1;
			SetRefParamsMap[TypeManager.ByteType] = OpCodes.Stind_I1;
			SetRefParamsMap[TypeManager.FloatType] = OpCodes.Stind_R4;
			SetRefParamsMap[TypeManager.DoubleType] = OpCodes.Stind_R8;

			return SetRefParamsMap;
		}

		private OpCode GenerateSetParamRefOpCode(System.Type type)
		{
			OpCode setter;
			if (!SetRefParamsMap.TryGetValue(type, out setter))
			{
				setter = OpCodes.Stind_Ref;
			}
			return setter;
		}

		/// <summary>
		/// Finds the attribute constructor that matches the positional parameter types, then
		/// matches each named parameter to a property case-insensitively. Failures are reported
		/// through AddErrorMessage and return false. On success the built CustomAttributeBuilder is
		/// stored in attr.AttributeBuilder.
		/// </summary>
		public bool CreateAttributeBuilder(AttribDecl attr)
		{
			CompilationInfo info = context.Info;
			ConstructorDescriptor ctorDesc = attr.AttributeType.GetConstructor(attr.GetPosParamsTypes());

			if (ctorDesc == null)
			{
				info.AddErrorMessage("ConstructorNotFound", null, attr.Location, attr);
				return false;
			}

			ConstructorInfo ctorInfo;

			switch (ctorDesc.DescriptorType)
			{
				case DescriptorType.System:
					ctorInfo = ctorDesc.ClrConstructor;
					break;
				case DescriptorType.Internal:
					ctorInfo = ctorDesc.ForeConstructor.ConstructorBuilder;
					break;
				default:
					info.AddErrorMessage("ConstructorNotFound", null, attr.Location, attr);
					return false;
			}

			object[] posParams = attr.GetPosParamsValues();

			List<PropertyInfo> properties = new List<PropertyInfo>();
			foreach (AttribParams param in attr.GetNamedParams())
			{
				BindingFlags binds = BindingFlags.Static | BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase;
				PropertyDescriptor propDesc = attr.AttributeType.GetProperty(param.ParamName, binds, Modifers.None, null);
				if (propDesc == null)
				{
					info.AddErrorMessage("WrongAttributeParam", param.Location, attr, param.ParamName);
					return false;
				}

				switch (propDesc.DescriptorType)
				{
					case DescriptorType.System:
						properties.Add(propDesc.ClrProperty);
						break;
					case DescriptorType.Internal:
						properties.Add(propDesc.ForeProperty.PropertyBuilder);
						break;
					default:
						info.AddErrorMessage("WrongAttributeParam", param.Location, attr, param.ParamName);
						return false;
				}
			}

			IList<TypeDescriptor> typeList = new List<TypeDescriptor>();
			foreach (PropertyInfo pi in properties)
			{
				// Each property's CLR type is turned into a descriptor so that the named values
				// can be converted to those types.
				typeList.Add(TypeDescriptorManager.GetTypeDescriptor(pi.PropertyType));
			}

			object[] namedParams = attr.GetNamedParamsValues(typeList);
			try
			{
				attr.AttributeBuilder = new CustomAttributeBuilder(ctorInfo, posParams, properties.ToArray(), namedParams);
			}
			catch (ArgumentException)
			{
				return false;
			}

			return true;
		}

		public override void Visit(AttribDecl node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			CreateAttributeBuilder(node);
		}

		/// <summary>
		/// Loads the receiver of the call that follows and records whether it is an inherited
		/// (base) access. CallExpr clears that flag after emitting the call.
		/// </summary>
		public override void Visit(MethodGroup node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			if (node.Left == null)
			{
				throw new ArgumentNullException("node");
			}
			baseAccessMode = node.IsInherited;
			generateAsRight(node.Left);
		}

		/// <summary>
		/// Emitted only in debug builds. A nop gives the debugger an instruction to attach a
		/// sequence point to.
		/// </summary>
		void AddNop()
		{
			if (context.Info.CompilationConfig.Debug)
			{
				ilGen.Emit(OpCodes.Nop);
			}
		}

		/// <summary>
		/// Emitted only in debug builds. Undefined ranges are skipped, and each point is tied to
		/// the document currently selected in the symbol writer.
		/// </summary>
		void MarkSequencePoint(FileRange location)
		{
			if (context.Info.CompilationConfig.Debug)
			{
				if (location.IsDefined())
				{
					ilGen.MarkSequencePoint(context.Info.PdbWriter.CurrentDoc, location.Begin.Line, location.Begin.Col, location.End.Line, location.End.Col);
				}
			}
		}

		public override void Visit(IfStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			generateAsRight(node.Expr);

			Label falseCond = ilGen.DefineLabel();

			// A false condition jumps past the then branch. With an else branch, the then branch
			// ends by jumping over the else branch.
			ilGen.Emit(OpCodes.Brfalse, falseCond);
			node.ThenStmt.Accept(this);

			if (node.ElseStmt == null)
			{
				ilGen.MarkLabel(falseCond);
			}
			else
			{
				Label endif = ilGen.DefineLabel();

				ilGen.Emit(OpCodes.Br, endif);
				ilGen.MarkLabel(falseCond);
				node.ElseStmt.Accept(this);
				ilGen.MarkLabel(endif);
			}
		}

		public override void Visit(SwitchStmt node)
		{
			if (node != null)
			{
				Label next = ilGen.DefineLabel();
				// The switch pushes no loop frame of its own, so Break and Continue inside a case
				// act on the enclosing loop.

				Label endswitch = ilGen.DefineLabel();

				LocalBuilder exprResult = ilGen.DeclareLocal(context.GetTypeFromObjSig(node.Expr.Descriptor, node));

				// The selector is evaluated once and stored in its own local.
				generateAsRight(node.Expr);

				ilGen.Emit(OpCodes.Stloc, exprResult);

				foreach (CaseStmt c in node.CaseStatements)
				{
					// Only the first label expression of each case is evaluated, and it is used as
					// that case's condition. A false result skips the block; a true one runs the
					// block and jumps to the end. The else block runs when no case matched.
					generateAsRight(c.Label.EList[0]);

					Label skip = ilGen.DefineLabel();
					ilGen.Emit(OpCodes.Brfalse, skip);
					c.CaseBlock.Accept(this);
					ilGen.Emit(OpCodes.Br, endswitch);
					ilGen.MarkLabel(skip);
				}

				if (node.ElseBlock != null)
				{
					node.ElseBlock.Accept(this);
				}

				ilGen.MarkLabel(next);

				ilGen.MarkLabel(endswitch);
			}
		}

		/// <summary>
		/// The test sits at the top, after PreBoolStatement. continue jumps back to start, so the
		/// pre-statement and the test run again. The frame is pushed only after the test code has
		/// been emitted.
		/// </summary>
		public override void Visit(WhileStmt node)
		{
			Label start = ilGen.DefineLabel();
			Label end = ilGen.DefineLabel();
			if (node != null)
			{
				ilGen.MarkLabel(start);
				AddNop();
				MarkSequencePoint(node.BoolExpr.Location);
				node.PreBoolStatement.Accept(this);
				generateAsRight(node.BoolExpr);
				ilGen.Emit(OpCodes.Brfalse, end);
				LoopFrame lf = new LoopFrame(end, start);
				PushLoopFrame(lf);
				node.Body.Accept(this);
				ilGen.Emit(OpCodes.Br, start);
				PopLoopFrame();
				ilGen.MarkLabel(end);
			}
		}

		/// <summary>
		/// continue targets next, which runs the step statement before jumping back to the test.
		/// break targets end. The frame is pushed before the start statement is emitted.
		/// </summary>
		public override void Visit(ForStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			Label start = ilGen.DefineLabel();
			Label next = ilGen.DefineLabel();
			Label end = ilGen.DefineLabel();
			LoopFrame lf = new LoopFrame(end, next);
			PushLoopFrame(lf);

			node.StartStmt.Accept(this);
			ilGen.MarkLabel(start);
			MarkSequencePoint(node.EndExpr.Location);
			node.PreEndCondStatement.Accept(this);
			generateAsRight(node.EndExpr);
			ilGen.Emit(OpCodes.Brfalse, end);
			node.Body.Accept(this);
			ilGen.MarkLabel(next);
			node.StepStmt.Accept(this);
			ilGen.Emit(OpCodes.Br, start);
			ilGen.MarkLabel(end);
			PopLoopFrame();
		}

		public override void Visit(BreakStmt node)
		{
			if (node != null)
			{
				LoopFrame lf = TopLoopFrame();
				MarkSequencePoint(node.Location);
				ilGen.Emit(OpCodes.Br, lf.BreakLabel);
			}
		}

		public override void Visit(ContinueStmt node)
		{
			if (node != null)
			{
				LoopFrame lf = TopLoopFrame();
				MarkSequencePoint(node.Location);
				ilGen.Emit(OpCodes.Br, lf.ContinueLabel);
			}
		}

		/// <summary>
		/// The body runs first and the condition is tested at the bottom. A false condition jumps
		/// back to start, so the loop ends once the condition is true. The frame is popped before
		/// the condition is emitted, so break or continue inside the condition code apply to an
		/// enclosing loop.
		/// </summary>
		public override void Visit(RepeatStmt node)
		{
			if (node != null)
			{
				Label start = ilGen.DefineLabel();
				Label next = ilGen.DefineLabel();
				Label end = ilGen.DefineLabel();
				LoopFrame lf = new LoopFrame(end, next);
				PushLoopFrame(lf);

				AddNop();

				ilGen.MarkLabel(start);
				node.Body.Accept(this);

				PopLoopFrame();

				ilGen.MarkLabel(next);

				MarkSequencePoint(node.BoolExpr.Location);
				node.PreBoolStatement.Accept(this);
				generateAsRight(node.BoolExpr);
				ilGen.Emit(OpCodes.Brfalse, start);

				ilGen.MarkLabel(end);
			}
		}
		public override void Visit(RaiseStmt node)
		{
			if (node != null)
			{
				// Without an expression the current exception is rethrown, which IL permits only
				// inside a catch handler. Otherwise the evaluated object is thrown.
				if (node.RaiseExpr == null)
				{
					ilGen.Emit(OpCodes.Rethrow);
				}
				else
				{
					generateAsRight(node.RaiseExpr);
					ilGen.Emit(OpCodes.Throw);
				}
			}
		}

		/// <summary>
		/// Leaving a protected block requires leave, which also runs any finally blocks on the way
		/// out. Plain code can branch directly.
		/// </summary>
		void EmitReturn()
		{
			if (TryDepth == 0)
			{
				ilGen.Emit(OpCodes.Br, lblReturn);
			}
			else
			{
				ilGen.Emit(OpCodes.Leave, lblReturn);
			}
		}
		public override void Visit(ReturnStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			Expr retExpr = node.RetExpr;

			// In a constructor, a return whose expression is an EmptyCast stores nothing. Every
			// other return with a value stores it into returnLoc first.
			if (retExpr != null && (!nowInCtor || nowInCtor && !(retExpr is EmptyCast)))
			{
				generateAsRight(retExpr);
				ilGen.Emit(OpCodes.Stloc, returnLoc);
			}

			EmitReturn();
		}

		static MethodInfo GetMethodInfoFromMethod(MethodDescriptor method)
		{
			if (method.IsSystem)
			{
				return method.ClrMethod;
			}
			else
			{
				return method.ForeMethod.MethodBuilder;
			}
		}
		/// <summary>
		/// Looks up a parameterless method named DISPOSE on the expression's type and returns null
		/// when there is none.
		/// </summary>
		static MethodInfo GetDispose(Expr nodeExpr)
		{
			MethodDescriptor md = nodeExpr.Descriptor.GetMethod("DISPOSE", new TypeDescriptor[0], false, Modifers.None);
			if (md == null)
			{
				return null;
			}
			return GetMethodInfoFromMethod(md);
		}
		/// <summary>
		/// Assigns the resource to the named local or field, runs the body inside try, and in
		/// finally loads the resource again. Dispose is skipped when the resource is null;
		/// otherwise it is called with callvirt.
		/// </summary>
		public override void Visit(UsingStmt node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			object obj = GetVariableInfo(node.Id.Text);
			LocalBuilder local = obj as LocalBuilder;
			FieldInfo field = obj as FieldInfo;
			// An instance field needs this pushed before the value for the later stfld.
			if (field != null && !field.IsStatic)
			{
				ilGen.Emit(OpCodes.Ldarg_0);
			}
			generateAsRight(node.UsingExpr);
			if (field != null)
			{
				ilGen.Emit(field.IsStatic ? OpCodes.Stsfld : OpCodes.Stfld, field);
			}
			else
			{
				ilGen.Emit(OpCodes.Stloc, local);
			}
			int depth = EnterProtectedBlock();

			ilGen.BeginExceptionBlock();
			node.Body.Accept(this);
			ilGen.BeginFinallyBlock();
			Label endOfFinally = ilGen.DefineLabel();
			if (field != null)
			{
				if (!field.IsStatic)
					ilGen.Emit(OpCodes.Ldarg_0);
				ilGen.Emit(field.IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, field);
			}
			else
			{
				ilGen.Emit(OpCodes.Ldloc, local);
			}
			// The ceq with null yields 1 for a null resource. The result is stored in a fresh bool
			// local and reloaded before the branch.
			ilGen.Emit(OpCodes.Ldnull);
			ilGen.Emit(OpCodes.Ceq);
			LocalBuilder t = ilGen.DeclareLocal(TypeManager.BoolType);
			if (t != null)
			{
				ilGen.Emit(OpCodes.Stloc, t);
				ilGen.Emit(OpCodes.Ldloc, t);
			}
			// The short branch form is enough because only a few instructions lie between here and
			// the label.
			ilGen.Emit(OpCodes.Brtrue_S, endOfFinally);

			if (field != null)
			{
				if (!field.IsStatic)
					ilGen.Emit(OpCodes.Ldarg_0);
				ilGen.Emit(field.IsStatic ? OpCodes.Ldsfld : OpCodes.Ldfld, field);
			}
			else
			{
				ilGen.Emit(OpCodes.Ldloc, local);
			}
			ilGen.Emit(OpCodes.Callvirt, GetDispose(node.UsingExpr));
			ilGen.MarkLabel(endOfFinally);
			ilGen.EndExceptionBlock();
			ExitProtectedBlock(depth);
		}

		/// <summary>
		/// Iterates through the non-generic IEnumerable interface. GetEnumerator is stored in an
		/// IEnumerator local, and MoveNext is tested at the top of each pass. Current is converted
		/// to the loop variable's type, with unbox.any for value types and castclass otherwise, and
		/// stored through LeftPre and LeftPost. continue goes back to the MoveNext test.
		/// </summary>
		public override void Visit(ForEachStmt node)
		{
			if (node != null)
			{
				LocalBuilder enumLoc = ilGen.DeclareLocal(typeof(IEnumerator));

				Label start = ilGen.DefineLabel();
				Label end = ilGen.DefineLabel();
				MethodInfo MoveNext = typeof(IEnumerator).GetMethod("MoveNext", new System.Type[0]);
				MethodInfo GetEnumerator = typeof(IEnumerable).GetMethod("GetEnumerator", new System.Type[0]);
				MethodInfo get_Current = TypeManager.IEnumeratorType.GetMethod("get_Current", new System.Type[0]);

				generateAsRight(node.InExpr);
				ilGen.EmitCall(OpCodes.Callvirt, GetEnumerator, new System.Type[0]);
				ilGen.Emit(OpCodes.Stloc, enumLoc);
				ilGen.MarkLabel(start);
				MarkSequencePoint(node.Id.Location);
				ilGen.Emit(OpCodes.Ldloc, enumLoc);
				ilGen.EmitCall(OpCodes.Callvirt, MoveNext, new System.Type[0]);
				ilGen.Emit(OpCodes.Brfalse, end);
				LoopFrame lf = new LoopFrame(end, start);
				PushLoopFrame(lf);

				generateAsLeftPre(node.IdExpr);
				ilGen.Emit(OpCodes.Ldloc, enumLoc);
				ilGen.EmitCall(OpCodes.Callvirt, get_Current, new System.Type[0]);

				if (node.IdExpr.Descriptor.IsValueType())
				{
					ilGen.Emit(OpCodes.Unbox_Any, context.GetTypeFromObjSig(node.IdExpr.Descriptor, node));
				}
				else
				{
					ilGen.Emit(OpCodes.Castclass, context.GetTypeFromObjSig(node.IdExpr.Descriptor, node));
				}

				generateAsLeftPost(node.IdExpr);

				node.Body.Accept(this);
				ilGen.Emit(OpCodes.Br, start);
				PopLoopFrame();
				ilGen.MarkLabel(end);
			}
		}

		/// <summary>
		/// The mode applies only while e is visited and is restored in finally, so neither nested
		/// visits nor exceptions leave it changed. A Visit that needs the mode after visiting its
		/// children copies it first, as the oldMode locals do.
		/// </summary>
		private void generateAs(Expr e, ExprGenerateMode mode)
		{
			ExprGenerateMode oldmode = generateMode;
			generateMode = mode;
			try
			{
				e.Accept(this);
			}
			finally
			{
				generateMode = oldmode;
			}
		}

		/// <summary>
		/// atParam is restored in the same way, so only the argument expression itself sees the
		/// flag.
		/// </summary>
		private void generateAs(Expr e, ExprGenerateMode mode, bool AtParam)
		{
			bool oldAtParam = atParam;
			atParam = AtParam;
			try
			{
				generateAs(e, mode);
			}
			finally
			{
				atParam = oldAtParam;
			}
		}

		private void generateAsLeftPre(Expr e)
		{
			generateAs(e, ExprGenerateMode.LeftPre);
		}

		private void generateAsLeftPost(Expr e)
		{
			generateAs(e, ExprGenerateMode.LeftPost);
		}

		private void generateAsRight(Expr e)
		{
			generateAs(e, ExprGenerateMode.Right);
		}

		/// <summary>
		/// These operators map to a single opcode each. Div and IDiv both emit div, whose result is
		/// truncated for integer operands. LT, GT and Equ leave 0 or 1. Lte, Gte and Neq are
		/// derived in Visit(BinarExpr).
		/// </summary>
		private static Dictionary<Expr.BinaryOper, OpCode> initOpcodesMap()
		{
			Dictionary<Expr.BinaryOper, OpCode> OpcodesMap = new Dictionary<Expr.BinaryOper, OpCode>();
			OpcodesMap[Expr.BinaryOper.Plus] = OpCodes.Add;
			OpcodesMap[Expr.BinaryOper.Minus] = OpCodes.Sub;
			OpcodesMap[Expr.BinaryOper.Mul] = OpCodes.Mul;
			OpcodesMap[Expr.BinaryOper.Div] = OpCodes.Div;
			OpcodesMap[Expr.BinaryOper.IMod] = OpCodes.Rem;
			OpcodesMap[Expr.BinaryOper.IDiv] = OpCodes.Div;
			OpcodesMap[Expr.BinaryOper.LT] = OpCodes.Clt;
			OpcodesMap[Expr.BinaryOper.GT] = OpCodes.Cgt;
			OpcodesMap[Expr.BinaryOper.Equ] = OpCodes.Ceq;
			OpcodesMap[Expr.BinaryOper.And] = OpCodes.And;
			OpcodesMap[Expr.BinaryOper.Or] = OpCodes.Or;
			OpcodesMap[Expr.BinaryOper.Xor] = OpCodes.Xor;

			return OpcodesMap;
		}

		/// <summary>
		/// Генерирует унарные выражения.
		/// </summary>
		/// <param name="node">Вершина дерева</param>
		/// <exception cref="ArgumentNullException">Параметр node является <c>null</c>.</exception>
		public override void Visit(UnarExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			generateAsRight(node.Left);
			switch (node.OP)
			{
				case Expr.UnaryOP.Negate:
					ilGen.Emit(OpCodes.Neg);
					break;
				// Not compares the value with 0. For a 0/1 boolean this gives the logical inverse:
				// 1 becomes 0 and 0 becomes 1.
				case Expr.UnaryOP.Not:
					ilGen.Emit(OpCodes.Ldc_I4_0);
					ilGen.Emit(OpCodes.Ceq);
					break;
			}
		}

		/// <summary>
		/// Генерирует бинарные выражения.
		/// </summary>
		/// <param name="node">Вершина дерева</param>
		/// <exception cref="ArgumentNullException">Параметр node является <c>null</c>.</exception>
		public override void Visit(BinarExpr node)
		{
			// The mode is captured before any operand is visited. It is read at the end to decide
			// whether to hand out an address of the result.
			ExprGenerateMode oldMode = generateMode;

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			switch (node.OP)
			{
				case Expr.BinaryOper.Cand:
					{
						// Short-circuit and: if the left value is false, its duplicate stays on
						// the stack as the result and the right operand is never evaluated.
						// Otherwise the duplicate is popped and the right value becomes the
						// result. Example: false and X leaves 0 and skips X.
						Label andfalse = ilGen.DefineLabel();
						generateAsRight(node.Left);
						ilGen.Emit(OpCodes.Dup);
						ilGen.Emit(OpCodes.Brfalse, andfalse);
						ilGen.Emit(OpCodes.Pop);
						generateAsRight(node.Right);
						ilGen.MarkLabel(andfalse);
					}
					break;
				case Expr.BinaryOper.Cor:
					{
						// Short-circuit or: a true left value stays as the result and the right
						// operand is skipped.
						Label orfalse = ilGen.DefineLabel();
						generateAsRight(node.Left);
						ilGen.Emit(OpCodes.Dup);
						ilGen.Emit(OpCodes.Brtrue, orfalse);
						ilGen.Emit(OpCodes.Pop);
						generateAsRight(node.Right);
						ilGen.MarkLabel(orfalse);
					}
					break;
				default:
					generateAsRight(node.Left);
					if (node.OP == Expr.BinaryOper.Is)
					{
						TypeAccessExpr ta = node.Right as TypeAccessExpr;
						TypeDescriptor td = ta.Descriptor;
						// isinst leaves the object or null. Comparing it with null using cgt.un
						// leaves 1 for a non-null result and 0 otherwise.
						ilGen.Emit(OpCodes.Isinst, context.GetTypeFromObjSig(td, node));
						ilGen.Emit(OpCodes.Ldnull);
						ilGen.Emit(OpCodes.Cgt_Un);
					}
					Label truelab = ilGen.DefineLabel();
					Label endlab = ilGen.DefineLabel();
					generateAsRight(node.Right);

					OpCode tmpOpCode;
					if (opcodesMap.TryGetValue(node.OP, out tmpOpCode))
					{
						ilGen.Emit(tmpOpCode);
					}
					else
					{
						switch (node.OP)
						{
						    // a <= b is computed as (a > b) == 0. Example: for 3 <= 5, cgt gives
						    // 0, and ceq with 0 gives 1. Gte and Neq use the same inversion of clt
						    // and ceq.
						    case Expr.BinaryOper.Lte:
								ilGen.Emit(OpCodes.Cgt);
								ilGen.Emit(OpCodes.Ldc_I4_0);
								ilGen.Emit(OpCodes.Ceq);
								return;
							case Expr.BinaryOper.Gte:
								ilGen.Emit(OpCodes.Clt);
								ilGen.Emit(OpCodes.Ldc_I4_0);
								ilGen.Emit(OpCodes.Ceq);
								return;
							case Expr.BinaryOper.Neq:
								ilGen.Emit(OpCodes.Ceq);
								ilGen.Emit(OpCodes.Ldc_I4_0);
								ilGen.Emit(OpCodes.Ceq);
								return;
						}
					}
					// When an address is wanted, the result is stored in the scratch local of its
					// type and that local's address is pushed.
					if (oldMode == ExprGenerateMode.Addr)
					{
						LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
						ilGen.Emit(OpCodes.Stloc, local);
						ilGen.Emit(OpCodes.Ldloca, local);
					}
					break;
			}
		}

		/// <summary>
		/// Ranks up to 3 push each index separately, matching the per-rank overloads of the array
		/// helpers. Higher ranks pack the indices into the int[] local. Example: [a,b,c,d] becomes
		/// new int[4] filled with a, b, c, d and passed as one argument.
		/// </summary>
		public void GenerateArrayIndex(IList<Expr> elist)
		{
			int rank = elist.Count;
			if (rank <= 3)
			{
				foreach (Expr i in elist)
				{
					generateAsRight(i);
				}
			}
			else
			{
				IntLiter region = new IntLiter(rank);
				generateAsRight(region);
				ilGen.Emit(OpCodes.Newarr, TypeManager.IntType);
				ilGen.Emit(OpCodes.Stloc, bigArrayIndex);
				for (int n = 0; n < elist.Count; n++)
				{
					ilGen.Emit(OpCodes.Ldloc, bigArrayIndex);
					IntLiter position = new IntLiter(n);
					generateAsRight(position);
					generateAsRight(elist[n]);
					ilGen.Emit(OpCodes.Stelem_I4);
				}
				ilGen.Emit(OpCodes.Ldloc, bigArrayIndex);
			}
		}

		/// <summary>
		/// Pushes the array, the value and then the indices, and calls the helper set method for
		/// the rank. The value is converted by a box cast to object where one is available.
		/// </summary>
		public void GenerateArraySet(ArrayAccessExpr node, Expr rvalue)
		{
			int rank = node.Index.EList.Count;
			generateAsRight(node.ArrExpr);
			Expr type_rvalue = rvalue;

			if (CastUtil.IsBoxCastAvailable(type_rvalue.Descriptor, TypeDescriptorManager.ObjectType, true))
			{
				type_rvalue = CastUtil.TryGetBoxCast(type_rvalue.Descriptor, TypeDescriptorManager.ObjectType, true, type_rvalue);
			}

			generateAsRight(type_rvalue);

			MethodInfo mi = ArrayUtil.getSetMethod(rank);

			GenerateArrayIndex(node.Index.EList);
			ilGen.Emit(OpCodes.Callvirt, mi);
		}

		/// <summary>
		/// Used for write-back after a call. The value comes from the temp local and is boxed when
		/// its type is a value type.
		/// </summary>
		public void GenerateArraySetForOut(ArrayAccessExpr node, LocalBuilder rvalue)
		{
			int rank = node.Index.EList.Count;
			generateAsRight(node.ArrExpr);
			ilGen.Emit(OpCodes.Ldloc, rvalue);
			if (rvalue.LocalType.IsValueType)
			{
				ilGen.Emit(OpCodes.Box, rvalue.LocalType);
			}
			MethodInfo mi = ArrayUtil.getSetMethod(rank);

			GenerateArrayIndex(node.Index.EList);
			ilGen.Emit(OpCodes.Callvirt, mi);
		}

		/// <summary>
		/// Reads the element through the helper get method for the rank. unbox.any then converts
		/// the result to the element type, and for a reference type it acts as a cast.
		/// </summary>
		public override void Visit(ArrayAccessExpr node)
		{
			int rank = node.Index.EList.Count;
			ExprGenerateMode oldMode = generateMode;
			generateAsRight(node.ArrExpr);
			MethodInfo mi = ArrayUtil.getGetMethod(rank);

			GenerateArrayIndex(node.Index.EList);
			ilGen.Emit(OpCodes.Callvirt, mi);
			ilGen.Emit(OpCodes.Unbox_Any, context.GetTypeFromObjSig(node.Descriptor, node));
			// An array element has no address that can be passed by reference. The value is
			// therefore copied into a temp of its own, its address is passed, and the element is
			// recorded in tempArrExpr so that the enclosing call can write the temp back afterwards.
			if (oldMode == ExprGenerateMode.Addr)
			{
				// idxTmpArray advances in step with the two lists, so entry i of each list belongs
				// to the same element.
				idxTmpArray++;
				ArrayAccessExpr expr = new ArrayAccessExpr(node.ArrExpr, node.Index);
				expr.Descriptor = node.Descriptor;
				tempArrExpr.Add(expr);
				addrArreyVar.Add(ilGen.DeclareLocal(context.GetTypeFromObjSig(node.ArrExpr.Descriptor.ArrayType, node)));
				ilGen.Emit(OpCodes.Stloc, addrArreyVar[idxTmpArray]);
				ilGen.Emit(OpCodes.Ldloca, addrArreyVar[idxTmpArray]);
				// While a field of this element is being assigned, the element and its temp are
				// also kept so that FlushArray can store the copy back.
				if (ArrayFlush)
				{
					FlushArrayExpr = node;
					FlushVaueExpr = new LocalAccessExpr(new LocalDescriptor(addrArreyVar[idxTmpArray]));
				}
			}

		}

		public override void Visit(LocalAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// LeftPre emits nothing for a local, because stloc needs nothing pushed before the
			// value.
			switch (generateMode)
			{
				case ExprGenerateMode.LeftPreNew:
					if ((node.LocalDescriptor.LocalvalVariableInfo.LocalType != null) && (node.LocalDescriptor.LocalvalVariableInfo.LocalType.IsValueType && !node.LocalDescriptor.LocalvalVariableInfo.LocalType.IsPrimitive))
					{
						ilGen.Emit(OpCodes.Ldloca, node.LocalDescriptor.LocalvalVariableInfo);
					}
					break;
				case ExprGenerateMode.Right:
					ilGen.Emit(OpCodes.Ldloc, node.LocalDescriptor.LocalvalVariableInfo);
					break;
				case ExprGenerateMode.LeftPostNew:
					if ((node.LocalDescriptor.LocalvalVariableInfo.LocalType == null)
						|| !(node.LocalDescriptor.LocalvalVariableInfo.LocalType.IsValueType && !node.LocalDescriptor.LocalvalVariableInfo.LocalType.IsPrimitive))
					{
						ilGen.Emit(OpCodes.Stloc, node.LocalDescriptor.LocalvalVariableInfo);
					}
					break;
				case ExprGenerateMode.LeftPost:
					ilGen.Emit(OpCodes.Stloc, node.LocalDescriptor.LocalvalVariableInfo);
					break;
				case ExprGenerateMode.Addr:
					ilGen.Emit(OpCodes.Ldloca, node.LocalDescriptor.LocalvalVariableInfo);
					break;
				default:
					break;
			}
		}

		public override void Visit(IntLiter node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ExprGenerateMode oldMode = generateMode;
			// The 32-bit path reinterprets a uint's bits as an int for ldc.i4, and uses the short
			// opcodes for -1 through 8. Example: uint 4000000000 becomes constVal -294967296 and
			// is followed by conv.u4, because it exceeds int.MaxValue.
			if (node.IsI4())
			{
				uint unsignedConst = 0;
				int constVal = 0;
				if (node.ConstantType.IsClrType(TypeManager.UintType))
				{
					unsignedConst = (uint)Convert.ChangeType(node.ConstantValue, typeof(uint));
					constVal = (int)unsignedConst;
				}
				else
				{
					constVal = (int)Convert.ChangeType(node.ConstantValue, TypeManager.IntType);
				}
				switch (constVal)
				{
					case 0: ilGen.Emit(OpCodes.Ldc_I4_0); break;
					case 1: ilGen.Emit(OpCodes.Ldc_I4_1); break;
					case 2: ilGen.Emit(OpCodes.Ldc_I4_2); break;
					case 3: ilGen.Emit(OpCodes.Ldc_I4_3); break;
					case 4: ilGen.Emit(OpCodes.Ldc_I4_4); break;
					case 5: ilGen.Emit(OpCodes.Ldc_I4_5); break;
					case 6: ilGen.Emit(OpCodes.Ldc_I4_6); break;
					case 7: ilGen.Emit(OpCodes.Ldc_I4_7); break;
					case 8: ilGen.Emit(OpCodes.Ldc_I4_8); break;
					case -1: ilGen.Emit(OpCodes.Ldc_I4_M1); break;
					default: ilGen.Emit(OpCodes.Ldc_I4, constVal); break;
				}
				if (node.ConstantType.IsClrType(TypeManager.UintType))
				{
					if (unsignedConst > int.MaxValue)
						ilGen.Emit(OpCodes.Conv_U4);
				}
				// Narrow integer constants are truncated to their type after loading. Example:
				// byte 200 loads as 200 and conv.u1 keeps it at 200.
				if (node.ConstantType.IsClrType(TypeManager.SByteType))
				{
					ilGen.Emit(OpCodes.Conv_I1);
				}
				if (node.ConstantType.IsClrType(TypeManager.ByteType))
				{
					ilGen.Emit(OpCodes.Conv_U1);
				}
				if (node.ConstantType.IsClrType(TypeManager.ShortType))
				{
					ilGen.Emit(OpCodes.Conv_I2);
				}
				if (node.ConstantType.IsClrType(TypeManager.UshortType))
				{
					ilGen.Emit(OpCodes.Conv_U2);
				}
			}
			else
			{
				// The 64-bit path uses ldc.i8. A ulong above long.MaxValue is loaded with its bits
				// reinterpreted and followed by conv.u8.
				ulong unsignedConst = 0;
				long constVal = 0;
				if (node.ConstantType.IsClrType(TypeManager.UlongType))
				{
					unsignedConst = (ulong)Convert.ChangeType(node.ConstantValue, TypeManager.UlongType);
					constVal = (long)unsignedConst;
				}
				else
				{
					constVal = (long)Convert.ChangeType(node.ConstantValue, TypeManager.LongType);
				}
				ilGen.Emit(OpCodes.Ldc_I8, constVal);
				if (node.ConstantType.IsClrType(TypeManager.UlongType))
				{
					if (unsignedConst > long.MaxValue)
						ilGen.Emit(OpCodes.Conv_U8);
				}
			}
			// Constants have no storage, so an address request stores the value in the scratch
			// local of its type and pushes that local's address. The other literal visitors below
			// do the same.
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(StringLiter node)
		{
			// A null node returns silently here rather than throwing.
			if (node == null)
			{
				return;
			}
			ExprGenerateMode oldMode = generateMode;
			ilGen.Emit(OpCodes.Ldstr, (string)node.ConstantValue);
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(BoolLiter node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ExprGenerateMode oldMode = generateMode;
			ilGen.Emit((bool)node.ConstantValue ? OpCodes.Ldc_I4_1 : OpCodes.Ldc_I4_0);
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(DoubleLiter node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ExprGenerateMode oldMode = generateMode;
			if (node.ConstantType.IsClrType(TypeManager.FloatType))
			{
				ilGen.Emit(OpCodes.Ldc_R4, (float)node.ConstantValue);
			}
			else
			{
				ilGen.Emit(OpCodes.Ldc_R8, (double)node.ConstantValue);
			}
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(DecimalLiter node)
		{
			if (node == null)
			{
				return;
			}
			ExprGenerateMode oldMode = generateMode;
			// decimal.GetBits returns the low, middle and high 32 bits plus a flags word whose
			// bits 16 and up hold the scale. These feed the constructor decimal(int lo, int mid,
			// int hi, bool isNegative, byte scale). Example: 1.5m gives lo 15, mid 0, hi 0, sign
			// false, scale 1.
			int[] bits = Decimal.GetBits((decimal)node.ConstantValue);
			ConstructorInfo decCons = TypeManager.DecimalType.GetConstructor(new System.Type[] { TypeManager.IntType, TypeManager.IntType, TypeManager.IntType, TypeManager.BoolType, TypeManager.ByteType });
			ilGen.Emit(OpCodes.Ldc_I4, bits[0]);
			ilGen.Emit(OpCodes.Ldc_I4, bits[1]);
			ilGen.Emit(OpCodes.Ldc_I4, bits[2]);
			if ((decimal)node.ConstantValue >= new decimal(0))
			{
				ilGen.Emit(OpCodes.Ldc_I4_0);
			}
			else
			{
				ilGen.Emit(OpCodes.Ldc_I4_1);
			}
			ilGen.Emit(OpCodes.Ldc_I4, (bits[3] >> 16) & 0x3f);
			ilGen.Emit(OpCodes.Newobj, decCons);
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(CharLiter node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ExprGenerateMode oldMode = generateMode;
			// A char is loaded as its int code.
			ilGen.Emit(OpCodes.Ldc_I4, (int)(char)node.ConstantValue);
			if (oldMode == ExprGenerateMode.Addr)
			{
				LocalBuilder local = GetTmpVar(context.GetTypeFromObjSig(node.Descriptor, node));
				ilGen.Emit(OpCodes.Stloc, local);
				ilGen.Emit(OpCodes.Ldloca, local);
			}
		}

		public override void Visit(ConstAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// A named constant is replaced by its value expression. Modes other than Right and
			// Addr emit nothing.
			switch (generateMode)
			{
				case ExprGenerateMode.Right:
					generateAsRight(node.ConstDescriptor.ForeLocal.ConstValue);
					break;
				case ExprGenerateMode.Addr:
					generateAs(node.ConstDescriptor.ForeLocal.ConstValue, ExprGenerateMode.Addr);
					break;
			}
		}

		public override void Visit(FieldAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			ExprGenerateMode leftExprMode = ExprGenerateMode.Right;

			// A value-type receiver is accessed through its address, so field reads and writes act
			// on the receiver itself rather than on a copy.
			if (node.Left.Descriptor != null && node.Left.Descriptor.IsValueType())
			{
				leftExprMode = ExprGenerateMode.Addr;
			}

			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			switch (generateMode)
			{
				case ExprGenerateMode.LeftPre:
					// When the receiver is an array element accessed by address, ArrayFlush makes
					// the element's temp copy available for the write-back after the store.
					if ((node.Left is ArrayAccessExpr) && (leftExprMode == ExprGenerateMode.Addr))
					{
						ArrayFlush = true;
					}
					// The receiver is emitted with fresh write-back lists.
					addrArreyVar = new List<LocalBuilder>();
					tempArrExpr = new List<ArrayAccessExpr>();
					idxTmpArray = -1;

					generateAs(node.Left, leftExprMode);
					break;
				case ExprGenerateMode.Right:

					// Enum members are emitted as their constant expression.
					if (node.FieldDescriptor.IsEnumLiteral())
					{
						generateAsRight(node.FieldDescriptor.EnumMember.ConstExpr);
					}
					else if (node.FieldDescriptor.IsSystem && node.FieldDescriptor.ClrField.IsLiteral)
					{
						// The value of a CLR literal field is read by reflection and emitted as an
						// int constant.
						object o = node.FieldDescriptor.ClrField.GetValue(null);
						object o1 = Convert.ChangeType(o, TypeManager.IntType);
						IntLiter i = new IntLiter(o1);
						generateAsRight(i);
					}
					else
					{
						// The receiver gets write-back lists of its own, so those of an enclosing
						// call, with the array elements it passed by reference, are kept.
						List<LocalBuilder> oldAddrArreyVar = addrArreyVar;
						List<ArrayAccessExpr> oldTempArrExpr = tempArrExpr;
						int oldIdxTmpArray = idxTmpArray;
						addrArreyVar = new List<LocalBuilder>();
						tempArrExpr = new List<ArrayAccessExpr>();
						idxTmpArray = -1;
						generateAs(node.Left, leftExprMode);
						addrArreyVar = oldAddrArreyVar;
						tempArrExpr = oldTempArrExpr;
						idxTmpArray = oldIdxTmpArray;
						if ((node.FieldDescriptor.Attributes & Modifers.Volatile) == Modifers.Volatile)
						{
							ilGen.Emit(OpCodes.Volatile);
						}
						ilGen.Emit(OpCodes.Ldfld, node.FieldDescriptor.FieldInfo);
					}
					break;
				case ExprGenerateMode.LeftPost:
					if ((node.FieldDescriptor.Attributes & Modifers.Volatile) == Modifers.Volatile)
					{
						ilGen.Emit(OpCodes.Volatile);
					}
					// The receiver pushed in LeftPre and the value are on the stack, so stfld
					// completes the store.
					ilGen.Emit(OpCodes.Stfld, node.FieldDescriptor.FieldInfo);
					break;
				case ExprGenerateMode.Addr:
					generateAs(node.Left, leftExprMode);
					// ldflda gives the address of the field inside the receiver, which is itself
					// pushed as a value or as an address.
					ilGen.Emit(OpCodes.Ldflda, node.FieldDescriptor.FieldInfo);
					break;
			}
		}

		public override void Visit(StaticFieldAccessExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			switch (generateMode)
			{
				case ExprGenerateMode.Right:
					if (node.FieldDescriptor.IsEnumLiteral())
					{
						generateAsRight(node.FieldDescriptor.EnumMember.ConstExpr);
					}
					else if (node.FieldDescriptor.IsSystem && node.FieldDescriptor.ClrField.IsLiteral)
					{
						// Constant fields of CLR types are inlined by the runtime type of their
						// value: floating-point numbers, ints, bools, enums converted to int, the
						// other integer types, chars and strings become literals.
						object val = node.FieldDescriptor.ClrField.GetValue(null);
						LiteralExpr expr = null;
						System.Type t = val.GetType();

						if (t == TypeManager.DoubleType || t == TypeManager.FloatType)
						{
							expr = new DoubleLiter(val);
						}
						else if (t == TypeManager.Int32Type)
						{
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.BoolType)
						{
							expr = new BoolLiter((bool)val);
						}
						else if (t.IsEnum)
						{
							val = Convert.ChangeType(val, TypeManager.IntType);
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.Int64Type)
						{
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.ShortType)
						{
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.ByteType)
						{
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.UshortType || t == TypeManager.UintType || t == TypeManager.SByteType || t == TypeManager.UlongType)
						{
							expr = new IntLiter(val);
						}
						else if (t == TypeManager.CharType)
						{
							expr = new CharLiter((char)val);
						}
						else if (t == TypeManager.StringType)
						{
							expr = new StringLiter((string)val);
						}
						generateAsRight(expr);
					}
					else
					{
						ilGen.Emit(OpCodes.Ldsfld, node.FieldDescriptor.FieldInfo);
					}
					break;
				case ExprGenerateMode.LeftPost:
					// A static store needs nothing pushed before the value, so LeftPre emits
					// nothing and only stsfld is emitted here.
					ilGen.Emit(OpCodes.Stsfld, node.FieldDescriptor.FieldInfo);
					break;
				case ExprGenerateMode.Addr:
					// A CLR constant has no storage, so its value is put in a temp whose address
					// is taken.
					if (node.FieldDescriptor.IsSystem && node.FieldDescriptor.ClrField.IsLiteral)
					{
						generateAsRight(node);
						LocalBuilder local = GetTmpVar(node.FieldDescriptor.ClrField.FieldType);
						ilGen.Emit(OpCodes.Stloc, local);
						ilGen.Emit(OpCodes.Ldloca, local);
						break;
					}
					ilGen.Emit(OpCodes.Ldsflda, node.FieldDescriptor.FieldInfo);
					break;
			}
		}

		public override void Visit(MethodPtrExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}
			// A non-virtual target uses ldftn. For a struct method, the struct at the pushed
			// address is copied and boxed so that the delegate has an object as its target.
			if (!node.Method.IsVirtual())
			{
				if (node.Method.DeclaringType.IsStruct)
				{
					System.Type type = node.Method.DeclaringType.ForeType.TypeOrTB;
					ilGen.Emit(OpCodes.Ldobj, type);
					ilGen.Emit(OpCodes.Box, type);
				}
				ilGen.Emit(OpCodes.Ldftn, node.Method.MethodInfo);
			}
			else
			{
				// A virtual target duplicates the object: ldvirtftn consumes one copy to find the
				// override, and the other copy stays as the delegate's target.
				ilGen.Emit(OpCodes.Dup);
				ilGen.Emit(OpCodes.Ldvirtftn, node.Method.MethodInfo);
			}
		}

		public override void Visit(TernarExpr node)
		{
			if (node == null)
			{
				throw new ArgumentNullException("node");
			}

			// A false condition jumps to the else operand. Each branch runs its own pre-statement
			// and then pushes its value, so exactly one value is left at the join.
			generateAsRight(node.BoolOper);

			Label trueLabel = ilGen.DefineLabel();
			ilGen.Emit(OpCodes.Brfalse, trueLabel);
			node.PreThenStatement.Accept(this);
			generateAsRight(node.ThenOper);
			Label falseLabel = ilGen.DefineLabel();
			ilGen.Emit(OpCodes.Br, falseLabel);
			ilGen.MarkLabel(trueLabel);
			node.PreElseStatement.Accept(this);
			generateAsRight(node.ElseOper);
			ilGen.MarkLabel(falseLabel);
		}
	}
}
