/*
 * Each test writes Fore source into a fresh folder, compiles it with forec.exe through the Fore
 * helper, runs the output under Mono and checks the printed lines. The program built by stopping
 * at the codedom phase is compared with the one from the default or codegen path. The tests cover
 * classes, properties, delegates, control flow, generics, array bounds, entry-point choice, and a
 * library that another program references.
 */
using System.Linq;
using Xunit;

namespace Dorlalix.Fore.Tests
{
    /// <summary>The CodeDom phase makes the same program as the default phase.</summary>
    public class CodeDomTests
    {
        /// <summary>Compiles the source with both phases and expects both programs to print these lines.</summary>
        static void BothPhasesPrint(string expected, string source, params string[] options)
        {
            var fore = Fore.With("prog.fore", source);
            // Both compiles write prog.exe in the same folder, so each run checks the program that
            // phase just built.
            foreach (var phase in new[] { "/stop:codegen", "/stop:codedom" })
            {
                // The caller's options come first, then the phase stop, the output name and the
                // source file.
                var compiled = fore.Compile(options.Concat(new[] { phase, "/out:prog.exe", "prog.fore" }).ToArray());
                // On failure the message names the phase and carries the compiler output.
                Assert.True(compiled.Code == 0, phase + ": " + compiled.Output);
                Assert.Equal(expected, fore.Run("prog.exe").Output);
            }
        }

