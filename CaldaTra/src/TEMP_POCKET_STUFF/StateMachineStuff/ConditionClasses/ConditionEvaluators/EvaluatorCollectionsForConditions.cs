/*
 * Builds boolean conditions for state machine transitions by nesting scripting evaluators into a
 * tree. Each factory method wraps a value source in a numeric or boolean comparison against a
 * constant. Except for the state-duration check, every tree starts from
 * Eval_Entity_Get_StateContext and reaches one component of that entity: a rigid body, transform,
 * health or entity sensor. The methods keep no state, and each call builds a new tree.
 */
using System;
using System.Linq;
using CaldaTra.Scripting;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.Evaluators.ComponentEvaluators;
using CaldaTra.Scripting.Evaluators.CollectionEvaluators;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Scripting.Evaluators.CompositeComplexEvaluators;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.ConditionEvaluators
{
    public static class EvaluatorCollectionsForConditions
    {
        /// <summary>
        /// Compares the current state's elapsed seconds against toCheck using op; for example, with
        /// GreaterThan and 2, a state running for 2.5 seconds passes.
        /// </summary>
        public static IEvaluator<bool> CreateStateDurationEvaluator(float toCheck, NumericComparisonOperation op)
        {
            //get the state duration from the StateMachineScriptingContext
            NumericComparisonEvaluator nCE = new NumericComparisonEvaluator(
                new ScriptingContextValueEvaluator<float>(new ConstantEvaluator<System.Type>(typeof(StateMachineScriptingContext)), new ConstantEvaluator<string>("CurrentStateDurationInSeconds")),
                new ConstantEvaluator<NumericComparisonOperation>(op),
                new ConstantEvaluator<float>(toCheck));

            return nCE;
        }

        /// <summary>
        /// The axis argument picks which velocity component is read. The absolute value is taken
        /// first, so direction is ignored: a velocity of -3 along the axis is compared as 3.
        /// </summary>
        public static IEvaluator<bool> CreateStateSpeedXEvaluator(float toCheck, NumericComparisonOperation op, Vector3Axis axis)
        {
            //compare the absolute velocity along the given axis
            NumericComparisonEvaluator nCE = new NumericComparisonEvaluator(
                new Eval_Op_Float_Single(new ConstantEvaluator<FloatOperationsSingle>(FloatOperationsSingle.Absolute),
                new Vector3AxisEvaluator(new Eval_Comp_CRigidBody_Velocity(new Eval_Comp_Get_CRigidBody(new Eval_Entity_Get_StateContext())), new ConstantEvaluator<Vector3Axis>(axis))),
                new ConstantEvaluator<NumericComparisonOperation>(op),
                new ConstantEvaluator<float>(toCheck));

            return nCE;
        }

        /// <summary>
        /// The operator is fixed at GreaterThan, so only the threshold can be chosen.
        /// </summary>
        public static IEvaluator<bool> CreateStateTraveledDistanceEvaluator(float toCheck)
        {
            //compare the distance from the state's initial position to the current position
            NumericComparisonEvaluator nCE = new NumericComparisonEvaluator(
                new Eval_Op_Vector3_Float(new ScriptingContextValueEvaluator<Microsoft.Xna.Framework.Vector3>(new ConstantEvaluator<System.Type>(typeof(StateMachineScriptingContext)), new ConstantEvaluator<string>("StateInitialPosition")),
                new ConstantEvaluator<Vector3Operations>(Vector3Operations.Distance),
                new Eval_Comp_CTransform_Position(new Eval_Comp_Get_CTransform(new Eval_Entity_Get_StateContext()))),
                new ConstantEvaluator<NumericComparisonOperation>(NumericComparisonOperation.GreaterThan),
                new ConstantEvaluator<float>(toCheck));

            return nCE;
        }

        /// <summary>
        /// True when the entity's health component reports it is dead.
        /// </summary>
        public static IEvaluator<bool> CreateStateIsEntityDeadEvaluator()
        {
            //are we dead?
            BoolComparisonEvaluator bCE = new BoolComparisonEvaluator(
                new Eval_Comp_CHealth_IsDead(
                    new Eval_Comp_Get_CHealth(
                        new Eval_Entity_Get_StateContext()
                    )
                ),
                new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                new ConstantEvaluator<bool>(true)
            );

            return bCE;
        }

        /// <summary>
        /// True when the entity sensor's sensed collection is empty.
        /// </summary>
        public static IEvaluator<bool> CreateStateNoCollisionEvaluator()
        {
            //is the collection empty?
            BoolComparisonEvaluator bCE = new BoolComparisonEvaluator(
                new Eval_Collection_IsEmpty<SensorResult>(
                    new Eval_Comp_CEntitySensor_EntitiesSensed(
                        new Eval_Comp_Get_CEntitySensor(
                            new Eval_Entity_Get_StateContext()
                        )
                    )
                ),
                new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                new ConstantEvaluator<bool>(true)
            );

            return bCE;
        }

        /// <summary>
        /// Builds the same tree as CreateStateNoCollisionEvaluator but compares the emptiness
        /// result to false, so it is true when at least one entity is sensed.
        /// </summary>
        public static IEvaluator<bool> CreateStateAnyCollisionEvaluator()
        {
            //is the collection not empty?
            BoolComparisonEvaluator bCE = new BoolComparisonEvaluator(
                new Eval_Collection_IsEmpty<SensorResult>(
                    new Eval_Comp_CEntitySensor_EntitiesSensed(
                        new Eval_Comp_Get_CEntitySensor(
                            new Eval_Entity_Get_StateContext()
                        )
                    )
                ),
                new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                new ConstantEvaluator<bool>(false)
            );

            return bCE;
        }

        /// <summary>
        /// The tag lists are themselves evaluators and are passed unchanged to the filter. The
        /// condition is true when any sensed result survives filtering by whitelistTags and
        /// blacklistTags.
        /// </summary>
        public static IEvaluator<bool> CreateStateCollisionCheckFilteredTagsEvaluator(IEvaluator<EntityTags> whitelistTags,
            IEvaluator<EntityTags> blacklistTags)
        {
            //is anything left after filtering by the white and black lists?
            BoolComparisonEvaluator bCE = new BoolComparisonEvaluator(
                new Eval_Collection_NotEmpty<SensorResult>(
                    new Eval_SensorResults_FilterEntityTags(
                        new Eval_Comp_CEntitySensor_EntitiesSensed(
                            new Eval_Comp_Get_CEntitySensor(
                                new Eval_Entity_Get_StateContext()
                            )
                        ),
                        whitelistTags,
                        blacklistTags)
                    ),
                new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                new ConstantEvaluator<bool>(true)
            );

            return bCE;
        }

        /// <summary>
        /// Unlike the filtered check, this takes a single tag evaluator and asks
        /// Eval_SensorResults_CheckForTag directly; the result is compared to true.
        /// </summary>
        public static IEvaluator<bool> CreateStateCollisionCheckForSpecificTags(IEvaluator<EntityTags> tag)
        {
            //is there a collision for a specific tag
            BoolComparisonEvaluator bCE = new BoolComparisonEvaluator(
                new Eval_SensorResults_CheckForTag(
                    new Eval_Comp_CEntitySensor_EntitiesSensed(
                        new Eval_Comp_Get_CEntitySensor(
                            new Eval_Entity_Get_StateContext()
                        )
                    ),
                tag
                ),
                new ConstantEvaluator<BoolComparisonOperation>(BoolComparisonOperation.Equals),
                new ConstantEvaluator<bool>(true)
            );

            return bCE; 
        }
    }
}
