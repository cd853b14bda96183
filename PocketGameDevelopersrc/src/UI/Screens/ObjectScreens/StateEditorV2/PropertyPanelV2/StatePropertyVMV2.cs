/*
 * Holds the data behind the state panel: the state's display name, one view model per editable
 * property and per outgoing transition, and the handlers that the panel's buttons call. The
 * constructor resolves each property to its node in either the state's own execution graph or the
 * parent machine's graph. It ends the transition list with a dummy entry used for adding. Adding a
 * transition is a two-step modal flow through ScreenManager, first a type picker and then a state
 * picker. TransitionReturnedWithIntentResult reacts to each picker's result and finally asks
 * StateEditorModelV2 to add the transition. ScreenManager must be set through setScreenManager or
 * TransitionedToWithIntent before a picker is launched.
 */
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Properties.Animation;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2;

/// <summary>
/// Returned and arriving screen intents reach this model through the two Transition methods below.
/// </summary>
public class StatePropertyVMV2 : BasePropertyChangeNotifier, ITransitionEventDataContext
{
    public StateV2 CurrentState { get; private set; }

    StateEditorModelV2 ParentVM;

    private string nodeName;
    public string NodeName
    {
        get { return nodeName; }
        set { nodeName = value; NotifyPropertyChange("NodeName"); }
    }

    private NotifyingList<IndividualPropertyVMV2> editableProperties;
    public NotifyingList<IndividualPropertyVMV2> EditableProperties
    {
        get { return editableProperties; }
        set { editableProperties = value; NotifyPropertyChange("EditableProperties"); }
    }

    private NotifyingList<IndividualTransitionVMV2> transitions;
    public NotifyingList<IndividualTransitionVMV2> Transitions
    {
        get { return transitions; }
        set { transitions = value; NotifyPropertyChange("Transitions"); }
    }

    ISystemProvider LoadedGameEngine;
    ISystemProvider systemProvider;

    //for state switching

    TransitionIntent sourceIntent;
    ScreenManager ScreenManager;

    public StatePropertyVMV2(StateV2 currentState, List<ConditionToTransitionStateV2>ownedTransitions, StateEditorModelV2 parentVM, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;
        this.LoadedGameEngine = parentVM.LoadedGameEngine;

        EditableProperties = new NotifyingList<IndividualPropertyVMV2>();
        Transitions = new NotifyingList<IndividualTransitionVMV2>();

        ParentVM = parentVM;
        CurrentState = currentState;
        // The default label is the state's class name. It is used when the editor tool holds no
        // custom name for this StateId.
        NodeName = CurrentState.GetType().Name;

        //get the state name from the editor
        StateEditorTool EditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(ParentVM.graph);
        if(EditorTool.CheckForStateName(currentState.StateId))
        {
            NodeName = EditorTool.GetStateName(currentState.StateId);
        }


        foreach (EditableExecNodeOutputWrapper NodeProperty in CurrentState.Properties)
        {

            //figure out which graph it comes from
            ExecutionGraph referencedGraph;
            // A property marked CurrentStates points into the state's own execution graph. Any
            // other location is read from the parent state machine's graph.
            if (NodeProperty.GraphLocation == StateMachineExecGraphReferenceLocation.CurrentStates)
            {
                referencedGraph = currentState.ExecutionGraph.ReferencedAsset;
            }
            else
            {
                referencedGraph = ParentVM.graph.ExecutionGraph.ReferencedAsset;
            }

            // NodeId is looked up in the chosen graph's AllNodesById, and the node is wrapped
            // together with its DisplayName for the property list.
            IExecGraphNode correspondingNode = referencedGraph.AllNodesById[NodeProperty.NodeId];
            EditableProperties.Add(new IndividualPropertyVMV2(correspondingNode, NodeProperty.DisplayName, parentVM, LoadedGameEngine, systemProvider));
            
        }


        
        foreach(ConditionToTransitionStateV2 transition in ownedTransitions)
        {
            // Real transitions are built with the dummy flag set to false and a null final
            // argument.
            Transitions.Add(new IndividualTransitionVMV2(transition, ParentVM, LoadedGameEngine, systemProvider, false, null));
        }

        //add dummy "add" transition at the end
        Transitions.Add(new IndividualTransitionVMV2(null, null, LoadedGameEngine, systemProvider, true, this));

        EditorTool.DisposeTool();
    }

    public void setScreenManager(ScreenManager screenmanager)
    {
        ScreenManager = screenmanager;
    }

