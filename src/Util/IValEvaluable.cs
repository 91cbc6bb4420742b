/*
 * Anything that can produce a value on request, returned untyped as object.
 */
namespace Dorlalix.Fore.Util
{
    public interface IValEvaluable
    {
        object GetValue();
    }
}
