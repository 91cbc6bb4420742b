/*
 * Holds a name token's current text, the text it was first read as, and its source range. Text can
 * change later while OriginalValue keeps the earlier spelling.
 */
namespace Dorlalix.Fore.Ast
{
	public class Identifier
	{
		string text;
		string originalValue;
		FileRange filerange;

		public Identifier(string text, FileRange location)
		{
			this.text = text;
			// With the two-argument constructor both values start equal; for example, "Foo" gives
			// Text and OriginalValue "Foo".
			this.originalValue = text;
			this.filerange = location;
		}

		public Identifier(string text, string originalValue, FileRange location)
		{
			this.text = text;
			this.originalValue = originalValue;
			this.filerange = location;
		}

		public string Text
		{
			get { return this.text; }
			set { this.text = value; }
		}

		public FileRange Location
		{
			// Location has no setter, so the range is fixed by the constructor.
			get { return this.filerange; }
		}

		public string OriginalValue
		{
			get { return this.originalValue; }
			set { this.originalValue = value; }
		}

		public override string ToString()
		{
			// Returns the current Text, not OriginalValue.
			return this.text;
		}
	}
}
