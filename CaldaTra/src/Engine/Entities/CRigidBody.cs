using Microsoft.Xna.Framework;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities
{
    /// <summary>
    /// Wrapper properties go through localData, a cached copy of the RigidBodyData property value
    /// that is kept in step by the PropertyChanged handler.
    /// </summary>
    public class CRigidBody : ComponentBase
    {
        // Deprecated Properties
        public const string Deprecated_PropertyNameMass = "RigidBodyMass";
        public const string Deprecated_PropertyNameInverseMass = "RigidBodyInverseMass";
        public const string Deprecated_PropertyNameVelocity = "RigidBodyVelocity";
        public const string Deprecated_PropertyNameAcceleration = "RigidBodyAcceleration";
        public const string Deprecated_PropertyNameSingleFrameVelocity = "RigidBodySingleFrameVelocity";
        public const string Deprecated_PropertyNameAccumulatedForce = "RigidBodyAccumulatedForce";
        public const string Deprecated_PropertyNameDragCoefficient = "RigidBodyDragCoefficient";


        public const string PropertyNameRigidBodyData = "CRigidBody_RigidBodyData";
        private PropertyMetadata<RigidBodyData> RigidBodyDataMetadata;
        private Property<RigidBodyData> RigidBodyDataProperty;
        public RigidBodyData RigidBodyData { get => RigidBodyDataProperty.Value; set => RigidBodyDataProperty.Value = value; }

        private RigidBodyData localData;

        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public float Mass { get => localData.Mass; set => localData.Mass = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public float InverseMass { get => localData.InverseMass; set => localData.InverseMass = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public Vector3 Velocity { get => localData.Velocity; set => localData.Velocity = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public Vector3 Acceleration {get => localData.Acceleration; set => localData.Acceleration = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public Vector3 SingleFrameVelocity { get => localData.SingleFrameVelocity; set => localData.SingleFrameVelocity = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public Vector3 AccumulatedForce { get => localData.AccumulatedForce; set => localData.AccumulatedForce = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public float DragCoefficient { get => localData.DragCoefficient; set => localData.DragCoefficient = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public bool FixedRotation { get => localData.FixedRotation; set => localData.FixedRotation = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public bool IsAwake { get => localData.IsAwake; set => localData.IsAwake = value; }
        /// <summary>
        /// Wrapper function accessing RigidBodyData
        /// </summary>
        public ForceCategories ForcesThatAffectThis { get => localData.ForcesThatAffectThis; set => localData.ForcesThatAffectThis = value; }

        public CRigidBody(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        /// <summary>
        /// Sets mass only; InverseMass is stored separately and is not worked out from it here.
        /// </summary>
        public CRigidBody(float mass, float drag, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.Mass = mass;
            this.DragCoefficient = drag;
        }

        /// <summary>
        /// Helper function that handles the logic to determine if a rigid body should care about a given force.
        /// </summary>
        /// <param name="sourceForceCategory">The category of the force source</param>
        /// <param name="multiplier">The multiplier to be set, this is filled out regardless of the return value of this function.</param>
        /// <returns>True if the rigid body cares, false otherwise.</returns>
        public bool TryGetForceCategoryMultiplier(ForceCategories sourceForceCategory, out float multiplier)
        {
            // First check if the body even cares about the types category
            if ((sourceForceCategory & this.localData.ForcesThatAffectThis) == 0)
            {
                multiplier = 0;
                return false;
            }

            // Check if we have a custom multiplier
            if (!this.localData.ForceCategoryScaling.TryGetValue(sourceForceCategory, out multiplier))
            {
                // With no entry for this category the multiplier defaults to 1, so the force is
                // unscaled.
                multiplier = 1f;
            }

            return true;
        }

        /// <summary>
        /// Sets the rigid bodies category scale for a given ForceCategory. 
        /// Useful for easily making certain effects affect this body differently.
        /// <para/>
        /// Example: ForceCategory.3 == 2x multiplication on every force involving that force category acting on this body.
        /// </summary>
        public void SetForceCategoryMultiplier(ForceCategories sourceForceCategory, float multiplier)
        {
            this.localData.ForceCategoryScaling[sourceForceCategory] = multiplier;
        }

        public void ClearForceCategoryMultiplier(ForceCategories toClear)
        {
            if(this.localData.ForceCategoryScaling.ContainsKey(toClear))
            {
                this.localData.ForceCategoryScaling.Remove(toClear);
            }
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            RigidBodyDataMetadata = this.CreateProperty<RigidBodyData>(PropertyNameRigidBodyData, "category", "description", true, string.Empty);
            RigidBodyDataProperty = this.GetProperty<RigidBodyData>(RigidBodyDataMetadata);
            // The handler is attached before the first value is set, so localData is filled
            // straight away and the wrappers never read an unset value.
            RigidBodyDataProperty.PropertyChanged += RigidBodyDataProperty_PropertyChanged;

            RigidBodyDataProperty.Value = new RigidBodyData();
        }

        private void RigidBodyDataProperty_PropertyChanged(object sender, PropertyChangedEventArgs<RigidBodyData> e)
        {
            this.localData = e.NewValue;
        }

        #region Updaters
        /// <summary>
        /// Collects the v0 per-field properties into one RigidBodyData. Fields that v0 did not have
        /// take whatever that constructor gives them.
        /// </summary>
        public static object CRigidBodyConvert_V0_V1(object v0Object, StraySerializationContext serializationContext)
        {
            CRigidBody newComponent = v0Object as CRigidBody;

            float mass = newComponent.GetProperty<float>(Deprecated_PropertyNameMass).Value;
            float inverseMass = newComponent.GetProperty<float>(Deprecated_PropertyNameInverseMass).Value;
            Vector3 velocity = newComponent.GetProperty<Vector3>(Deprecated_PropertyNameVelocity).Value;
            Vector3 acceleration = newComponent.GetProperty<Vector3>(Deprecated_PropertyNameAcceleration).Value;
            Vector3 singleFrameVelocity = newComponent.GetProperty<Vector3>(Deprecated_PropertyNameSingleFrameVelocity).Value;
            Vector3 accumulatedForce = newComponent.GetProperty<Vector3>(Deprecated_PropertyNameAccumulatedForce).Value;
            float drag = newComponent.GetProperty<float>(Deprecated_PropertyNameDragCoefficient).Value;

            newComponent.RigidBodyData = new RigidBodyData(mass, inverseMass, velocity, acceleration, singleFrameVelocity, accumulatedForce, drag);

            return newComponent;
        }
        #endregion
    }
}
