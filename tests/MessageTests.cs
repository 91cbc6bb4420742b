using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Xunit;

namespace Dorlalix.Fore.Tests
{
    public class MessageTests
    {
        const string Header = @"Namespace Demo
Imports System;
Class Hello
    Public Shared Sub Main();
    Var
        i: Integer;
    Begin
";
        const string Footer = @"    End Sub Main;
End Class Hello;
End Namespace Demo;
";

        static string[] Errors(string body)
        {
            var fore = Fore.With("bad.fore", Header + body + Footer);
            var result = fore.Compile("/out:bad.exe", "bad.fore");
            Assert.Equal(1, result.Code);
            var lines = result.Output.Trim().Split('\n');
            foreach (var line in lines)
                Assert.Matches(@"^ERROR: \S*bad\.fore\(\d+:\d+--\d+:\d+\): \S.*$", line);
            return lines;
        }

        [Fact]
        public void ASyntaxErrorIsPrintedWithItsPlaceAndText()
        {
            var lines = Errors("        i := 1\n        Console.WriteLine(i);\n");
            Assert.Single(lines);
            Assert.Contains("(9:9--9:15): ';' is expected.", lines[0]);
        }

        [Fact]
        public void SemanticErrorsArePrintedWithTheirValues()
        {
            var lines = Errors("        i := \"text\";\n        Console.WriteLine(unknownName);\n");
            Assert.Equal(2, lines.Length);
            Assert.Contains("(8:9--8:19): A value of type 'System.String' cannot be converted to 'Integer'.", lines[0]);
            Assert.Contains("(9:27--9:37): 'unknownName' is not found.", lines[1]);
        }

        [Fact]
        public void EveryMessageCodeHasAText()
        {
            // Reads every non-public static string property of the internal Messages type; a null
            // value means a code has no text, and its name is listed on failure.
            var messages = typeof(ForeCompiler).Assembly.GetType("Dorlalix.Fore.Message.Messages");
            var missing = messages.GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string) && p.GetValue(null) == null)
                .Select(p => p.Name).ToList();
            Assert.Empty(missing);
        }
    }
}
