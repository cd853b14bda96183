/*
 * Moves its own entity's transform after a followed transform each update, keeping the entity's
 * own Z and adding configurable offsets on X and Y. The follow target is set through SetToFollow,
 * which can also record the current X/Y gap as the offset. Each update can push a fixed X velocity
 * into the entity's rigid body, move the transform either instantly or with capped vertical
 * easing, and then rebuild any camera's transformation matrices so rendering uses the new
 * position.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Cameras;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties.Animation;
using System;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF
{
	/// <summary>
	/// Provides a component that allows a camera to follow the position of a given <see cref="CTransform"/> component in two dimensions.
	/// Also allows for a desired degree of offset per dimension from the followed position.
	/// </summary>
	public class C2DFollowingCamera : CScriptable, IGameStateMessageHandler
	{

        /// <summary>
        /// Set by LevelStart and cleared by LevelEnd through the game state message handler.
        /// </summary>
        private bool gameRunning;

		#region Follow Position Properties

		public const string PropertyNameObjectToFollow = "C2DFollowingCamera_ObjectToFollow";
		private PropertyMetadata<ObjectHandle<CTransform>> ObjectToFollowMetadata;
		private Property<ObjectHandle<CTransform>> ObjectToFollowProperty;

        public ObjectHandle<CTransform> ObjectToFollow
        {
			get { return ObjectToFollowProperty.Value; }
			set { ObjectToFollowProperty.Value = value; }
		}

		public const string PropertyNameKeepXYDif = "C2DFollowingCamera_KeepXYDif";
		private PropertyMetadata<bool> KeepXYDifMetadata;
		private Property<bool> KeepXYDifProperty;

		/// <summary>
		/// Records the followed transform's position when SetToFollow is called.
		/// </summary>
		private Vector3 startingPosition { get; set; }

		public bool KeepXYDif
        {
			get { return KeepXYDifProperty.Value; }
			set { KeepXYDifProperty.Value = value; }
		}


		public const string EnableCameraFollowingPropertyName = "C2DFollowingCamera_EnableCameraFollowing";
		private PropertyMetadata<bool> EnableCameraFollowingMetaData;
		private Property<bool> EnableCameraFollowingProperty;

		public bool EnableCameraFollowing
        {
			get { return EnableCameraFollowingProperty.Value; }
			set { EnableCameraFollowingProperty.Value = value; }
		}

		public bool enableCameraVelocityMovement
        {
			get;set;	
		}

		public bool sideScrollingCamera
        {
			get; set;
        }

		public float velocity
        {
			get; set;
        }

		/// <summary>
		/// Backs XYDif; only its X is used by the side-scrolling mode, while the other mode uses
		/// both X and Y.
		/// </summary>
		public const string PropertyNameXDif = "C2DFollowingCamera_XYDif";
		private PropertyMetadata<Vector2> XDifMetadata;
		private Property<Vector2> XDifProperty;

		/// <summary>
		/// Backs YDif; only its Y is read, and only as the vertical offset in side-scrolling mode.
		/// </summary>
		public const string PropertyNameYDif = "C2DFollowingCamera_YDif";
		private PropertyMetadata<Vector2> YDifMetadata;
		private Property<Vector2> YDifProperty;

		public Vector2 XYDif
		{
			get { return (XDifProperty.Value); }
			set { XDifProperty.Value = value; }
		}


		public Vector2 YDif
		{
			get { return (YDifProperty.Value); }
			set { YDifProperty.Value = value; }
		}
		#endregion

		#region GeneralMethods

		public C2DFollowingCamera(ISystemProvider systemProvider) :
			base(systemProvider)
		{

		}

		/// <summary>
		/// Registers the five editable properties and keeps their handles; the public accessors
		/// dereference these handles, so this must run before any of them are used. Following
		/// defaults to enabled, offsets to zero, KeepXYDif to false.
		/// </summary>
		public override void InitializeProperties()
		{
			base.InitializeProperties();

			ObjectToFollowMetadata = CreateProperty(PropertyNameObjectToFollow, "category", "description", true, string.Empty, default(ObjectHandle<CTransform>));
			ObjectToFollowProperty = GetProperty(ObjectToFollowMetadata, false);

			KeepXYDifMetadata = CreateProperty<bool>(PropertyNameKeepXYDif, "category", "description", true, string.Empty, false);
			KeepXYDifProperty = GetProperty(KeepXYDifMetadata, false);

			EnableCameraFollowingMetaData = CreateProperty<bool>(EnableCameraFollowingPropertyName, "category", "description", true, string.Empty, true);
			EnableCameraFollowingProperty = GetProperty(EnableCameraFollowingMetaData, false);

			XDifMetadata = CreateProperty(PropertyNameXDif, "category", "description", true, string.Empty, Vector2.Zero);
			XDifProperty = GetProperty(XDifMetadata, false);

			YDifMetadata = CreateProperty(PropertyNameYDif, "category", "description", true, string.Empty, Vector2.Zero);
			YDifProperty = GetProperty(YDifMetadata, false);

		}

		public override void Update(GameTime time)
		{
			// Updates the set transform and uses it to calculate the position of the targeted camera.
			base.Update(time);

			if (ObjectToFollow != null)
			{
				if (ObjectToFollow.ReferenceIsValid)
				{
					// The entity's own transform, which is the one being moved.
					CTransform transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
					// Taken before any move, so subtracting it from the target's Z later gives
					// back the entity's current Z, and depth never changes.
					float toFollowZ = ObjectToFollow.Ref.Position.Z - transform.Position.Z;

					if (enableCameraVelocityMovement)
                    {
						// Applied every frame while enabled, so the rigid body keeps a constant
						// horizontal speed along X only.
						var velocityVector = new Vector3(velocity, 0, 0);
						ObjectHandle<CRigidBody> rigidBodyHandle = EntityHandle.Ref.GetComponent<CRigidBody>();

						if (rigidBodyHandle != null)
						{
							rigidBodyHandle.Ref.Velocity = velocityVector;
						}
					}

					if (EnableCameraFollowing)
					{
						if (sideScrollingCamera)
                        {
							// The target Y plus the YDif offset, minus the current Y, gives the
							// remaining vertical gap.
							var difference = ObjectToFollow.Ref.Position.Y - -YDif.Y - transform.Position.Y;
							var absDif = Math.Abs(difference);

							float maxCameraSpeed = 20;
							float pixelMoveThisFrame = maxCameraSpeed * (float)time.ElapsedGameTime.TotalSeconds;

							float maxDifference = 5;
							float minDifference = 0;

							// The gap is clamped to 5 and scaled to 0..1. Example: a gap of 3
							// gives 0.6, and a gap of 8 gives 1. At 1/60 s per frame, the full
							// step is 20 × 0.0167 ≈ 0.33 units, so the 0.6 case moves about 0.2
							// units before easing. A zero gap gives no movement.
							float strenghtOfMovement = Math.Min(absDif, maxDifference) / (maxDifference - minDifference);
							float smoothedStrenght = (float)EasingFunctions.Interpolate(strenghtOfMovement, EasingFunctionTypes.Linear);

							pixelMoveThisFrame *= smoothedStrenght;

							if (difference < 0)
                            {
								pixelMoveThisFrame *= -1;
							}

							// X snaps to the target plus XYDif.X, while only Y is eased.
							transform.Position = new Vector3(
							ObjectToFollow.Ref.Position.X - -(XYDif.X),
							transform.Position.Y + pixelMoveThisFrame,
							ObjectToFollow.Ref.Position.Z - toFollowZ);
						}
						else if (!sideScrollingCamera && !enableCameraVelocityMovement)
						{
							// Snaps X and Y to the target plus XYDif and keeps the current Z. When
							// velocity movement is on without side scrolling, neither branch sets
							// the position, and the rigid body alone moves the entity.
							transform.Position =
								ObjectToFollow.Ref.Position - new Vector3(-XYDif.X, -XYDif.Y, toFollowZ);
						}

					}
					
					
					//-- If the entity has a camera base, also recalculate transformation matrics.
					ObjectHandle cameraHandle = EntityHandle.Ref.GetComponentOfBaseType(typeof(CameraBase));

					// Runs even when following is disabled, so the matrices always match the
					// transform after this update.
					if (cameraHandle != null)
					{
						var cameraBase = (cameraHandle.BaseRef as CameraBase);
							cameraBase.CalculateTransformationMatrices();
					}
				}
			}
		}

		/// <summary>
		/// Gets the handle for the target through the asset cache system. It stores the target's
		/// position at that moment and, if KeepXYDif is set, stores the entity's current X and Y
		/// offset from the target in XYDif. Example: an entity at (10, 4) following a target at (7,
		/// 1) gets XYDif (3, 3).
		/// </summary>
		public void SetToFollow(CTransform toFollow)
		{
			ObjectToFollow = systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<CTransform>(toFollow); ;
			startingPosition = toFollow.Position;

			//-- If the dif is to be kept on following, calculate it.
			if (KeepXYDif)
			{
				XYDif = new Vector2(EntityHandle.Ref.Transform.Ref.Position.X - toFollow.Position.X,
									EntityHandle.Ref.Transform.Ref.Position.Y - toFollow.Position.Y);
			}
		}

        public void LevelStart()
        {
            gameRunning = true;
        }

        public void LevelEnd()
        {
            gameRunning = false;

        }
        #endregion
    }
}
