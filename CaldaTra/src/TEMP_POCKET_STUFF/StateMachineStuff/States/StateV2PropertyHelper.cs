/*
 * Builds evaluator nodes, adds them to a state's execution graph, and binds them to the state's
 * property slots so the state can evaluate them at run time. WirePropertyInput binds a constant
 * value. WireDefaultAnimation creates a one-frame animation through the editor tool, records the
 * atlas of that frame, and binds a facing-direction selector to slot 0. Both methods need the
 * state's ExecutionGraph reference to be set, which the graph constructor of StateV2 does.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Serialization;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    public static class StateV2PropertyHelper
    {
        public static Eval_Constant<T> CreateEvalConstant<T>(T value)
        {
            return new Eval_Constant<T>(value);
        }

        // sets indexed eval node as child of the state's execution graph output
        public static void WirePropertyInput<T>(StateV2 state, T value, int index)
        {
            Eval_Constant<T> constant = CreateEvalConstant<T>(value);
            // The node goes into the graph before binding, so the slot refers to a node id that
            // already exists there.
            state.ExecutionGraph.ReferencedAsset.AddNodeTree(constant);
            try
            {
                // Binds output 0 of the constant node to the slot at the given index.
                state.Properties[index].AssignNode(StateMachineExecGraphReferenceLocation.CurrentState, constant.NodeId, 0);
            }
            catch (NullReferenceException exception)
            {
                // Only a NullReferenceException is wrapped with the index and state type; an index
                // past the end of Properties throws ArgumentOutOfRangeException, which passes
                // through unchanged.
                throw new Exception($"{index} is not a valid index for the properties of {state.GetType()}", exception);
            }
        }

        public static Eval_SpriteAnim_FacingDirection_Selector CreateDefaultAnimationNode(SpriteAnimation animation, ISystemProvider systemProvider)
		{
            // A null animation leaves this reference null, so both direction entries carry no
            // animation, and CompiledAnimatedScriptBaseStateV2 then starts nothing.
            SafeLoadAssetReference<SpriteAnimation> referencedAnim = null;
            if (animation != null)
            {
                referencedAnim = new SafeLoadAssetReference<SpriteAnimation>(animation, systemProvider);
            }

            // Node chain: the scripting context's entity, then its 2D transform extras component,
            // then that component broken into outputs; output 0 of the last node is the selector's
            // first input.
            Eval_Break_ScriptingContext_Entity breakScriptingContextEntity = new Eval_Break_ScriptingContext_Entity();
            Eval_Get_Comp_2DTransformExtras getTransformExtrasComponent = new Eval_Get_Comp_2DTransformExtras(breakScriptingContextEntity, 0);
            Eval_Break_2DTransformExtras breakDudeTransformExtrasComponent = new Eval_Break_2DTransformExtras(getTransformExtrasComponent, 0);

            // Keys are (1, 0) and (-1, 0); both entries use the same animation and differ only in
            // their second constructor flag.
            Eval_Constant<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>> evalEntityDirectionSelector = new Eval_Constant<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>(new Dictionary<Vector2, ScriptedSpriteAnimationToPlay>
            {
                {Vector2.UnitX, new ScriptedSpriteAnimationToPlay(referencedAnim, false, false, true, false)},
                {new Vector2(-1f, 0f), new ScriptedSpriteAnimationToPlay(referencedAnim, true, false, true, false)}
            });

            return new Eval_SpriteAnim_FacingDirection_Selector(breakDudeTransformExtrasComponent, 0, evalEntityDirectionSelector, 0);
        }

        public static void WireDefaultAnimation(StateV2 state, EntityBase entity, out SpriteAnimation animation, HashSet<SpriteAtlas> addedSpriteAtlases, SpriteAnimationTool animationTool, string animationName, ISystemProvider systemProvider)
		{
            IAssetCacheSystem cacheSystem = systemProvider.GetSystem<IAssetCacheSystem>();

			animation = animationTool.CreateAnimation(animationName);
            // Adds one frame with duration 0.2, so AnimationFrames[0] exists when the next line
            // reads it.
            animationTool.AddNewFrameToAnimation(animation.SerializedAssetId, 0.2f, false);
            // The HashSet ignores an atlas it already holds, so repeated calls using one atlas
            // keep a single entry.
            addedSpriteAtlases.Add(animation.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas);

            Eval_SpriteAnim_FacingDirection_Selector directionSelector = CreateDefaultAnimationNode(animation, systemProvider);

            state.ExecutionGraph.ReferencedAsset.AddNodeTree(directionSelector);
            // Slot 0 is where CompiledAnimatedScriptBaseStateV2 puts its Default Animation
            // wrapper.
            state.Properties[0].AssignNode(StateMachineExecGraphReferenceLocation.CurrentState, directionSelector.NodeId, 0);
        }

    }
}
