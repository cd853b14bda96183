/*
 * Builder methods that create a state of a given type with a fresh execution graph. Each wires a
 * new default animation into property slot 0 and its constant parameters into the following slots,
 * then adds the state to the state graph and returns it through the out parameter. The slot
 * numbers passed to WirePropertyInput must match the order in which the state's
 * InitializeProperties adds its wrappers. A mismatch binds a value to the wrong property, or
 * throws if the index is past the end.
 */
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ExecutionGraphs.Evaluators;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    public static class StateV2GraphBuilder
    {
        #region Base States
        public static void AddIdleStateV2(EntityBase entity, StateGraphV2 graph, out SpriteAnimation defaultAnimation, string animName, HashSet<SpriteAtlas> addedSpriteAtlases, SpriteAnimationTool animationTool, SpriteAtlasTool atlasTool, ISystemProvider systemProvider, out IdleStateV2 state)
        {
            // Idle has no parameters beyond its default animation, so only slot 0 is wired.
            IdleStateV2 newState = new IdleStateV2(new ExecutionGraph(systemProvider), systemProvider);
            StateV2PropertyHelper.WireDefaultAnimation(newState, entity, out defaultAnimation, addedSpriteAtlases, animationTool, animName, systemProvider);
            graph.AddState(newState);

            state = newState;
        }

        public static void AddMoveInDirectionStateV2(EntityBase entity, StateGraphV2 graph, out SpriteAnimation defaultAnimation, string animName, SpriteAnimationTool animTool, HashSet<SpriteAtlas> addedSpriteAtlases, float speed, float acceleration, Vector2 direction, ISystemProvider systemProvider, out MoveInDirectionStateV2 state)
        {
            // Asset saving stays paused while the animation is created and the properties are
            // wired, and it resumes only after the entity's animations are marked as not modified.
            animTool.PauseAssetSaving();

            MoveInDirectionStateV2 newState = new MoveInDirectionStateV2(new ExecutionGraph(systemProvider), systemProvider);
            StateV2PropertyHelper.WireDefaultAnimation(newState, entity, out defaultAnimation, addedSpriteAtlases, animTool, animName, systemProvider);
            // Speed, acceleration and direction go to slots 1, 2 and 3 in that order.
            StateV2PropertyHelper.WirePropertyInput<float>(newState, speed, 1);
            StateV2PropertyHelper.WirePropertyInput<float>(newState, acceleration, 2);
            StateV2PropertyHelper.WirePropertyInput<Vector2>(newState, direction, 3);
            graph.AddState(newState);

            state = newState;

            animTool.SetAnimationsForEntityAreModified(false);
            animTool.UnPauseAssetSaving(true);
        }

        public static void AddJumpStateV2(EntityBase entity, StateGraphV2 graph, out SpriteAnimation defaultAnimation, string animName, SpriteAnimationTool animTool, HashSet<SpriteAtlas> addedSpriteAtlases, float height, float boost, float fallspeed, ISystemProvider systemProvider, out JumpStateV2 state)
        {
            JumpStateV2 newState = new JumpStateV2(new ExecutionGraph(systemProvider), systemProvider);
            StateV2PropertyHelper.WireDefaultAnimation(newState, entity, out defaultAnimation, addedSpriteAtlases, animTool, animName, systemProvider);
            // Height, boost and fall speed go to slots 1, 2 and 3, matching the Jump Height, Jump
            // Movement Booster and Jump Fall Speed wrappers that JumpStateV2 adds after Default
            // Animation.
            StateV2PropertyHelper.WirePropertyInput<float>(newState, height, 1);
            StateV2PropertyHelper.WirePropertyInput<float>(newState, boost, 2);
            StateV2PropertyHelper.WirePropertyInput<float>(newState, fallspeed, 3);
            graph.AddState(newState);

            state = newState;
        }

		public static void AddSpawnStateV2(EntityBase entity, StateGraphV2 graph, out SpriteAnimation defaultAnimation, string animName, HashSet<SpriteAtlas> addedSpriteAtlases, SpriteAnimationTool animationTool, SpriteAtlasTool atlasTool, ObjectHandle<PrefabWrapper> spawnObject, Vector2 position, ISystemProvider systemProvider, out SpawnStateV2 state)
		{
			var newState = new SpawnStateV2(new ExecutionGraph(systemProvider), systemProvider);
			StateV2PropertyHelper.WireDefaultAnimation(newState, entity, out defaultAnimation, addedSpriteAtlases, animationTool, animName, systemProvider);
            // The prefab handle goes to slot 1 and the spawn position to slot 2.
            StateV2PropertyHelper.WirePropertyInput<ObjectHandle<PrefabWrapper>>(newState, spawnObject, 1);
            StateV2PropertyHelper.WirePropertyInput<Vector2>(newState, position, 2);
			graph.AddState(newState);

            state = newState;
		}
        #endregion
    }
}
