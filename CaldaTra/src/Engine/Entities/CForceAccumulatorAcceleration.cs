/*
 * Adds a constant acceleration to a rigid body by turning it into a force (mass times
 * acceleration, scaled by the body's multiplier for this component's force category) and adding
 * that to the body's accumulated force. The three settings are stored in the component property
 * system. Their backing Property fields are only assigned in InitializeProperties, so the
 * accessors dereference null until it has run.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Entities
{
    public class CForceAccumulatorAcceleration : ComponentBase, IForceAccumulator
    {
        public const string PropertyNameDesiredAcceleration = "ForceAccumulatorDesiredAcceleration";
        private PropertyMetadata<Vector3> DesiredAccelerationMetadata;
        private Property<Vector3> DesiredAccelerationProperty;
        public Vector3 DesiredAcceleration { get => DesiredAccelerationProperty.Value; set => DesiredAccelerationProperty.Value = value; }


       

        public const string PropertyNameAffectsSleeping = "CForceAccumulatorAcceleration_AffectsSleeping";
        private PropertyMetadata<bool> AffectsSleepingMetadata;
        private Property<bool> AffectsSleepingProperty;
        public bool AffectsSleeping { get => AffectsSleepingProperty.Value; set => AffectsSleepingProperty.Value = value; }
        

        public const string PropertyNameForceCategory = "CForceAccumulatorAcceleration_ForceCategory";
        private PropertyMetadata<ForceCategories> ForceCategoryMetadata;
        private Property<ForceCategories> ForceCategoryProperty;
        public ForceCategories ForceCategory { get => ForceCategoryProperty.Value; set => ForceCategoryProperty.Value = value; }
        

        public CForceAccumulatorAcceleration(ISystemProvider systemProvider) : base(systemProvider)
        {}

        public CForceAccumulatorAcceleration(Vector3 accelerationVector, bool affectsSleeping, ForceCategories affectedCategories, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.DesiredAcceleration = accelerationVector;
            this.AffectsSleeping = affectsSleeping;
            this.ForceCategory = affectedCategories;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // The default is zero acceleration, so a component that is never given a value adds no
            // force.
            this.DesiredAccelerationMetadata = this.CreateProperty<Vector3>(PropertyNameDesiredAcceleration, "category", "description", true, string.Empty, Vector3.Zero);
            this.DesiredAccelerationProperty = this.GetProperty<Vector3>(DesiredAccelerationMetadata);

            // Defaults to false, so sleeping bodies are skipped unless this is switched on.
            this.AffectsSleepingMetadata = this.CreateProperty<bool>(PropertyNameAffectsSleeping, "category", "description", true, false);
            this.AffectsSleepingProperty = this.GetProperty<bool>(AffectsSleepingMetadata);

            this.ForceCategoryMetadata = this.CreateProperty<ForceCategories>(PropertyNameForceCategory, "category", "description", true, ForceCategories.ForceCategory0);
            this.ForceCategoryProperty = this.GetProperty<ForceCategories>(ForceCategoryMetadata);
        }

        #region IForceAccumulator Implementation
        /// <summary>
        /// Adds to AccumulatedForce rather than replacing it, so forces from several accumulators
        /// stack on the same body.
        /// </summary>
        public void ApplyForceToRigidBody(CRigidBody rigidBody, float deltaTime)
        {
            // Bodies with zero or negative inverse mass are treated as immovable and get no force.
            if (rigidBody.InverseMass <= 0f)
                return;

            // A body that is not awake is left alone unless AffectsSleeping is true.
            if (!this.AffectsSleeping && !rigidBody.IsAwake)
                return;


            float multiplier = 0f;
            // Nothing is added when the body's ForcesThatAffectThis shares no flag with
            // ForceCategory. Otherwise the multiplier is the body's custom scale for that
            // category, or 1 if none is set.
            if (rigidBody.TryGetForceCategoryMultiplier(this.ForceCategory, out multiplier))
            {
                // Force is acceleration times mass times multiplier. For example, acceleration
                // (0,-9.8,0), mass 2 and multiplier 1 add (0,-19.6,0).
                rigidBody.AccumulatedForce += (this.DesiredAcceleration * rigidBody.Mass * multiplier);
            }
        }
        #endregion
    }
}
