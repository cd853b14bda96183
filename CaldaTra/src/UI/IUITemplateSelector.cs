using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI
{
    /// <summary>
    /// Builds child controls from data objects.
    /// </summary>
    public interface IUITemplateSelector
    {
        /// <summary>
        /// Constructs a child controls using a supplied data context
        /// </summary>
        /// <param name="dataContext"></param>
        /// <param name="parent"></param>
        /// <returns></returns>
        UIControl ConstructForData(object dataContext, UIControl parent);
    }
}
