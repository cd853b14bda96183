/*
 * Keeps, for each output type, a list of prototype evaluator instances that can produce that type.
 * The int entry starts with an IntArithmeticEvaluator. The static constructor then appends one
 * instance of each open generic in allGenericEvaluators, closed over each key. Other types get
 * their list lazily on the first GetAllEvaluatorsOfType call, so any requested type ends up with a
 * PropertyBagEvaluator of itself.
 */
using ProtoBuf;
using ProtoBuf.Meta;
using CaldaTra.Engine.Serialization;
using CaldaTra.Scripting.Evaluators;
using CaldaTra.Scripting.ScriptingContexts;
using System;
using System.Collections.Generic;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// META.  Holding area for information about all evaluators.  Build the list automatically at runtime.
    /// </summary>
    public static class META_EvaluatorInfo
    {
        /// <summary>
        /// Each entry must be an open generic with one type parameter and a public parameterless
        /// constructor, because it is closed with MakeGenericType and built with
        /// Activator.CreateInstance.
        /// </summary>
        private static List<Type> allGenericEvaluators = new List<Type>()
        {
            typeof(PropertyBagEvaluator<>)
        };
        public static Dictionary<Type, List<object>> EvaluatorsThatReturnType
        {
            get;
            private set;
        } = new Dictionary<Type, List<object>>()
        {
            { typeof(int), new List<object>()
                        {
                            new IntArithmeticEvaluator()
                        }
            }
        };
       
        static META_EvaluatorInfo()
        {
            // Only existing keys are passed, so Populate changes the lists but never the
            // dictionary while it is being enumerated. Afterwards, int maps to
            // IntArithmeticEvaluator and PropertyBagEvaluator<int>.
            foreach(KeyValuePair<Type, List<object>> pair in EvaluatorsThatReturnType)
            {
                PopulateGenericEvaluatorReturnThingyForType(pair.Key);
            }
        }

        private static void PopulateGenericEvaluatorReturnThingyForType(Type t)
        {
            List<object> allApplicable = null;
            if(EvaluatorsThatReturnType.TryGetValue(t, out allApplicable) == false)
            {
                allApplicable = new List<object>();
                EvaluatorsThatReturnType[t] = allApplicable;
            }

            foreach(Type genericEvaluator in allGenericEvaluators)
            {
                Type asFullType = genericEvaluator.MakeGenericType(new Type[] { t });
                object instance = Activator.CreateInstance(asFullType);

                allApplicable.Add(instance);
            }
        }

        /// <summary>
        /// Retrieve a list of evaluators that are compatible with the given type
        /// </summary>
        public static List<IEvaluator<T>> GetAllEvaluatorsOfType<T>()
        {
            List<IEvaluator<T>> compatibleEvaluators = new List<IEvaluator<T>>();

            List<object> knownCompatibleObjects = null;
            if(EvaluatorsThatReturnType.TryGetValue(typeof(T), out knownCompatibleObjects) == false)
            {
                PopulateGenericEvaluatorReturnThingyForType(typeof(T));
                knownCompatibleObjects = EvaluatorsThatReturnType[typeof(T)];
            }

            // The returned list is new on each call, but its items are the shared prototype
            // instances, so changing one of them affects later callers.
            foreach(object runtimeEvaluator in knownCompatibleObjects)
            {
                compatibleEvaluators.Add((IEvaluator<T>)runtimeEvaluator);
            }

            return compatibleEvaluators;
        }
    }
}
