/*
 * Builds the sprite editor's settings panel as a fixed tree of child controls, with no behaviour
 * of its own. Every action is wired by name, through event bindings and data bindings, to the data
 * context the screen is given. The model is read once, for the object type caption, and button
 * icons are loaded from the asset cache by special name. X, Y, Width and Height are fractions of
 * the parent control's size, so each value only makes sense relative to the control it is added
 * to.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Components;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;

namespace PocketGameDeveloper.src.UI.Screens.SpriteBuilder
{
    class SpriteSettingsScreen : UIControl
    {
        #region Vars
        /// <summary>
        /// Cache that supplies the save button's icon, looked up by its special name.
        /// </summary>
        IAssetCacheSystem assetCache;
        #endregion

        public SpriteSettingsScreen(Models.SpriteEditorSettingsModel model , ISystemProvider systemProvider) : base(systemProvider) 
        {
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            UIControl screenBorder = new UIControl(systemProvider);
            screenBorder.UIStyleVariant = (int)ScreenElementVariant.GeneralBorder;
            AddChild(screenBorder);

            UIControl titleBar = new UIControl(systemProvider);
            titleBar.UIStyleVariant = (int)ScreenElementVariant.Header;
            // Width 0.9 at X 0.05 leaves a 0.05 margin on each side (0.05 + 0.9 + 0.05 = 1), and
            // height 0.95 at Y 0.025 leaves 0.025 above and below.
            titleBar.Width = 0.9f;
            titleBar.Height = 0.95f;
            titleBar.X = 0.05f;
            titleBar.Y = 0.025f;
            AddChild(titleBar);

            // The title spans 0.4 to 0.6 of the title bar's width, which centres it horizontally.
            var panelTextBlock = new TextBlock(systemProvider)
            {
                X = 0.4f,
                Y = 0.01f,
                Text = "Sprite Editor Settings",
                Width = 0.2f
            };
            titleBar.AddChild(panelTextBlock);

            // Vertical stack holding the caption and the four action buttons. Each row sets only
            // its Height (0.175 of the panel), and the panel places the rows one under another
            // with 0.01 spacing, so the rows set no Y of their own.
            StackPanel buttonListPanel = new StackPanel(systemProvider)
            {
                X = 0.1f,
                Y = 0.1f,
                Width = 0.3f,
                Height = 0.9f,
                Direction = StackPanelDirection.Vertical,
                StackSpacing = 0.01f
            };
            titleBar.AddChild(buttonListPanel);

            TextBlock objTypeTextBlock = new TextBlock(systemProvider);
            objTypeTextBlock.Height = 0.175f;
            // model.sourceEntity must be non-null here. The name is copied into the text once and
            // is not bound, so this caption does not follow later changes to it.
            objTypeTextBlock.Text = "Object Type: " + model.sourceEntity.Name;
            objTypeTextBlock.TextVerticalJustfication = VerticalAlignment.Bottom;
            buttonListPanel.AddChild(objTypeTextBlock);

            Button exportTypeButton = new Button(systemProvider);
            exportTypeButton.Height = 0.175f;
            exportTypeButton.UIStyleVariant = (int)ScreenElementVariant.Standard;
            // Every action button binds the same ExportButton_ButtonPressed handler to
            // ButtonPressed and its own handler to ButtonClicked. The names are resolved against
            // the data context, so renaming a handler there means renaming it here too.
            exportTypeButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonPressed", "ButtonPressed", systemProvider));
            exportTypeButton.AddEventBinding(new SimpleEventBinding("ExportSpritesClick", "ButtonClicked", systemProvider));
            buttonListPanel.AddChild(exportTypeButton);

            var testRef = assetCache.LoadAssetBySpecialName<SpriteImage>("saveDisk");

            // Each button repeats one layout: an image 0.3 wide on the left, centred vertically by
            // Y 0.1 and Height 0.8 (leaving 0.1 above and below), then a label from X 0.4 that is
            // 0.6 wide, leaving a 0.1 gap and ending at the right edge.
            SpriteImagePanel exportImage = new SpriteImagePanel(testRef, systemProvider);
            exportImage.Width = 0.3f;
            exportImage.Height = 0.8f;
            exportImage.Y = 0.1f;
            exportTypeButton.AddChild(exportImage);

            TextBlock exportText = new TextBlock(systemProvider);
            exportText.Text = "Save Sprite";
            exportText.TextHorizontalJustification = HorizontalAlignment.Center;
            exportText.TextVerticalJustfication = VerticalAlignment.Center;
            exportText.Width = 0.6f;
            exportText.X = 0.4f;
            exportTypeButton.AddChild(exportText);
            
            // The tooltip sits on the title bar to the right of the button column (X 0.45, width
            // 0.5) and wraps. Its text comes from the CurrentTooltip binding, not from this
            // constructor.
            TextBlock tooltipTextBlock = new TextBlock(systemProvider);
            tooltipTextBlock.X = 0.45f;
            tooltipTextBlock.Y = 0.135f;
            tooltipTextBlock.AllowWordWrap = true;
            tooltipTextBlock.Width = 0.5f;
            tooltipTextBlock.AddBinding(new DataBinding("UITextBlockText", "CurrentTooltip", systemProvider));
            titleBar.AddChild(tooltipTextBlock);

            Button toggleLockStateButton = new Button(systemProvider);
            toggleLockStateButton.Height = 0.175f;
            toggleLockStateButton.UIStyleVariant = (int)ScreenElementVariant.Standard;
            toggleLockStateButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonPressed", "ButtonPressed", systemProvider));
            toggleLockStateButton.AddEventBinding(new SimpleEventBinding("LockSpriteClicked", "ButtonClicked", systemProvider));
            buttonListPanel.AddChild(toggleLockStateButton);
            
            // Unlike the save icon, this image gets no asset at construction. Both its sprite and
            // the label below come from bindings to LockState and LockString, so the button
            // reflects the current lock state.
            SpriteImagePanel exportLockStateImage = new SpriteImagePanel(systemProvider);
            exportLockStateImage.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "LockState", systemProvider));
            exportLockStateImage.Width = 0.3f;
            exportLockStateImage.Height = 0.8f;
            exportLockStateImage.Y = 0.1f;
            toggleLockStateButton.AddChild(exportLockStateImage);

            TextBlock exportLockString = new TextBlock(systemProvider);
            exportLockString.AddBinding(new DataBinding("UITextBlockText", "LockString", systemProvider));
            exportLockString.TextHorizontalJustification = HorizontalAlignment.Center;
            exportLockString.TextVerticalJustfication = VerticalAlignment.Center;
            exportLockString.Width = 0.6f;
            exportLockString.X = 0.4f;
            toggleLockStateButton.AddChild(exportLockString);

            Button toggleOnionSkinButton = new Button(systemProvider);
            toggleOnionSkinButton.Height = 0.175f;
            toggleOnionSkinButton.UIStyleVariant = (int)ScreenElementVariant.Standard;
            toggleOnionSkinButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonPressed", "ButtonPressed", systemProvider));
            toggleOnionSkinButton.AddEventBinding(new SimpleEventBinding("ToggleOnionSkinTool", "ButtonClicked", systemProvider));
            buttonListPanel.AddChild(toggleOnionSkinButton);

            TextBlock exportTogglWorkmodeString = new TextBlock(systemProvider);
            exportTogglWorkmodeString.Text = "Onion Skin";
            exportTogglWorkmodeString.TextHorizontalJustification = HorizontalAlignment.Center;
            exportTogglWorkmodeString.TextVerticalJustfication = VerticalAlignment.Center;
            exportTogglWorkmodeString.Width = 0.6f;
            exportTogglWorkmodeString.X = 0.4f;
            toggleOnionSkinButton.AddChild(exportTogglWorkmodeString);
            
            Button togglPixelGridButton = new Button(systemProvider);
            togglPixelGridButton.Height = 0.175f;
            togglPixelGridButton.UIStyleVariant = (int)ScreenElementVariant.Standard;
            togglPixelGridButton.AddEventBinding(new SimpleEventBinding("ExportButton_ButtonPressed", "ButtonPressed", systemProvider));
            togglPixelGridButton.AddEventBinding(new SimpleEventBinding("TogglePixelGrid", "ButtonClicked", systemProvider));
            buttonListPanel.AddChild(togglPixelGridButton);
            
            TextBlock exportTogglePixelGridString = new TextBlock(systemProvider);
            exportTogglePixelGridString.Text = "Pixel Grid";
            exportTogglePixelGridString.TextHorizontalJustification = HorizontalAlignment.Center;
            exportTogglePixelGridString.TextVerticalJustfication = VerticalAlignment.Center;
            exportTogglePixelGridString.Width = 0.6f;
            exportTogglePixelGridString.X = 0.4f;
            togglPixelGridButton.AddChild(exportTogglePixelGridString);
            
            #region Create Main Control Section

            // The pixel grid button's icon slot holds a black panel with a DrawGridForControl
            // built from 8, 8 and black instead of a sprite. It uses the same 0.3 by 0.8 slot at Y
            // 0.1 as the other icons, placed at X 0.025.
            UIControl mainAreaPanel = new UIControl(systemProvider);
            mainAreaPanel.Width = 0.3f;
            mainAreaPanel.Height = 0.8f;
            mainAreaPanel.Y = 0.1f;
            mainAreaPanel.X = 0.025f;
            mainAreaPanel.UIStyleVariant = (int)ScreenElementVariant.NormalBackground;
            mainAreaPanel.BackgroundSkinColor = Color.Black;
            togglPixelGridButton.AddChild(mainAreaPanel);

            DrawGridForControl drawGrid = new DrawGridForControl(8,8,Color.Black,systemProvider);
            mainAreaPanel.AddChild(drawGrid);
            
            // The onion skin icon is two overlapping star sprites, each 0.25 wide, with the second
            // shifted to X 0.1. They span 0 to 0.25 and 0.1 to 0.35, so they overlap by 0.15.
            var temp1 = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("star_empty");
            SpriteImagePanel foreGroundOne = new SpriteImagePanel(temp1, systemProvider);
            foreGroundOne.Width = 0.25f;
            foreGroundOne.Height = 0.7f;
            foreGroundOne.Y = 0.1f;
            
            toggleOnionSkinButton.AddChild(foreGroundOne);

            
            var temp2 = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("star");
            SpriteImagePanel foreGroundTwo = new SpriteImagePanel(temp2, systemProvider);
            foreGroundTwo.Width = 0.25f;
            foreGroundTwo.Height = 0.7f;
            foreGroundTwo.Y = 0.1f;
            foreGroundTwo.X = 0.1f;
            
            toggleOnionSkinButton.AddChild(foreGroundTwo);
            #endregion
            
            // The exit button is added to the title bar last, and its placement and behaviour come
            // from ExitButton itself.
            var exitButton = new ExitButton(systemProvider);
            titleBar.AddChild(exitButton);
        }
    }
}
