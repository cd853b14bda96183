/*
 * Hosts one engine instance. The constructor builds the core systems and stores them in a registry
 * keyed by type. It runs Initialize and then PostInitialize on them, and other code then looks
 * them up by interface through GetSystem or TryGetSystem. Scenes feed entities in through
 * AddScene, which queues a per-engine copy of each in a pending list. Process moves pending copies
 * into the live list, hooks their disposal and registers them with the service manager, and then
 * processes every live entity. Update starts the perf-monitor frame and Render stops it, so the
 * two belong together in each frame.
 */
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.ConsoleCommands;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Graphics;
using CaldaTra.Performance;
using CaldaTra.Platform;
using CaldaTra.Threading;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.EditorTools;

namespace CaldaTra.Engine
{
    /// <summary>
    /// Implements ISystemProvider by mapping each registered key type to one system object.
    /// Registering the same key again replaces the earlier entry.
    /// </summary>
    public class EngineInstance : ISystemProvider
    {
        private Context _context;
        /// <summary>
        /// Live entity handles owned by this engine. These are the copies made by the asset cache,
        /// not the scenes' own handles, and they are what Process, the Find methods and removal
        /// search.
        /// </summary>
        private List<ObjectHandle<EntityBase>> _allEntities;
        /// <summary>
        /// Copies queued by AddEntityFromScene. They join _allEntities on the next Process call, so
        /// until then they are not processed and FindEntityById cannot find them.
        /// </summary>
        private List<ObjectHandle<EntityBase>> _entitiesToAdd;

        private IDManager _idManager;

        private ControlledContentManager controlledContent;

        /// <summary>
        /// Keyed by the type a system was registered as, not by its runtime type. A lookup must use
        /// that exact key, so asking for Log would miss a system registered as ILogSystem.
        /// </summary>
        private Dictionary<Type, ISystem> registeredSystems;
        public event Action<float, float> OnScreenResolutionChange;

        /// <summary>
        /// Snapshot of _allEntities that is rebuilt at the start of each Process call. Additions or
        /// removals made after that point show up only at the next Process.
        /// </summary>
        public List<ObjectHandle<EntityBase>> Entities { get; private set; }

        /// <summary>
        /// Both stay 0 until SetScreenResolution is called; RegisterCamera and
        /// CalculateDrawCommands pass on whatever values they hold.
        /// </summary>
        public int ScreenWidth { get; private set; }
        public int ScreenHeight { get; private set; }

        public CameraBase Camera { get; private set; }

        public SInput Input { get; private set; }

        public SConsole SConsole { get; private set; }

        public SGraphics Graphics { get; private set; }
        /// <summary>
        /// Taken from the draw command pool on the first render and then reused every frame, with
        /// only its clear color changed.
        /// </summary>
        private DrawCommandClearScreen clearScreenCommand;
        private IServiceManagerSystem serviceManagerSystem;

        public SceneManager SceneManager { get; private set; }

        /// <summary>
        /// Debug draw switches. In this class only DrawWidgets and DrawUIWidgets are touched, and
        /// they are set to false in the constructor.
        /// </summary>
        public bool DrawWidgets { get; set; }
        public bool DrawUIWidgets { get; set; }
        public bool DrawColliderWidgets { get; set; }
        public bool DrawPhysicsTreeWidgets { get; set; }
        public bool DrawPhysicsDebugInfo { get; set; }

        /// <summary>
        /// Kept so that CreateNewInstance can hand the same serializer and user settings objects to
        /// the new engine.
        /// </summary>
        private IStraySerializer serializerToUse;
        private IUserSettingsSystem userSettingsToUse;

        /// <summary>
        /// Copied from the static counter at construction, so the first engine gets 1, the second
        /// gets 2, and so on.
        /// </summary>
        public ulong RuntimeInstanceId
        {
            get
            {
                return runtimeInstanceId;
            }
        }

        /// <summary>
        /// Incremented once at the top of each Update, so it counts updates rather than renders.
        /// </summary>
        public ulong CurrentFrameCounter
        {
            get
            {
                return currentFrameCounter;
            }
        }

