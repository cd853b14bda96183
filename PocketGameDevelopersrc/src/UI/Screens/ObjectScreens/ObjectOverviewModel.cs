/*
 * Acts as the data context of an object's overview screen, wrapping the picked entity in an
 * EntityTemplateModel that does the property editing. The back button resaves the template asset
 * through the asset cache and then goes back, handing the stored intent back when one arrived.
 * TransitionedToWithIntent supplies the ScreenManager and is the only place it is set, so every
 * handler that opens or leaves a screen relies on it having run. When a child screen returns,
 * TransitionReturnedWithIntentResult refreshes the default sprite animation from the entity's
 * animation list and then applies the child's result according to the intent's IntCode.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens
{
    public class ObjectOverviewModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Built once in the constructor and never replaced, so later code reads the same template
        /// instance.
        /// </summary>
        public TemplateEditorScreen.Models.EntityTemplateModel entityTemplateModel { get; private set; }
        public bool AsNew;
        public ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private ScreenManager ScreenManager;
        private TransitionIntent sourceIntent;
        /// <summary>
        /// Public and set from outside; it may still be null when a child screen returns, which is
        /// why it is checked before use.
        /// </summary>
        public CollisionPropertyEditorModel CollisionModel;

        public SpriteAnimation OverviewSpriteAnimation { get { return defaultSpriteAnimation; } set { defaultSpriteAnimation = value; NotifyPropertyChange("OverviewSpriteAnimation"); } }
        private SpriteAnimation defaultSpriteAnimation;
        public string PrefabName { get { return prefabName; } set { prefabName = value; NotifyPropertyChange("PrefabName"); } }
        private string prefabName;
        public string EntityName { get { return entityName; } set { entityName = value; NotifyPropertyChange("EntityName"); } }
        private string entityName;
        public string EntityType { get { return entityType; } set { entityType = value; NotifyPropertyChange("EntityType"); } }
        private string entityType;

        private EntityBase entity;

        public ObjectOverviewModel(AvailableEntityVM availableEntity, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;

            entity = availableEntity.Entity.Ref;
            // The prefab name is the name of the referenced entity and is also passed into the
            // template model as its name.
            PrefabName = availableEntity.Entity.Ref.Name;
            EntityType = availableEntity.EntityType;
            entityTemplateModel = new TemplateEditorScreen.Models.EntityTemplateModel(entity, PrefabName, LoadedGameEngine, systemProvider);
        }

        public void BackArrowButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel buttonPanel = (SpriteImagePanel)button.Children[0];
            // Sets the icon tint back to white after the press; the pressed handler below swaps
            // the sprite instead.
            buttonPanel.ImageColor = Microsoft.Xna.Framework.Color.White;

            // Resaves the template entity's asset before leaving, so edits made on this screen are
            // written out before the screen is left.
            var tileHandle = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(entityTemplateModel.TemplateEntity);
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(tileHandle);

            if (sourceIntent != null)
            {
                // Only an intent whose IntCode is 51 gets ResultValue set to true; any other
                // intent is returned unchanged.
                if (sourceIntent.IntCode == 51)
                {
                    sourceIntent.ResultValue = true;
                }
                // With an incoming intent the caller is handed it back; without one the screen
                // simply goes back.
                ScreenManager.TransitionBackReturningIntent(null, null, sourceIntent, true);
            }
            else
            {
                ScreenManager.TransitionBack(null, null, true);
            }

            // Marks the click as handled so no other control acts on the same input.
            e.InputSystem.Handled = true;
        }

        public void BackArrowButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button button = (Button)sender;
            SpriteImagePanel buttonPanel = (SpriteImagePanel)button.Children[0];
            // Swaps in the pressed arrow sprite, loaded by its special name from the asset cache.
            buttonPanel.SpriteImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
        }

        public void CollisionTooltip_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // Opens a popup over this screen; both tooltip handlers differ only in the text shown.
            GenericPopupWindow screen = new GenericPopupWindow("This editor changes the hitbox for your objects. A hitbox is an invisible box around your objects that handle collision detection.", "charles", systemProvider);
            ScreenManager.TransitionToNewScreenForControl(screen);
        }

        public void PropertyToolTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            GenericPopupWindow screen = new GenericPopupWindow("Tap on the name of a property to find out what it does and how it works.", "charles", systemProvider);
            ScreenManager.TransitionToNewScreenForControl(screen);
        }

        #region Transition Context Methods
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // Stored on every entry; the intent is kept only when it is not null, so a null intent
            // leaves any earlier one in place.
            ScreenManager = screenManager;
            //set the owner
            if (intent != null)
                sourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            //we need to update the sprite animations for the main overview
            if (!entityTemplateModel.HasAnimations)
            {
                // Re-checks for animations only when none were known, since a child screen may
                // have just created the first one.
                entityTemplateModel.ReCheckIfAnimation();
            }

            //default is always the first one
            var allAnimations = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entityTemplateModel.TemplateEntity).AllAnimationsForThisEntity();
            // Checked before indexing so an entity with no animations keeps its current default
            // instead of failing on element 0.
            if (allAnimations.Any())
            {
                // The first animation in the list becomes the default shown in both the collision
                // editor and the template model.
                SpriteAnimation NewDefaultSpriteAnimation = allAnimations[0].Ref;
                if(CollisionModel != null)
                    CollisionModel.DefaultSpriteAnimation = NewDefaultSpriteAnimation;
                if(entityTemplateModel != null)
                    entityTemplateModel.DefaultSpriteAnimation = NewDefaultSpriteAnimation;
            }

            if (intent != null)
            {
                if (intent.IntentResult == TransitionIntentResult.SUCCESS)
                {
                    // IntCode 111 carries a property model in SourceValue and the chosen
                    // SpriteAnimation in ResultValue.
                    if (intent.IntCode == 111)
                    {
                        var target = intent.SourceValue as EditableSpriteAnimationPropertyModel;
                        var spriteAnimation = intent.ResultValue as SpriteAnimation;
                        var cache = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
#pragma warning disable CS0618 // Type or member is obsolete
                        // Loads the animation by its serialized asset id to get a cache handle,
                        // resaves it, then assigns it to the property model.
                        var handle = cache.LoadObject<SpriteAnimation>(spriteAnimation.SerializedAssetId);
#pragma warning restore CS0618 // Type or member is obsolete
                        cache.ResaveAsset(handle);
                        target.SetSpriteAnimation(spriteAnimation);
                    }

                    if (intent.IntCode == 112)
                    {
                        // IntCode 112 carries an object property model and the chosen
                        // PrefabWrapper, which is set as the property's object.
                        var target = intent.SourceValue as EditableObjectPropertyModel;
                        var prefab = intent.ResultValue as PrefabWrapper;
                        target.SetObject(prefab);
                    }

                    if (intent.IntCode == 53)
                    {
                        // After IntCode 53 succeeds the template model rebuilds its animation
                        // list.
                        entityTemplateModel.UpdateAllAnimations();
                    }
                }

                if (intent.IntentResult == TransitionIntentResult.BACK)
                {
                    //find which create/select transition this was for and revert the model
                    if(intent.IntCode == 112)
                    {
                        var target = intent.SourceValue as EditableObjectPropertyModel;
                        target.nullObject();
                    }
                }
            }
        }
        #endregion
    }
}
