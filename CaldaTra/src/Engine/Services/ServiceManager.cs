/*
 * Owns the engine's services and runs them each frame in three passes chosen by PassPriority.
 * Priorities below UPDATE_LOOP_START run in ServicePreUpdatePath, priorities from
 * UPDATE_LOOP_START up to RENDER_LOOP_START run in ServiceUpdatePath, and RENDER_LOOP_START and
 * above run in ServiceRenderPath. Initialize must run before any registration, because it fetches
 * the perf monitor that RegisterService uses; it then registers the built-in services. Services
 * are held in a list sorted ascending by priority, in a lookup by registration type, and in a list
 * of entity services that RegisterEntity and RemoveEntity fan out to. Disabling a service moves it
 * from the sorted list into a priority-keyed dictionary until it is enabled again.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Performance;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using System.Text;
using CaldaTra.Threading;
using CaldaTra.Physics;

namespace CaldaTra.Engine.Services
{
    public class ServiceManager : IServiceManagerSystem
    {
        /// <summary>
        /// Pass priorities for the built-in services, where lower values run earlier. The value
        /// alone picks the path: THREAD_SYNC 15 runs in the pre-update path, CAMERA_UPDATE 2000 in
        /// the update path and SPRITE_RENDER 40000 in the render path.
        /// </summary>
        public const int PRE_UPDATE_LOOP_START = 10;
        public const int THREAD_SYNC = 15;
        /// <summary>
        /// First priority of the update path; anything lower runs only in ServicePreUpdatePath.
        /// </summary>
        public const int UPDATE_LOOP_START = 100;
        public const int ADD_REMOVE_ENTITIES = 200;
        public const int TIMELINE_UPDATER = 300;
        public const int PHYSICS_FORCE_ACCUMULATOR = 500;
        public const int PHYSICS_INTEGRATOR = 700;
        public const int PHYSICS_COLLISION_RESPONSE = 800;
        public const int TRANSFORM_UPDATE = 1000;
        public const int CAMERA_UPDATE = 2000;
        public const int ENTITY_SENSOR_UPDATE = 3700;
        public const int SCRIPTING_UPDATE_DEFAULT = 4000;
        /// <summary>
        /// First priority of the render path; ServiceUpdatePath stops at the first service with
        /// this priority or higher.
        /// </summary>
        public const int RENDER_LOOP_START = 20000;
        public const int SPRITE_ANIMATOR_CALCULATE = 30000;
        /// <summary>
        /// Widget draw services sit just below SPRITE_RENDER, so within the render path they run
        /// before sprite, text and model rendering.
        /// </summary>
        public const int WIDGET_ENGINE_DRAW = 39500;
        public const int WIDGET_TRANSFORM_DRAW = 39505;
        public const int WIDGET_CAMERA_DRAW = 39510;
        public const int WIDGET_LIGHT_DRAW = 39515;
        public const int WIDGET_COLLIDER_DRAW = 39520;
        public const int WIDGET_TILEMAP_DRAW = 39525;
        public const int WIDGET_UIOUTLINE_DRAW = 39530;
        public const int SPRITE_RENDER = 40000;
        public const int TEXT_COMPONENT_RENDER = 40050;
        public const int MODEL_RENDER = 40100;
        public const int DIRECTIONAL_LIGHTS = 40200;
        public const int CALCULATE_LIGHTING_PRIORITIES = 50000;

        //Sorted by PassPriority, lowest to highest.
        private List<BaseService> _sortedRegisteredServices;
        /// <summary>
        /// Keyed by the type argument given to RegisterService, not by the service's runtime type.
        /// Entries remain while a service is disabled.
        /// </summary>
        private Dictionary<Type, BaseService> registeredServicesByType;
        /// <summary>
        /// Entity services stay in this list when disabled, so they keep receiving RegisterEntity
        /// and RemoveEntity calls.
        /// </summary>
        private List<EntityBaseService> entityServices;
        /// <summary>
        /// Disabled services keyed by PassPriority, so for enabling and disabling a priority works
        /// as the service's identity.
        /// </summary>
        private Dictionary<int, BaseService> disabledServices;
        private EngineInstance _engine;
        private IPerfMonitorSystem perf;
        private ILogSystem Log;
        private ISystemProvider systemProvider;

        public ServiceManager(EngineInstance GameEngine)
        {
            _engine = GameEngine;
            _sortedRegisteredServices = new List<BaseService>();
            disabledServices = new Dictionary<int, BaseService>();
            registeredServicesByType = new Dictionary<Type, BaseService>();
            entityServices = new List<EntityBaseService>();
        }
        public void Initialize(ISystemProvider provider)
        {
            perf = provider.GetSystem<IPerfMonitorSystem>();
            Log = provider.GetSystem<ILogSystem>();
            systemProvider = provider;
            RegisterWellKnownServices();
        }

        public void PostInitialize(ISystemProvider provider) { }

        /// <summary>
        /// Registration order here does not set run order, because RegisterService re-sorts after
        /// each add. AetherPhysicsControllerService is stored under ForceAccumulatorService, so
        /// GetService&lt;ForceAccumulatorService&gt;() returns it.
        /// </summary>
        private void RegisterWellKnownServices()
        {
            RegisterService<ThreadedActionService>(new ThreadedActionService(ServiceManager.THREAD_SYNC, systemProvider));
            RegisterService<EntityAddRemoveService>(new EntityAddRemoveService(ServiceManager.ADD_REMOVE_ENTITIES, systemProvider));
            RegisterService<TimelineService>(new TimelineService(ServiceManager.TIMELINE_UPDATER, systemProvider));
            RegisterService<ForceAccumulatorService>(new AetherPhysicsControllerService(ServiceManager.PHYSICS_FORCE_ACCUMULATOR, systemProvider));
            RegisterService<AetherPhysicsService>(new AetherPhysicsService(ServiceManager.PHYSICS_COLLISION_RESPONSE, systemProvider));
            RegisterService<TransformUpdateService>(new TransformUpdateService(ServiceManager.TRANSFORM_UPDATE, systemProvider));
            RegisterService<CameraUpdateService>(new CameraUpdateService(ServiceManager.CAMERA_UPDATE, _engine));
            RegisterService<EntitySensorService>(new EntitySensorService(ServiceManager.ENTITY_SENSOR_UPDATE, systemProvider));
            RegisterService<ScriptingService>(new ScriptingService(ServiceManager.SCRIPTING_UPDATE_DEFAULT, systemProvider));
            RegisterService<SpriteAnimationService>(new SpriteAnimationService(ServiceManager.SPRITE_ANIMATOR_CALCULATE, systemProvider));
            RegisterService<WidgetDrawEngineService>(new WidgetDrawEngineService(ServiceManager.WIDGET_ENGINE_DRAW, systemProvider));
            RegisterService<WidgetDrawTransformService>(new WidgetDrawTransformService(ServiceManager.WIDGET_TRANSFORM_DRAW, systemProvider));
            RegisterService<WidgetDrawCameraService>(new WidgetDrawCameraService(ServiceManager.WIDGET_CAMERA_DRAW, systemProvider));
            RegisterService<WidgetDrawLightService>(new WidgetDrawLightService(ServiceManager.WIDGET_LIGHT_DRAW, systemProvider));
            RegisterService<WidgetDrawAetherPhysicsService>(new WidgetDrawAetherPhysicsService(ServiceManager.WIDGET_COLLIDER_DRAW, systemProvider));
            RegisterService<WidgetDrawTiledMapGridService>(new WidgetDrawTiledMapGridService(ServiceManager.WIDGET_TILEMAP_DRAW, systemProvider));
            RegisterService<WidgetDrawUIOutlineService>(new WidgetDrawUIOutlineService(ServiceManager.WIDGET_UIOUTLINE_DRAW, systemProvider));
            RegisterService<SpriteRenderService>(new SpriteRenderService(ServiceManager.SPRITE_RENDER, systemProvider));
            RegisterService<TextComponentRenderService>(new TextComponentRenderService(ServiceManager.TEXT_COMPONENT_RENDER, systemProvider));
            RegisterService<ModelRenderService>(new ModelRenderService(ServiceManager.MODEL_RENDER, systemProvider));
            RegisterService<DirectionalLightingService>(new DirectionalLightingService(ServiceManager.DIRECTIONAL_LIGHTS, systemProvider));
            RegisterService<CalculateLightPriorityService>(new CalculateLightPriorityService(ServiceManager.CALCULATE_LIGHTING_PRIORITIES, systemProvider));
        }

        /// <summary>
        /// T is only the lookup key and is not checked against Service's type. Registering the same
        /// T twice replaces the lookup entry but leaves both services in the sorted list, where
        /// both run.
        /// </summary>
        public void RegisterService<T>(BaseService Service)
        {
            _sortedRegisteredServices.Add(Service);
            // Re-sorting after every add keeps the early returns in the path methods valid, since
            // they assume ascending PassPriority.
            _sortedRegisteredServices.Sort();
            registeredServicesByType[typeof(T)] = Service;
            // Each service gets its own perf context named after ServiceName. The returned id
            // brackets each of its Service calls in the path methods.
            Service.PerfServiceId = perf.RegisterContext(Service.ServiceName);

            EntityBaseService entityService = Service as EntityBaseService;
            if(entityService != null)
            {
                entityServices.Add(entityService);
            }
        }

        public void ServicePreUpdatePath(GameTime time)
        {
            for(int i = 0; i < _sortedRegisteredServices.Count; i++)
            {
                // Returns rather than skips: with the list ascending, every later service is also
                // at or above UPDATE_LOOP_START.
                if(_sortedRegisteredServices[i].PassPriority >= UPDATE_LOOP_START)
                    return;
                perf.MethodStart(_sortedRegisteredServices[i].PerfServiceId);
                _sortedRegisteredServices[i].Service(_engine, time);
                perf.MethodEnd(_sortedRegisteredServices[i].PerfServiceId);
            }
        }

        public void ServiceUpdatePath(GameTime time)
        {
            for(int i = 0; i < _sortedRegisteredServices.Count; i++)
            {
                // Pre-update services fail this test and are skipped. The first render-priority
                // service ends the pass, because every service after it is a render service too.
                if (_sortedRegisteredServices[i].PassPriority >= UPDATE_LOOP_START)
                {
                    if (_sortedRegisteredServices[i].PassPriority >= RENDER_LOOP_START)
                        return;
                    perf.MethodStart(_sortedRegisteredServices[i].PerfServiceId);
                    _sortedRegisteredServices[i].Service(_engine, time);
                    perf.MethodEnd(_sortedRegisteredServices[i].PerfServiceId);
                }
            }
        }

        public void ServiceRenderPath(GameTime time)
        {
            for(int i = 0; i < _sortedRegisteredServices.Count; i++)
            {
                // Unlike the other passes this checks every entry without returning early; with a
                // sorted list the outcome is the same.
                if(_sortedRegisteredServices[i].PassPriority >= RENDER_LOOP_START)
                {
                    perf.MethodStart(_sortedRegisteredServices[i].PerfServiceId);
                    _sortedRegisteredServices[i].Service(_engine, time);
                    perf.MethodEnd(_sortedRegisteredServices[i].PerfServiceId);
                }
            }
        }

        /// <summary>
        /// Each entity service decides through CanRegister whether to take the entity, so one
        /// entity can be registered with several services.
        /// </summary>
        public void RegisterEntity(EntityBase Entity)
        {
            for(int i = 0; i < entityServices.Count; i++)
            {
                if(entityServices[i].CanRegister(Entity))
                {
                    entityServices[i].Register(Entity);
                }
            }
        }

        public void RemoveEntity(EntityBase Entity)
        {
            for (int i = 0; i < entityServices.Count; i++)
            {
                // CanRemove lets services that never took the entity skip it.
                if (entityServices[i].CanRemove(Entity))
                {
                    entityServices[i].Remove(Entity);
                }
            }
        }

        /// <summary>
        /// Removes every live entity of the engine from the entity services.
        /// </summary>
        public void RemoveEntity()
        {
            var entities = _engine.Entities;
            for (int i = 0; i < entities.Count; i++)
            {
                RemoveEntity(entities[i].Ref);
            }
        }

        /// <summary>
        /// Linear search of enabled services only. Returns the first match, or null when no service
        /// has that priority or it is disabled.
        /// </summary>
        public BaseService GetService(int PassPriority)
        {
            for (int i = 0; i < _sortedRegisteredServices.Count; i++) 
            {
                if (_sortedRegisteredServices[i].PassPriority == PassPriority)
                   return _sortedRegisteredServices[i];
            }

            return null;
        }

        public void EnableService(int servicePriority)
        {
            BaseService service;
            // Logs an error and does nothing if the priority is not disabled, so a second enable
            // changes nothing but the log.
            if(!disabledServices.TryGetValue(servicePriority, out service))
            {
                Log.LogError("Tried  to enable service with priority {0} but it wasn't disabled", servicePriority);
                return;
            }

            disabledServices.Remove(servicePriority);
            _sortedRegisteredServices.Add(service);
            // Re-sorting puts the service back into its pass at the position its priority
            // dictates.
            _sortedRegisteredServices.Sort();
        }

        public void DisableService(int servicePriority)
        {
            int serviceIdx = -1;
            BaseService service;
            // If several enabled services share the priority, only the first one found is
            // disabled.
            for(int i = 0; i < _sortedRegisteredServices.Count; i++)
            {
                BaseService cur = _sortedRegisteredServices[i];
                if(cur.PassPriority == servicePriority)
                {
                    serviceIdx = i;
                    break;
                }
            }

            if(serviceIdx == -1)
            {
                Log.LogWarning("Tried to dsiable service with priority {0} but it wasn't in enabled/registered list", servicePriority);
                return;
            }

            service = _sortedRegisteredServices[serviceIdx];
            _sortedRegisteredServices.RemoveAt(serviceIdx);
            // Dictionary.Add throws ArgumentException if another service with the same priority is
            // already disabled.
            disabledServices.Add(servicePriority, service);
        }

        public bool HasServiceOfType<T>() where T : BaseService
        {
            return registeredServicesByType.ContainsKey(typeof(T));
        }

        public T GetService<T>() where T : BaseService
        {
            // Throws KeyNotFoundException when nothing was registered under T. Returns the service
            // even while it is disabled, though a disabled service does not run.
            return (T) registeredServicesByType[typeof(T)];
        }

        public string ServiceHierarchy()
        {
            StringBuilder retVal = new StringBuilder();
            bool drawingMethods = false;
            retVal.AppendLine("Update Services");
            for(int i = 0; i < _sortedRegisteredServices.Count; i++)
            {           
                // Pre-update services are listed under the Update heading. The Draw heading is
                // written once, before the first render-priority service, and each entry reads
                // like "--SpriteRenderService 40000". Disabled services are left out.
                if(_sortedRegisteredServices[i].PassPriority >= RENDER_LOOP_START && drawingMethods == false)
                {
                    retVal.AppendLine("Draw Services");
                    drawingMethods = true;
                }
                retVal.AppendLine(String.Format("--{0} {1}",_sortedRegisteredServices[i].GetType().Name, _sortedRegisteredServices[i].PassPriority));
            }
            return retVal.ToString();
        }
    }
}
