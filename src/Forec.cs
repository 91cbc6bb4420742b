/*
 * Parses the command-line options, then either prints the option descriptions for help or compiles
 * with a configuration loaded from them and prints the messages to the console; the exit code
 * tells how it went.
 */
using System;
using Dorlalix.Fore.Message;
using Dorlalix.Fore.Util;

namespace Dorlalix.Fore
{
	/// <summary>
	/// The command-line start: forec [options] source files.
	/// </summary>
	public static class Forec
	{
		public static int Main(string[] args)
		{
			try
			{
				Options options = new Options();
				options.LoadFromArgs(args);
				if (options.ReadBoolOption("help"))
				{
					foreach (String line in Options.Describe())
						Console.WriteLine(line);
					return 0;
				}
				CompilationInfo info = new CompilationInfo(0);
				info.CompilationConfig.LoadFromOptions(options);
				CompilationResult result = new ForeCompiler(info).Compile();
				result.MessageBunch.HandleMessages(new ConsoleOutputVisitor());
				// Exit code 1 comes only from a BuildWithErrors result; any other result type
				// returns 0.
				return result.ResultType == ResultType.BuildWithErrors ? 1 : 0;
			}
			catch (OptionException e)
			{
				Console.WriteLine("forec: wrong option: " + e.Message);
				return 2;
			}
			catch (ArgumentException e)
			{
				Console.WriteLine("forec: " + e.Message);
				return 2;
			}
		}
	}
}
