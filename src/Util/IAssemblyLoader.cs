/*
 * Loads from an untyped descriptor and returns a bool, with a bool flag and the Assembly given
 * through out parameters.
 */
using System.Reflection;

namespace Dorlalix.Fore.Util
{
    public interface IAssemblyLoader
    {
        bool Load(object assemblyInfo, out bool bSystem, out Assembly Result);
    }
}
