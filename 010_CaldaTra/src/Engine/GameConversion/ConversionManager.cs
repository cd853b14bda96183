namespace CaldaTra.Engine.GameConversion;
using CaldaTra.Engine.Entities;
using CaldaTra.Utility.Datatypes;

/// <summary>
/// Holds no state; constructing it has no effect.
/// </summary>
public class ConversionManager
{
    public ConversionManager()
    {
    }
}
