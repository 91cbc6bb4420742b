/*
 * Declares lookups for locals, fields, methods, array elements, self, statics, constructors and
 * parameters, each returning an IValEvaluable. Targets and parameters are IValEvaluable too, so
 * one lookup's result can feed another.
 */
using System.Collections.Generic;

namespace Dorlalix.Fore.Util
{
    public interface IValEvaluate
    {
        IValEvaluable GetLocalValue(string name);
        IValEvaluable GetFieldValue(IValEvaluable target, string className, string name);
        IValEvaluable GetMethodValue(IValEvaluable target, string className, string name, IList<IValEvaluable> parameters);
        IValEvaluable GetArrayElementValue(IValEvaluable target, IList<object> index);
        IValEvaluable GetSelfValue();
        IValEvaluable GetStaticFieldValue(string className, string name);
        IValEvaluable GetStaticMethodValue(string className, string name, IList<IValEvaluable> parameters);
        IValEvaluable GetCtorValue(string className, IList<IValEvaluable> parameters);

        /// <summary>
        /// Turns a plain object into the same IValEvaluable type, so it can be passed as a target
        /// or parameter to the lookups above.
        /// </summary>
        IValEvaluable CreateValue(object from);

        IValEvaluable GetParam(int index);
    }
}
