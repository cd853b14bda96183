/*
 * Builds the battle screen's whole layout in the constructor. The layout has a background image
 * and a top panel with the player picture and a health bar. A bottom panel holds a second health
 * bar, a mana button and the action buttons. The screen also gets the combat log and an exit
 * button. The shared TrashModel1 receives the top health bar's model and the combat log model, and
 * is also handed to the action buttons' model so that their clicks can reach it.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.CombatLog;
using PocketGameDeveloper.src.UI.Screens.TrashUILearning.TrashActionButtons.ResourceBar;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;


namespace PocketGameDeveloper.src.UI.Screens.TrashUILearning
{
    public class TrashScreen1 : UIControl
    {
        IAssetCacheSystem AssetCache;
        private object assetCache;
        public TrashScreen1(TrashModel1 model, ISystemProvider systemProvider) : base(systemProvider)
        {
            AssetCache = systemProvider.GetSystem<IAssetCacheSystem>();
            IFilePathSystem filePathSystem = systemProvider.GetSystem<IFilePathSystem>();


            ObjectHandle<STexture> backgroundLevelTexture = AssetCache.LoadAssetBySpecialName<STexture>("cloud_background");
            ImagePanel level1BGTexture = new ImagePanel(backgroundLevelTexture, systemProvider);
            level1BGTexture.ImageFillOptions = AspectRatioFillOptions.Fill;
            AddChild(level1BGTexture);

            
            // create panel for top window and player sprite.
            UIControl topPanelBackground = new UIControl(systemProvider);
            topPanelBackground.BackgroundSkinColor = Color.SlateGray;
            topPanelBackground.X = 0.3f;
            topPanelBackground.Y = 0.1f;
            topPanelBackground.Width = 0.3f;
            topPanelBackground.Height = 0.6f;
            topPanelBackground.UIStyleVariant = 2;

            ObjectHandle<STexture> playerPicture = AssetCache.LoadAssetBySpecialName<STexture>("cardanis");
            ImagePanel playerImage = new ImagePanel(playerPicture, systemProvider);
            topPanelBackground.AddChild(playerImage);

            // Maximum 10, so this bar starts full at "10 / 10". Only this model is passed to
            // TrashModel1. The bottom health bar further down gets its own separate model with the
            // same values.
            ResourceBarViewModel healthModel = new ResourceBarViewModel(10, "Health", systemProvider);
            model.SetResourceModel(healthModel);
            ResourceBarView health = new ResourceBarView(healthModel, systemProvider);
            // DataContext is set to the same model the constructor received. The view's bindings
            // read HealthPercentage and ResourceCurrentcomparedToMax from the DataContext, while
            // its name label comes from the constructor argument.
            health.DataContext = healthModel;

            // ResourceName, ResourceInt and ResourceBar are public fields of the view, which lets
            // the screen style those parts after construction.
            health.ResourceName.TextColor = Color.White;
            health.VerticalAlignment = VerticalAlignment.Top;
            health.HorizontalAlignment = HorizontalAlignment.Center;
            health.ResourceBar.BackgroundSkinColor = Color.Red;
            health.UIStyleVariant = 2;
            health.ResourceName.X = 0.02f;
            health.ResourceInt.X = 0.8f;



            health.Height = 0.1f;
            topPanelBackground.AddChild(health);


            
            AddChild(topPanelBackground);

            

            // create panel for bottom window
            UIControl bottomPanelBackground = new UIControl(systemProvider);
            bottomPanelBackground.BackgroundSkinColor = Color.White;
            bottomPanelBackground.Width = 1.0f;
            bottomPanelBackground.Height = 0.25f;
            bottomPanelBackground.HorizontalAlignment = HorizontalAlignment.Center;
            bottomPanelBackground.VerticalAlignment = VerticalAlignment.Bottom;
            bottomPanelBackground.UIStyleVariant = 3;

            AddChild(bottomPanelBackground);

            UIControl insideBackGroundPanel = new UIControl(systemProvider);
            insideBackGroundPanel.BackgroundSkinColor = Color.Black;
            insideBackGroundPanel.Width = 0.97f;
            insideBackGroundPanel.Height = 0.8f;
            insideBackGroundPanel.HorizontalAlignment = HorizontalAlignment.Center;
            insideBackGroundPanel.VerticalAlignment = VerticalAlignment.Center;
            insideBackGroundPanel.UIStyleVariant = 2;

            bottomPanelBackground.AddChild(insideBackGroundPanel);

            // combatlog resource bar
            ResourceBarViewModel healthBarModel = new ResourceBarViewModel(10, "Health", systemProvider);
            ResourceBarView healthBarView = new ResourceBarView(healthBarModel, systemProvider);
            healthBarView.DataContext = healthBarModel;
            

            healthBarView.X = 0.01f;
            healthBarView.Y = 0.1f;
            healthBarView.Height = 0.35f;
            healthBarView.Width = 0.4f;
            healthBarView.ResourceBar.BackgroundSkinColor = Color.Red;
            healthBarView.UIStyleVariant = 2;
            healthBarView.ResourceName.X = 0.02f;
            healthBarView.ResourceInt.X = 0.82f;
            
            
            insideBackGroundPanel.AddChild(healthBarView);



            // A Button used as a labelled panel. Unlike the action buttons, no event bindings are
            // added to it here.
            Button logPanelBackground = new Button(systemProvider);
            logPanelBackground.X = 0.01f;
            logPanelBackground.Y = 0.5f;
            logPanelBackground.Height = 0.35f;
            logPanelBackground.Width = 0.4f;
            logPanelBackground.BackgroundSkinColor = Color.Blue;
            logPanelBackground.UIStyleVariant = 2;
            insideBackGroundPanel.AddChild(logPanelBackground);
            TextBlock text = new TextBlock(systemProvider);
            text.Text = "Mana";
            text.HorizontalAlignment = HorizontalAlignment.Left;
            text.VerticalAlignment = VerticalAlignment.Center;
            logPanelBackground.AddChild(text);

            

            // Add the Action Model and Panel
            ActionButtonModel actionButtonsVM = new ActionButtonModel(systemProvider, model);
            ActionButtonPanel actionButtonsPanel = new ActionButtonPanel(systemProvider);
            // The panel's AllActions binding is read from this DataContext to produce one button
            // per action.
            actionButtonsPanel.DataContext = actionButtonsVM;


            insideBackGroundPanel.AddChild(actionButtonsPanel);

            // Combat Log
            CombatLogModel combatLogModel = new CombatLogModel(systemProvider);
            CombatLogPanel combatLog = new CombatLogPanel(systemProvider);
            combatLog.DataContext = combatLogModel;
            model.SetLog(combatLogModel);

            // The combat log is added to the screen itself, not to the bottom panel.
            AddChild(combatLog);



            // Exit
            Modules.ExitButton exitButton = new PocketGameDeveloper.src.UI.Screens.Modules.ExitButton(systemProvider);
            AddChild(exitButton);
        }
    }
}