        private IPerfMonitorSystem perfMonitor;

        private IGraphicsPerfSystem graphicsPerf;

        /// <summary>
        /// Context names registered with the perf monitor. The keys it returns are stored in
        /// perfKeyUpdateLoop and perfKeyDrawLoop and used to bracket Update and the drawing half of
        /// Render.
        /// </summary>
        public const string PERF_MONITOR_NAME_UPDATE_LOOP = "UpdateLoop";
        public const string PERF_MONITOR_NAME_DRAW_LOOP = "DrawLoop";
        private uint perfKeyUpdateLoop;
        private uint perfKeyDrawLoop;

        /// <summary>
        /// The caller's extra systems, kept so CreateNewInstance passes the same dictionary and
        /// system objects to the new engine. That engine registers and initializes them again
        /// against itself.
        /// </summary>
        private Dictionary<Type, ISystem> otherPassedInSystems;
        private IAnalyticsSystem analyticsSystem;

        private ILogSystem Log;

        private IAudioManagerSystem audioManager;

        private string windowTitle;

        private ulong runtimeInstanceId;
        private ulong currentFrameCounter;

        private IAssetCacheSystem assetCache;

        /// <summary>
        /// Static, so each new engine overwrites it with its own context's accessor, and every
        /// instance sees the most recent one.
        /// </summary>
        public static IFileSystemAccessor FileAccessor { get; private set; }

        /// <summary>
        /// Shared by every instance. Each constructor increments it before copying it, so ids start
        /// at 1.
        /// </summary>
        private static ulong LastRuntimeStaticId { get; set; }

        /// <summary>
        /// Delegates to the full constructor with an empty window title.
        /// </summary>
        public EngineInstance(Context Context, ITouchObject touchObject, bool manageNativeInputUpdates, ILogWriter[] logWriters, IStraySerializer serializationSystemToUse, IAnalyticsSystem analyticsSystemToUse, IUserSettingsSystem userSettingsSystem, IPerfMonitorSystem perfSystem, Dictionary<Type, ISystem> otherSystems) 
            : this(Context, touchObject, manageNativeInputUpdates, logWriters, serializationSystemToUse, analyticsSystemToUse, userSettingsSystem, perfSystem, otherSystems, "")
        {

        }

