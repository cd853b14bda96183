/*
 * Declares a conversion manager whose parameterless constructor sets no state.
 */
namespace CaldaTra.Engine.GameConversion;
using CaldaTra.Engine.Entities;

public class ConversionManager
{
    public ConversionManager()
    {
    }
}
