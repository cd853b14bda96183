/*
 * Holds the view model behind the property panel for one state. The constructor wraps each of the
 * state's properties as an IndividualPropertyVM. It also turns every owned transition into an
 * IndividualTransitionVM, reading the transition's name and type from a StateEditorTool for the
 * parent graph, and finishes with one dummy entry for adding. TransitionedToWithIntent must run
 * before any handler that navigates, because it supplies the ScreenManager they call. Navigation
 * is driven by intent codes: LaunchNewTransitionPicker sends 34, a successful 34 result opens the
 * state picker with code 33, and a successful 33 result adds the transition through
 * StateEditorModel.
 */
using CaldaTra.Engine.Binding;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using System;
using System.Collections.Generic;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel
{
    public class StatePropertyVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private StateEditorModel ParentVM;
        private State CurrentState;

        private String nodeName;
        public String NodeName { get { return nodeName; } set { nodeName = value; NotifyPropertyChange("NodeName"); } }

        private NotifyingList<IndividualPropertyVM> editableProperties;
        public NotifyingList<IndividualPropertyVM> EditableProperties { get { return editableProperties; } set { editableProperties = value; NotifyPropertyChange("EditableProperties"); } }

        private NotifyingList<IndividualTransitionVM> transitions;
        public NotifyingList<IndividualTransitionVM> Transitions { get { return transitions; } set { transitions = value; NotifyPropertyChange("Transitions"); } }

        /// <summary>
        /// Comes from the parent model and serves engine-side systems: editor tools here and the
        /// asset cache on code 31. Screens and pickers are built with systemProvider instead.
        /// </summary>
        private ISystemProvider LoadedGameEngine;

        private ISystemProvider systemProvider;
        public StatePropertyVM(State currentState, List<ConditionToTransitionState>ownedTransitions, StateEditorModel parentVM, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            
            LoadedGameEngine = parentVM.LoadedGameEngine;
            
            EditableProperties = new NotifyingList<IndividualPropertyVM>();
            Transitions = new NotifyingList<IndividualTransitionVM>();

            ParentVM = parentVM;
            CurrentState = currentState;


            NodeName = CurrentState.GetType().Name;
            
            // The tool is fetched for the parent's graph and released with DisposeTool once the
            // names and types have been read, so it only lives for the length of the constructor.
            StateEditorTool tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(ParentVM.graph);
            
            foreach(var editable in CurrentState.Properties)
            {
                EditableProperties.Add(new IndividualPropertyVM(editable.Evaluator,editable.DisplayName,  ParentVM, LoadedGameEngine, systemProvider));
            }
            
            // Example: a transition whose id has no stored name or type gets the name "New
            // Transition" and the type "Duration", and its icon comes from
            // AvailableTransitionTypes.TypesToIcons["Duration"].
            foreach(var transition in ownedTransitions)
            {
                string transName = "";
                string transType = "";
                if (tool.CheckForTransitionName(transition.TransitionId))
                {
                    transName = tool.GetTransitionName(transition.TransitionId);
                }else
                {
                    transName = "New Transition";
                }
                if (tool.CheckForTransitionType(transition.TransitionId))
                {
                    transType = tool.GetTransitionType(transition.TransitionId);
                } else
                {
                    transType = "Duration";
                }
                Transitions.Add(new IndividualTransitionVM(transition, transName,
                    transType, AvailableTransitionTypes.TypesToIcons[transType], ParentVM, this, LoadedGameEngine , systemProvider, false));
            }
            // The trailing dummy has a null transition and IsDummyForAdd set to true.
            // StatePropertyPanel shows it as the "Add Transition" button.
            Transitions.Add(new IndividualTransitionVM(null, "", "", "", parentVM,this, LoadedGameEngine, systemProvider, true));
            tool.DisposeTool();
        }

        /// <summary>
        /// Opens the type picker with intent code 34. The picked type string returns through
        /// TransitionReturnedWithIntentResult.
        /// </summary>
        public void LaunchNewTransitionPicker()
        {
            NewTypePickerVM context = new NewTypePickerVM(AvailableTransitionTypes.TypesToDescriptions, AvailableTransitionTypes.TypesToIcons, "Pick a transition",systemProvider);
            NewTypePickerScreen screen = new NewTypePickerScreen(systemProvider);
            screen.DataContext = context;
            TransitionIntent intent = new TransitionIntent(34, "");
            ScreenManager.TransitionToNewScreenForControl(screen, null,null,  intent);
        }

        public void SetAsInitial(object sender, ScreenLocationClickedArgs e)
        {
            // Delegates to the parent model, which decides the initial state of the graph.
            ParentVM.setInitialState(CurrentState);
        }
        public void DeleteState(object sender, ScreenLocationClickedArgs e)
        {
            // Returns to the previous screen with code 29, result SUCCESS and the state as
            // ResultValue. The intent stored by TransitionedToWithIntent goes along as the
            // payload.
            TransitionIntent intent = new TransitionIntent(29, sourceIntent);
            intent.IntentResult = TransitionIntentResult.SUCCESS;
            intent.ResultValue = CurrentState;
            ScreenManager.TransitionBackReturningIntent(null, null, intent, true);
        }

        /// <summary>
        /// Each code is checked in turn, and an intent matches at most one of them. Any result
        /// other than SUCCESS, or a null intent, is ignored.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            if(intent != null)
            {
                if(intent.IntentResult == TransitionIntentResult.SUCCESS)
                {
                    if(intent.IntCode == 34)
                    {
                        StatePickerVM context = new StatePickerVM(ParentVM, LoadedGameEngine, systemProvider);
                        StatePickerScreen screen = new StatePickerScreen(context, systemProvider);
                        screen.DataContext = context;
                        // The ResultValue of a code 34 result is cast to the chosen type string.
                        // The new object starts from the current state's id with toStateID set to
                        // 0, and whatever object comes back with code 33 is what
                        // AddTransitionByType receives.
                        newTransitionObject obj = new newTransitionObject((String)intent.ResultValue, CurrentState.StateId, 0);
                        TransitionIntent sendingIntent = new TransitionIntent(33, obj);
                        ScreenManager.TransitionToNewScreenForControl(screen, null,null, sendingIntent);
                    }

                    if(intent.IntCode == 33)
                    {
                        newTransitionObject obj = (newTransitionObject)intent.ResultValue;
                        ParentVM.AddTransitionByType(obj.typeOfTransition, obj.fromStateID, obj.toStateID);
                        // After the transition is added, the picker screen is closed.
                        ScreenManager.TransitionBack(null, null, true);
                    }
                    if(intent.IntCode == 31)
                    {
                        // Code 31 only resaves the graph asset through the engine's asset cache.
                        LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(ParentVM.graph, true);
                    }
                    if (intent.IntCode == 28)
                    {
                        // Code 28 is the intent sent by TransitionEditorVM.DeleteTransition. It is
                        // passed unchanged to the screen behind this one.
                        ScreenManager.TransitionBackReturningIntent(null, null, intent, true);
                    }
                }
            }
        }
        /// <summary>
        /// Carries a transition type or name plus its from-state and to-state ids through picker
        /// screens. TransitionEditorVM reuses it with code 32.
        /// </summary>
        public class newTransitionObject
        {
            public string typeOfTransition;
            public uint fromStateID;
            public uint toStateID;

            public newTransitionObject(string type, uint from, uint to)
            {
                this.typeOfTransition = type;
                this.fromStateID = from;
                this.toStateID = to;
            }
        }

        TransitionIntent sourceIntent;
        ScreenManager ScreenManager;
        /// <summary>
        /// Must be called before any navigating handler, because sourceIntent and ScreenManager are
        /// only set here.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.sourceIntent = intent;
            this.ScreenManager = screenManager;
        }
    }
}
