/*
 * Runs per-frame engine passes called services, each with a name and a PassPriority. Entity
 * services hand registration and removal to one or two component-definition objects that they
 * create themselves, and read back the matched component pairs in their Service pass. The concrete
 * services then act on every matched entity each pass: they refresh cameras and light priorities,
 * tick sensors, apply forces, rotate and publish directional lights, and queue draw commands.
 * ObjectIteratorService is a separate variant that snapshots a plain list of registered objects.
 * The snapshot is refreshed only during Service, so changes made with Register or Unregister take
 * effect on the next pass.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Lights;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Graphics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Cameras;

namespace CaldaTra.Engine.Services;

/// <summary>
/// Base type for every service. CompareTo orders services by PassPriority alone, so sorting a list
/// of services puts lower values first, and two services with equal priority compare as equal.
/// </summary>
public class BaseService : IComparable<BaseService>
{
    public int PassPriority { get; private set; }

    /// <summary>
    /// Defaults to 0 and is publicly settable. Nothing in this class reads it.
    /// </summary>
    public uint PerfServiceId { get; set; } = 0;

    public string ServiceName { get; private set; } = "";

    protected ISystemProvider systemProvider;
    protected ILogSystem Log;

    public BaseService(string serviceName, int PassPriority, ISystemProvider systemProvider)
    {
        this.PassPriority = PassPriority;
        this.ServiceName = serviceName;
        this.systemProvider = systemProvider;

        // The log system is fetched once here, so ILogSystem must already be obtainable from the
        // provider when any service is constructed.
        Log = systemProvider.GetSystem<ILogSystem>();
    }

    /// <summary>
    /// The default pass does nothing. Subclasses override it to do their per-frame work.
    /// </summary>
    public virtual void Service(EngineInstance Engine, GameTime time) 
    { 
    }

    public int CompareTo(BaseService? other)
    {
        return PassPriority.CompareTo(other.PassPriority);
    }
}

/// <summary>
/// Adds the entity registration contract. Callers can ask with CanRegister or CanRemove before
/// calling Register or Remove.
/// </summary>
public abstract class EntityBaseService : BaseService
{
    public EntityBaseService(string serviceName, int PassPriority, ISystemProvider systemProvider) : base(serviceName, PassPriority, systemProvider)
    {
    }

    public abstract bool CanRegister(EntityBase Entity);
    public abstract bool CanRemove(EntityBase Entity);

    public abstract void Register(EntityBase Entity);
    public abstract void Remove(EntityBase Entity);
}

/// <summary>
/// Keeps two lists: RegisteredServices changes immediately on Register or Unregister, while
/// CurrentIteration is the copy subclasses should walk. Deferring the copy means adding or removing
/// during a pass does not change the list being iterated.
/// </summary>
public class ObjectIteratorService<T> : BaseService
{
    private bool currentIsDirty;

    public List<T> RegisteredServices { get; private set; }
    protected List<T> CurrentIteration { get; private set; }

    public ObjectIteratorService(string serviceName, int PassPriority, ISystemProvider systemProvider) : base(serviceName, PassPriority, systemProvider)
    {
        RegisteredServices = new List<T>();
        CurrentIteration = new List<T>();
        currentIsDirty = false;
    }

    public void Register(T toRegister)
    {
        // List.Add allows duplicates, so registering the same object twice puts it in the snapshot
        // twice.
        RegisteredServices.Add(toRegister);
        currentIsDirty = true;
    }

    public void Unregister(T toRemove)
    {
        // List.Remove drops only the first matching entry and does nothing if none is found. The
        // dirty flag is set either way.
        RegisteredServices.Remove(toRemove);
        currentIsDirty = true;
    }

    /// <summary>
    /// Overrides should call this base first so that CurrentIteration reflects the latest
    /// registrations before they loop over it.
    /// </summary>
    public override void Service(EngineInstance Engine, GameTime time)
    {
        if (currentIsDirty)
        {
            // The snapshot is rebuilt in full rather than patched, which keeps the order of
            // CurrentIteration the same as RegisteredServices.
            CurrentIteration.Clear();

            CurrentIteration.AddRange(RegisteredServices);
            currentIsDirty = false;
        }
    }
}

/// <summary>
/// Wraps a single component definition. Every registration query and change is forwarded to it
/// unchanged.
/// </summary>
public class EntityBaseService<T> : EntityBaseService where T : ServiceComponentDefinition
{
    public T RegisteredComponents { get; private set; }

    public EntityBaseService(string serviceName, int PassPriority, ISystemProvider systemProvider) : base(serviceName, PassPriority, systemProvider) 
    {
        // T has no new() constraint, so a definition type without a public parameterless
        // constructor fails here at runtime, not at compile time.
        RegisteredComponents = Activator.CreateInstance<T>();
    }

    public override bool CanRemove(EntityBase Entity)
    {
        return RegisteredComponents.CanRemove(Entity);
    }

    public override void Register(EntityBase Entity)
    {
        RegisteredComponents.Register(Entity);
    }

    public override void Remove(EntityBase Entity)
    {
        RegisteredComponents.Remove(Entity);
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
    }

    public override bool CanRegister(EntityBase Entity)
    {
        return RegisteredComponents.CanRegister(Entity);
    }
}

/// <summary>
/// Combines two component definitions. An entity is accepted if either definition accepts it, and
/// it is then placed only into the definitions that accept it.
/// </summary>
public class EntityBaseService<T, U> : EntityBaseService where T : ServiceComponentDefinition where U : ServiceComponentDefinition
{
    public T RegisteredComponentsA { get; private set; }
    public U RegisteredComponentsB { get; private set; }

    public EntityBaseService(string serviceName, int PassPriority, ISystemProvider systemProvider) : base(serviceName, PassPriority, systemProvider)
    {
        RegisteredComponentsA = Activator.CreateInstance<T>();
        RegisteredComponentsB = Activator.CreateInstance<U>();
    }

    public override bool CanRemove(EntityBase Entity)
    {
        return RegisteredComponentsA.CanRemove(Entity) || RegisteredComponentsB.CanRemove(Entity);
    }

    /// <summary>
    /// Each definition is checked independently. For example, if A accepts the entity and B rejects
    /// it, only A.Register runs and B is left unchanged.
    /// </summary>
    public override void Register(EntityBase Entity)
    {
        if (RegisteredComponentsA.CanRegister(Entity))
        {
            RegisteredComponentsA.Register(Entity);
        }

        if (RegisteredComponentsB.CanRegister(Entity))
        {
            RegisteredComponentsB.Register(Entity);
        }
    }

    /// <summary>
    /// Uses the same per-definition guard as Register, so Remove never reaches a definition that
    /// does not report the entity as removable.
    /// </summary>
    public override void Remove(EntityBase Entity)
    {
        if (RegisteredComponentsA.CanRemove(Entity))
        {
            RegisteredComponentsA.Remove(Entity);
        }

        if (RegisteredComponentsB.CanRemove(Entity))
        {
            RegisteredComponentsB.Remove(Entity);
        }
    }

    public override bool CanRegister(EntityBase Entity)
    {
        return RegisteredComponentsA.CanRegister(Entity) || RegisteredComponentsB.CanRegister(Entity);
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
    }
}

/// <summary>
/// On each pass it calls CalculateLightPriorities on every registered entity's lightable component,
/// passing that entity's own transform.
/// </summary>
public class CalculateLightPriorityService : EntityBaseService<DoubleComponent<CTransform, ILightableComponent>>
{
    public CalculateLightPriorityService(int PassPriority, ISystemProvider systemProvider) : base("CalculateLightPriorityService", PassPriority, systemProvider) { }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        List<DoubleComponent<CTransform, ILightableComponent>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
        for (int i = 0; i < collections.Count; i++)
        {
            collections[i].ComponentB.CalculateLightPriorities(collections[i].ComponentA);
        }
    }
}

public class CameraUpdateService : EntityBaseService<DoubleComponent<CTransform, CameraBase>>
{
    public CameraUpdateService(int PassPriority, ISystemProvider systemProvider) : base("CameraUpdateService", PassPriority, systemProvider) { }

    /// <summary>
    /// The base registration runs first, then the entity's camera component is attached to the
    /// engine taken from IEngineSystem. The cast assumes the entity carries a CameraBase component.
    /// </summary>
    public override void Register(EntityBase Entity)
    {
        base.Register(Entity);

        CameraBase cameraBase = (CameraBase)(object)Entity.GetComponentOfBaseType(typeof(CameraBase)).BaseRef;

        cameraBase.RegisterToEngine(systemProvider.GetSystem<IEngineSystem>().Engine);
    }

    /// <summary>
    /// Reverses Register: the component records are removed first, then the camera is detached from
    /// the same engine.
    /// </summary>
    public override void Remove(EntityBase Entity)
    {
        base.Remove(Entity);

        CameraBase cameraBase = (CameraBase)(object)Entity.GetComponentOfBaseType(typeof(CameraBase)).BaseRef;

        cameraBase.UnregisterFromEngine(systemProvider.GetSystem<IEngineSystem>().Engine);
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        List<DoubleComponent<CTransform, CameraBase>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
        for (int i = 0; i < collections.Count; i++)
        {
            // Only transformation matrices are recomputed here. The CTransform half of each pair
            // is not read.
            collections[i].ComponentB.CalculateTransformationMatrices();
        }
    }
}

public class DirectionalLightingService : EntityBaseService<DoubleComponent<CTransform, SDirectionalLight>>
{
    /// <summary>
    /// This list object is reused every frame and is the same instance exposed by
    /// AllCurrentDirectionalLights and passed to the graphics layer. Its contents are valid only
    /// until the next pass clears it.
    /// </summary>
    private List<SDirectionalLight> _directionalLights;
    public List<SDirectionalLight> AllCurrentDirectionalLights { get { return _directionalLights; } }

    public DirectionalLightingService(int PassPriority, ISystemProvider systemProvider) : base("DirectionalLightingService", PassPriority, systemProvider)
    {
        _directionalLights = new List<SDirectionalLight>();
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        float DeltaRotation = (float)time.ElapsedGameTime.TotalSeconds;

        _directionalLights.Clear();
        List<DoubleComponent<CTransform, SDirectionalLight>.ComponentCollection> test = RegisteredComponents.RegisteredComponents;
        for (int i = 0; i < test.Count; i++)
        {
            _directionalLights.Add(test[i].ComponentB);
            // The light's configured direction is rotated by its transform's rotation to give its
            // world-space forward vector.
            test[i].ComponentB.WorldForward = Vector3.Transform(test[i].ComponentB.LightDirection, test[i].ComponentA.Rotation);
            // The transform then turns about Y by 30 degrees per second of game time, for example
            // about 0.5 degrees per frame at 60 fps. Because this happens after WorldForward is
            // set, WorldForward reflects the rotation from before this frame's turn.
            test[i].ComponentA.RotateAroundY(MathHelper.ToRadians(30) * DeltaRotation);
        }

        Engine.Graphics.SetDirectionalLights(_directionalLights);
    }
}

/// <summary>
/// Holds a graphics device together with a BasicEffect created for it. The constructor is internal,
/// so only code in this assembly can build one.
/// </summary>
public class Draw
{
    public GraphicsDevice GraphicsDevice;
    public BasicEffect BasicEffect;

    internal Draw(GraphicsDevice Graphics)
    {
        GraphicsDevice = Graphics;
        BasicEffect = new BasicEffect(Graphics);
    }
}

public class EntityAddRemoveService : BaseService
{
    public EntityAddRemoveService(int PassPriority, ISystemProvider systemProvider) : base("EntityAddRemoveService", PassPriority, systemProvider) { }

    /// <summary>
    /// The only work of this pass is Engine.Process. Its place in the frame relative to the other
    /// services is set by the PassPriority it was given.
    /// </summary>
    public override void Service(EngineInstance Engine, GameTime time)
    {
        Engine.Process();
    }
}

public class EntitySensorService : EntityBaseService<SingleComponent<CEntitySensor>>
{
    public EntitySensorService(int PassPriority, ISystemProvider systemProvider) : base("EntitySensorService", PassPriority, systemProvider) { }

    /// <summary>
    /// Each sensor is told it was added only after base registration has run. Handles that are null
    /// or no longer valid are skipped.
    /// </summary>
    public override void Register(EntityBase Entity)
    {
        base.Register(Entity);

        List<ObjectHandle> Sensors = Entity.GetComponentsOfBaseType(typeof(CEntitySensor));
        for (int i = 0; i < Sensors.Count; i++)
        {
            ObjectHandle? N = Sensors[i];
            if (N != null && N.ReferenceIsValid)
            {
                CEntitySensor? sensor = N.BaseRef as CEntitySensor;

                sensor.AddedToService();
            }
        }
    }

    public override void Remove(EntityBase Entity)
    {
        // This runs in the opposite order to Register: sensors are notified while they are still
        // registered, and only then removed.
        List<ObjectHandle> Sensors = Entity.GetComponentsOfBaseType(typeof(CEntitySensor));
        for (int i = 0; i < Sensors.Count; i++)
        {
            ObjectHandle? N = Sensors[i];
            if (N != null && N.ReferenceIsValid)
            {
                CEntitySensor? sensor = N.BaseRef as CEntitySensor;

                sensor.RemovedFromService();
            }
        }

        base.Remove(Entity);
    }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        List<SingleComponent<CEntitySensor>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
        for (int i = 0; i < collections.Count; i++)
        {
            CEntitySensor sensor = collections[i].ComponentA;

            // Every registered sensor is ticked once per pass with the current game time.
            sensor.ProcessSensor(time);
        }
    }
}

/// <summary>
/// Definition A gathers entities with both a transform and a rigid body. Definition B gathers force
/// accumulators, which can belong to different entities.
/// </summary>
public class ForceAccumulatorService : EntityBaseService<DoubleComponent<CTransform, CRigidBody>, SingleComponent<IForceAccumulator>>
{
    public ForceAccumulatorService(int PassPriority, ISystemProvider systemProvider) : base("ForceAccumulatorService", PassPriority, systemProvider) { }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        List<DoubleComponent<CTransform, CRigidBody>.ComponentCollection> collections = RegisteredComponentsA.RegisteredComponents;
        List<SingleComponent<IForceAccumulator>.ComponentCollection> accumulators = RegisteredComponentsB.RegisteredComponents;

        float deltaTime = (float)time.ElapsedGameTime.TotalSeconds;

        /* NOTE: Assuming it'll have fewer rigidbodies than particle systems, rigidbodies get the outer loop. */
        for (int x = 0; x < collections.Count; x++)
        {
            DoubleComponent<CTransform, CRigidBody>.ComponentCollection curRb = collections[x];
            for (int y = 0; y < accumulators.Count; y++)
            {
                // Every accumulator acts on every rigid body, so the work grows with the product
                // of the two counts. For example, 3 bodies and 4 accumulators give 12 calls per
                // frame, all with the same elapsed seconds.
                accumulators[y].ComponentA.ApplyForceToRigidBody(curRb.ComponentB, deltaTime);
            }
        }
    }
}

