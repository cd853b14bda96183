/*
 * Five numeric comparisons, numbered 0 to 4; GreaterThanOrEqualTo is an alias of
 * GreaterThanEquals, value 3.
 */
namespace CaldaTra.Scripting
{
    public enum NumericComparisonOperation
    {
        Equals,        // ==
        GreaterThan,   // >
        LessThan,      // <
        GreaterThanEquals, // >=
        LessThanEquals, // <=

        GreaterThanOrEqualTo = GreaterThanEquals,
    }
}
