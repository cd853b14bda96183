/*
 * Shows the tower defense game-over screen and reports when the game has ended. GameOver builds
 * the ending model and screen, opens a new UI screen through the configured UI manager's screen
 * manager, and transitions to it; the endGameScreenIsOpen flag makes repeated calls show only one
 * screen. The screen's close button calls back into GameEndScreenClosed, which clears the flag and
 * raises OnGameEnded. LevelEnd closes an open screen by stepping back without raising the event.
 * The UI manager and X texture properties must resolve before GameOver runs.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class TowerDefenseGameLifeCycle : ComponentBase, IGameLifecycleReporting, IGameStateMessageHandler
    {
        /// <summary>
        /// Raised only from GameEndScreenClosed, with null event args.
        /// </summary>
        public event EventHandler OnGameEnded;
        public const string PropertyNameCTowerDefenseLifecycleUIManager = "CTowerDefenseLifeCycle_UIManager";
        private PropertyMetadata<ObjectHandle<CUIManager>> CTowerDefenseLifeCycleUIManagerMetadata;
        private Property<ObjectHandle<CUIManager>> CTowerDefenseLifeCycleUIManagerProperty;
        public ObjectHandle<CUIManager> CTowerDefenseUIManager
        {
            get { return this.CTowerDefenseLifeCycleUIManagerProperty.Value; }
            set { this.CTowerDefenseLifeCycleUIManagerProperty.Value = value; }
        }

        public const string PropertyNameXButtonTexture = "CTopDownLifeCycle_XButtonTexture";
        private PropertyMetadata<ObjectHandle<STexture>> XButtonTextureMetadata;
        private Property<ObjectHandle<STexture>> XButtonTextureProperty;
        public ObjectHandle<STexture> XButtonTexture
        {
            get { return this.XButtonTextureProperty.Value; }
            set { this.XButtonTextureProperty.Value = value; }
        }

        public TowerDefenseGameLifeCycle(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Wraps the given UI manager and texture in handles from the asset cache and stores them
        /// in the two properties.
        /// </summary>
        public TowerDefenseGameLifeCycle(CUIManager uiManager, STexture xButtonTexture, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.CTowerDefenseUIManager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CUIManager>(uiManager);
            this.XButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(xButtonTexture);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            CTowerDefenseLifeCycleUIManagerMetadata = this.CreateProperty<ObjectHandle<CUIManager>>(PropertyNameCTowerDefenseLifecycleUIManager, "category", "description", true, null);
            this.CTowerDefenseLifeCycleUIManagerProperty = this.GetProperty<ObjectHandle<CUIManager>>(CTowerDefenseLifeCycleUIManagerMetadata);


            XButtonTextureMetadata = this.CreateProperty<ObjectHandle<STexture>>(PropertyNameXButtonTexture, "category", "description", true, null);
            this.XButtonTextureProperty = this.GetProperty<ObjectHandle<STexture>>(XButtonTextureMetadata);
        }

        /// <summary>
        /// True from GameOver until the screen is closed or the level ends.
        /// </summary>
        private bool endGameScreenIsOpen = false;
        public void GameOver(string gameOverMessage)
        {
            if (!this.endGameScreenIsOpen)
            {
                this.endGameScreenIsOpen = true;
                TowerDefenseGameEndingModel model = new TowerDefenseGameEndingModel(gameOverMessage);
                // GameEndScreenClosed is passed as the close callback; the screen steps the screen
                // manager back itself before calling it.
                var gameOverView = new TowerDefenseGameEndingScreen(model, XButtonTexture.Ref, GameEndScreenClosed, systemProvider);

                ScreenManager screenMan = CTowerDefenseUIManager.Ref.ScreenManager.Ref;
                ObjectHandle<UIScreen> uiScreen = screenMan.ActivateNewScreen();
                uiScreen.Ref.AddChild(gameOverView);
                // The new screen gets the ending view as a child before the transition, and both
                // extra transition arguments are null.
                screenMan.TransitionTo(uiScreen, null, null);
            }
        }

        public void GameEndScreenClosed()
        {
            this.endGameScreenIsOpen = false;
            if (OnGameEnded != null)
                OnGameEnded.Invoke(this, null);
        }

        public void LevelStart()
        {

        }

        /// <summary>
        /// Clears the flag and steps back but does not call GameEndScreenClosed, so OnGameEnded is
        /// not raised for a screen closed this way.
        /// </summary>
        public void LevelEnd()
        {
            if (this.endGameScreenIsOpen)
            {
                this.endGameScreenIsOpen = false;
                CTowerDefenseUIManager.Ref.ScreenManager.Ref.TransitionBack();
            }
        }
    }

}
