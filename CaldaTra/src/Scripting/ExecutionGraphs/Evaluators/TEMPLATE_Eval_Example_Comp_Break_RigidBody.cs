/*
 * Graph node that splits a CRigidBody from its single input into three outputs: Velocity, Mass and
 * IsAwake. The input is wired into slot 0 through EvaluatorHelper and read through the RigidBody
 * accessor on each output request.
 */
using System;
using System.Collections.Generic;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;
using ProtoBuf;

using CaldaTra.Engine.Entities;

using CaldaTra.Scripting.ScriptingContexts;

namespace CaldaTra.Scripting.ExecutionGraphs.Evaluators
{
    [ProtoContract]
    public class TEMPLATE_Eval_Example_Comp_Break_RigidBody : IExecGraphNode
    {
        public static MetaExecGraphNodeInput[] META_INPUTS_STATIC { get; } = {
			new MetaExecGraphNodeInput("RigidBody", typeof(CRigidBody), 0),
		};
        
        public static MetaExecGraphNodeOutput[] META_OUTPUTS_STATIC { get; } = {
			new MetaExecGraphNodeOutput("Velocity", typeof(Microsoft.Xna.Framework.Vector3), 0),
			new MetaExecGraphNodeOutput("Mass", typeof(Single), 1),
			new MetaExecGraphNodeOutput("IsAwake", typeof(Boolean), 2),
		};
        

        [ProtoMember(1)]
        public uint NodeId { get; set; }
		
        public List<IExecGraphNodeInput> AllWiredInputs { get; private set; }
		
        public MetaExecGraphNodeInput[] META_Inputs => META_INPUTS_STATIC;
        
        public MetaExecGraphNodeOutput[] META_Outputs => META_OUTPUTS_STATIC;

        /// <summary>
        /// Null while slot 0 is unwired and again after ClearInput.
        /// </summary>
        public IExecGraphNodeInput<CRigidBody> RigidBody => (IExecGraphNodeInput<CRigidBody>)AllWiredInputs[0];

        public TEMPLATE_Eval_Example_Comp_Break_RigidBody()
        {
            AllWiredInputs = new List<IExecGraphNodeInput> {
				null
			};
        }
		
        /// <summary>
        /// Wires slot 0 only when the source output's declared type can be assigned to CRigidBody.
        /// </summary>
        public TEMPLATE_Eval_Example_Comp_Break_RigidBody(IExecGraphNode rigidbodyNode, uint rigidBodyIndex) : this()
        {
            SetInput(rigidbodyNode, rigidBodyIndex, 0);
        }
		

        public object GetOutputValueBase(uint index, RootScriptingContext context)
        {
            // The rigid body is read once per call, before the switch, and its members are used
            // directly, so the input must be wired and must supply a non-null body.
            var _rigidBody = RigidBody.GetValue(context);
			// Results are boxed, so GetOutputValue<T> needs T to be exactly the member's type;
			// indices above 2 return null.
			switch (index)
			{
				case 0:
					return _rigidBody.Velocity;
				case 1:
					return _rigidBody.Mass;
				case 2:
					return _rigidBody.IsAwake;
			}
			
            return null;
        }

        public T GetOutputValue<T>(uint index, RootScriptingContext context)
        {
            return EvaluatorHelper.GetOutputValueHelper<T>(this, index, context);
        }

        public void ClearInput(uint inputIndex)
        {
            EvaluatorHelper.ClearInputHelper(this, inputIndex);
        }

        public void SetInput(IExecGraphNode node, uint outputIndex, uint inputIndex)
        {
            EvaluatorHelper.SetInputHelper(this, node, outputIndex, inputIndex);
        }
    }
}
