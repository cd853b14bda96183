/*
 * Provides the view models and the row panel used when editing a state machine's transitions.
 * IndividualTransitionVM describes one outgoing transition in a list and looks up its target
 * state's name and icon through the StateEditorTool for the model's graph. When clicked, it builds
 * a TransitionEditorVM and opens a TransitionEditorScreen with it. IndividualPropertyVM wraps one
 * evaluator view model in a one-item notifying list. PropertyEvaluatorPanel binds to that list,
 * showing NodeName on the left and drawing the list's item on the right through
 * GenericIEvaluatorWidget. A dummy IndividualTransitionVM stands in for an add button and forwards
 * clicks to the parent StatePropertyVM's transition picker.
 */
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using PocketGameDeveloper.src.UI.Screens.Components.Styles;
using PocketGameDeveloper.src.UI.Screens.Modules;
using CaldaTra.Engine;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel
{
    /// <summary>
    /// View model for one editable property, shown by PropertyEvaluatorPanel; the names passed to
    /// NotifyPropertyChange must match the binding paths used in that panel.
    /// </summary>
    public class IndividualPropertyVM : CaldaTra.Structures.BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string nodeName;
        public string NodeName
        {
            get { return nodeName; }
            set { nodeName = value; this.NotifyPropertyChange(nameof(NodeName)); }
        }

        CaldaTra.Structures.NotifyingList<object> onlyEverOneEvaluator;
        /// <summary>
        /// The constructor fills this with exactly one evaluator view model; it is a list so that
        /// the panel's ItemsSource binding can draw it through a template.
        /// </summary>
        public CaldaTra.Structures.NotifyingList<object> OnlyEverOneEvaluator
        {
            get { return onlyEverOneEvaluator; }
            set { onlyEverOneEvaluator = value; this.NotifyPropertyChange(nameof(OnlyEverOneEvaluator)); }
        }

        CaldaTra.Engine.Systems.ISystemProvider LoadedGameEngine { get; set; }
        CaldaTra.Engine.Systems.ISystemProvider systemProvider;
        StateEditorModel StateEditorModel;
        public IndividualPropertyVM(CaldaTra.Scripting.Evaluators.IEvaluator currentIEvaluator, string name, StateEditorModel parentVM, CaldaTra.Engine.Systems.ISystemProvider loadedGameEngine, CaldaTra.Engine.Systems.ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            this.StateEditorModel = parentVM;
            this.NodeName = name;
            this.OnlyEverOneEvaluator = new NotifyingList<object>();
            // parentVM must be non-null because its Entity is read here; GenericIEvaluatorWidgetVM
            // picks the view model from currentIEvaluator, that entity and systemProvider.
            this.OnlyEverOneEvaluator.Add(GenericIEvaluatorWidgetVM.ConstructCorrectVMForEvaluatorType(currentIEvaluator, this.StateEditorModel.Entity, systemProvider));
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {

        }
    }

    /// <summary>
    /// View model for one row of a state's transition list: either a real transition or, when
    /// IsDummyForAdd is set, an add button.
    /// </summary>
    public class IndividualTransitionVM : CaldaTra.Structures.BasePropertyChangeNotifier
    {
        private string transitionName;
        public string TransitionName
        {
            get { return transitionName; }
            set { transitionName = value; this.NotifyPropertyChange(nameof(TransitionName)); }
        }

        /// <summary>
        /// Kept only so it can be handed to TransitionEditorVM when the transition is edited.
        /// </summary>
        private string TransitionPropName;

        private string stateName;
        public string StateName
        {
            get { return stateName; }
            set { stateName = value; this.NotifyPropertyChange(nameof(StateName)); }
        }

        private CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage> transitionIcon;
        public CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage> TransitionIcon
        {
            get { return transitionIcon; }
            set { transitionIcon = value; this.NotifyPropertyChange(nameof(TransitionIcon)); }
        }

        private CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage> stateIcon;
        public CaldaTra.Engine.Referencing.ObjectHandle<SpriteImage> StateIcon
        {
            get { return stateIcon; }
            set { stateIcon = value; this.NotifyPropertyChange(nameof(StateIcon)); }
        }

        public Boolean IsDummyForAdd { get; private set; }

        ConditionToTransitionState Transition;
        CaldaTra.Engine.Systems.ISystemProvider LoadedGameEngine { get; set; }
        CaldaTra.Engine.Systems.ISystemProvider systemProvider;
        StateEditorModel StateEditorModel;
        StatePropertyVM ParentVM;

        public IndividualTransitionVM(ConditionToTransitionState transition, string name, string propName, string iconName, StateEditorModel stateEditorModel, StatePropertyVM parentVM, CaldaTra.Engine.Systems.ISystemProvider loadedGameEngine, CaldaTra.Engine.Systems.ISystemProvider systemProvider, bool isDummyForAdd = false)
        {
            IsDummyForAdd = isDummyForAdd;
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            this.StateEditorModel = stateEditorModel;
            this.ParentVM = parentVM;

            // The dummy row needs only the new-button icon, so Transition, the names and
            // TransitionIcon stay null; AddTransition, its handler, uses none of them.
            if (IsDummyForAdd == true)
            {
                this.StateIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
                return;
            }

            Transition = transition;
            TransitionIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(iconName);
            this.TransitionName = name;
            this.TransitionPropName = propName;

            // The tool is found through LoadedGameEngine and keyed by the model's graph, while
            // every icon comes from systemProvider's asset cache.
            var tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(stateEditorModel.graph);
            string stateNameToUse = "";
            string stateTypeToUse = AvailableStateTypes.DefaultOrUnknownState;
            // A target with no stored name is labelled New Action, and one with no stored type
            // falls back to Idle; for example, a state with neither gets the Idle icon and the
            // label New Action.
            if (tool.CheckForStateName(transition.ToState))
            {
                stateNameToUse = tool.GetStateName(transition.ToState);
            }
            else
            {
                stateNameToUse = "New Action";
            }

            if (tool.CheckForStateType(transition.ToState))
            {
                stateTypeToUse = tool.GetStateType(transition.ToState);
            }

            // The type must be a key of AvailableStateTypes.TypesToIcons, or the indexer throws
            // KeyNotFoundException; the Idle fallback is one of its keys.
            this.StateIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(AvailableStateTypes.TypesToIcons[stateTypeToUse]);
            this.StateName = stateNameToUse;
        }

        public void EditTransition(object sender, ScreenLocationClickedArgs e)
        {
            // The new screen's bindings read TransitionName, TransitionIcon and the other members
            // of this TransitionEditorVM.
            TransitionEditorVM model = new TransitionEditorVM(Transition, this.TransitionName, TransitionPropName, this.TransitionIcon, this.StateEditorModel, LoadedGameEngine, systemProvider);
            TransitionEditorScreen screen = new TransitionEditorScreen(systemProvider);
            // sender must be a UIControl, because its ScreenManager performs the switch to the new
            // screen; any other sender makes the cast throw InvalidCastException.
            screen.DataContext = model;
            ((UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(screen, null, null);
        }

        public void AddTransition(object sender, ScreenLocationClickedArgs e)
        {
            // Adding is handed off to the StatePropertyVM given at construction.
            this.ParentVM.LaunchNewTransitionPicker();
        }
    }

    /// <summary>
    /// Row widget for an IndividualPropertyVM: the property name fills the left half and the
    /// evaluator editor fills the right half.
    /// </summary>
    public class PropertyEvaluatorPanel : UIControl, IUITemplateSelector
    {
        public PropertyEvaluatorPanel(CaldaTra.Engine.Systems.ISystemProvider systemProvider) : base(systemProvider)
        {
            Height = 0.275f;

            var top = new UIControl(systemProvider);
            top.UIStyleVariant = 5; //dark indented color
            top.Height = 1f;
            top.Padding = new Vector4(0.01f);

            var textBlockPropertyName = new TextBlock(systemProvider);
            textBlockPropertyName.Width = 0.5f;
            textBlockPropertyName.X = 0.025f;
            textBlockPropertyName.TextVerticalJustfication = VerticalAlignment.Center;
            textBlockPropertyName.AddBinding(new DataBinding("UITextBlockText", "NodeName", systemProvider));

            var uiControl = new UIControl(systemProvider);
            // Binding to the one-item list, with this panel as template, makes ConstructForData
            // build the evaluator editor for that item.
            uiControl.AddBinding(new DataBinding("ItemsSource", "OnlyEverOneEvaluator", systemProvider));
            uiControl.ItemsSourceTemplate = this;
            uiControl.Width = 0.5f;
            uiControl.X = 0.5f;

            top.AddChild(textBlockPropertyName);
            top.AddChild(uiControl);
            
            AddChild(top);
        }

        public UIControl ConstructForData(object dataContext, UIControl parent)
        {

            // GenericIEvaluatorWidget chooses which widget to build from the data passed in;
            // parent is not used.
            var control = GenericIEvaluatorWidget.ConstructCorrectPanelForData(dataContext, systemProvider);

            return control;
        }

    }
}
