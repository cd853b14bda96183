/*
 * Builds the level editor's quick-access column: a vertically scrolling flow panel of entity
 * buttons, plus a small context menu. The flow panel's ItemsSource is bound to Entities, and
 * because this screen is its own template selector, each item becomes a button through
 * ConstructForData. A button's style variant follows that entity's Selected flag. The context menu
 * shows an overview button and a sprite-editor button. Its visibility and Y position are bound to
 * EntitySelected and ContextMenuYPos. It is hosted in a measurement control whose reference is
 * handed to the model.
 */
using Newtonsoft.Json;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules.ContextMenuModule;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Binding.Converters;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Event arguments that carry the AvailableEntityVM chosen in the quick-access list.
    /// </summary>
    public class SelectedAvailableEntityArgs : EventArgs
    {
        public AvailableEntityVM SelectedEntity { get; set; }

        public SelectedAvailableEntityArgs(AvailableEntityVM selectedEntity)
        {
            SelectedEntity = selectedEntity;
        }
    }

    /// <summary>
    /// Implementing IUITemplateSelector lets the flow panel call ConstructForData on this screen
    /// for each bound item.
    /// </summary>
    public class QuickAccessEntityScreen : UIControl, IUITemplateSelector
    {
        LevelEditorVM LevelEditorModel;
        FlowPanel toolbarEntitiesFlowPanel;
        Button selectedButton;
        /// <summary>
        /// Empty control placed after the flow panel that parents the context menu; the model
        /// receives this reference in the constructor.
        /// </summary>
        UIControl measurmentForContextMenu;
        ContextMenuPanel contextMenu;
        Button currentSelectedEntityButton;

        private IAssetCacheSystem assetCache;

        #region Fields

        QuickAccessEntityVM model;

        /// <summary>
        /// Passed to BoolToIntConverter with selectedVariant, so an unselected entity button uses
        /// style variant 3 and a selected one uses 5.
        /// </summary>
        private int notSelectedVariant = 3;
        private int selectedVariant = 5;

        #endregion
        /// <summary>
        /// Builds no children and leaves model, assetCache and the panels null.
        /// </summary>
        public QuickAccessEntityScreen(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        /// <summary>
        /// Order matters here: assetCache must be fetched before the sprite lookups, and model must
        /// be assigned before it receives measurmentForContextMenu.
        /// </summary>
        public QuickAccessEntityScreen(QuickAccessEntityVM model, LevelEditorVM levelmodel, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            LevelEditorModel = levelmodel;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

            ScrollPanel scrollpanel = new ScrollPanel(systemProvider);
            scrollpanel.VerticalScrollEnabled = true;
            scrollpanel.Height = 1.0f;
            // The scroll panel is 1.15 wide and shifted left by 0.125, and its 0.15 left padding
            // pulls the content back inside.
            scrollpanel.X = -0.125f;
            scrollpanel.Width = 1.15f;
            scrollpanel.Padding = new Microsoft.Xna.Framework.Vector4(0.15f, 0, 0, 0f);
            AddChild(scrollpanel);

            UIControl mainControl = new UIControl(systemProvider);
            mainControl.HeightType = DimensionType.Auto;
            mainControl.Width = 1;
            scrollpanel.AddChild(mainControl);

            toolbarEntitiesFlowPanel = new FlowPanel(systemProvider);
            toolbarEntitiesFlowPanel.Direction = StackPanelDirection.Vertical;
            toolbarEntitiesFlowPanel.X = 0;
            toolbarEntitiesFlowPanel.UIStyleVariant = 0;
            toolbarEntitiesFlowPanel.HorizontalFlowSpacing = 0.01f;
            toolbarEntitiesFlowPanel.VerticalFlowSpacing = 0.01f;
            toolbarEntitiesFlowPanel.HeightType = DimensionType.Auto;
            // Together with ItemsSourceTemplate = this, every entry of Entities is built into a
            // button by ConstructForData.
            toolbarEntitiesFlowPanel.AddBinding(new DataBinding("ItemsSource", "Entities", systemProvider));
            toolbarEntitiesFlowPanel.ItemsSourceTemplate = this;
            mainControl.AddChild(toolbarEntitiesFlowPanel);

            measurmentForContextMenu = new UIControl(systemProvider);
            mainControl.AddChild(measurmentForContextMenu);

            contextMenu = new ContextMenuPanel(systemProvider);
            contextMenu.lowerLeftButton.IsVisible = true;
            // The menu is shown only while EntitySelected is true.
            contextMenu.AddBinding(new DataBinding("UIIsVisible", "EntitySelected", systemProvider));
            // A click on the upper-left button is routed to goToOverview and a click on the
            // lower-left button to goToSpriteEditor, while presses on both go to
            // handleInputPressed.
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("goToOverview", "ButtonClicked", systemProvider));
            contextMenu.upperLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            contextMenu.lowerLeftButton.AddEventBinding(new SimpleEventBinding("goToSpriteEditor", "ButtonClicked", systemProvider));
            contextMenu.lowerLeftButton.AddEventBinding(new SimpleEventBinding("handleInputPressed", "ButtonPressed", systemProvider));
            contextMenu.upperLeftButton.Height = 0.5f;
            contextMenu.upperLeftButton.Width = 0.5f;
            contextMenu.lowerLeftButton.Height = 0.5f;
            contextMenu.lowerLeftButton.Width = 0.5f;
            contextMenu.upperLeftButton.X = -0.1f;
            contextMenu.lowerLeftButton.X = -0.1f;
            contextMenu.upperRightButton.IsVisible = false;
            var spriteRef = assetCache.LoadAssetBySpecialName<SpriteImage>("sprTool_pencil");
            // Assumes the second child of each context-menu button is a SpriteImagePanel; any
            // other type makes this cast throw InvalidCastException.
            SpriteImagePanel spriteImagePanel = (SpriteImagePanel)contextMenu.lowerLeftButton.Children[1];
            spriteImagePanel.SpriteImage = spriteRef;
            var spriteRef2 = assetCache.LoadAssetBySpecialName<SpriteImage>("overview");
            SpriteImagePanel spriteImagePanel2 = (SpriteImagePanel)contextMenu.upperLeftButton.Children[1];
            spriteImagePanel2.SpriteImage = spriteRef2;
            contextMenu.X = 0.4f;
            contextMenu.upperRightButton.IsVisible = false;
            contextMenu.lowerRightButton.IsVisible = false;
            contextMenu.HeightType = DimensionType.Relative;
            contextMenu.Width = 0.475f;
            contextMenu.Height = 0.475f;
            model.measurmentForContextMenu = measurmentForContextMenu;
            // Takes the menu's vertical position from the model, so it can be placed beside the
            // selected entity.
            contextMenu.AddBinding(new DataBinding("UIYPosition", "ContextMenuYPos", systemProvider));
            measurmentForContextMenu.AddChild(contextMenu);
        }

        /// <summary>
        /// Adds nothing and defers entirely to the base rendering.
        /// </summary>
        protected override void HandleCalculateTextureRenderQuads(Microsoft.Xna.Framework.Matrix world, Microsoft.Xna.Framework.GameTime gameTime, bool forceRecalculation, ref List<DrawCommandBase> drawCommands, ref int currentControlDepth)
        {
            base.HandleCalculateTextureRenderQuads(world, gameTime, forceRecalculation, ref drawCommands, ref currentControlDepth);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {
            // Throws InvalidCastException if the template is given any item that is not an
            // AvailableEntityVM.
            AvailableEntityVM avl = (AvailableEntityVM)dataContext;

            Button entityButton = new Button(systemProvider);
            entityButton.Width = 0.475f;
            entityButton.Height = 0.475f;
            entityButton.AddBinding(new DataBinding("UIStyleVariant", "Selected", systemProvider));
            // DataBindings[0] is the UIStyleVariant binding only because it was added first.
            // Reordering the AddBinding calls would attach these converters to the wrong bindings.
            entityButton.DataBindings[0].DataConverter = new BoolToIntConverter(selectedVariant, notSelectedVariant);
            entityButton.AddBinding(new DataBinding("UIBackgroundSkinColor", "Selected", systemProvider));
            // Both colours are white, so the background colour stays white whether or not the
            // entity is selected.
            entityButton.DataBindings[1].DataConverter = new BoolToColorConverter(Microsoft.Xna.Framework.Color.White, Microsoft.Xna.Framework.Color.White);
            entityButton.AddEventBinding(new SimpleEventBinding("HandleClick", "ButtonClicked", systemProvider));
            entityButton.HeightType = DimensionType.Relative;
            // Setting DataContext makes Selected, DefaultFrame and the HandleClick event resolve
            // against this one entity.
            entityButton.DataContext = avl;

            SpriteImagePanel spr = new SpriteImagePanel(systemProvider);
            spr.AddBinding(new DataBinding("SpriteImagePanelSpriteImage", "DefaultFrame", systemProvider));
            // A 0.85 sprite offset by 0.08 leaves a 0.07 margin on the far side (1 - 0.85 - 0.08).
            spr.Width = 0.85f;
            spr.Height = 0.85f;
            spr.X = 0.08f;
            spr.Y = 0.08f;
            entityButton.AddChild(spr);

            return entityButton;
        }
    }
}
