/*
 * Lets a visitor turn cloning on and off and keep current and last ICloneable context objects.
 */
using System;

namespace Dorlalix.Fore.Ast.Visitors
{
    public interface IContextCloning
    {
        ICloneable CurrentContextObj { get; set; }
        ICloneable LastContextObj { get; set; }
        bool IsCloning { get; set; }
        void EnableCloning();
        void DisableCloning();
    }
}
