/*
 * Tests the IDE host over a Fore source written to a fresh temp folder, with {typed} replaced by
 * the text under edit. Completion is asked for at the end of that text, or the file is compiled
 * and the tree queried for types, definitions and watch values.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dorlalix.Fore.Util;
using IdeHost;
using Xunit;

namespace Dorlalix.Fore.Tests
{
    /// <summary>The IDE services over a program compiled as a host compiles it.</summary>
    public class IdeTests
    {
        const string Source = @"Namespace Demo
Imports System;
Class Counter
    Private secret: Integer;
    Public Total: Integer;
    Public Property Count: Integer Get Total Set Total;
    Public Sub Add(n: Integer);
    Begin
        Total := Total + n;
    End Sub Add;
End Class Counter;
Class Main
    Public Shared Sub Run();
    Var
        c: Counter;
        x: Integer;
    Begin
        c := New Counter();
        x := 2;
        {typed}
    End Sub Run;
End Class Main;
End Namespace Demo;
";
        static readonly FileLocation InRun = new FileLocation { Line = 19, Col = 9 };

        static string Write(string typed)
        {
            var fore = Fore.With("ide.fore", Source.Replace("{typed}", typed));
            return Path.Combine(fore.Dir, "ide.fore");
        }

        static List<string> Complete(string typed)
        {
            // 8 + typed.Length is the column of the last typed character: for c. it is 10, the
            // dot.
            return Host.Complete(Write(typed), 20, 8 + typed.Length).ToList();
        }

        static Ast.Program Compile()
        {
            return Host.Compile(Write("c.Add(x);"));
        }

        [Fact]
        public void CompletionOffersPublicMembersAndStaticsAfterATypeInAFileTheEditorRewrites()
        {
            string file = Write("c.");
            var members = Host.Complete(file, 20, 10).ToList();
            Assert.Contains("Count", members);
            Assert.Contains("Add", members);
            Assert.DoesNotContain("secret", members);
            // The same path is rewritten, so the second completion must come from the new text,
            // not the first.
            File.WriteAllText(file, Source.Replace("{typed}", "Console."));
            var statics = Host.Complete(file, 20, 16).ToList();
            Assert.Contains("WriteLine", statics);
            // After a type name only statics are offered, so the instance method GetType is left
            // out.
            Assert.DoesNotContain("GetType", statics);
        }

        [Fact]
        public void CompletionAndHoverKnowATypeTheFileDoesNotUse()
        {
            var math = Complete("Math.");
            Assert.Contains("Abs", math);
            Assert.Contains("PI", math);
            var ast = Compile();
            // The source never names Environment or Math, yet both resolve.
            Assert.Equal("System.String", ExprUtils.GetExpr("Environment.NewLine", ast, InRun, ast.configInfo.IntelisenceFileName).Descriptor.FullName);
        }

        [Fact]
        public void DefinitionOfALocalAndOfAMethod()
        {
            var ast = Compile();
            string module = ast.configInfo.IntelisenceFileName;
            Assert.Equal("(16:9--16:9)", ExprUtils.FindDefinition("x", ast, InRun, module).ToString().Split('e').Last());
            Assert.Equal("(7:16--7:18)", ExprUtils.FindDefinition("c.Add", ast, InRun, module).ToString().Split('e').Last());
        }

        [Fact]
        public void TypeOfAPropertyAccess()
        {
            var ast = Compile();
            Assert.Equal("Integer", ExprUtils.GetExpr("c.Count", ast, InRun, ast.configInfo.IntelisenceFileName).Descriptor.Name.ToString());
        }

        [Fact]
        public void WatchesReadLocalsPropertiesAndDotNetStatics()
        {
            var ast = Compile();
            // The stub holds x = 2 and c as a nested map whose Count is 5, and Watch below reads
            // from it.
            var debugger = new Debugger(new Dictionary<string, object> { { "x", 2 }, { "c", new Dictionary<string, object> { { "Count", 5 } } } });
            object Watch(string text) => ExprUtils.EvalExp(text, ast, InRun, "Demo.Main", ast.configInfo.IntelisenceFileName, debugger).GetValue();
            Assert.Equal(21, Watch("x * 10 + 1"));
            Assert.Equal(7, Watch("x + c.Count"));
            Assert.Equal(int.MaxValue - 2, Watch("Int32.MaxValue - x"));
            // x > 1 holds, giving 10; the other branch would divide by zero with x = 2, so it must
            // not be evaluated.
            Assert.Equal(10, Watch("x > 1 ? 10 : 100 Div (x - 2)"));
        }
    }
}
