/*
 * Two view models for the state editor's property panel. IndividualPropertyVMV2 carries a node
 * name and a one-item list holding the evaluator view model built for an exec graph node;
 * PropertyEvaluatorPanelV2 binds to both by name. IndividualTransitionVMV2 describes one outgoing
 * transition of a state. It asks the StateEditorTool registered for the model's graph for the
 * transition's name and type and for the target state's name and type, falls back to fixed
 * defaults, and loads the matching icons from the asset cache. Its edit handlers open a
 * TransitionEditorScreenV2 around itself, while a dummy entry only shows the "new" icon and
 * forwards clicks to the parent's transition picker.
 */
using System;
using PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2
{
    public class IndividualPropertyVMV2 : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string nodeName;

        public string NodeName
        {
            get { return nodeName; }
            set
            {
                nodeName = value;
                NotifyPropertyChange(nameof(NodeName));
            }
        }
        /// <summary>
        /// Bound as the ItemsSource of PropertyEvaluatorPanelV2, whose template builds one widget
        /// per item. The first constructor puts exactly one item in it, and the second leaves it
        /// empty.
        /// </summary>
        private NotifyingList<object> onlyEverOneEvaluator;

        public NotifyingList<object> OnlyEverOneEvaluator
        {
            get { return onlyEverOneEvaluator; }
            set
            {
                onlyEverOneEvaluator = value;
                NotifyPropertyChange(nameof(OnlyEverOneEvaluator));
            }
        }

        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private StateEditorModelV2 StateEditorModel;

        /// <summary>
        /// StateEditorModel must be assigned before the Add below, because the evaluator view model
        /// is built from parentVM.Entity, so parentVM cannot be null.
        /// </summary>
        public IndividualPropertyVMV2(IExecGraphNode currentNode, string name, StateEditorModelV2 parentVM, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            StateEditorModel = parentVM;

            NodeName = name;
            OnlyEverOneEvaluator = new NotifyingList<object>();
            OnlyEverOneEvaluator.Add(GenericIEvaluatorWidgetVM.ConstructCorrectVMForExecGraphOutputType(currentNode, StateEditorModel.Entity, systemProvider));
        }

        /// <summary>
        /// Sets up the name and services like the first constructor but starts with an empty
        /// evaluator list, so a bound panel has no evaluator widget to show.
        /// </summary>
        public IndividualPropertyVMV2(EditableExecNodeOutputWrapper currentIEvaluator, string name, StateV2 currentState, StateEditorModelV2 parentVM, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            StateEditorModel = parentVM;

            NodeName = name;
            OnlyEverOneEvaluator = new NotifyingList<object>();
        }

        public void TransitionReturnedWithIntentResult(CaldaTra.UI.TransitionIntent intent)
        {

        }

        public void TransitionedToWithIntent(CaldaTra.UI.TransitionIntent intent, CaldaTra.UI.ScreenManager screenManager)
        {

        }
    }
    public class IndividualTransitionVMV2 : BasePropertyChangeNotifier
    {
        private string transitionName;

        public string TransitionName
        {
            get { return transitionName; }
            set
            {
                transitionName = value;
                NotifyPropertyChange(nameof(TransitionName));
            }
        }
        private string stateName;

        public string StateName
        {
            get { return stateName; }
            set
            {
                stateName = value;
                NotifyPropertyChange(nameof(StateName));
            }
        }
        private ObjectHandle<SpriteImage> transitionIcon;

        public ObjectHandle<SpriteImage> TransitionIcon
        {
            get { return transitionIcon; }
            set
            {
                transitionIcon = value;
                NotifyPropertyChange(nameof(TransitionIcon));
            }
        }
        private ObjectHandle<SpriteImage> stateIcon;

        public ObjectHandle<SpriteImage> StateIcon
        {
            get { return stateIcon; }
            set
            {
                stateIcon = value;
                NotifyPropertyChange(nameof(StateIcon));
            }
        }

        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private StateEditorModelV2 StateEditorModel;
        /// <summary>
        /// Only set when the constructor receives a parent, and AddTransition reads it, so only
        /// entries built with a parent can launch the picker.
        /// </summary>
        private StatePropertyVMV2 ParentVM;

        /// <summary>
        /// Stays null on a dummy entry, because the constructor returns before the type lookup.
        /// </summary>
        public string transitionType { get; private set; }
        public ConditionToTransitionStateV2 Transition { get; private set; }

        /// <summary>
        /// True for the extra "add" entry, which has no transition behind it.
        /// </summary>
        public bool IsDummyForAdd { get; private set; }

        public IndividualTransitionVMV2(ConditionToTransitionStateV2 transition, StateEditorModelV2 stateEditorModel, ISystemProvider loadedGameEngine, ISystemProvider systemProvider, bool isDummyForAdd = false, StatePropertyVMV2 parentVM = null)
        {
            IsDummyForAdd = isDummyForAdd;
            LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            StateEditorModel = stateEditorModel;
            ParentVM = parentVM;

            // A dummy entry sets only StateIcon and returns early. The transition argument is
            // never read on this path, and Transition, TransitionName, TransitionIcon and
            // StateName keep their defaults.
            if (IsDummyForAdd)
            {
                StateIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");

                return;
            }

            //retrieve the type for the transition from the tool and the icon for the type
            var editor = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(stateEditorModel.graph);
            Transition = transition;

            string transName = "";
            string transType = "";

            // Example: a transition with no stored name or type shows "New Transition" with the
            // Duration icon.
            if (editor.CheckForTransitionName(transition.TransitionId))
            {
                transName = editor.GetTransitionName(transition.TransitionId);
            }
            else 
            {
                transName = "New Transition";
            }

            if(editor.CheckForTransitionType(transition.TransitionId))
            {
                transType = editor.GetTransitionType(transition.TransitionId);
            }
            else
            {
                transType = "Duration";
            }
            transitionType = transType;

            // Unlike the state type below, transType is used as a TypesToIcons key without a
            // ContainsKey check, so any stored transition type must be a key there.
            TransitionIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(AvailableTransitionTypesV2.TypesToIcons[transType]);

            TransitionName = transName;

            //state name and image
            string stateName = "";

            // A target state with no stored name is labelled "New Action".
            if (editor.CheckForStateName(transition.ToState))
            {
                stateName = editor.GetStateName(transition.ToState);
            }
            else
            {
                stateName = "New Action";
            }

            // A target state with no stored type, or one no longer a key of TypesToIcons, shows
            // the Idle icon, as the state graph shows it.
            string stateType = AvailableStateTypesV2.Idle;
            if (editor.CheckForStateType(transition.ToState) && AvailableStateTypesV2.TypesToIcons.ContainsKey(editor.GetStateType(transition.ToState)))
            {
                stateType = editor.GetStateType(transition.ToState);
            }

            StateIcon = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(AvailableStateTypesV2.TypesToIcons[stateType]);

            StateName = stateName;
        }

        /// <summary>
        /// Both EditTransition overloads do the same work for different event signatures. The
        /// editor view model wraps this entry, and the screen gets it as DataContext before the
        /// transition. sender must be a UIControl, because its ScreenManager performs the
        /// navigation.
        /// </summary>
        public void EditTransition(object sender, CaldaTra.UI.ScreenLocationClickedArgs e)
        {
            var buildingVM = new TransitionEditorVMV2(this, StateEditorModel, LoadedGameEngine, systemProvider);
            var screen = new TransitionEditorScreenV2(systemProvider);
            screen.DataContext = buildingVM;

            ((CaldaTra.UI.UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(screen);
        }

        /// <summary>
        /// Variant for handlers raised with plain EventArgs, which builds the same editor screen as
        /// the overload above.
        /// </summary>
        public void EditTransition(object sender, EventArgs e)
        {
            var buildingVM = new TransitionEditorVMV2(this, StateEditorModel, LoadedGameEngine, systemProvider);
            var screen = new TransitionEditorScreenV2(systemProvider);
            screen.DataContext = buildingVM;

            ((CaldaTra.UI.UIControl)sender).ScreenManager.Ref.TransitionToNewScreenForControl(screen);
        }

        /// <summary>
        /// Relies on ParentVM from the constructor, so it is only meaningful on entries created
        /// with a parent, such as the dummy "add" entry.
        /// </summary>
        public void AddTransition(object sender, CaldaTra.UI.ScreenLocationClickedArgs e)
        {
            ParentVM.LaunchNewTransitionPicker();
        }
    }
}
