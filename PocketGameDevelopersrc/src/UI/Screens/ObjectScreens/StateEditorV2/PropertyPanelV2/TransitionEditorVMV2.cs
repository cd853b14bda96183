/*
 * Backs the panel for editing one transition of a state machine graph. It shows the target state's
 * name and type icon, the transition's own name and icon, and one property editor for the node
 * that holds the transition's rule. The constructor asks a state editor tool for the target
 * state's name and type, then finds the rule node in either the source state's execution graph or
 * the graph-wide one. Two actions leave the panel through the screen manager: a state picker
 * opened with code 32, whose resolved result updates StateName, and a return with code 28 that
 * carries the transition back.
 */
using Newtonsoft.Json;
using CaldaTra;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.Threading;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel;
using CaldaTra.Scripting.ExecutionGraphs;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2
{
    public class TransitionEditorVMV2 : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string nodeName;
        /// <summary>
        /// Holds the same transition as currentTransition once the constructor finishes; the picker
        /// and delete actions read this field.
        /// </summary>
        private ConditionToTransitionStateV2 CurrentTransition;
        public string TransitionName
        {
            get
            {
                return this.nodeName;
            }
            set
            {
                this.nodeName = value;
                this.NotifyPropertyChange("TransitionName");
            }
        }
        private string stateName;
        public string StateName
        {
            get
            {
                return this.stateName;
            }
            set
            {
                this.stateName = value;
                this.NotifyPropertyChange("StateName");
            }
        }
        private NotifyingList<IndividualPropertyVMV2> editableProperties;
        public NotifyingList<IndividualPropertyVMV2> EditableProperties
        {
            get
            {
                return editableProperties;
            }
            set
            {
                editableProperties = value;
                NotifyPropertyChange("EditableProperties"); 
            }
        }


        private ObjectHandle<SpriteImage> transitionIcon;
        public ObjectHandle<SpriteImage> TransitionIcon
        {
            get
            {
                return this.transitionIcon;
            }
            set
            {
                this.transitionIcon = value;
                this.NotifyPropertyChange("TransitionIcon");
            }
        }

        private ObjectHandle<SpriteImage> nodeImage;
        public ObjectHandle<SpriteImage> NodeImage
        {
            get
            {
                return this.nodeImage;
            }
            set
            {
                this.nodeImage = value;
                this.NotifyPropertyChange("NodeImage");
            }
        }

        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        private ConditionToTransitionStateV2 currentTransition;
        private StateEditorModelV2 ParentVM;
        private ScreenManager ScreenManager;
        private IndividualTransitionVMV2 TransitionVM;

        public TransitionEditorVMV2(IndividualTransitionVMV2 transitionVM, StateEditorModelV2 parentVM, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.TransitionVM = transitionVM;
            this.currentTransition = this.TransitionVM.Transition;
            this.LoadedGameEngine = loadedGameEngine;
            this.systemProvider = systemProvider;
            this.ParentVM = parentVM;

            // The tool is built for the parent's graph and answers questions about the target
            // state's name and type.
            StateEditorTool stateTool = this.LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(parentVM.graph);

            // Defaults used when the tool reports no type or name for the target state: type
            // "Idle" and the name "Not yet configured".
            string stateType = "Idle";
            string stateName = "";

            

            if (stateTool.CheckForStateName(currentTransition.ToState))
                stateName = stateTool.GetStateName(currentTransition.ToState);
            else
                stateName = "Not yet configured";
            
            if (stateTool.CheckForStateType(currentTransition.ToState))
                stateType = stateTool.GetStateType(currentTransition.ToState);

            // The state type, either the default or the one read from the tool, selects the node
            // image through TypesToIcons.
            this.NodeImage = this.systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>(AvailableStateTypesV2.TypesToIcons[stateType]);
            this.StateName = stateName;
            this.TransitionName = TransitionVM.TransitionName;
            // Requests a new handle instance for the icon instead of sharing the row's handle.
            this.TransitionIcon = systemProvider.GetSystem<IAssetCacheSystem>().RequestNewInstanceOfHandleForAsset<SpriteImage>(TransitionVM.TransitionIcon);
            this.CurrentTransition = currentTransition;

            this.EditableProperties = new NotifyingList<IndividualPropertyVMV2>();
            ExecutionGraph targetGraph;
            // THIS_NODE means the rule lives in the execution graph of the transition's source
            // state. Otherwise the rule is looked up in the state machine's own execution graph.
            // RuleNodeId must exist in whichever graph is chosen.
            if (TransitionVM.Transition.RuleGraphLocation == StateMachineExecGraphReferenceLocation.THIS_NODE)
                targetGraph = ParentVM.graph.StatesById[transitionVM.Transition.FromState].ExecutionGraph.ReferencedAsset;
            else
                targetGraph = ParentVM.graph.ExecutionGraph.ReferencedAsset;
            IExecGraphNode transitionNode = targetGraph.AllNodesById[transitionVM.Transition.RuleNodeId];

            // The list always holds a single editor, built for the rule node and the transition's
            // type.
            this.EditableProperties.Add(new IndividualPropertyVMV2(transitionNode, transitionVM.transitionType, parentVM, this.LoadedGameEngine, systemProvider));
        }

        /// <summary>
        /// Sends the picker the transition's name plus its from and to state IDs under code 32. The
        /// result comes back through TransitionReturnedWithIntentResult.
        /// </summary>
        public void LaunchStatePicker(object sender, ScreenLocationClickedArgs e)
        {
            StatePickerVMV2 statePicker = new StatePickerVMV2(ParentVM, this.LoadedGameEngine, systemProvider);
            StatePickerScreenV2 statePickerForTransition = new StatePickerScreenV2(statePicker, systemProvider);
            statePickerForTransition.DataContext = statePicker;
            StatePropertyVM.newTransitionObject transition = new StatePropertyVM.newTransitionObject(TransitionName, CurrentTransition.FromState, CurrentTransition.ToState);
            TransitionIntent newIntent = new TransitionIntent(32, transition);
            ScreenManager.TransitionToNewScreenForControl(statePickerForTransition, null, null, newIntent);
        }

        public void DeleteTransition(object sender, ScreenLocationClickedArgs e)
        {
            // The transition is both the intent payload and its result value, so the receiving
            // screen can read it either way.
            TransitionIntent returnIntent = new TransitionIntent(28,CurrentTransition);
            returnIntent.ResultValue = CurrentTransition;
            ScreenManager.TransitionBackReturningIntent(null, null, returnIntent, true);
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

            // Only a resolved intent with code 32 changes anything here. The displayed name is
            // then the picked state's ToString, looked up by its ID in the parent graph.
            if (intent != null && intent.IntentResult == TransitionIntentResult.IntentResolved)
            {
                if (intent.IntCode == 32)
                {
                    StatePropertyVM.newTransitionObject currentTransitionObject = (StatePropertyVM.newTransitionObject)intent.ResultValue;
                    StateName = ParentVM.graph.StatesById[currentTransitionObject.toStateID].ToString();
                }
            }
        }

        /// <summary>
        /// Must run before LaunchStatePicker or DeleteTransition, because both rely on the stored
        /// screen manager.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
        }
    }
}
