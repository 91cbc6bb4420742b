namespace Dorlalix.Fore
{
    /// <summary>
    /// The two sets of the compilation dictionaries, walked in this order: system, then local.
    /// </summary>
    public enum ChainDirection
    {
        System,
        Local
    }
}
