using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Input;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States;
using CaldaTra.UI;
using CaldaTra.UI.Widgets;
using CaldaTra.UI.Widgets.Complex;
using CaldaTra.UI.Widgets.Containers;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src.UI.Screens.GameCreation;
using PocketGameDeveloper.src.UI.Screens.GameEditor;
using PocketGameDeveloper.src.UI.Screens.LevelEditor;
using PocketGameDeveloper.src.UI.Screens.Modules;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditor.PropertyPanel;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2;
using PocketGameDeveloper.src.UI.Screens.ObjectScreens.StateEditorV2.PropertyPanelV2;
using PocketGameDeveloper.src.UI.Screens.TileEditor;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    /// <summary>
    /// The editors the level editor's "go to overview" opens instead of the object overview: the
    /// state editors (V1, V2) for an object with a state machine, the tile editor for "Tileset". No
    /// template or starter pack gives such an object, so each test gives the Running Player of a new
    /// Endless Runner game the component (its graph saved as a game asset) or the name.
    /// </summary>
    [Collection("Device")]
    public class StateEditorTests
    {
        private readonly App app;

        public StateEditorTests(App app)
        {
            this.app = app;
        }

        private LevelEditorVM CreateGame()
        {
            var engine = app.Engine;
            var opening = (OpeningScreenModel)app.ShownAtStart.OfType<OpeningScreen>().Single().DataContext;
            // Granting the folder first makes the single Make games tap open the picker directly.
            app.OnGameThread(() => engine.GetSystem<IFileSystemAccessor>().RequestDirectoryPermissions(FileSystemLocationType.GlobalExternalDocuments));
            app.OnGameThread(() => opening.CreateGame(new Button(engine), null));
            // Last takes the topmost picker if more than one is shown.
            var picker = (ExistingGamePickerModel)app.Shown().OfType<ExistingGamePickerScreen>().Last().DataContext;
            app.OnGameThread(() => picker.GamesInDirectory.OfType<GamePickerOwnedGameContextModel>().Single().NewGameButton_ButtonClicked(new Button(engine), null));
            var templates = (GameTemplatePickerModel)app.Shown().OfType<GameTemplatePickerScreen>().Single().DataContext;
            app.OnGameThread(() =>
            {
                templates.AllGameTemplates.Single(t => t.TemplateName == "Endless Runner").HandleGameTemplateSelected(null, null);
                templates.HandleSelectionConfirmed(null, null);
            });
            // Waits up to 200 × 300 ms = 60 s for the creation progress popup to go. Past that it
            // goes on anyway, and the lookup below fails if the editor has not opened.
            for (int i = 0; i < 200 && app.Shown().Any(c => c is NotifyingRecursiveProgressBarPopup); i++)
            {
                Thread.Sleep(300);
            }
            return ((GameEditorModel)app.Shown().OfType<GameEditorScreen>().Last().DataContext).LevelEditorModel;
        }

        private void LeaveEditor(int screensBefore)
        {
            var editorScreen = app.Shown().OfType<GameEditorScreen>().Last();
            app.OnGameThread(() => ((GameEditorModel)editorScreen.DataContext).LevelEditorModel.UIResponse_BackClicked(editorScreen, null));
            // Leaving the level editor asks for confirmation. Exactly one confirm dialog must be
            // shown.
            app.OnGameThread(() => app.Shown().Select(c => c.DataContext).OfType<ConfirmActionVM>().Single().ConfirmDelete_ButtonClicked(null, null));
            // Waits up to 100 × 300 ms = 30 s for the stack to shrink back. The callers assert the
            // count afterwards.
            for (int i = 0; i < 100 && app.Screens.AllScreens.Count != screensBefore; i++)
            {
                Thread.Sleep(300);
            }
        }

        private static IEnumerable<UIControl> Descendants(UIControl control)
        {
            // Depth-first: each child comes before its own descendants. Null children are skipped.
            return control.Children.Where(c => c != null).SelectMany(c => Descendants(c).Prepend(c));
        }

        private ScreenLocationClickedArgs Tap()
        {
            // Every tap clears Handled on the shared input system first, so a flag left set by the
            // previous tap does not carry over into this one.
            app.Engine.GetSystem<IInputSystem>().Handled = false;
            return new ScreenLocationClickedArgs(app.Engine.GetSystem<IInputSystem>(), Vector2.Zero, Vector2.Zero);
        }

        /// <summary>A row of the open type picker tapped, then its Select button.</summary>
        private void Pick(string type)
        {
            var screen = app.Shown().OfType<NewTypePickerScreen>().Last();
            var row = ((NewTypePickerVM)screen.DataContext).Types.Single(t => t.OwnedType == type);
            // The row's button is the first one found whose DataContext is that row.
            var rowButton = Descendants(screen).OfType<Button>().First(b => b.DataContext == row);
            app.OnGameThread(() => row.setSelected(rowButton, Tap()));
            app.OnGameThread(() => row.AddClicked(null, Tap()));
        }

        private void TapNode<TState, TTransition>(GraphPanelVM<TState, TTransition> graph, TState state)
        {
            // Equals compares the state given with each node's value. Exactly one node must match.
            var node = graph.NodesAndEdges.OfType<GraphPanelNodeVM<TState, TTransition>>().Single(n => Equals(n.NodeValue, state));
            app.OnGameThread(() => node.ButtonClick(new Button(app.Engine), Tap()));
        }

        /// <summary>The graph as its file holds it now.</summary>
        private T Saved<T>(ISystemProvider game, ISerializableReferenceAsset graph)
        {
            var assets = game.GetSystem<IAssetCacheSystem>();
            // The asset must have a file location, so the graph has to be saved to disk before
            // this is called.
            Assert.True(assets.TryGetAssetLocationForAssetId(graph.SerializedAssetId, out AssetInFileLocation location));
            // The whole asset group is read back, so objects stored with the graph are
            // deserialized along with it.
            int groupSize = assets.AssetsInAssetGroup(assets.AssetGroupIdForAsset(graph.SerializedAssetId)).Count;
            Assert.True(game.GetSystem<ISerializationSystem>().TryDeserializeAssetTree(location, groupSize, out DeserializedPackage package));
            return package.LoadedObjects.OfType<T>().Single();
        }

        /// <summary>
        /// The Running Player given a state machine (V1, then V2 in another game), "go to overview"
        /// opens its state editor: "Add Action" adds an Idle and a Move action through the type
        /// picker (in V2 a third one, deleted again), the Idle action's "Add Transition" picks Duration, then Move as the target; Back
        /// saves the graph, whose file holds both actions and the transition, and returns to the level
        /// editor.
        /// </summary>
        [Fact]
        public void StateEditorsAddActionsAndTransition()
        {
            foreach (bool v2 in new[] { false, true })
            {
                int screensBefore = app.Screens.AllScreens.Count;
                LevelEditorVM editor = CreateGame();
                AvailableEntityVM player = editor.quickmodel.Entities.Single();
                var game = editor.LoadedGameEngine;
                // Each pass gets a new game and a new graph of the matching version.
                ISerializableReferenceAsset graph = v2 ? new StateGraphV2(game) : new StateGraph(game);
                app.OnGameThread(() =>
                {
                    EntityBase entity = player.Entity.Ref;
                    var file = game.GetSystem<IFilePathSystem>();
                    if (v2)
                    {
                        // The graph is saved to disk before the component refers to it, so the
                        // editor's Back and Saved later work on this same file.
                        game.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(graph, file.CreateAssetFileLocation<StateGraphV2>("Behaviour"));
                        entity.AddComponent(new CStateMachineV2(game));
                        entity.GetComponent<CStateMachineV2>().Ref.StateGraphToLoad = new SafeLoadAssetReference<StateGraphV2>((StateGraphV2)graph, game);
                    }
                    else
                    {
                        game.GetSystem<IAssetCacheSystem>().SaveAssetToDisk(graph, file.CreateAssetFileLocation<StateGraph>("Behaviour"));
                        entity.AddComponent(new CStateMachine(game));
                        entity.GetComponent<CStateMachine>().Ref.StateGraphToLoad = new SafeLoadAssetReference<StateGraph>((StateGraph)graph, game);
                    }
                    // goToOverview opens the editor for the selected object. That is why the
                    // object is selected first.
                    editor.setSelectedAvailableEntity(player);
                    editor.quickmodel.goToOverview(null, Tap());
                });

                if (v2)
                {
                    var model = (StateEditorModelV2)app.Shown().OfType<StateEditorPanelV2>().Single().DataContext;
                    // Idle is added twice, giving indexes 0 Idle, 1 Move, 2 Idle. The extra one at
                    // 2 is deleted below, so 0 and 1 stay as they were.
                    foreach (string type in new[] { AvailableStateTypesV2.Idle, AvailableStateTypesV2.moveDirection, AvailableStateTypesV2.Idle })
                    {
                        app.OnGameThread(() => model.AddButtonClicked(null, Tap()));
                        Pick(type);
                    }
                    // the third action's Delete takes it out again, the editor staying open
                    TapNode(model.GraphVM, model.graph.AllStates[2]);
                    app.OnGameThread(() => ((StatePropertyVMV2)Descendants(model.WidgetAccess).OfType<StatePropertyPanelV2>().Single().DataContext).DeleteState(null, Tap()));
                    Assert.Single(app.Shown().OfType<StateEditorPanelV2>());
                    TapNode(model.GraphVM, model.graph.AllStates[0]);
                    var props = (StatePropertyVMV2)Descendants(model.WidgetAccess).OfType<StatePropertyPanelV2>().Single().DataContext;
                    // The last transition row is the one that adds a new transition.
                    app.OnGameThread(() => props.Transitions.Last().AddTransition(null, Tap()));
                    Pick(AvailableTransitionTypesV2.Duration);
                    var target = (StatePickerVMV2)app.Shown().OfType<StatePickerScreenV2>().Single().DataContext;
                    // Tapping a node in the picker sets it as the target of the new transition.
                    TapNode(target.GraphVM, model.graph.AllStates[1]);
                    // the target action without a stored type (as an older game has it): the Idle
                    // action's panel opens again, its transition showing the Idle icon
                    app.OnGameThread(() =>
                    {
                        var tool = game.GetSystem<IEditorToolsSystem>().GetToolWithAssetState<CaldaTra.Engine.EditorTools.StateEditorTool>(model.graph);
                        tool.RemoveStateInfo(model.graph.AllStates[1].StateId);
                        tool.DisposeTool();
                    });
                    // Tapping another node first makes the Idle panel open again rather than stay
                    // as it was.
                    TapNode(model.GraphVM, model.graph.AllStates[1]);
                    TapNode(model.GraphVM, model.graph.AllStates[0]);
                    props = (StatePropertyVMV2)Descendants(model.WidgetAccess).OfType<StatePropertyPanelV2>().Single().DataContext;
                    // Same holds only when the icon is the instance cached for the Idle type's
                    // special name.
                    Assert.Same(app.Engine.GetSystem<IAssetCacheSystem>().LoadAssetBySpecialName<CaldaTra.Engine.ContentTypes.SpriteImage>(AvailableStateTypesV2.TypesToIcons[AvailableStateTypesV2.Idle]).Ref, props.Transitions.First().StateIcon.Ref);
                    app.OnGameThread(() => model.BackButton_ButtonClicked(null, Tap()));
                    StateGraphV2 saved = Saved<StateGraphV2>(game, graph);
                    Assert.Equal(2, saved.AllStates.Count);
                    // Only two states remain after the deletion. The single transition must run
                    // from Idle (0) to Move (1).
                    Assert.Equal((saved.AllStates[0].StateId, saved.AllStates[1].StateId), (saved.AllTransitions.Single().FromState, saved.AllTransitions.Single().ToState));
                }
                else
                {
                    var model = (StateEditorModel)app.Shown().OfType<StateEditorScreen>().Single().DataContext;
                    foreach (string type in new[] { AvailableStateTypes.Idle, AvailableStateTypes.moveOnGround })
                    {
                        app.OnGameThread(() => model.AddButtonClicked(null, Tap()));
                        Pick(type);
                    }
                    TapNode(model.GraphVM, model.graph.AllStates[0]);
                    var props = (StatePropertyVM)app.Shown().OfType<StatePropertyPanel>().Single().DataContext;
                    app.OnGameThread(() => props.Transitions.Last().AddTransition(null, Tap()));
                    Pick(AvailableTransitionTypes.Duration);
                    var target = (StatePickerVM)app.Shown().OfType<StatePickerScreen>().Single().DataContext;
                    TapNode(target.GraphVM, model.graph.AllStates[1]);
                    // the Idle action's panel shows the new transition's name on its row
                    TapNode(model.GraphVM, model.graph.AllStates[0]);
                    var panel = app.Shown().OfType<StatePropertyPanel>().Single();
                    string transitionName = ((StatePropertyVM)panel.DataContext).Transitions.Single(t => !t.IsDummyForAdd).TransitionName;
                    Assert.Contains(Descendants(panel).OfType<TextBlock>(), t => t.Text == transitionName);
                    // Closes the property panel screen, so Back goes to the state editor.
                    app.OnGameThread(() => app.Screens.TransitionBack(null, null, true));
                    app.OnGameThread(() => model.BackButton_ButtonClicked(null, Tap()));
                    StateGraph saved = Saved<StateGraph>(game, graph);
                    Assert.Equal(2, saved.AllStates.Count);
                    Assert.Equal((saved.AllStates[0].StateId, saved.AllStates[1].StateId), (saved.AllTransitions.Single().FromState, saved.AllTransitions.Single().ToState));
                }
                // The top screen holding only the game editor means Back has returned to the level
                // editor.
                Assert.IsType<GameEditorScreen>(app.Screens.AllScreens.Last().Ref.Children.Single());
                LeaveEditor(screensBefore);
                Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
            }
        }

        /// <summary>
        /// An object named "Tileset": "go to overview" opens the tile editor on it, whose back arrow
        /// returns to the level editor.
        /// </summary>
        [Fact]
        public void TilesetOpensTileEditor()
        {
            int screensBefore = app.Screens.AllScreens.Count;
            LevelEditorVM editor = CreateGame();
            AvailableEntityVM tileset = editor.quickmodel.Entities.Single();
            app.OnGameThread(() =>
            {
                // The tile editor is chosen by the object's name alone.
                tileset.Entity.Ref.Name = "Tileset";
                editor.setSelectedAvailableEntity(tileset);
                editor.quickmodel.goToOverview(null, Tap());
            });
            var screen = app.Shown().OfType<TileEditorScreen>().Single();
            Assert.Contains(Descendants(screen).OfType<TextBlock>(), t => t.Text == "Tile Editor - Tileset");
            // The back arrow is the one button bound directly to the TileEditorModel.
            var back = Descendants(screen).OfType<Button>().Single(b => b.DataContext is TileEditorModel);
            app.OnGameThread(() => ((TileEditorModel)back.DataContext).BackArrowButton_ButtonClicked(back, Tap()));
            Assert.IsType<GameEditorScreen>(app.Screens.AllScreens.Last().Ref.Children.Single());
            LeaveEditor(screensBefore);
            Assert.Equal(screensBefore, app.Screens.AllScreens.Count);
        }

        /// <summary>
        /// An edge of the state graph moved to another node is laid out to that node.
        /// </summary>
        [Fact]
        public void RetargetedEdgeIsRoutedToTheNewNode()
        {
            app.OnGameThread(() =>
            {
                var graph = new GraphPanelVM<string, string>(1f, app.Engine);
                foreach (string node in new[] { "a", "b", "c" })
                {
                    graph.AddNode(node, "block", node);
                }
                graph.AddEdge("e", "a", "b");
                graph.retargetEdge("e", "c");
                var c = graph.NodesAndEdges.OfType<GraphPanelNodeVM<string, string>>().Single(n => n.NodeValue == "c");
                // After retargeting, the layout edge must end at c's own layout node, not a copy.
                Assert.Same(c.GeoGraphNode, graph.GeoGraph.Edges.Single().Target);
            });
        }
    }
}
