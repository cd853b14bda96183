/*
 * Describes how a monster picks its heading. DirectionType selects the mode, and DesiredPosition,
 * ObjectReference or CardinalDirection supply the target that mode needs. GetObjectPosition turns
 * ObjectReference, a component type, into the transform of the entity that owns such a component.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class MonsterDirection
    {
        public Vector2 DesiredPosition
        {
            get { return desiredPosition; }
            set { desiredPosition = value; }
        }

        public AI DirectionType { get; set; }
        public Type ObjectReference { get; set; }
        //Properties Added
        public const string PropertyNameCardinalDirection = "Cardinal Direction";
       
        private Vector2 desiredPosition = new Vector2(0, 0);

        /// <summary>
        /// Assigned from outside this class; CardinalDirection reads and writes through it, so it
        /// must be set before that accessor is used.
        /// </summary>
        public Property<Vector2> CardinalDirectionProperty;
        public Vector2 CardinalDirection
        {
            get { return this.CardinalDirectionProperty.Value; }
            set { this.CardinalDirectionProperty.Value = value; }
        }

        
        /// <summary>
        /// With this constructor, DesiredPosition stays at the origin.
        /// </summary>
        public MonsterDirection(AI directionType)
        {
            this.DirectionType = directionType;
        }

        public MonsterDirection(AI directionType , Vector2 desiredPos)
        {
            this.DirectionType = directionType;
            
            this.DesiredPosition = desiredPos;
        }
        
        /// <summary>
        /// Returns null when ObjectReference is unset or the entity has no component of that base
        /// type.
        /// </summary>
        public CTransform GetObjectPosition(EntityBase entityHandle)
        {
            CTransform selfTrans = null;
            if (this.ObjectReference != null)
            {
                var component = entityHandle.GetComponentOfBaseType(this.ObjectReference);

                if (component != null)
                {
                    ComponentBase ownerC = (ComponentBase)component.BaseRef;
                    // Takes the transform from the found component's own owning entity rather than
                    // from entityHandle.
                    selfTrans = ownerC.EntityHandle.Ref.GetComponent<CTransform>().Ref;
                    return selfTrans;
                }
            }
            return selfTrans;
        }

        public enum AI
        {
            TowardsObject, AwayFromObject, Continue, TowardsPosition, Cardinal
        }
    }
}
