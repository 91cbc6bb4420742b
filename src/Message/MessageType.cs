/*
 * Message kinds: by declaration order Error is 0, Warning 1 and Info 2.
 */
namespace Dorlalix.Fore.Message
{
    public enum MessageType
    {
        Error,
        Warning,
        Info
    }
}
