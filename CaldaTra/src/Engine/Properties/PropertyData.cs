/*
 * Untyped base for a stored property value, so code that does not know T can read and write it as
 * object through BaseValue.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.Structures;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.Properties
{
    public abstract class PropertyData
    {
        public abstract object BaseValue { get; set; }
        public bool HasLocalValue { get; set; }
    }
}
