using CaldaTra.Engine;
using CaldaTra.Engine.AssetManagement;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.ConditionClasses.ConditionEvaluators;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States.GenericStates;
using Microsoft.Xna.Framework;
using PocketGameDeveloper.src;
using Xunit;

namespace PocketGameDeveloper.Tests
{
    [Collection("Device")]
    public class StateMachineTests
    {
        private readonly App app;

        public StateMachineTests(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// An object with a state machine, built as the state editor builds one (an Idle action, a Move
        /// action and a Duration transition), plays in a game engine of its own as play mode runs it:
        /// the duration condition moves it from Idle to Move, and Move sets the object going.
        /// </summary>
        [Fact]
        public void StateMachineChangesStateAndMovesTheObject()
        {
            var (before, after, velocity, moved) = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                ObjectHandle<Scene> scene = game.GetSystem<IAssetFactorySystem>().AssetFactory<SceneFactory>().CreateEmptyScene("StateScene");

                StateGraph graph = new StateGraph(game);
                IdleState idle = new IdleState();
                MoveInDirectionState move = new MoveInDirectionState();
                graph.AddState(idle);
                graph.AddState(move);
                graph.AddNewTransition(EvaluatorCollectionsForConditions.CreateStateDurationEvaluator(0.1f, NumericComparisonOperation.GreaterThan), idle, move);

                EntityBase monster = new EntityBase("Monster", game);
                monster.AddComponent(new CTransform(game));
                monster.AddComponent(new CRigidBody(game));
                monster.AddComponent(new CRectangleCollider(new Vector2(-.5f, .5f), new Vector2(.5f, -.5f), game));
                monster.AddComponent(new CSpriteAnimator(game));
                CStateMachine machine = new CStateMachine(game);
                monster.AddComponent(machine);
                machine.StateGraphToLoad = new SafeLoadAssetReference<StateGraph>(graph, game);
                scene.Ref.AddEntity(game.GetSystem<IAssetCacheSystem>().RequestHandleForAsset(monster));

                game.AddScene(scene.Ref.Name, scene);
                game.SceneManager.SetActiveScene(scene);
                game.Process();
                foreach (ObjectHandle handler in scene.Ref.FindComponentsOfBaseType<IGameStateMessageHandler>())
                {
                    ((IGameStateMessageHandler)handler.BaseRef).LevelStart();
                }
                var frames = new LoadedGameEngineRenderStateManager(app.Engine, game, LoadedGameEngineRenderStateManager.GameMode.PlayMode);
                TimeSpan step = TimeSpan.FromSeconds(1d / 60d);
                frames.Update(new GameTime(step, step));
                State first = machine.stateMachine.CurrentState;
                for (int i = 2; i <= 30; i++)
                {
                    frames.Update(new GameTime(step * i, step));
                }
                State later = machine.stateMachine.CurrentState;
                Vector3 v = monster.GetComponent<CRigidBody>().Ref.Velocity;
                float x = monster.Transform.Ref.Position.X;
                game.UnloadScene(scene.Ref.Name);
                return (first, later, v, x);
            });

            Assert.IsType<IdleState>(before);
            Assert.IsType<MoveInDirectionState>(after);
            Assert.Equal(4f, velocity.X, 3);
            Assert.True(moved > 0f, $"x {moved}");
        }

        /// <summary>
        /// A condition that creates a missing component property with a default, and state properties
        /// read from the property bag (with a default) or summed, keep their inputs and that default
        /// when their state graph is saved and loaded again; so does the state editor's Duration
        /// condition, which still holds after 6 of its 5 seconds.
        /// </summary>
        [Fact]
        public void SavedConditionKeepsTheCreatedPropertyDefault()
        {
            var (loaded, bag, sum, durationMet) = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                StateGraph graph = new StateGraph(game);
                IdleState idle = new IdleState();
                graph.AddState(idle);
                graph.AddNewTransition(new ComponentPropertyEvaluator<bool>(new ConstantEvaluator<string>("Grounded"), new ConstantEvaluator<Type>(typeof(CTransform)), true), idle, idle);
                graph.AddNewTransition(EvaluatorCollectionsForConditions.CreateStateDurationEvaluator(5f, NumericComparisonOperation.GreaterThan), idle, idle);
                idle.Properties.Add(new EditableEvaluatorWrapper("Speed", typeof(float), new PropertyBagEvaluator<float>(new ConstantEvaluator<string>("Speed"), 3f, "Speed")));
                idle.Properties.Add(new EditableEvaluatorWrapper("Count", typeof(int), new IntArithmeticEvaluator(new ConstantEvaluator<int>(1), new ConstantEvaluator<ArithmeticOperation>(ArithmeticOperation.Add), new ConstantEvaluator<int>(2))));
                ISerializationSystem serialization = game.GetSystem<ISerializationSystem>();
                using MemoryStream stream = new MemoryStream();
                serialization.SerializeAssetTreeToStream(graph, stream);
                stream.Position = 0;
                StateGraph reloaded = serialization.DeserializeAssetTreeFromFileStream(stream, 0, 1).LoadedObjects.OfType<StateGraph>().Single();
                RootScriptingContext context = new RootScriptingContext(game);
                context.AddContext(new StateMachineScriptingContext(game) { CurrentStateDurationInSeconds = 6f });
                List<EditableEvaluatorWrapper> properties = reloaded.AllStates.Single().Properties;
                return ((ComponentPropertyEvaluator<bool>)reloaded.AllTransitions[0].ConditionToCheck,
                    (PropertyBagEvaluator<float>)properties[^2].Evaluator, (IntArithmeticEvaluator)properties[^1].Evaluator, reloaded.AllTransitions[1].CheckCondition(context));
            });

            Assert.NotNull(loaded.PropertyName);
            Assert.True(loaded.DefaultValueWhenCreated);
            Assert.NotNull(bag.PropertyName);
            Assert.Equal(3f, bag.DefaultValueWhenCreated);
            Assert.NotNull(sum.Operation);
            Assert.True(durationMet);
        }

        /// <summary>A sensor that reports what it is given.</summary>
        private class GivenSensor : IEntitySensorImplementation
        {
            public ICollection<SensorResult> EntitiesFound { get; } = new HashSet<SensorResult>();

            public void ProcessSensor(GameTime time)
            {
            }

            public void Setup(ISystemProvider systemProvider)
            {
            }

            public void TearDown(ISystemProvider systemProvider)
            {
            }
        }

        /// <summary>
        /// The no-collision condition holds while the object's sensor senses nothing, and the
        /// any-collision condition while it senses something.
        /// </summary>
        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CollisionConditionsFollowTheSensor(bool sensing)
        {
            var (none, any) = app.OnGameThread(() =>
            {
                EngineInstance game = app.Engine.CreateNewInstance();
                GivenSensor given = new GivenSensor();
                if (sensing)
                {
                    given.EntitiesFound.Add(new SensorResult { EntityFound = new EntityBase("Wall", game) });
                }
                EntityBase monster = new EntityBase("Monster", game);
                monster.AddComponent(new CEntitySensor(game) { SensorImplementation = given });
                RootScriptingContext context = new RootScriptingContext(game);
                context.AddContext(new EntityScriptingContext(game) { Entity = monster });
                return (EvaluatorCollectionsForConditions.CreateStateNoCollisionEvaluator().Evaluate(context),
                    EvaluatorCollectionsForConditions.CreateStateAnyCollisionEvaluator().Evaluate(context));
            });

            Assert.Equal(!sensing, none);
            Assert.Equal(sensing, any);
        }
    }
}