        /// <summary>
        /// The order here matters. The log is created and registered first so every later
        /// registration can log. Graphics, Input, SceneManager, FileAccessor and perfMonitor must
        /// be assigned before RegisterSystems reads them.
        /// </summary>
        public EngineInstance(Context Context, ITouchObject touchObject, bool manageNativeInputUpdates, ILogWriter[] logWriters, IStraySerializer serializationSystemToUse, IAnalyticsSystem analyticsSystemToUse, IUserSettingsSystem userSettingsSystem, IPerfMonitorSystem perfSystem, Dictionary<Type, ISystem> otherSystems, string WindowTitle)
        {
            LastRuntimeStaticId++;
            runtimeInstanceId = LastRuntimeStaticId;

            registeredSystems = new Dictionary<Type, ISystem>();

            // Registered on its own so it is initialized before writers are added and before other
            // systems log. The batch below registers it again under the same key, which runs its
            // Initialize and PostInitialize a second time.
            Log = new Log();
            RegisterSystem<ILogSystem>(Log);

            foreach (ILogWriter LogWriter in logWriters)
            {
                Log.AddLogWriter(LogWriter);
            }

            // The serializer is pointed at this engine's log, so a serializer reused by
            // CreateNewInstance ends up using the newest engine's log.
            serializationSystemToUse.SetLogger(Log);

            _context = Context;
            windowTitle = WindowTitle;
            _allEntities = new List<ObjectHandle<EntityBase>>();
            _entitiesToAdd = new List<ObjectHandle<EntityBase>>();

            Entities = new List<ObjectHandle<EntityBase>>();

            serializerToUse = serializationSystemToUse;
            userSettingsToUse = userSettingsSystem;

            _idManager = new IDManager();
            Input = new SInput(touchObject, manageNativeInputUpdates);
            SConsole = new SConsole(this);

            Graphics = new SGraphics(this, Context.GraphicsDevice);

            perfMonitor = perfSystem;
            // The returned keys belong to this perf monitor object and are later passed back to it
            // by Update and Render.
            perfKeyUpdateLoop = perfMonitor.RegisterContext(PERF_MONITOR_NAME_UPDATE_LOOP);
            perfKeyDrawLoop = perfMonitor.RegisterContext(PERF_MONITOR_NAME_DRAW_LOOP);
            graphicsPerf = new GraphicsPerfSystem();

            SceneManager = new SceneManager();

            DrawWidgets = false;
            DrawUIWidgets = false;
            FileAccessor = _context.FileAccessor;

            controlledContent = new ControlledContentManager(Context.ServiceContainer, Graphics.Graphics, Log);
            serviceManagerSystem = new ServiceManager(this);

            AssetManifest assetManifestToUse = new AssetManifest();
            assetManifestToUse.SetLogger(Log, this);
            // The predefined packaged-drive types are created before the manifest is handed to
            // AssetCacheSystem below.
            assetManifestToUse.CreatePredefinedTypes(new FileDriveTypeDefinition(FileDriveType.Packaged));

            TypeManifest typeManifestToUse = new TypeManifest();
            typeManifestToUse.SetLogger(Log, this);

            otherPassedInSystems = otherSystems;
            analyticsSystem = analyticsSystemToUse;

            audioManager = new AudioManagerSystem();

            IEditorToolsSystem editorTools = new EditorToolsSystem();

            // types[i] is the key for systems[i], so the two arrays must stay the same length and
            // order. RegisterSystems maps every entry before initializing any, so a system's
            // Initialize can look up any other system in this batch.
            RegisterSystems(new Type[]
            {
                typeof(ILogSystem),
                typeof(IAssetFactorySystem),
                typeof(ITypeManifestSystem),
                typeof(IAssetCacheSystem),
                typeof(SceneManager),
                typeof(ISerializationSystem),
                typeof(IFileSystemAccessor),
                typeof(IServiceManagerSystem),
                typeof(IEngineSystem),
                typeof(IGraphicsSystem),
                typeof(IPropertySystem),
                typeof(IInputSystem),
                typeof(IFilePathSystem),
                typeof(IAnalyticsSystem),
                typeof(IUserSettingsSystem),
                typeof(IPerfMonitorSystem),
                typeof(IGraphicsPerfSystem),
                typeof(IThreadingSyncSystem),
                typeof(IGameMetadataSystem),
                typeof(IAudioManagerSystem),
                typeof(IEditorToolsSystem),
                typeof(IBackupSystem)
            },
            new ISystem[]
            {
                Log,
                new AssetFactorySystem(controlledContent, Graphics.Graphics),
                new TypeManifestSystem(typeManifestToUse),
                new AssetCacheSystem(assetManifestToUse),
                SceneManager,
                new SerializationSystem(serializationSystemToUse),
                FileAccessor,
                serviceManagerSystem,
                new EngineSystem(this),
                Graphics,
                new PropertySystem(),
                Input,
                new FilePathSystem(),
                analyticsSystemToUse,
                userSettingsSystem,
                perfMonitor,
                graphicsPerf,
                new ThreadingSyncSystem(),
                new GameMetadataSystem(),
                audioManager,
                editorTools,
                new BackupSystem()
            });

            // Extra systems are registered one at a time after the built-in ones, so during
            // Initialize they can find every built-in system. A key that matches a built-in type
            // replaces the built-in system.
            foreach (KeyValuePair<Type, ISystem> systemKey in otherSystems)
            {
                RegisterSystem(systemKey.Key, systemKey.Value);
            }

            Log.LogInfoSource("Engine created with instance ID {0}", "CaldaTra", runtimeInstanceId);

            // Cached because AddEntityFromScene and AddEntityRangeFromScene need it for every
            // entity.
            assetCache = GetSystem<IAssetCacheSystem>();
        }

