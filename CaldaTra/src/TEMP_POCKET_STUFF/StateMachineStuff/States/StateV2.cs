/*
 * Abstract base for second-generation states: each has an id, a reference to the execution graph
 * asset that holds its nodes, and a list of named property slots that subclasses fill by
 * overriding InitializeProperties. The provider-only and graph constructors call
 * InitializeProperties, so subclasses add their slots there. The full constructor, used with
 * already-built data, takes the given list as it is and does not call it. The OnEnter, OnUpdate
 * and OnExit methods do nothing here, and serialization goes through SurrogateStateV2.
 */
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.Scripting.ExecutionGraphs;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff.States
{
    public abstract class StateV2 : ISerializableTransformSource<SurrogateStateV2>
    {
        public uint StateId { get; set; }

        public SafeLoadAssetReference<ExecutionGraph> ExecutionGraph { get; set; }
        public List<EditableExecNodeOutputWrapper> Properties { get; protected set; }

        public Dictionary<string, Type> META_StateProperties = new Dictionary<string, Type>();
        protected ISystemProvider systemProvider;

        public StateV2(ISystemProvider systemProvider)
        {
            StateId = 0;
            this.systemProvider = systemProvider;
            Properties = new List<EditableExecNodeOutputWrapper>();

            // This is a virtual call made from the constructor, so an override adds its slots
            // before the derived constructor body runs.
            InitializeProperties();
        }

        public StateV2(ExecutionGraph execGraph, ISystemProvider systemProvider) : this(systemProvider)
        {
            ExecutionGraph = new SafeLoadAssetReference<ExecutionGraph>(execGraph, systemProvider);
        }

        public StateV2(uint stateId, SafeLoadAssetReference<ExecutionGraph> execGraph, List<EditableExecNodeOutputWrapper> properties, ISystemProvider systemProvider)
        {
            StateId = stateId;
            ExecutionGraph = execGraph;
            this.systemProvider = systemProvider;
            Properties = properties;
        }

        #region Serialization
        protected virtual void InitializeProperties()
        {
            // Replaces the list the constructor just made; overrides call base first, so base
            // slots come before theirs, and that fixes the slot indices used by the builders.
            Properties = new List<EditableExecNodeOutputWrapper>();
        }
        #endregion

        #region State Methods
        public virtual void OnEnter(StateGraphV2 stateGraph, RootScriptingContext context) { }

        public virtual void OnUpdate(StateGraphV2 stateGraph, RootScriptingContext context) { }

        public virtual void OnExit(StateGraphV2 stateGraph, RootScriptingContext context) { }
        #endregion

        public SurrogateStateV2 TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new SurrogateStateV2(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            // The non-generic interface form returns the same surrogate as the typed method.
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
