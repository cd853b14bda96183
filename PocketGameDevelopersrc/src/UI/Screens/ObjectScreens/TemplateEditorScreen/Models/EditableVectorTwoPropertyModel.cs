using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
    /// <summary>
    /// Wraps a Vector2 template property so the editor can bind to it; writes go straight to the
    /// property and raise a change notice.
    /// </summary>
    public class EditableVectorTwoPropertyModel : EditablePropertyModel
    {
        Property<Vector2> wrappedProperty;

        public Vector2 Direction
        {
            get
            {
                return wrappedProperty.Value;
            }
            set
            {
                wrappedProperty.Value = value;
                // The notice name must match the bound property name, or the UI keeps showing the
                // old direction.
                NotifyPropertyChange("Direction");
            }
        }
        public EditableVectorTwoPropertyModel(Property<Vector2> prop, ISystemProvider loadedGameEngine, string friendlyName, string toolTip, ISystemProvider systemProvider) : base(loadedGameEngine, systemProvider)
        {
            wrappedProperty = prop;
            PropertyFriendlyName = friendlyName;
            PropertyToolTip = toolTip;
            PropertyName = prop.BaseMetadata.Name;
        }
    }
}
