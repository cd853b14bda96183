/*
 * Tracks an entity's hit points. The starting value is held in an engine property, while the
 * current value lives only on the instance. Damage lowers the current value, and Revive or each
 * level start sets it back to the starting value.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    public class CHealth : CScriptable, IGameStateMessageHandler
    {
        public const string PropertyNameStartingHealth = "CHealth_StartingHealth";

        private PropertyMetadata<int> StartingHealthMetadata;
        private Property<int> StartingHealthProperty;
        public int StartingHealth { get { return StartingHealthProperty.Value; } set { StartingHealthProperty.Value = value; } }
        /// <summary>
        /// The single-argument constructor never sets this, so it keeps its default of zero and
        /// IsDead reads true until LevelStart or Revive runs.
        /// </summary>
        public int CurrentHealth { get; private set; }
        public bool IsDead { get { return CurrentHealth <= 0; } }
        /// <summary>
        /// Example: 25 of 100 gives 0.25. Health driven below zero gives a negative fraction.
        /// </summary>
        public float PercentOfStartingHealth { get { return (float)CurrentHealth / (float)StartingHealth; } }
        public CHealth(ISystemProvider systemProvider) : base(systemProvider)
        {
        }

        public CHealth(int startingHealth, ISystemProvider systemProvider) : base(systemProvider)
        {
            CurrentHealth = startingHealth;
            StartingHealth = startingHealth;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            StartingHealthMetadata = CreateProperty<int>(PropertyNameStartingHealth, "category", "description", true, 0);
            StartingHealthProperty = GetProperty<int>(StartingHealthMetadata, false);
        }

        public void Damage(int damageAmount)
        {
            // No clamping is done, so health can drop below zero; IsDead counts any value at or
            // under zero as dead.
            CurrentHealth -= damageAmount;
        }

        public void Revive()
        {
            // Revive and LevelStart both refill to the current StartingHealth, so a changed
            // starting value takes effect on the next refill.
            CurrentHealth = StartingHealth;
        }

        public void LevelStart()
        {
            CurrentHealth = StartingHealth;
        }

        public void LevelEnd()
        {
        }
    }
}
