using System;
using System.Collections.Generic;

namespace CaldaTra.Engine.EditorTools
{
    /// <summary>
    /// Display names of component tags, keyed by the tag's numeric id.
    /// </summary>
    public class ComponentTagTool
    {
        private Dictionary<UInt16, string> tagNames = new Dictionary<UInt16, string>();

        /// <summary>
        /// Setting a name for an id that already has one replaces it.
        /// </summary>
        public void SetTagName(UInt16 tagId, string tagName)
        {
            tagNames[tagId] = tagName;
        }
    }
}
