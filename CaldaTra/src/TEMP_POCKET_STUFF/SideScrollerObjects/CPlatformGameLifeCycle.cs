using System;
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Properties;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects
{
    /// <summary>
    /// Tracks whether the end-of-game screen is open and raises OnGameEnded when it is reported
    /// closed.
    /// </summary>
    public class CPlatformGameLifeCycle : ComponentBase, IGameLifecycleReporting, IGameStateMessageHandler
    {
        /// <summary>
        /// Leaves both handle properties at their defaults. This constructor is used when the
        /// values come from the property system instead of the caller.
        /// </summary>
        public CPlatformGameLifeCycle(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public CPlatformGameLifeCycle(CUIManager uiManager, STexture xButtonTexture, ISystemProvider systemProvider) : base(systemProvider)
        {
            // Stores cache handles rather than the raw assets. The property setters assume
            // InitializeProperties has already created the backing properties.
            CPlatformGameUIManager = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CUIManager>(uiManager);
            XButtonTexture = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(xButtonTexture);
        }

        #region CPlatformGameUIManager

        /// <summary>
        /// Name of the CPlatformGameLifecycleUIManagerProperty object.
        /// </summary>
        public const string PropertyNameCPlatformGameLifecycleUIManager = "CPlatformGameLifecycle_UIManager";

        /// <summary>
        /// MetaData related to the CPlatformGameLifecycleUIManagerProperty.
        /// </summary>
        private PropertyMetadata<ObjectHandle<CUIManager>> CPlatformGameLifecycleUIManagerMetadata;

        /// <summary>
        /// The CPlatformGameLifecycleUIManagerProperty of this object.
        /// </summary>
        private Property<ObjectHandle<CUIManager>> CPlatformGameLifecycleUIManagerProperty;

        /// <summary>
        /// Accessor for the CPlatformGameLifecycleUIManagerProperty data.
        /// </summary>
        public ObjectHandle<CUIManager> CPlatformGameUIManager
        {
            get { return CPlatformGameLifecycleUIManagerProperty.Value; }
            set { CPlatformGameLifecycleUIManagerProperty.Value = value; }
        }

        #endregion


        /// <summary>
        /// Name of the textureProperty object.
        /// </summary>
        public const string PropertyNameXButtonTexture = "CPlatformGameLifecycle_XButtonTexture";

        /// <summary>
        /// MetaData related to the XButtonTextureProperty.
        /// </summary>
        private PropertyMetadata<ObjectHandle<STexture>> XButtonTextureMetadata;

        /// <summary>
        /// The textureProperty of this object.
        /// </summary>
        private Property<ObjectHandle<STexture>> XButtonTextureProperty;

        /// <summary>
        /// Accessor for the XButtonTextureProperty data.
        /// </summary>
        public ObjectHandle<STexture> XButtonTexture
        {
            get { return XButtonTextureProperty.Value; }
            set { XButtonTextureProperty.Value = value; }
        }



        public override void InitializeProperties()
        {
            // The base properties are registered first, and these properties must exist before the
            // accessors are used, or they would dereference a null property.
            base.InitializeProperties();

            //create metadata and property.
            CPlatformGameLifecycleUIManagerMetadata = CreateProperty<ObjectHandle<CUIManager>>(PropertyNameCPlatformGameLifecycleUIManager, "category", "description", true, null);

            //get property.
            CPlatformGameLifecycleUIManagerProperty = GetProperty<ObjectHandle<CUIManager>>(CPlatformGameLifecycleUIManagerMetadata, false);


            //create metadata and property.
            XButtonTextureMetadata = CreateProperty<ObjectHandle<STexture>>(PropertyNameXButtonTexture, "category", "description", true, null);

            //get property.
            XButtonTextureProperty = GetProperty<ObjectHandle<STexture>>(XButtonTextureMetadata, false);
        }


        /// <summary>
        /// Guards against reacting more than once when GameOver is reported repeatedly while the
        /// screen is already up.
        /// </summary>
        private bool endGameScreenIsOpen = false;


        /// <summary>
        /// Notify this object that the player has won or lost the game, and the reason why.
        /// </summary>
        /// <param name="gameOverMessage">Message / Reason that the player has lost.</param>
        public void GameOver(string gameOverMessage, Dictionary<ulong, ObjectHandle<CCollectable>> collectables, Dictionary<ulong, int> numCollected)
        {
            // Repeated calls while the screen is open have no further effect. The message and
            // collectable arguments are not used here.
            if (!endGameScreenIsOpen)
            {
                endGameScreenIsOpen = true;
            }
        }

        public event EventHandler OnGameEnded;

        /// <summary>
        /// Raises OnGameEnded even if the screen was not recorded as open, so callers get the event
        /// on every close report.
        /// </summary>
        public void GameEndScreenClosed()
        {
            endGameScreenIsOpen = false;
            // The event is sent with null event arguments, so handlers must not rely on them.
            if (OnGameEnded != null) { OnGameEnded(this, null); }
        }




        /// <summary>
        /// Notify this object that the level is starting.
        /// </summary>
        public void LevelStart()
        {
            //Nothing to do here.
        }

        /// <summary>
        /// Notify this object that the level is closing.
        /// </summary>
        public void LevelEnd()
        {
            //only close the 'end game' screen if it's still open.
            if (endGameScreenIsOpen)
            {
                //set the screen flag.
                endGameScreenIsOpen = false;
            }
        }
    }
}
