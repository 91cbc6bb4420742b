using Xunit;

namespace Dorlalix.Fore.Tests
{
    /// <summary>Each semantic rule: the faulty program gets its one error, the valid twin runs.</summary>
    public class RuleTests
    {
        const string Head = "Namespace Demo\nImports System;\n";
        const string Tail = "End Namespace Demo;\n";

        /// <summary>
        /// Only one output line may start with ERROR, but the position and message are checked on
        /// the last output line.
        /// </summary>
        static void OneError(string types, string where, string text)
        {
            var lines = Fore.Check(Head + types + Tail);
            Assert.Single(lines, l => l.StartsWith("ERROR"));
            Assert.Contains("check.fore(" + where, lines[lines.Length - 1]);
            Assert.EndsWith(text, lines[lines.Length - 1]);
        }

        static void Runs(string types, string vars, string body, string expected)
        {
            Assert.Equal(expected, Fore.CompileAndRun(Fore.Program(types, "", vars, body)));
        }

        [Fact]
        public void AbstractMembersMayBeImplementedByAnyBase()
        {
            const string a = @"Abstract Class A
    Public Abstract Function F(): Integer;
    Public Abstract Property Q: Integer Get; Set; End Property Q;
End Class A;
Abstract Class B: A
    Private FQ: Integer;
    Public Override Property Q: Integer Get FQ Set FQ;
";
            const string f = @"    Public Override Function F(): Integer;
    Begin
        Return 1;
    End Function F;
";
            const string c = "End Class B;\nClass C: B\nEnd Class C;\n";
            // `F` comes from B and `Q` is set to 5, so the run prints 1 + 5 = 6.
            Runs(a + f + c, "c: C;", "        c := New C();\n        c.Q := 5;\n        Console.WriteLine(c.F() + c.Q);", "6\n");
            OneError(a + c, "11:1", "The abstract method 'F' is not implemented.");
        }

