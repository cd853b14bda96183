/*
 * Loads an entity's state-machine graph into a graph-panel view model and keeps the two in step as
 * states and transitions are added, deleted, retargeted or made initial. The constructor reads
 * each state's and transition's display name and type from the state editor tool, keyed by StateId
 * or TransitionId, and falls back to defaults when none are stored. Screen flow goes through
 * intents: TransitionedToWithIntent stores the screen manager and source intent, the add button
 * opens a type picker, TransitionReturnedWithIntentResult applies what the picker or other screens
 * return, and the back button resaves the graph and returns the source intent. The two type
 * classes hold the string keys that link stored types to icons and picker descriptions.
 */
using CaldaTra;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.ConditionExecNodes;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StatesV2;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using System;
using System.Collections.Generic;
using System.Linq;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor;
using CaldaTra.Scripting.ExecutionGraphs;
using Microsoft.Xna.Framework;
using EditorTools = CaldaTra.Engine.EditorTools;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2
{
    /// <summary>
    /// View model behind the V2 state editor screen. It owns the link between the StateGraphV2
    /// asset and GraphVM, and each edit method changes both so the view matches the graph.
    /// </summary>
    public class StateEditorModelV2 : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// Used for editor tools, file paths and asset saving. The separate systemProvider field
        /// serves UI sprites and widgets.
        /// </summary>
        public ISystemProvider LoadedGameEngine;
        /// <summary>
        /// Null until TransitionedToWithIntent runs. The add and back click handlers and each new
        /// property panel view model use it, so that call must come first.
        /// </summary>
        private ScreenManager ScreenManager;
        private ISystemProvider systemProvider;

        ObjectHandle<SpriteImage> addImage;
        /// <summary>
        /// The setter raises a change notification so a bound add button redraws when the pressed
        /// and normal sprites are swapped.
        /// </summary>
        public ObjectHandle<SpriteImage> AddImage
        {
            get { return addImage; }
            set { addImage = value; NotifyPropertyChange(nameof(AddImage)); }
        }

        bool hasAnimations = false;
        /// <summary>
        /// Set once in the constructor from the animation tool's modified flag for this entity.
        /// </summary>
        public bool HasAnimations
        {
            get { return hasAnimations; }
            set { hasAnimations = value; NotifyPropertyChange(nameof(HasAnimations)); }
        }

        /// <summary>
        /// The graph asset referenced by the entity's CStateMachineV2. Edits go straight into it,
        /// and AddNewState and the back button resave it.
        /// </summary>
        public StateGraphV2 graph { get; private set; }
        public EntityBase Entity { get; private set; }
        public GraphPanelVM<StateV2, ConditionToTransitionStateV2> GraphVM { get; private set; }

        /// <summary>
        /// The node whose property panel is showing. The selection handler compares against it to
        /// skip repeated events for the same node.
        /// </summary>
        public GraphPanelNodeVM<StateV2, ConditionToTransitionStateV2> selectedGraphNode { get; private set; } = null;

        /// <summary>
        /// Must be assigned before any node selection event arrives, because the selection handler
        /// reads its property panel container.
        /// </summary>
        public StateEditorPanelV2 WidgetAccess { get; internal set; } = null;

        /// <summary>
        /// The intent this screen was opened with. The back button sets its ResultValue to true and
        /// hands it back to the screen manager.
        /// </summary>
        private TransitionIntent SourceIntent { get; set; } = null;

        public StateEditorModelV2(EntityBase entity, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.Entity = entity;

            this.systemProvider = systemProvider;

            LoadedGameEngine = loadedGameEngine;

            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");

            // HasAnimations copies the tool's flag once, so later changes to the tool are not
            // reflected here.
            var animationTool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EditorTools.SpriteAnimationTool>(entity);
            bool hasAnimations = animationTool.AnimationsForEntityAreModified();
            HasAnimations = hasAnimations;

            // The entity must carry a CStateMachineV2 component, because its StateGraphToLoad
            // supplies the graph the whole model edits.
            CStateMachineV2 stateMachine = entity.GetComponent<CStateMachineV2>().Ref;
            graph = stateMachine.StateGraphToLoad.ReferencedAsset;

            GraphVM = new GraphPanelVM<StateV2, ConditionToTransitionStateV2>(0.16f, systemProvider);

            // The tool is fetched per graph and holds the friendly names and type keys that the
            // graph itself does not store.
            var stateEditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EditorTools.StateEditorTool>(graph);

            foreach (var state in graph.AllStates)
            {
                bool setToEntry = false;

                string name = "";
                // The default type is the first key of TypesToDescriptions. It is replaced below
                // when the tool has a stored type for this state.
                string type = AvailableStateTypesV2.TypesToDescriptions.First().Key;

                if (stateEditorTool.CheckForStateName(state.StateId))
                {
                    name = stateEditorTool.GetStateName(state.StateId);
                }
                else
                {
                    name = "Not yet configured";
                }

                if(stateEditorTool.CheckForStateType(state.StateId))
                {
                    type = stateEditorTool.GetStateType(state.StateId);
                }

                // Only the graph's InitialState is marked as the entry node in the view.
                if(state == graph.InitialState)
                {
                    setToEntry = true;
                }

                // The stored type must be a TypesToIcons key for the lookup below to work. For
                // example, a state stored as "Slam" is not a key there, so it is shown with the
                // Idle icon.
                if(AvailableStateTypesV2.TypesToIcons.ContainsKey(type) == false)
                {
                    type = "Idle";
                }

                GraphVM.AddNode(name, AvailableStateTypesV2.TypesToIcons[type], state, setToEntry);
            }

            // Transitions use "New Transition" as the fallback name and the first transition
            // description key as the fallback type. Unlike states, there is no icon fallback, so a
            // stored transition type must be a TypesToIcons key.
            foreach (var transition in graph.AllTransitions)
            {
                string name = "";
                string type = "";

                if (stateEditorTool.CheckForTransitionName(transition.TransitionId))
                {
                    name = stateEditorTool.GetTransitionName(transition.TransitionId);
                }
                else
                {
                    name = "New Transition";
                }

                if (stateEditorTool.CheckForTransitionType(transition.TransitionId))
                {
                    type = stateEditorTool.GetTransitionType(transition.TransitionId);
                }
                else
                {
                    type = AvailableTransitionTypesV2.TypesToDescriptions.First().Key;
                }

                // Both FromState and ToState must be ids present in StatesById, so states have to
                // be loaded before their edges.
                GraphVM.AddEdge(transition, graph.StatesById[transition.FromState], graph.StatesById[transition.ToState], AvailableTransitionTypesV2.TypesToIcons[type]);
            }

            // Node selection opens the state's property panel, and an edge's button opens the
            // transition editor.
            GraphVM.selectionChangedEvent += GraphVM_selectionChangedEvent;
            GraphVM.edgeSelectionEvent += GraphVM_editTransitionClicked;
        }

        /// <summary>
        /// Builds a new state of the picked type inside one tool transaction. Keys without a case,
        /// such as moveOnGround or spawn, reach the default branch, which only resumes asset
        /// saving, so no state is added.
        /// </summary>
        public void CreateNewStateToAddByType(string stateNameKey, string friendlyName)
        {
            var editorToolsSystem = LoadedGameEngine.GetSystem<IEditorToolsSystem>();

            editorToolsSystem.BeginToolTransaction();
            var animationTool = editorToolsSystem.GetToolWithAssetState<EditorTools.SpriteAnimationTool>(Entity);
            // Saving stays paused while the builder changes animations. AddNewState resumes it
            // after the state is registered, and the default branch resumes it when nothing is
            // built.
            animationTool.PauseAssetSaving();
            animationTool.AssetDefaultFrameAnimation = 16;

            switch (stateNameKey)
            {
                case AvailableStateTypesV2.Idle:
                    // The builder receives the internal name "Idle", while friendlyName only
                    // reaches the editor tool and the execution graph file name.
                    StateV2GraphBuilder.AddIdleStateV2(Entity, graph, out _, "Idle", new HashSet<SpriteAtlas>(), animationTool, null, LoadedGameEngine, out IdleStateV2 idle);
                    AddNewState(idle, friendlyName, stateNameKey, AvailableStateTypesV2.TypesToIcons[stateNameKey], animationTool);
                    break;
                case AvailableStateTypesV2.moveDirection:
                    StateV2GraphBuilder.AddMoveInDirectionStateV2(Entity, graph, out _, "Move",
                        animationTool, 
                        new HashSet<SpriteAtlas>(),
                        1f,
                        1f,
                        new Vector2(1f, 0f), LoadedGameEngine, out MoveInDirectionStateV2 move);
                    AddNewState(move, friendlyName, stateNameKey, AvailableStateTypesV2.TypesToIcons[stateNameKey], animationTool);
                    break;
                case AvailableStateTypesV2.jump:
                    StateV2GraphBuilder.AddJumpStateV2(Entity, graph, out _, "Jump",
                        animationTool,
                        new HashSet<SpriteAtlas>(),
                        1f, 
                        1f,
                        1.0f, LoadedGameEngine, out JumpStateV2 jump);
                    AddNewState(jump, friendlyName, stateNameKey, AvailableStateTypesV2.TypesToIcons[stateNameKey], animationTool);
                    break;
                default:
                    animationTool.UnPauseAssetSaving(true);
                    break;
            }
            // This closes the transaction opened above on every branch, including the default one.
            editorToolsSystem.FinishToolTransaction();

        }

        /// <summary>
        /// Order matters here. The state has joined the graph in its builder; its name and type
        /// are stored under its StateId, and the tool is disposed before the view gets the node. The execution
        /// graph file name combines friendlyName and StateId, for example "execGraph_Jump
        /// Action_7", so two actions with the same friendly name still get separate files. The
        /// graph is resaved last, after its execution graph is on disk.
        /// </summary>
        public void AddNewState(StateV2 state, string friendlyName, string typeName, string iconName, EditorTools.SpriteAnimationTool animationTool)
        {
            // The call casts the state to CompiledScriptBaseStateV2, so every state passed here
            // must be of that type.
            AddSpriteAnimationsForState(state);

            var stateEditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EditorTools.StateEditorTool>(graph);

            stateEditorTool.SetStateName(friendlyName, state.StateId);
            stateEditorTool.SetStateType(typeName, state.StateId);

            stateEditorTool.DisposeTool();

            GraphVM.AddNode(typeName, iconName, state);
            
            // Clears the modified flag before saving resumes, paused since
            // CreateNewStateToAddByType began.
            animationTool.SetAnimationsForEntityAreModified(false);
            animationTool.UnPauseAssetSaving(true);

            // A handle for the state's execution graph is needed so the cache can write it to a
            // new path made from friendlyName and StateId.
            var execHandle = LoadedGameEngine.GetSystem<IAssetCacheSystem>().RequestHandleForAsset<ExecutionGraph>(state.ExecutionGraph.ReferencedAsset);
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(execHandle, LoadedGameEngine.GetSystem<IFilePathSystem>().CreateAssetFileLocation<ExecutionGraph>("execGraph_" + friendlyName + "_" + state.StateId));
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(graph);
        }

        /// <summary>
        /// Deletes nothing while the graph holds only one state, so a graph always keeps at least
        /// one state. The view and tool metadata are cleaned up together with the graph.
        /// </summary>
        public void DeleteState(StateV2 toDelete)
        {
            if (graph.AllStates.Count > 1)
            {
                var stateEditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EditorTools.StateEditorTool>(graph);

                if (toDelete == graph.InitialState)
                {
                    // When the initial state is deleted, the view is told through
                    // SetInitialNodeToCurrent(true) before the node goes away.
                    GraphVM.SetInitialNodeToCurrent(true);
                }

                // The transitions to remove are queried while the state is still in the graph,
                // then the view drops the node and those edges before the graph deletes the state.
                GraphVM.RemoveNodeAndOwnedEdges(graph.GetTransitionsForDeleteState(toDelete));
                graph.DeleteState(toDelete);
                stateEditorTool.RemoveStateInfo(toDelete.StateId);
            }
        }

        /// <summary>
        /// toState must be a key in StatesById, or the lookup throws before either the view or the
        /// graph changes.
        /// </summary>
        public void retargetTransition(ConditionToTransitionStateV2 transition, uint toState)
        {
            var newTargetState = graph.StatesById[toState];

            GraphVM.retargetEdge(transition, newTargetState);
            graph.retargetTransition(transition, newTargetState);
        }
        
        /// <summary>
        /// Each case builds a condition node tree with a default threshold (for Duration, state
        /// duration &gt;= 2.0), adds it to the source state's execution graph, then registers the
        /// transition by the tree's root node id and result node id. Afterwards it stores the name
        /// and type, disposes the tool, and draws the edge.
        /// </summary>
        public void AddTransitionByType(string transition, uint fromStateID, uint toStateID)
        {


            IExecGraphNode transitionScriptNodeId;
            uint evalResultNodeId;
            ConditionToTransitionStateV2 newEval;
            var stateEditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<EditorTools.StateEditorTool>(graph);
            switch (transition)
            {
                case AvailableTransitionTypesV2.Duration:
                    ExecNodeCollectionsForConditions.CreateStateDurationEvaluator(2.0f, ExecNodeCollectionsForConditions.FloatComparisonConditionType.GreaterThanOrEqual,
                        out transitionScriptNodeId, out evalResultNodeId);
                    // The tree goes into the from-state's execution graph, because the transition
                    // refers to these node ids and the from-state runs them.
                    graph.StatesById[fromStateID].ExecutionGraph.ReferencedAsset.AddNodeTree(transitionScriptNodeId);

                    newEval = graph.AddNewTransition(fromStateID, toStateID, CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StateMachineExecGraphReferenceLocation.FromResultValueFloat,
                        transitionScriptNodeId.NodeId, evalResultNodeId);

                    stateEditorTool.SetTransitionName("New Duration Transition", newEval.TransitionId);
                    stateEditorTool.SetTransitionType(AvailableTransitionTypesV2.Duration, newEval.TransitionId);

                    stateEditorTool.DisposeTool();
                    AddTransition(newEval, AvailableTransitionTypesV2.Duration);
                    break;
                case AvailableTransitionTypesV2.Speed:
                    ExecNodeCollectionsForConditions.CreateStateSpeedXEvaluator(2f, 
                        ExecNodeCollectionsForConditions.FloatComparisonConditionType.GreaterThanOrEqual,
                        out transitionScriptNodeId, out evalResultNodeId);
                    graph.StatesById[fromStateID].ExecutionGraph.ReferencedAsset.AddNodeTree(transitionScriptNodeId);

                    newEval = graph.AddNewTransition(fromStateID, toStateID, CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StateMachineExecGraphReferenceLocation.FromResultValueFloat,
                        transitionScriptNodeId.NodeId, evalResultNodeId);

                    stateEditorTool.SetTransitionName("New Speed Transition", newEval.TransitionId);
                    stateEditorTool.SetTransitionType(AvailableTransitionTypesV2.Speed, newEval.TransitionId);

                    stateEditorTool.DisposeTool();
                    AddTransition(newEval, AvailableTransitionTypesV2.Speed);
                    break;
                case AvailableTransitionTypesV2.Distance:
                    ExecNodeCollectionsForConditions.CreateStateTraveledDistanceEvaluator(2f, ExecNodeCollectionsForConditions.FloatComparisonConditionType.GreaterThanOrEqual,
                        out transitionScriptNodeId, out evalResultNodeId);
                    graph.StatesById[fromStateID].ExecutionGraph.ReferencedAsset.AddNodeTree(transitionScriptNodeId);

                    newEval = graph.AddNewTransition(fromStateID, toStateID, CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StateMachineExecGraphReferenceLocation.FromResultValueFloat, 
                        transitionScriptNodeId.NodeId, evalResultNodeId);

                    stateEditorTool.SetTransitionName("New Distance Transition", newEval.TransitionId);
                    stateEditorTool.SetTransitionType(AvailableTransitionTypesV2.Distance, newEval.TransitionId);

                    stateEditorTool.DisposeTool();
                    AddTransition(newEval, AvailableTransitionTypesV2.Distance);
                    break;
                case AvailableTransitionTypesV2.Health:
                    ExecNodeCollectionsForConditions.CreateStateHealthEvaluator(2f, ExecNodeCollectionsForConditions.FloatComparisonConditionType.GreaterThanOrEqual,
                        out transitionScriptNodeId, out evalResultNodeId);
                    graph.StatesById[fromStateID].ExecutionGraph.ReferencedAsset.AddNodeTree(transitionScriptNodeId);

                    newEval = graph.AddNewTransition(fromStateID, toStateID, CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StateMachineExecGraphReferenceLocation.FromResultValueFloat,
                        transitionScriptNodeId.NodeId, evalResultNodeId);

                    stateEditorTool.SetTransitionName("New Health Transition", newEval.TransitionId);
                    stateEditorTool.SetTransitionType(AvailableTransitionTypesV2.Health, newEval.TransitionId);

                    stateEditorTool.DisposeTool();
                    AddTransition(newEval, AvailableTransitionTypesV2.Health);
                    break;
                case AvailableTransitionTypesV2.Collision:
                    // Collision starts with no tag filter on either side and a true/IsEqual check
                    // instead of a float threshold.
                    ExecNodeCollectionsForConditions.CreateStateCollisionCheckFilteredTagsEvaluator(CaldaTra.Engine.Entities.EntityTags.EntityTagNone, 
                        CaldaTra.Engine.Entities.EntityTags.EntityTagNone, true, 
                        ExecNodeCollectionsForConditions.BoolComparisonConditionType.IsEqual,
                        out transitionScriptNodeId, out evalResultNodeId);
                    graph.StatesById[fromStateID].ExecutionGraph.ReferencedAsset.AddNodeTree(transitionScriptNodeId);
                    
                    newEval = graph.AddNewTransition(fromStateID, toStateID, CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.StateMachineExecGraphReferenceLocation.FromResultValueFloat,
                        transitionScriptNodeId.NodeId, evalResultNodeId);

                    stateEditorTool.SetTransitionName("New Collision Transition", newEval.TransitionId);
                    stateEditorTool.SetTransitionType(AvailableTransitionTypesV2.Collision, newEval.TransitionId);

                    stateEditorTool.DisposeTool();
                    AddTransition(newEval, AvailableTransitionTypesV2.Collision);
                    break;
            }

        }

        /// <summary>
        /// Sets the graph first, then asks the view to move its entry marker to the current node
        /// with the flag false.
        /// </summary>
        public void setInitialState(StateV2 toSetTo)
        {
            graph.InitialState = toSetTo;
            GraphVM.SetInitialNodeToCurrent(false);
        }

        public void AddSpriteAnimationsForState(StateV2 state)
        {
            // This cast throws InvalidCastException for any state that is not a
            // CompiledScriptBaseStateV2.
            CompiledScriptBaseStateV2 compiled = (CompiledScriptBaseStateV2)state;
            var editorToolsSystem = LoadedGameEngine.GetSystem<IEditorToolsSystem>();
            var assetCacheSystem = LoadedGameEngine.GetSystem<IAssetCacheSystem>();
            var animationTool = editorToolsSystem.GetToolWithAssetState<EditorTools.SpriteAnimationTool>(Entity);
            var defaultAnim = animationTool.GetDefaultAnimationForThisEntity();
        }

        /// <summary>
        /// Adds only the view edge. The transition must already be in the graph, and type must be a
        /// TypesToIcons key.
        /// </summary>
        public void AddTransition(ConditionToTransitionStateV2 transition, string type)
        {
            string transitionIcon = AvailableTransitionTypesV2.TypesToIcons[type];
            GraphVM.AddEdge(transition, graph.StatesById[transition.FromState], graph.StatesById[transition.ToState], transitionIcon);
        }

        /// <summary>
        /// Removes the edge from the view, then the transition from the graph.
        /// </summary>
        public void DeleteTransition(ConditionToTransitionStateV2 transition)
        {
            GraphVM.removeEdge(transition);
            graph.DeleteTransition(transition);
        }

        /// <summary>
        /// The sender is the selected node view model. Each new selection replaces the property
        /// panel with one built for that state and its outgoing transitions.
        /// </summary>
        private void GraphVM_selectionChangedEvent(object sender, EventArgs e)
        {
            GraphPanelNodeVM<StateV2, ConditionToTransitionStateV2> casted = (GraphPanelNodeVM<StateV2, ConditionToTransitionStateV2>)sender;
            if (selectedGraphNode == casted)
            {
                return; // We didn't just make this change, graph panel should have set it itself.
            }
            else
            {
                // Removing the child at index 0 when present keeps at most one property panel,
                // since this handler adds exactly one after each removal.
                if (WidgetAccess.PropPanelAcess.Children.Count != 0)
                {
                    WidgetAccess.PropPanelAcess.RemoveChildAt(0);
                }

                selectedGraphNode = casted;
                StateV2 state = selectedGraphNode.NodeValue;
                List<ConditionToTransitionStateV2> transitions = new List<ConditionToTransitionStateV2>();
                if (graph.TransitionsByFromState.ContainsKey(state.StateId))
                {
                    // The panel gets the graph's own list for this state, or an empty list when
                    // the state has no outgoing transitions.
                    transitions = graph.TransitionsByFromState[state.StateId];
                }

                StatePropertyVMV2 propVM = new StatePropertyVMV2(state, transitions, this, systemProvider);
                propVM.setScreenManager(ScreenManager);
                StatePropertyPanelV2 newProps = new StatePropertyPanelV2(systemProvider);
                newProps.DataContext = propVM;
                newProps.Width = 0.35f;
                // X 0.65 plus width 0.35 reaches 1.0, so the panel fills the right side of its
                // container.
                newProps.X = 0.65f;

                WidgetAccess.PropPanelAcess.AddChild(newProps);
            }
        }

        /// <summary>
        /// The sender is the edge's button, and its DataContext is the edge view model. The new
        /// transition view model opens the editor by handing on the same sender and args.
        /// </summary>
        private void GraphVM_editTransitionClicked(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            GraphPanelEdgeVM<StateV2, ConditionToTransitionStateV2> casted = (GraphPanelEdgeVM<StateV2, ConditionToTransitionStateV2>)button.DataContext;
            IndividualTransitionVMV2 vm = new IndividualTransitionVMV2(casted.EdgeValue, this, LoadedGameEngine, systemProvider, false);
            vm.EditTransition(sender, e);
        }

        /// <summary>
        /// Skips input that is already handled, puts back the unpressed sprite, and opens the state
        /// type picker. The CreateNewState intent code routes the picker's answer back through
        /// TransitionReturnedWithIntentResult.
        /// </summary>
        public void AddButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
                return;

            e.InputSystem.Handled = true;

            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");

            var newTypePickerVM = new NewTypePickerVM(AvailableStateTypesV2.TypesToDescriptions, 
                AvailableStateTypesV2.TypesToIcons, "Choose an action to add", systemProvider);
            var newTypePickerScreen = new NewTypePickerScreen(systemProvider);
            newTypePickerScreen.DataContext = newTypePickerVM;

            TransitionIntent intent = new TransitionIntent((int)StateEditorIntents.StateEditorIntentCodes.Intent_CreateNewState, "");

            ScreenManager.TransitionToNewScreenForControl(newTypePickerScreen, null, null, intent);
        }

        /// <summary>
        /// Only swaps in the pressed sprite. The click handler puts back the normal one.
        /// </summary>
        public void AddButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled)
                return;

            e.InputSystem.Handled = true;

            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton_pressed");
        }

        public void BackButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled)
                return;

            e.InputSystem.Handled = true;


            // The back button's first child must be a SpriteImagePanel, because its image is
            // replaced with the pressed arrow.
            Button button = (Button)sender;
            SpriteImagePanel panel = (SpriteImagePanel)button.Children[0];

            ObjectHandle<SpriteImage> bg_tex = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
            panel.SpriteImage = bg_tex;
        }

        /// <summary>
        /// Resaves the graph before leaving, then returns the stored source intent with ResultValue
        /// true.
        /// </summary>
        public void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
                return;

            e.InputSystem.Handled = true;

            LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(graph);
            SourceIntent.ResultValue = true;
            ScreenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
        }

        /// <summary>
        /// Called when the screen is opened. It stores the manager and intent that the button and
        /// property panel code rely on.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            ScreenManager = screenManager;
            SourceIntent = intent;
        }

        /// <summary>
        /// Acts only on successful intents, and IntCode decides how ResultValue is read. For
        /// example, a picker returning "Jump" leads to CreateNewStateToAddByType("Jump", "Jump
        /// Action"). Delete results carry the StateV2 or transition object itself.
        /// </summary>
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            
            if(intent != null && intent.IntentResult == TransitionIntentResult.Intent_Success)
            {
                if(intent.IntCode == (uint)StateEditorIntents.StateEditorIntentCodes.Intent_CreateNewState)
                {
                    CreateNewStateToAddByType((string)intent.ResultValue, (string)intent.ResultValue + " Action");
                }
                else if (intent.IntCode == (uint)StateEditorIntents.StateEditorIntentCodes.Intent_DeleteState)
                {
                    StateV2 state = (StateV2)intent.ResultValue;
                    DeleteState(state);
                }
                else if(intent.IntCode == (uint)StateEditorIntents.StateEditorIntentCodes.Intent_DeleteTransition)
                {
                    ConditionToTransitionStateV2 transition = (ConditionToTransitionStateV2)intent.ResultValue;
                    DeleteTransition(transition);
                }
            }
        }
    }

    /// <summary>
    /// The constants serve both as stored type keys and as display text, so changing one alters
    /// what matches states already stored in the editor tool.
    /// </summary>
    public class AvailableStateTypesV2
    {

        public const string Idle = "Idle";
        public const string moveDirection = "Move (no gravity)";
        public const string moveOnGround = "Move";
        public const string spawn = "Create Object";
        public const string slam = "Slam";
        public const string jump = "Jump";

        /// <summary>
        /// Names the type used when a state's type is missing or has no icon, matching the "Idle"
        /// fallback in the constructor.
        /// </summary>
        public const string DefaultOrUnknownState = Idle;

        /// <summary>
        /// slam has a constant but no entry here, so stored "Slam" types fall back to Idle's icon.
        /// </summary>
        public static Dictionary<string, string> TypesToIcons = new Dictionary<string, string>()
        {
            {Idle, "priceofwar"},
            {moveOnGround, "mirror_right"},
            {moveDirection, "sprTool_move" },
            {jump, "jump"},
            {spawn, "spawner"},
        };

        /// <summary>
        /// Passed to the state type picker as its choices, and the constructor uses its first key
        /// as the default state type.
        /// </summary>
        public static Dictionary<string, string> TypesToDescriptions = new Dictionary<string, string>()
        {
            {Idle, "The object sits still and plays an animation."},
            {moveOnGround, "This is the main movement for a character. It takes gravity into consideration."},
            {moveDirection, "The object moves in a direction you tell it to. Ignores gravity."},
            {jump, "Plays an animation and jumps."},
            {spawn, "Play an animation and then create an object."},
        };

    }

    /// <summary>
    /// Both dictionaries cover all five constants, so lookups with any of these constants succeed.
    /// </summary>
    public class AvailableTransitionTypesV2
    {
        public const string Duration = "Duration";
        public const string Speed = "Speed";
        public const string Distance = "Distance";
        public const string Health = "Health";
        public const string Collision = "Collision";

        public static Dictionary<string, string> TypesToIcons = new Dictionary<string, string>()
        {
            {Duration, "clock" },
            {Speed, "speedometer"},
            {Distance, "sprTool_draw_line"},
            {Health, "healthPack"},
            {Collision, "knock"},
        };

        /// <summary>
        /// Descriptions shown for transition types, and the first key is the fallback type for
        /// transitions without a stored one.
        /// </summary>
        public static Dictionary<string, string> TypesToDescriptions = new Dictionary<string, string>()
        {
            {Duration, "The amount of seconds that an object has been doing an action."},
            {Speed, "As soon as you go fast enough or slow enough"},
            {Distance, "The number of blocks you have traveled in this action."},
            {Health, "When health is below a certain number."},
            {Collision, "When the object hits something else."}
        };


    }

    /// <summary>
    /// A UI control with a single text block child. Its width is relative to width and its height
    /// keeps a locked aspect ratio, and it uses style variant 1.
    /// </summary>
    class StateEditorOverlay : UIControl
    {
        public StateEditorOverlay(ISystemProvider systemProvider) : base(systemProvider)
        {
            UIStyleVariant = 1;

            var headerText = new TextBlock(systemProvider);
            headerText.Text = "heeloo";
            AddChild(headerText);

            WidthType = DimensionType.RelativeToWidth;
            HeightType = DimensionType.AspectLocked;
        }
    }
}
