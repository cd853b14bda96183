/*
 * Compares two boolean sub-evaluators for equality or inequality, with the operator supplied by a
 * third evaluator so it can be chosen at run time. Evaluate runs Left, then Right, then Operation
 * against the same RootScriptingContext and switches on the operator. The indexer, META_InputTypes
 * and the atom methods all use one fixed child order, 0 Left, 1 Operation, 2 Right, so changing
 * one of them means changing all of them.
 */
using System;
using System.Collections.Generic;

using ProtoBuf;

using CaldaTra.ExtensionMethods;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF.StateMachineStuff;

namespace CaldaTra.Scripting.Evaluators
{
	[ProtoContract]
	public class BoolComparisonEvaluator : IEvaluator<bool>, ISerializableAtom
	{
		public IEvaluator<bool> Left { get; set; }
        public IEvaluator<BoolComparisonOperation> Operation { get; set; }
        public IEvaluator<bool> Right { get; set; }

        public BoolComparisonEvaluator(){}
        public BoolComparisonEvaluator(IEvaluator<bool> left, IEvaluator<BoolComparisonOperation> op, IEvaluator<bool> right)
        {
            Left = left;
            Operation = op;
            Right = right;
        }

        /// <summary>
        /// Both operands are evaluated before the operator, so the side effects of both children
        /// happen on every call. For example, Left true and Right false give true with NotEquals
        /// and false with Equals. Any other operator value throws NotImplementedException, but only
        /// after both sides have run.
        /// </summary>
        public bool Evaluate(RootScriptingContext context)
        {
			var left = Left.Evaluate(context);
			var right = Right.Evaluate(context);

			var op = Operation.Evaluate(context);
			switch(op)
			{
				case BoolComparisonOperation.Equals:
					return left == right;
				case BoolComparisonOperation.NotEquals:
					return !(left == right);
				default:
					throw new NotImplementedException($"No handling for operator {op}");
			}
        }


        public Type META_OutputType => typeof(bool);
        /// <summary>
        /// A new array is built on every read, and its order must match the indexer slots.
        /// </summary>
        public Type[] META_InputTypes => new Type[] { typeof(bool), typeof(BoolComparisonOperation), typeof(bool) };
        public IEvaluator this[int index]
        {
            get
            {
                switch(index)
                {
					case 0:
						return Left;
					case 1:
						return Operation;
					case 2:
						return Right;
					default:
						throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            // The setter casts to the slot's type, so a non-null evaluator of the wrong output
            // type throws InvalidCastException, while null is stored as it is.
            set
            {
                switch(index)
                {
					case 0:
						Left = (IEvaluator<bool>)value;
						break;
					case 1:
						Operation = (IEvaluator<BoolComparisonOperation>)value;
						break;
					case 2:
						Right = (IEvaluator<bool>)value;
						break;
					default:
						throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        /// <summary>
        /// Returns a fresh node whose three children are null, so they must be filled by the
        /// constructor, the indexer or ReconstructFromAtoms before Evaluate is called.
        /// </summary>
        public IEvaluator<bool> MakeInstanceOf()
        {
            return new BoolComparisonEvaluator();
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
			traceResult.Add(Left);
			traceResult.Add(Operation);
			traceResult.Add(Right);
        }

        /// <summary>
        /// Reports three children and casts the values from ValuesAtOffsets in the order Left,
        /// Operation, Right, which is the order RetrieveSerializableAtoms adds them; currentIndex
        /// is neither read nor changed.
        /// </summary>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
			totalChildren = 3;
			
			var vals = thisNode.ValuesAtOffsets<object>(3);
			Left = (IEvaluator<bool>)vals[0];
			Operation = (IEvaluator<BoolComparisonOperation>)vals[1];
			Right = (IEvaluator<bool>)vals[2];
        }
	}
}
