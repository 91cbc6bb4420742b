/*
 * Checks the forec compiler end to end through the Fore helper: a program is compiled and run and
 * its printed text compared, the help and stop options are checked, and a program is compiled
 * under a Turkish locale.
 */
using Xunit;

namespace Dorlalix.Fore.Tests
{
    public class BuildTests
    {
        [Fact]
        public void CompilesAndRunsAProgramWithAClassLocalsAndAForLoop()
        {
            string output = Fore.CompileAndRun(@"
Namespace Demo
Imports System;
Class Hello
    Public Shared Sub Main();
    Var
        i, total: Integer;
    Begin
        total := 0;
        For i := 1 To 4 Do
            total := total + i;
        End For;
        Console.WriteLine(""Total "" + total.ToString());
    End Sub Main;
End Class Hello;
End Namespace Demo;
");
            // The loop adds 1 + 2 + 3 + 4 = 10, and the line ends in a bare newline because Fore
            // turns each CRLF into LF.
            Assert.Equal("Total 10\n", output);
        }

        [Fact]
        public void HelpListsTheOptionsAndAnUnknownPhaseIsOneLine()
        {
            var fore = new Fore();
            var help = fore.Compile("/help");
            Assert.Equal(0, help.Code);
            Assert.Contains("/entrypoint", help.Output);
            Assert.Contains("/outfile, /out", help.Output);

            var stop = fore.Compile("/stop:nothing", "x.fore");
            Assert.NotEqual(0, stop.Code);
            // An unknown phase must fail with exactly one message line.
            Assert.Single(stop.Output.Trim().Split('\n'));
        }

        [Fact]
        public void CompilesUnderATurkishLocale()
        {
            var fore = Fore.With("prog.fore", Fore.Program("", "", "e: Exception;", "        e := New Exception(\"boom\");\n        Console.WriteLine(e.Message);"));
            // Fore sets this as LC_ALL for both the compile and the run.
            fore.Locale = "tr_TR.UTF-8";
            var compiled = fore.Compile("/out:prog.exe", "prog.fore");
            Assert.True(compiled.Code == 0, compiled.Output);
            Assert.Equal("boom\n", fore.Run("prog.exe").Output);
        }
    }
}
