/*
 * Runs behaviors stored in the state machine scripting context, grouped as Enter, Update and Exit.
 * Subclasses register behaviors with AddBehavior, typically in OnEnter before calling base. Each
 * lifecycle method then runs its matching group after the base call. OnExit runs the Exit group
 * and then clears every group, so behaviors registered during one visit do not carry over into the
 * next.
 */
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Engine.Entities;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class CompiledScriptBaseStateV2 : StateV2
    {
        public CompiledScriptBaseStateV2(ISystemProvider systemProvider) : base(systemProvider) { }
        public CompiledScriptBaseStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider) : base(execGraph, systemProvider) { }
        public CompiledScriptBaseStateV2(uint stateId, SafeLoadAssetReference<ExecutionGraph> ExecutionGraph, List<EditableExecNodeOutputWrapper> properties, ISystemProvider systemProvider) : base(stateId, ExecutionGraph, properties, systemProvider) { }

        #region Serialization
        protected override void InitializeProperties()
        {
            base.InitializeProperties();
        }
        #endregion

        #region State Methods
        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            base.OnEnter(stateGraph, context);
            CheckBehavior(Behavior.Group.Enter, context);
        }

        public override void OnUpdate(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            base.OnUpdate(stateGraph, context);
            CheckBehavior(Behavior.Group.Update, context);
        }

        public override void OnExit(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            base.OnExit(stateGraph, context);
            CheckBehavior(Behavior.Group.Exit, context);
            // Clearing happens after the Exit group runs, so Exit behaviors still fire once.
            context.Context<StateMachineScriptingContext>().Behaviors.Clear();
        }
        #endregion

        /// <summary>
        /// Creates the group's list on first use; adding the same behavior twice stores it twice
        /// and runs it twice.
        /// </summary>
        public void AddBehavior(Behavior.Group BehaviorGroup, Behavior behaviorToAdd, RootScriptingContext context)
        {
            Dictionary<Behavior.Group, List<Behavior>> Behaviors = context.Context<StateMachineScriptingContext>().Behaviors;

            if (!Behaviors.ContainsKey(BehaviorGroup))
            {
                Behaviors.Add(BehaviorGroup, new List<Behavior>() { behaviorToAdd });
            }
            else
            {
                Behaviors[BehaviorGroup].Add(behaviorToAdd);
            }
        }

        protected void CheckBehavior(Behavior.Group BehaviorGroup, RootScriptingContext context)
        {
            Dictionary<Behavior.Group, List<Behavior>> Behaviors = context.Context<StateMachineScriptingContext>().Behaviors;

            EntityBase Entity = context.Context<EntityScriptingContext>().Entity;

            IInputSystem inputSystem = context.SystemProvider.GetSystem<IInputSystem>();

            // The facing direction stays (0, 0) when the entity has no valid transform extras
            // component.
            var facingDirection = Vector2.Zero;
            var transformExtrasComponent = Entity.GetComponent<C2DTransformExtras>();
            if (transformExtrasComponent != null && transformExtrasComponent.ReferenceIsValid)
            {
                facingDirection = transformExtrasComponent.Ref.FacingDirection;
            }

            // The same duration and facing value are passed to every behavior in the group.
            float thisStateDuration = context.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds;
            
            if (Behaviors.ContainsKey(BehaviorGroup))
            {
                // Behaviors run in insertion order; CurrentBehavior is set after each call, so
                // when the loop ends it refers to the last behavior that ran.
                for (int i = 0; i < Behaviors[BehaviorGroup].Count; i++)
                {
                    Behaviors[BehaviorGroup][i].DoBehavior(Entity, thisStateDuration, facingDirection, null);
                    context.Context<StateMachineScriptingContext>().CurrentBehavior = Behaviors[BehaviorGroup][i];
                }
            }
        }
    }
}
