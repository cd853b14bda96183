using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;
using CaldaTra.Scripting.ScriptingContexts;
using CaldaTra.TEMP_POCKET_STUFF;
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using ProtoBuf.Meta;

namespace CaldaTra.Scripting.Evaluators
{
    /// <summary>
    /// Evaluator that gets the value of a property on any component that exists on the current Entity
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class ComponentPropertyEvaluator<T> : IEvaluator<T>, ISerializableAtom
    {
        /// <summary>
        /// Evaluator that returns the component's Type that is to have the property looked up for.
        /// </summary>
        public IEvaluator<Type> ComponentType { get; set; }

        /// <summary>
        /// Evaluator that returns a string representing the property name on the desired component.
        /// </summary>
        public IEvaluator<string> PropertyName { get; set; }

        /// <summary>
        /// Whether or not the property should be created if it is missing from the component
        /// </summary>
        [ProtoMember(1)]
        public bool CreateWhenMissing { get; set; }

        /// <summary>
        /// The value that the property should be initialized with if it does come up missing and this evaluator is allowed to create it.
        /// </summary>
        public T DefaultValueWhenCreated { get; set; }

        /// <summary>
        /// META.  Return typeof(T)
        /// </summary>
        public Type META_OutputType => typeof(T);

        /// <summary>
        /// META.  Return typeof(string)
        /// </summary>
        public Type[] META_InputTypes => new Type[] { typeof(string) };

        /// <summary>
        /// Indexer get/set
        /// </summary>
        public IEvaluator this[int index]
        {
            get
            {
                if (index == 0)
                {
                    return ComponentType;
                }
                else if (index == 1)
                {
                    return PropertyName;
                }

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                if (index == 0)
                {
                    ComponentType = (IEvaluator<Type>)value;
                    return;
                }
                else if (index == 1)
                {
                    PropertyName = (IEvaluator<string>)value;
                    return;
                }

                throw new NotSupportedException($"IEvaluator set Index {index}");
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public ComponentPropertyEvaluator() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyNameEvaluator">The name of the property</param>
        public ComponentPropertyEvaluator(IEvaluator<string> propertyNameEvaluator, IEvaluator<Type> componentTypeEvaluator)
        {
            this.PropertyName = propertyNameEvaluator;
            this.ComponentType = componentTypeEvaluator;
            this.CreateWhenMissing = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyNameEvaluator">The name of the property</param>
        public ComponentPropertyEvaluator(IEvaluator<string> propertyNameEvaluator, IEvaluator<Type> componentTypeEvaluator, T defaultWhenCreated)
            : this(propertyNameEvaluator, componentTypeEvaluator)
        {
            this.CreateWhenMissing = true;
            this.DefaultValueWhenCreated = defaultWhenCreated;
        }

        /// <summary>
        /// Evaluate function
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public T Evaluate(RootScriptingContext context)
        {
            // Throws if the context has no EntityScriptingContext or if that context has no
            // entity. The result is null-checked only after the component lookup.
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            Type componentType = ComponentType.Evaluate(context);
            // The lookup is by base type, so a component that derives from the evaluated type also
            // matches.
            ObjectHandle oh = entity.GetComponentOfBaseType(componentType);
            // If there is no component or the handle is stale, control falls through and returns
            // default(T).
            if(oh != null && oh.ReferenceIsValid == true)
            {
                ComponentBase cb = oh.BaseRef as ComponentBase;
                string propName = PropertyName.Evaluate(context);

                // This call runs only when CreateWhenMissing is set. A
                // missing property is created with DefaultValueWhenCreated, which is default(T)
                // unless the three-argument constructor set it.
                if (CreateWhenMissing)
                    cb.CreateProperty<T>(propName, "", "", true, false, false, DefaultValueWhenCreated); //Create the property if it doesn't exist.
                Property<T> prop = cb.GetProperty<T>(propName, false);  //Get that property.

                // The null check covers the case where a property with this name exists under a
                // different value type.
                if(prop != null)
                {
                    return prop.Value;
                }
            }

            // default(T) is returned for both a missing component and a missing property, so
            // callers cannot tell these cases apart from a real zero, false or null.
            return default;
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<T> MakeInstanceOf()
        {
            return new ComponentPropertyEvaluator<T>();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // The order here must match ReconstructFromAtoms and indexer slots 0 and 1:
            // ComponentType first, then PropertyName. CreateWhenMissing travels through
            // protobuf-net and decides whether DefaultValueWhenCreated follows as a third atom.
            traceResult.Add(ComponentType);
            traceResult.Add(PropertyName);
            if (CreateWhenMissing)
                traceResult.Add(DefaultValueWhenCreated);
        }

        /// <summary>
        /// Deserialization
        /// </summary>
        /// <param name="thisNode"></param>
        /// <param name="currentIndex"></param>
        /// <param name="totalChildren"></param>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            // This must equal the number of atoms added in RetrieveSerializableAtoms, or reading
            // goes out of step with the sibling nodes. CreateWhenMissing is already read here.
            totalChildren = CreateWhenMissing ? 3 : 2;

            object[] values = thisNode.ValuesAtOffsets(totalChildren);
            this.ComponentType = (IEvaluator<Type>)values[0];
            this.PropertyName = (IEvaluator<string>)values[1];
            if (CreateWhenMissing)
                this.DefaultValueWhenCreated = (T)values[2];
        }
    }
}
