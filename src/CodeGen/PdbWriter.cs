/*
 * Holds symbol-writer state for debug info: a list of document writers, the current document
 * index, and method open and close calls, which do nothing unless Debug is set.
 */
using System.Collections.Generic;
using System.Diagnostics.SymbolStore;
using System.Reflection.Emit;

namespace Dorlalix.Fore.CodeGen
{
	public class PdbWriter
	{
		private bool debug = false;
		private ISymbolWriter symbolWriter;
		private int currentDocNum;
		
		public bool Debug 
		{
			get { return this.debug; }
			set { this.debug = value; }
		}
		
		public ISymbolWriter SymbolWriter
		{
			get { return this.symbolWriter; }
			set { this.symbolWriter = value; }
		}
		
		IList<ISymbolDocumentWriter> docs = new List<ISymbolDocumentWriter>();
		public IList<ISymbolDocumentWriter> Docs
		{ get { return docs; } }
		
		public void SwitchDoc(int i)
		{
			if (debug) 
				this.currentDocNum = i;
		}
		
		/// <summary>
		/// The index stays 0 until SwitchDoc runs with Debug on, so Docs must hold at least one
		/// writer or this throws.
		/// </summary>
		public ISymbolDocumentWriter CurrentDoc
		{
			get { return docs[this.currentDocNum]; }
		}
		
		internal void EnterMethod(MethodToken mt)
		{
			if (debug)
			{
				SymbolToken st = new SymbolToken(mt.Token);
				this.symbolWriter.OpenMethod(st); 
			}
		}

		internal void LeaveMethod()
		{
			if (debug) 
				this.symbolWriter.CloseMethod(); 
		}

	}
}
