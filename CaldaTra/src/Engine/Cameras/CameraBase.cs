/*
 * Shared base for cameras. It stores the field of view, near plane and far plane as engine
 * properties, holds the view, projection, culling projection and frustum that subclasses compute,
 * and converts screen coordinates to world space. Writing FieldOfView, NearPlane or FarPlane
 * through the public properties calls the overridable PerspectiveValuesChanged, so a subclass
 * rebuilds its projection on every change. Screen resolution changes arrive through
 * Engine_OnScreenResolutionChange, which RegisterToEngine subscribes and HandleAddedAsEngineCamera
 * calls directly.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Cameras
{
    public abstract class CameraBase : ComponentBase
    {
        public const float DefaultNearPlane = 0.1f;
        public const float DefaultFarPlane = 100f;
        public const float DefaultFieldOfView = 85f;

        #region Properties

        Property<float> fieldOfViewProperty;
        Property<float> nearPlaneProperty;
        Property<float> farPlaneProperty;
        #endregion

        /// <summary>
        /// Selects which depth PlaneDistance and the sizing methods act on.
        /// </summary>
        public enum CameraPlane { Near, Mid, Far }

        public Matrix ViewMatrix { get; protected set; }
        public Matrix InverseViewMatrix { get; protected set; }
        public Matrix ProjectionMatrix { get; protected set; }

        /// <summary>
        /// Used only to build ViewFrustrum; subclasses may make it larger than ProjectionMatrix.
        /// </summary>
        public Matrix CullingProjectionMatrix { get; protected set; }
        public BoundingFrustum ViewFrustrum { get; protected set; }

        /// <summary>
        /// FieldOfView is the viewing angle of the camera in degrees.
        /// </summary>
        public float FieldOfView
        {
            get
            {
                return fieldOfViewProperty.Value;
            }
            set
            {
                fieldOfViewProperty.Value = value;
                PerspectiveValuesChanged();
            }
        }

        /// <summary>
        /// NearPlane is the Closest distance between the viewing plane and the screen.
        /// </summary>
        public float NearPlane
        {
            get
            {
                return nearPlaneProperty.Value;
            }
            set
            {
                nearPlaneProperty.Value = value;
                PerspectiveValuesChanged();
            }
        }

        /// <summary>
        /// FarPlane is the Farthest distance between the viewing plane and the screen.
        /// </summary>
        public float FarPlane
        {
            get
            {
                return farPlaneProperty.Value;
            }
            set
            {
                farPlaneProperty.Value = value;
                PerspectiveValuesChanged();
            }
        }

        /// <summary>
        /// MidPlane is the plane between NearPlane and FarPlane
        /// </summary>
        public float MidPlane
        {
            get
            {
                // Example: near 0.1 and far 100 give 50.05.
                return NearPlane + ((FarPlane - NearPlane) / 2f);
            }
        }


        /// <summary>
        /// Returns the plane point represented by the given value
        /// </summary>
        /// <param name="Plane"></param>
        /// <returns></returns>
        public float PlaneDistance(CameraPlane Plane)
        {
            switch (Plane)
            {
                case CameraPlane.Far:
                    return FarPlane;

                case CameraPlane.Mid:
                    return MidPlane;

                case CameraPlane.Near:
                    return NearPlane;

                // Reached only for values outside the enum.
                default:
                    return 0;
            }
        }

        public Vector2 PlaneSizeAtDistance(CameraPlane Plane)
        {
            return PlaneSizeAtDistance(PlaneDistance(Plane));
        }

        public abstract void SetViewPlaneToSizeChangeFOV(CameraPlane Plane, Vector2 Dimensions);
        public abstract void SetViewPlaneToSizeChangeDistance(CameraPlane Plane, Vector2 Dimensions);
        public abstract Vector2 PlaneSizeAtDistance(float Distance);

        public bool IsActiveCamera { get; set; }


        public abstract void CalculateTransformationMatrices();

        public CameraBase(ISystemProvider systemProvider) : this(DefaultNearPlane, DefaultFarPlane, DefaultFieldOfView, systemProvider)
        {

        }

        public CameraBase(float NearPlane, float FarPlane, ISystemProvider systemProvider) : this(NearPlane, FarPlane, DefaultFieldOfView, systemProvider)
        {

        }

        public CameraBase(float FieldOfView, ISystemProvider systemProvider)
            : this(DefaultNearPlane, DefaultFarPlane, FieldOfView, systemProvider)
        {

        }

        /// <summary>
        /// All other constructors chain here. Values go to the property objects directly rather
        /// than through the public setters, so PerspectiveValuesChanged is not called during
        /// construction. The property fields must already be assigned by InitializeProperties.
        /// </summary>
        public CameraBase(float NearPlane, float FarPlane, float FieldOfView, ISystemProvider systemProvider) : base(systemProvider)
        {
            ProjectionMatrix = Matrix.Identity;
            nearPlaneProperty.Value = NearPlane;
            farPlaneProperty.Value = FarPlane;
            fieldOfViewProperty.Value = FieldOfView;
        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();

           fieldOfViewProperty = GetProperty(CreateProperty<float>("FieldOfView", "Camera", serializable: true, defaultValue: DefaultFieldOfView));
           nearPlaneProperty = GetProperty(CreateProperty<float>("NearPlane", "Camera", serializable: true, defaultValue: DefaultNearPlane));
           farPlaneProperty = GetProperty(CreateProperty<float>("FarPlane", "Camera", serializable: true, defaultValue: DefaultFarPlane));
        }

        public void RegisterToEngine(EngineInstance engine)
        {
            engine.OnScreenResolutionChange += Engine_OnScreenResolutionChange;
        }

        public void UnregisterFromEngine(EngineInstance engine)
        {
            engine.OnScreenResolutionChange -= Engine_OnScreenResolutionChange;
        }

        /// <summary>
        /// Feeds the current screen size through the same handler that a resolution change would
        /// use.
        /// </summary>
        public void HandleAddedAsEngineCamera(float screenWidth, float screenHeight)
        {
            Engine_OnScreenResolutionChange(screenWidth, screenHeight);
        }

        /// <summary>
        /// The base handler only logs. Camera3D calls it before storing the size, and Camera2D
        /// replaces it.
        /// </summary>
        protected virtual void Engine_OnScreenResolutionChange(float Width, float Height)
        {
            cb.LogCritical("CAMERABASE WITH NAME {0} IS HANDLING DIMENSIONS CANGE TO {1} {2}", EntityHandle.Ref.Name, Width, Height);
        }

        /// <summary>
        /// Empty by default; subclasses rebuild their projection and frustum here.
        /// </summary>
        public virtual void PerspectiveValuesChanged()
        {

        }

        #region Position Translatiosns

        public Vector3 ScreenToWorldSpace(Vector2 HomogenousScreenPos)
        {
            return ScreenToWorldSpace(HomogenousScreenPos, 0);
        }

        /// <summary>
        /// Unprojects the screen point at clip depth 0 and 1, then interpolates linearly in world
        /// space. Depth 0 gives the near-plane point, 1 gives the far-plane point, and 0.5 gives
        /// the point halfway between them.
        /// </summary>
        public Vector3 ScreenToWorldSpace(Vector2 HomogenousScreenPos, float Depth)
        {
            Vector3 nearsource = actualScreenToWorldSpace(HomogenousScreenPos, 0f);
            Vector3 farsource = actualScreenToWorldSpace(HomogenousScreenPos, 1f);

            Vector3 direction = farsource - nearsource;

            float zFactor = Depth;
            return (direction * zFactor) + nearsource;
        }

        /// <summary>
        /// X and Y are used directly as clip-space coordinates, with no pixel-to-viewport mapping.
        /// The combined view-projection matrix is inverted, and the result is divided by W to undo
        /// the projective step.
        /// </summary>
        private Vector3 actualScreenToWorldSpace(Vector2 HomogenousScreenPos, float Depth)
        {
            Matrix invertedMatrix = Matrix.Invert(ViewMatrix * ProjectionMatrix);
            Vector4 screen = new Vector4(HomogenousScreenPos.X, HomogenousScreenPos.Y, Depth, 1f);
            Vector4 outvec = Vector4.Transform(screen, invertedMatrix);
            return new Vector3(outvec.X / outvec.W, outvec.Y / outvec.W, outvec.Z / outvec.W);
        }
        #endregion

        /// <summary>
        /// True only when a - b lies between -1.401298E-45 and float.Epsilon, the smallest positive
        /// float. In practice that means equal values or values one smallest step apart.
        /// </summary>
        static bool WithinEpsilon(float a, float b)
        {
            float num = a - b;

            return ((-1.401298E-45f <= num) && (num <= float.Epsilon));
        }
    }
}
