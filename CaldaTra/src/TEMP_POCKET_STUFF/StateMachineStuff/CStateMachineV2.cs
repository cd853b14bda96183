/*
 * Same lifecycle as CStateMachine, but for StateGraphV2 assets and a StateMachineV2. Ticking is
 * gated by LevelStart and LevelEnd. The graph chosen in StateGraphToLoad is loaded into the state
 * machine for the owning entity on the first running Update where the asset has resolved.
 * InitializeProperties has to run first, as it creates the property and the state machine.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class CStateMachineV2 : CScriptable, IGameStateMessageHandler
    {
        /// <summary>
        /// Differs from CStateMachine's key, so each component stores its graph under its own
        /// property name.
        /// </summary>
        public const string PropertyNameStateGraphToLoad = "StateGraphToLoadV2";
        private PropertyMetadata<SafeLoadAssetReference<StateGraphV2>> StateGraphToLoadMetadata;
        private Property<SafeLoadAssetReference<StateGraphV2>> StateGraphToLoadProperty;
        public SafeLoadAssetReference<StateGraphV2> StateGraphToLoad
        {
            get { return this.StateGraphToLoadProperty.Value; }
            set { this.StateGraphToLoadProperty.Value = value; }
        }

        public StateMachineV2 stateMachine;

        private bool loaded = false;
        private bool gameRunning = false;

        public CStateMachineV2(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            StateGraphToLoadMetadata = this.CreateProperty<SafeLoadAssetReference<StateGraphV2>>(PropertyNameStateGraphToLoad, "category", "description", true, null);
            this.StateGraphToLoadProperty = this.GetProperty<SafeLoadAssetReference<StateGraphV2>>(StateGraphToLoadMetadata);

            // stateMachine stays null until this runs.
            this.stateMachine = new StateMachineV2(this.systemProvider);
        }



        public override void Update(GameTime time)
        {
            base.Update(time);
            if (this.gameRunning)
            {
                if (!this.loaded && this.StateGraphToLoad != null && this.StateGraphToLoad.ReferencedAsset != null)
                {
                    this.stateMachine.LoadStateGraph(EntityHandle.Ref, this.StateGraphToLoad.ReferencedAsset);
                    // Never reset, including across LevelEnd and LevelStart, so the graph is
                    // loaded once per component.
                    this.loaded = true;
                }
                if (loaded)
                    this.stateMachine.Update(time);
            }
        }

        public void LevelStart()
        {
            this.gameRunning = true;
        }

        public void LevelEnd()
        {
            this.gameRunning = false;
        }
    }




}
