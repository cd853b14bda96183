/*
 * Declares a compiled script state with four editable settings: right and left shooting
 * animations, a projectile prefab and a shoot direction. Each setting is an
 * EditableEvaluatorWrapper holding a PropertyBagEvaluator that reads a property bag entry under
 * the key in the matching public string constant. A matching public property exposes the wrapper's
 * evaluator, cast to its typed interface. The constructor builds all four wrappers and publishes
 * them through the inherited Properties list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    class ShootingInDirectionInDirectionState : CompiledScriptBaseState
    {
        /// <summary>
        /// This is the key the evaluator looks up in the property bag. The shorter "Right
        /// Animation" passed to the wrapper below is a separate label, so changing one leaves the
        /// other as it is.
        /// </summary>
        public const string PropertyBagNameShootingInDirectionStateRightAnimation = "ShootingInDirectionState Right Animation";
        private EditableEvaluatorWrapper shootRightWrapper;
        /// <summary>
        /// If the wrapper's evaluator is not an IEvaluator of this result type, the cast throws
        /// InvalidCastException.
        /// </summary>
        public IEvaluator<ObjectHandle<SpriteAnimation>> ShootRightAnimation { get { return (IEvaluator<ObjectHandle<SpriteAnimation>>)this.shootRightWrapper.Evaluator; } }

        public const string PropertyBagNameShootingInDirectionStateLeftAnimation = "ShootingInDirectionState Left Animation";
        private EditableEvaluatorWrapper shootLeftWrapper;
        public IEvaluator<ObjectHandle<SpriteAnimation>> ShootLeftAnimation { get { return (IEvaluator<ObjectHandle<SpriteAnimation>>)this.shootLeftWrapper.Evaluator; } }

        public const string PropertyNameShootingInDirectionStateProjectile = "ShootingInDirectionState Projectile";
        private EditableEvaluatorWrapper projectileWrapper;
        public IEvaluator<ObjectHandle<PrefabWrapper>> Projectile { get { return (IEvaluator<ObjectHandle<PrefabWrapper>>)this.projectileWrapper.Evaluator; } }


        public const string PropertyNameShootDirection = "ShootInDirection";
        public Property<Vector2> ShootDirectionProperty;
        private EditableEvaluatorWrapper shootDirectionWrapper;
        public IEvaluator<Vector2> ShootDirection { get { return (IEvaluator<Vector2>)this.shootDirectionWrapper.Evaluator; } }


        public ShootingInDirectionInDirectionState(EntityBase entityHandle)
        {
            // The first argument is the wrapper's label and the type is the evaluator's result
            // type. The constant evaluator supplies the bag key to read.
            shootRightWrapper = new EditableEvaluatorWrapper("Right Animation", typeof(ObjectHandle<SpriteAnimation>),
                new PropertyBagEvaluator<ObjectHandle<SpriteAnimation>>(new ConstantEvaluator<string>(PropertyBagNameShootingInDirectionStateRightAnimation)));

            shootLeftWrapper = new EditableEvaluatorWrapper("Left Animation", typeof(ObjectHandle<SpriteAnimation>),
                new PropertyBagEvaluator<ObjectHandle<SpriteAnimation>>(new ConstantEvaluator<string>(PropertyBagNameShootingInDirectionStateLeftAnimation)));

            projectileWrapper = new EditableEvaluatorWrapper("Projectile", typeof(ObjectHandle<PrefabWrapper>),
                new PropertyBagEvaluator<ObjectHandle<PrefabWrapper>>(new ConstantEvaluator<string>(PropertyNameShootingInDirectionStateProjectile)));


            shootDirectionWrapper = new EditableEvaluatorWrapper("Direction", typeof(Vector2),
                new PropertyBagEvaluator<Vector2>(new ConstantEvaluator<string>(PropertyNameShootDirection)));


            // The order of this list is the order in which the four settings are exposed through
            // Properties.
            Properties = new List<EditableEvaluatorWrapper>() { shootRightWrapper, shootLeftWrapper, projectileWrapper, shootDirectionWrapper };
        }
    }
}
