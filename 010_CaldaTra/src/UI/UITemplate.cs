using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.UI.StyleMatching;

namespace CaldaTra.UI
{
    public class UITemplate
    {
        /// <summary>
        /// Has no state or behaviour of its own here.
        /// </summary>
        public UITemplate()
        {

        }
    }
}
