/*
 * Perspective camera whose projection uses the field of view and an aspect ratio taken from a
 * desired width and height. These follow the screen resolution until a custom size is set.
 * SetViewPlaneToSizeChangeDistance keeps the field of view and moves the clip planes so that a
 * chosen plane has a given size, and PlaneSizeAtDistance does the reverse calculation.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Cameras
{
    public class Camera3D : CameraBase
    {
        float _screenWidth;
        float _screenHeight;
        float _desiredWidth;
        float _desiredHeight;
        float _aspectRatio;
        bool _customSize;

        public Camera3D(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        /// <summary>
        /// This overload passes a field of view of 45 rather than the base default.
        /// </summary>
        public Camera3D(float NearPlane, float FarPlane, ISystemProvider systemProvider) : base(NearPlane, FarPlane, 45f, systemProvider)
        {

        }

        public Camera3D(float FieldOfView, ISystemProvider systemProvider) : base(DefaultNearPlane, DefaultFarPlane, FieldOfView, systemProvider)
        {

        }

        public Camera3D(float NearPlane, float FarPlane, float FieldOfView, ISystemProvider systemProvider) : base(NearPlane, FarPlane, FieldOfView, systemProvider)
        {

        }

        protected override void Engine_OnScreenResolutionChange(float Width, float Height)
        {
            base.Engine_OnScreenResolutionChange(Width, Height);

            _screenWidth = Width;
            _screenHeight = Height;

            if (!_customSize)
            {
                _desiredWidth = Width;
                _desiredHeight = Height;
            }
            PerspectiveValuesChanged();
        }

        public override void OnRegistered(EntityBase Entity)
        {
            base.OnRegistered(Entity);
            CalculateTransformationMatrices();
            PerspectiveValuesChanged();
            Entity.Engine.OnScreenResolutionChange += this.Engine_OnScreenResolutionChange;
            Entity.Engine.RegisterCamera(this);
        }

        /// <summary>
        /// Aspect ratio is width over height; for example, 1920 by 1080 gives about 1.78. The
        /// culling projection is identical to the visible one here.
        /// </summary>
        public override void PerspectiveValuesChanged()
        {
            base.PerspectiveValuesChanged();

            _aspectRatio = _desiredWidth / _desiredHeight;
            ProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), _aspectRatio, NearPlane, FarPlane);
            CullingProjectionMatrix = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(FieldOfView), _aspectRatio, NearPlane, FarPlane);
            ViewFrustrum = new BoundingFrustum(ViewMatrix * CullingProjectionMatrix);
        }


        public override void CalculateTransformationMatrices()
        {
            CTransform tran = EntityHandle.Ref.Transform.Ref;

            ViewMatrix = Matrix.CreateLookAt(
                tran.Position,
                tran.Position + tran.Forward,
                Vector3.UnitY);

            InverseViewMatrix = Matrix.Invert(ViewMatrix);

            ViewFrustrum = new BoundingFrustum(ViewMatrix * CullingProjectionMatrix);
        }

        /// <summary>
        /// Finds the distance at which the visible height equals Dimensions.Y: half the height
        /// divided by the tangent of half the field of view. Example: height 10 with a 90 degree
        /// field of view gives 5 / tan 45 = 5.
        /// </summary>
        public override void SetViewPlaneToSizeChangeDistance(CameraPlane Plane, Vector2 Dimensions)
        {
            _customSize = true;
            _desiredWidth = Dimensions.X;
            _desiredHeight = Dimensions.Y;

            _aspectRatio = _desiredWidth / _desiredHeight;
            float halfHeight = Dimensions.Y / 2;

            float halfFOVRadians = MathHelper.ToRadians(FieldOfView / 2f);
            float dist = halfHeight / (float)Math.Tan(halfFOVRadians);
            switch (Plane)
            {
                case CameraPlane.Far:
                    FarPlane = dist;
                    break;

                // Moves the far plane by the same amount so the depth range keeps its length. Far
                // is set before near.
                case CameraPlane.Near:
                    float diff = dist - NearPlane;
                    FarPlane = FarPlane + diff;
                    NearPlane = dist;
                    break;

                // MidPlane lies halfway between near and far, so moving far by twice the gap moves
                // the midpoint onto dist. Example: near 1, far 11 and dist 5 give diff -1, so far
                // becomes 9 and MidPlane becomes 5.
                case CameraPlane.Mid:
                    float diff2 = dist - MidPlane;
                    FarPlane = FarPlane + (diff2 * 2f);
                    break;
            }
            // Each NearPlane or FarPlane write above already rebuilt the projection through its
            // setter; this call also covers the new aspect ratio.
            PerspectiveValuesChanged();
        }

        public override void SetViewPlaneToSizeChangeFOV(CameraPlane Plane, Vector2 Dimensions)
        {
        }


        /// <summary>
        /// Inverse of the sizing above: height is twice the distance times the tangent of half the
        /// field of view, and width follows the stored aspect ratio. Example: 90 degrees at
        /// distance 5 gives height 10.
        /// </summary>
        public override Vector2 PlaneSizeAtDistance(float Distance)
        {
            float ang = FieldOfView / 2;
            float angRad = MathHelper.ToRadians(ang);
            float tanAng = (float)Math.Tan(angRad);

            float height = Distance * tanAng * 2;

            float width = height * _aspectRatio;
            return new Vector2(width, height);
        }
    }
}
