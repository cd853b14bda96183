/*
 * Abstract base for the states of a state graph: each state has a numeric id and a list of
 * editable property wrappers, offers empty enter, update and exit hooks for subclasses to
 * override, and converts itself to a SurrogateState for serialization.
 */
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.Engine.Serialization;
using System;
using System.Collections.Generic;

namespace CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff
{
    public abstract class State : ISerializableTransformSource<SurrogateState>
    {
        public uint StateId { get; set; }
        public List<EditableEvaluatorWrapper> Properties { get; protected set; }

        public Dictionary<string, Type> META_StateProperties = new Dictionary<string, Type>();

        public State(uint stateId, List<EditableEvaluatorWrapper> properties)
        {
            StateId = stateId;
            Properties = properties;
        }

        public State()
        {
            // Zero is StateGraph.UnassignedStateId; StateGraph.AddState later gives the state its
            // real id.
            StateId = 0;

            Properties = new List<EditableEvaluatorWrapper>();
            // A virtual call here runs a subclass override before that subclass's constructor
            // body, so overrides must not rely on fields set there.
            InitializeProperties();
        }

        protected virtual void InitializeProperties()
        {
            Properties = new List<EditableEvaluatorWrapper>();
        }

        public virtual void OnEnter(RootScriptingContext context)
        { }
        public virtual void OnUpdate(RootScriptingContext context)
        { }
        public virtual void OnExit(RootScriptingContext context)
        { }

        public SurrogateState TransformToSerializableTyped(StraySerializationContext serializationContext)
        {
            return new(this, serializationContext);
        }

        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext)
        {
            return TransformToSerializableTyped(serializationContext);
        }
    }
}
