/*
 * Base for actions that run once and then wait out a cooldown. Update's first call starts the
 * action through Start, which calls Action unless InCoolDown is set. Each later Update counts the
 * cooldown timer down and sets Finished once it drops below zero. Subclasses override Action, and
 * the base Action is what sets ActionFinished and loads the timer, so an override that neither
 * calls it nor sets ActionFinished never finishes. Restart clears the flags so the same instance
 * can run again.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public abstract class Actions
    {
        protected EntityBase EntityHandle { get; set; }
        protected ISystemProvider SystemProvider { get; set; }
        public bool Started = false;
        public bool Finished = false;
        protected bool ActionFinished = false;
        float CoolDownTimer = 0;
        float CoolDown { get; set; }
        /// <summary>
        /// Set by the base Action and cleared only by Restart; while it is true, Start skips
        /// Action.
        /// </summary>
        public bool InCoolDown = false;

        public Actions(EntityBase entityHandle, ISystemProvider systemProvider, float coolDown)
        {
            this.EntityHandle = entityHandle;
            this.SystemProvider = systemProvider;
            this.CoolDown = coolDown;
        }

        /// <summary>
        /// CoolDownTimer is not reset here, but the base Action overwrites it before Update next
        /// compares it.
        /// </summary>
        public virtual void Restart()
        {
            this.Started = false;
            this.Finished = false;
            this.ActionFinished = false;
            this.InCoolDown = false;
        }

        public virtual void Action(float deltaTime, Vector2 FacingDirection)
        {
            this.ActionFinished = true;
            // Update subtracts each later deltaTime from this sum until it runs out.
            CoolDownTimer = (deltaTime) + CoolDown;
            InCoolDown = true;

        }

        public virtual void Start(float deltaTime, Vector2 FacingDirection)
        {
            if (!InCoolDown)
            {
                Action(deltaTime, FacingDirection);
            }
        }

        /// <summary>
        /// The first call starts the action. Later calls mark Finished once the action has run and
        /// the elapsed time has used up the cooldown timer.
        /// </summary>
        public virtual void Update(float deltaTime , Vector2 FacingDirection)
        {
            if (!this.Started)
            {
                this.Started = true;
                Start(deltaTime , FacingDirection);
            }
            else
            {
                CoolDownTimer -= deltaTime;
                // With CoolDown 1 and a steady deltaTime of 0.016, the timer starts at 1.016 and
                // first drops below zero after 64 further calls.
                if (this.ActionFinished && CoolDownTimer < 0)
                {
                    this.Finished = true;
                }
            }
        }

    }
}
