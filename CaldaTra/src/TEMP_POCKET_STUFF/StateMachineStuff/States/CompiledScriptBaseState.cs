/*
 * Base for states driven by scripted content. On entry it starts the animation given by its
 * Default Animation evaluator and calls it again on each update. On entry, update and exit it also
 * runs the behaviors queued for that phase. The behaviors are stored in the machine's
 * StateMachineScriptingContext rather than in the state, so they belong to the running machine and
 * are cleared when the state exits.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    public class CompiledScriptBaseState : State
    {
        private EditableEvaluatorWrapper defaultAnimationWrapper;
        public IEvaluator<ScriptedSpriteAnimationToPlay> DefaultAnimation
        {
            get => (IEvaluator<ScriptedSpriteAnimationToPlay>)defaultAnimationWrapper.Evaluator;
            set => defaultAnimationWrapper.Evaluator = value;
        }

        public CompiledScriptBaseState() : base()
        {

        }

        /// <summary>
        /// This path skips InitializeProperties, so the given list must have the default animation
        /// wrapper at index 0; an empty list throws ArgumentOutOfRangeException.
        /// </summary>
        public CompiledScriptBaseState(uint stateId, List<EditableEvaluatorWrapper> properties) : base(stateId, properties)
        {
            defaultAnimationWrapper = Properties[0];
        }

        protected override void InitializeProperties()
        {
            // The base call first resets Properties to an empty list, which puts the default
            // animation wrapper at index 0, where the other constructor expects it.
            base.InitializeProperties();

            // The default plays nothing: its animation is null, so PlayAnimation starts nothing
            // until the evaluator is replaced.
            defaultAnimationWrapper = new(
                    "Default Animation"
                    , typeof(ScriptedSpriteAnimationToPlay)
                    , new ConstantEvaluator<ScriptedSpriteAnimationToPlay>(
                        new ScriptedSpriteAnimationToPlay(null))
                );

            Properties.Add(defaultAnimationWrapper);
        }

        private void PlayAnimation(bool restarting, RootScriptingContext context)
        {
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            var animator = entity.GetComponent<CSpriteAnimator>().Ref;
            ScriptedSpriteAnimationToPlay animToPlay = DefaultAnimation.Evaluate(context);
            // Nothing starts when no animation is set or its asset is not loaded.
            if (animToPlay.AnimationToPlay != null && animToPlay.AnimationToPlay.ReferencedAsset != null)
            {
                // restarting is true from OnEnter and false from every OnUpdate; the flag is
                // passed on to StartAnimation.
                animator.StartAnimation(animToPlay.AnimationToPlay.ReferencedAsset, restarting, animToPlay.Loop, animToPlay.HoldLastFrame, animToPlay.FlipX, animToPlay.FlipY);
            }
        }

        public override void OnEnter(RootScriptingContext context)
        {
            base.OnEnter(context);
            PlayAnimation(true, context);

            CheckBehavior(Behavior.Group.Enter, context);
        }

        public override void OnUpdate(RootScriptingContext context)
        {
            base.OnUpdate(context);
            PlayAnimation(false, context);

            CheckBehavior(Behavior.Group.Update, context);
        }

        public override void OnExit(RootScriptingContext context)
        {
            base.OnExit(context);

            // Exit behaviors run before the clear, so they still see this state's queue, and
            // nothing queued here carries into the next state.
            CheckBehavior(Behavior.Group.Exit, context);
            context.Context<StateMachineScriptingContext>().Behaviors.Clear();
        }

        public void AddBehavior(Behavior.Group BehaviorGroup, Behavior behaviorToAdd, RootScriptingContext context)
        {
            Dictionary<Behavior.Group, List<Behavior>> behaviorsToDo = context.Context<StateMachineScriptingContext>().Behaviors;
            // Creates the group's list on first use; behaviors later run in the order they were
            // added.
            if (!behaviorsToDo.ContainsKey(BehaviorGroup))
            {
                behaviorsToDo.Add(BehaviorGroup, new List<Behavior>() { behaviorToAdd });
            }
            else
            {
                behaviorsToDo[BehaviorGroup].Add(behaviorToAdd);
            }
        }

        protected void CheckBehavior(Behavior.Group BehaviorGroup, RootScriptingContext context)
        {
            Dictionary<Behavior.Group, List<Behavior>> behaviorsToDo = context.Context<StateMachineScriptingContext>().Behaviors;
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            IInputSystem input = context.SystemProvider.GetSystem<IInputSystem>();

            Microsoft.Xna.Framework.Vector2 directionFacingHack = Microsoft.Xna.Framework.Vector2.Zero;
            // use the 2d system to turn this into a normal vector...or, just always use 2d ...since this is doing
            // all the 2d behaviors right now anyway
            var xform = entity.GetComponent<C2DTransformExtras>();
            // Without a valid C2DTransformExtras, the behaviors get a zero facing vector.
            if(xform != null && xform.ReferenceIsValid)
            {
                directionFacingHack = xform.Ref.FacingDirection;
            }
            

            // stores it there just in case behavior needs to pull the value from that context rather than knowing
            float stateActiveTime = context.Context<StateMachineScriptingContext>().CurrentStateDurationInSeconds;

            // A group with no queued behaviors does nothing.
            if (behaviorsToDo.ContainsKey(BehaviorGroup))
            {
                for (int i = 0; i < behaviorsToDo[BehaviorGroup].Count; i++)
                {
                    behaviorsToDo[BehaviorGroup][i].DoBehavior(entity, stateActiveTime, directionFacingHack, null);
                    // CurrentBehavior is set after each behavior runs, so after the loop it holds
                    // the last one run.
                    context.Context<StateMachineScriptingContext>().CurrentBehavior = behaviorsToDo[BehaviorGroup][i];
                }
            }
        }
    }
}
