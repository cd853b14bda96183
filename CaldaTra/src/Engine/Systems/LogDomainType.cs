namespace CaldaTra.Engine.Systems
{
    /// <summary>
    /// Trace source names that log calls pass to the <c>[ILogSystem]</c> ...Source methods.
    /// </summary>
    public static class LogDomainType
    {
        /// <summary>
        /// Messages from the engine itself.
        /// </summary>
        public const string CaldaTra = "CaldaTra";
    }
}
