/*
 * Turns an entity into a fetch-quest giver: it shows a dialogue panel when a player touches it,
 * takes a set number of quest items from that player, then drops a reward and removes itself.
 * OnAdded seeds the entity's property bag with editor-facing settings and caches handles to them.
 * Update hooks the collider's collision event on the first frame a collider is found, and drives
 * the panel and animations only between LevelStart and LevelEnd. The collision handler records the
 * touching player and, once the quest has started, checks and deducts that player's items. The
 * hasQuest, questStarted, questFinished, touchingPlayer and turnOnNPCUI flags are shared by the
 * handler and Update, and they move the NPC from first talk, to started, to finished, to removal.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Physics;
using Rectangle = Microsoft.Xna.Framework.Rectangle;

namespace CaldaTra.TEMP_POCKET_STUFF
{
    /// <summary>
    /// Component that is also a game-state message handler, so LevelStart and LevelEnd switch its
    /// per-frame quest logic on and off.
    /// </summary>
    public class CQuestNPC : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Keys into the entity's CPropertyBag. InitializePropertyBag both creates and looks up
        /// each property by these exact strings, so a key must match in both places.
        /// </summary>
        public const string PropertyNameQuestStartText = "NPC Quest Start Text";

        public const string PropertyNameQuestEndText = "NPC Quest End Text";

        public const string PropertyBagNameNPCDefaultAnimation = "NPC Default Animation";

        public const string PropertyBagNameTouchingAnimation = "CNPCPlayerTouchingAnimation";

        public const string PropertyBagNamePortraitAnimation = "CNPCPlayerPortraitAnimation";

        public const string PropertyBagNameQuestItem = "QuestItemProperty";

        public const string PropertyBagNameQuestReward = "QuestObjectProperty";

        public const string PropertyBagNameQuestFinishedAnimation = "CNPCQuestFinishedAnimation";
        public const string PropertyBagNameQuestStartedAnimation = "CNPCQuestStartedAnimation";

        /// <summary>
        /// Key for how many quest items the player must hand over. The property is created with a
        /// default of 1.
        /// </summary>
        public const string PropertyBagNameQuestObjectCount = "Number of Quest Objects";

        /// <summary>
        /// Starts true and is cleared only after a finished quest's last visit ends. While it is
        /// false and no player is touching, Update drops the reward and removes the NPC.
        /// </summary>
        private bool hasQuest = true;

        /// <summary>
        /// Stays null until InitializePropertyBag runs. Update calls the initializer again and
        /// returns early while it is still null.
        /// </summary>
        private ObjectHandle<CPropertyBag> propBag;
        public Property<string> questStartTextProperty;
        public Property<string> questEndTextProperty;
        //Holds the animation that should play normally
        Property<ObjectHandle<SpriteAnimation>> idleAnimationProperty;

        //Holds the animation that should play as NPC gets touched
        public Property<ObjectHandle<SpriteAnimation>> touchingAnimationProperty;

        /// <summary>
        /// Supplies the panel's portrait animation and icon. The icon falls back to the idle
        /// animation's texture when this is unset.
        /// </summary>
        public Property<ObjectHandle<SpriteAnimation>> portraitAnimationProperty;

        /// <summary>
        /// Prefab that dropQuestReward spawns at the NPC's position once the quest is complete.
        /// </summary>
        Property<ObjectHandle<PrefabWrapper>> questReward;

        /// <summary>
        /// Prefab that the collision handler instantiates only to learn the asset id under which
        /// players count this item.
        /// </summary>
        Property<ObjectHandle<PrefabWrapper>> questItem;

        public Property<ObjectHandle<SpriteAnimation>> questFinishedAnimationProperty;

        public Property<ObjectHandle<SpriteAnimation>> questStartedAnimationProperty;

        /// <summary>
        /// Number of items required. It is read through getQuestObjectsRequiredCount, which falls
        /// back to 1 while the property is unbound.
        /// </summary>
        Property<int> questObjectCount;

        /// <summary>
        /// Toggled by LevelStart and LevelEnd. While false, Update only does setup work and skips
        /// all quest behaviour.
        /// </summary>
        private bool gameRunning = false;

        /// <summary>
        /// Lets InitializePropertyBag create the properties only once, even though both OnAdded and
        /// Update may call it.
        /// </summary>
        private bool propertyBagInitialized = false;
        /// <summary>
        /// Re-fetched on every Update, so a replaced animator component is picked up on the next
        /// frame.
        /// </summary>
        private CSpriteAnimator animator;
        /// <summary>
        /// Cached by InitializePropertyBag and read by getPosition for the distance check against
        /// the player.
        /// </summary>
        private CTransform transform;

        /// <summary>
        /// Set once the collision handler is subscribed, so repeated Updates do not add the handler
        /// more than once.
        /// </summary>
        private bool collisionRegistered = false;
        /// <summary>
        /// Fetched lazily on the first running frame, and its mass is set to 0 at that point only.
        /// </summary>
        private ObjectHandle<CRigidBody> rigidBody;

        /// <summary>
        /// Set by the collision handler when a supported player touches the NPC. Update clears it
        /// once the player moves more than 1 unit away.
        /// </summary>
        public bool touchingPlayer = false;

        /// <summary>
        /// True while the panel is shown for the current visit, so the panel's content is filled in
        /// only once per visit.
        /// </summary>
        public bool turnOnNPCUI { get; private set; } = false;

        /// <summary>
        /// Set when the player walks away from the first conversation. Item checks in the collision
        /// handler start only after that.
        /// </summary>
        public bool questStarted = false;

        /// <summary>
        /// Set by the collision handler when the player has enough items. It switches Update to the
        /// end text and then to removal.
        /// </summary>
        public bool questFinished = false;

        /// <summary>
        /// Last player entity that touched the NPC. Update reads its transform to measure the
        /// distance to it.
        /// </summary>
        private EntityBase currentPlayer = null;

        /// <summary>
        /// Item count last read from the touching player, taken before any deduction.
        /// </summary>
        public int questPlayerObjectCount = 0;

        private Vector2 direction;

        /// <summary>
        /// Panel model obtained from GenericPlayerFunctions on the first running frame that yields
        /// one. Every panel and item-counter call goes through it.
        /// </summary>
        public GenericUIButtonOverlayModel UIModel { get; private set; }

        public CQuestNPC(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        /// <summary>
        /// Runs the base setup first so EntityHandle is available, then builds the property bag.
        /// </summary>
        public override void OnAdded(EntityBase Entity)
        {
            base.OnAdded(Entity);
            InitializePropertyBag();
        }

        /// <summary>
        /// Creates the ten quest properties on the entity's existing CPropertyBag with their
        /// defaults, editor labels and tooltips, and caches handles to them. On every call it then
        /// refreshes the animator and transform and starts the idle animation when one is set. It
        /// relies on the entity already having a CPropertyBag component.
        /// </summary>
        public void InitializePropertyBag()
        {
            if (!propertyBagInitialized)
            {
                propBag = EntityHandle.Ref.GetComponent<CPropertyBag>();
                // Text defaults are short greetings, asset handles default to null, and the item
                // count defaults to 1. All ten properties are created with the same three boolean
                // flags.
                propBag.Ref.CreateProperty<string>(PropertyNameQuestStartText, "", "", true, false, false, "Hello!");
                propBag.Ref.CreateProperty<string>(PropertyNameQuestEndText, "", "", true, false, false, "Thanks!");
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameNPCDefaultAnimation, "",
                    "", true, false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameQuestReward, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameQuestItem, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameQuestFinishedAnimation, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameQuestStartedAnimation, "", "", true,
                    false, false, null);
                propBag.Ref.CreateProperty<int>(PropertyBagNameQuestObjectCount, "", "", true,
                    false, false, 1);

                // Display labels for the editor. The padding spaces are part of the label strings.
                propBag.Ref.FriendlyNameMapping[PropertyBagNameNPCDefaultAnimation] = "Default      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameTouchingAnimation] = "Interact      ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNamePortraitAnimation] = "Portrait Icon ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameQuestFinishedAnimation] = "Quest Finished ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameQuestStartedAnimation] = "Quest Started ";
                propBag.Ref.FriendlyNameMapping[PropertyNameQuestStartText] = "Quest Start Text       ";
                propBag.Ref.FriendlyNameMapping[PropertyNameQuestEndText] = "Quest End Text       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameQuestItem] = "Item to Collect   ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameQuestReward] = "Quest Reward       ";
                propBag.Ref.FriendlyNameMapping[PropertyBagNameQuestObjectCount] = "Number of Items ";

                // Only the item, reward, text and count properties get tooltips. The animation
                // properties have labels only.
                propBag.Ref.ToolTipMapping[PropertyBagNameQuestItem] = "This is the object player needs to finish the quest.";
                propBag.Ref.ToolTipMapping[PropertyBagNameQuestReward] = "This is the object player gets for finishing the quest.";
                propBag.Ref.ToolTipMapping[PropertyNameQuestStartText] = "The text you want your npc to have the first time it's talked to.";
                propBag.Ref.ToolTipMapping[PropertyNameQuestEndText] = "The text you want to play once the quest is done.";
                propBag.Ref.ToolTipMapping[PropertyBagNameQuestObjectCount] = "The number of quest items needed to complete the quest.";

                // Cached so Update and the getters do not look properties up by name each frame.
                // The false argument is passed the same way for every lookup.
                touchingAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameTouchingAnimation, false);
                idleAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameNPCDefaultAnimation, false);
                portraitAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNamePortraitAnimation, false);
                questFinishedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameQuestFinishedAnimation, false);
                questStartedAnimationProperty = propBag.Ref.GetProperty<ObjectHandle<SpriteAnimation>>(PropertyBagNameQuestStartedAnimation, false);
                questItem = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameQuestItem, false);
                questReward = propBag.Ref.GetProperty<ObjectHandle<PrefabWrapper>>(PropertyBagNameQuestReward, false);
                questStartTextProperty = propBag.Ref.GetProperty<string>(PropertyNameQuestStartText, false);
                questEndTextProperty = propBag.Ref.GetProperty<string>(PropertyNameQuestEndText, false);
                questObjectCount = propBag.Ref.GetProperty<int>(PropertyBagNameQuestObjectCount, false);
            }
            // Set outside the block, so later calls skip property creation but still refresh the
            // animator and transform below.
            propertyBagInitialized = true;
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            transform = EntityHandle.Ref.GetComponent<CTransform>().Ref;
            // The idle animation becomes the animator's default only when an animator exists and
            // the handle is set and still valid. Otherwise the animator keeps whatever default it
            // already had.
            if (animator != null && idleAnimationProperty.Value != null && idleAnimationProperty.Value.ReferenceIsValid)
            {
                // The handle is requested through the asset cache system rather than used
                // directly. The resulting handle is then started as the default animation.
                animator.DefaultAnimation =
                    systemProvider.GetSystem<IAssetCacheSystem>()
                        .RequestHandleForAsset<SpriteAnimation>(idleAnimationProperty.Value.Ref);
                animator.StartAnimation(animator.DefaultAnimation.Ref, false, true, false, false, false);
            }
        }

        /// <summary>
        /// Per-frame driver. Setup steps come first (animator, collision hook, property bag), and
        /// quest behaviour runs only while gameRunning is true and a UI model exists.
        /// </summary>
        public override void Update(GameTime time)
        {
            base.Update(time);
            animator = EntityHandle.Ref.GetComponent<CSpriteAnimator>().Ref;
            // The collider is looked up by its base interface, so any collider type works. If none
            // is present yet, the attempt repeats on the next frame.
            if (!collisionRegistered)
            {
                ObjectHandle colliderRef = EntityHandle.Ref.GetComponentOfBaseType(typeof(IComponentCollider));
                if (colliderRef != null && colliderRef.ReferenceIsValid)
                {
                    IComponentCollider col = colliderRef.BaseRef as IComponentCollider;
                    col.EntityCollisionEvent += RealCol_EntityCollisionEvent;
                    collisionRegistered = true;
                }
            }
            // Covers the case where OnAdded ran before the property bag component existed. With no
            // property bag there is nothing to configure, so the frame ends here.
            if (propBag == null)
            {
                InitializePropertyBag();
                if (propBag == null)
                {
                    return;
                }
            }
            if (gameRunning)
            {
                // Done once, the first time the level is running, because rigidBody is non-null
                // afterwards.
                if (rigidBody == null)
                {
                    rigidBody = EntityHandle.Ref.GetComponent<CRigidBody>();
                    rigidBody.Ref.Mass = 0;
                }
                // Without a panel model, no dialogue can be shown, so the frame ends early and the
                // lookup is retried next frame.
                if (UIModel == null)
                {
                    UIModel = GenericPlayerFunctions.SetUIModel(EntityHandle.Ref.Engine, systemProvider);
                    if (UIModel == null)
                    {
                        return;
                    }
                }
                // Called on every running frame once the quest is finished, whether or not a
                // player is touching.
                if (questFinished && questFinishedAnimationProperty.Value != null)
                {
                    animator.StartAnimation(questFinishedAnimationProperty.Value.Ref, false, true, false, false, false);
                }
                // Entered only while a player is recorded as touching. Leaving clears
                // touchingPlayer, so this block, including the animation branches below, runs from
                // a collision until the frame the player is judged gone.
                if (touchingPlayer && currentPlayer != null)
                {
                    // The interact animation is used during visits before the quest is finished.
                    if (!questFinished && touchingAnimationProperty.Value != null)
                    {
                        animator.StartAnimation(touchingAnimationProperty.Value.Ref, false, true, false, false, false);
                    }
                    // Visit before the quest is complete: show the start text, and count the quest
                    // as started when the player walks away.
                    if (!questFinished && hasQuest)
                    {
                        ObjectHandle<CTransform> playerTransform = currentPlayer.GetComponent<CTransform>();
                        // Fills and opens the panel only on the first frame of the visit. Later
                        // frames only do the distance check.
                        if (!turnOnNPCUI)
                        {
                            UIModel.setNPCInfo(getQuestNPCIcon(), getQuestNPCIconSourceRect(), getQuestStartNPCText());
                            // The portrait animation is resolved through the asset cache. When no
                            // portrait is set, the panel keeps its previous animation.
                            ObjectHandle<SpriteAnimation> anim = portraitAnimationProperty.Value == null ? null : systemProvider.GetSystem<IAssetCacheSystem>()
                                .RequestHandleForAsset<SpriteAnimation>(portraitAnimationProperty.Value.Ref);
                            if (anim != null)
                            {
                                UIModel.setNPCAniamtion(anim);
                            }
                            UIModel.showNPCPanel();
                            turnOnNPCUI = true;
                        }
                        // The distance is measured in the XY plane only. For example, player (103,
                        // 100) and NPC (100, 100) give a distance of 3, which is over 1, so the
                        // visit ends.
                        Vector3 a = playerTransform.Ref.Position;
                        Vector2 b = getPosition();

                        Vector2 subtractVals = new Vector2(a.X - b.X, a.Y - b.Y);

                        float distLength = (float)Math.Sqrt((double)(subtractVals.X * subtractVals.X) +
                              (double)(subtractVals.Y * subtractVals.Y));
                        if (distLength > 1f)
                        {
                            // Ending the visit closes the panel and resets turnOnNPCUI, so the
                            // next touch opens it again. Setting questStarted enables the item
                            // check on the next collision.
                            touchingPlayer = false;
                            turnOnNPCUI = false;
                            UIModel.hideNPCPanel();
                            questStarted = true;
                        }
                    }

                    // Visit after the items were handed over: show the end text instead of the
                    // start text.
                    if (questFinished)
                    {
                        ObjectHandle<CTransform> playerTransform = currentPlayer.GetComponent<CTransform>();
                        if (!turnOnNPCUI)
                        {
                            // Same panel setup as the first visit, but with the end text. It also
                            // runs only once per visit.
                            UIModel.setNPCInfo(getQuestNPCIcon(), getQuestNPCIconSourceRect(), getQuestEndNPCText());
                            ObjectHandle<SpriteAnimation> anim = portraitAnimationProperty.Value == null ? null : systemProvider.GetSystem<IAssetCacheSystem>()
                                .RequestHandleForAsset<SpriteAnimation>(portraitAnimationProperty.Value.Ref);
                            if (anim != null)
                            {
                                UIModel.setNPCAniamtion(anim);
                            }
                            UIModel.showNPCPanel();
                            turnOnNPCUI = true;
                        }
                        Vector3 a = playerTransform.Ref.Position;
                        Vector2 b = getPosition();

                        Vector2 subtractVals = new Vector2(a.X - b.X, a.Y - b.Y);

                        float distLength = (float)Math.Sqrt((double)(subtractVals.X * subtractVals.X) +
                              (double)(subtractVals.Y * subtractVals.Y));
                        // Leaving after the quest is finished clears hasQuest. In that same frame,
                        // the removal check below then fires.
                        if (distLength > 1f)
                        {
                            touchingPlayer = false;
                            turnOnNPCUI = false;
                            UIModel.hideNPCPanel();
                            hasQuest = false;
                        }
                    }
                    else if (questStarted && !touchingPlayer)
                    {
                        // Reached in the frame the player leaves with the quest started but not
                        // finished, and switches the NPC to its quest-started animation.
                        animator.StartAnimation(questStartedAnimationProperty.Value.Ref, false, true, false, false,
                            false);
                    }
                    else if (questFinished && hasQuest && !touchingPlayer)
                    {
                        questStarted = false;
                        animator.StartAnimation(questFinishedAnimationProperty.Value.Ref, false, true, false, false,
                            false);
                        if (questReward != null && questReward.Value != null)
                        {
                            hasQuest = false;
                        }
                    }
                    else if (!questStarted && !questFinished && !touchingPlayer)
                    {
                        animator.StartAnimation(idleAnimationProperty.Value.Ref, false, true, false, false, false);
                    }

                    // Completes the quest: spawns the reward, lowers the panel's item counter and
                    // removes this NPC. For example, a counter of 5 with 3 required leaves 2.
                    if (!hasQuest && !touchingPlayer)
                    {
                        dropQuestReward();
                        int questObjectsLeft = UIModel.getQuestObjectsNumber();
                        questObjectsLeft -= getQuestObjectsRequiredCount();
                        UIModel.setQuestObjectsNumber(questObjectsLeft);
                        // The entity leaves its parent scene first, and then the asset cache is
                        // told to unload this component.
                        EntityHandle.Ref.ParentScene.Ref.RemoveEntity(EntityHandle);
                        systemProvider.GetSystem<IAssetCacheSystem>().ForceUnload(this);
                    }
                }
            }
        }
        /// <summary>
        /// Called by the collider for each collision. It checks the other entity for each of five
        /// player component types and runs the same item logic for any it has. Because the first
        /// successful block sets questFinished, later blocks on the same event skip the check, so
        /// items are taken at most once.
        /// </summary>
        private void RealCol_EntityCollisionEvent(object sender, EntityCollisionEventArgs e)
        {
            // All five lookups happen up front. An entity lacking a type gets a null or invalid
            // handle, and that type's block is skipped.
            ObjectHandle<PlatformingPlayer> colRefPlat = e.CollidedEntity.GetComponent<PlatformingPlayer>();

            ObjectHandle<CShootingPlayer_V2> colRefShooting = e.CollidedEntity.GetComponent<CShootingPlayer_V2>();

            ObjectHandle<CRPGPlayer> colRefRPG = e.CollidedEntity.GetComponent<CRPGPlayer>();

            ObjectHandle<CRPGPlayer_SpriteBased> colRefRPGSpriteBased = e.CollidedEntity.GetComponent<CRPGPlayer_SpriteBased>();

            ObjectHandle<CMazePlayer> colRefMaze = e.CollidedEntity.GetComponent<CMazePlayer>();

            // Any touch by a platforming player marks it as the current player. Items are only
            // checked once the quest has started and not yet finished.
            if (colRefPlat != null && colRefPlat.ReferenceIsValid)
            {
                touchingPlayer = true;
                currentPlayer = e.CollidedEntity;
                // Needs a configured quest item prefab that still resolves. Without one, the touch
                // only opens or keeps the dialogue.
                if (questStarted && !questFinished && questItem != null && questItem.Value != null && questItem.Value.Ref != null)
                {
                    ObjectHandle<PrefabWrapper> objTemplate = questItem.Value;
                    // A fresh instance of the item prefab is created only to reach its QuestObject
                    // component. That instance is not added to the scene here.
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objTemplate.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    ObjectHandle<QuestObject> qObjectRef = activeInWorldObject.Ref.GetComponent<QuestObject>();
                    if (qObjectRef != null && qObjectRef.Ref != null)
                    {
                        // The id is read from the parent twin prefab instance. It is the key under
                        // which the player's ObjectsHeld dictionary counts collected items.
                        QuestObject test = qObjectRef.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                        ulong objSerializedID = test.SerializedAssetId;
                        // For example, with 3 required and 5 held, the count drops to 2 and the
                        // quest finishes. With 2 held, nothing changes and the quest stays open.
                        if (colRefPlat.Ref.ObjectsHeld.ContainsKey(objSerializedID))
                        {
                            questPlayerObjectCount = colRefPlat.Ref.ObjectsHeld[objSerializedID];
                            if (questPlayerObjectCount >= questObjectCount.Value)
                            {
                                colRefPlat.Ref.ObjectsHeld[objSerializedID] -= questObjectCount.Value;
                                // An entry brought to exactly zero is removed rather than kept at
                                // 0.
                                if (colRefPlat.Ref.ObjectsHeld[objSerializedID] <= 0)
                                {
                                    colRefPlat.Ref.ObjectsHeld.Remove(objSerializedID);
                                }
                                questFinished = true;
                            }
                        }
                    }
                    else
                    {
                        // Without a QuestObject component on the item, the player's plain
                        // questItemCount counter is used instead, with the same compare and
                        // subtract.
                        questPlayerObjectCount = colRefPlat.Ref.questItemCount;
                        if (questPlayerObjectCount >= questObjectCount.Value)
                        {
                            colRefPlat.Ref.questItemCount -= questObjectCount.Value;
                            questFinished = true;
                        }
                    }
                }
            }

            // Same touch and item logic as the platforming block, for a shooting player.
            if (colRefShooting != null && colRefShooting.ReferenceIsValid)
            {
                touchingPlayer = true;
                currentPlayer = e.CollidedEntity;
                if (questStarted && !questFinished && questItem != null && questItem.Value != null && questItem.Value.Ref != null)
                {
                    ObjectHandle<PrefabWrapper> objTemplate = questItem.Value;
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objTemplate.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    ObjectHandle<QuestObject> qObjectRef = activeInWorldObject.Ref.GetComponent<QuestObject>();
                    if (qObjectRef != null && qObjectRef.Ref != null)
                    {
                        QuestObject test = qObjectRef.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                        ulong objSerializedID = test.SerializedAssetId;
                        if (colRefShooting.Ref.ObjectsHeld.ContainsKey(objSerializedID))
                        {
                            questPlayerObjectCount = colRefShooting.Ref.ObjectsHeld[objSerializedID];
                            if (questPlayerObjectCount >= questObjectCount.Value)
                            {
                                colRefShooting.Ref.ObjectsHeld[objSerializedID] -= questObjectCount.Value;
                                if (colRefShooting.Ref.ObjectsHeld[objSerializedID] <= 0)
                                {
                                    colRefShooting.Ref.ObjectsHeld.Remove(objSerializedID);
                                }
                                questFinished = true;
                            }
                        }
                    }
                    else
                    {
                        questPlayerObjectCount = colRefShooting.Ref.questItemCount;
                        if (questPlayerObjectCount >= questObjectCount.Value)
                        {
                            colRefShooting.Ref.questItemCount -= questObjectCount.Value;
                            questFinished = true;
                        }
                    }
                }
            }

            // Same touch and item logic, for an RPG player.
            if (colRefRPG != null && colRefRPG.ReferenceIsValid)
            {
                touchingPlayer = true;
                currentPlayer = e.CollidedEntity;
                if (questStarted && !questFinished && questItem != null && questItem.Value != null && questItem.Value.Ref != null)
                {
                    ObjectHandle<PrefabWrapper> objTemplate = questItem.Value;
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objTemplate.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    ObjectHandle<QuestObject> qObjectRef = activeInWorldObject.Ref.GetComponent<QuestObject>();
                    if (qObjectRef != null && qObjectRef.Ref != null)
                    {
                        QuestObject test = qObjectRef.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                        ulong objSerializedID = test.SerializedAssetId;
                        if (colRefRPG.Ref.ObjectsHeld.ContainsKey(objSerializedID))
                        {
                            questPlayerObjectCount = colRefRPG.Ref.ObjectsHeld[objSerializedID];
                            if (questPlayerObjectCount >= questObjectCount.Value)
                            {
                                colRefRPG.Ref.ObjectsHeld[objSerializedID] -= questObjectCount.Value;
                                if (colRefRPG.Ref.ObjectsHeld[objSerializedID] <= 0)
                                {
                                    colRefRPG.Ref.ObjectsHeld.Remove(objSerializedID);
                                }
                                questFinished = true;
                            }
                        }
                    }
                    else
                    {
                        questPlayerObjectCount = colRefRPG.Ref.questItemCount;
                        if (questPlayerObjectCount >= questObjectCount.Value)
                        {
                            colRefRPG.Ref.questItemCount -= questObjectCount.Value;
                            questFinished = true;
                        }
                    }
                }
            }

            // Same touch and item logic, for the sprite-based RPG player.
            if (colRefRPGSpriteBased != null && colRefRPGSpriteBased.ReferenceIsValid)
            {
                touchingPlayer = true;
                currentPlayer = e.CollidedEntity;
                if (questStarted && !questFinished && questItem != null && questItem.Value != null && questItem.Value.Ref != null)
                {
                    ObjectHandle<PrefabWrapper> objTemplate = questItem.Value;
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objTemplate.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    ObjectHandle<QuestObject> qObjectRef = activeInWorldObject.Ref.GetComponent<QuestObject>();
                    if (qObjectRef != null && qObjectRef.Ref != null)
                    {
                        QuestObject test = qObjectRef.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                        ulong objSerializedID = test.SerializedAssetId;
                        if (colRefRPGSpriteBased.Ref.ObjectsHeld.ContainsKey(objSerializedID))
                        {
                            questPlayerObjectCount = colRefRPGSpriteBased.Ref.ObjectsHeld[objSerializedID];
                            if (questPlayerObjectCount >= questObjectCount.Value)
                            {
                                colRefRPGSpriteBased.Ref.ObjectsHeld[objSerializedID] -= questObjectCount.Value;
                                if (colRefRPGSpriteBased.Ref.ObjectsHeld[objSerializedID] <= 0)
                                {
                                    colRefRPGSpriteBased.Ref.ObjectsHeld.Remove(objSerializedID);
                                }
                                questFinished = true;
                            }
                        }
                    }
                    else
                    {
                        questPlayerObjectCount = colRefRPGSpriteBased.Ref.questItemCount;
                        if (questPlayerObjectCount >= questObjectCount.Value)
                        {
                            colRefRPGSpriteBased.Ref.questItemCount -= questObjectCount.Value;
                            questFinished = true;
                        }
                    }
                }
            }

            // Same touch and item logic, for a maze player.
            if (colRefMaze != null && colRefMaze.ReferenceIsValid)
            {
                touchingPlayer = true;
                currentPlayer = e.CollidedEntity;
                if (questStarted && !questFinished && questItem != null && questItem.Value != null && questItem.Value.Ref != null)
                {
                    ObjectHandle<PrefabWrapper> objTemplate = questItem.Value;
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(objTemplate.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    ObjectHandle<QuestObject> qObjectRef = activeInWorldObject.Ref.GetComponent<QuestObject>();
                    if (qObjectRef != null && qObjectRef.Ref != null)
                    {
                        QuestObject test = qObjectRef.Ref.ParentTwinPrefabInstance.BaseRef as QuestObject;
                        ulong objSerializedID = test.SerializedAssetId;
                        if (colRefMaze.Ref.ObjectsHeld.ContainsKey(objSerializedID))
                        {
                            questPlayerObjectCount = colRefMaze.Ref.ObjectsHeld[objSerializedID];
                            if (questPlayerObjectCount >= questObjectCount.Value)
                            {
                                colRefMaze.Ref.ObjectsHeld[objSerializedID] -= questObjectCount.Value;
                                if (colRefMaze.Ref.ObjectsHeld[objSerializedID] <= 0)
                                {
                                    colRefMaze.Ref.ObjectsHeld.Remove(objSerializedID);
                                }
                                questFinished = true;
                                return;
                            }
                        }
                    }
                    else
                    {
                        questPlayerObjectCount = colRefMaze.Ref.questItemCount;
                        if (questPlayerObjectCount >= questObjectCount.Value)
                        {
                            colRefMaze.Ref.questItemCount -= questObjectCount.Value;
                            questFinished = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Icon texture for the panel, taken from the first frame of the portrait animation, or of
        /// the idle animation when no portrait is set. It assumes the chosen animation has at least
        /// one frame.
        /// </summary>
        public ObjectHandle<STexture> getQuestNPCIcon()
        {
            ObjectHandle<SpriteAnimation> NPCIcon = portraitAnimationProperty.Value;
            if (NPCIcon != null)
            {
                return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(NPCIcon.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
            }
            return systemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<STexture>(idleAnimationProperty.Value.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceAtlas.Texture.Ref);
        }
        /// <summary>
        /// Area of the icon texture to draw, from the portrait's first frame. With no portrait, an
        /// empty 0×0 rectangle is returned.
        /// </summary>
        public Rectangle getQuestNPCIconSourceRect()
        {
            ObjectHandle<SpriteAnimation> NPCIcon = portraitAnimationProperty.Value;
            if (NPCIcon != null)
            {
                return NPCIcon.Ref.AnimationFrames[0].Ref.FrameImage.Ref.SourceRectangle;
            }
            return new Rectangle(0, 0, 0, 0);
        }

        /// <summary>
        /// Position of the NPC in the XY plane, used for the leave-distance check. It falls back to
        /// (100, 100) when no transform was cached.
        /// </summary>
        public Vector2 getPosition()
        {
            if (transform != null)
            {
                return new Vector2(transform.Position.X, transform.Position.Y);
            }
            return new Vector2(100, 100);
        }

        /// <summary>
        /// Falls back to 1 when the property handle was never bound, which matches the property's
        /// default.
        /// </summary>
        public int getQuestObjectsRequiredCount()
        {
            if (questObjectCount != null)
            {
                return questObjectCount.Value;
            }
            return 1;
        }

        /// <summary>
        /// Returns the configured start text, or a fixed fallback message when the property or its
        /// value is null.
        /// </summary>
        public string getQuestStartNPCText()
        {
            if (questStartTextProperty != null && questStartTextProperty.Value != null)
            {
                return questStartTextProperty.Value;
            }
            return "Something is broken if you could tell quietpelican in the discord server that this happened that would be so nice.";
        }
        /// <summary>
        /// Returns the configured end text, or the same fixed fallback message.
        /// </summary>
        public string getQuestEndNPCText()
        {
            if (questEndTextProperty != null && questEndTextProperty.Value != null)
            {
                return questEndTextProperty.Value;
            }
            return "Something is broken if you could tell quietpelican in the discord server that this happened that would be so nice.";
        }

        /// <summary>
        /// Instantiates the reward prefab and places it at the NPC's X and Y with Z set to 0, then
        /// adds it to the NPC's parent scene. Nothing happens when no reward is configured.
        /// </summary>
        private void dropQuestReward()
        {
            if (questReward != null)
            {
                ObjectHandle<PrefabWrapper> qReward = questReward.Value;
                if (questReward != null && questReward.Value != null)
                {
                    PrefabWrapper assetObject = systemProvider.GetSystem<IAssetCacheSystem>().InstantiatePrefabFromProjectPrefab(qReward.Ref);
                    ObjectHandle<EntityBase> activeInWorldObject = (ObjectHandle<EntityBase>)assetObject.WrappedObject.BaseRef.OriginSystemProvider.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(assetObject.WrappedObject.BaseRef);
                    activeInWorldObject.Ref.GetComponent<CTransform>().Ref.Position = new Vector3(EntityHandle.Ref.Transform.Ref.Position.X, EntityHandle.Ref.Transform.Ref.Position.Y, 0);
                    EntityHandle.Ref.ParentScene.Ref.AddEntity(activeInWorldObject);
                }
            }
        }
        /// <summary>
        /// Enables the quest behaviour in Update.
        /// </summary>
        public void LevelStart()
        {
            gameRunning = true;
        }

        /// <summary>
        /// Pauses the quest behaviour. Flags and the UI model keep their values until the next
        /// LevelStart.
        /// </summary>
        public void LevelEnd()
        {
            gameRunning = false;
        }
    }
}
