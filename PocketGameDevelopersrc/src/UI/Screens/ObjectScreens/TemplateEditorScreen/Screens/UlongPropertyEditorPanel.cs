/*
 * Edits an id property by letting the user pick a scene or UI screen. The panel is a row with two
 * buttons. The first shows the property's friendly name and opens its tooltip. The second shows
 * the picked asset's friendly name and opens a ScenePickerScreen under intent code 72. When that
 * transition returns successfully, TransitionReturnedWithIntentResult writes the picked id to the
 * panel and to the data context model. It also looks up the asset's name through an editor tool
 * and updates the friendly name. The id and name are registered properties, whose names match
 * those bound by TemplatePropertyListScreen.
 */
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.LoadedGameModels;
using PocketGameDeveloper.src.UI.Screens.LevelEditor.UIEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Screens
{
    public class UlongPropertyEditorPanel : UIControl
    {
        /// <summary>
        /// Used to list the game's scene ids and to reach the game engine's editor tools system.
        /// </summary>
        public LoadedGameManagerModel loadedGame;
        public UlongPropertyEditorPanel(LoadedGameManagerModel loadedGame, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.loadedGame = loadedGame;

            var assetSystem = systemProvider.GetSystem<IAssetCacheSystem>();

            var stackPanel = new StackPanel(systemProvider);
            stackPanel.Width = 1;
            stackPanel.Height = 1;
            stackPanel.X = 0.01f;
            stackPanel.Y = 0f;
            this.AddChild(stackPanel);
            stackPanel.Direction = StackPanelDirection.Horizontal;


            TextBlock textBlock = new TextBlock(systemProvider);
            // Shows the data context's PropertyFriendlyName on the left-hand tooltip button.
            textBlock.AddBinding(new DataBinding("UITextBlockText", "PropertyFriendlyName", systemProvider));
            textBlock.UIStyleVariant = 0;
            textBlock.TextVerticalJustfication = VerticalAlignment.Middle;

            var changeButton = new Button(systemProvider);
            changeButton.UIStyleVariant = 1;
            changeButton.BackgroundSkinColor = new Color(230, 230, 230);
            changeButton.ButtonPressed += PropertyCheckBox_ButtonPressed;
            changeButton.ButtonClicked += ChangeButton_ButtonClicked;

            var tooltipButton = new Button(systemProvider);
            tooltipButton.ButtonClicked += ToopTipButton_ButtonClicked;

            tooltipButton.Width = 0.65f;
            tooltipButton.AddChild(textBlock);


            stackPanel.AddChild(tooltipButton);
            stackPanel.AddChild(changeButton);
            changeButton.Width = 0.3f;

            var textBlock1 = new TextBlock(systemProvider);
            textBlock1.UIStyleVariant = 0;
            textBlock1.TextVerticalJustfication = VerticalAlignment.Middle;

            // Unlike the data-context bindings above, this binding names this panel as its source
            // object and is bound at once with Bind(), so the change button's label follows
            // friendlyNameValue.
            var textBlockbinding = new DataBinding(textBlock1, "UITextBlockText", this, PropertyNameFriendlyAssetName, systemProvider);
            textBlockbinding.BindMode = BindingMode.TargetToSourceOnly;
            textBlockbinding.TwoWaySyncMode = TwoWayBindingSyncMode.SourceToTarget;
            textBlockbinding.Bind();

            changeButton.AddChild(textBlock1);

        }

        private void ToopTipButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            var btn = (Button)sender;
            // This is an exact type match, so a data context whose type is derived from
            // EditablePropertyModel shows no tooltip popup.
            if (btn.DataContext.GetType() == typeof(EditablePropertyModel))
            {
                var cast = (EditablePropertyModel)btn.DataContext;
                var screen = new PocketGameDeveloper.src.UI.Screens.Modules.GenericPopupWindow(cast.PropertyToolTip, "morgan", systemProvider);
                ScreenManager.Ref.TransitionToNewScreenForControl(screen);
            }
        }

        private void PropertyCheckBox_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            Button btn = (Button)sender;

        }

        public override void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            base.TransitionReturnedWithIntentResult(intent);

            // A transition can return without an intent, in which case there is nothing to apply.
            if (intent == null)
                return;
            // Code 72 is the one set in ChangeButton_ButtonClicked; other codes and unsuccessful
            // results are ignored.
            if(intent.IntCode == 72 && intent.IntentResult == TransitionIntentResult.Success)
            {
                // The picker's result says whether a screen or a scene was picked, and carries the
                // matching id.
                var transferObject = (ScenePickerScreen.ScenePickerResult)intent.ResultValue;


                // For a UI editor component model, both screen and scene picks are accepted.
                if(DataContext.GetType() == typeof(UIEditorComponentViewModel))
                {
                    var casted = (UIEditorComponentViewModel)DataContext;

                    if (transferObject.PickedType == ScenePickerScreen.ScenePickerResultType.Screen)
                    {
                        // The id goes both to the model and to this panel's UlongValue, and the
                        // tool lookup below reads it from UlongValue.
                        casted.UlongPropertyOnModel = transferObject.ScreenId;
                        UlongValue = transferObject.ScreenId;

                        // An editor tool is opened for the picked screen's asset state, only to
                        // read its name; each branch disposes the tool it opened after use.
                        var tool = loadedGame.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<UIScreenTool>(this.UlongValue);
                        if (tool.ScreenHasName())
                        {
                            friendlyNameValue.Value = tool.GetSceneName();
                            casted.FriendlySceneName = friendlyNameValue.Value;
                        }

                        else
                            friendlyNameValue.Value = "No name for screen yet";

                        tool.DisposeTool();
                    }
                       

                    if (transferObject.PickedType == ScenePickerScreen.ScenePickerResultType.Scene)
                    {
                        UlongValue = transferObject.SceneId;
                        casted.UlongPropertyOnModel = transferObject.SceneId;

                        var tool = loadedGame.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(this.UlongValue);
                        if (tool.SceneHasName())
                        {
                            friendlyNameValue.Value = tool.GetSceneName();
                            casted.FriendlySceneName = friendlyNameValue.Value;
                        }

                        else
                            friendlyNameValue.Value = "No name for scene yet";

                        tool.DisposeTool();
                    }
                }
                // For an editable ulong property model, only scene picks are applied to the model;
                // a screen pick takes the else branch.
                if (DataContext.GetType() == typeof(EditableUlongPropertyModel))
                {
                    if (transferObject.PickedType == ScenePickerScreen.ScenePickerResultType.Scene)
                    {
                        // The panel's value is set before the tool lookup because
                        // GetToolWithAssetState reads this.UlongValue.
                        UlongValue = transferObject.SceneId;
                        var casted = (EditableUlongPropertyModel)DataContext;
                        casted.ulongPropertyOnModel = transferObject.SceneId;


                        var tool = loadedGame.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SceneTool>(this.UlongValue);
                        if (tool.SceneHasName())
                        {
                            friendlyNameValue.Value = tool.GetSceneName();
                            casted.FriendlyAssetName = tool.GetSceneName();
                        }

                        else
                        {
                            friendlyNameValue.Value = tool.GetSceneName();
                            casted.FriendlyAssetName = "No name for scene yet";
                        }

                        tool.DisposeTool();
                    }

                    else
                    {
                        var failureScreen = new PocketGameDeveloper.src.UI.Screens.Modules.GenericPopupWindow("You actually can't use a UI Screen for this. You have to pick a level. Sorry. Thanks.", systemProvider);
                    }
                }
            }
        }

        private void ChangeButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            Button btn = (Button)sender;

            // The picker's view model is passed to the picker and also set as its data context.
            var viewModel = new ScenePickerModel(loadedGame, systemProvider);
            var screen = new ScenePickerScreen(viewModel, systemProvider);
            screen.DataContext = viewModel;

            List<ulong> scenes = loadedGame.getAllSceneIdsForGame();
            // Takes the first scene id of the game; a game with no scenes opens no picker.
            if (scenes.Count == 0)
                return;
            // The first scene id is handed to the picker through its transition object.
            ulong someOtherId = scenes[0];

            // A new screen is activated through the clicked button's screen manager, and the
            // picker is added to it as a child before the transition starts.
            var handle = ((UIControl)sender).ScreenManager.Ref.ActivateNewScreen();
            handle.Ref.AddChild(screen);

            ScenePickerScreen.ScenePickerTransitionObject transferObject = new ScenePickerScreen.ScenePickerTransitionObject(someOtherId, loadedGame);

            // The intent code 72 is what TransitionReturnedWithIntentResult checks to recognise
            // the picker's result.
            var intent = new TransitionIntent(72, transferObject);
            ((UIControl)sender).ScreenManager.Ref.TransitionToWithIntent(handle, null, null, intent);
        }

        /// <summary>
        /// This name must match the target name used by the ulong binding in
        /// TemplatePropertyListScreen.
        /// </summary>
        public const string PropertyNameUlongValue = "UlongEditorPanel_ulong";
        private PropertyMetadata<ulong> UlongValueMetaData;
        private Property<ulong> ulongPropertyValue;
        /// <summary>
        /// Reads and writes through the registered property rather than a plain field, and bindings
        /// address that property by the name above.
        /// </summary>
        public ulong UlongValue { get { return ulongPropertyValue.Value; } set { ulongPropertyValue.Value = value; } }

        /// <summary>
        /// This name is used both by the friendly-name binding in TemplatePropertyListScreen and by
        /// the change button's label binding in the constructor.
        /// </summary>
        public const string PropertyNameFriendlyAssetName = "UlongEditorPanel_friendly";
        private PropertyMetadata<string> FriendlyNameValueMetaData;
        private Property<string> friendlyNameValue;
        public string FriendlyNameValue { get { return friendlyNameValue.Value; } set { friendlyNameValue.Value = value; } }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            // Registers the id property with a default of 0, and the name property below with a
            // default of "No Name".
            UlongValueMetaData = CreateProperty(PropertyNameUlongValue, "category", "description", true, string.Empty, (ulong)0);
            // The UlongValue and FriendlyNameValue accessors read these fields, so they must be
            // assigned here before either accessor is used.
            ulongPropertyValue = GetProperty<ulong>(UlongValueMetaData);

            FriendlyNameValueMetaData = CreateProperty(PropertyNameFriendlyAssetName, "category", "description", true, string.Empty, "No Name");
            friendlyNameValue = GetProperty<string>(FriendlyNameValueMetaData);
        }
    }
}
