using System;

namespace Dorlalix.Fore.Semantic
{
    /// <summary>
    /// Inside Dorlalix.Fore.Semantic this declaration takes precedence over System.Func from a using
    /// directive.
    /// </summary>
    internal delegate TResult Func<T, TResult>(T arg);
}
