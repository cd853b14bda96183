/*
 * Holds no state; its parameterless constructor does nothing.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.UI
{
    public class UITemplate
    {
        public UITemplate()
        {

        }
    }
}
