/*
 * Lists the editable properties of a template as a vertical stack of editor widgets. The stack
 * panel's items come from the data context's EditorProperties, and the screen itself is the
 * template selector, so ConstructForData is asked for a control for each item. That method
 * compares each item's exact runtime type with a fixed set of property model types. It builds the
 * matching editor panel, binds the panel's named properties to the model's properties, and sets a
 * row height. Any type not in the set gets a red text block naming the type.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class TemplatePropertyListScreen : UIControl, IUITemplateSelector
    {
        /// <summary>
        /// Kept so the ulong editor panel it builds can list the game's scenes and reach its editor
        /// tools.
        /// </summary>
        public LoadedGameManagerModel loadedGame;
        public TemplatePropertyListScreen(LoadedGameManagerModel loadedGame, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.loadedGame = loadedGame;
            // Runs after loadedGame is stored, so the stored value is already set while the UI is
            // being built.
            ConstructUI();
        }

        private void ConstructUI()
        {
            this.HeightType = DimensionType.Percent;

            StackPanel mainStackPanel = new StackPanel(systemProvider);
            mainStackPanel.Direction = StackPanelDirection.Vertical;
            mainStackPanel.HeightType = DimensionType.Percent;
            mainStackPanel.StackSpacing = 0.01f;

            // The source path is resolved against the screen's data context, which must expose
            // EditorProperties for any rows to appear.
            mainStackPanel.AddBinding(new DataBinding("ItemsSource", "EditorProperties", systemProvider));
            // Makes this screen build each item's control through ConstructForData, as the
            // IUITemplateSelector it implements.
            mainStackPanel.ItemsSourceTemplate = this;

            this.AddChild(mainStackPanel);
        }

        ///**********************          OBJECT PROPERTY EDIT PANEL TEMPLATE SELECTOR        **********************/

        public UIControl ConstructForData(Object dataContext, UIControl parent)
        {
            // The checks below use == on the exact runtime type, so a subclass of one of these
            // models matches none of them and falls through to the error text block.
            Type type = dataContext.GetType();

            if(type == typeof(EditableFloatPropertyModel))
            {
                EditableFloatPropertyModel cast = (EditableFloatPropertyModel)dataContext;
                var ret = new FloatPropertyEditorPanel(systemProvider);
                // The tick count is copied once when the panel is built and is not bound, so later
                // changes on the model are not picked up.
                ret.TickCount = cast.tickCount;
                // Links the panel's spinner property to the model's FloatValue in both directions;
                // the int, string, vector, bool and ulong branches repeat this same two-way setup
                // with their own property names.
                DataBinding db = new DataBinding("FloatPropertyEditorPanel_SpinnerValue", "FloatValue", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);

                ret.Height = 0.15f;

                return ret;
            }
            else if (type == typeof(EditableIntPropertyModel))
            {
                // The spinner range of -1000 to 1000 is fixed here for every int property.
                var ret = new IntPropertyEditorPanel(systemProvider, -1000, 1000);
                DataBinding db = new DataBinding("IntPropertyEditorPanel_SpinnerValue", "IntValue", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(EditableStringPropertyModel))
            {
                var ret = new StringPropertyEditorButton(systemProvider);
                ret.Height = 0.2f;
                DataBinding db = new DataBinding("StringPropertyEditorPanel_TextValue", "StringValue", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);
                return ret;
            }
            else if (type == typeof(EditableSpriteAnimationPropertyModel))
            {
                var ret = new SpriteAnimationPropertyEditorPanel(systemProvider);
                // The sprite animation panel uses default-mode bindings for the animation and the
                // game engine, plus an event binding that routes the panel's click to
                // AnimationPropertyClicked on the model.
                ret.AddBinding(new DataBinding("SpriteAnimationEditorPanel_Animation", "SpriteAnimationValue", systemProvider));
                ret.AddBinding(new DataBinding("SpriteAnimationEditorPanel_LoadedGameEngine", "LoadedGameEngine", systemProvider));
                ret.AddEventBinding(new SimpleEventBinding("TEMP_CLICK_THIS_HANDLER", "AnimationPropertyClicked", systemProvider));
                ret.Height = 0.15f;
                return ret;
            }
            else if(type == typeof(EditableObjectPropertyModel))
            {
                var ret = new ObjectPropertyEditorPanel(systemProvider);
                // Object and multi-object panels route their click to the same model handler name,
                // objectReferencePropertyClicked.
                ret.AddEventBinding(new SimpleEventBinding("TEMP_CLICK_THIS_HANDLER", "objectReferencePropertyClicked", systemProvider));
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(EditableMultiObjectPropertyModel))
            {
                var ret = new MultiObjectPropertyEditorPanel(systemProvider);
                ret.AddEventBinding(new SimpleEventBinding("TEMP_CLICK_THIS_HANDLER", "objectReferencePropertyClicked", systemProvider));
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(AudioClipPropertyEditorModel))
            {
                var ret = new AudioClipPropertyEditorPanel(systemProvider);
                // Gives this row 0.175, slightly taller than the 0.15 used by most other editors.
                ret.Height = 0.15f + 0.025f;
                return ret;
            }
            else if (type == typeof(GenericAudioPropertyEditorModel))
            {
                var cast = (GenericAudioPropertyEditorModel)dataContext;
                // The composed music panel receives the model directly through its constructor
                // instead of through bindings.
                var ret = new ComposedMusicPropEditorPanel(cast, systemProvider);
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(EditableVectorTwoPropertyModel))
            {
                var ret = new Vector2PropertyEditorPanel(systemProvider);
                DataBinding db = new DataBinding("Vector2EditorPanel_currentDirection", "Direction", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(EditableBoolPropertyModel))
            {
                var ret = new BoolPropertyEditorPanel(systemProvider);
                DataBinding db = new DataBinding("BoolEditorPanel_bool", "BoolPropertyOnModel", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);
                ret.Height = 0.15f;
                return ret;
            }
            else if (type == typeof(EditableUlongPropertyModel))
            {
                // The ulong panel needs the loaded game to open its scene picker. It gets two
                // bindings: one for the id value, and one for the friendly asset name shown on its
                // button.
                var ret = new UlongPropertyEditorPanel(loadedGame, systemProvider);
                DataBinding db = new DataBinding("UlongEditorPanel_ulong", "ulongPropertyOnModel", systemProvider);
                db.BindMode = BindingMode.BiDirectional;
                db.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(db);

                DataBinding nameBinding = new DataBinding("UlongEditorPanel_friendly", "FriendlyAssetName", systemProvider);
                nameBinding.BindMode = BindingMode.BiDirectional;
                nameBinding.TwoWaySyncMode = TwoWayBindingSyncMode.TargetToSource;
                ret.AddBinding(nameBinding);
                ret.Height = 0.15f;
                return ret;
            }

            // Fallback for unmatched types. The message includes the type name, and the row is
            // given a height of 0.01.
            var generic = new TextBlock(systemProvider);
            generic.Text = "NO CAN BIND TO TYPE " + type;
            generic.TextColor = Color.Red;
            generic.Height = 0.01f;
            return generic;
        }
    }
}
