/*
 * Extension helpers for the EntityTags flag set. One splits a combined value into the single tags
 * it contains, and the other tests whether a value holds at most one set bit. Both read the value
 * as a 64-bit mask.
 */
using System.Collections.Generic;

namespace CaldaTra.Engine.Entities;

public static class EntityTagExtentions
{
    /// <summary>
    /// Walks the fixed list of 64 single tags in order and keeps each one that overlaps the mask.
    /// For example, Tag0 combined with Tag3 gives a list of Tag0 then Tag3. Zero gives an empty
    /// list.
    /// </summary>
    public static List<EntityTags> FlattenOutTags(this EntityTags tags)
    {
        List<EntityTags> flattenedOut = [];
        for (int i = 0; i < allDistinctValues.Count; i++)
        {
            EntityTags check = allDistinctValues[i];
            if ((check & tags) > 0)
            {
                flattenedOut.Add(check);
            }
        }
        return flattenedOut;
    }

    public static bool IsDistinctOrNone(this EntityTags tags)
    {
        // A value of zero counts as distinct, so None passes this test.
        if (tags == 0) return true;
        unchecked{
            ulong tagsVal = (ulong)tags;
            // Subtracting one flips the lowest set bit and all bits below it, so the AND clears
            // that bit. For example, 8 & 7 is 0 (one tag), but 12 & 11 is 8 (two tags).
            ulong result = tagsVal & (tagsVal - 1);
            return result == 0;
        }
    }

    /// <summary>
    /// The order of this list is the order FlattenOutTags returns tags in. A tag value not in this
    /// list never appears in its output.
    /// </summary>
    private static List<EntityTags> allDistinctValues = [
            EntityTags.Tag0,
            EntityTags.Tag1,
            EntityTags.Tag2,
            EntityTags.Tag3,
            EntityTags.Tag4,
            EntityTags.Tag5,
            EntityTags.Tag6,
            EntityTags.Tag7,
            EntityTags.Tag8,
            EntityTags.Tag9,
            EntityTags.Tag10,
            EntityTags.Tag11,
            EntityTags.Tag12,
            EntityTags.Tag13,
            EntityTags.Tag14,
            EntityTags.Tag15,
            EntityTags.Tag16,
            EntityTags.Tag17,
            EntityTags.Tag18,
            EntityTags.Tag19,
            EntityTags.Tag20,
            EntityTags.Tag21,
            EntityTags.Tag22,
            EntityTags.Tag23,
            EntityTags.Tag24,
            EntityTags.Tag25,
            EntityTags.Tag26,
            EntityTags.Tag27,
            EntityTags.Tag28,
            EntityTags.Tag29,
            EntityTags.Tag30,
            EntityTags.Tag31,
            EntityTags.Tag32,
            EntityTags.Tag33,
            EntityTags.Tag34,
            EntityTags.Tag35,
            EntityTags.Tag36,
            EntityTags.Tag37,
            EntityTags.Tag38,
            EntityTags.Tag39,
            EntityTags.Tag40,
            EntityTags.Tag41,
            EntityTags.Tag42,
            EntityTags.Tag43,
            EntityTags.Tag44,
            EntityTags.Tag45,
            EntityTags.Tag46,
            EntityTags.Tag47,
            EntityTags.Tag48,
            EntityTags.Tag49,
            EntityTags.Tag50,
            EntityTags.Tag51,
            EntityTags.Tag52,
            EntityTags.Tag53,
            EntityTags.Tag54,
            EntityTags.Tag55,
            EntityTags.Tag56,
            EntityTags.Tag57,
            EntityTags.Tag58,
            EntityTags.Tag59,
            EntityTags.Tag60,
            EntityTags.Tag61,
            EntityTags.Tag62,
            EntityTags.Tag63,
            ];
}
