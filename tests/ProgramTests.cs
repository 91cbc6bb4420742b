/*
 * Checks that compiled Fore programs behave as their source says. Each test builds a program from
 * fragments, compiles and runs it, and compares the whole printed output, covering numeric
 * conversions, arrays, loops, structs, inheritance, interfaces, properties, attributes, Using and
 * .NET constants.
 */
using Xunit;

namespace Dorlalix.Fore.Tests
{
    /// <summary>Compiled programs print what their source says.</summary>
    public class ProgramTests
    {
        /// <summary>
        /// Takes vars and body first and passes them to Fore.Program in its order of types,
        /// members, vars, body; types and members default to empty.
        /// </summary>
        static string Run(string vars, string body, string types = "", string members = "")
        {
            return Fore.CompileAndRun(Fore.Program(types, members, vars, body));
        }

        [Fact]
        public void NotAndNegationKeepTheirOperandTypes()
        {
            // 3000000000 exceeds Int32.MaxValue, so -u printing -3000000000 shows the negation is
            // done in a wider type; in 32 bits it would wrap to 1294967296.
            Assert.Equal("True\nyes\n-5\n-3000000000\n", Run("b: Boolean; l: Long; u: UInteger;", @"
        b := False; l := 5; u := 3000000000;
        Console.WriteLine(Not b);
        If Not b Then Console.WriteLine(""yes""); End If;
        Console.WriteLine(-l);
        Console.WriteLine(-u);"));
        }

        [Fact]
        public void UIntegerWidensWithoutSignExtension()
        {
            // 3000000000 has its top bit set as a UInteger, and sign extension would turn it into
            // -1294967296, so all three lines must print 3000000000.
            Assert.Equal("3000000000\n3000000000\n3000000000\n", Run("u: UInteger; l: Long; ul: ULong; d: Double;", @"
        u := 3000000000; l := u; ul := u; d := u;
        Console.WriteLine(l);
        Console.WriteLine(ul);
        Console.WriteLine(d);"));
        }

        [Fact]
        public void OpenArraysTakeTheirSizeFromTheInitializer()
        {
            // a[0] + a[2] = 1 + 3 = 4, m[1, 0] = 3, n[1] + k[0] = 2 + 3 = 5, and c has room for
            // index 2 from its declared size.
            Assert.Equal("4 3 5 7\n", Run(@"a: Array Of Integer = [1, 2, 3];
        m: Array[,] Of Integer = [[1, 2], [3, 4]];
        n, k: Array Of Integer; c: Array[3] Of Integer;", @"
        n := New (Array Of Integer, [1, 2]);
        k := New Integer[] = [3, 4];
        c[2] := 7;
        Console.WriteLine((a[0] + a[2]).ToString() + "" "" + m[1, 0].ToString() + "" "" + (n[1] + k[0]).ToString() + "" "" + c[2].ToString());"));
        }

        [Fact]
        public void OpenArraysWithAnInitializerStillTakeNewArrays()
        {
            // b starts with 4 elements from its initializer and is then replaced by a new
            // 10-element array; e gets 5.
            Assert.Equal("4 5 10 x\n", Run("e: Array Of String; b: Array Of Integer = [1, 2, 3, 4];", @"
        Console.Write(b.Length.ToString() + "" "");
        e := New String[5];
        b := New Integer[10];
        e[4] := ""x"";
        Console.WriteLine(e.Length.ToString() + "" "" + b.Length.ToString() + "" "" + e[4]);"));
        }

        [Fact]
        public void ForEachVariableCanBeAssignedAfterTheLoop()
        {
            // x is the loop variable for 1 and 2 and is then an ordinary local set to 10.
            Assert.Equal("1\n2\n10\n", Run("a: Array Of Integer = [1, 2]; x: Integer;", @"
        For Each x In a Do Console.WriteLine(x); End For;
        x := 10;
        Console.WriteLine(x);"));
        }

        [Fact]
        public void ArrayElementsAreChangedInPlace()
        {
            const string pt = @"Struct Pt
    Public X: Integer;
    Public Sub Move(dx: Integer);
    Begin
        X := X + dx;
    End Sub Move;
End Struct Pt;";
            const string swap = @"    Public Shared Sub Swap(Var x: Integer; Var y: Integer);
    Var t: Integer;
    Begin
        t := x; x := y; y := t;
    End Sub Swap;";
            // Both Move calls must change the struct inside the array, so X goes 0, 1, 3. Swap by
            // Var on two elements leaves a as 2, 1.
            Assert.Equal("3 2 1\n", Run("pts: Array[2] Of Pt; a: Array Of Integer = [1, 2];", @"
        pts[0].Move(1);
        pts[0].Move(2);
        Swap(Var a[0], Var a[1]);
        Console.WriteLine(pts[0].X.ToString() + "" "" + a[0].ToString() + "" "" + a[1].ToString());", pt, swap));
        }

        [Fact]
        public void BreakAndContinueInSelectActOnTheLoop()
        {
            // At i = 2 Continue skips the print and at i = 4 Break ends the For, so only 1 and 3
            // print; neither stops at the Select.
            Assert.Equal("1\n3\n", Run("i: Integer;", @"
        For i := 1 To 5 Do
            Select Case i
                Case 2: Continue;
                Case 4: Break;
            End Select;
            Console.WriteLine(i);
        End For;"));
        }

        [Fact]
        public void InheritedConstructorWithArguments()
        {
            const string types = @"Class Base
    Public V: Integer;
    Public Constructor Create(x: Integer);
    Begin
        V := x;
    End Constructor Create;
End Class Base;
Class Derived: Base
    Public Constructor Create(x: Integer);
    Begin
        Inherited Create(Math.Abs(x * 2));
    End Constructor Create;
End Class Derived;";
            // New Derived(21) passes Math.Abs(21 * 2) = 42 to the base constructor, which stores
            // it in V.
            Assert.Equal("42\n", Run("d: Derived;", "        d := New Derived(21);\n        Console.WriteLine(d.V);", types));
        }

        [Fact]
        public void InterfacesAbstractMethodsAndInterfaceEvents()
        {
            const string types = @"Interface IShape
    Function Area(): Integer;
    Event OnChanged: EventHandler;
End Interface IShape;
Abstract Class Shape
    Public Abstract Function Name(): String;
End Class Shape;
Class Sq: Shape, IShape
    Public Event OnChanged: EventHandler;
    Public Function Area(): Integer;
    Begin
        OnChanged(Self, EventArgs.Empty);
        Return 4;
    End Function Area;
    Public Override Function Name(): String;
    Begin
        Return ""square"";
    End Function Name;
End Class Sq;";
            const string handler = @"    Public Shared Sub Changed(sender: Object; e: EventArgs);
    Begin
        Console.WriteLine(""changed"");
    End Sub Changed;";
            // Area is called first and raises OnChanged through the handler added via the
            // interface, so changed prints before 4, then square.
            Assert.Equal("changed\n4\nsquare\n", Run("s: IShape; sh: Shape;", @"
        sh := New Sq();
        s := sh As IShape;
        s.OnChanged += Changed;
        Console.WriteLine(s.Area());
        Console.WriteLine(sh.Name());", types, handler));
        }

        [Fact]
        public void WriteOnlyPropertiesSetThroughAMethod()
        {
            const string members = @"    Private Shared F: Integer;
    Public Shared Sub Store(Value: Integer);
    Begin
        F := Value * 2;
    End Sub Store;
    Public Shared Property Doubled: Integer Set Store;";
            // Assigning Doubled calls Store(4), so F becomes 8.
            Assert.Equal("8\n", Run("i: Integer;", "        Doubled := 4;\n        Console.WriteLine(F);", "", members));
        }

        [Fact]
        public void ExplicitCastsWidenTheElementsOfAnArray()
        {
            // l[1] is 2 as a Long, and 2 + 5000000000 needs 64 bits, so the elements must really
            // be widened.
            Assert.Equal("5000000002\n", Run("a: Array Of Integer = [1, 2]; l: Array Of Long;",
                "        l := a As Array Of Long;\n        Console.WriteLine(l[1] + 5000000000);"));
        }

        [Fact]
        public void SiblingNamespacesOfAFileSeeEachOthersTypes()
        {
            // Demo has no Imports Lib, yet Seven from the sibling namespace Lib in the same file
            // resolves.
            Assert.Equal("7\n", Fore.CompileAndRun(@"Namespace Lib
Class Seven
    Public Shared Function Value(): Integer;
    Begin
        Return 7;
    End Function Value;
End Class Seven;
End Namespace Lib;
" + Fore.Program("", "", "i: Integer;", "        Console.WriteLine(Seven.Value());")));
        }

        [Fact]
        public void AttributeArgumentsMayNameAFieldOfTheProgram()
        {
            const string types = @"Class Texts
    Public Shared Msg: String = ""from a field"";
End Class Texts;
[System.Diagnostics.DebuggerDisplay(Texts.Msg, Name := Texts.Msg)]
Class K
End Class K;";
            // Texts.Msg is used both as the positional argument, read back as Value, and as the
            // named Name argument.
            Assert.Equal("from a field/from a field\n", Run("d: System.Diagnostics.DebuggerDisplayAttribute;", @"
        d := (New K()).GetType().GetCustomAttributes(False)[0] As System.Diagnostics.DebuggerDisplayAttribute;
        Console.WriteLine(d.Value + ""/"" + d.Name);", types));
        }

        [Fact]
        public void UsingMayHoldItsResourceInAField()
        {
            const string types = @"Class R: IDisposable
    Public Inner: R;
    Public Sub Dispose();
    Begin
        Console.WriteLine(""disposed"");
    End Sub Dispose;
    Public Sub Nest();
    Begin
        Using Inner := New R() Do
            Console.WriteLine(""inner"");
        End Using;
    End Sub Nest;
End Class R;";
            // F is a shared field given in members. Nest prints inner and disposes its Inner, then
            // the outer Using disposes F.
            Assert.Equal("inner\ndisposed\ndisposed\n", Run("i: Integer;", @"
        Using F := New R() Do
            F.Nest();
        End Using;", types, "    Shared F: R;"));
        }

        [Fact]
        public void AClassTakesTheBaseInterfacesOfItsBaseClassInterfaces()
        {
            const string types = @"Interface IBase
    Function F(): Integer;
End Interface IBase;
Interface IDerived: IBase
End Interface IDerived;
Class A: IDerived
    Public Function F(): Integer;
    Begin
        Return 1;
    End Function F;
End Class A;
Class B: A
End Class B;";
            // B gets IBase through A and IDerived, so a B can be held in an IBase and F called,
            // returning 1.
            Assert.Equal("1\n", Run("ib: IBase;", "        ib := New B();\n        Console.WriteLine(ib.F());", types));
        }

        [Fact]
        public void AParamArrayArgumentMayCallAnotherParamArrayMethod()
        {
            // The inner Format gives 2345, which becomes the second of the outer Format's four
            // arguments.
            Assert.Equal("1-2345-6-7\n", Run("f: String = \"{0}-{1}-{2}-{3}\";",
                "        Console.WriteLine(String.Format(f, 1, String.Format(\"{0}{1}{2}{3}\", 2, 3, 4, 5), 6, 7));"));
        }

        [Fact]
        public void AVarArrayElementIsWrittenBackWhenAFieldIsAnotherArgument()
        {
            const string addTo = @"    Public Shared Sub AddTo(Var x: Integer; n: Integer);
    Begin
        x := x + n;
    End Sub AddTo;";
            // AddTo must write 1 + 5 = 6 back into a[0] while b.F is read as the second argument.
            Assert.Equal("6\n", Run("a: Array Of Integer = [1, 2]; b: Box;",
                "        b := New Box();\n        b.F := 5;\n        AddTo(Var a[0], b.F);\n        Console.WriteLine(a[0]);",
                "Class Box\n    Public F: Integer;\nEnd Class Box;", addTo));
        }

        [Fact]
        public void ConstantFieldsOfDotNetTypesOfEveryKind()
        {
            // The expected True for Char.MinValue = c means an unassigned Char local reads as
            // Char.MinValue. The CookiePath line only checks that the constant is non-empty.
            Assert.Equal("4294967295 -128 18446744073709551615\nTrue\nTrue\nTrue\n", Run("c: Char;", @"
        Console.WriteLine(UInt32.MaxValue.ToString() + "" "" + SByte.MinValue.ToString() + "" "" + UInt64.MaxValue.ToString());
        Console.WriteLine(Single.MaxValue > 1);
        Console.WriteLine(Char.MinValue = c);
        Console.WriteLine(System.Security.Claims.ClaimTypes.CookiePath.Length > 0);"));
        }
    }
}
