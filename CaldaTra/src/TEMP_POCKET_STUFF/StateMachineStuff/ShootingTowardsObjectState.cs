/*
 * Defines a shooting state with three editable properties, a right animation, a left animation and
 * a projectile prefab, and each one reads its value from a property bag under a fixed key. Each
 * wrapper pairs a display name and a value type with a PropertyBagEvaluator, which gets its key
 * from a ConstantEvaluator. The typed getters cast the wrapper's current evaluator back to the
 * type they expect.
 */
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class ShootingTowardsObjectState : CompiledScriptBaseState
    {
        /// <summary>
        /// The property bag evaluator looks up this string, so changing it changes which stored
        /// value the right animation resolves to.
        /// </summary>
        public const string PropertyBagNameShootingStateRightAnimation = "ShootingState Right Animation";
        private EditableEvaluatorWrapper shootRightWrapper;
        /// <summary>
        /// The cast throws InvalidCastException if the wrapper's evaluator has been replaced by one
        /// with another result type.
        /// </summary>
        public IEvaluator<ObjectHandle<SpriteAnimation>> ShootRightAnimation => (IEvaluator<ObjectHandle<SpriteAnimation>>)shootRightWrapper.Evaluator;

        public const string PropertyBagNameShootingStateLeftAnimation = "ShootingState Left Animation";
        private EditableEvaluatorWrapper shootLeftWrapper;
        public IEvaluator<ObjectHandle<SpriteAnimation>> ShootLeftAnimation => (IEvaluator<ObjectHandle<SpriteAnimation>>)shootLeftWrapper.Evaluator;

        public const string PropertyNameShootingStateProjectile = "ShootingState Projectile";
        private EditableEvaluatorWrapper projectileWrapper;
        public IEvaluator<ObjectHandle<PrefabWrapper>> Projectile => (IEvaluator<ObjectHandle<PrefabWrapper>>)projectileWrapper.Evaluator;

        public ShootingTowardsObjectState(EntityBase entityHandle) : base()
        {
            shootRightWrapper = new(
                    "Right Animation"
                    , typeof(ObjectHandle<SpriteAnimation>)
                    , new PropertyBagEvaluator<ObjectHandle<SpriteAnimation>>(
                        new ConstantEvaluator<string>(PropertyBagNameShootingStateRightAnimation))
                );
           shootLeftWrapper = new(
                    "Left Animation"
                    , typeof(ObjectHandle<SpriteAnimation>)
                    , new PropertyBagEvaluator<ObjectHandle<SpriteAnimation>>(
                        new ConstantEvaluator<string>(PropertyBagNameShootingStateLeftAnimation))
                );

            projectileWrapper = new(
                    "Projectile"
                    , typeof(ObjectHandle<PrefabWrapper>)
                    , new PropertyBagEvaluator<ObjectHandle<PrefabWrapper>>(
                        new ConstantEvaluator<string>(PropertyNameShootingStateProjectile))
                );

            // Replaces the list that the base constructor built, so Properties holds exactly these
            // three wrappers in this order.
            Properties = new List<EditableEvaluatorWrapper>()
            {
                shootRightWrapper,
                shootLeftWrapper,
                projectileWrapper
            };
        }
    }
}
