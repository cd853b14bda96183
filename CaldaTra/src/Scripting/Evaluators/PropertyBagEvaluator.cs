using Microsoft.Xna.Framework;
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
    /// Evaluator that gets the value of a property on the Entity's PropertyBag.  This will create it.
    /// </summary>
    [ProtoContract(SkipConstructor = true)]
    public class PropertyBagEvaluator<T> : IEvaluator<T>, ISerializableAtom
    {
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
        /// Friendly name given to the property when it is created
        /// </summary>
        [ProtoMember(2)]
        public string FriendlyNameWhenCreated { get; set; }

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
                    return PropertyName;
                }

                throw new NotSupportedException($"IEvaluator get Index {index}");
            }
            set
            {
                if (index == 0)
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
        public PropertyBagEvaluator() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyNameEvaluator">The name of the property</param>
        public PropertyBagEvaluator(IEvaluator<string> propertyNameEvaluator)
        {
            this.PropertyName = propertyNameEvaluator;
            this.CreateWhenMissing = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="propertyNameEvaluator">The name of the property</param>
        public PropertyBagEvaluator(IEvaluator<string> propertyNameEvaluator, T defaultWhenCreated, string friendlyNameWhenCreated)
            : this(propertyNameEvaluator)
        {
            this.CreateWhenMissing = true;
            this.DefaultValueWhenCreated = defaultWhenCreated;
            this.FriendlyNameWhenCreated = friendlyNameWhenCreated;
        }

        /// <summary>
        /// Evaluate function
        /// </summary>
        /// <param name="context"></param>
        /// <returns></returns>
        public T Evaluate(RootScriptingContext context)
        {
            // Throws if the context has no EntityScriptingContext or has no entity.
            EntityBase entity = context.Context<EntityScriptingContext>().Entity;
            ObjectHandle<CPropertyBag> oh = entity.GetComponent<CPropertyBag>();
            // If the entity has no CPropertyBag, or its handle is stale, the result is default(T).
            if(oh != null && oh.ReferenceIsValid == true)
            {
                string propName = PropertyName.Evaluate(context);
            
                // Runs only when CreateWhenMissing is set. A missing property is
                // created with DefaultValueWhenCreated.
                if (CreateWhenMissing)
                {
                    oh.Ref.CreateProperty<T>(propName, "", "", true, false, false, DefaultValueWhenCreated); //Create the property if it doesn't exist.
                    // The friendly-name mapping is overwritten on each evaluation by an evaluator
                    // that is allowed to create the property.
                    oh.Ref.FriendlyNameMapping[propName] = FriendlyNameWhenCreated;
                }
                Property<T> prop = oh.Ref.GetProperty<T>(propName, false);  //Get that property.

                // A property with this name but a different value type yields null here, and the
                // method then returns default(T).
                if(prop != null)
                {
                    return prop.Value;
                }
            }

            return default;
        }

        /// <summary>
        /// Create a new instance of our Type of Evaluator
        /// </summary>
        /// <returns></returns>
        public IEvaluator<T> MakeInstanceOf()
        {
            return new PropertyBagEvaluator<T>();
        }

        /// <summary>
        /// Serialization
        /// </summary>
        /// <param name="traceResult"></param>
        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            // PropertyName is written as an atom. The ProtoMember fields travel through
            // protobuf-net, and CreateWhenMissing decides whether DefaultValueWhenCreated follows
            // as a second atom.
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
            // This must equal the atoms written in RetrieveSerializableAtoms. CreateWhenMissing is
            // already read here.
            totalChildren = CreateWhenMissing ? 2 : 1;

            object[] values = thisNode.ValuesAtOffsets(totalChildren);
            this.PropertyName = (IEvaluator<string>)values[0];
            if (CreateWhenMissing)
                this.DefaultValueWhenCreated = (T)values[1];
        }
    }
}
