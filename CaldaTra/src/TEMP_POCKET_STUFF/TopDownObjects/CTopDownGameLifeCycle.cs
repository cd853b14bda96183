/*
 * Shows an end-of-game screen through a UI manager's screen manager and reports when the player
 * has closed it. GameOver builds a model and ending screen, opens a fresh screen, adds the ending
 * screen as its child and transitions to it. The ending screen is given GameEndScreenClosed as its
 * close callback, which raises OnGameEnded. LevelEnd backs out of the screen if it is still open.
 * The endGameScreenIsOpen flag is the shared state tying these calls together, and the two asset
 * handles are backed by properties created in InitializeProperties.
 */
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using System;
using System.Collections.Generic;
using CaldaTra.UI;

namespace CaldaTra.TEMP_POCKET_STUFF.TopDownObjects
{
    public class CTopDownGameLifeCycle : ComponentBase, IGameLifecycleReporting, IGameStateMessageHandler
    {
        public event EventHandler OnGameEnded;

        public const string PropertyNameCTopDownLifecycleUIManager = "CTopDownGameLifeCycle_UIManager";
        PropertyMetadata<ObjectHandle<CUIManager>> CTopDownGameLifeCycleUIManagerMetadata;
        Property<ObjectHandle<CUIManager>> CTopDownGameLifeCycleUIManagerProperty;
        public ObjectHandle<CUIManager> CTopDownGameUIManager { get => CTopDownGameLifeCycleUIManagerProperty.Value; set => CTopDownGameLifeCycleUIManagerProperty.Value = value; }

        public const string PropertyNameXButtonTexture = "CTopDownGameLifeCycle_XButtonTexture";
        PropertyMetadata<ObjectHandle<STexture>> XButtonTextureMetadata;
        Property<ObjectHandle<STexture>> XButtonTextureProperty;
        public ObjectHandle<STexture> XButtonTexture { get => XButtonTextureProperty.Value; set => XButtonTextureProperty.Value = value; }

        /// <summary>
        /// Set by GameOver and cleared by GameEndScreenClosed or LevelEnd, so repeated GameOver
        /// calls cannot stack extra ending screens.
        /// </summary>
        private bool endGameScreenIsOpen = false;

        public CTopDownGameLifeCycle(ISystemProvider systemProvider) : base(systemProvider) { }

        public CTopDownGameLifeCycle(CUIManager uiManager, STexture xButtonTexture, ISystemProvider systemProvider) : base(systemProvider)
        {
            // Stores asset cache handles rather than the objects themselves; GameOver reaches them
            // through .Ref.
            CTopDownGameUIManager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(uiManager);
            XButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(xButtonTexture);
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

            // Defaults to a null handle, and GameOver dereferences both handles without checking,
            // so they must be assigned before a game can end.
            CTopDownGameLifeCycleUIManagerMetadata = this.CreateProperty(PropertyNameCTopDownLifecycleUIManager, "category", "description", true, (ObjectHandle<CUIManager>)null);
            CTopDownGameLifeCycleUIManagerProperty = this.GetProperty(CTopDownGameLifeCycleUIManagerMetadata);

            XButtonTextureMetadata = this.CreateProperty(PropertyNameXButtonTexture, "category", "description", true, (ObjectHandle<STexture>)null);
            XButtonTextureProperty = this.GetProperty(XButtonTextureMetadata);
        }

        public void GameOver(string gameOverMessage, Dictionary<ulong, ObjectHandle<CCollectable>> collectables, Dictionary<ulong, int> numCollected)
        {
            // A second call while the screen is open is dropped along with its message and counts.
            if (!endGameScreenIsOpen)
            {
                endGameScreenIsOpen = true;
                TopDownGameEndingModel model = new TopDownGameEndingModel(gameOverMessage);
                TopDownGameEndingScreen screen = new TopDownGameEndingScreen(model, XButtonTexture.Ref, collectables, numCollected, GameEndScreenClosed, systemProvider);

                var manager = CTopDownGameUIManager.Ref.ScreenManager.Ref;
                // The newly activated screen only serves as a container, and the transition then
                // targets it with no extra arguments.
                var handle = manager.ActivateNewScreen();
                handle.Ref.AddChild(screen);

                manager.TransitionTo(handle, null, null);
            }
        }

        public void GameEndScreenClosed()
        {
            endGameScreenIsOpen = false;
            OnGameEnded?.Invoke(this, null);
        }

        #region IGameLifecycleReporting

        public void LevelStart()
        {

        }

        public void LevelEnd()
        {
            // Backs out only if the ending screen is still open, and clears the flag without
            // raising OnGameEnded.
            if (endGameScreenIsOpen)
            {
                endGameScreenIsOpen = false;
                CTopDownGameUIManager.Ref.ScreenManager.Ref.TransitionBack(null, null, true);
            }
        }

        #endregion
    }
}