        [Fact]
        public void BothPhasesMakeProgramsThatPrintTheSameLines()
        {
            var fore = Fore.With("bank.fore", Fore.Program(@"Class Account
    Private FBalance: Integer;
    Public Owner: String;
    Public Property Balance: Integer
        Get
        Begin
            Return FBalance;
        End Get
        Set
        Begin
            FBalance := Value;
        End Set
    End Property Balance;
    Public Constructor Open(owner: String; amount: Integer);
    Begin
        Self.Owner := owner;
        FBalance := amount;
    End Constructor Open;
    Public Shared Function Twice(x: Integer): Integer;
    Begin
        Return x * 2;
    End Function Twice;
End Class Account;
Delegate Calc(x: Integer): Integer;", "", "        a: Account; i, n: Integer; arr: Array[3] Of Integer; f: Calc;", @"
        a := New Account.Open(""ann"", 10);
        f := New Calc(Account.Twice);
        a.Balance := a.Balance + f(5);
        If a.Balance > 100 Then Console.WriteLine(""rich"");
        Elseif a.Balance > 10 Then Console.WriteLine(""ok"");
        Else Console.WriteLine(""poor""); End If;
        For i := 2 To 0 Step -1 Do arr[i] := i * 10; End For;
        n := 0;
        While n < 3 Do n := n + 1; End While;
        Repeat n := n - 1; Until n <= 0;
        Select Case arr[1]
            Case 10: Console.WriteLine(""ten"");
            Else Console.WriteLine(""other"");
        End Select;
        Try
            Raise New Exception(""bad"");
        Except
            On e: Exception Do Console.WriteLine(e.Message);
        End Try;
        Console.WriteLine(a.Owner + "":"" + a.Balance.ToString() + "" "" + (7 Div 2).ToString() + "" "" + (7 Mod 2).ToString());
        Console.WriteLine(String.Join("","", arr));"));
            // Compiles without a stop option, giving the default build to compare against.
            Assert.Equal(0, fore.Compile("/out:il.exe", "bank.fore").Code);
            var dom = fore.Compile("/stop:codedom", "/out:dom.exe", "bank.fore");
            Assert.True(dom.Code == 0, dom.Output);
            // Traced: the balance starts at 10 and f(5) adds Twice(5) = 10, so 20 prints ok, not
            // rich. The loop counts down and fills arr as 0,10,20, so arr[1] is 10 and prints ten.
            // 7 Div 2 is 3 and 7 Mod 2 is 1.
            Assert.Equal("ok\nten\nbad\nann:20 3 1\n0,10,20\n", fore.Run("dom.exe").Output);
            // Both builds must print the same lines, not just the expected text.
            Assert.Equal(fore.Run("il.exe").Output, fore.Run("dom.exe").Output);
        }

        [Fact]
        public void ALibraryFromCodeDomServesAnotherProgram()
        {
            var fore = Fore.With("shapes.fore", @"Namespace Shapes
Public Class Square
    Public Side: Integer;
    Public Constructor Create(side: Integer);
    Begin
        Self.Side := side;
    End Constructor Create;
    Public Function Area(): Integer;
    Begin
        Return Side * Side;
    End Function Area;
End Class Square;
End Namespace Shapes;
");
            // The codedom phase builds the library, while the program that uses it goes through
            // the default compile, so the DLL must work as a reference.
            Assert.Equal(0, fore.Compile("/stop:codedom", "/target:library", "/out:shapes.dll", "shapes.fore").Code);
            // use.fore goes into the same folder, which is the working directory of every compile
            // and run, so /r:shapes.dll resolves there.
            System.IO.File.WriteAllText(System.IO.Path.Combine(fore.Dir, "use.fore"), Fore.Program("Imports Shapes;", "", "s: Square;", "        s := New Square(4);\n        Console.WriteLine(s.Area());"));
            Assert.Equal(0, fore.Compile("/r:shapes.dll", "/out:use.exe", "use.fore").Code);
            // A side of 4 gives an area of 16.
            Assert.Equal("16\n", fore.Run("use.exe").Output);
        }
    
        [Fact]
        public void GenericTypesOverTheProgramsClasses()
        {
            // Expected: three items; l[2].X is 30, from i = 3; the sum 10+20+30 is 60; and key k2
            // holds the point from i = 2, whose X is 20.
            BothPhasesPrint("3 30 60 20\n", @"Imports System;
Imports System.Collections.Generic;
Namespace G
    Public Class Pt: Object
        Public X: Integer;
    End Class Pt;
    Public Class Program: Object
        Public Shared Function Sum(l: List<Pt>): Integer;
        Var p: Pt; s: Integer;
        Begin
            s := 0;
            For Each p In l Do s := s + p.X; End For;
            Return s;
        End Function Sum;
        Public Shared Sub Main();
        Var
            l: List<Pt>;
            d: Dictionary<String, Pt>;
            p: Pt;
            i: Integer;
        Begin
            l := New List<Pt>();
            d := New Dictionary<String, Pt>();
            For i := 1 To 3 Do
                p := New Pt();
                p.X := i * 10;
                l.Add(p);
                d.Add(""k"" + i.ToString(), p);
            End For;
            Console.WriteLine(l.Count.ToString() + "" "" + l[2].X.ToString() + "" "" + Sum(l).ToString() + "" "" + d[""k2""].X.ToString());
        End Sub Main;
    End Class Program;
End Namespace G;
");
        }
    
        [Fact]
        public void ArraysWithDeclaredBoundsKeepThem()
        {
            // With bounds 1..5 the bounds print as 1 and 5, and the loop sums 1 to 5 into 15. b
            // has three items and b[2] prints 2, the second item; a zero-based array would give 3.
            BothPhasesPrint("1\n5\n15\n3\n2\n", Fore.Program("", "", "        v: Array[1..5] Of Integer; i, t: Integer; b: Array[1..3] Of Integer = [1, 2, 3];", @"
        Console.WriteLine(v.GetLowerBound(0));
        Console.WriteLine(v.GetUpperBound(0));
        For i := 1 To 5 Do v[i] := i; t := t + v[i]; End For;
        Console.WriteLine(t);
        Console.WriteLine(b.Length);
        Console.WriteLine(b[2]);"));
        }

        [Fact]
        public void EntryPointChoosesTheMainThatRuns()
        {
            // Both classes declare Main; /entrypoint:Z.Second must pick Second, so only second
            // prints.
            BothPhasesPrint("second\n", @"Namespace Z
Imports System;
Class First
    Public Shared Sub Main();
    Begin
        Console.WriteLine(""first"");
    End Sub Main;
End Class First;
Class Second
    Public Shared Sub Main();
    Begin
        Console.WriteLine(""second"");
    End Sub Main;
End Class Second;
End Namespace Z;
", "/entrypoint:Z.Second");
        }
    }
}
