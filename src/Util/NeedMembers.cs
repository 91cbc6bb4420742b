/*
 * Member filter choices: all members, static ones only, or non-static ones only.
 */
namespace Dorlalix.Fore.Util
{
    public enum NeedMembers
    {
        needAll,
        needStaticOnly,
        needNonStaicOnly
    }
}
