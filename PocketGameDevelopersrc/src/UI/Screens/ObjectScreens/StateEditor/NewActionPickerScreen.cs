/*
 * Builds the editor screens for an entity's state machine. StateEditorModel loads the entity's
 * StateGraph into a GraphPanelVM, with states as nodes and transitions as edges. Each edit (adding
 * states or preset transitions, retargeting, deleting, changing the initial state) is applied to
 * both the view model and the StateGraph, and names and types are stored through a
 * StateEditorTool. StatePickerScreen and StatePickerVM show the same graph so that one tapped node
 * can become the target of a transition; the picker hands that choice back through the intent it
 * was opened with. Both models must receive TransitionedToWithIntent before any handler that
 * navigates, and results come back through TransitionReturnedWithIntentResult keyed by integer
 * codes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Systems;

using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Structures;
using PocketGameDeveloper.src.UI.Screens.Components.UILineDrawing;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using CaldaTra.Engine.EditorTools;
using CaldaTra.Scripting;
using CaldaTra.Engine.Referencing;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.Evaluators.CompositeComplexEvaluators;
using CaldaTra.Scripting.Evaluators.ComponentEvaluators;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Animation;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.ConditionEvaluators;
using CaldaTra;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor
{
    /// <summary>
    /// Full-screen picker: an instruction text plus a scroll panel that holds a background grid and
    /// the graph widget bound to the picker model's GraphVM.
    /// </summary>
    public class StatePickerScreen : UIControl
    {
        public StatePickerScreen(StatePickerVM model, ISystemProvider systemProvider) : base(systemProvider)
        {
            this.UIStyleVariant = UIStyleVariants.FullScreenControl;

            #region Static SComponents
            var instructionText = new TextBlock(systemProvider);
            instructionText.Text = "Pick an action to transition to";
            instructionText.TextVerticalJustfication = VerticalAlignment.Top;
            instructionText.TextHorizontalJustification = HorizontalAlignment.Center;
            this.AddChild(instructionText);

            //used to host transition view
            var transitionPanel = new ScrollPanel(systemProvider);
            transitionPanel.VerticalScrollEnabled = true;
            transitionPanel.HorizontalScrollEnabled = true;
            this.AddChild(transitionPanel);




            // The grid and the graph widget are both children of the scroll panel, so they scroll
            // together in both directions.
            var lineDrawingComponent = new DrawGridForControl(18, 32, new Color(51, 57, 65), systemProvider);
            transitionPanel.AddChild(lineDrawingComponent);
            #endregion

            #region Dynamic Components
            //state graph

            //setup graph panel
            GraphPanelWidget<State, ConditionToTransitionState> actionGraph = new GraphPanelWidget<State, ConditionToTransitionState>(systemProvider);
            // The view model's constructor has already added every node and edge, so the widget is
            // bound to a complete graph.
            actionGraph.DataContext = model.GraphVM;
            transitionPanel.AddChild(actionGraph);
            #endregion
        }
    }

    /// <summary>
    /// Backs StatePickerScreen. It copies the editor's graph into its own GraphVM, and when a node
    /// is selected it writes that node's StateId into the pending transition object and goes back.
    /// </summary>
    public class StatePickerVM : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        private string nodeName;
        private uint stateID;
        
        /// <summary>
        /// Both setters raise NotifyPropertyChange with the property name, so bound widgets refresh
        /// on every assignment.
        /// </summary>
        public string NodeName { get { return nodeName; } set { nodeName = value; NotifyPropertyChange(nameof(NodeName)); } }
        public uint StateID { get { return stateID; } set { stateID = value; NotifyPropertyChange(nameof(StateID)); } }
        public GraphPanelVM<State, ConditionToTransitionState> GraphVM { get; private set; }
        /// <summary>
        /// Precondition: stateEditorModel.selectedGraphNode must be non-null, because every state
        /// is compared with its NodeValue. That field is set only by StateEditorModel's selection
        /// handler.
        /// </summary>
        public StatePickerVM(StateEditorModel stateEditorModel,ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;
            var editorStateGraph = stateEditorModel.graph;
            GraphVM = new GraphPanelVM<State, ConditionToTransitionState>(0.16f, systemProvider);

            var stateNameTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(editorStateGraph);

            foreach(var state in editorStateGraph.AllStates)
            {
                // States without a stored name get an empty label here, unlike the editor, which
                // shows "Not yet configured".
                var name = "";
                var type = "Idle";
                // Strips the namespace prefix from the state's ToString text by length alone.
                // Remove throws if the text is shorter than the prefix.
                var stateTypeName = state.ToString().Remove(0, "CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates.".Length);
                if (stateNameTool.CheckForStateName(state.StateId))
                {
                    name = stateNameTool.GetStateName(state.StateId);
                }
                if (stateNameTool.CheckForStateType(state.StateId))
                {
                    type = stateNameTool.GetStateType(state.StateId);
                }
                // Falls back to "Idle" for any stored type that is absent from TypesToIcons, so
                // the indexer in AddNode cannot throw. For example, a stored type "Swim" is drawn
                // with the Idle icon.
                if (!AvailableStateTypes.TypesToIcons.ContainsKey(type))
                {
                    type = "Idle";
                }
                // The last argument is false for every node, so the picker never marks an initial
                // state.
                GraphVM.AddNode(name, AvailableStateTypes.TypesToIcons[type], state, false);
                // Preselects the node whose StateId matches the state selected in the editor, so
                // the picker opens with the source state highlighted.
                if (state.StateId == stateEditorModel.selectedGraphNode.NodeValue.StateId)
                {
                    GraphVM.selectNodeByValue(state);
                }
            }
            // Edges are added only after all nodes exist. Both endpoints are looked up in
            // StatesById, and a transition whose FromState or ToState id is missing there throws
            // KeyNotFoundException.
            foreach (var transition in editorStateGraph.AllTransitions)
            {
                GraphVM.AddEdge(transition, editorStateGraph.StatesById[transition.FromState], editorStateGraph.StatesById[transition.ToState], "block");
            }
            // The handler is attached after the preselection above, so any selection event raised
            // during construction has no subscriber and does not navigate back.
            this.GraphVM.selectionChangedEvent += GraphVM_selectionChangedEvent;
        }

        /// <summary>
        /// Needs sourceIntent and ScreenMangager, both set in TransitionedToWithIntent. The cast
        /// fails unless the intent's SourceValue is a StatePropertyVM.newTransitionObject. The
        /// chosen StateId is written into that object, and the object is returned as ResultValue.
        /// </summary>
        private void GraphVM_selectionChangedEvent(object sender, EventArgs e)
        {

            var sendVM = (GraphPanelNodeVM<State, ConditionToTransitionState>)sender;
            var currentNodeSelected = sendVM.NodeValue;

            var transitionObject = (StatePropertyVM.newTransitionObject)sourceIntent.SourceValue;
            transitionObject.toStateID = currentNodeSelected.StateId;
            sourceIntent.ResultValue = transitionObject;
            ScreenMangager.TransitionBackReturningIntent(null, null, sourceIntent, true);
        }
        public void LaunchStatePicker(object sender, ScreenLocationClickedArgs e)
        {

        }
        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {

        }

        /// <summary>
        /// Both are null until TransitionedToWithIntent runs.
        /// </summary>
        TransitionIntent sourceIntent;
        ScreenManager ScreenMangager;
        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;

        /// <summary>
        /// Called by the screen manager when this screen opens. It stores what the selection
        /// handler later uses to return.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            sourceIntent = intent;
            ScreenMangager = screenManager;
        }
    }

    #region New Editor Stuff
    /// <summary>
    /// New editor stuff
    /// </summary>
    public class StateEditorModel : BasePropertyChangeNotifier, ITransitionEventDataContext
    {
        /// <summary>
        /// The intent this editor was opened with. BackButton_ButtonClicked sets its ResultValue to
        /// true before returning it.
        /// </summary>
        TransitionIntent SourceIntent { get; set; }

        ScreenManager ScreenManager;
        ISystemProvider systemProvider;
        public ISystemProvider LoadedGameEngine;

        /// <summary>
        /// Current add-button image, swapped between the normal and pressed sprites by the
        /// add-button handlers.
        /// </summary>
        ObjectHandle<SpriteImage> addImage;
        bool hasAnimations;

        /// <summary>
        /// The StateGraph asset referenced by the entity's CStateMachine. Every edit in this class
        /// updates both it and GraphVM, and BackButton_ButtonClicked resaves it.
        /// </summary>
        public StateGraph graph { get; private set; }

        /// <summary>
        /// Set by the selection handler and null before the first selection. StatePickerVM reads
        /// it.
        /// </summary>
        public GraphPanelNodeVM<State, ConditionToTransitionState> selectedGraphNode { get; private set; }
        public ObjectHandle<SpriteImage> AddImage { get { return addImage; } set { addImage = value; NotifyPropertyChange(nameof(AddImage)); } }
        public bool HasAnimations { get { return hasAnimations; } set { hasAnimations = value; NotifyPropertyChange(nameof(HasAnimations)); } }
        public PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models.EntityTemplateModel entityTemplateModel { get; private set; }
        public EntityBase Entity { get; private set; }
        public GraphPanelVM<State, ConditionToTransitionState> GraphVM { get; private set; }

        /// <summary>
        /// Requires that the entity has a CStateMachine component whose StateGraphToLoad asset is
        /// loaded. The graph is read from it directly.
        /// </summary>
        public StateEditorModel(EntityBase entity, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.Entity = entity;
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;
            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");
            //check for any animations
            var spriteAnimationTool = loadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<SpriteAnimationTool>(entity);
            // HasAnimations reflects whether the sprite animation tool reports the entity's
            // animations as modified.
            var hasAnimations = spriteAnimationTool.AnimationsForEntityAreModified();
            this.HasAnimations = hasAnimations;

            //create entity vm
            entityTemplateModel = new PocketGameDeveloper.src.UI.Screens.ObjectScreens.TemplateEditorScreen.Models.EntityTemplateModel(entity, "", LoadedGameEngine, systemProvider);

            //state graph is already loaded
            var stateMachine = entity.GetComponent<CStateMachine>().Ref;

            graph = stateMachine.StateGraphToLoad.ReferencedAsset;
            GraphVM = new GraphPanelVM<State, ConditionToTransitionState>(0.16f, systemProvider);

            var stateNameTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(graph);

            foreach (var state in graph.AllStates)
            {
                // Each node gets its stored name or "Not yet configured", its stored type or
                // "Idle", and an initial flag that is true only for the state equal (==) to
                // graph.InitialState.
                bool initialBool = false;
                string name = "";
                string type = "Idle";
                if (stateNameTool.CheckForStateName(state.StateId))
                {
                    name = stateNameTool.GetStateName(state.StateId);
                }
                else
                {
                    name = "Not yet configured";
                }
                if (stateNameTool.CheckForStateType(state.StateId))
                {
                    type = stateNameTool.GetStateType(state.StateId);
                }
                if(state == graph.InitialState)
                {
                    initialBool = true;
                }
                // Unknown stored types fall back to "Idle" so the icon lookup below never throws.
                if (!AvailableStateTypes.TypesToIcons.ContainsKey(type))
                {
                    type = "Idle";
                }
                GraphVM.AddNode(name, AvailableStateTypes.TypesToIcons[type], state, initialBool);
            }
            // Edges are added after all nodes because each edge needs both endpoint states from
            // StatesById.
            foreach (var transition in graph.AllTransitions)
            {
                GraphVM.AddEdge(transition, graph.StatesById[transition.FromState], graph.StatesById[transition.ToState], "block");
            }
            // Attached last, so nothing done during construction opens the property panel.
            this.GraphVM.selectionChangedEvent += GraphVM_selectionChangedEvent;
        }

        /// <summary>
        /// creates a new action of the given type and adds it to the graph
        /// and to the screen
        /// </summary>
        /// <param name="stateNameKey"></param>
        public void CreateNewStateToAddByType(string stateNameKey, string friendlyName)
        {
            // Maps a picker key to a concrete State subclass. A key not listed here hits default
            // and adds nothing. Each case indexes TypesToIcons with the same key, so that key must
            // also exist there.
            switch (stateNameKey)
            {
                case "Idle":
                    AddNewState(new IdleState(), friendlyName, stateNameKey, AvailableStateTypes.TypesToIcons[stateNameKey]);
                    break;
                case "Move (no gravity)":
                    AddNewState(new MoveInDirectionState(), friendlyName, stateNameKey, AvailableStateTypes.TypesToIcons[stateNameKey]);
                    break;
                case "Move":
                    AddNewState(new MoveInDirectionOnGroundOnGroundState(), friendlyName, stateNameKey, AvailableStateTypes.TypesToIcons[stateNameKey]);
                    break;
                case "Jump":
                    AddNewState(new JumpState(), friendlyName, stateNameKey, AvailableStateTypes.TypesToIcons[stateNameKey]);
                    break;
                case "Create Object":
                    AddNewState(new SpawnState(), friendlyName, stateNameKey, AvailableStateTypes.TypesToIcons[stateNameKey]);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Adds a new state to the list of states for this entity
        /// and adds a node to the UI graph.
        /// </summary>
        /// <param name="state">The state to add</param>
        /// <param name="friendlyName">The name to appear on the screen</param>
        /// <param name="typeName">The state Type name</param>
        /// <param name="iconName">the icon to use on screen</param>
        public void AddNewState(State state, string friendlyName, string typeName, string iconName)
        {
            // Animations are bound first, which casts to CompiledScriptBaseState and throws for
            // other State types. StateId is read only after graph.AddState. The name and type are
            // stored under that id, then the tool is disposed.
            AddSpriteAnimationsForState(state);
            graph.AddState(state);
            var tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(graph);
            tool.SetStateName(friendlyName, state.StateId);
            tool.SetStateType(typeName, state.StateId);
            tool.DisposeTool();
            // The node is labelled with typeName; friendlyName is kept only through the tool, and
            // the constructor uses it as the label when the graph is loaded again.
            GraphVM.AddNode(typeName, iconName, state, false);
        }
        public void DeleteState(State toDelete)
        {
            // A graph never loses its last state: with one state left, the call does nothing.
            if (graph.AllStates.Count > 1)
            {
                var tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<StateEditorTool>(graph);
             
                // When the initial state is being deleted, SetInitialNodeToCurrent(true) is called
                // on the view model before the node is removed.
                if(toDelete == graph.InitialState)
                {
                    GraphVM.SetInitialNodeToCurrent(true);
                }

                // The state's transitions are collected from the graph before graph.DeleteState
                // runs, so the view model can remove the node together with its edges.
                GraphVM.RemoveNodeAndOwnedEdges(graph.GetTransitionsForDeleteState(toDelete));
                graph.DeleteState(toDelete);

                // Removes the stored name and type for the deleted id from the tool.
                tool.RemoveStateInfo(toDelete.StateId);
            }
        }

        /// <summary>
        /// Looks up the new target State by toState and throws KeyNotFoundException if the id is
        /// not in StatesById. The view-model edge moves before the graph transition does.
        /// </summary>
        public void retargetTransition(ConditionToTransitionState transition, uint toState)
        {
            var fromSelected = graph.StatesById[toState];


            GraphVM.retargetEdge(transition, fromSelected);
            graph.retargetTransition(transition, fromSelected);
        }
        public void AddTransitionByType(string transition, uint fromStateID, uint toStateID)
        {
          // Each known kind builds a preset evaluator and adds a transition from fromStateID to
          // toStateID. It stores a default name and the kind under the new TransitionId, disposes
          // the tool and draws the edge. An unknown kind adds nothing.
          var tool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().
                GetToolWithAssetState<StateEditorTool>(graph);

            switch (transition)
            {
                case "Duration":
                    //should produce an evaluator that inspects for an amount greater than 5 seconds
                    var evaluator = EvaluatorCollectionsForConditions.CreateStateDurationEvaluator(5f, NumericComparisonOperation.GreaterThan);

                    var transitionToAdd = graph.AddNewTransition(evaluator, fromStateID, toStateID);
                    tool.SetTransitionName("New Duration Transition", transitionToAdd.TransitionId);

                    tool.SetTransitionType("Duration", transitionToAdd.TransitionId);

                    tool.DisposeTool();
                    AddTransition(transitionToAdd);
                    break;
                case "Speed":
                    //should produce an evaluator that inspects for a speed of at least 1.8
                    var evaluator2 = EvaluatorCollectionsForConditions.CreateStateSpeedXEvaluator(1.8f, NumericComparisonOperation.GreaterThanOrEqualTo, Vector3Axis.X);

                    var transitionToAdd2 = graph.AddNewTransition(evaluator2, fromStateID, toStateID);
                    tool.SetTransitionName("New Speed Transition", transitionToAdd2.TransitionId);
                    tool.SetTransitionType("Speed", transitionToAdd2.TransitionId);
                    tool.DisposeTool();
                    AddTransition(transitionToAdd2);
                    break;
                case "Distance":
                    //should produce an evaluator that inspects for a distance greater than 1.8
                    var evaluator3 = EvaluatorCollectionsForConditions.CreateStateTraveledDistanceEvaluator(1.8f);
                    var transitionToAdd3 = graph.AddNewTransition(evaluator3, fromStateID, toStateID);
                    tool.SetTransitionName("New Distance Transition", transitionToAdd3.TransitionId);
                    tool.SetTransitionType("Distance", transitionToAdd3.TransitionId);
                    tool.DisposeTool();
                    AddTransition(transitionToAdd3);
                    break;
                case "Health":
                    var evaluator4 = EvaluatorCollectionsForConditions.CreateStateIsEntityDeadEvaluator();
                    var transitionToAdd4 = graph.AddNewTransition(evaluator4, fromStateID, toStateID);
                    tool.SetTransitionName("New Health Transition", transitionToAdd4.TransitionId);
                    tool.SetTransitionType("Health", transitionToAdd4.TransitionId);
                    tool.DisposeTool();
                    this.AddTransition(transitionToAdd4);
                    break;
                // The collision evaluator is given a constant tag evaluator holding
                // EntityTags.Solid as the tags to check for.
                case "Collision":
                    var evaluator5 =
                            EvaluatorCollectionsForConditions.CreateStateCollisionCheckForSpecificTags(
                                new ConstantEvaluator<EntityTags>(EntityTags.Solid));

                    var transitionToAdd5 = graph.AddNewTransition(evaluator5, fromStateID, toStateID);
                    tool.SetTransitionName("New Collision Transition", transitionToAdd5.TransitionId);
                    tool.SetTransitionType("Collision", transitionToAdd5.TransitionId);
                    tool.DisposeTool();
                    this.AddTransition(transitionToAdd5);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Updates the graph first, then calls SetInitialNodeToCurrent(false) on the view model.
        /// </summary>
        public void setInitialState(State toSetTo)
        {
            graph.InitialState = toSetTo;
            GraphVM.SetInitialNodeToCurrent(false);
        }
        /// <summary>
        /// Sets the state's DefaultAnimation to an evaluator chain that reads the facing direction
        /// from the entity's C2DTransformExtras component through the state context, then picks an
        /// entry from a direction-keyed dictionary. Vector2.UnitX plays the entity's default
        /// animation unflipped. -Vector2.UnitX plays the same animation flipped on X, so a
        /// left-facing entity shows the mirrored right-facing clip. Both entries loop.
        /// </summary>
        public void AddSpriteAnimationsForState(State state)
        {
            var casetedState = (CompiledScriptBaseState)state;
            var editorToolsSystem = LoadedGameEngine.GetSystem<IEditorToolsSystem>();
            var assetSystem = LoadedGameEngine.GetSystem<IAssetCacheSystem>();

            //grad the tool
            var animationEditor = editorToolsSystem.GetToolWithAssetState<SpriteAnimationTool>(Entity);

            //retrieve logic for animations
            var defaultAnim = animationEditor.GetDefaultAnimationForThisEntity();

            //set animation bindings
            casetedState.DefaultAnimation =
                        new Eval_SpriteAnimation_FacingDirection_Selector(
                    new Eval_Comp_C2DTransformExtras_FacingDirection(
                        new Eval_Comp_Get_C2DTransformExtras(
                            new Eval_Entity_Get_StateContext())),
                    new ConstantEvaluator<Dictionary<Vector2, ScriptedSpriteAnimationToPlay>>(new Dictionary<Vector2, ScriptedSpriteAnimationToPlay>
                    {
                        {Vector2.UnitX, new ScriptedSpriteAnimationToPlay(new SafeLoadAssetReference<SpriteAnimation>(defaultAnim.SerializedAssetId,LoadedGameEngine), flipX:false, flipY:false, loop:true, holdLastFrame:false) }, 
                        {-Vector2.UnitX, new ScriptedSpriteAnimationToPlay(new SafeLoadAssetReference<SpriteAnimation>(defaultAnim.SerializedAssetId,LoadedGameEngine),flipX:true,flipY:false,loop:true,holdLastFrame:false) },
                    }));
        }

        /// <summary>
        /// Adds only the view-model edge. The transition must already be in the graph, with both
        /// endpoint ids present in StatesById.
        /// </summary>
        public void AddTransition(ConditionToTransitionState transition)
        {
            GraphVM.AddEdge(transition, graph.StatesById[transition.FromState], graph.StatesById[transition.ToState], "block");
        }

        /// <summary>
        /// Removes the edge from the view model, then the transition from the graph.
        /// </summary>
        public void DeleteTransition(ConditionToTransitionState transition)
        {
            GraphVM.removeEdge(transition);
            graph.DeleteTransition(transition);
        }
        private void GraphVM_selectionChangedEvent(object sender, EventArgs e)
        {
            // Stores the selected node for StatePickerVM. Then it opens the property panel with
            // the state's outgoing transitions, or a new empty list if TransitionsByFromState has
            // no entry for its id. Passing this lets the panel call back into this model.
            // ScreenManager must already be set.
            selectedGraphNode = (GraphPanelNodeVM<State, ConditionToTransitionState>)sender;
            var currentNodeSelected = selectedGraphNode.NodeValue;

            List<ConditionToTransitionState> transitionsForThisState = new List<ConditionToTransitionState>();
            if (graph.TransitionsByFromState.ContainsKey(currentNodeSelected.StateId))
            {
                transitionsForThisState = graph.TransitionsByFromState[currentNodeSelected.StateId];
            }
            var propertyVM = new PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel.StatePropertyVM(currentNodeSelected, transitionsForThisState, this, systemProvider);
            var stateProppertyScreen = new PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel.StatePropertyPanel(systemProvider);
            stateProppertyScreen.DataContext = propertyVM;
            ScreenManager.TransitionToNewScreenForControl(stateProppertyScreen, null, null, null);


        }
        public void AddButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            // A handler that finds the input already marked Handled does nothing. Otherwise it
            // claims the input, so only one handler reacts to a given click.
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;
            // Restores the unpressed image set by AddButtonPressed.
            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton");

            NewTypePickerVM screenVm = new NewTypePickerVM(AvailableStateTypes.TypesToDescriptions,AvailableStateTypes.TypesToIcons, "Choose an action to add", systemProvider);
            var screenToTransitionTo = new NewTypePickerScreen(systemProvider);



            screenToTransitionTo.DataContext = screenVm;

            // Intent code 35 is the one TransitionReturnedWithIntentResult treats as a chosen
            // state type to add.
            TransitionIntent intent = new TransitionIntent(35, "");
            ScreenManager.TransitionToNewScreenForControl(screenToTransitionTo, null, null, intent);


        }
        public void AddButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;

            // Shows the pressed sprite while the button is held; AddButtonClicked swaps it back.
            AddImage = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("lvlTool_newButton_pressed");

        }
        public void BackButton_ButtonPressed(object sender, ScreenLocationPressedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;
            // Assumes the sender is a Button whose first child is a SpriteImagePanel, and throws
            // on the casts otherwise.
            var sendingButton = (Button)sender;
            var imagePanelSon = (SpriteImagePanel)sendingButton.Children[0];
            var handle = systemProvider.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<SpriteImage>("sprTool_back_arrow_pressed");
            imagePanelSon.SpriteImage = handle;
        }
        public void BackButton_ButtonClicked(object sender, ScreenLocationClickedArgs e)
        {
            if (e.InputSystem.Handled)
            {
                return;
            }
            e.InputSystem.Handled = true;
            // The edited graph asset is resaved before navigating back, so the changes are written
            // out.
            LoadedGameEngine.GetSystem<IAssetCacheSystem>().ResaveAsset(graph, true);


            SourceIntent.ResultValue = true;
            ScreenManager.TransitionBackReturningIntent(null, null, SourceIntent, true);
        }

        /// <summary>
        /// Called when this screen opens. Navigation and the back button rely on both values stored
        /// here.
        /// </summary>
        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            this.ScreenManager = screenManager;
            this.SourceIntent = intent;
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            // Only successful intents are handled. Each code is checked on its own, and codes
            // other than 35, 29, 28 and 53 are ignored.
            if (intent != null && intent.IntentResult == TransitionIntentResult.Success)
            {
                if (intent.IntCode == 35)
                {
                    //add new item
                    this.CreateNewStateToAddByType((string)intent.ResultValue, (string)intent.ResultValue + " Action");
                }
                if (intent.IntCode == 29)
                {
                    // ResultValue is the State to delete. DeleteState still keeps at least one
                    // state.
                    var toDelete = (State)intent.ResultValue;
                    DeleteState(toDelete);
                }
                if (intent.IntCode == 28)
                {
                    var toDelete = (ConditionToTransitionState)intent.ResultValue;
                    DeleteTransition(toDelete);
                }
                if (intent.IntCode == 53)
                {
                    // Code 53 refreshes the template model's animations and re-checks them.
                    entityTemplateModel.UpdateAllAnimations();
                    entityTemplateModel.ReCheckIfAnimation();
                }
            }
        }
    }
    #endregion
}
