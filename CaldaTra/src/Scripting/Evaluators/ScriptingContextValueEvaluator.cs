using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// Evaluator that gets a value from a ScriptingContext.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ScriptingContextValueEvaluator<T> : IEvaluator<T>, ISerializableAtom
    {
        /// <summary>
        /// META.  Return typeof(T)
        /// </summary>
        public Type META_OutputType => typeof(T);
        /// <summary>
        /// META.  Retrun
        /// { typeof(Type),
        ///   typeof(string)
        /// }
        /// </summary>
        public Type[] META_InputTypes => new Type[] { typeof(Type), typeof(string) };


        /// <summary>
        /// Indexer get/set
        /// </summary>
        public IEvaluator this[int index]
        {
            get
            {
                switch (index)
                {
                    case 0:
                        return ContextType;
                    case 1:
                        return ValueName;
                    default:
                        throw new NotSupportedException($"IEvaluator get Index {index}");
                }
            }
            set
            {
                switch (index)
                {
                    case 0:
                        ContextType = (IEvaluator<Type>)value;
                        break;
                    case 1:
                        ValueName = (IEvaluator<string>)value;
                        break;
                    default:
                        throw new NotSupportedException($"IEvaluator set Index {index}");
                }
            }
        }

        /// <summary>
        /// An evaluator for retrieving the ScriptingContext type.
        /// </summary>
        public IEvaluator<Type> ContextType { get; set; }
        /// <summary>
        /// An evaluator for retrieving the name of the Value in the ScriptingContext.
        /// </summary>
        public IEvaluator<string> ValueName { get; set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        public ScriptingContextValueEvaluator()
        {
        }
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="contextType">type of context to use.</param>
        /// <param name="valueName">name of the value in the context to retrieve.</param>
        public ScriptingContextValueEvaluator(IEvaluator<Type> contextType, IEvaluator<string> valueName)
        {
            ContextType = contextType;
            ValueName = valueName;
        }

        /// <summary>
        /// Reads a named value from the scripting context of the evaluated type. A missing context
        /// or value is handled entirely by Context and Value.
        /// </summary>
        public T Evaluate(RootScriptingContext context)
        {
            // The context type is evaluated before the value name. Both must be set, or this
            // throws a NullReferenceException.
            Type contextType = ContextType.Evaluate(context);
            string valName = ValueName.Evaluate(context);

            IScriptingContext ctx = context.Context(contextType);

            return ctx.Value<T>(valName);
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<T> MakeInstanceOf()
        {
            // Unlike the other evaluators, this copies the current child evaluators by reference.
            // The new node shares those child instances with this one.
            return new ScriptingContextValueEvaluator<T>(ContextType, ValueName);
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order is ContextType then ValueName, matching indexer slots 0 and 1 and
            // ReconstructFromAtoms.
            traceResult.Add(ContextType);
            traceResult.Add(ValueName);
        }

        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="thisNode"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalChildren"></param>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 2;

            object[] values = thisNode.ValuesAtOffsets(2);
            this.ContextType = (IEvaluator<Type>)values[0];
            this.ValueName = (IEvaluator<string>)values[1];
        }
    }
}
