/*
 * Dispatches over the three message kinds, with one Visit overload each.
 */
namespace Dorlalix.Fore.Message
{
    public interface IMessageVisitor
    {
        void Visit(InfoMessage message);
        void Visit(ErrorMessage message);
        void Visit(WarningMessage message);
    }
}
