/*
 * Checks forec's command-line options by compiling small programs in a temp folder and looking at
 * exit codes, produced files and printed output.
 */
using System.IO;
using Xunit;

namespace Dorlalix.Fore.Tests
{
    public class OptionTests
    {
        [Fact]
        public void EntryPointChoosesBetweenTwoMains()
        {
            var fore = Fore.With("two.fore", @"Namespace Demo
Imports System;
Class A
    Public Shared Sub Main();
    Begin
        Console.WriteLine(""A"");
    End Sub Main;
End Class A;
Class B
    Public Shared Sub Main();
    Begin
        Console.WriteLine(""B"");
    End Sub Main;
End Class B;
End Namespace Demo;
");
            // With two Main methods and no /entrypoint the compile exits with 1; the lower-case
            // demo.b still picks class B in Demo.
            Assert.Equal(1, fore.Compile("/out:two.exe", "two.fore").Code);
            Assert.Equal(0, fore.Compile("/entrypoint:demo.b", "/out:two.exe", "two.fore").Code);
            Assert.Equal("B\n", fore.Run("two.exe").Output);
        }

        [Fact]
        public void QuestionMarkShowsTheHelp()
        {
            var fore = new Fore();
            var help = fore.Compile("/?");
            Assert.Equal(0, help.Code);
            Assert.Contains("/entrypoint", help.Output);
            Assert.Equal(fore.Compile("/help").Output, help.Output);
            // Showing help must not also write a 1.exe into the folder.
            Assert.False(File.Exists(Path.Combine(fore.Dir, "1.exe")));
        }

        [Fact]
        public void AMissingSourceFileStopsTheCompile()
        {
            var missing = new Fore().Compile("/out:none.exe", "missing.fore");
            // A missing source file gives exit code 2 and a message naming it.
            Assert.Equal(2, missing.Code);
            Assert.Contains("missing.fore", missing.Output);
        }

        [Fact]
        public void AVersionedOutputNameLeavesFilesOfOtherNames()
        {
            var fore = Fore.With("prog.fore", Fore.Program("", "", "i: Integer;", "        Console.WriteLine(\"v\");"));
            Assert.Equal(0, fore.Compile("/out:v2.exe", "prog.fore").Code);
            // The output is named v2.exe, unlike the source, and the source file stays in place.
            Assert.True(File.Exists(Path.Combine(fore.Dir, "prog.fore")));
            Assert.Equal("v\n", fore.Run("v2.exe").Output);
        }

        [Fact]
        public void DebugWritesTheSymbolFileSoErrorsShowTheForeLine()
        {
            var fore = Fore.With("dbg.fore", Fore.Program("", "", "i: Integer;", "        i := 1;\n        Raise New Exception(\"boom\");"));
            Assert.Equal(0, fore.Compile("/debug", "/out:dbg.exe", "dbg.fore").Code);
            // /debug writes the Mono symbol file dbg.exe.mdb next to the program.
            Assert.True(File.Exists(Path.Combine(fore.Dir, "dbg.exe.mdb")));
            var run = fore.Run("dbg.exe");
            Assert.Contains("System.Exception: boom", run.Output);
            Assert.Contains("dbg.fore:11", run.Output.Replace("\n", " "));
        }

        [Fact]
        public void AReferencedLibraryMayHaveShortLowerCaseMethodNames()
        {
            var fore = Fore.With("lib.fore", @"Namespace Lib
Public Class Tools
    Public Shared Function add(a: Integer; b: Integer): Integer;
    Begin
        Return a + b;
    End Function add;
End Class Tools;
End Namespace Lib;
");
            // The library is compiled first so the second compile can reference it with /r; its
            // method name add is in lower case.
            Assert.Equal(0, fore.Compile("/target:library", "/out:lib.dll", "lib.fore").Code);
            File.WriteAllText(Path.Combine(fore.Dir, "use.fore"), Fore.Program("Imports Lib;", "", "i: Integer;", "        Console.WriteLine(Tools.add(2, 3));"));
            var compiled = fore.Compile("/r:lib.dll", "/out:use.exe", "use.fore");
            Assert.True(compiled.Code == 0, compiled.Output);
            Assert.Equal("5\n", fore.Run("use.exe").Output);
        }
    }
}