        /// <summary>
        /// Builds a sibling engine on the same context. It shares the serializer, analytics, user
        /// settings, perf monitor and extra systems, but gets cloned log writers and its own fresh
        /// built-in systems. Native input updates are off for the copy and its window title is
        /// empty.
        /// </summary>
        public EngineInstance CreateNewInstance()
        {
            List<ILogWriter> writers = new List<ILogWriter>();
            // Every writer in every listener list is cloned, so a writer listed under two keys is
            // cloned and added twice.
            Dictionary<string, List<ILogWriter>> logWriters = Log.MappedListenerWriters;
            foreach (string writerKey in logWriters.Keys)
            {
                List<ILogWriter> values = logWriters[writerKey];
                for (int i = 0; i < values.Count; i++)
                {
                    writers.Add(values[i].Clone());
                }
            }

            var newEngineInstance = new EngineInstance(
                _context,
                Input.RawTouch,
                false,
                writers.ToArray(),
                serializerToUse,
                analyticsSystem,
                userSettingsToUse,
                perfMonitor,
                otherPassedInSystems);

            ILogSystem logSystemToUse = newEngineInstance.GetSystem<ILogSystem>();

            Log.LogInfoSource("Created Engine Clone with ID {0}", "CaldaTra", newEngineInstance.runtimeInstanceId);

            return newEngineInstance;
        }

        /// <summary>
        /// Matches only the exact key typeof(T). On a miss it logs at critical level, sets system
        /// to null and returns false.
        /// </summary>
        public bool TryGetSystem<T>(out T system) where T : class, ISystem
        {
            ISystem value = null;
            if (registeredSystems.TryGetValue(typeof(T), out value))
            {
                system = (T)value;
                return true;
            }

            Log.LogCriticalSource("TryGetSystem for system type {0} failed!!!", "CaldaTra", typeof(T));
            system = null;
            return false;
        }

        [System.Diagnostics.DebuggerStepThrough]
        public T GetSystem<T>() where T : class, ISystem
        {
            ISystem value = null;
            if(registeredSystems.TryGetValue(typeof(T), out value))
            {
                return ((T)value);
            }

            Log.LogCriticalSource("GetSystem for system type {0} failed!!!", "CaldaTra", typeof(T));
            return null;
        }

        /// <summary>
        /// Registering under an existing key replaces the old system with no teardown. The new
        /// system is initialized and post-initialized at once, on its own, not as part of a batch.
        /// </summary>
        public void RegisterSystem(Type toRegisterAs, ISystem systemToRegister)
        {
            Log.LogInfoSource("Registering System {0} to type {1}", "CaldaTra", systemToRegister.ToString(), toRegisterAs);
            registeredSystems[toRegisterAs] = systemToRegister;
            systemToRegister.Initialize(this);
            systemToRegister.PostInitialize(this);
        }

        public void RegisterSystem<T>(T systemToRegister) where T : class, ISystem
        {
            Log.LogInfoSource("Registering System {0} to type {1}", "CaldaTra", systemToRegister.ToString(), typeof(T));
            registeredSystems[typeof(T)] = (ISystem)systemToRegister;
            systemToRegister.Initialize(this);
            systemToRegister.PostInitialize(this);
        }

        /// <summary>
        /// Runs three passes: map all, then Initialize all, then PostInitialize all. Every system
        /// in the batch has therefore run Initialize before any PostInitialize starts.
        /// </summary>
        public void RegisterSystems(Type[] types, ISystem[] systems)
        {
            //Init all the systems
            for (int i = 0; i < types.Length; i++)
            {
                ISystem systemToCheck = systems[i];
                Type fromType = types[i];
                Log.LogInfoSource("Registering System {0} to type {1}", "CaldaTra", systemToCheck.ToString(), fromType);
                registeredSystems[fromType] = systemToCheck;
            }

            for (int i = 0; i < systems.Length; i++)
            {
                systems[i].Initialize(this);
            }

            for (int i = 0; i < systems.Length; i++)
            {
                systems[i].PostInitialize(this);
            }
        }