    /// <summary>
    /// First step of adding a transition: shows a picker of AvailableTransitionTypesV2 under the
    /// LAUNCH_MODAL_GENERIC_PICKER code. When that picker returns BACK,
    /// TransitionReturnedWithIntentResult turns the result into the state picker.
    /// </summary>
    public void LaunchNewTransitionPicker()
    {
        //pass to the modal to change screens
        NewTypePickerVM Model = new NewTypePickerVM(AvailableTransitionTypesV2.TypesToDescriptions, AvailableTransitionTypesV2.TypesToIcons, "Pick a transition", systemProvider);

        NewTypePickerScreen NewTransitionPickerScreen = new NewTypePickerScreen(systemProvider);
        NewTransitionPickerScreen.DataContext = Model;

        TransitionIntent intent = new TransitionIntent((int)ScreenIntentCodes.LAUNCH_MODAL_GENERIC_PICKER, "");

        ScreenManager.TransitionToNewScreenForControl(NewTransitionPickerScreen, null, null, intent);
    }

    public void SetAsInitial(object sender, ScreenLocationClickedArgs e)
    {

    }

    public void DeleteState(object sender, ScreenLocationClickedArgs e)
    {
        // The panel sits on the editor's own screen, so going back would leave the editor; the
        // editor deletes the state itself.
        ParentVM.DeleteState(CurrentState);
    }

    /// <summary>
    /// Ignores a null intent and any result other than BACK. Each code is tested on its own: a
    /// chosen type opens the state picker, a chosen state adds the transition, a save request
    /// resaves the machine asset, and save-and-return passes the same intent one screen further
    /// back.
    /// </summary>
    public void TransitionReturnedWithIntentResult(TransitionIntent intent)
    {

        if (intent != null && intent.IntentResult == TransitionIntentResult.BACK)
        {
            if (intent.IntCode == (int)ScreenIntentCodes.LAUNCH_MODAL_GENERIC_PICKER)
            {
                //launch state picker screen
                StatePickerVMV2 StateScreenModel = new StatePickerVMV2(ParentVM, LoadedGameEngine, systemProvider);
                StatePickerScreenV2 NewTransitionPickerScreen = new StatePickerScreenV2(StateScreenModel, systemProvider);
                NewTransitionPickerScreen.DataContext = StateScreenModel;

                // ResultValue is cast to the chosen type name, which throws if it holds another
                // type. The source is this state and the target starts at 0. For example, picking
                // a type on state 7 sends (type, 7, 0) on to the state picker.
                newTransitionObject NewTransObj = new newTransitionObject(
                    (string)intent.ResultValue, CurrentState.StateId, 0);

                TransitionIntent genericTransIntent = new TransitionIntent((int)ScreenIntentCodes.LAUNCH_MODAL_GENERIC_STATE_PICKER, NewTransObj);

                ScreenManager.TransitionToNewScreenForControl(NewTransitionPickerScreen, null, null, genericTransIntent);
            }

            if(intent.IntCode == (int)ScreenIntentCodes.LAUNCH_MODAL_GENERIC_STATE_PICKER)
            {
                // ResultValue must be a newTransitionObject here. Its three fields go directly
                // into AddTransitionByType.
                newTransitionObject NewTransObj = (newTransitionObject)intent.ResultValue;
                //do the work of adding the new transition
                ParentVM.AddTransitionByType(NewTransObj.typeOfTransition, NewTransObj.fromStateID, NewTransObj.toStateID);
            }

            if(intent.IntCode == (int)ScreenIntentCodes.TRANSITION_VM_NEEDS_SAVE)
            {
                LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(ParentVM.graph, true);
            }

            if(intent.IntCode == (int)ScreenIntentCodes.TRANSITION_VM_NEEDS_SAVE_AND_RETURN)
            {
                ScreenManager.TransitionBackReturningIntent(null, null, intent, true);
            }

        }

    }

    public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
    {
        // Stores the manager that opened this screen, so that later pickers can be launched and
        // results returned through it.
        sourceIntent = intent;
        ScreenManager = screenManager;
    }

    /// <summary>
    /// Carries the picked transition type and the source and target state ids between the two
    /// picker steps.
    /// </summary>
    public class newTransitionObject
    {
        public string typeOfTransition;
        public uint fromStateID;
        public uint toStateID;

        public newTransitionObject(string type, uint from, uint to)
        {
            typeOfTransition = type;
            fromStateID = from;
            toStateID = to;
        }


    }

}
