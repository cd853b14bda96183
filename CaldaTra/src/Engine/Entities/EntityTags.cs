/*
 * Defines a 64-bit flags enum of entity tags with one member per bit, so a single ulong can hold
 * any mix of tags, combined with | and tested with &.
 */
using System;
using System.Text.Json.Serialization;
using CaldaTra.Engine.Properties;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// [Flags] makes ToString render combined values as comma-separated member names instead of a
    /// bare number.
    /// </summary>
    [Flags]
    public enum EntityTags : UInt64
    {
        /// <summary>
        /// Zero means no tag is set; (tags &amp; None) != 0 is always false, so test for None with
        /// equality instead.
        /// </summary>
        None = 0,
        Tag0 = 1UL << 0,
        Tag1 = 1UL << 1,
        Tag2 = 1UL << 2,
        Tag3 = 1UL << 3,
        Tag4 = 1UL << 4,
        Tag5 = 1UL << 5,
        Tag6 = 1UL << 6,
        Tag7 = 1UL << 7,
        Tag8 = 1UL << 8,
        Tag9 = 1UL << 9,
        Tag10 = 1UL << 10,
        Tag11 = 1UL << 11,
        Tag12 = 1UL << 12,
        Tag13 = 1UL << 13,
        Tag14 = 1UL << 14,
        Tag15 = 1UL << 15,
        Tag16 = 1UL << 16,
        Tag17 = 1UL << 17,
        Tag18 = 1UL << 18,
        Tag19 = 1UL << 19,
        Tag20 = 1UL << 20,
        Tag21 = 1UL << 21,
        Tag22 = 1UL << 22,
        Tag23 = 1UL << 23,
        Tag24 = 1UL << 24,
        Tag25 = 1UL << 25,
        Tag26 = 1UL << 26,
        Tag27 = 1UL << 27,
        Tag28 = 1UL << 28,
        Tag29 = 1UL << 29,
        Tag30 = 1UL << 30,
        Tag31 = 1UL << 31,
        Tag32 = 1UL << 32,
        Tag33 = 1UL << 33,
        Tag34 = 1UL << 34,
        Tag35 = 1UL << 35,
        Tag36 = 1UL << 36,
        Tag37 = 1UL << 37,
        Tag38 = 1UL << 38,
        Tag39 = 1UL << 39,
        Tag40 = 1UL << 40,
        Tag41 = 1UL << 41,
        Tag42 = 1UL << 42,
        Tag43 = 1UL << 43,
        Tag44 = 1UL << 44,
        Tag45 = 1UL << 45,
        Tag46 = 1UL << 46,
        Tag47 = 1UL << 47,
        Tag48 = 1UL << 48,
        Tag49 = 1UL << 49,
        Tag50 = 1UL << 50,
        Tag51 = 1UL << 51,
        Tag52 = 1UL << 52,
        Tag53 = 1UL << 53,
        Tag54 = 1UL << 54,
        Tag55 = 1UL << 55,
        Tag56 = 1UL << 56,
        Tag57 = 1UL << 57,
        Tag58 = 1UL << 58,
        Tag59 = 1UL << 59,
        Tag60 = 1UL << 60,
        Tag61 = 1UL << 61,
        Tag62 = 1UL << 62,
        /// <summary>
        /// Bit 63 is the highest bit a UInt64 holds, so Tag0 through Tag63 use every bit; the 1UL
        /// literal keeps each shift in 64-bit arithmetic.
        /// </summary>
        Tag63 = 1UL << 63,

        // The other version's names: no tag, and the solid environment blocks' tag
        // (EntityTagConstants.PocketEnvironmentBlockTag).
        EntityTagNone = None,
        /// <summary>
        /// Solid has the same value as Tag12, so setting either name sets bit 12 and a check for
        /// one matches the other.
        /// </summary>
        Solid = Tag12,
    }
}
