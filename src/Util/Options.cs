/*
 * Parses compiler command-line options into typed tables and collects the source files to compile.
 * A static table, built once, declares each option's kind and default and fills the alias map as
 * it goes; each Options instance starts from those defaults. LoadFromArgs reads @ response files,
 * applies option arguments through a regex, and treats the arguments after the last option as file
 * patterns expanded against the file system. Each reader throws OptionNotFoundException for names
 * missing from its kind's table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Text.RegularExpressions;

namespace Dorlalix.Fore.Util
{
	/// <summary>
	/// Base of the option errors below, so callers can catch OptionException for any of them.
	/// </summary>
	[Serializable]
	public class OptionException : Exception
	{
		public OptionException()
		{
		}

		public OptionException(string message) : base(message)
		{
		}

		public OptionException(string message, Exception inner) : base(message, inner)
		{
		}

		protected OptionException(System.Runtime.Serialization.SerializationInfo info,
		                          System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class OptionWrongFormatException : OptionException
	{
		public OptionWrongFormatException()
		{
		}

		public OptionWrongFormatException(string message) : base(message)
		{
		}

		public OptionWrongFormatException(string message, Exception inner) : base(message, inner)
		{
		}

		protected OptionWrongFormatException(System.Runtime.Serialization.SerializationInfo info,
		                                     System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class OptionNotFoundException : OptionException
	{
		public OptionNotFoundException()
		{
		}

		public OptionNotFoundException(string message) : base(message)
		{
		}

		public OptionNotFoundException(string message, Exception inner) : base(message, inner)
		{
		}

		protected OptionNotFoundException(System.Runtime.Serialization.SerializationInfo info,
		                                  System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	[Serializable]
	public class InvalidArgumentException : OptionException
	{
		public InvalidArgumentException()
		{
		}

		public InvalidArgumentException(string message) : base(message)
		{
		}

		public InvalidArgumentException(string message, Exception inner) : base(message, inner)
		{
		}

		protected InvalidArgumentException(System.Runtime.Serialization.SerializationInfo info,
		                                   System.Runtime.Serialization.StreamingContext context) : base(info, context)
		{
		}
	}

	public class Options
	{
		/// <summary>
		/// Must stay declared before optDesc: static initializers run in text order, and
		/// InitOptDesc writes into this map.
		/// </summary>
		private static Dictionary<String, String> optAliases
			= new Dictionary<String, String>();
		private static Dictionary<String, OptionDescription> optDesc
			= InitOptDesc();

		/// <summary>
		/// Each default's runtime type must match what the Read methods cast to: string for string
		/// options and bool for flags. List options carry null and start empty. Aliases map short
		/// names to the full names used as keys.
		/// </summary>
		private static Dictionary<String, OptionDescription> InitOptDesc()
		{
			var tmp = new Dictionary<String, OptionDescription>();

			tmp.Add("target", new OptionDescription(
			                  	OptionDescription.Type.StringOption, "exe"));
			optAliases["t"] = "target";

			tmp.Add("entrypoint", new OptionDescription(
			                  	OptionDescription.Type.StringOption, ""));

			tmp.Add("reference", new OptionDescription(
			                  	OptionDescription.Type.StringListOption, null));
			optAliases["r"] = "reference";
			optAliases["ref"] = "reference";

			tmp.Add("codepage", new OptionDescription(
			                  	OptionDescription.Type.StringOption, "utf-8"));

			tmp.Add("stop", new OptionDescription(
			                  	OptionDescription.Type.StringOption, "codegen"));

			tmp.Add("test", new OptionDescription(
			                  	OptionDescription.Type.StringOption, "codegen"));

			tmp.Add("test_lexer", new OptionDescription(
			                  	OptionDescription.Type.BoolOption, false));
			tmp.Add("test_parser", new OptionDescription(
			                  	OptionDescription.Type.BoolOption, false));

			tmp.Add("debug", new OptionDescription(
			                  	OptionDescription.Type.BoolOption, false));

			tmp.Add("outfile", new OptionDescription(
			                  	OptionDescription.Type.StringOption, "1.exe"));
			optAliases["out"] = "outfile";

			tmp.Add("pdb", new OptionDescription(
			                  	OptionDescription.Type.StringOption, ""));

			tmp.Add("help", new OptionDescription(
			        	OptionDescription.Type.BoolOption, false));
			optAliases["?"] = "help";
			
			tmp.Add("main", new OptionDescription(
			                  	OptionDescription.Type.StringOption, ""));
			
			tmp.Add("recurce", new OptionDescription(
			                  	OptionDescription.Type.StringListOption, null));
			
			tmp.Add("resource", new OptionDescription(
			                  	OptionDescription.Type.StringListOption, null));
			
			tmp.Add("nowarn", new OptionDescription(
			                  	OptionDescription.Type.StringListOption, null));
			tmp.Add("warn", new OptionDescription(
			                  	OptionDescription.Type.StringListOption, null));
			tmp.Add("noconfig", new OptionDescription(
			                  	 OptionDescription.Type.BoolOption, false));
			tmp.Add("warnaserror", new OptionDescription(OptionDescription.Type.BoolOption, false));
			return tmp;
		}

		/// <summary>
		/// One line for each declared option: its name, its short names and its default.
		/// </summary>
		public static IEnumerable<String> Describe()
		{
			// Aliases are found by scanning the whole alias map for entries that point at this
			// option, giving for example "/reference, /r, /ref".
			foreach (var pair in optDesc)
			{
				String line = "/" + pair.Key;
				foreach (var alias in optAliases)
					if (alias.Value == pair.Key)
						line += ", /" + alias.Key;
				// Flags show their bool default; other kinds show their string default, and null,
				// as with list options, prints as none.
				yield return line + "  (" + pair.Value.ReadType() + ", default: " + (pair.Value.ReadType() == OptionDescription.Type.BoolOption ? pair.Value.ReadDefBool().ToString() : pair.Value.ReadDefString() ?? "none") + ")";
			}
		}

		private Dictionary<String, String> optStrings
			= new Dictionary<String, String>();
		private Dictionary<String, int> optInts
			= new Dictionary<String, int>();
		private Dictionary<String, bool> optBools
			= new Dictionary<String, bool>();
		private Dictionary<String, List<String>> optStringLists
			= new Dictionary<String, List<String>>();

		private List<String> sourceFiles
			= new List<String>();

		/// <summary>
		/// A culture with an empty name is the invariant culture, so bool and int text parses the
		/// same on every machine.
		/// </summary>
		private static CultureInfo cultureInfo = new CultureInfo("");

		/// <summary>
		/// Copies each default into the table of its kind, so every declared option can be read
		/// before any argument is applied; list options get a fresh empty list per instance.
		/// </summary>
		public Options()
		{
			foreach (var pair in optDesc)
				switch (pair.Value.ReadType())
				{
					case OptionDescription.Type.BoolOption:
						optBools[pair.Key] = pair.Value.ReadDefBool();
						break;
					case OptionDescription.Type.IntOption:
						optInts[pair.Key] = pair.Value.ReadDefInt();
						break;
					case OptionDescription.Type.StringOption:
						optStrings[pair.Key] = pair.Value.ReadDefString();
						break;
					case OptionDescription.Type.StringListOption:
						optStringLists[pair.Key] = new List<String>();
						break;
				}
		}

		/// <summary>
		/// An alias is resolved first, then the name must match a declared option exactly,
		/// including case. Lists append and strings overwrite. A flag with no value turns on:
		/// /debug sets true, while /debug:false sets false. Text that Convert cannot parse raises
		/// OptionWrongFormatException, and an unknown name raises OptionNotFoundException.
		/// </summary>
		public void AddOption(String name, String value)
		{
			OptionDescription desc;
			String lname;
			if (optAliases.TryGetValue(name, out lname))
				name = lname;
			if (optDesc.TryGetValue(name, out desc))
			{
				switch (desc.ReadType())
				{
					case OptionDescription.Type.StringListOption:
						optStringLists[name].Add(value);
						break;
					case OptionDescription.Type.BoolOption:
						try
						{
							if (value.Length == 0)
								optBools[name] = true;
							else
								optBools[name] = Convert.ToBoolean(value, cultureInfo);
						}
						catch (FormatException)
						{
							throw new OptionWrongFormatException();
						}
						break;
					case OptionDescription.Type.IntOption:
						try
						{
							optInts[name] = Convert.ToInt32(value, cultureInfo);
						}
						catch (FormatException)
						{
							throw new OptionWrongFormatException();
						}
						break;
					case OptionDescription.Type.StringOption:
						optStrings[name] = value;
						break;
				}
				return;
			}
			else
				throw new OptionNotFoundException();
		}

		private bool TryAddOption(String optionString)
		{
			// Accepts / or - followed by a word or ?, with an optional :value of word characters,
			// whitespace, slashes, dots, colons and dashes. For example, "/out:bin\app.exe" gives
			// name out and value bin\app.exe, while "/debug" leaves group 2 empty. Anything else
			// returns false without applying an option.
			var regex = new Regex(@"^[/-](\w+|\?)(?:\:([\\\/\.\:\-\w\s.]+))?$");	// Parentheses are important!
			var match = regex.Match(optionString);
			if (match.Success)
			{
				AddOption(match.Groups[1].Value, match.Groups[2].Value);	// 1 is first parentheses
				return true;
			}
			return false;
		}

		/// <summary>
		/// Reads one option per line, ignoring lines that are not options. An IOException while
		/// opening or reading is swallowed, so a missing file is skipped and any options already
		/// applied are kept.
		/// </summary>
		public void LoadFromFile(String fileName)
		{
			if (String.IsNullOrEmpty(fileName))
				return;
			try
			{
				using (StreamReader sreader = new StreamReader(fileName))
				{
					String line;
					while ((line = sreader.ReadLine()) != null)
						TryAddOption(line);
				}
			}
			catch (IOException)
			{
			}
		}

		/// <summary>
		/// Expands a path whose file part may hold wildcards against its directory, using the
		/// current directory when none is given; src\*.fore, for example, adds every match in src.
		/// </summary>
		public void TryAddSourceFile(String fileName) {
			try {
				String dir = Path.GetDirectoryName(fileName);
				if (dir.Length == 0)
					dir = ".";
				String pattern = Path.GetFileName(fileName);
				String [] files = Directory.GetFiles(dir, pattern);
				if (files != null) {
					for (int i = 0; i < files.Length; i++) {
						sourceFiles.Add(files[i]);
					}
					// A name that matches no file is kept, so that opening it reports the file.
					if (files.Length == 0)
						sourceFiles.Add(fileName);
				}
			} catch (ArgumentException) {
				// Bad path characters, a missing drive and a missing directory all surface as
				// InvalidArgumentException, so callers catch a single option error type.
				throw new InvalidArgumentException();
			} catch (DriveNotFoundException) {
				throw new InvalidArgumentException();
			} catch (DirectoryNotFoundException) {
				throw new InvalidArgumentException();
			}
		}
		
		public void LoadFromArgs(String[] arstArgs)
		{
			int sfi = 0;
			for (int i = 0; i < arstArgs.Length; i++)
			{
				if (arstArgs[i][0] == '@')
				{
					LoadFromFile(arstArgs[i].Substring(1));
				}
				else
					if (TryAddOption(arstArgs[i]))
					sfi = i + 1;
			}
			for(int i = sfi; i < arstArgs.Length; i++)
			  TryAddSourceFile(arstArgs[i]);
		}

		/// <summary>
		/// Returns the live list itself, so changes made by the caller show up here.
		/// </summary>
		public IList<String> ReadSourceFiles()
		{
			return sourceFiles;
		}

		/// <summary>
		/// Each reader looks only in the table of its kind, so reading a flag as a string option
		/// throws OptionNotFoundException even though the name is declared.
		/// </summary>
		public IList<String> ReadStringListOption(String name)
		{
			List<String> value;
			if (optStringLists.TryGetValue(name, out value))
				return value;
			else
				throw new OptionNotFoundException();
		}

		public String ReadStringOption(String name)
		{
			String value;
			if (optStrings.TryGetValue(name, out value))
				return value;
			else
				throw new OptionNotFoundException();
		}

		public int ReadIntOption(String name)
		{
			int value;
			if (optInts.TryGetValue(name, out value))
				return value;
			else
				throw new OptionNotFoundException();
		}

		public bool ReadBoolOption(String name)
		{
			bool value;
			if (optBools.TryGetValue(name, out value))
				return value;
			else
				throw new OptionNotFoundException();
		}

		/// <summary>
		/// One option's kind plus its boxed default; the Read methods cast it back, which throws
		/// InvalidCastException if the default's type does not fit the call.
		/// </summary>
		private class OptionDescription
		{
			public enum Type
			{
				StringOption,
				IntOption,
				BoolOption,
				StringListOption
			}

			private Type type;
			private object defValue;

			public String ReadDefString()
			{
				return (String)defValue;
			}

			public int ReadDefInt()
			{
				return (int)defValue;
			}

			public bool ReadDefBool()
			{
				return (bool)defValue;
			}

			public Type ReadType()
			{
				return type;
			}

			public OptionDescription(Type type, object defValue)
				{
				this.type = type;
				this.defValue = defValue;
			}

		}
	}
}
