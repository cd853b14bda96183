/*
 * Lets an entity component report which entities a collider is touching, through a swappable
 * sensor implementation held in a property. CEntitySensor forwards AddedToService,
 * RemovedFromService and ProcessSensor to that implementation. SensorColliderImplementation
 * subscribes to a collider's EntityCollisionEvent in Setup and records one SensorResult per
 * collision into a current set. On each ProcessSensor it swaps that set into view as EntitiesFound
 * and empties the other. Its collider handle travels through the atom methods rather than proto
 * members.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Properties;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Physics;
using System.Linq;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Engine.Entities.Sensors
{
    public class CEntitySensor : ComponentBase
    {
        #region Properties

        public const string PropertyNameSensorImplementation = "CEntitySensor_SensorImplementation";

        /// <summary>
        /// Backed by the property created in InitializeProperties, so it must not be read or set
        /// before that method has run.
        /// </summary>
        public IEntitySensorImplementation SensorImplementation
        {
            get
            {
                return SensorImplementationProperty.Value;
            }

            set
            {
                SensorImplementationProperty.Value = value;
            }
        }

        /// <summary>
        /// Returns the implementation's own collection object, not a copy; with no implementation
        /// set this throws NullReferenceException.
        /// </summary>
        public ICollection<SensorResult> EntitiesSensed
        {
            get
            {
                return SensorImplementation.EntitiesFound;
            }
        }

        #endregion

        private PropertyMetadata<IEntitySensorImplementation> SensorImplementationMetadata;
        private Property<IEntitySensorImplementation> SensorImplementationProperty;

        #region Construction

        public CEntitySensor(ISystemProvider systemProvider) : base(systemProvider)
        {
            
        }

        /// <summary>
        /// Pair with RemovedFromService: each Setup call subscribes a handler, and only TearDown
        /// removes it.
        /// </summary>
        public void AddedToService()
        {
            SensorImplementation.Setup(systemProvider);
        }

        public void RemovedFromService()
        {
            SensorImplementation.TearDown(systemProvider);
        }

        public void ProcessSensor(GameTime gameTime)
        {
            SensorImplementation.ProcessSensor(gameTime);
        }

        /// <summary>
        /// Calls the base first, then creates the metadata under the constant name and stores the
        /// returned Property so the SensorImplementation accessor uses it directly.
        /// </summary>
        public override void InitializeProperties()
        {
            base.InitializeProperties();

            SensorImplementationMetadata = CreateProperty<IEntitySensorImplementation>(PropertyNameSensorImplementation, "category", "description", true, null);
            SensorImplementationProperty = GetProperty(SensorImplementationMetadata, false);
        }

        #endregion
    }

    [ProtoContract]
    public class SensorColliderImplementation : IEntitySensorImplementation, ISerializableAtom
    {
        /// <summary>
        /// Set before Setup runs, either directly or through ReconstructFromAtoms; a null or
        /// invalid handle makes Setup and TearDown log and return without touching any collider.
        /// </summary>
        public ObjectHandle ColliderToListenTo { get; set; }

        /// <summary>
        /// Collision events fill curLoopEntitiesFound, while lastLoopEntitiesFound is what
        /// EntitiesFound exposes until the next ProcessSensor.
        /// </summary>
        HashSet<SensorResult> lastLoopEntitiesFound;
        HashSet<SensorResult> curLoopEntitiesFound;

        public ICollection<SensorResult> EntitiesFound => lastLoopEntitiesFound;

        public SensorColliderImplementation()
        {
            lastLoopEntitiesFound = new HashSet<SensorResult>();
            curLoopEntitiesFound = new HashSet<SensorResult>();
        }

        public void Setup(ISystemProvider systemProvider)
        {
            var logger = systemProvider.GetSystem<ILogSystem>();
            
            //Let's check to make sure everything's linked up properly.
            if(ColliderToListenTo == null || !ColliderToListenTo.ReferenceIsValid)
            {
                logger.LogCritical("WOOPSIES CANT FIND THE COLLIDER TO REGISTER TO");
                return;
            }

            // Casting through object moves the type check to run time, where a referenced object
            // that is not an IComponentCollider throws InvalidCastException.
            var col = (IComponentCollider)(object)ColliderToListenTo.BaseRef;
            col.EntityCollisionEvent += Col_EntityCollisionEvent;
        }

        public void TearDown(ISystemProvider systemProvider)
        {
            var logger = systemProvider.GetSystem<ILogSystem>();

            //Let's check to make sure everything's linked up properly.
            if (ColliderToListenTo == null || !ColliderToListenTo.ReferenceIsValid)
            {
                logger.LogCritical("WOOPSIES CANT FIND THE COLLIDER TO UNREGISTER FROM");
                return;
            }

            var col = (IComponentCollider)(object)ColliderToListenTo.BaseRef;
            col.EntityCollisionEvent -= Col_EntityCollisionEvent;
        }

        /// <summary>
        /// Collider A is taken as the sensor side and B as the sensed side. With A at (0,0,0) and B
        /// at (3,4,12), DirectionToSensed is (0.6, 0.8), since Z is dropped before normalizing,
        /// while Distance keeps the 3D length 13. SensorDirection is the contact normal's X and Y,
        /// not renormalized.
        /// </summary>
        private void Col_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            //collider b is what we are sensing
            var bCollider = e.ContactInformation.PrimB.ComponentCollider;

            //Need to normalize these vectors.
            Vector3 dirTo = e.ContactInformation.PrimB.Position - e.ContactInformation.PrimA.Position;

            Vector2 dirTo2D = new Vector2(dirTo.X, dirTo.Y);
            dirTo2D.Normalize();

            // The HashSet keeps one entry per distinct result, compared through
            // SensorResult.Equals.
            curLoopEntitiesFound.Add(new SensorResult()
            {
                ColliderFound = bCollider,
                EntityFound = e.CollidedEntity,
                Distance = (e.ContactInformation.PrimB.Position - e.ContactInformation.PrimA.Position).Length(),
                DirectionToSensed = dirTo2D,
                SensorDirection = new Vector2(e.ContactInformation.ContactNormal.X, e.ContactInformation.ContactNormal.Y)
            });
        }

        /// <summary>
        /// After the swap, EntitiesFound shows the collisions gathered since the previous call. A
        /// caller holding the collection from an earlier call sees that object emptied here and
        /// refilled by later collisions, so results must be read before the next call rather than
        /// kept.
        /// </summary>
        public void ProcessSensor(GameTime time)
        {
            //We need to perform the following:
            //1. Swap the hash sets. These are used to track what the sensor is picking up.

            //Swap
            var temp = curLoopEntitiesFound;
            curLoopEntitiesFound = lastLoopEntitiesFound;
            lastLoopEntitiesFound = temp;

            //At this point curLoop is at the state from a last frame, so reset it.
            curLoopEntitiesFound.Clear();
        }

        /// <summary>
        /// Writes exactly one atom; ReconstructFromAtoms reads one back and reports one child, so
        /// the two must change together.
        /// </summary>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(ColliderToListenTo);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 1;
            // Reads the value one position after currentIndex, where the handle written by
            // RetrieveSerializableAtoms is expected; currentIndex itself is not advanced here.
            ColliderToListenTo = (ObjectHandle)thisNode.ValueAtOffset(currentIndex + 1);
        }
    }

    public struct SensorResult : IEquatable<SensorResult>
    {
        public IComponentCollider ColliderFound { get; set; }
        public EntityBase EntityFound { get; set; }
        public Vector2 DirectionToSensed { get; set; }
        public float Distance { get; set; }
        public Vector2 SensorDirection { get; set; }

        /// <summary>
        /// A default SensorResult has both references null and so is invalid.
        /// </summary>
        public bool IsValid()
        {
            return ColliderFound != null && EntityFound != null;
        }

        /// <summary>
        /// Collider and entity compare by reference, since the object casts bypass any == overload.
        /// Floats and vectors compare by exact value, so two hits that differ only by rounding
        /// count as distinct.
        /// </summary>
        public bool Equals(SensorResult other)
        {
            return
                ((object)ColliderFound == (object)other.ColliderFound) &&
                ((object)EntityFound == (object)other.EntityFound) &&
                DirectionToSensed == other.DirectionToSensed &&
                Distance == other.Distance &&
                SensorDirection == other.SensorDirection;
        }
    }
}
