/*
 * Shows a game-over screen and takes it down again. GameOver reads the screen's asset ID from game
 * metadata, loads the screen through the asset cache, transitions the assigned UI manager's screen
 * manager to it and marks it open. While the screen is open, further GameOver calls do nothing.
 * LevelEnd closes the screen with TransitionBack, and GameEndScreenClosed clears the flag and
 * raises OnGameEnded for listeners.
 */
using System;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using Microsoft.Xna.Framework;
using CaldaTra.UI;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class GenericGameLifeCycle : ComponentBase, IGameLifecycleReporting, IGameStateMessageHandler
    {

        public event EventHandler OnGameEnded; //this is used for when you have more than one component to deal with after the level has ended 

        public const string PropertyNameGenericLifeCycleUIManager = "CGenericLifeCycle_UIManager";
        private PropertyMetadata<ObjectHandle<CUIManager>> GenericLifeCycleUIManagerMetadata;
        /// <summary>
        /// Designer-assigned UI manager whose ScreenManager performs both transitions; it must be
        /// set before GameOver or LevelEnd opens or closes a screen.
        /// </summary>
        private Property<ObjectHandle<CUIManager>> GenericLifeCycleUIManagerProperty;

        public ObjectHandle<CUIManager> cuimanager
        {
            get { return GenericLifeCycleUIManagerProperty.Value; }
            set { GenericLifeCycleUIManagerProperty.Value = value; }
        }

        /// <summary>
        /// Prevents stacking game-over screens; set only when a screen is actually transitioned to.
        /// </summary>
        bool endGameScreenIsOpen;

        public GenericGameLifeCycle(ISystemProvider systemProvider) : base(systemProvider)
		{
		}

        public GenericGameLifeCycle(CUIManager uiManager, ISystemProvider systemProvider) : base(systemProvider)
        {
            // Turns the given UI manager into a handle through the asset cache and stores it in
            // the property.
            cuimanager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CUIManager>(uiManager);
        }


        /// <summary>
        /// The metadata value must parse as a ulong, otherwise ulong.Parse throws. Blank or missing
        /// metadata, or an ID of 0, leaves the flag clear and shows nothing.
        /// </summary>
        public void   GameOver(string gameOverMessage, Dictionary<ulong, ObjectHandle<CCollectable>> collectables = null, Dictionary<ulong, int> numCollected = null)
        {
            if (!endGameScreenIsOpen)
            {
                string value;
                bool gotValue = systemProvider.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("UIGameOverID", out value) && !string.IsNullOrWhiteSpace(value);

                if (gotValue)
                {
                    ulong loseScreenUIID = ulong.Parse(value);
                    if (loseScreenUIID != 0)
                    {
                        endGameScreenIsOpen = true;
                        IAssetCacheSystem cache = systemProvider.GetSystem<IAssetCacheSystem>();
                        ObjectHandle<UIScreen> uiscreenobj = cache.LoadObject<UIScreen>(loseScreenUIID);
                        ScreenManager screenmanager = cuimanager.Ref.ScreenManager.Ref;
                        screenmanager.TransitionTo(uiscreenobj);


                    }


                }

            }

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            
            GenericLifeCycleUIManagerMetadata = CreateProperty<ObjectHandle<CUIManager>>(GenericGameLifeCycle.PropertyNameGenericLifeCycleUIManager, "category", "description", true, null);
            GenericLifeCycleUIManagerProperty = GetProperty<ObjectHandle<CUIManager>>(GenericLifeCycleUIManagerMetadata, false);
        
           }

        public void GameEndScreenClosed() //when you have more than component that needs to end the end the game from signalling
        {
            // Clears the flag without any screen transition, then notifies subscribers with null
            // event args.
            endGameScreenIsOpen = false;

            if (OnGameEnded != null)
            {
                OnGameEnded.Invoke(this, null);
            }
        }

        public void LevelStart()
        {

        }

        public void LevelEnd() //when the endgame screen closes so game can resume as normal
        {
            // Acts only if GameOver opened a screen, so a level that ends normally leaves the
            // screen stack untouched.
            if (endGameScreenIsOpen)
            {
                endGameScreenIsOpen = false;
                cuimanager.Ref.ScreenManager.Ref.TransitionBack();
            }
        }


    }

}
