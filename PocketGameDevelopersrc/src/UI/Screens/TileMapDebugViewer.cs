/*
 * Template selector that turns each tile item into a SpriteImagePanel. The panel's position, size
 * and sprite are bound to the item's RelativeX, RelativeY, RelativeWidth and ImageToDraw, the
 * properties TEMP_TileVM exposes.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.TilemapSystem;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;


namespace PocketGameDeveloper.src.UI.Screens
{
    public class TileMapDebugViewer : UIControl, IUITemplateSelector
    {
        public TileMapDebugViewer(ISystemProvider systemProvider)
        : base (systemProvider)
        {

        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            SpriteImagePanel tileImageDisplay = new SpriteImagePanel(this.systemProvider);
            tileImageDisplay.AddBinding(new DataBinding("UIXPosition", "RelativeX", systemProvider));
            tileImageDisplay.AddBinding(new DataBinding("UIYPosition", "RelativeY", systemProvider));
            tileImageDisplay.AddBinding(new DataBinding("UIWidth", "RelativeWidth", systemProvider));
            // Height is bound to RelativeWidth. With both TEMP_TileVM panel constants at 13, that
            // equals RelativeHeight (1/13), so tiles come out square.
            tileImageDisplay.AddBinding(new DataBinding("UIHeight", "RelativeWidth", systemProvider));
            tileImageDisplay.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "ImageToDraw", systemProvider));
            return tileImageDisplay;
        }
    }
}
