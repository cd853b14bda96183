/*
 * Drives the state picker. The constructor builds a graph view model with one node per state of
 * the edited graph, named and iconed from the StateEditorTool, and preselects the state of the
 * editor's selected node. The screen manager calls TransitionedToWithIntent, which stores the
 * incoming intent and manager. A later selection change writes the chosen state id into the
 * intent's newTransitionObject and navigates back returning that intent. TransitionedToWithIntent
 * must therefore run before any selection, or the handler has no intent to fill.
 */
using System;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel;
using CaldaTra.Engine;
using CaldaTra.Engine.Systems;
using CaldaTra.UI.Widgets.Containers;
using CaldaTra.Structures;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.UI;

namespace PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2
{
    public class StatePickerVMV2 : BasePropertyChangeNotifier, ITransitionEventDataContext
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
        private uint stateID;

        public uint StateID
        {
            get { return stateID; }
            set
            {
                stateID = value;
                NotifyPropertyChange(nameof(StateID));
            }
        }

        public GraphPanelVM<StateV2, ConditionToTransitionStateV2> GraphVM { get; private set; }

        private ISystemProvider LoadedGameEngine;
        private ISystemProvider systemProvider;
        /// <summary>
        /// Set in TransitionedToWithIntent. Its SourceValue must be a
        /// StatePropertyVMV2.newTransitionObject for the selection handler's cast.
        /// </summary>
        private TransitionIntent sourceIntent;
        private ScreenManager ScreenMangager;

        public StatePickerVMV2(StateEditorModelV2 stateEditorModel, ISystemProvider loadedGameEngine, ISystemProvider systemProvider)
        {
            this.systemProvider = systemProvider;
            LoadedGameEngine = loadedGameEngine;

            var graph = stateEditorModel.graph;

            this.GraphVM = new GraphPanelVM<StateV2, ConditionToTransitionStateV2>(0.16f, systemProvider);

            var stateEditorTool = LoadedGameEngine.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<CaldaTra.Engine.EditorTools.StateEditorTool>(graph);

            foreach (var state in graph.AllStates)
            {
                // States without a stored name get an empty label, and states without a stored
                // type use the Idle icon.
                string name = "";
                string type = "Idle";
                string stateName = state.ToString().Remove(0, 69);

                if (stateEditorTool.CheckForStateName(state.StateId))
                {
                    name = stateEditorTool.GetStateName(state.StateId);
                }
                if (stateEditorTool.CheckForStateType(state.StateId))
                {
                    type = stateEditorTool.GetStateType(state.StateId);
                }

                // Any stored type must be a TypesToIcons key, because it is used as a key here
                // without a ContainsKey check.
                GraphVM.AddNode(name, AvailableStateTypesV2.TypesToIcons[type], state);
                // Requires stateEditorModel.selectedGraphNode to be set, since its NodeValue is
                // read for every state.
                if (state.StateId == stateEditorModel.selectedGraphNode.NodeValue.StateId)
                {
                    GraphVM.selectNodeByValue(state);
                }
            }

            // The handler is attached only after the loop, so the preselection made above cannot
            // reach it and return to the previous screen right away.
            GraphVM.selectionChangedEvent += GraphVM_selectionChangedEvent;
        }

        private void GraphVM_selectionChangedEvent(object sender, EventArgs e)
        {
            var nodeValue = (GraphPanelNodeVM<StateV2, ConditionToTransitionStateV2>)sender;

            var rawState = nodeValue.NodeValue;

            // The chosen state's id is written onto the picker's source object, and that object is
            // then set as the intent's ResultValue for the caller to read.
            var source = ((StatePropertyVMV2.newTransitionObject)sourceIntent.SourceValue);
            source.toStateID = rawState.StateId;
            sourceIntent.ResultValue = source;

            var outIntent = sourceIntent;

            ScreenMangager.TransitionBackReturningIntent(null, null, outIntent, true);
        }

        public void LaunchStatePicker(object sender, CaldaTra.UI.ScreenLocationClickedArgs e)
        {
        }

        public void TransitionReturnedWithIntentResult(TransitionIntent intent)
        {
            
        }

        public void TransitionedToWithIntent(TransitionIntent intent, ScreenManager screenManager)
        {
            sourceIntent = intent;
            ScreenMangager = screenManager;
        }
    }
}
