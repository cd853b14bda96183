/*
 * Moves and turns the camera entity each frame from five named input axes, scaling every step by
 * the elapsed seconds so speed does not depend on frame rate. It does nothing while input is
 * marked handled or while its entity's camera is not the active one.
 */
namespace CaldaTra.Engine.Entities;

using CaldaTra.Engine.Input;
using Microsoft.Xna.Framework;

public class CCameraMove : CScriptable
{
    public float MoveAmount = 1f;
    public float RotationSpeed = 1f;

    public CCameraMove(CaldaTra.Engine.Systems.ISystemProvider systemProvider)
        : base(systemProvider)
    {
    }

    public override void Update(GameTime time)
    {
        float delta = (float)time.ElapsedGameTime.TotalSeconds;
        SInput Input = this.EntityHandle.Ref.Engine.Input;

        // This keeps a camera from moving when another consumer has already claimed this frame's
        // input or when it is not the camera being rendered.
        if (Input.Handled || !EntityHandle.Ref.GetComponent<Cameras.CameraBase>().Ref.IsActiveCamera)
        {
            return;
        }

        float forward = Input.Mapping.GetAxisMap("ThirdPersonFreeformForward").GetAxisValue();
        float horizMove = Input.Mapping.GetAxisMap("ThirdPersonFreeformHorizontal").GetAxisValue();
        float vertMove = Input.Mapping.GetAxisMap("ThirdPersonFreeformVertical").GetAxisValue();
        float pitch = Input.Mapping.GetAxisMap("ThirdPersonFreeformPitch").GetAxisValue();
        float yaw = Input.Mapping.GetAxisMap("ThirdPersonFreeformYaw").GetAxisValue();

        if (forward != 0)
        {
            // At 60 frames per second delta is about 0.0167, so a full forward axis of 1 with
            // MoveAmount 1 moves about 0.0167 units per frame, one unit per second.
            EntityHandle.Ref.Transform.Ref.MoveForward(forward * delta * MoveAmount);
        }
        if (horizMove != 0)
        {
            EntityHandle.Ref.Transform.Ref.MoveRight(horizMove * delta * MoveAmount);
        }
        if (vertMove != 0)
        {
            EntityHandle.Ref.Transform.Ref.MoveUp(vertMove * delta * MoveAmount);
        }

        if (yaw != 0)
        {
            // Yaw turns around the Y axis and pitch around the X axis, both at RotationSpeed
            // radians-or-units per second times the axis value.
            EntityHandle.Ref.Transform.Ref.RotateAroundY(yaw * RotationSpeed * delta);
        }
        if (pitch != 0)
        {
            EntityHandle.Ref.Transform.Ref.RotateAroundX(pitch * RotationSpeed * delta);
        }
    }
}