        /// <summary>
        /// Goes through the active scene rather than the engine lists, and uses ActiveScene.Ref
        /// without a check, so an active scene is required.
        /// </summary>
        public void AddEntity(ObjectHandle<EntityBase> e)
        {
            SceneManager.ActiveScene.Ref.AddEntity(e);
        }

        public void RemoveEntity(ObjectHandle<EntityBase> e)
        {
            // Removal is routed to the scene that owns the entity, found through its ParentScene
            // handle.
            e.Ref.ParentScene.Ref.RemoveEntity(e);
        }

        public void AddEntityRange(List<ObjectHandle<EntityBase>> entities)
        {
            foreach (ObjectHandle<EntityBase> e in entities)
            {
                SceneManager.ActiveScene.Ref.AddEntity(e);
            }
        }

        /// <summary>
        /// Queues a new instance obtained from the asset cache, while the Engine back-reference is
        /// set on the handle passed in.
        /// </summary>
        internal void AddEntityFromScene(ObjectHandle<EntityBase> e)
        {
            _entitiesToAdd.Add(assetCache.RequestNewInstanceOfHandleForAsset<EntityBase>(e));
            e.Ref.Engine = this;
        }

        internal void AddEntityRangeFromScene(List<ObjectHandle<EntityBase>> entities)
        {
            // All copies are made before any is queued, so the pending list grows only after the
            // whole range has been instantiated.
            List<ObjectHandle<EntityBase>> cloned = new List<ObjectHandle<EntityBase>>(entities.Count);
            for (int i = 0; i < entities.Count; i++)
            {
                cloned.Add(assetCache.RequestNewInstanceOfHandleForAsset(entities[i]));
            }
            _entitiesToAdd.AddRange(cloned);
            foreach (ObjectHandle<EntityBase> e in entities)
            {
                e.Ref.Engine = this;
            }
        }

        internal void RemoveEntityFromScene(ObjectHandle<EntityBase> e)
        {
            // The scene's handle and the engine's copy are different handles, so the copy is found
            // by matching ids.
            ObjectHandle<EntityBase> engineHandle = GetEngineHandleForEntity(e.Ref);
            if(engineHandle == null)
            {
                Log.LogWarningSource("Failed to remove entity {0} with id {1} since no engine handle found", "CaldaTra", e.Ref.Name, e.SerializedReferenceId);
                return;
            }
            // Unsubscribed before DisposeHandle, so the disposal does not reach
            // Entity_HandleDisposed and get logged as an entity that was never removed.
            engineHandle.HandleDisposed -= Entity_HandleDisposed;
            serviceManagerSystem.RemoveEntity(engineHandle.Ref);
            engineHandle.Ref.OnEntityRemoved();
            // Removed from both lists because the entity may still be pending if its scene is
            // unloaded before the next Process.
            _allEntities.Remove(engineHandle);
            _entitiesToAdd.Remove(engineHandle);
            engineHandle.DisposeHandle();
        }

        /// <summary>
        /// Same steps as the handle overload, but takes the entity itself; the warning logs its
        /// asset id instead of a reference id.
        /// </summary>
        internal void RemoveEntityFromScene(EntityBase e)
        {
            ObjectHandle<EntityBase> engineHandle = GetEngineHandleForEntity(e);
            if (engineHandle == null)
            {
                Log.LogWarningSource("Failed to remove entity {0} with id {1} since no engine handle found", "CaldaTra", e.Name, e.SerializedAssetId);
                return;
            }
            engineHandle.HandleDisposed -= Entity_HandleDisposed;
            serviceManagerSystem.RemoveEntity(engineHandle.Ref);
            engineHandle.Ref.OnEntityRemoved();
            _allEntities.Remove(engineHandle);
            _entitiesToAdd.Remove(engineHandle);
            engineHandle.DisposeHandle();
        }

