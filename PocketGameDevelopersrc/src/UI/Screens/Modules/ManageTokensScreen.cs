/*
 * Builds a token-management screen from a styled backdrop, a light grey panel inset from the
 * edges, a title label and a vertical list panel for entries. The model-taking constructor does
 * all the layout and keeps the model and asset cache in fields. The one-argument constructor adds
 * no children. The list panel is added here with no entries in it.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;


namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Has no members besides a parameterless constructor.
    /// </summary>
    public class ManageTokensModel
    {
        public ManageTokensModel()
        {
        }
    }
    public class ManageTokensScreen : CaldaTra.UI.UIControl
    {
        private ManageTokensModel model;
        private CaldaTra.Engine.Systems.IAssetCacheSystem assetCache;

        public ManageTokensScreen(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public ManageTokensScreen(ManageTokensModel model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.model = model;
            assetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            UIControl bg = new UIControl(systemProvider);
            bg.UIStyleVariant = 4;
            AddChild(bg);
            UIControl main = new UIControl(systemProvider);
            main.UIStyleVariant = 3;
            main.BackgroundSkinColor = new Color(230, 230, 230);
            // Width 0.9 at X 0.05 and height 0.95 at Y 0.025 leave equal margins on each side:
            // 0.05 left and right, 0.025 top and bottom.
            main.Width = 0.9f;
            main.Height = 0.95f;
            main.X = 0.05f;
            main.Y = 0.025f;
            AddChild(main);

            TextBlock titleText = new TextBlock(systemProvider);
            titleText.X = 0.4f;
            titleText.Y = 0.01f;
            titleText.Text = "Feature List.";
            titleText.Width = 0.2f;
            titleText.TextColor = new Color(102, 102, 102);
            main.AddChild(titleText);

            var list = new StackPanel(systemProvider);
            list.Direction = StackPanelDirection.Vertical;
            list.Width = 1.0f;
            list.Height = 0.8f;
            list.Y = 0.1f;
            list.X = 0.1f;
            list.StackSpacing = 0.05f;
            main.AddChild(list);

        }

    }
}
