using System;
using System.Linq;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Animation;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.UIModules;
using CaldaTra.UI;
using CaldaTra.UI.UIRendering;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.LevelEditor
{
    /// <summary>
    /// Model of the UI editor. It edits the UI screen managed by the loaded game's
    /// CGameOverlayStateManager: every control under the screen's overlay (its first child) gets a
    /// UIEditorComponentViewModel in InGameEditableControls. Picker results for the selected
    /// control come back here; every other return is handed to the level editor model, which opened
    /// this editor.
    /// </summary>
    public class UIEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Style variants the interaction controls show through IsSelected.
        /// </summary>
        const int selectedStyleVariant = 4;
        const int unselectedStyleVariant = 0;

        public LevelEditorVM levelEditorModel;

        /// <summary>
        /// True when the screen is edited on its own, in the level editor's UI edit scene, and not
        /// over a level; there is no level to play then.
        /// </summary>
        public bool screenIsStandalone;

        /// <summary>
        /// Raised with the new selection as sender, or a null sender when nothing is selected.
        /// </summary>
        public event EventHandler selectionChangedEvent;

        ISystemProvider systemProvider;
        ScreenManager screenManager;
        ScreenManager overlayScreenManager;
        ObjectHandle<UIScreen> editedScreen;
        UIControl controlHolder;

        private NotifyingList<UIEditorComponentViewModel> inGameEditableControls;
        public NotifyingList<UIEditorComponentViewModel> InGameEditableControls
        {
            get { return inGameEditableControls; }
            private set { inGameEditableControls = value; NotifyPropertyChange("InGameEditableControls"); }
        }

        private UIEditorComponentViewModel selectedControl;
        public UIEditorComponentViewModel SelectedControl
        {
            get { return selectedControl; }
            private set { selectedControl = value; NotifyPropertyChange("SelectedControl"); }
        }

        /// <summary>
        /// Snap spacing in percent of the screen; each control moves and resizes by a hundredth of
        /// it.
        /// </summary>
        private float tickAmount;
        public float TickAmount
        {
            get { return tickAmount; }
            private set
            {
                tickAmount = value;
                foreach (UIEditorComponentViewModel control in InGameEditableControls)
                {
                    control.TickAmount = value / 100f;
                }
                NotifyPropertyChange("TickAmount");
            }
        }

        public UIEditorModel(ScreenManager screenManager, LevelEditorVM levelEditorModel, ISystemProvider systemProvider)
        {
            this.levelEditorModel = levelEditorModel;
            this.systemProvider = systemProvider;
            this.screenManager = screenManager;

            // The level editor loads a screen edited on its own into its scene named "UIEdit".
            screenIsStandalone = levelEditorModel.CurrentScene != null && levelEditorModel.CurrentScene.Ref.Name == "UIEdit";

            CGameOverlayStateManager overlay = levelEditorModel.LoadedGameEngine.GetSystem<IEngineSystem>().Engine.FindComponent<CGameOverlayStateManager>().Ref;
            // Over a level, the screen is the one the level shows when it starts.
            if (!screenIsStandalone)
            {
                overlay.LoadLevelUIScreen();
            }
            editedScreen = overlay.ManagedUIScreen;
            controlHolder = editedScreen.Ref.Children[0];

            // The preview draws the overlay's screen manager; it gets the game's theme as play
            // mode gives it, and shows the edited screen while this editor is open.
            overlayScreenManager = overlay.ManagedScreenManager.Ref;
            if (overlayScreenManager.CurrentTheme == null)
            {
                string themeId;
                ulong themeNumber;
                if (levelEditorModel.LoadedGameEngine.GetSystem<IGameMetadataSystem>().TryGetMetadataValue("UIThemeID", out themeId) && ulong.TryParse(themeId, out themeNumber))
                {
                    overlayScreenManager.CurrentTheme = levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().LoadObject<UITheme>(themeNumber);
                }
            }
            showEditedScreen();

            InGameEditableControls = new NotifyingList<UIEditorComponentViewModel>();
            foreach (UIControl control in controlHolder.Children)
            {
                InGameEditableControls.Add(createComponentModel(friendlyNameForControl(control), control));
            }
            TickAmount = 1;
        }

        private UIEditorComponentViewModel createComponentModel(string friendlyName, UIControl control)
        {
            UIEditorComponentViewModel componentModel = new UIEditorComponentViewModel(friendlyName, control, this, systemProvider);
            componentModel.IsSelected = unselectedStyleVariant;
            componentModel.TickAmount = TickAmount / 100f;
            componentModel.OnIWasSelected += (sender, e) => setSelected(componentModel);
            return componentModel;
        }

        /// <summary>
        /// The names match the "Add ..." buttons of UIComponentButtonPanel.
        /// </summary>
        private static string friendlyNameForControl(UIControl control)
        {
            Type type = control.GetType();
            if (type == typeof(Button))
                return "Button";
            if (type == typeof(TextBlock))
                return "Text";
            if (type == typeof(SpriteAnimationAnimatedImagePanel))
                return "Image";
            if (type == typeof(InputRoutingButton))
                return "Game Input Button";
            if (type == typeof(InputJoystickWidget))
                return "Joystick";
            if (type == typeof(UIControl))
                return "Box";
            return type.Name;
        }

        private void setSelected(UIEditorComponentViewModel newSelection)
        {
            if (SelectedControl != null)
            {
                SelectedControl.IsSelected = unselectedStyleVariant;
            }
            SelectedControl = newSelection;
            if (newSelection != null)
            {
                newSelection.IsSelected = selectedStyleVariant;
            }
            if (selectionChangedEvent != null)
            {
                selectionChangedEvent(newSelection, null);
            }
        }

        /// <summary>
        /// Adds a new control on top of the screen and selects it.
        /// </summary>
        public void addUIComponent(string friendlyName, UIControl control)
        {
            controlHolder.AddChild(control);
            UIEditorComponentViewModel componentModel = createComponentModel(friendlyName, control);
            InGameEditableControls.Add(componentModel);
            setSelected(componentModel);
        }

        public void deleteSelected()
        {
            if (SelectedControl == null)
                return;

            UIEditorComponentViewModel toDelete = SelectedControl;
            setSelected(null);
            controlHolder.RemoveChild(toDelete.InGameUIControl);
            InGameEditableControls.Remove(toDelete);
        }

        /// <summary>
        /// Draws the selected control above all others by making it the last child, and moves its
        /// entry to the end of the list the same way.
        /// </summary>
        public void moveToFront()
        {
            if (SelectedControl == null)
                return;

            UIEditorComponentViewModel toMove = SelectedControl;
            controlHolder.RemoveChild(toMove.InGameUIControl);
            controlHolder.AddChild(toMove.InGameUIControl);
            InGameEditableControls.Remove(toMove);
            InGameEditableControls.Add(toMove);
        }

        private bool editedScreenIsShown()
        {
            return overlayScreenManager.AllScreens.Count != 0 && overlayScreenManager.AllScreens.Last().SerializedReferenceId == editedScreen.SerializedReferenceId;
        }

        private void showEditedScreen()
        {
            if (!editedScreenIsShown())
            {
                overlayScreenManager.TransitionTo(editedScreen);
            }
        }

        /// <summary>
        /// Clears the selection and takes the edited screen off the overlay before the editor is
        /// left for play mode or the level editor.
        /// </summary>
        public void PrepareToLeave()
        {
            setSelected(null);
            if (editedScreenIsShown())
            {
                overlayScreenManager.TransitionBack();
            }
        }

        public void saveUIScreen()
        {
            levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(editedScreen);
        }

        #region Bottom bar
        public void UpButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            TickAmount += 1;
        }

        public void DownButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (TickAmount > 1)
            {
                TickAmount -= 1;
            }
        }

        // "New Object" makes a new object template, as the level editor's button of that name does.
        public void NewButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            levelEditorModel.NewButton_ButtonPressed(sender, e);
        }

        public void NewButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            levelEditorModel.NewButton_ButtonClicked(sender, e);
        }
        #endregion

        #region Intent handler
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            // The model is complete from its constructor; the opening intent carries nothing for it.
        }

        /// <summary>
        /// Applies the image (83, 39, 40, 38), connection (66 text, 59 visible, 58 image) and
        /// colour (86) pickers to the selected control; the level editor handles the rest, after
        /// this editor has closed for a scene picked (74) or a play test ended (90).
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // No to "save and quit?" returns without an intent: the editor stays, with its screen.
            if (intent == null)
            {
                showEditedScreen();
                return;
            }

            switch (intent.IntCode)
            {
                case 83:
                case 39:
                case 40:
                case 38:
                    if (intent.IntentResult == TransitionIntentResult.Success && SelectedControl != null)
                    {
                        var animation = levelEditorModel.LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset((SpriteAnimation)intent.ResultValue);
                        if (intent.IntCode == 83)
                            SelectedControl.setImageProperty(animation);
                        else if (intent.IntCode == 39)
                            SelectedControl.setFrontStickImageProperty(animation);
                        else if (intent.IntCode == 40)
                            SelectedControl.setBackStickImageProperty(animation);
                        else
                            SelectedControl.setRoutingImageProperty(animation);
                    }
                    break;
                case 66:
                    connectSelected(intent, TextBlock.PropertyNameText, typeof(string));
                    break;
                case 59:
                    connectSelected(intent, UIControl.PropertyNameIsVisible, typeof(bool));
                    break;
                case 58:
                    connectSelected(intent, SpriteAnimationAnimatedImagePanel.PropertyNameSpriteAnimationToPlay, typeof(SpriteAnimationAnimatedImagePanel));
                    break;
                case (int)LevelEditorPageConstants.SCENE_PICKER_INPUT_ID:
                    // A level or screen picked in the scene picker is loaded by the level editor:
                    // this editor saves its screen and closes first.
                    if (intent.IntentResult == TransitionIntentResult.Success)
                    {
                        PrepareToLeave();
                        saveUIScreen();
                        screenManager.TransitionBack();
                    }
                    levelEditorModel.TransitionReturnedWithIntentResult(intent);
                    break;
                case 90:
                    // Play started here has ended and the level was reloaded, which unloads this
                    // editor's screen; the level editor opens a new UI editor on the reloaded one,
                    // so this editor closes first.
                    screenManager.TransitionBack();
                    levelEditorModel.TransitionReturnedWithIntentResult(intent);
                    break;
                case 86:
                    if (intent.IntentResult == TransitionIntentResult.Success && SelectedControl != null)
                    {
                        SelectedControl.ColorProperty = (Color)intent.ResultValue;
                    }
                    break;
                default:
                    levelEditorModel.TransitionReturnedWithIntentResult(intent);
                    break;
            }
        }

        /// <summary>
        /// A picked property binds the selected control's property to the game's property of that
        /// name; "clear" removes the control's binding. setBound records it on the component model.
        /// </summary>
        private void connectSelected(TransitionIntent intent, string controlPropertyName, Type boundType)
        {
            if (SelectedControl == null)
                return;

            UIControl control = SelectedControl.InGameUIControl;
            if (intent.IntentResult == TransitionIntentResult.Success)
            {
                removeBindingsTo(control, controlPropertyName);
                EditablePropertyModel property = (EditablePropertyModel)intent.ResultValue;
                control.AddBinding(new DataBinding(controlPropertyName, property.PropertyName, levelEditorModel.LoadedGameEngine));
                SelectedControl.setBound(true, boundType, property.PropertyName);
            }
            else if ((intent.ResultValue as string) == "clear")
            {
                removeBindingsTo(control, controlPropertyName);
                SelectedControl.setBound(false, boundType);
            }
        }

        private static void removeBindingsTo(UIControl control, string controlPropertyName)
        {
            for (int i = control.DataBindings.Count - 1; i >= 0; i--)
            {
                if (control.DataBindings[i].TargetValuePath == controlPropertyName)
                {
                    control.RemoveBinding(control.DataBindings[i]);
                }
            }
        }
        #endregion
    }
}
