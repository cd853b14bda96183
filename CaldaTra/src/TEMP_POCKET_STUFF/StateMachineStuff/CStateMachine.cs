/*
 * Component that drives a StateMachine from the StateGraph asset chosen in the StateGraphToLoad
 * property. Nothing runs until LevelStart. After that, each Update tries to load the graph into
 * the state machine for the owning entity, retrying every frame until the asset reference
 * resolves, and then ticks the state machine. LevelEnd pauses ticking without unloading.
 * InitializeProperties must run before Update, since it creates both the property and the state
 * machine.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public class CStateMachine : CScriptable, IGameStateMessageHandler
    {
        public const string PropertyNameStateGraphToLoad = "StateGraphToLoad";
        private PropertyMetadata<SafeLoadAssetReference<StateGraph>> StateGraphToLoadMetadata;
        private Property<SafeLoadAssetReference<StateGraph>> StateGraphToLoadProperty;
        public SafeLoadAssetReference<StateGraph> StateGraphToLoad
        {
            get { return this.StateGraphToLoadProperty.Value; }
            set { this.StateGraphToLoadProperty.Value = value; }
        }

        public StateMachine stateMachine;

        /// <summary>
        /// Set once after a successful load and never cleared, so the graph is loaded at most once
        /// and a later change to StateGraphToLoad is not picked up.
        /// </summary>
        private bool loaded = false;
        private bool gameRunning = false;
        
        public CStateMachine(ISystemProvider systemProvider) : base(systemProvider)
        {

        }

        public override void InitializeProperties()
        {
            base.InitializeProperties();
            StateGraphToLoadMetadata = this.CreateProperty<SafeLoadAssetReference<StateGraph>>(PropertyNameStateGraphToLoad, "category", "description", true, null);
            this.StateGraphToLoadProperty = this.GetProperty<SafeLoadAssetReference<StateGraph>>(StateGraphToLoadMetadata);

            this.stateMachine = new StateMachine(this.systemProvider);
        }



        public override void Update(GameTime time)
        {
            base.Update(time);
            if (this.gameRunning)
            {
                // A null reference or an unresolved asset skips loading for this frame only.
                if (!this.loaded && this.StateGraphToLoad != null && this.StateGraphToLoad.ReferencedAsset != null)
                {
                    this.stateMachine.LoadStateGraph(EntityHandle.Ref, this.StateGraphToLoad.ReferencedAsset);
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