public class ModelRenderService : EntityBaseService<DoubleComponent<CTransform, IRenderable>>
{
    public ModelRenderService(int PassPriority, ISystemProvider systemProvider) : base("ModelRenderService", PassPriority, systemProvider) { }

    public override void Service(EngineInstance Engine, GameTime time)
    {
        base.Service(Engine, time);

        List<DoubleComponent<CTransform, IRenderable>.ComponentCollection> collections = RegisteredComponents.RegisteredComponents;
        for (int i = 0; i < collections.Count; i++)
        {
            DoubleComponent<CTransform, IRenderable>.ComponentCollection collection = collections[i];

            // Matrices are refreshed from the world transform before the draw commands are read,
            // so the commands queued below use this frame's state.
            collection.ComponentB.UpdateMatrices(collection.ComponentA.WorldTransformation, time);

            // The command count is read once into iC before the loop starts. Each command is given
            // the entity's position before it is queued with the graphics layer.
            for (int x = 0, iC = collection.ComponentB.NumberDrawCommands; x < iC; x++)
            {
                DrawCommandBase cmd = collection.ComponentB.DrawCommands[x];
                cmd.SetPosition(collection.ComponentA.Position);
                Engine.Graphics.AddDrawCommand(cmd);
            }
        }
    }
}
