/*
 * Keeps a game's HUD state in named engine properties and provides click handlers that switch
 * scenes and UI screens. InitializeProperties must run before any accessor or helper is used,
 * because every wrapper property reads a Property<T> field that stays null until then. It creates
 * each property with its default, gives fourteen of them a display label in propertyToNameMapping,
 * and lists the same fourteen in UIBindableProperties. Callers then change values through helpers
 * such as addMoney or setNPCInfo. Buttons route clicks to loadScene, transitionToScreen or
 * transitionBack, and each returns at once if the input is already handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.UI.Widgets;
using CaldaTra.UI;
using CaldaTra.Engine;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Threading;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Animation;
using CaldaTra.TEMP_POCKET_STUFF.CapabilityComponents;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Model object whose state lives in engine Property&lt;T&gt; instances rather than plain
    /// fields, so each public property only passes through to its Property.Value.
    /// </summary>
    public class GenericUIButtonOverlayModel : BaseObject
    {
        /// <summary>
        /// Public delegate field rather than an event, so any holder of the model can assign,
        /// replace or invoke it directly; it carries a PlatformerButtonPressEventArgs.
        /// </summary>
        public EventHandler<PlatformerButtonPressEventArgs> OnButtonPressed;
        public const string buttonActionLevel = "Load Level";
        public const string buttonActionLoadSCreen = "Open UI Screen";
        /// <summary>
        /// These hold the same three action labels as GenericInGameUIButtonModel, where "Load
        /// Level" is the default button action.
        /// </summary>
        public const string buttonActionCloseScreen = "Close UI Screen";


        #region NPCProperty

        /// <summary>
        /// Each region pairs a property-name string, the metadata that CreateProperty returns, and
        /// the Property&lt;T&gt; fetched from that metadata. The string is the key under which
        /// InitializeProperties registers the property.
        /// </summary>
        public const string PropertyNameTopDownNPCText = "TopDownButtonOverlayModel_NPCText";
        private PropertyMetadata<string> TopDownNPCTextMetadata;
        private Property<string> npcTextProperty;
        public string NPCText
        {
            get { return npcTextProperty.Value; }
            set { npcTextProperty.Value = value; }
        }

        public const string PropertyNameTopDownShowNPCPanel = "TopDownButtonOverlayModel_ShowNPCPanel";
        private PropertyMetadata<bool> TopDownShowNPCPanelMetadata;
        private Property<bool> showNPCPanelProperty;
        public bool ShowNPCPanel
        {
            get { return showNPCPanelProperty.Value; }
            set { showNPCPanelProperty.Value = value; }
        }
        #endregion


        #region PlayerHealthBarNumberProperty

        public const string PlayerHealthNumber = "TopDownButtonOverlayModel_TopDownHealthBarNumber";
        private PropertyMetadata<float> CShooterhBarNumberMetadata;
        private Property<float> CShooterBarNumberProperty;

        /// <summary>
        /// Stored as float, while setPlayerHealth takes an int; it is labelled "Player Health" in
        /// propertyToNameMapping.
        /// </summary>
        public float CShooterHealthBarNumber
        {
            get { return CShooterBarNumberProperty.Value; }
            set { CShooterBarNumberProperty.Value = value; }
        }
        #endregion


        #region NPCImageProperty


        public const string PropertyNameNPCIconImage = "PlatformButtonOverlayModel_NPCIcon";
        private PropertyMetadata<ObjectHandle<STexture>> NPCIconImageMetaData;
        private Property<ObjectHandle<STexture>> NPCIconImageProperty;
        public ObjectHandle<STexture> NPCIconImage
        {
            get { return NPCIconImageProperty.Value; }
            set { NPCIconImageProperty.Value = value; }
        }


        public const string PropertyNameNPCIconRectangle = "TowerDefenseOverlayModelTowerImageSource";
        private PropertyMetadata<Rectangle> NPCIconImagePropertySourceMetaData;
        private Property<Rectangle> NPCIconImagePropertySourceProperty;
        public Rectangle NPCIconImagePropertySource
        {
            get { return NPCIconImagePropertySourceProperty.Value; }
            set { NPCIconImagePropertySourceProperty.Value = value; }
        }

        /// <summary>
        /// Labelled "NPC Image" in propertyToNameMapping, though it holds a SpriteAnimation handle;
        /// within this class only setNPCAniamtion writes it.
        /// </summary>
        public const string PropertyNameNPCAnimToPlay = "GenericUIProperty_NPCAnimToPlay";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> NPCAnimToPlayMetaData;
        private Property<ObjectHandle<SpriteAnimation>> NPCAnimToPlayProperty;
        public ObjectHandle<SpriteAnimation> NPCAnimToPlay
        {
            get { return NPCAnimToPlayProperty.Value; }
            set { NPCAnimToPlayProperty.Value = value; }
        }


        #endregion

        #region Player Info Properties
        /// <summary>
        /// Changes by exactly one per call through addKeyUI and useKey.
        /// </summary>
        public const string PropertyNamePlayerNumberofKeys = "GenericUIProperty_PlayerNumberofKeys";
        private PropertyMetadata<int> PlayerNumberofKeysPropertyMetaData;
        private Property<int> PlayerNumberofKeysProperty;

        public int PlayerNumberofKeys
        {
            get { return PlayerNumberofKeysProperty.Value; }
            set { PlayerNumberofKeysProperty.Value = value; }
        }



        public const string PropertyNamePlayerMoney = "GenericUIProperty_PlayerMoney";
        private PropertyMetadata<int> PlayerMoneyPropertyMetaData;
        private Property<int> PlayerMoneyProperty;

        public int PlayerMoney
        {
            get { return PlayerMoneyProperty.Value; }
            set { PlayerMoneyProperty.Value = value; }
        }




        public const string PropertyNamePlayerQuestObjs = "GenericUIProperty_QuestObjs";
        private PropertyMetadata<int> PlayerQuestObjsPropertyMetaData;
        private Property<int> PlayerQuestObjsProperty;

        public int QuestObjsCount
        {
            get { return PlayerQuestObjsProperty.Value; }
            set { PlayerQuestObjsProperty.Value = value; }
        }

        #endregion

        #region TowerDefense Game Properties
        /// <summary>
        /// Money, life, attack speed and range are floats, while wave number and tower cost are
        /// ints, so callers must pass matching types to the setters.
        /// </summary>
        public const string PropertyNameTDPlyaerMoneyNumber = "TowerDefenseOverlayModel_PlayerMoneyNumber";
        private PropertyMetadata<float> TDPlayerMoneyNumberMetaDad;
        private Property<float> TDPlayerMoneyNumberProperty;
        public float TDPlayerMoneyNumber
        {
            get { return TDPlayerMoneyNumberProperty.Value; }
            set { TDPlayerMoneyNumberProperty.Value = value; }
        }

        public const string PorpertyNameTDLifeNumber = "TowerDefenseOverlayModel_LifeNumber";
        private PropertyMetadata<float> TDLifeNumberMetaDad;
        private Property<float> TDLifeNumberProperty;
        public float TDLifeNumber
        {
            get { return TDLifeNumberProperty.Value; }
            set { TDLifeNumberProperty.Value = value; }
        }



        public const string PropertyNameTDWaveNumber = "TowerDefenseOverlayModel_waveNumber";
        private PropertyMetadata<int> TDwaveNumberMetaData;
        private Property<int> TDwaveNumberProperty;
        public int TDwaveNumber
        {
            get { return TDwaveNumberProperty.Value; }
            set { TDwaveNumberProperty.Value = value; }
        }



        /// <summary>
        /// Handle to the animation shown for the current tower; like the other handle-typed
        /// properties, it is created without a default argument.
        /// </summary>
        public const string PropertyNameTDcurrentTower = "TowerDefenseOverlayModel_currentTower";
        private PropertyMetadata<ObjectHandle<SpriteAnimation>> TDCurrentManagerTowerMetaData;
        private Property<ObjectHandle<SpriteAnimation>> TDCurrentTowerProperty;
        public ObjectHandle<SpriteAnimation> TDCurrentManagerTowerTower
        {
            get { return TDCurrentTowerProperty.Value; }
            set { TDCurrentTowerProperty.Value = value; }
        }

        public const string PropertyNameTowerImageSource = "TowerDefenseOverlayModelTowerImageSource";
        public const string PropertyNameTowerCost = "TowerDefenseOverlayModelTowerCost";
        private PropertyMetadata<int> TDTowerCostMetaData;
        private Property<int> TDTowerCostProperty;
        public int TDTowerCostNumber
        {
            get { return TDTowerCostProperty.Value; }
            set { TDTowerCostProperty.Value = value; }
        }


        public const string PropertyNameTowerAttackSpeed = "TowerDefenseOverlayModelTowerAttackSpeed";
        private PropertyMetadata<float> TDTowerAttackSpeedMetaData;
        private Property<float> TDTowerAttackSpeedProperty;
        public float TDTowerAttackSpeedNumber
        {
            get { return TDTowerAttackSpeedProperty.Value; }
            set { TDTowerAttackSpeedProperty.Value = value; }
        }


        public const string PropertyNameTowerRange = "TowerDefenseOverlayModelTowerRange";
        private PropertyMetadata<float> TDTowerRangeMetaData;
        private Property<float> TDTowerRangeProperty;
        public float TDTowerRangeNumber
        {
            get { return TDTowerRangeProperty.Value; }
            set { TDTowerRangeProperty.Value = value; }
        }


        #endregion

        private int initializationAttemptCount;
        /// <summary>
        /// Maps each registered property-name constant to the readable label shown for it; every
        /// InitializeProperties call builds it from scratch.
        /// </summary>
        public Dictionary<string, string> propertyToNameMapping;
        /// <summary>
        /// Holds the properties offered for UI binding, added in the same order as the labels in
        /// propertyToNameMapping. The NPC icon image and its source rectangle are registered but
        /// are not in this list.
        /// </summary>
        public List<Property> UIBindableProperties;

        public GenericUIButtonOverlayModel(ISystemProvider systemProvider) : base(systemProvider)
        {
            EngineInstance game = systemProvider.GetSystem<IEngineSystem>().Engine;

            Scene activeScene = game.SceneManager.ActiveScene.Ref;
        }
        #region overide initializeProperties
        /// <summary>
        /// The base runs first; then the two collections are created, then each property, and only
        /// after that are the collections filled, because the Add calls need the Property&lt;T&gt;
        /// fields to be set.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            propertyToNameMapping = new Dictionary<string, string>();
            UIBindableProperties = new List<Property>();


            #region playwe metwdefs

            // Each call takes the name constant, a category, a description text, a flag, an empty
            // string and then the default value. The defaults are 0 for ints, 0f for floats,
            // "nothing" for the NPC text and false for the panel flag.
            PlayerQuestObjsPropertyMetaData = CreateProperty(PropertyNamePlayerQuestObjs, "category", "Defenition", true, string.Empty, 0);
            PlayerQuestObjsProperty = GetProperty<int>(PlayerQuestObjsPropertyMetaData);

            CShooterhBarNumberMetadata = CreateProperty(PlayerHealthNumber, "category", "Defenition", true, string.Empty, 0f);
            CShooterBarNumberProperty = GetProperty<float>(CShooterhBarNumberMetadata);

            TopDownNPCTextMetadata = CreateProperty(PropertyNameTopDownNPCText, "category", "Defenition", true, string.Empty, "nothing");
            npcTextProperty = GetProperty<string>(TopDownNPCTextMetadata);

            TopDownShowNPCPanelMetadata = CreateProperty(PropertyNameTopDownShowNPCPanel, "category", "Defenition", true, string.Empty, false);
            showNPCPanelProperty = GetProperty<bool>(TopDownShowNPCPanelMetadata);

            // No default argument is given here, so the handle starts with whatever CreateProperty
            // supplies for ObjectHandle<STexture>.
            NPCIconImageMetaData = CreateProperty<ObjectHandle<STexture>>(PropertyNameNPCIconImage, "category", "Defenition", true, string.Empty);
            NPCIconImageProperty = GetProperty<ObjectHandle<STexture>>(NPCIconImageMetaData);

            NPCAnimToPlayMetaData = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameNPCAnimToPlay, "category", "Defenition", true, string.Empty);
            NPCAnimToPlayProperty = GetProperty<ObjectHandle<SpriteAnimation>>(NPCAnimToPlayMetaData);

            // The source rectangle starts as an all-zero Rectangle until setNPCInfo writes one.
            NPCIconImagePropertySourceMetaData = CreateProperty<Rectangle>(PropertyNameNPCIconRectangle, "category", "Defenition", true, string.Empty, new Rectangle(0, 0, 0, 0));
            NPCIconImagePropertySourceProperty = GetProperty<Rectangle>(NPCIconImagePropertySourceMetaData);


            PlayerNumberofKeysPropertyMetaData = CreateProperty(PropertyNamePlayerNumberofKeys, "category", "Defenition", true, string.Empty, 0);
            PlayerNumberofKeysProperty = GetProperty<int>(PlayerNumberofKeysPropertyMetaData);

            PlayerMoneyPropertyMetaData = CreateProperty(PropertyNamePlayerMoney, "category", "Defenition", true, string.Empty, 0);
            PlayerMoneyProperty = GetProperty<int>(PlayerMoneyPropertyMetaData);

            #endregion


            #region towerdefense metadefs
            // The tower-defense properties follow the same pattern, with 0f for money, life,
            // attack speed and range and 0 for cost and wave.
            TDPlayerMoneyNumberMetaDad = CreateProperty(PropertyNameTDPlyaerMoneyNumber, "category", "description", true, string.Empty, 0f);
            TDPlayerMoneyNumberProperty = GetProperty<float>(TDPlayerMoneyNumberMetaDad);

            TDLifeNumberMetaDad = CreateProperty(PorpertyNameTDLifeNumber, "category", "description", true, string.Empty, 0f);
            TDLifeNumberProperty = GetProperty<float>(TDLifeNumberMetaDad);

            TDTowerCostMetaData = CreateProperty(PropertyNameTowerCost, "category", "description", true, string.Empty, 0);
            TDTowerCostProperty = GetProperty<int>(TDTowerCostMetaData);

            TDTowerAttackSpeedMetaData = CreateProperty(PropertyNameTowerAttackSpeed, "category", "description", true, string.Empty, 0f);
            TDTowerAttackSpeedProperty = GetProperty<float>(TDTowerAttackSpeedMetaData);

            TDTowerRangeMetaData = CreateProperty(PropertyNameTowerRange, "category", "description", true, string.Empty, 0f);
            TDTowerRangeProperty = GetProperty<float>(TDTowerRangeMetaData);

            TDwaveNumberMetaData = CreateProperty(PropertyNameTDWaveNumber, "category", "description", true, string.Empty, 0);
            TDwaveNumberProperty = GetProperty<int>(TDwaveNumberMetaData);

            TDCurrentManagerTowerMetaData = CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameTDcurrentTower, "category", "description", true, string.Empty);
            TDCurrentTowerProperty = GetProperty<ObjectHandle<SpriteAnimation>>(TDCurrentManagerTowerMetaData);
            #endregion


            // Dictionary.Add throws ArgumentException on a repeated key, so every constant added
            // here must be distinct; a new labelled property needs its own constant string.
            propertyToNameMapping.Add(PropertyNameTopDownNPCText, "NPC Text");
            propertyToNameMapping.Add(PropertyNameNPCAnimToPlay, "NPC Image");
            propertyToNameMapping.Add(PropertyNameTopDownShowNPCPanel, "Touching NPC");
            propertyToNameMapping.Add(PlayerHealthNumber, "Player Health");
            propertyToNameMapping.Add(PropertyNamePlayerNumberofKeys, "Number of Keys");
            propertyToNameMapping.Add(PropertyNamePlayerMoney, "Player Money");
            propertyToNameMapping.Add(PropertyNamePlayerQuestObjs, "Number Quest Objects");

            propertyToNameMapping.Add(PropertyNameTDPlyaerMoneyNumber, "Tower olayer money");
            propertyToNameMapping.Add(PorpertyNameTDLifeNumber, "Tower player life");
            propertyToNameMapping.Add(PropertyNameTowerCost, "Selected tower cost");
            propertyToNameMapping.Add(PropertyNameTowerAttackSpeed, "Selected tower attack speed");
            propertyToNameMapping.Add(PropertyNameTowerRange, "Selected tower attack range");
            propertyToNameMapping.Add(PropertyNameTDWaveNumber, "Tower Player wave number");
            propertyToNameMapping.Add(PropertyNameTDcurrentTower, "Current Tower Image");


            // Each entry is the Property<T> object itself, so anything reading it through this
            // list sees later writes made via the wrapper properties.
            UIBindableProperties.Add(npcTextProperty);
            UIBindableProperties.Add(NPCAnimToPlayProperty);
            UIBindableProperties.Add(showNPCPanelProperty);
            UIBindableProperties.Add(CShooterBarNumberProperty);
            UIBindableProperties.Add(PlayerNumberofKeysProperty);
            UIBindableProperties.Add(PlayerMoneyProperty);
            UIBindableProperties.Add(PlayerQuestObjsProperty);

            UIBindableProperties.Add(TDPlayerMoneyNumberProperty);
            UIBindableProperties.Add(TDLifeNumberProperty);
            UIBindableProperties.Add(TDTowerCostProperty);
            UIBindableProperties.Add(TDTowerAttackSpeedProperty);
            UIBindableProperties.Add(TDTowerRangeProperty);
            UIBindableProperties.Add(TDwaveNumberProperty);
            UIBindableProperties.Add(TDCurrentTowerProperty);
        }
        #endregion







        #region TopDonwShooter stuff
        public void Update(GameTime time)
        {

        }
        public void addKeyUI()
        {
            // Read-modify-write with no upper bound; for example, three calls starting from 0 give
            // 3.
            PlayerNumberofKeys = PlayerNumberofKeys + 1;
        }

        public void useKey()
        {
            // No lower bound: starting from 0 keys, the count becomes -1.
            PlayerNumberofKeys = PlayerNumberofKeys - 1;
        }

        public int getKeysNumber()
        {
            return PlayerNumberofKeys;
        }


        public void addMoney(int money)
        {
            // A negative amount lowers the total; in an unchecked context, int overflow wraps
            // around instead of throwing.
            PlayerMoney = PlayerMoney + money;
        }

        public void useMoney(int money)
        {
            // Nothing checks the current balance; useMoney(30) with 20 stored leaves -10.
            PlayerMoney = PlayerMoney - money;
        }

        public int getMoney()
        {
            return PlayerMoney;
        }


        public void setPlayerHealth (int newHealthValue)
        {
            // The int is widened to float for the health-bar property, so 75 becomes 75f.
            this.CShooterHealthBarNumber = newHealthValue;
        }


        public void showNPCPanel()
        {
            // ShowNPCPanel is labelled "Touching NPC", so these two helpers set that bound flag to
            // true or false.
            this.ShowNPCPanel = true;
        }
        public void hideNPCPanel()
        {
            this.ShowNPCPanel = false;
        }


        public void setQuestObjectsNumber (int count)
        {
            this.QuestObjsCount = count;
        }


        public int getQuestObjectsNumber()
        {
            return this.QuestObjsCount;
        }



        /// <summary>
        /// Writes the text, image handle and source rectangle in that order; the NPC animation
        /// handle is separate and stays unchanged.
        /// </summary>
        public void setNPCInfo(ObjectHandle<STexture> NPCImage, Rectangle NPCRect, string NPCText)
        {
            this.NPCText = NPCText;
            this.NPCIconImage = NPCImage;
            this.NPCIconImagePropertySource = NPCRect;
        }


        public void setNPCAniamtion(ObjectHandle<SpriteAnimation> NPCAnim)
        {
            this.NPCAnimToPlay = NPCAnim;
        }
        #endregion




        /// <summary>
        /// Click handler that switches the whole game scene. It reads the target id from the
        /// clicked button's own ulong property, not from this model, and leaves the switch to the
        /// engine's CGameOverlayStateManager component.
        /// </summary>
        public void loadScene(object sender, ScreenLocationClickedArgs e)
        {
            // Unlike transitionToScreen and transitionBack, this handler does not mark the input
            // as handled, so later handlers still run.
            if (e.InputSystem.Handled) { return; }

            IAssetCacheSystem assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            // The cast throws InvalidCastException when sender is not a Button.
            Button button = (Button)sender;
            Property<ulong> sceneToLoadId = button.GetProperty<ulong>("PocketUIButton_ScreenToGoTo");

            // The null check comes first, so .Value is never read on a missing property. An id of
            // 0, or an id that is not a Scene asset in the cache, falls through and the click does
            // nothing.
            if (sceneToLoadId != null && sceneToLoadId.Value != 0 && assetCacheSystem.AllAssetIdsOfType<Scene>().Contains(sceneToLoadId.Value))
            {
                // Finds the component by base type across the engine and casts its BaseRef;
                // TransitionToNewScene then performs the scene change itself.
                CGameOverlayStateManager refCGameOverlayStateManager = (CGameOverlayStateManager)systemProvider.GetSystem<IEngineSystem>().Engine.FindComponentOfBaseType(typeof(CGameOverlayStateManager)).BaseRef;
                refCGameOverlayStateManager.TransitionToNewScene(sceneToLoadId.Value);
                return;
            }
        }

        public void transitionToScreen(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            // Handled is set before any check, so the click is consumed even when the id is
            // invalid or the screen is already on top.
            e.InputSystem.Handled = true;

            Button button = (Button)sender;
            IAssetCacheSystem assetCacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();
            Property<ulong> sceneToLoadId = button.GetProperty<ulong>("PocketUIButton_ScreenToGoTo");

            // Uses the same button property as loadScene, but checks it against UIScreen asset
            // ids; an id that names a Scene rather than a UIScreen fails here.
            if (sceneToLoadId != null && sceneToLoadId.Value != 0 && assetCacheSystem.AllAssetIdsOfType<UIScreen>().Contains(sceneToLoadId.Value))
            {
                ObjectHandle<UIScreen> screenToTransitionTo = assetCacheSystem.LoadObject<UIScreen>(sceneToLoadId.Value);
                ScreenManager screenManager = button.ScreenManager.Ref;

                // aking sure wqe are nto trying to push the same scene that wqe are on
                // if we are trying to push the same scene -- wqe ant so let it work
                if (screenManager.AllScreens.Count > 0)
                {
                    // AllScreens is treated as a stack whose last element is the top screen, and
                    // comparing SerializedAssetId stops the same screen being pushed twice. If
                    // either handle is invalid, the comparison is skipped and the transition goes
                    // ahead.
                    ObjectHandle<UIScreen> lastScreen = screenManager.AllScreens[screenManager.AllScreens.Count - 1];
                    if (lastScreen != null && lastScreen.ReferenceIsValid && lastScreen.Ref != null)
                    {
                        if (screenToTransitionTo != null && screenToTransitionTo.ReferenceIsValid && screenToTransitionTo.Ref != null)
                        {
                            if (lastScreen.Ref.SerializedAssetId == screenToTransitionTo.Ref.SerializedAssetId)
                            {
                                return;
                            }
                        }
                    }
                }


                // Passes the button's DataContext to the new screen, then clears locally set
                // DataContext values on the screen's first child and that child's direct children;
                // deeper descendants keep theirs. Children[0] assumes the screen has at least one
                // child.
                screenToTransitionTo.Ref.DataContext = button.DataContext;
                screenToTransitionTo.Ref.Children[0].UnsetPropertyValue<object>(PropertyNameDataContext);
                foreach (UIControl controls in screenToTransitionTo.Ref.Children[0].Children)
                {
                    controls.UnsetPropertyValue<object>(PropertyNameDataContext);
                }

                screenManager.TransitionTo(screenToTransitionTo, null, null);
                return;
            }
        }

        public void transitionBack(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            // Like transitionToScreen, this consumes the click before acting, so no later handler
            // sees it.
            e.InputSystem.Handled = true;

            Button button = (Button)sender;
            ScreenManager screenManager = button.ScreenManager.Ref;
            screenManager.TransitionBack(null, null, true);
        }


        #region UnloadScene
        /// <summary>
        /// Unloads in two steps: the engine first drops the scene by name, then the asset cache
        /// force-unloads the asset and its group from the given reference. GC.Collect then forces a
        /// full collection, so memory freed by the release is reclaimed now instead of at the next
        /// automatic collection.
        /// </summary>
        public void HandleUnloadOldScene(string sceneName, ISerializableReferenceAsset sceneUnloadId)
        {

            systemProvider.GetSystem<IEngineSystem>().Engine.UnloadScene(sceneName);
            systemProvider.GetSystem<IAssetCacheSystem>().ForceUnloadAssetAndGroup(sceneUnloadId);
            GC.Collect();

        }
        #endregion



    }

    #region PlatformerButtonPressEventArgs
    /// <summary>
    /// Event data for OnButtonPressed; ButtonPressed has a public setter, so its value can be
    /// changed after construction.
    /// </summary>
    public class PlatformerButtonPressEventArgs : EventArgs
    {
        public ButtonPress ButtonPressed { get; set; }
        public PlatformerButtonPressEventArgs(ButtonPress buttonPress)
        {
            this.ButtonPressed = buttonPress;
        }
    }
    #endregion
}