        /// <summary>
        /// Matches a handle's SerializedReferenceId against the entity's SerializedAssetId. Live
        /// handles are searched first, and pending ones only when no live handle matches. The first
        /// match wins, and null means neither list has one.
        /// </summary>
        private ObjectHandle<EntityBase> GetEngineHandleForEntity(EntityBase e)
        {
            IEnumerable<ObjectHandle<EntityBase>> enteritiesToCheck = _allEntities.Where(a => a.SerializedReferenceId == e.SerializedAssetId);
            if (enteritiesToCheck.Count() == 0)
            {
                enteritiesToCheck = _entitiesToAdd.Where(a => a.SerializedReferenceId == e.SerializedAssetId);
            }
            if (enteritiesToCheck.Count() > 0)
            {
                return enteritiesToCheck.ElementAt(0);
            }

            return null;
        }

        public void AddScene(string sceneName, ulong sceneId)
        { 
            // Loads the scene by asset id through the asset cache, then follows the same steps as
            // the handle overload.
            ObjectHandle<Scene> sceneToAdd = GetSystem<IAssetCacheSystem>().LoadObject<Scene>(sceneId);
            SceneManager.RegisterScene(sceneName, sceneToAdd);
            sceneToAdd.Ref.LoadInEngine(this);

            for (int i = 0; i < sceneToAdd.Ref.Entities.Count; i++)
            {
                AddEntityFromScene(sceneToAdd.Ref.Entities[i]);
            }
        }

        public void AddScene(string sceneName, ObjectHandle<Scene> sceneToAdd)
        {
            // The scene is registered and loaded before its entities are queued, and the queued
            // copies start running only at the next Process.
            SceneManager.RegisterScene(sceneName, sceneToAdd);
            sceneToAdd.Ref.LoadInEngine(this);

            for (int i = 0; i < sceneToAdd.Ref.Entities.Count; i++)
            {
                AddEntityFromScene(sceneToAdd.Ref.Entities[i]);
            }
        }

        /// <summary>
        /// Logs an error and returns when no scene has this name. Otherwise it unregisters
        /// scenesToUnload[0] and removes that scene's entities through RemoveEntityFromScene.
        /// </summary>
        public void UnloadScene(string SceneName)
        {
            List<ObjectHandle<Scene>> scenesToUnload = SceneManager.GetScenesByName(SceneName);
            if (scenesToUnload.Count == 0)
            {
                Log.LogErrorSource("There are no scenes named {0} to unload", "SceneManagement", SceneName);
                return;
            }

            Log.LogInfoSource("Unloading {0} scenes with name {1} and ids {2}", "SceneManagement", scenesToUnload.Count, SceneName, string.Join(",", scenesToUnload.Select(a => a.SerializedReferenceId)));

            ObjectHandle<Scene> sceneForArrayToUnload = scenesToUnload[0];

            SceneManager.UnregisterScene(SceneName, sceneForArrayToUnload);
            for (int i = 0; i < sceneForArrayToUnload.Ref.Entities.Count; i++)
            {
                RemoveEntityFromScene(sceneForArrayToUnload.Ref.Entities[i]);
            }
        }

        /// <summary>
        /// Forwards to this engine's own IDManager, so ids are unique within one engine, not across
        /// engines.
        /// </summary>
        public long[] RequestIds(int count)
        {
            return _idManager.RequestIds(count);
        }

        /// <summary>
        /// Pending entities are merged into the live list. Each gets its disposal hook,
        /// OnEntityAdded, service registration and a first Process call. Then every live entity,
        /// including the ones just added, is processed through the Entities snapshot, so a new
        /// entity is processed twice on the frame it arrives.
        /// </summary>
        public void Process()
        {
            // Cleared first so the snapshot never mixes last frame's entries with this frame's.
            Entities.Clear();

            _allEntities.AddRange(_entitiesToAdd);
            for (int i = 0; i < _entitiesToAdd.Count; i++)
            {
                // _entitiesToAdd.Count is read on every pass, so entries queued while this loop
                // runs are handled in it too. They were not part of the AddRange above, and this
                // check is what puts them in the live list.
                if (!_allEntities.Contains(_entitiesToAdd[i]))
                {
                    _allEntities.Add(_entitiesToAdd[i]);
                }
                _entitiesToAdd[i].HandleDisposed += Entity_HandleDisposed;
                _entitiesToAdd[i].Ref.OnEntityAdded();
                serviceManagerSystem.RegisterEntity(_entitiesToAdd[i].Ref);
                _entitiesToAdd[i].Ref.Process();
            }

            _entitiesToAdd.Clear();

            // Walking the snapshot rather than _allEntities lets an entity's Process remove
            // entities without changing the list being iterated.
            Entities.AddRange(_allEntities);
            for (int i = 0; i < Entities.Count; i++)
            {
                Entities[i].Ref.Process();
            }
        }

