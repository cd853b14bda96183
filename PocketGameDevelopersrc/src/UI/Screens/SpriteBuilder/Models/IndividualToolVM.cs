/*
 * Holds the bindable state of one tool button. Each settable property stores its value and then
 * raises a change under its own name, so bound widgets refresh. ToolSelected and HideTool are
 * never set inside this class. A click only passes this instance to the parent panel through
 * ChangeTool. The image is loaded by special name from the asset cache, both at construction and
 * in setToolImage.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Platform;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder.Models
{
    /// <summary>
    /// One button in the tools panel. It keeps the brush type, its name and its image, and reports
    /// clicks to the parent panel.
    /// </summary>
    public class IndividualToolVM : BasePropertyChangeNotifier
    {
        private bool toolSelected;
        public bool ToolSelected
        {
            get { return toolSelected; }
            set
            {
                toolSelected = value;
                NotifyPropertyChange("ToolSelected");
            }
        }

        private string toolName;
        public string ToolName
        {
            get { return toolName; }
            set
            {
                toolName = value;
                NotifyPropertyChange("ToolName");
            }
        }

        private bool hideTool;
        public bool HideTool
        {
            get { return hideTool; }
            set
            {
                hideTool = value;
                NotifyPropertyChange("HideTool");
            }
        }

        private ObjectHandle<SpriteImage> toolImage;
        public ObjectHandle<SpriteImage> ToolImage
        {
            get { return toolImage; }
            set
            {
                toolImage = value;
                NotifyPropertyChange("ToolImage");
            }
        }

        /// <summary>
        /// Set only in the constructor, so a button keeps the brush type it was built with.
        /// </summary>
        public ClickableImagePanelModel.BrushType ToolType { get; private set; }

        /// <summary>
        /// ChangeTool calls into this reference whenever a click is unhandled, so a null parent
        /// would throw there.
        /// </summary>
        private ToolsPanelVM ParentVM;
        private IAssetCacheSystem assetCache;

        public IndividualToolVM(ClickableImagePanelModel.BrushType tool, string imageName, ISystemProvider systemProvider, ToolsPanelVM parentVM)
        {
            ParentVM = parentVM;
            ToolType = tool;
            // The display name is the enum member's name.
            ToolName = tool.ToString();
            // Kept so that setToolImage can load a new image later without needing the system
            // provider again.
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            ToolImage = assetCache.LoadAssetBySpecialName<SpriteImage>(imageName);
        }

        public void ChangeTool(object sender, ScreenLocationClickedArgs e)
        {
            // A click that another control has already handled does not change the tool.
            if(!e.InputSystem.Handled)
            {
                ParentVM.ToolChanged(this);
            }
        }

        /// <summary>
        /// Swaps only the image and raises a ToolImage change. ToolType and ToolName keep their
        /// values.
        /// </summary>
        public void setToolImage(string imageName)
        {
            ToolImage = assetCache.LoadAssetBySpecialName<SpriteImage>(imageName);
        }
    }
}
