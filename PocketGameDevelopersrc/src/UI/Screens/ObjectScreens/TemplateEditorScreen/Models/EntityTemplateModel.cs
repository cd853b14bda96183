/*
 * Turns one entity template into the models behind the template editor. The constructor walks the
 * entity's property bag, wraps each supported property type in an editable model, and sorts those
 * models into four lists: general, physics, sound and animations. Clicks on items in the general
 * and animations lists reach this class through their TemplatePropertyListModel and open picker
 * popups on the sender's screen manager. The class also holds an asset-cache handle to a default
 * sprite animation, which is the first animation the sprite animation tool reports for the entity.
 * The remaining handlers open the sprite editor or sprite selection screen as modal screens.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens;
using PocketGameDeveloper.src.UI.Screens.SpriteBuilder;
using CaldaTra.Engine;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Audio;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.ScriptingPropertyWrappers;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using System;
using System.Linq;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models
{
	/// <summary>
	/// Represents an entity that can be edited.
	/// </summary>
	public class EntityTemplateModel : BasePropertyChangeNotifier
    {
        /// <summary>
        /// Set from SpriteAnimationTool.AnimationsForEntityAreModified in the constructor and in
        /// ReCheckIfAnimation. AddNewTileSprite_ButtonClicked forces it to true.
        /// </summary>
        bool hasAnimations = false;
        public bool HasAnimations
        {
            get { return hasAnimations; }
            set
            {
                hasAnimations = value;
                NotifyPropertyChange(nameof(HasAnimations));
            }
        }

        /// <summary>
        /// This represents all the different editable properties of the entity that came from its property bag.
        /// </summary>
        TemplatePropertyListModel editablePropertyList;
        public TemplatePropertyListModel EditablePropertyList
        {
            get { return editablePropertyList; }
            private set
            {
                editablePropertyList = value;
                NotifyPropertyChange(nameof(EditablePropertyList));
            }
        }
        /// <summary>
        /// This represents all the different editable properties of the entity that came from its property bag.
        ///
        /// See also, they are all physics. That's all this field is used for.
        /// </summary>
        TemplatePropertyListModel physicsEditablePropertyList;
        /// <summary>
        /// This represents all the different editable properties of the entity that came from its property bag.
        /// </summary>
        public TemplatePropertyListModel PhysicsEditablePropertyList
        {
            get { return physicsEditablePropertyList; }
            private set
            {
                physicsEditablePropertyList = value;
                NotifyPropertyChange(nameof(PhysicsEditablePropertyList));
            }
        }
        /// <summary>
        /// This represents all the different editable properties of the entity that came from its property bag.
        ///
        /// See also, they are all sound. That's all this field is used for.
        /// </summary>
        TemplatePropertyListModel soundEditablePropertyList;
        /// <summary>
        /// This represents all the different editable properties of the entity that came from its property bag.
        /// </summary>
        public TemplatePropertyListModel SoundEditablePropertyList
        {
            get { return soundEditablePropertyList; }
            private set
            {
                soundEditablePropertyList = value;
                NotifyPropertyChange(nameof(SoundEditablePropertyList));
            }
        }
        /// <summary>
        /// This represents all the different sprite animations.
        /// </summary>
        TemplatePropertyListModel animationsPropertyList;
        public TemplatePropertyListModel AnimationsPropertyList
        {
            get { return animationsPropertyList; }
            private set
            {
                animationsPropertyList = value;
                NotifyPropertyChange(nameof(AnimationsPropertyList));
            }
        }
        /// <summary>
        /// The default sprite animation. This is specially woven through the system everywhere.
        ///
        /// This changes when someone clicks on a animation name in the animation list.
        /// </summary>
        ObjectHandle<SpriteAnimation> defaultSpriteAnimation;
        /// <summary>
        /// The getter reads through the handle's Ref, so it relies on a handle having been
        /// assigned. The setter releases the previous handle before requesting a new one, so this
        /// model holds at most one cache handle at a time. Assigning null releases the handle and
        /// keeps nothing.
        /// </summary>
        public SpriteAnimation DefaultSpriteAnimation
        {
            get { return defaultSpriteAnimation.Ref; }
            set
            {
                if (defaultSpriteAnimation != null)
                {
                    defaultSpriteAnimation.DisposeHandle();
                }
                if (value != null)
                {
                    // The handle comes from loadedGameEngine's asset cache, so that field must be
                    // set before the setter runs. The constructor assigns it before its first
                    // assignment of this property.
                    defaultSpriteAnimation = loadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(value);
                }
                else
                {
                    defaultSpriteAnimation = null;
                }
                NotifyPropertyChange(nameof(DefaultSpriteAnimation));
            }
        }
        /// <summary>
        /// The editor tool and asset cache lookups for the entity go through this provider. The
        /// separate systemProvider is handed on to child models and screens, and it is used for the
        /// stat and the button art.
        /// </summary>
        ISystemProvider loadedGameEngine;
        public ISystemProvider LoadedGameEngine
        {
            get { return loadedGameEngine; }
            private set
            {
                loadedGameEngine = value;
                NotifyPropertyChange(nameof(LoadedGameEngine));
            }
        }
        bool isNew;
        /// <summary>
        /// Passed to ClickableImagePanelModel when the sprite editor opens.
        /// </summary>
        string prefabName;

        EntityBase templateEntity;
        public EntityBase TemplateEntity
        {
            get { return templateEntity; }
        }

        ISystemProvider systemProvider;
        /// <summary>
        /// The order of steps matters here. loadedGameEngine is stored first because the
        /// HasAnimations check and the DefaultSpriteAnimation setter both use it. The four item
        /// lists are filled before they are wrapped, because TemplatePropertyListModel subscribes
        /// only to the items it holds at construction.
        /// </summary>
        public EntityTemplateModel(EntityBase entity, string prefabName, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;

            this.templateEntity = entity;
            this.prefabName = prefabName;

            this.loadedGameEngine = loadedGameEngine;

            var spriteAnimationTool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entity);

            var doesAnimationsExistForThisEntity = spriteAnimationTool.AnimationsForEntityAreModified();
            HasAnimations = doesAnimationsExistForThisEntity;

            // The entity must carry a CPropBag component, because its Ref is dereferenced
            // directly.
            var propertyBag = entity.GetComponent<CPropertyBag>().Ref;

            NotifyingList<EditablePropertyModel> editablePropertyList = new NotifyingList<EditablePropertyModel>();
            NotifyingList<EditablePropertyModel> animationsPropertyPropertyList = new NotifyingList<EditablePropertyModel>();

            NotifyingList<EditablePropertyModel> physicsPropertyList = new NotifyingList<EditablePropertyModel>();
            NotifyingList<EditablePropertyModel> soundPropertyList = new NotifyingList<EditablePropertyModel>();

            // Each property starts with its metadata name, its metadata category and a default
            // tooltip. Any of these is replaced when the bag's mapping tables hold an entry keyed
            // by the metadata name.
            foreach (var property in propertyBag.AllProperties)
            {
                var propertyFriendlyName = property.BaseMetadata.Name;
                var propertyCategory = property.BaseMetadata.Category;
                var propertyTooltip = "This object was either made before tool tips were invented OR we forgot to put a tool tip on it.";

                if (propertyBag.FriendlyNameMapping.ContainsKey(property.BaseMetadata.Name))
                {
                    propertyFriendlyName = propertyBag.FriendlyNameMapping[property.BaseMetadata.Name];
                }

                if (propertyBag.ToolTipMapping.ContainsKey(property.BaseMetadata.Name))
                {
                    propertyTooltip = propertyBag.ToolTipMapping[property.BaseMetadata.Name];
                }

                if (propertyBag.PropertyCategory.ContainsKey(property.BaseMetadata.Name))
                {
                    propertyCategory = propertyBag.PropertyCategory[property.BaseMetadata.Name];
                }

                // The type checks run in order, and a property whose type matches none of them
                // gets no model and is not shown. Only float properties are split by category. A
                // float whose category is exactly "CPropBagCategory_physics" gets setTickCount(1f)
                // and goes to the physics list. A float in any other category goes to the general
                // list.
                if (property is Property<float>)
                {
                    var editablePropertyItem = new EditableFloatPropertyModel((Property<float>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    if (propertyCategory == "CPropBagCategory_physics")
                    {
                        editablePropertyItem.setTickCount(1f);
                        physicsPropertyList.Add(editablePropertyItem);
                    }
                    else
                    {
                        editablePropertyList.Add(editablePropertyItem);
                    }
                }
                else if (property is Property<int>)
                {
                    var editablePropertyItem = new EditableIntPropertyModel((Property<int>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    editablePropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<Vector2>)
                {
                    var editablePropertyItem = new EditableVectorTwoPropertyModel((Property<Vector2>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    editablePropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<bool>)
                {
                    var editablePropertyItem = new EditableBoolPropertyModel((Property<bool>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    editablePropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<string>)
                {
                    var editablePropertyItem = new EditableStringPropertyModel((Property<string>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    editablePropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<ObjectHandle<AudioClip>>)
                {
                    var editablePropertyItem = new AudioClipPropertyEditorModel((Property<ObjectHandle<AudioClip>>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    soundPropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<AudioClipToPlayScriptProperty>)
                {
					var editablePropertyItem = new GenericAudioPropertyEditorModel((Property<AudioClipToPlayScriptProperty>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

					soundPropertyList.Add(editablePropertyItem);
				}
				else if (property is Property<ObjectHandle<SpriteAnimation>>)
                {
                    var editablePropertyItem = new EditableSpriteAnimationPropertyModel((Property<ObjectHandle<SpriteAnimation>>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    animationsPropertyPropertyList.Add(editablePropertyItem);
                }
                else if (property is Property<ObjectHandle<PrefabWrapper>>)
                {
                    /// We don't want to display the prfab root!
                    if (propertyFriendlyName != "PrefabbablePrefabRoot")
                    {
                        var editablePropertyItem = new EditableObjectPropertyModel((Property<ObjectHandle<PrefabWrapper>>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                        editablePropertyList.Add(editablePropertyItem);
                    }
                }
                else if (property is Property<ulong>)
                {
                    var editablePropertyItem = new EditableUlongPropertyModel((Property<ulong>)property, loadedGameEngine, propertyFriendlyName, propertyTooltip, systemProvider);

                    editablePropertyList.Add(editablePropertyItem);
                }
            }
            /// There is a pretty obvious issue here. A single entity can have multiple editable property lists within it.
            this.editablePropertyList = new TemplatePropertyListModel("Properties", editablePropertyList, loadedGameEngine, systemProvider);
            // These assign the backing fields directly, so the constructor raises no change
            // notifications for the four lists. The string arguments become the list titles.
            this.animationsPropertyList = new TemplatePropertyListModel("Animations", animationsPropertyPropertyList, loadedGameEngine, systemProvider);
            this.physicsEditablePropertyList = new TemplatePropertyListModel("Physics Properties", physicsPropertyList, loadedGameEngine, systemProvider);
            this.soundEditablePropertyList = new TemplatePropertyListModel("Sound Properties", soundPropertyList, loadedGameEngine, systemProvider);

            // Only the animations and general lists are subscribed. Clicks on physics or sound
            // items are not handled by this class.
            animationsPropertyList.PropertyItemClicked += AnimationsPropertyList_PropertyItemClicked;
            this.editablePropertyList.PropertyItemClicked += EditablePropertyList_PropertyItemClicked;

            ///
            /// the animations for an entity
            /// this is also the default.
            ///
            var animationClips = 
                loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(templateEntity).AllAnimationsForThisEntity();

            /// Just pick the first one
            var defaultClip = animationClips[0].Ref;
            // Index 0 is read from the tool's animation list, so the constructor needs at least
            // one animation for the entity. The assignment goes through the property setter, which
            // requests the cache handle.
            DefaultSpriteAnimation = defaultClip;
        }

        /// <summary>
        /// Called from a click on the general list, where the sender is the clicked item; the click
        /// args are not passed on.
        /// </summary>
        private void EditablePropertyList_PropertyItemClicked(object sender, EventArgs e)
        {
            GoToAllEntitiesPopup(sender, null);
        }

        /// <summary>
        /// Called the same way for the animations list, so the sender's DataContext is the clicked
        /// sprite animation property model.
        /// </summary>
        private void AnimationsPropertyList_PropertyItemClicked(object sender, EventArgs e)
        {
            GoToAllAnimationsPopup(sender, null);
        }

        /// <summary>
        /// Iterates over all animation properties in the property list and updates them!
        /// </summary>
        public void UpdateAllAnimations()
        {
            // Each animation property refreshes its value first. The default animation is then
            // re-read from the tool, and the setter releases the old handle before it takes a new
            // one.
            foreach(var animation in animationsPropertyList.EditorProperties)
            {
                var animationItem = animation as EditableSpriteAnimationPropertyModel;
                animationItem.UpdateSpriteAnimationValue();
            }
            var animationClips =
                loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(templateEntity).AllAnimationsForThisEntity();

            /// Just pick the first one
            var defaultClip = animationClips[0].Ref;
            DefaultSpriteAnimation = defaultClip;
        }

        /// <summary>
        /// Just go to the editor.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void GoToSpriteEditor(object sender, ScreenLocationClickedArgs e)
        {
            // Returns early if another handler has already consumed this input, and otherwise
            // marks it consumed so that later handlers skip it.
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;

            var sprite = new ClickableImagePanelModel(systemProvider, prefabName);
            sprite.SetImage(TemplateEntity, this.loadedGameEngine);

            // The panel receives the same sprite model both as a constructor argument and as its
            // DataContext.
            var editorPanel = new SpriteEditorPanel(sprite, systemProvider, isNew);
            editorPanel.DataContext = sprite;

            ObjectHandle<UIScreen> newScreen = ((UIControl)(sender)).ScreenManager.Ref.ActivateNewScreen();
            // This screen is flagged as a render blocker before the transition. The popup screens
            // opened below are not flagged.
            newScreen.Ref.IsRenderBlocker = true;

            newScreen.Ref.AddChild(editorPanel);
            var intent = new TransitionIntent(TransitionIntentCode.ModalTransition, null);
            ((UIControl)(sender)).ScreenManager.Ref.TransitionToWithIntent(newScreen, null, null, intent);
        }
        /// <summary>
        /// The sender must be a UIControl whose DataContext is an
        /// EditableSpriteAnimationPropertyModel. The click args are never read, which is why the
        /// click forwarder can pass null.
        /// </summary>
        public void GoToAllAnimationsPopup(object sender, ScreenLocationClickedArgs e)
        {
            var senderUICOntrol = sender as UIControl;
            var editableSpriteAnimationPropModel = senderUICOntrol.DataContext as EditableSpriteAnimationPropertyModel;

			var name = editableSpriteAnimationPropModel.PropertyFriendlyName;

            var model = new AllEntitySpriteAnimationsPopupVM(name, TemplateEntity, LoadedGameEngine, systemProvider);
            var panel = new AllEntitySpriteAnimationsPopup(systemProvider);
            panel.DataContext = model;

            var screenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            screenHandle.Ref.AddChild(panel);
            // The intent carries the clicked property model, so the popup knows which animation
            // property to update when a choice is made.
            var intent = new TransitionIntent(TransitionIntentCode.UpdateAnimationIntent, editableSpriteAnimationPropModel);
            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenHandle, null, null, intent);
        }
        public void GoToAllEntitiesPopup(object sender, ScreenLocationClickedArgs e)
        {
			// With name empty, the popup title is exactly "Select an object to spawn".
			var name = "";

			var model = new EntityPickerModel("Select an object to spawn" + name, TemplateEntity, loadedGameEngine, systemProvider);
			var panel = new AllEntityPickerPopup(systemProvider);
			panel.DataContext = model;

			var screenHandle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
			screenHandle.Ref.AddChild(panel);
			// The payload is the sender's DataContext, which is the clicked editable property
			// model from the general list.
			var intent = new TransitionIntent(TransitionIntentCode.UpdateEntityPropertyIntent, ((UIControl)sender).DataContext);
			((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(screenHandle, null, null, intent);
		}
        /// <summary>
        /// Uses the same consumed-input guard as GoToSpriteEditor. The selection model receives
        /// this model so that it can reach the template.
        /// </summary>
        public void AddNewSprite_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;
			// Records a usage stat through the system provider before the screen opens.
			PocketDevStats.IncrementStat("stat_239234dfs81764982374", systemProvider);

			var editorModel = new SpriteSelectionModel(this, systemProvider);
            var editor = new SpriteSelectionScreen(editorModel, ((UIControl)(sender)).ScreenManager.Ref, systemProvider);

            ObjectHandle<UIScreen> newScreen = ((UIControl)(sender)).ScreenManager.Ref.ActivateNewScreen();
            newScreen.Ref.AddChild(editor);
            var intent = new TransitionIntent(TransitionIntentCode.ModalTransition, null);
            ((UIControl)(sender)).ScreenManager.Ref.TransitionToWithIntent(newScreen, null, null, intent);
        }
        /// <summary>
        /// Sets HasAnimations to true without consulting the sprite animation tool.
        /// ReCheckIfAnimation recomputes the flag from the tool.
        /// </summary>
        public void AddNewTileSprite_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var editorModel = new SpriteSelectionModel(this, systemProvider);
            HasAnimations = true;

        }
        /// <summary>
        /// The sender must be a Button whose first child is a SpriteImagePanel. That panel's image
        /// is swapped for the pressed-state art, which is loaded by special name from
        /// systemProvider's asset cache.
        /// </summary>
        public void ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            var button = (Button)sender;
            var s = (SpriteImagePanel)button.Children[0];
            s.SpriteImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton_pressed");
        }

        /// <summary>
        /// Repeats the constructor's check so that HasAnimations can be refreshed after the
        /// entity's animations change.
        /// </summary>
        public void ReCheckIfAnimation()
        {
            var spriteAnimationTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(TemplateEntity);

            var doesAnimationsExistForThisEntity = spriteAnimationTool.AnimationsForEntityAreModified();
            HasAnimations = doesAnimationsExistForThisEntity;
        }
    }
}