        /// <summary>
        /// Runs when a handle hooked in Process is disposed while still subscribed. It does the
        /// service and OnEntityRemoved cleanup itself and drops the handle from _allEntities, but
        /// not from _entitiesToAdd. It then unsubscribes even when the asset was not an EntityBase.
        /// </summary>
        private void Entity_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
        {
            ObjectHandle<EntityBase> handle = sender as ObjectHandle<EntityBase>;
            EntityBase entityDisposed = e.AssetDisposed as EntityBase;
            if (entityDisposed != null)
            {
                Log.LogErrorSource("Entity {0} was disposed of without removing from engine! Bad form!", "CaldaTra", entityDisposed.ToString());
                serviceManagerSystem.RemoveEntity(entityDisposed);
                entityDisposed.OnEntityRemoved();
                _allEntities.Remove(handle);
            }
            else
            {
                Log.LogErrorSource("Null Entity was disposed of without removing from engine! Bad form!", "CaldaTra");
            }
            handle.HandleDisposed -= Entity_HandleDisposed;
        }

        /// <summary>
        /// Only runs the service pre-update path; the perf monitor and the frame counter are left
        /// alone.
        /// </summary>
        public void PreUpdate(GameTime deltaTime)
        {
            serviceManagerSystem.ServicePreUpdatePath(deltaTime);
        }

        /// <summary>
        /// Each frame runs the counter, perf frame start, input, console, services and audio in
        /// that order, so services see this frame's input.
        /// </summary>
        public void Update(GameTime deltaTime)
        {
            currentFrameCounter++;
            perfMonitor.StartMonitoringFrame();
            perfMonitor.MethodStart(perfKeyUpdateLoop);

            Input.Update();

            SConsole.Update(deltaTime);

            serviceManagerSystem.ServiceUpdatePath(deltaTime);

            audioManager.UpdatePlayingAudio();

            perfMonitor.MethodEnd(perfKeyUpdateLoop);
        }

        /// <summary>
        /// StopMonitoringFrame closes the frame that Update opened with StartMonitoringFrame.
        /// </summary>
        public void Render(GameTime gameTime)
        {
            perfMonitor.MethodStart(perfKeyDrawLoop);
            CalculateDrawCommands(gameTime);
            RenderDrawCommands(gameTime);
            perfMonitor.MethodEnd(perfKeyDrawLoop);

            perfMonitor.StopMonitoringFrame();
        }

        /// <summary>
        /// Builds this frame's draw commands without drawing them. The clear command is queued
        /// first and the primitive and text batches are reset. Services then add their work, and
        /// primitive and screen text rendering runs last, after every service has drawn into them.
        /// </summary>
        public void CalculateDrawCommands(GameTime gameTime)
        {
            Graphics.PreRender();
            if(clearScreenCommand == null)
            {
                clearScreenCommand = Graphics.GetDrawCommandPool().GetDrawCommandFromPool<DrawCommandClearScreen>();
            }
            // CornflowerBlue is the fallback when there is no active scene or its reference is no
            // longer valid.
            Color colorToClearWith = Color.CornflowerBlue;
            if(SceneManager.ActiveScene != null && SceneManager.ActiveScene.ReferenceIsValid)
            {
                colorToClearWith = SceneManager.ActiveScene.Ref.BackgroundColor;
            }
            clearScreenCommand.ColorToClear = colorToClearWith;
            Graphics.AddDrawCommand(clearScreenCommand);

            Graphics.PrimitiveDraw.Reset();
            Graphics.ScreenTextRenderer.Reset();

            serviceManagerSystem.ServiceRenderPath(gameTime);

            Graphics.PrimitiveDraw.Render(Graphics, ScreenWidth, ScreenHeight);
            Graphics.ScreenTextRenderer.Render(Graphics);
        }

