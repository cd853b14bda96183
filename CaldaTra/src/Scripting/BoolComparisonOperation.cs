/*
 * Chooses whether a script compares two bools for equality or for inequality.
 */
namespace CaldaTra.Scripting
{
	public enum BoolComparisonOperation
	{
		Equals,
		NotEquals
	}
}
