using ProtoBuf;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Container for a simple rigid body, has the values needed for a physics engine
    /// </summary>
    [ProtoContract()]
    public class RigidBodyData
    {
        /// <summary>
        /// mass and inverseMass are meant to be reciprocals. Mass and InverseMass keep them in
        /// step, but the Data_ accessors and the constructor set each field on its own.
        /// </summary>
        private float mass;
        [ProtoMember(1)]
        public float Data_Mass { get => mass; set => mass = value; }
        public float Mass
        {
            get => mass; set
            {
                mass = value;
                // Zero mass gives float.MaxValue as the inverse instead of infinity. Example: mass
                // 4 gives 0.25.
                inverseMass = (value == 0) ? float.MaxValue : (1 / value);
            }
        }

        private float inverseMass;
        [ProtoMember(2)]
        public float Data_InverseMass { get => inverseMass; set => inverseMass = value; }
        public float InverseMass
        {
            get => inverseMass; set
            {
                inverseMass = value;
                // A zero inverse gives a mass of float.MaxValue, which is treated as immovable.
                mass = (value == 0) ? float.MaxValue : 1 / value;
            }
        }
        [ProtoMember(3)]
        public SerializableVector3 Data_Velocity { get => new SerializableVector3(Velocity, null); set => Velocity = value.ReconstructSourceTyped(null); }
        public Vector3 Velocity { get; set; }
        [ProtoMember(4)]
        public SerializableVector3 Data_Acceleration { get => new SerializableVector3(Acceleration, null); set => Acceleration = value.ReconstructSourceTyped(null); }
        public Vector3 Acceleration { get; set; }
        [ProtoMember(5)]
        public SerializableVector3 Data_SingleFrameVelocity { get => new SerializableVector3(SingleFrameVelocity, null); set => SingleFrameVelocity = value.ReconstructSourceTyped(null); }
        public Vector3 SingleFrameVelocity { get; set; }
        [ProtoMember(6)]
        public SerializableVector3 Data_AccumulatedForce { get => new SerializableVector3(AccumulatedForce, null); set => AccumulatedForce = value.ReconstructSourceTyped(null); }
        public Vector3 AccumulatedForce { get; set; }
        /// <summary>
        /// Drag coefficient for simple physics - Linear damper (ball in mud) Usually Ns/m. Multiplied against velocity.
        /// </summary>
        [ProtoMember(7)]
        public float DragCoefficient { get; set; }

        #region Force Category Support

        /// <summary>
        /// Determines whether the the rotation of this body is fixed or not.
        /// </summary>
        [ProtoMember(8)]
        public bool FixedRotation { get; set; }
        /// <summary>
        /// Whether or not this body is awake
        /// </summary>
        public bool IsAwake { get; set; }
        /// <summary>
        /// The force categories that affect this body, using a restitution value derived from something else
        /// </summary>
        [ProtoMember(9)]
        public ForceCategories ForcesThatAffectThis { get; set; }
        /// <summary>
        /// Dictionary for scaling of the restitution value if there are multiples forces
        /// </summary>
        [ProtoMember(10)]
        public Dictionary<ForceCategories, float> ForceCategoryScaling { get; set; }
        #endregion
        /// <summary>
        /// Parameterless constructor used for serialization
        /// </summary>
        public RigidBodyData()
        {
            FixedRotation = true;
            IsAwake = true;
            ForcesThatAffectThis = ForceCategories.ForceCategory0;
            ForceCategoryScaling = new Dictionary<ForceCategories, float>();
        }
        /// <summary>
        /// Generic
        /// </summary>
        /// <param name="mass"></param>
        /// <param name="inverseMass"></param>
        /// <param name="velocity"></param>
        /// <param name="acceleration"></param>
        /// <param name="singleFrameVelocity"></param>
        /// <param name="accumulatedForce"></param>
        /// <param name="dragCoefficient"></param>
		public RigidBodyData(float mass, float inverseMass, Vector3 velocity, Vector3 acceleration, Vector3 singleFrameVelocity, Vector3 accumulatedForce, float dragCoefficient)
        {
            this.mass = mass;
            this.inverseMass = inverseMass;
            this.Velocity = velocity;
            this.Acceleration = acceleration;
            this.SingleFrameVelocity = singleFrameVelocity;
            this.AccumulatedForce = accumulatedForce;
            this.DragCoefficient = dragCoefficient;
            FixedRotation = true;
            IsAwake = true;
            ForceCategoryScaling = new Dictionary<ForceCategories, float>();
            ForcesThatAffectThis = ForceCategories.ForceCategory0;
        }
    }
}