        /// <summary>
        /// Hands the queued commands to SGraphics; Render calls this right after
        /// CalculateDrawCommands.
        /// </summary>
        public void RenderDrawCommands(GameTime gameTime)
        {
            Graphics.Render(gameTime);
        }

        /// <summary>
        /// Only one camera is flagged active. The previous one is switched off, and the new one
        /// becomes the camera for render target 0 and gets the current size. Resolution listeners
        /// are then notified even though the size has not changed.
        /// </summary>
        public void RegisterCamera(CameraBase Camera)
        {
            if (this.Camera != null)
            {
                this.Camera.IsActiveCamera = false;
            }
            this.Camera = Camera;
            this.Camera.IsActiveCamera = true;
            Graphics.RenderTargetToCameras[0] = Camera;
            Camera.HandleAddedAsEngineCamera(ScreenWidth, ScreenHeight);
            if (OnScreenResolutionChange != null)
                OnScreenResolutionChange(ScreenWidth, ScreenHeight);
        }

        /// <summary>
        /// Stores the new size and raises OnScreenResolutionChange; unlike RegisterCamera, it does
        /// not call the camera itself.
        /// </summary>
        public void SetScreenResolution(int Width, int Height)
        {
            ScreenWidth = Width;
            ScreenHeight = Height;
            if (OnScreenResolutionChange != null)
                OnScreenResolutionChange(Width, Height);
        }

        public void RegisterComponent(ObjectHandle c)
        {
        }

        public void RemoveComponent(ObjectHandle c)
        {
        }

        /// <summary>
        /// Searches only live entities, so an entity still pending until the next Process gives
        /// null. It compares the entity's SerializedAssetId.
        /// </summary>
        public ObjectHandle<EntityBase> FindEntityById(ulong Id)
        {
            for(int i = 0; i < _allEntities.Count; i++)
            {
                if(_allEntities[i].Ref.SerializedAssetId == Id)
                {
                    return _allEntities[i];
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first match in live-list order, or null when no entity has one.
        /// </summary>
        public ObjectHandle FindComponentOfBaseType(Type t)
        {
            for (int i = 0; i < _allEntities.Count; i++)
            {
                ObjectHandle foundHandle = _allEntities[i].Ref.GetComponentOfBaseType(t);
                if (foundHandle != null)
                {
                    return foundHandle;
                }
            }

            return null;
        }

        /// <summary>
        /// The first live entity with a T component wins.
        /// </summary>
        public ObjectHandle<T> FindComponent<T>() where T : ComponentBase
        {
            for(int i = 0; i < _allEntities.Count; i++)
            {
                if(_allEntities[i].Ref.HasComponent<T>())
                {
                    return _allEntities[i].Ref.GetComponent<T>();
                }
            }

            return null;
        }

        /// <summary>
        /// Gives at most one handle per entity, the one GetComponent&lt;T&gt; returns, in live-list
        /// order; an empty list means none were found.
        /// </summary>
        public List<ObjectHandle<T>> FindComponents<T>() where T : ComponentBase
        {
            List<ObjectHandle<T>> toRet = new List<ObjectHandle<T>>();
            for(int i = 0; i < _allEntities.Count; i++)
            {
                if(_allEntities[i].Ref.HasComponent<T>())
                {
                    toRet.Add(_allEntities[i].Ref.GetComponent<T>());
                }
            }

            return toRet;
        }

        /// <summary>
        /// GameName comes from the log system.
        /// </summary>
        public override string ToString()
        {
            return string.Format("System Provider Game Name: {0} EngineId {1}", Log.GameName, runtimeInstanceId);
        }
    }
}
