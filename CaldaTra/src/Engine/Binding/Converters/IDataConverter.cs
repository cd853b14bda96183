/*
 * Converts a bound value both ways, from source to target and back.
 */
namespace CaldaTra.Engine.Binding.Converters;

public interface IDataConverter
{
    object ConvertFromSourceToTarget(object source);
    object ConvertFromTargetBackToSource(object target);
}
