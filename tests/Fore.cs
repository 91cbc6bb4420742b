using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Dorlalix.Fore.Tests
{
    /// <summary>
    /// Compiles Fore source with forec.exe in a folder of its own and runs what it made, under Mono.
    /// </summary>
    public class Fore
    {
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "foretest-" + Guid.NewGuid().ToString("N"));

        /// <summary>The locale (LC_ALL) that the compiler and the program run under, if set.</summary>
        public string Locale;

        public Fore()
        {
            Directory.CreateDirectory(Dir);
        }

        public static Fore With(string fileName, string source)
        {
            var fore = new Fore();
            File.WriteAllText(Path.Combine(fore.Dir, fileName), source);
            return fore;
        }

        /// <summary>Runs forec.exe with these arguments; returns its exit code and output.</summary>
        public (int Code, string Output) Compile(params string[] args)
        {
            string forec = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "forec.exe");
            return Start(forec, args);
        }

        /// <summary>Runs a program compiled here; returns its exit code and output.</summary>
        public (int Code, string Output) Run(string exe, params string[] args)
        {
            return Start(Path.Combine(Dir, exe), args);
        }

        /// <summary>Compiles the source into prog.exe, expects no error, and returns what it prints.</summary>
        public static string CompileAndRun(string source)
        {
            var fore = With("prog.fore", source);
            var compiled = fore.Compile("/out:prog.exe", "prog.fore");
            Assert.True(compiled.Code == 0, compiled.Output);
            var run = fore.Run("prog.exe");
            Assert.True(run.Code == 0, run.Output);
            return run.Output;
        }

        /// <summary>Compiles the source up to the semantic phase and returns its message lines.</summary>
        public static string[] Check(string source)
        {
            var result = With("check.fore", source).Compile("/stop:semantic", "check.fore");
            return result.Output.Trim().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>A program in namespace Demo: types, then class P with members and Main.</summary>
        public static string Program(string types, string members, string vars, string body)
        {
            return "Namespace Demo\nImports System;\n" + types + "\nClass P\n" + members
                + "\n    Public Shared Sub Main();\n    Var\n" + vars + "\n    Begin\n" + body
                + "\n    End Sub Main;\nEnd Class P;\nEnd Namespace Demo;\n";
        }

        private (int, string) Start(string exe, string[] args)
        {
            var info = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + string.Join(" ", args))
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            if (Locale != null)
                info.EnvironmentVariables["LC_ALL"] = Locale;
            using (var process = Process.Start(info))
            {
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return (process.ExitCode, output.Replace("\r\n", "\n"));
            }
        }
    }
}
