/*
 * Presents an already open stream as a named resource, returning that same stream from Reader.
 */
using System;
using System.IO;

namespace Dorlalix.Fore.Lexer
{

	public class ReaderResoureStream : AbstractResourceStream
	{
		private Stream stream;
		public override Stream Reader
		{
			get {return stream;}
		}
		
		public ReaderResoureStream(String name, Stream stream) : base(name)
		{
			this.stream = stream;
		}
	}
}
