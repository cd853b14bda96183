/*
 * Runs a tower-defense level from the settings in its entity's CPropertyBag: starting money and
 * life, four tower prefab slots, the wave count, the delay between waves and the next scene. While
 * gameRunning is set, each Update lazily finishes its setup. It then ticks every registered
 * spawner and advances the wave counter. It pans the camera from the joystick, switches the
 * selected tower with buttons or the A/D keys, and places or upgrades towers on tile-map layer 1
 * where the player taps. Other components register spawners and waypoints through the add/remove
 * methods, and MonsterReachedEnd subtracts life. When the last wave is cleared and no monster
 * remains, it either switches scenes through a threaded action or ends the game through the
 * scene's GenericGameLifeCycle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Threading;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Implementing IGameStateMessageHandler lets HandleLoadToOtherSceneAsync find this component
    /// in a newly activated scene and call LevelStart on it, which is the only place gameRunning is
    /// turned on besides direct calls.
    /// </summary>
    public class CTowerDefenseGameManager : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Obtained on the first running Update frame; until it is set Update returns early.
        /// addMoney writes to it directly, so it needs that frame to have passed.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        /// <summary>
        /// Each constant is the key used by CreateProperty, GetProperty and the friendly-name and
        /// tooltip maps in InitializePropertyBag; every use must be the same string for a property
        /// to be found.
        /// </summary>
        public const string PropertyNamePlayerMoney = "TowerDefensePlayerMoney";
        public const string PropertyNamePlayerLife = "TowerDefensePlayerLife";
        public const string PropertyNameWidgetAnimation = "TowerDefenseManagerWidgetAnimation";
        public const string PropertyNameRuntimeAnimation = "TowerDefenseManagerRuntimeAnimation";
        public const string PropertyNameTowerOne = "TowerDefenseManagerEndingLocation";
        public const string PropertyNameTowerTwo = "TowerDefenseManagerTowerTwo";
        public const string PropertyNameTowerThree = "TowerDefenseManagerTowerThree";
        public const string PropertyNameTowerFour = "TowerDefenseManagerTowerFour";
        public const string PropertyNameNumebrOfWaves = "TowerDefenseManagerNumberofWaves";
        public const string PropertyNameTimeBetweenWaves = "TowerDefenseManagerTimeBetweenWaves";
        /// <summary>
        /// Private key for the next-scene asset id. The property is created with 0, and the
        /// level-end code in Update treats 0 as no next scene and ends the game instead.
        /// </summary>
        private const string PropertyNameSceneToLoad = "CFinishLinePropertyNameSceneToLoad";

        /// <summary>
        /// Cached property bag of this entity; Update calls InitializePropertyBag again while it is
        /// still null.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        /// <summary>
        /// Handles returned by GetProperty for money and life; every change to Value in this class
        /// is followed by a manual copy into UIModel.
        /// </summary>
        public Property<int> money;
        public Property<int> life;
        private Property<ObjectHandle<SpriteAnimation>> widgetAnimationProperty;
        private Property<ObjectHandle<SpriteAnimation>> runtimeAnimationProperty;
        /// <summary>
        /// Delay setting in seconds, added to the whole seconds of waveTime in the between-wave
        /// check.
        /// </summary>
        private Property<float> timeBetweenWaves;
        public Property<ulong> sceneToLoadProperty { get; set; }

        /// <summary>
        /// Filled through addWaypoint and removeWaypoint; this class only stores them and hands out
        /// copies through getWaypoints.
        /// </summary>
        private List<ObjectHandle<CWaypointBehavior>> waypoints;
        /// <summary>
        /// Every entry is ticked each running frame, and all must be inactive for the current wave
        /// before the next wave can start. Duplicates are allowed and are then ticked twice.
        /// </summary>
        private List<ObjectHandle<CMonsterSpawnerBehavior>> spawners;
        /// <summary>
        /// Looked up by Update until one is found; getPosition dereferences it.
        /// </summary>
        private ObjectHandle<CFinishLine> finishLine;

        private int i;

        private bool propertyBagInitialized;
        /// <summary>
        /// Game time summed over running frames. It is reset when a wave starts and again when its
        /// end is first noticed, so it measures either time into the wave or time since the wave
        /// finished.
        /// </summary>
        private TimeSpan waveTime;
        /// <summary>
        /// Cached on the first running frame; joystick panning moves cameraTransform directly.
        /// </summary>
        private CameraBase camera;
        private CTransform cameraTransform;
        /// <summary>
        /// True from the moment a wave starts until the pause after its spawners finish has passed;
        /// while true no new wave is started.
        /// </summary>
        private bool betweenWaves;
        /// <summary>
        /// Makes waveDoneTime get captured only on the first frame after all spawners go inactive;
        /// cleared when the next wave starts.
        /// </summary>
        private bool haveGottenWaveDoneTime;
        /// <summary>
        /// Whole seconds the finished wave lasted, taken from waveTime.Seconds.
        /// </summary>
        private double waveDoneTime;
        /// <summary>
        /// Per-frame latch set by joystick movement, a Y release or a tower switch, which blocks a
        /// later A or B button press in the same frame; it is cleared before touch handling, so it
        /// never carries into the next frame.
        /// </summary>
        private bool buttonPush;

        /// <summary>
        /// Up to four tower prefab slots; unset slots are skipped when tempTowerList is built.
        /// </summary>
        public Property<ObjectHandle<PrefabWrapper>> tower1 { get; private set; }
        public Property<ObjectHandle<PrefabWrapper>> tower2 { get; private set; }
        public Property<ObjectHandle<PrefabWrapper>> tower3 { get; private set; }
        public Property<ObjectHandle<PrefabWrapper>> tower4 { get; private set; }
        /// <summary>
        /// Index into tempTowerList, not into the four slots: with only slots 1 and 3 set, index 1
        /// is slot 3.
        /// </summary>
        private int currentTowerIndex;

        /// <summary>
        /// Stats of the selected tower as last read by the next-tower switch; the getCurrentTower*
        /// getters return these, while the first selection and the previous-tower switch write the
        /// same stats into UIModel instead.
        /// </summary>
        private int currentTowerStatCost;
        private float currentTowerStatAttackSpeed;
        private float currentTowerStatRange;

        /// <summary>
        /// Built once, on the first running frame that obtains a UIModel; the tower getters, tower
        /// switching and tap placement all index into it.
        /// </summary>
        private List<ObjectHandle<PrefabWrapper>> tempTowerList;
        /// <summary>
        /// Wave count setting; the counter keeps starting waves while it is less than or equal to
        /// this value.
        /// </summary>
        public Property<int> numberOfWaves { get; private set; }

        /// <summary>
        /// Starts at 0 and is passed to every spawner's spawn and IsActive. It becomes 1 the first
        /// time the wave logic finds every spawner inactive for wave 0.
        /// </summary>
        public int managerCurrentWaveNumber { get; private set; }

        /// <summary>
        /// Changed only by LevelStart and LevelEnd; while false, Update does nothing beyond
        /// base.Update and fetching the animator.
        /// </summary>
        public bool gameRunning { get; private set; }

        /// <summary>
        /// Only allocates the registries and zeroes the wave clock; property-bag work happens in
        /// OnAdded, after base.OnAdded has run.
        /// </summary>
        public CTowerDefenseGameManager(ISystemProvider systemProvider)
            :base(systemProvider)
        {
            waypoints = new List<ObjectHandle<CWaypointBehavior>>();
            spawners = new List<ObjectHandle<CMonsterSpawnerBehavior>>();
            waveTime = TimeSpan.Zero;
        }

        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);

            // Creates the properties as soon as the component joins an entity; Update calls this
            // again later only if propBag is still null.
            InitializePropertyBag();
        }

        /// <summary>
        /// Property creation and caching run once, guarded by propertyBagInitialized, and the
        /// entity must already have a CPropertyBag for that to work; the animator step at the end
        /// runs on every call.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                propBag.Ref.CreateProperty<int>(PropertyNamePlayerMoney, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<int>(PropertyNamePlayerLife, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<int>(PropertyNameNumebrOfWaves, "", "", true, false, false, 1);
                propBag.Ref.CreateProperty<float>(PropertyNameTimeBetweenWaves, "", "", true, false, false, 1f);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerOne, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerTwo, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerThree, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerFour, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation, "", "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation, "", "", true, false, false, null);

                // Display labels and tooltips, keyed by the same constants as the properties.
                propBag.Ref.FriendlyNameMapping[PropertyNameWidgetAnimation] = "Widget Sprite      ";
                propBag.Ref.FriendlyNameMapping[PropertyNameRuntimeAnimation] = "Leave Blank      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePlayerMoney] = "Starting Money      ";
                propBag.Ref.FriendlyNameMapping[PropertyNamePlayerLife] = "Life";
                propBag.Ref.FriendlyNameMapping[PropertyNameTowerOne] = "Tower 1";
                propBag.Ref.FriendlyNameMapping[PropertyNameTowerTwo] = "Tower 2";
                propBag.Ref.FriendlyNameMapping[PropertyNameTowerThree] = "Tower 3";
                propBag.Ref.FriendlyNameMapping[PropertyNameTowerFour] = "Tower 4";
                propBag.Ref.FriendlyNameMapping[PropertyNameNumebrOfWaves] = "Number of Waves";
                propBag.Ref.FriendlyNameMapping[PropertyNameTimeBetweenWaves] = "Seconds between waves";

                propBag.Ref.ToolTipMapping[PropertyNamePlayerMoney] = "This is how much money you start the game with.";
                propBag.Ref.ToolTipMapping[PropertyNamePlayerLife] = "This is how much life you start the game with.";
                propBag.Ref.ToolTipMapping[PropertyNameTowerOne] = "This is the tower that can be build from your first slot.";
                propBag.Ref.ToolTipMapping[PropertyNameTowerTwo] = "This is the tower that can be built from your second slot.";
                propBag.Ref.ToolTipMapping[PropertyNameTowerThree] = "Tower that can be built from your third slot.";
                propBag.Ref.ToolTipMapping[PropertyNameTowerFour] = "This is the tower that can be built from your fourth slot.";
                propBag.Ref.ToolTipMapping[PropertyNameNumebrOfWaves] = "This is the number of waves that will spawn before the level ends.";
                propBag.Ref.ToolTipMapping[PropertyNameTimeBetweenWaves] = "This is the number of second between waves";

                // The handles are fetched after the CreateProperty calls above, so each refers to
                // an entry that already exists.
                runtimeAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameRuntimeAnimation);
                widgetAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyNameWidgetAnimation);
                money = propBag.Ref.GetProperty<int>(PropertyNamePlayerMoney);
                life = propBag.Ref.GetProperty<int>(PropertyNamePlayerLife);
                tower1 = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerOne);
                tower2 = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerTwo);
                tower3 = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerThree);
                tower4 = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyNameTowerFour);
                numberOfWaves = propBag.Ref.GetProperty<int>(PropertyNameNumebrOfWaves);
                timeBetweenWaves = propBag.Ref.GetProperty<float>(PropertyNameTimeBetweenWaves);

                propBag.Ref.CreateProperty<ulong>(PropertyNameSceneToLoad, "", "", true, false, false, 0);
                propBag.Ref.FriendlyNameMapping[PropertyNameSceneToLoad] = "Next Level  ";
                sceneToLoadProperty = propBag.Ref.GetProperty<ulong>(PropertyNameSceneToLoad);
            }
            // Set outside the guard, so every later call skips property creation and only
            // reapplies the widget animation below.
            propertyBagInitialized = true;

            // The widget animation becomes the animator's default and starts only when an animator
            // exists and the property holds a valid reference; otherwise the animator is left as
            // it was.
            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (animator != null && widgetAnimationProperty.Value != null && widgetAnimationProperty.Value.ReferenceIsValid)
            {
                // The asset cache returns a handle for the referenced animation, which is the form
                // DefaultAnimation stores.
                animator.DefaultAnimation = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(widgetAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true);
            }
        }

        /// <summary>
        /// Everything is gated on gameRunning. The first running frames finish setup (property bag,
        /// UI model, tower list, finish line, camera) and return early while the bag or UI model is
        /// missing. After that, each frame runs wave progression, camera panning, tower switching
        /// and tap placement in that order.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);

            CSpriteAnimator animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            if (gameRunning)
            {
                // The clock advances before the early returns below, so frames spent waiting for
                // setup still count toward wave time.
                waveTime += time.ElapsedGameTime;
                if (propBag == null)
                {
                    InitializePropertyBag();
                    if (propBag == null)
                    {
                        return;
                    }
                }
                // Runs once, when the UI model is first obtained; if SetUIModel returns null the
                // frame ends and the call is retried next frame.
                if(UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);
                    if(UIModel == null)
                    {
                        return;
                    }
                    // Starting money and life are copied into the UI here; later changes are
                    // pushed by the code that changes them.
                    UIModel.TDLifeNumber = life.Value;
                    UIModel.TDPlayerMoneyNumber = money.Value;

                    //Towers to Switch between!
                    tempTowerList = new List<ObjectHandle<PrefabWrapper>>();
                    // A slot is added only if the property, its handle and the referenced prefab
                    // all exist, so tempTowerList keeps slot order and holds zero to four towers.
                    if(tower1 != null && tower1.Value != null && tower1.Value.Ref != null)
                    {
                        tempTowerList.Add(tower1.Value);
                    }
                    if(tower2 != null && tower2.Value != null && tower2.Value.Ref != null)
                    {
                        tempTowerList.Add(tower2.Value);
                    }
                    if(tower3 != null && tower3.Value != null && tower3.Value.Ref != null)
                    {
                        tempTowerList.Add(tower3.Value);
                    }
                    if(tower4 != null && tower4.Value != null && tower4.Value.Ref != null)
                    {
                        tempTowerList.Add(tower4.Value);
                    }

                    // Shows the stats of the tower at currentTowerIndex, still 0 at this point, by
                    // reading CTowerCost, CTowerFireRate, CTowerAttackRange and
                    // CTowerDefaultAnimation from the prefab entity's own property bag.
                    if(tempTowerList.Count > 0)
                    {
                        EntityBase towerNumberOne = (EntityBase)tempTowerList[currentTowerIndex].Ref.WrappedObject.BaseRef;
                        ObjectHandle<CTowerDefenseTowerBehavior> tempTower = towerNumberOne.GetComponent<CTowerDefenseTowerBehavior>();
                        if (tempTower != null)
                        {
                            UIModel.TDTowerCostNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<int>("CTowerCost").Value;
                            UIModel.TDTowerAttackSpeedNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerFireRate").Value;
                            UIModel.TDTowerRangeNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerAttackRange").Value;

                            ObjectHandle<SpriteAnimation> tempAnimHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CTowerDefaultAnimation").Value.Ref);
                            UIModel.TDCurrentManagerTowerTower = tempAnimHandle;
                        }
                    }


                }
                // The whole engine is searched each frame until a finish line is found; only
                // getPosition uses it.
                if(finishLine == null)
                {
                    finishLine = EntityHandle.Ref.Engine.FindComponent<CFinishLine>();
                }
                if (gameRunning)
                {
                    // Resolved once and reused, so panning always moves the transform of the
                    // camera found on that first frame.
                    if (camera == null)
                    {
                        camera = systemProvider.GetSystem<IEngineSystem>().Engine.Camera;
                        cameraTransform = camera.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                    }
                    // Restarted every running frame with the runtime animation. The editor labels
                    // that property "Leave Blank", and an unset value is skipped here.
                    if (runtimeAnimationProperty.Value != null && runtimeAnimationProperty.Value.ReferenceIsValid)
                    {
                        animator.StartAnimation(runtimeAnimationProperty.Value.Ref, false, true);
                    }
                    // One primary touch from the all-screen map is read per frame; it is used only
                    // for tower placement at the end.
                    IInputSystem inputSystem = systemProvider.GetSystem<IInputSystem>();
                    InputMapping mapping = inputSystem.Mapping;
                    ScreenInputMap map = mapping.DefaultAllScreen;
                    {
                        TouchLocation input = map.PrimaryTouch();
                        // Each spawner gets the current wave number and the time since the wave,
                        // or the pause after it, began.
                        foreach (ObjectHandle<CMonsterSpawnerBehavior> spawner in spawners)
                        {
                            spawner.Ref.spawn(managerCurrentWaveNumber, waveTime);
                        }
                        // All returns true for an empty list, so with no spawners registered this
                        // branch runs every frame.
                        if (spawners.All(spawner => !spawner.Ref.IsActive(managerCurrentWaveNumber)))
                        {
                            // On the first frame after a wave empties, its length is stored and
                            // the clock restarts; the next wave is allowed once waveDoneTime <
                            // waveTime.Seconds + delay. Example: a 12 s wave with a 5 s delay
                            // first passes at 8 s, while a 3 s wave passes at 0 s, on the same
                            // frame.
                            if (betweenWaves == true)
                            {
                                if (!haveGottenWaveDoneTime)
                                {
                                    // TimeSpan.Seconds is the whole-second component, 0 to 59, not
                                    // TotalSeconds, so a 75 s wave stores 15.
                                    waveDoneTime = waveTime.Seconds;
                                    waveTime = TimeSpan.Zero;
                                    haveGottenWaveDoneTime = true;
                                }
                                if (waveDoneTime < waveTime.Seconds + timeBetweenWaves.Value)
                                {
                                    betweenWaves = false;
                                }
                            }
                            // The counter advances while it is at most numberOfWaves, so with 3
                            // waves it starts waves 1, 2, 3 and 4, and only then meets the end
                            // condition. Starting a wave resets the clock, re-arms the pause and
                            // tells every spawner to start.
                            if (managerCurrentWaveNumber <= numberOfWaves.Value && betweenWaves == false)
                            {
                                managerCurrentWaveNumber += 1;
                                UIModel.TDwaveNumber = managerCurrentWaveNumber;
                                waveTime = TimeSpan.Zero;
                                betweenWaves = true;
                                haveGottenWaveDoneTime = false;
                                foreach (ObjectHandle<CMonsterSpawnerBehavior> spawner in spawners)
                                {
                                    spawner.Ref.startWave();
                                }

                            }
                            else if (managerCurrentWaveNumber > numberOfWaves.Value && spawners.Count > 0)
                            {
                                // The end branch also needs at least one registered spawner, and
                                // it finishes only once no CTowerDefenseMonster remains anywhere
                                // in the engine; until then this check repeats every frame.
                                ObjectHandle<CTowerDefenseMonster> tempMonster = EntityHandle.Ref.Engine.FindComponent<CTowerDefenseMonster>();
                                if (tempMonster == null)
                                {
                                    //Level Finished!!!

                                    EngineInstance engine = systemProvider.GetSystem<IEngineSystem>().Engine;
                                    IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();


                                    string oldSceneName = engine.SceneManager.ActiveScene.Ref.Name;
                                    // The active scene is loaded through the asset cache by its
                                    // asset id to get a Scene reference that can be compared with
                                    // the next-scene id and passed to the threaded scene switch.
                                    ulong sceneUnloadId = engine.SceneManager.ActiveScene.Ref.SerializedAssetId;
                                    ObjectHandle<Scene> oldSceneHandle = assetCache.LoadObject<Scene>(sceneUnloadId);

                                    // A different, non-zero id is registered as a threaded action
                                    // with the old scene and the id as its parameters; a zero id,
                                    // or an id equal to the current scene's, ends the game
                                    // instead.
                                    if (oldSceneHandle.Ref.SerializedAssetId != sceneToLoadProperty.Value)
                                    {
                                        if (sceneToLoadProperty.Value != 0ul)//Don't load empty scene
                                        {
                                            systemProvider.GetSystem<IThreadingSyncSystem>().RegisterThreadedAction(new ThreadedActionParameters<Scene, ulong>(HandleLoadToOtherSceneAsync, oldSceneHandle.Ref, sceneToLoadProperty.Value));
                                        }
                                        else
                                        {
                                            // The game-over message goes through the first
                                            // GenericGameLifeCycle found in this entity's scene;
                                            // if there is none, only a critical log entry is
                                            // written.
                                            ObjectHandle<GenericGameLifeCycle> gameMode = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                            if (gameMode == null)
                                            {
                                                cb.LogCritical("Can't find {0} so can't end game due to winners", new Object[] { typeof(GenericGameLifeCycle).Name });
                                            }
                                            else
                                            {
                                                gameMode.Ref.GameOver("You survived using pocket dev sort of");
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Same ending as the zero-id case, used when the
                                        // configured next scene is the scene already active.
                                        ObjectHandle<GenericGameLifeCycle> gameMode = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                                        if (gameMode == null)
                                        {
                                            cb.LogCritical("Can't find {0} so can't end game due to winners", new Object[] { typeof(GenericGameLifeCycle).Name });
                                        }
                                        else
                                        {
                                            gameMode.Ref.GameOver("You survived using pocket dev sort of");
                                        }
                                    }

                                }
                            }
                        }

                        // Panning: the axis values give a direction, which is normalized and then
                        // scaled per component by the raw axis magnitude divided by 5. Example:
                        // axis and raw values of 1 on both X and Y give direction (0.707, 0.707)
                        // and a move of about (0.141, 0.141) this frame.
                        Vector2 inputDirection = new Vector2(inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValue(), inputSystem.Mapping.GetAxisMap("Joystick Y").GetAxisValue());
                        if (inputDirection.X != 0 || inputDirection.Y != 0.0f)
                        {
                            buttonPush = true;
                            Vector2 inputVector = new Vector2(inputDirection.X, inputDirection.Y);
                            inputVector.Normalize();
                            cameraTransform.Position += new Vector3(inputVector.X * (Math.Abs(inputSystem.Mapping.GetAxisMap("Joystick X").GetAxisValueRaw()) / 5),
                                                                    inputVector.Y * (Math.Abs(inputSystem.Mapping.GetAxisMap("Joystick Y").GetAxisValueRaw()) / 5), 0f);
                            // Marking input handled here, along with the zero-direction test
                            // before placement, keeps a tap from placing a tower while the camera
                            // moves.
                            inputSystem.Handled = true;
                        }

                        // A Y release only consumes input: it blocks touch placement and any later
                        // A or B button press this frame.
                        if (inputSystem.Mapping.GetButton("PGDY").Released())
                        {
                            buttonPush = true;
                            inputSystem.Handled = true;
                        }

                        // Because && binds tighter than ||, a D key release switches towers even
                        // when buttonPush is set, while the A button needs buttonPush clear.
                        if (inputSystem.Mapping.GetButton("PGDA").Pressed() && !buttonPush || inputSystem.RawKeyboard.Released(Keys.D))
                        {
                            if (tempTowerList.Count >= 1)
                            {

                                inputSystem.Handled = true;
                                buttonPush = true;


                                // Moves to the next tower and stops at the last one without
                                // wrapping: with 3 towers, index 2 stays 2.
                                currentTowerIndex = currentTowerIndex + 1;
                                if (currentTowerIndex >= tempTowerList.Count)
                                {
                                    currentTowerIndex = tempTowerList.Count - 1;
                                }
                                EntityBase towerNumberOne = (EntityBase)tempTowerList[currentTowerIndex].Ref.WrappedObject.BaseRef;
                                ObjectHandle<CTowerDefenseTowerBehavior> tempTower = towerNumberOne.GetComponent<CTowerDefenseTowerBehavior>();
                                if (tempTower != null)
                                {
                                    // These fields feed the getCurrentTower* getters; this branch
                                    // updates the UI tower sprite but not the UI stat numbers.
                                    currentTowerStatCost = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<int>("CTowerCost").Value;
                                    currentTowerStatAttackSpeed = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerFireRate").Value;
                                    currentTowerStatRange = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerAttackRange").Value;

                                    ObjectHandle<SpriteAnimation> tempAnimHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CTowerDefaultAnimation").Value.Ref);
                                    UIModel.TDCurrentManagerTowerTower = tempAnimHandle;
                                }
                            }
                        }
                        // Previous tower. An A key release works regardless of buttonPush, while a
                        // B button press is blocked if the next-tower branch already set
                        // buttonPush this frame.
                        if (inputSystem.Mapping.GetButton("PGDB").Pressed() && !buttonPush || inputSystem.RawKeyboard.Released(Keys.A))
                        {
                            if (tempTowerList.Count >= 1)
                            {

                                inputSystem.Handled = true;
                                buttonPush = true;

                                // Stops at 0 without wrapping: from index 0 the selection stays 0.
                                currentTowerIndex = currentTowerIndex - 1;
                                if (currentTowerIndex <= 0)
                                {
                                    currentTowerIndex = 0;
                                }
                                EntityBase towerNumberOne = (EntityBase)tempTowerList[currentTowerIndex].Ref.WrappedObject.BaseRef;
                                ObjectHandle<CTowerDefenseTowerBehavior> tempTower = towerNumberOne.GetComponent<CTowerDefenseTowerBehavior>();
                                if (tempTower != null)
                                {
                                    // This branch writes the stats straight into UIModel and
                                    // leaves the currentTowerStat fields unchanged.
                                    UIModel.TDTowerCostNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<int>("CTowerCost").Value;
                                    UIModel.TDTowerAttackSpeedNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerFireRate").Value;
                                    UIModel.TDTowerRangeNumber = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<float>("CTowerAttackRange").Value;

                                    ObjectHandle<SpriteAnimation> tempAnimHandle = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CTowerDefaultAnimation").Value.Ref);
                                    UIModel.TDCurrentManagerTowerTower = tempAnimHandle;
                                }
                            }
                        }

                        // Holding or releasing A or B marks input handled, which keeps the tap
                        // below from placing a tower during those frames.
                        if (inputSystem.Mapping.GetButton("PGDB").Released() || inputSystem.Mapping.GetButton("PGDB").Status())
                        {
                            inputSystem.Handled = true;
                            buttonPush = true;
                        }

                        if (inputSystem.Mapping.GetButton("PGDA").Released() || inputSystem.Mapping.GetButton("PGDA").Status())
                        {
                            inputSystem.Handled = true;
                            buttonPush = true;

                        }
                        // Cleared after all button checks, so the latch only suppresses presses
                        // later in the same frame.
                        buttonPush = false;

                        // Placement runs only on the frame a touch is first pressed, when nothing
                        // above handled input and the joystick is centred.
                        if (input.State == TouchLocationState.Pressed
                            && !inputSystem.Handled
                            && inputDirection == Vector2.Zero)
                        {
                            // The touch position is mapped to homogeneous screen space, then to
                            // world space at depth 0.1; Z is dropped so only the 2D position is
                            // used for tile lookup.
                            Vector2 homogenousScreenCoordinates = MouseObject.MousePositionToHomogenousScreenPosition(input.Position, systemProvider.GetSystem<IEngineSystem>().Engine);
                            Vector3 position = systemProvider.GetSystem<IEngineSystem>().Engine.Camera.ScreenToWorldSpace(homogenousScreenCoordinates, 0.1f);
                            position.Z = 0;
                            Vector2 posVec = new Vector2(position.X, position.Y);
                            if (tempTowerList.Count > 0 && (tempTowerList[currentTowerIndex] != null))
                            {
                                ObjectHandle<PrefabWrapper> towerToPlaceVec2 = tempTowerList[currentTowerIndex];
                                // A new instance of the selected prefab is made for every
                                // qualifying tap, before any cost or tile check. Its entity handle
                                // comes from the asset cache of the instance's origin system
                                // provider.
                                PrefabWrapper towerPlace = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(towerToPlaceVec2.Ref);
                                ObjectHandle<EntityBase> towerToPlace = (ObjectHandle<EntityBase>)towerPlace.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(towerPlace.WrappedObject.BaseRef);
                                ObjectHandle<CTowerDefenseTowerBehavior> towerScript = towerToPlace.Ref.GetComponent<CTowerDefenseTowerBehavior>();
                                // Placement uses layer index 1 of the first CTileMap found in this
                                // entity's scene.
                                ObjectHandle<CTileMap> map1 = (ObjectHandle<CTileMap>)EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<CTileMap>();
                                ObjectHandle<CTileMapLayer> layer1 = map1.Ref.GetLayer(1);
                                ObjectHandle<CTileMapTile> tileTest1 = towerToPlace.Ref.GetComponent<CTileMapTile>();


                                // Converting world position to tile index and back gives the
                                // tile's world position, so a tap anywhere inside a tile places
                                // the tower at the same spot.
                                Vector2 clickedPosition = layer1.Ref.GetWorldPositionForTileIndex(layer1.Ref.GetTileIndexForWorldPosition(posVec));
                                var clickedPosition3D = new Vector3(clickedPosition.X, clickedPosition.Y, 0.0f);
                                Point tileIndex = layer1.Ref.GetTileIndexForWorldPosition(posVec);
                                // The new tower's tile component takes the tapped indices before
                                // SetTile registers it with the layer.
                                tileTest1.Ref.TileX = tileIndex.X;
                                tileTest1.Ref.TileY = tileIndex.Y;
                                // A non-null clickedTile means the tapped tile is occupied, which
                                // leads to the upgrade path; null leads to plain placement.
                                ObjectHandle<CTileMapTile> clickedTile = layer1.Ref.GetClickedTile(posVec);
                                if (towerScript != null)
                                {
                                    if (clickedTile != null)
                                    {
                                        ObjectHandle<EntityBase> tempHandle = clickedTile.Ref.EntityHandle;
                                        // Only an occupied tile that holds a tower can be
                                        // upgraded, and the upgrade prefab comes from that tower,
                                        // not from the current selection.
                                        ObjectHandle<CTowerDefenseTowerBehavior> tempBaseTowerBehavior = tempHandle.Ref.GetComponent<CTowerDefenseTowerBehavior>();
                                        if (tempBaseTowerBehavior != null)
                                        {
                                            ObjectHandle<EntityBase> tempBaseBaseTower = tempBaseTowerBehavior.Ref.getBaseTower();
                                            ObjectHandle<PrefabWrapper> tempUpgradeTower1 = tempHandle.Ref.GetComponent<CTowerDefenseTowerBehavior>().Ref.getUpgradeTower();

                                            if (tempUpgradeTower1 != null && tempUpgradeTower1.Ref != null)
                                            {
                                                PrefabWrapper upgradeTow = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(tempUpgradeTower1.Ref);
                                                ObjectHandle<EntityBase> tempUpgradeTower = (ObjectHandle<EntityBase>)towerPlace.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(upgradeTow.WrappedObject.BaseRef);

                                                // Cost is read from the instantiated upgrade; if
                                                // money is short, the existing tower stays and
                                                // nothing is spent.
                                                int upgradeCost = tempUpgradeTower.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("CTowerCost").Value;
                                                if (money.Value >= upgradeCost)
                                                {
                                                    // The replaced tower and its base tower, if it has
                                                    // one, leave the active scene, and the replaced
                                                    // tower is force-unloaded from the asset cache
                                                    // before the upgrade takes its position and tile.
                                                    Scene temp = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref;
                                                    if (tempBaseBaseTower != null && tempBaseBaseTower.Ref != null)
                                                    {
                                                        temp.RemoveEntity(tempBaseBaseTower);
                                                    }

                                                    temp.RemoveEntity(tempHandle);
                                                    systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(tempHandle.Ref);

                                                    tempUpgradeTower.Ref.GetComponent<CTransform>().Ref.Position = clickedPosition3D;
                                                    ObjectHandle<CTileMapTile> upgradeTile = tempUpgradeTower.Ref.GetComponent<CTileMapTile>();
                                                    upgradeTile.Ref.TileX = tileIndex.X;
                                                    upgradeTile.Ref.TileY = tileIndex.Y;
                                                    layer1.Ref.SetTile(upgradeTile.Ref);
                                                    EntityHandle.Ref.ParentScene.Ref.AddEntity(tempUpgradeTower);
                                                    // Money drops by the upgrade's cost, e.g. 100 - 40
                                                    // leaves 60, and the UI copy follows; the return
                                                    // ends this Update.
                                                    money.Value -= upgradeCost;
                                                    UIModel.TDPlayerMoneyNumber = money.Value;
                                                    return;
                                                }
                                            }
                                        }

                                    }
                                    else
                                    {
                                        // Empty tile: the tower is positioned, then placed only if
                                        // money covers its CTowerCost; money exactly equal to the
                                        // cost is enough.
                                        towerToPlace.Ref.GetComponent<CTransform>().Ref.Position = clickedPosition3D;
                                        int towerCost = towerToPlace.Ref.GetComponent<CPropertyBag>().Ref.GetProperty<int>("CTowerCost").Value;
                                        if (money.Value >= towerCost)
                                        {
                                            layer1.Ref.SetTile(tileTest1.Ref);
                                            EntityHandle.Ref.ParentScene.Ref.AddEntity(towerToPlace);
                                            money.Value -= towerCost;
                                            UIModel.TDPlayerMoneyNumber = money.Value;
                                            return;
                                        }
                                    }
                                }
                                else
                                {
                                    // A prefab without CTowerDefenseTowerBehavior is placed with
                                    // no cost check and no deduction.
                                    towerToPlace.Ref.GetComponent<CTransform>().Ref.Position = clickedPosition3D;
                                    layer1.Ref.SetTile(tileTest1.Ref);
                                    EntityHandle.Ref.ParentScene.Ref.AddEntity(towerToPlace);

                                    return;
                                }
                            }
                        }
                    }
                }
                else
                {
                    animator.StartAnimation(widgetAnimationProperty.Value.Ref, false, true);
                }
            }
        }

        /// <summary>
        /// Runs as the threaded action registered at level end. The old scene and its asset group
        /// are unloaded first. The new scene is then loaded, added and made active, and its camera
        /// is registered. Last, every IGameStateMessageHandler in it gets LevelStart, which sets
        /// gameRunning for managers in the new scene.
        /// </summary>
        public void HandleLoadToOtherSceneAsync(Scene currentScene, ulong sceneToLoadId)
        {
            // A request to switch to the current scene does nothing.
            if (currentScene.SerializedAssetId != sceneToLoadId)
            {
                EngineInstance engine = systemProvider.GetSystem<IEngineSystem>().Engine;
                IAssetCacheSystem assetCache = systemProvider.GetSystem<IAssetCacheSystem>();

                HandleUnloadOldScene(currentScene.Name, currentScene);

                ObjectHandle<Scene> newSceneHandle = assetCache.LoadObject<Scene>(sceneToLoadId);
                string newSceneName = newSceneHandle.Ref.Name;

                engine.AddScene(newSceneName, sceneToLoadId);
                engine.SceneManager.SetActiveScene(newSceneHandle);

                List<ObjectHandle> cameraComponents = newSceneHandle.Ref.FindComponentsOfBaseType<CameraBase>();
                // The first camera found in the new scene is registered, so the scene needs at
                // least one CameraBase.
                systemProvider.GetSystem<IEngineSystem>().Engine.RegisterCamera(cameraComponents[0].BaseRef as CameraBase);

                // Handlers are collected from the scene that is active after SetActiveScene, i.e.
                // the new one.
                List<ObjectHandle> gameMsgHandlers = systemProvider.GetSystem<IEngineSystem>().Engine.SceneManager.ActiveScene.Ref.FindComponentsOfBaseType(typeof(IGameStateMessageHandler));
                for (int idx = 0; idx < gameMsgHandlers.Count; ++idx)
                {
                    ObjectHandle component = gameMsgHandlers[idx];
                    (component.BaseRef as IGameStateMessageHandler)?.LevelStart();
                }
            }
        }

        /// <summary>
        /// Returns the finish line's transform position scaled by 100 on X and Y, e.g. (3.5, -2)
        /// gives (350, -200); without a transform it returns (100, 100). finishLine must already
        /// have been found by Update.
        /// </summary>
        public Vector2 getPosition()
        {
            if (finishLine.Ref.EntityHandle.Ref.GetComponent<CTransform>() != null)
            {
                CTransform temp = finishLine.Ref.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                return new Vector2(temp.Position.X * 100, temp.Position.Y * 100);
            }
            else
            {
                return new Vector2(100, 100);
            }
        }

        /// <summary>
        /// Always returns true; the same spawner can be added more than once.
        /// </summary>
        public bool addSpawner(ObjectHandle<CMonsterSpawnerBehavior> spawner)
        {
            spawners.Add(spawner);
            return true;
        }

        /// <summary>
        /// List.Remove drops only the first matching entry and ignores a spawner that is not
        /// present.
        /// </summary>
        public void removeSpawner(ObjectHandle<CMonsterSpawnerBehavior> spawner)
        {
            spawners.Remove(spawner);
        }

        public bool addWaypoint(ObjectHandle<CWaypointBehavior> waypoint)
        {
            waypoints.Add(waypoint);
            return true;
        }

        public void removeWaypoint(ObjectHandle<CWaypointBehavior> waypoint)
        {
            waypoints.Remove(waypoint);
        }

        /// <summary>
        /// Returns a new list in registration order, so callers can change it without affecting the
        /// registry.
        /// </summary>
        public List<ObjectHandle<CWaypointBehavior>> getWaypoints()
        {
            return new List<ObjectHandle<CWaypointBehavior>>(waypoints);
        }

        /// <summary>
        /// Ignored until the property bag is set up. Each call subtracts damage and ends the game
        /// once life is zero or below: life 3 with damage 2 and then 2 goes to 1, then to -1, which
        /// triggers GameOver. Later calls trigger GameOver again.
        /// </summary>
        public void MonsterReachedEnd(int damage)
        {
            if (propertyBagInitialized)
            {
                life.Value -= damage;
                if (UIModel != null)
                {
                    UIModel.TDLifeNumber = life.Value;
                }
                if (life.Value <= 0)
                {
                    ObjectHandle<GenericGameLifeCycle> gameMode = EntityHandle.Ref.ParentScene.Ref.FindComponentOfBaseType<GenericGameLifeCycle>() as ObjectHandle<GenericGameLifeCycle>;
                    if (gameMode == null)
                    {
                        cb.LogCritical("Can't find {0} so can't end game due to Killed to death", new Object[] { typeof(GenericGameLifeCycle).Name });
                    }
                    else
                    {
                        gameMode.Ref.GameOver("Your base has fallen");
                    }
                }
            }

        }
        /// <summary>
        /// Takes the selected tower prefab's animator default animation and returns a handle to the
        /// texture atlas of its first frame; returns null when the level is not running or no
        /// towers are configured.
        /// </summary>
        public ObjectHandle<STexture> getCurrentTowerSprite()
        {
            if (gameRunning && tempTowerList.Count > 0)
            {
                EntityBase towerNumberOne = (EntityBase)tempTowerList[currentTowerIndex].Ref.WrappedObject.BaseRef;
                ObjectHandle<SpriteAnimation> tempAnimTile = towerNumberOne.GetComponent<CPropertyBag>().Ref.GetProperty<ObjectHandle<SpriteAnimation>>("CTowerDefaultAnimation").Value;

                SpriteAnimation temp1 = towerNumberOne.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref;
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(temp1.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
            }
            else { return null; }
        }
        /// <summary>
        /// Pairs with getCurrentTowerSprite: the source rectangle of the same first frame within
        /// that atlas, or an empty rectangle in the cases where the sprite is null.
        /// </summary>
        public Rectangle getCurrentTowerSpriteRect()
        {
            if (gameRunning && tempTowerList.Count > 0)
            {
                EntityBase towerNumberOne = (EntityBase)tempTowerList[currentTowerIndex].Ref.WrappedObject.BaseRef;

                SpriteAnimation temp1 = towerNumberOne.GetComponent<CSpriteAnimator>().Ref.DefaultAnimation.Ref;
                return temp1.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
            }
            else { return new Rectangle(0, 0, 0, 0); }
        }

        public int getCurrentMoney()
        {
            return money.Value;
        }

        /// <summary>
        /// Rounded to two decimals for display, e.g. 1.2345 becomes 1.23; the value reflects the
        /// last next-tower switch.
        /// </summary>
        public float getCurrentTowerRange()
        {
            return (float)Math.Round(currentTowerStatRange, 2);
        }

        public float getCurrentTowerAttackSpeed()
        {
            return (float)Math.Round(currentTowerStatAttackSpeed, 2);
        }

        public int getCurrentTowerCost()
        {
            return currentTowerStatCost;
        }

        /// <summary>
        /// A negative amount subtracts; UIModel must already exist because it is written here
        /// directly.
        /// </summary>
        public void addMoney(int money)
        {
            this.money.Value += money;
            UIModel.TDPlayerMoneyNumber = this.money.Value;
        }

        public int getCurrentLife()
        {
            return life.Value;
        }

        /// <summary>
        /// LevelStart and LevelEnd only toggle the flag that gates Update; neither resets waves,
        /// money or life.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        public void LevelEnd()
        {
            gameRunning = false;
        }
        /// <summary>
        /// The second argument is the scene object itself; HandleLoadToOtherSceneAsync passes the
        /// scene being left, so its asset group is unloaded before the next scene loads.
        /// </summary>
        public void HandleUnloadOldScene(string sceneName, ISerializableReferenceAsset sceneUnloadId)
        {
            //Unload the scene out of the loaded scene list.
            systemProvider.GetSystem<IEngineSystem>().Engine.UnloadScene(sceneName);

            //Unload assets out of memory
            systemProvider.GetSystem<IAssetCacheSystem>().ForceUnloadAssetAndGroup(sceneUnloadId);

            //Tell the garbage collector to collect memory that no longer has references
            GC.Collect();
        }
    }
}
