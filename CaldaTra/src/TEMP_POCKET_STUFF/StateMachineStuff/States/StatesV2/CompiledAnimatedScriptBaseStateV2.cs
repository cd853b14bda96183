/*
 * Adds a Default Animation property in slot 0 and plays it on the entity's sprite animator.
 * OnEnter starts it with restarting set to true before the Enter behaviors run. OnUpdate calls it
 * again on each update with restarting set to false. The animation comes from evaluating the node
 * bound to slot 0; if evaluation fails or the asset reference is empty, no StartAnimation call is
 * made.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.StateBehaviors;
using System.Collections.Generic;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2
{
    public class CompiledAnimatedScriptBaseStateV2 : CompiledScriptBaseStateV2
    {
        /// <summary>
        /// Holds Properties[0]; InitializeProperties sets it for new states, and the full
        /// constructor sets it from the loaded list.
        /// </summary>
        private EditableExecNodeOutputWrapper defaultAnimationWrapper;

        public CompiledAnimatedScriptBaseStateV2(ISystemProvider systemProvider) : base(systemProvider) { }

        public CompiledAnimatedScriptBaseStateV2(ExecutionGraph execGraph, ISystemProvider systemProvider) : base(execGraph, systemProvider) { }

        public CompiledAnimatedScriptBaseStateV2(uint stateId, SafeLoadAssetReference<ExecutionGraph> ExecutionGraph, List<EditableExecNodeOutputWrapper> properties, ISystemProvider systemProvider) : base(stateId, ExecutionGraph, properties, systemProvider) 
        {
            // InitializeProperties does not run on this path, so the loaded list must already have
            // the default animation at index 0.
            defaultAnimationWrapper = Properties[0];
        }

        #region Serialization
        protected override void InitializeProperties()
        {
            base.InitializeProperties();

            defaultAnimationWrapper = new EditableExecNodeOutputWrapper("Default Animation", typeof(ScriptedSpriteAnimationToPlay));
            Properties.Add(defaultAnimationWrapper);
        }
        #endregion

        #region State Methods
        private void PlayAnimation(bool restarting, StateGraphV2 stateGraph, RootScriptingContext context)
        {
            EntityBase Entity = context.Context<EntityScriptingContext>().Entity;

            // The entity is expected to have a CSpriteAnimator component.
            CSpriteAnimator spriteAnimatorComponent = Entity.GetComponent<CSpriteAnimator>().Ref;

            ScriptedSpriteAnimationToPlay thisStatesAnimation = null;

            if (defaultAnimationWrapper.TryGetNodeOutput<ScriptedSpriteAnimationToPlay>(stateGraph, this, context, out thisStatesAnimation))
            {
                // Both the handle and its loaded asset must be present; a null from
                // CreateDefaultAnimationNode stops here.
                if (thisStatesAnimation.AnimationToPlay != null && thisStatesAnimation.AnimationToPlay.ReferencedAsset != null)
                {
                    spriteAnimatorComponent.StartAnimation(thisStatesAnimation.AnimationToPlay.ReferencedAsset, restarting, thisStatesAnimation.Loop, thisStatesAnimation.HoldLastFrame, thisStatesAnimation.FlipX, thisStatesAnimation.FlipY);
                }
            }
        }

        public override void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            // The animation starts before base runs the Enter behaviors.
            PlayAnimation(true, stateGraph, context);
            base.OnEnter(stateGraph, context);
        }

        public override void OnUpdate(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            PlayAnimation(false, stateGraph, context);
            base.OnUpdate(stateGraph, context);
        }

        public override void OnExit(StateGraphV2 stateGraph, RootScriptingContext context)
        {
            base.OnExit(stateGraph, context);
        }
        #endregion
    }
}
