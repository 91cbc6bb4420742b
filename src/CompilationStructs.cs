/*
 * Holds the plain data the compiler passes around: a source span made of a file name and two
 * line:column positions, and a result bundle with the program tree, its messages and an outcome
 * kind. FileRange marks an empty span with a private flag. Only Empty() sets that flag, so any
 * other range prints as file(begin--end).
 */
using System;
using System.Globalization;
using Dorlalix.Fore.Util;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.Ast;

namespace Dorlalix.Fore
{
/// <summary>
/// Выделенный фрагмент в исходном файле
/// </summary>
	public struct FileRange
	{
/// <summary>
/// Имя файла
/// </summary>
		private string fileName;
		private FileLocation begin;
		private FileLocation end;		
		
		/// <summary>
		/// Only Empty() sets this to true; a default FileRange keeps it false and prints as
		/// "(0:0--0:0)", because the null file name concatenates as nothing.
		/// </summary>
		private readonly bool empty;
		private FileRange(bool empty)
		{
			this.empty = empty;
			
			begin = new FileLocation();
			end = new FileLocation();
			fileName = "";
		}
		
		public static FileRange Empty()
		{
			return new FileRange(true);
		}

		public FileLocation End
		{
			get { return end; }
			set { end = value; }
		}
		
		public FileLocation Begin
		{
			get { return begin; }
			set { begin = value; }
		}
		
		public string FileName
		{
			get {return fileName;}
			set {fileName = value;}
		}
		
		public FileRange(string fileName, FileLocation begin, FileLocation end)
		{
			this.fileName = fileName;	
			empty = false;
			
			this.begin = begin;
			this.end = end;
		}

		public override string ToString()
		{
			if (empty)
				return "(---)";
			else
				return fileName+"("+begin.ToString()+"--"+end.ToString()+")";
		}

		/// <summary>
		/// A range counts as defined by its file name alone, so both an Empty() range with name ""
		/// and a default one with null are undefined, whatever their positions hold.
		/// </summary>
		internal bool IsDefined()
		{
			return !String.IsNullOrEmpty(fileName);
		}
	}

/// <summary>
/// Положение в файле (номер строки, номер позиции в строке
/// </summary>
	public struct FileLocation
	{
		private int line;
		private int col;
		
		public int Line
		{
			get { return line; }
			set { line = value; }
		}
		
		public int Col
		{
			get { return col; }
			set { col = value; }
		}
		
		public override string ToString()
		{
			return line.ToString(CultureInfo.InvariantCulture) + ":" +
				col.ToString(CultureInfo.InvariantCulture);
		}
	}

	public class CompilationResult
	{
		private ResultType resultType;
		
		private Ast.Program programAst;
		
		public Ast.Program ProgramAst
		{
			get {return programAst;}
			set {programAst = value;}
		}
		
		/// <summary>
		/// Starts non-null so callers can add messages without creating a bunch first.
		/// </summary>
		private MessageBunch messageBunch = new	
			MessageBunch();
		
		public MessageBunch MessageBunch
		{
			get {return messageBunch;}
			set {messageBunch = value;}
		}
		
		public ResultType ResultType
		{
			get {return resultType;}
			set {resultType = value;}
		}
	}
}
