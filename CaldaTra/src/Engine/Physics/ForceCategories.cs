using System;

namespace CaldaTra.Engine.Physics
{
    /// <summary>
    /// Bit flags, so a single force can belong to several of the eight categories.
    /// </summary>
    [Flags]
    public enum ForceCategories : uint
    {
        None = 0,
        ForceCategory0 = 1 << 0,
        ForceCategory1 = 1 << 1,
        ForceCategory2 = 1 << 2,
        ForceCategory3 = 1 << 3,
        ForceCategory4 = 1 << 4,
        ForceCategory5 = 1 << 5,
        ForceCategory6 = 1 << 6,
        ForceCategory7 = 1 << 7,
        /// <summary>
        /// All sets all 32 bits, well beyond the eight named categories, so it matches any category
        /// mask.
        /// </summary>
        All = uint.MaxValue,

        // The gravity-like acceleration category: the one projectiles clear and wall friction scales.
        Acceleration = ForceCategory0,
    }
}
