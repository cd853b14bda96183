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
        Match = 1,
        NotMatch = 2
    }
}
