/*
 * A door component that keeps its settings in the entity's property bag and picks its animation
 * every frame. InitializePropertyBag runs from OnAdded, or later from Update if the bag was not
 * set up yet. It creates the editable coin fee, key prefab, open and closed animation and open
 * sound properties, then shows the closed animation if one is set. Until open is set, Update keeps
 * the closed animation running. openDoor, called directly or by OpenWithKey when a matching key is
 * counted, sets open and dying. While dying, Update plays the open animation and the sound once,
 * then removes and unloads the entity when the animation's length has passed.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;

using System;

namespace CaldaTra.TEMP_POCKET_STUFF
{
	/// <summary>
	/// The door moves closed, then open and dying, then dead, and never goes back; each step is
	/// driven by the flags below.
	/// </summary>
	public class CDoorBehavior : CScriptable
	{
		public event EventHandler doorStateChangedEvent;

		public const string PropertyBagNameDoorClosedAnimation = "CDoorClosedAnimation";
		private Property<ObjectHandle<SpriteAnimation>> closedAnimationProperty;

		public const string PropertyBagNameDoorOpenAnimation = "CDoorOpenAnimation";
		private Property<ObjectHandle<SpriteAnimation>> openAnimationProperty;

		public const string PropertyBagNameDoorCollectableValue = "CDoorCollectableValue";
		private Property<int> doorCollectableValue;

		public const string PropertyBagNameDoorKey = "Door Key";
		private Property<ObjectHandle<PrefabWrapper>> doorKey;

		private Property<ObjectHandle<AudioClip>> openSound;
		private const String PropertyNameOpenDoorSound = "CDoorBehaviorOpenProperty";

		private ObjectHandle<CPropertyBag> propBag;
		/// <summary>
		/// Becomes true after the first InitializePropertyBag call, so the properties are created
		/// only once.
		/// </summary>
		private bool propertyBagInitialized = false;

		private bool collisionRegistered = false;

		public bool open = false;
		/// <summary>
		/// Makes the open sound play once during the dying phase rather than on every frame.
		/// </summary>
		private bool collectSoundStarted = false;

		private bool dying = false;
		/// <summary>
		/// Milliseconds of game time added up since dying began; it is compared against the open
		/// animation's length.
		/// </summary>
		private double dyingtimepassed = 0;
        /// <summary>
        /// Guards the remove-and-unload step so it runs at most once, even if Update is called
        /// again afterwards.
        /// </summary>
        private bool dead = false;

		public CDoorBehavior(ISystemProvider systemProvider) : base(systemProvider)
        {
            open = false;
        }

		public override void OnAdded(EntityBase Entity)
		{
			base.OnAdded(Entity);
			InitializePropertyBag();
		}

		public void InitializePropertyBag()
		{
			// Repeat calls skip property creation, but the animator setup after this block still
			// runs each time.
			if (!propertyBagInitialized)
			{
				//assign this at this point
				propBag = this.EntityHandle.Ref.GetComponent<CPropertyBag>();

				//tehrefore we must wait to create our properties as well.
				propBag.Ref.CreateProperty<int>(PropertyBagNameDoorCollectableValue, "", "", true, false);
				propBag.Ref.FriendlyNameMapping[PropertyBagNameDoorCollectableValue] = "Collectable Fee      ";
				this.doorCollectableValue = propBag.Ref.GetProperty<int>(PropertyBagNameDoorCollectableValue);
				propBag.Ref.ToolTipMapping[PropertyBagNameDoorCollectableValue] = "This is the number of coins it will take to open this door. If you have any coins here then you will be able to open it without a key. If you have 0 coins here then it will only open with a key.";

				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDoorOpenAnimation, "", "", true, false);
				propBag.Ref.FriendlyNameMapping[PropertyBagNameDoorClosedAnimation] = "Closed    ";

				propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDoorClosedAnimation, "", "", true, false);
				this.closedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDoorClosedAnimation);
				propBag.Ref.FriendlyNameMapping[PropertyBagNameDoorOpenAnimation] = "Open      ";

				propBag.Ref.CreateProperty<ObjectHandle<AudioClip>>(PropertyNameOpenDoorSound, "", "", true, false);
				this.openSound = propBag.Ref.GetProperty<ObjectHandle<AudioClip>>(PropertyNameOpenDoorSound);
				this.openAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameDoorOpenAnimation);
				propBag.Ref.FriendlyNameMapping[PropertyNameOpenDoorSound] = "Opened      ";

				propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameDoorKey, "", "", true, false);
				propBag.Ref.FriendlyNameMapping[PropertyBagNameDoorKey] = "Door Key   ";
				propBag.Ref.ToolTipMapping[PropertyBagNameDoorKey] = "If left blank door will take any key.";

				this.doorKey = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameDoorKey);
			}
			// Set outside the if, so it stays true on every later call as well.
			this.propertyBagInitialized = true;

			CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
			// Nothing is started when the entity has no sprite animator or the closed-animation
			// property holds no handle.
			if ((animator != null) && (this.closedAnimationProperty.Value != null))
			{
				if (this.closedAnimationProperty.Value.ReferenceIsValid)
				{
					// The handle comes from the asset cache and is stored as the animator's
					// default before it is started.
					animator.DefaultAnimation = this.systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<SpriteAnimation>(this.closedAnimationProperty.Value.Ref);
					animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
				}
			}
		}

		public override void Update(GameTime time)
        {
            base.Update(time);
			
			CSpriteAnimator animator = this.EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;

			// Keeps checking every frame until a valid collider is present, then subscribes once;
			// collisionRegistered stops a second subscription.
			if (!this.collisionRegistered)
			{
				// Looks the collider up by base type, so any component that implements
				// IComponentCollider will match.
				ObjectHandle component = this.EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
				if (component != null)
				{
					if (component.ReferenceIsValid)
					{
						IComponentCollider realCol = component.BaseRef as IComponentCollider;
						realCol.EntityCollisionEvent += RealCol_EntityCollisionEvent;
						this.collisionRegistered = true;
					}
				}
			}

			// We have just added to the entity.
			// so intialize our properties inside here if we are not already initalized i.e.
			// when added via the editor
			if (!this.propertyBagInitialized && (this.propBag == null))
			{
				this.InitializePropertyBag();

				if (this.propBag == null)
				{ return; } // THERE IS NO MORE INITIALIZATION TO BE DONE AND WE MUST WAIT!
			}

			//Immediately set what the animations do.
			if (!this.open)
			{
				// The closed animation is only started when the property holds a valid handle.
				if (this.closedAnimationProperty.Value != null && this.closedAnimationProperty.Value.ReferenceIsValid)
					animator.StartAnimation(this.closedAnimationProperty.Value.Ref, false, true, false, false, false);
				// Then we can wait for collisions
			}
			else
			{
				if (this.dying)
				{
					// This is called on every dying frame, not only once when the door opens.
					animator.StartAnimation(this.openAnimationProperty.Value.Ref, false, false, true, false, false);
					this.dyingtimepassed += time.ElapsedGameTime.TotalMilliseconds;
					
					if (this.openSound != null && this.openSound.Value != null && this.openSound.Value.ReferenceIsValid && (collectSoundStarted == false))
					{
						this.systemProvider.GetSystem<IAudioManagerSystem>().PlayAudioClip(this.openSound.Value.Ref, false, false);
						collectSoundStarted = true;
					}

					// MaxDuration is multiplied by 1000 to compare with the millisecond total. For
					// example, a length of 0.5 gives 500 ms, so at about 16.7 ms per frame the
					// entity is removed after roughly 30 frames.
					if (this.dyingtimepassed > (animator.CurrentAnimation.Ref.MaxDuration * 1000) && dead == false)
					{
						EntityHandle.Ref.ParentScene.Ref.RemoveEntity(this.EntityHandle);
						// Removes the entity from its scene first, then passes this behavior to
						// the asset cache for a forced unload.
						systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                        dead = true;
                    }
				}
			}
            
        }

		/// <summary>
		/// Attached in Update once a collider is found; its body is empty, so collisions change no
		/// door state here.
		/// </summary>
		private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
		{ }


		public void openDoor()
		{
			// Calling this again has no effect; only the first call starts the dying sequence in
			// Update.
			if (open == false)
            {
				open = true;
				dying = true;
            }
		}

		/// <summary>
		/// Returns the coin fee set in the bag; the tooltip treats 0 as meaning the door opens only
		/// with a key.
		/// </summary>
		public int getCollectableValue()
        {
			return doorCollectableValue.Value;
        }

		/// <summary>
		/// True whenever the key property holds a handle, valid or not, and false when it holds
		/// none.
		/// </summary>
		public bool CheckForKey()
        {
			if (doorKey != null)
            {
				if (doorKey.Value != null)
                {
					//we do not want to handle the case where a door key reference is not valid
					//because when the tool opens it up under the hood it dosnt report that the object reference is no longer valid
					//in this case we can treat it as if it doesnt hav ea door key and let the player pay the default price
					return true;
                }
            }
			return false;
        }

		public void OpenWithKey(System.Collections.Generic.Dictionary<ulong, int> objects)
        {
			// Expects CheckForKey to have returned true, because a null doorKey.Value would throw
			// at reffable.Ref.
			ObjectHandle<PrefabWrapper> reffable  = doorKey.Value;
			PrefabWrapper instance = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(reffable.Ref);

			// The wrapped object's own origin provider is used to get an entity handle for the new
			// prefab instance.
			ObjectHandle<EntityBase> realbase = (ObjectHandle<EntityBase>)instance.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(instance.WrappedObject.BaseRef);
			
			ObjectHandle<CKeyBehavior> isKey = realbase.Ref.GetComponent<CKeyBehavior>();
			if (isKey != null && isKey.Ref != null)
            {
				// The id comes from the ParentTwinPrefabInstance's key component, not from the
				// instance just created, so the dictionary must be keyed by that asset id.
				CKeyBehavior asKeyComponent = isKey.Ref.ParentTwinPrefabInstance.BaseRef as CKeyBehavior;

				ulong idToKeep = asKeyComponent.SerializedAssetId;
				if (objects.ContainsKey(idToKeep))
                {
					// Entries are counts of held keys. A count of 2 drops to 1 and the door opens;
					// a count of 1 is removed and the door opens. A missing id or a count of 0
					// leaves the door closed.
					if (objects[idToKeep] > 0)
                    {
						objects[idToKeep] -= 1;
						if (objects[idToKeep] <= 0)
                        {
							objects.Remove(idToKeep);
                        }
						openDoor();
                    }
                }
            }

			
		}
	}
}
