/*
 * Operator kinds for script arithmetic, numbered from 0 (Add) to 4 (Mod).
 */
namespace CaldaTra.Scripting
{
    public enum ArithmeticOperation
    {
        Add,        // +
        Subtract,   // -
        Multiply,   // *
        Divide,     // /
        Mod         // %
    }
}
