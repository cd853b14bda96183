using CaldaTra.Platform;

namespace CaldaTra.Engine.TilemapSystem.TileTypes
{
    /// <summary>
    /// Rule condition for one neighbouring tile; Ignore is 0, so a default value places no
    /// condition.
    /// </summary>
    public enum RuleRequirement
    {
        Ignore = 0,
        /// <summary>
        /// Another name for Ignore: any neighbour passes.
        /// </summary>
        Free = Ignore,
        Match = 1,
        NotMatch = 2,

        // The other version's names: solid is the rule's own tile, air any other.
        MustBeSolid = Match,
        MustBeAir = NotMatch,
    }
}
