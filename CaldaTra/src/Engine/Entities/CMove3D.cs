/*
 * Drives free-form movement and rotation of the entity's transform from five named input axes. The
 * amounts are scaled by elapsed seconds and by the MoveAmount and RotationSpeed settings. Nothing
 * happens in a frame where the input has already been marked handled.
 */
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Systems;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace CaldaTra.Engine.Entities
{
    public class CMove3D : CScriptable
    {
        //Place: Settings
        public float MoveAmount = 1.0f;
        public float RotationSpeed = 1.0f;
       

        public CMove3D(ISystemProvider systemProvider)
            : base(systemProvider)
        {

        }

        public CMove3D(float moveAmount, float rotationSpeed, ISystemProvider systemProvider)
            : base(systemProvider)
        {
            MoveAmount = moveAmount;
            RotationSpeed = rotationSpeed;
        }

        public override void Update(GameTime time)
        {
            float delta_time = (float)time.ElapsedGameTime.TotalSeconds;
            SInput input = EntityHandle.Ref.Engine.Input;

            // Skips the whole update, including rotation, when the input is already flagged as
            // handled.
            if(input.Handled)
            {
                return;
            }

            //Input
            float forward = input.Mapping.GetAxisMap("ThirdPersonFreeformForward").GetAxisValue();
            float horizontal = input.Mapping.GetAxisMap("ThirdPersonFreeformHorizontal").GetAxisValue();
            float vertical = input.Mapping.GetAxisMap("ThirdPersonFreeformVertical").GetAxisValue();
            float pitch = input.Mapping.GetAxisMap("ThirdPersonFreeformPitch").GetAxisValue();
            float yaw = input.Mapping.GetAxisMap("ThirdPersonFreeformYaw").GetAxisValue();

            //Forward
            if (forward != 0.0f)
            {
                // Distance is the axis value times seconds times MoveAmount; for example, 0.5 ×
                // 0.02 s × 10 = 0.1 units. A zero axis skips the transform call entirely.
                EntityHandle.Ref.Transform.Ref.MoveForward(forward * delta_time * MoveAmount);
            }

            //Right
            if (horizontal != 0.0f)
            {
                EntityHandle.Ref.Transform.Ref.MoveRight(horizontal * delta_time * MoveAmount);
            }

            //Up
            if (vertical != 0.0f)
            {
                EntityHandle.Ref.Transform.Ref.MoveUp(vertical * delta_time * MoveAmount);
            }

            //Rotation
            if (yaw != 0.0f)
            {
                // Yaw is negated before rotating about Y, so a positive yaw axis turns opposite to
                // the raw Y rotation; for example, yaw 1, speed 2 and 0.01 s give
                // RotateAroundY(-0.02).
                EntityHandle.Ref.Transform.Ref.RotateAroundY(-yaw * RotationSpeed * delta_time);
            }

            if (pitch != 0.0f)
            {
                EntityHandle.Ref.Transform.Ref.RotateAroundX(pitch * RotationSpeed * delta_time);
            }
        }
    }
}
