/*
 * Orthographic camera whose visible area is a width-by-height box centred on the view axis. The
 * visible size comes from the screen resolution unless a custom size is set by the sized
 * constructor, zoom, or SetViewPlaneToSizeChangeDistance. The base sizes hold the unzoomed size
 * that zoom multiplies. Each size change rebuilds the projection, a padded culling projection and
 * the view frustum, while CalculateTransformationMatrices rebuilds the view matrix from the owning
 * entity's transform.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Cameras
{
    public class Camera2D : CameraBase
    {
        /// <summary>
        /// Last reported screen resolution; these properties are not serialized.
        /// </summary>
        Property<float> screenWidthProperty;
        Property<float> screenHeightProperty;
        Property<float> desiredWidthProperty;
        Property<float> desiredHeightProperty;
        /// <summary>
        /// Unzoomed size; zoom multiplies these values to get the desired size.
        /// </summary>
        Property<float> baseDesiredWidthProperty;
        Property<float> baseDesiredHeightProperty;

        /// <summary>
        /// When true, resolution changes update only the screen sizes and leave the desired and
        /// base sizes alone.
        /// </summary>
        Property<bool> customSizeProperty;
        public Property<float> zoomLevelProperty;
        public float DesiredWidth { get { return desiredWidthProperty.Value; } }
        public float DesiredHeight { get { return desiredHeightProperty.Value; } }
        public float ScreenWidth { get { return screenWidthProperty.Value; } }
        public float ScreenHeight { get { return screenHeightProperty.Value; } }

        /// <summary>
        /// Takes its size from the screen resolution. The property writes in these constructors
        /// rely on InitializeProperties having already assigned the property fields.
        /// </summary>
        public Camera2D(ISystemProvider systemProvider) : base(systemProvider)
        {
            customSizeProperty.Value = false;
        }

        /// <summary>
        /// Fixed size. With the default zoom level of 1, the desired width and height end up equal
        /// to the given values.
        /// </summary>
        public Camera2D(float width, float height, ISystemProvider systemProvider) : base(systemProvider)
        {
            customSizeProperty.Value = true;
            desiredWidthProperty.Value = width;
            desiredHeightProperty.Value = height;
            baseDesiredWidthProperty.Value = width;
            baseDesiredHeightProperty.Value = height;
            desiredHeightProperty.Value = baseDesiredHeightProperty.Value * (float)zoomLevelProperty.Value;
            desiredWidthProperty.Value = baseDesiredWidthProperty.Value * (float)zoomLevelProperty.Value;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            customSizeProperty = GetProperty(CreateProperty<bool>("CustomSize", "Camera", serializable: true, defaultValue: false));
            desiredWidthProperty = GetProperty(CreateProperty<float>("DesiredWidth", "Camera", serializable: true, defaultValue: 0));
            desiredHeightProperty = GetProperty(CreateProperty<float>("DesiredHeight", "Camera", serializable: true, defaultValue: 0));
            baseDesiredWidthProperty = GetProperty(CreateProperty<float>("BaseDesiredWidth", "Camera", serializable: true, defaultValue: 0));
            baseDesiredHeightProperty = GetProperty(CreateProperty<float>("BaseDesiredHeight", "Camera", serializable: true, defaultValue: 0));
            screenWidthProperty = GetProperty(CreateProperty<float>("ScreenWidth", "Camera", serializable: false, defaultValue: 0));
            screenHeightProperty = GetProperty(CreateProperty<float>("ScreenHeight", "Camera", serializable: false, defaultValue: 0));
            screenHeightProperty = GetProperty(CreateProperty<float>("ScreenHeight", "Camera", serializable: false, defaultValue: 0));
            zoomLevelProperty = GetProperty(CreateProperty<float>("ZoomLevel", "Camera", serializable: true, defaultValue: 1));
        }

        /// <summary>
        /// Does not call the base handler. The zoom level is not reapplied here: without a custom
        /// size, the desired size is set straight to the screen size.
        /// </summary>
        protected override void Engine_OnScreenResolutionChange(float Width, float Height)
        {
            screenWidthProperty.Value = Width;
            screenHeightProperty.Value = Height;

            if (!customSizeProperty.Value)
            {
                desiredWidthProperty.Value = Width;
                desiredHeightProperty.Value = Height;
                baseDesiredWidthProperty.Value = Width;
                baseDesiredHeightProperty.Value = Height;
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
        /// Example: a desired size of 800 by 600 gives left -400, right 400, bottom -300 and top
        /// 300.
        /// </summary>
        public override void PerspectiveValuesChanged()
        {
            base.PerspectiveValuesChanged();

            float width = desiredWidthProperty.Value / 2f;
            float height = desiredHeightProperty.Value / 2f;
            float left = -width;
            float right = width;
            float bottom = -height;
            float top = height;

            ProjectionMatrix = Matrix.CreateOrthographicOffCenter(left, right, bottom, top, NearPlane, FarPlane);

            // The culling box is 2 units wider on every side and slightly deeper. ViewFrustrum is
            // built from it, so objects just past the visible edges still count as inside.
            float padding = 2f;

            CullingProjectionMatrix = Matrix.CreateOrthographicOffCenter(
                left - padding,
                right + padding,
                bottom - padding,
                top + padding,
                NearPlane - 0.001f,
                FarPlane + 10);

            ViewFrustrum = new BoundingFrustum(ViewMatrix * CullingProjectionMatrix);
        }

        public override void CalculateTransformationMatrices()
        {
            // The view looks from the entity position along its Forward vector with Y up. The
            // frustum is rebuilt with the current culling projection, which OnRegistered refreshes
            // right after this call.
            CTransform tran = EntityHandle.Ref.Transform.Ref;

            ViewMatrix = Matrix.CreateLookAt(
                tran.Position,
                tran.Position + tran.Forward,
                Vector3.UnitY);

            InverseViewMatrix = Matrix.Invert(ViewMatrix);

            ViewFrustrum = new BoundingFrustum(ViewMatrix * CullingProjectionMatrix);
        }

        /// <summary>
        /// Plane is ignored. Only the desired sizes change, so a later zoom recomputes from the
        /// base sizes and replaces these dimensions.
        /// </summary>
        public override void SetViewPlaneToSizeChangeDistance(CameraPlane Plane, Vector2 Dimensions)
        {
            customSizeProperty.Value = true;
            desiredWidthProperty.Value = Dimensions.X;
            desiredHeightProperty.Value = Dimensions.Y;

            PerspectiveValuesChanged();
        }

        public override void SetViewPlaneToSizeChangeFOV(CameraPlane Plane, Vector2 Dimensions)
        {
            SetViewPlaneToSizeChangeDistance(Plane, Dimensions);
        }

        /// <summary>
        /// Distance is ignored because an orthographic view has the same size at every depth.
        /// </summary>
        public override Vector2 PlaneSizeAtDistance(float Distance)
        {
            return new Vector2(desiredWidthProperty.Value, desiredHeightProperty.Value);
        }

        /// <summary>
        /// Larger values widen the box and show more of the world. Example: a base of 800 by 600
        /// with zoomValue 2 gives 1600 by 1200. Marking the size as custom keeps resolution changes
        /// from overwriting it.
        /// </summary>
        public void zoom(float zoomValue)
        {
            customSizeProperty.Value = true;
            desiredHeightProperty.Value = baseDesiredHeightProperty.Value * (float)zoomValue;

            desiredWidthProperty.Value = baseDesiredWidthProperty.Value * (float)zoomValue;
            zoomLevelProperty.Value = zoomValue;
            PerspectiveValuesChanged();
        }
    }
}
