// A small editor and debugger host for the compiler's IDE services: it compiles a Fore file to
// the semantic phase, as a host does, and asks for completion, go to definition, the type at a
// position and watch values.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Dorlalix.Fore;
using Dorlalix.Fore.Ast;
using Dorlalix.Fore.Intellisense;
using Dorlalix.Fore.Util;

namespace IdeHost
{
    public static class Host
    {
        /// <summary>
        /// Compiles the source to the semantic phase; with a cursor, as a completion compile
        /// whose location is the character left of the cursor.
        /// </summary>
        public static Dorlalix.Fore.Ast.Program Compile(string path, FileLocation cursor = new FileLocation())
        {
            var options = new Options();
            options.LoadFromArgs(new[] { "/stop:semantic", Path.GetFullPath(path) });
            var info = new CompilationInfo(0);
            info.CompilationConfig.LoadFromOptions(options);
            info.IntelisenceFileName = info.CompilationConfig.CodeSources[0].Name;
            info.IntelisenceLocation = cursor;
            CompilationInfo.isUtilCall = true;
            try
            {
                return new ForeCompiler(info).Compile().ProgramAst;
            }
            finally
            {
                CompilationInfo.isUtilCall = false;
            }
        }

        /// <summary>Completion after the text that ends at the given line and column.</summary>
        public static IEnumerable<string> Complete(string path, int line, int col)
        {
            var cursor = new FileLocation { Line = line, Col = col };
            var ast = Compile(path, cursor);
            var filler = new IntellisenseFiller(ast.configInfo.IntelisenceFileName, cursor, "", ast, "");
            return filler.lstData.Select(item => item.Name);
        }

        public static void Main(string[] args)
        {
            string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "sample.fore");
            // A half-typed line in Main, as the user types it: the editor saves its file with each
            // keystroke, and completion after "c." and then "Console." compiles that one file.
            string typing = Path.Combine(Path.GetTempPath(), "ide-" + Guid.NewGuid().ToString("N") + ".fore");
            string[] lines = File.ReadAllLines(file);
            foreach (string typed in new[] { "c.", "Console." })
            {
                File.WriteAllLines(typing, lines.Take(22).Concat(new[] { "        " + typed }).Concat(lines.Skip(22)));
                Console.WriteLine(typed.PadRight(9) + string.Join(" ", Complete(typing, 23, 8 + typed.Length)));
            }

            var ast = Compile(file);
            string module = ast.configInfo.CompilationConfig.CodeSources[0].Name;
            var inMain = new FileLocation { Line = 22, Col = 9 };
            Console.WriteLine("x is declared at   " + ExprUtils.FindDefinition("x", ast, inMain, module));
            Console.WriteLine("Add is declared at " + ExprUtils.FindDefinition("c.Add", ast, inMain, module));
            Console.WriteLine("c.Count has type   " + ExprUtils.GetExpr("c.Count", ast, inMain, module).Descriptor.Name);

            // The debugger's part: the values of Main's locals at the position.
            var counter = new Dictionary<string, object> { { "Total", 5 }, { "Count", 5 } };
            var debugger = new Debugger(new Dictionary<string, object> { { "x", 2 }, { "c", counter } });
            foreach (string watch in new[] { "x * 10 + 1", "x + c.Count" })
                Console.WriteLine("watch " + watch + " = " + ExprUtils.EvalExp(watch, ast, inMain, "Demo.Program", module, debugger).GetValue());
        }
    }

    /// <summary>A value of the debugged program, here a plain object.</summary>
    public class Value : IValEvaluable
    {
        private readonly object value;

        public Value(object value)
        {
            this.value = value;
        }

        public object GetValue()
        {
            return value;
        }
    }

    /// <summary>
    /// The debugger's side of watch evaluation, over plain objects: locals by name, an object's
    /// members from a dictionary or by reflection, and .NET statics by reflection.
    /// </summary>
    public class Debugger : IValEvaluate
    {
        private readonly IDictionary<string, object> locals;

        public Debugger(IDictionary<string, object> locals)
        {
            this.locals = new Dictionary<string, object>(locals, StringComparer.OrdinalIgnoreCase);
        }

        public IValEvaluable GetLocalValue(string name)
        {
            return new Value(locals[name]);
        }

        public IValEvaluable GetFieldValue(IValEvaluable target, string className, string name)
        {
            return new Value(Member(target.GetValue(), name));
        }

        public IValEvaluable GetMethodValue(IValEvaluable target, string className, string name, IList<IValEvaluable> parameters)
        {
            object self = target.GetValue();
            // A property's getter reads the member it stands for.
            if (name.StartsWith("get_", StringComparison.OrdinalIgnoreCase) && parameters.Count == 0)
                return new Value(Member(self, name.Substring(4)));
            return new Value(Invoke(self.GetType(), self, name, parameters));
        }

        public IValEvaluable GetArrayElementValue(IValEvaluable target, IList<object> index)
        {
            var array = (Array)target.GetValue();
            return new Value(array.GetValue(index.Select(i => Convert.ToInt32(((IValEvaluable)i).GetValue())).ToArray()));
        }

        public IValEvaluable GetSelfValue()
        {
            return new Value(null);
        }

        public IValEvaluable GetStaticFieldValue(string className, string name)
        {
            Type type = FindType(className);
            MemberInfo member = type.GetMember(name, BindingFlags.Public | BindingFlags.Static | BindingFlags.IgnoreCase)[0];
            return new Value(member is FieldInfo ? ((FieldInfo)member).GetValue(null) : ((PropertyInfo)member).GetValue(null));
        }

        public IValEvaluable GetStaticMethodValue(string className, string name, IList<IValEvaluable> parameters)
        {
            return new Value(Invoke(FindType(className), null, name, parameters));
        }

        public IValEvaluable GetCtorValue(string className, IList<IValEvaluable> parameters)
        {
            return new Value(Activator.CreateInstance(FindType(className), parameters.Select(p => p.GetValue()).ToArray()));
        }

        public IValEvaluable CreateValue(object from)
        {
            return new Value(from);
        }

        public IValEvaluable GetParam(int index)
        {
            return new Value(null);
        }

        private static object Member(object target, string name)
        {
            var fields = target as IDictionary<string, object>;
            if (fields != null)
                return fields.First(pair => string.Equals(pair.Key, name, StringComparison.OrdinalIgnoreCase)).Value;
            MemberInfo member = target.GetType().GetMember(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase)[0];
            return member is FieldInfo ? ((FieldInfo)member).GetValue(target) : ((PropertyInfo)member).GetValue(target);
        }

        private static object Invoke(Type type, object target, string name, IList<IValEvaluable> parameters)
        {
            object[] values = parameters.Select(p => p.GetValue()).ToArray();
            return type.InvokeMember(name, BindingFlags.InvokeMethod | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.IgnoreCase, null, target, values);
        }

        private static Type FindType(string name)
        {
            return AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name, false, true)).First(t => t != null);
        }
    }
}