        [Fact]
        public void AbstractRedeclarationOfADotNetOrForeMember()
        {
            // `GetHashCode` is redeclared abstract in a class derived from the .NET `Attribute`,
            // and `Impl` overrides it, so 7 is printed.
            Runs(@"Abstract Class Named: Attribute
    Public Abstract Function GetHashCode(): Integer;
End Class Named;
Class Impl: Named
    Public Override Function GetHashCode(): Integer;
    Begin
        Return 7;
    End Function GetHashCode;
End Class Impl;", "n: Named;", "        n := New Impl();\n        Console.WriteLine(n.GetHashCode());", "7\n");
            OneError(@"Abstract Class A
    Public Abstract Function F(): Integer;
End Class A;
Abstract Class B: A
    Public Abstract Function F(): Integer;
End Class B;
", "7:30", "The abstract member 'F' is hidden by a member that does not override it.");
        }

        [Fact]
        public void InterfaceEventsRedeclaredOrMissing()
        {
            const string i = "Interface INotify\n    Event OnChanged: EventHandler;\nEnd Interface INotify;\n";
            // `Child` relists `INotify` and hides the inherited event with `New`, which is
            // accepted.
            Runs(i + @"Class Base: INotify
    Public Event OnChanged: EventHandler;
End Class Base;
Class Child: Base, INotify
    Public New Event OnChanged: EventHandler;
End Class Child;", "c: Child;", "        c := New Child();\n        Console.WriteLine(\"ok\");", "ok\n");
            // A .NET generic base class combined with a Fore interface whose event is declared.
            Runs(i + "Class Sq: Progress<Integer>, INotify\n    Public Event OnChanged: EventHandler;\nEnd Class Sq;",
                "s: Sq;", "        s := New Sq();\n        Console.WriteLine(\"ok\");", "ok\n");
            // Position 6:1 is the `Class Child` line, just after the three interface lines.
            OneError(i + "Class Child: INotify\n    Public Event OnOther: EventHandler;\nEnd Class Child;\n",
                "6:1", "The interface event 'OnChanged' is not implemented.");
        }

        [Fact]
        public void EveryMissingInterfaceMethodIsReported()
        {
            var lines = Fore.Check(Head + @"Interface IShape
    Function Area(): Integer;
    Function Perimeter(): Integer;
End Interface IShape;
Class Sq: IShape
End Class Sq;
" + Tail);
            // Both missing methods are reported, in declaration order, and nothing else is
            // printed.
            Assert.Equal(2, lines.Length);
            Assert.EndsWith("'Demo.IShape.Area' is not implemented.", lines[0]);
            Assert.EndsWith("'Demo.IShape.Perimeter' is not implemented.", lines[1]);
        }

        [Fact]
        public void InterfaceImplementationInAnAbstractType()
        {
            const string i = "Interface IShape\n    Function Area(): Integer;\nEnd Interface IShape;\n";
            const string area = @"    Public Function Area(): Integer;
    Begin
        Return 4;
    End Function Area;
";
            // `Area` is inherited from an abstract base that does not list `IShape` itself, and it
            // still satisfies the interface for `Sq`.
            Runs(i + "Abstract Class Base\n" + area + "End Class Base;\nClass Sq: Base, IShape\nEnd Class Sq;",
                "s: IShape;", "        s := New Sq();\n        Console.WriteLine(s.Area());", "4\n");
            // Here the abstract class lists `IShape` itself, and position 7:21 points at the name
            // `Area`.
            OneError(i + "Abstract Class Base: IShape\n" + area + "End Class Base;\n",
                "7:21", "An interface member must be implemented by a non-abstract member.");
        }

        [Fact]
        public void MembersNamedLikeTheirClassIgnoringCase()
        {
            // `k` matches `K` ignoring case, so it is rejected; the same holds for the constant
            // `m` in class `M`.
            OneError("Class K\n    Public k: Integer;\nEnd Class K;\n", "4:12", "A member cannot have the name of its class.");
            OneError("Class M\n    Const m = 1;\nEnd Class M;\n", "4:11", "A member cannot have the name of its class.");
            // `kk` differs from `K`, so it is accepted.
            Runs("Class K\n    Public kk: Integer;\nEnd Class K;", "x: K;", "        x := New K();\n        x.kk := 3;\n        Console.WriteLine(x.kk);", "3\n");
        }

        [Fact]
        public void EnumMembersTakeTheirOwnAttributes()
        {
            // Only `Green` carries `[Obsolete]`, so reflection finds the attribute on `Green`
            // (True) and not on `Red` (False).
            Runs(@"Enum Color
    Red = 1,
    [Obsolete] Green = 2
End Enum Color;", "c: Color; t: Type;", @"        c := Color.Red;
        t := New ObsoleteAttribute().GetType();
        Console.WriteLine(c.GetType().GetField(""Green"").IsDefined(t, False));
        Console.WriteLine(c.GetType().GetField(""Red"").IsDefined(t, False));", "True\nFalse\n");
            OneError("Enum Color\n    Red = 1,\n    [NoSuchThing] Green = 2,\n    Blue = 4\nEnd Enum Color;\n",
                "5:6", "The attribute class 'NoSuchThing' is not found.");
        }

        [Fact]
        public void AnUnknownAttributeIsReportedOnce()
        {
            // The single-ERROR check in `OneError` proves the unknown attribute is reported once,
            // at 3:2.
            OneError("[Missing]\nClass K\nEnd Class K;\n", "3:2", "The attribute class 'Missing' is not found.");
            Runs("[Obsolete]\nClass K\nEnd Class K;", "x: K;", "        x := New K();\n        Console.WriteLine(\"ok\");", "ok\n");
        }

        [Fact]
        public void PrivateMembersAreSeenOnlyInTheirClass()
        {
            const string a = @"Class A
    Private x: Integer;
    Public Function Twice(o: A): Integer;
    Begin
        o.x := 3;
        Return o.x + x;
    End Function Twice;
End Class A;
";
            // `Twice` writes 3 into `o.x` through a parameter of its own class and adds `x` of the
            // same object: 3 + 3 = 6.
            Runs(a, "o: A;", "        o := New A();\n        Console.WriteLine(o.Twice(o));", "6\n");
            OneError(a + "Class B\n    Public Function F(o: A): Integer;\n    Begin\n        Return o.x;\n    End Function F;\nEnd Class B;\n",
                "14:18", "'x' is not found.");
        }

        [Fact]
        public void UsingNeedsALocalOrAField()
        {
            // Position 9:15 points at `r`, which is `Go`'s parameter rather than a local or field.
            OneError(@"Class R: IDisposable
    Public Sub Dispose();
    Begin
    End Sub Dispose;
    Public Shared Sub Go(r: R);
    Begin
        Using r := New R() Do
        End Using;
    End Sub Go;
End Class R;
", "9:15", "The expression is not valid here.");
        }
    }
}
