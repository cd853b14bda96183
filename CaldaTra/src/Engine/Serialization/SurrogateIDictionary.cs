/*
 * Converts a non-generic IDictionary into two parallel lists plus the key and value types, and
 * back again. The key and value types go into the protobuf contract, while the two lists are
 * handed out as atoms by RetrieveSerializableAtoms and handed back by ReconstructFromAtoms before
 * ReconstructSourceTyped rebuilds the dictionary.
 */
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Collections;
using CaldaTra;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.Engine.Serialization
{
    [ProtoContract]
    public class SurrogateIDictionary : ISerializableTransformTarget<IDictionary>, ISerializableAtom
    {
        [ProtoMember(1)]
        public SurrogateTypeFast KeyType { get; set; }

        [ProtoMember(2)]
        public SurrogateTypeFast ValueType { get; set; }

        /// <summary>
        /// Not protobuf members; both lists travel as separate atoms, and entry i pairs KeyList[i]
        /// with ValueList[i].
        /// </summary>
        public IList KeyList { get; set; }
        public IList ValueList { get; set; }

        public SurrogateIDictionary()
        {
        }

        public SurrogateIDictionary(IDictionary sourceDictionary, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped(sourceDictionary, serializationContext);
        }

        /// <summary>
        /// Takes in a source dictionary and splits it into two separate lists of keys/values
        /// </summary>
        public void PopulateWithSource(object source, StraySerializationContext serializationContext)
        {
            PopulateWithSourceTyped((IDictionary)source, serializationContext);
        }

        public void PopulateWithSourceTyped(IDictionary source, StraySerializationContext serializationContext)
        {
            Type dictionaryActualType = source.GetType();
            // The first generic argument of the dictionary's runtime type is taken as the key type
            // and the second as the value type; for Dictionary<string, int> that gives string and
            // int.
            Type[] genericTypeArgs = serializationContext.GetGenericTypesFromCache(dictionaryActualType);
            Type keyType = genericTypeArgs[0];
            KeyType = new SurrogateTypeFast(keyType, serializationContext);

            Type valueType = genericTypeArgs[1];
            ValueType = new SurrogateTypeFast(valueType, serializationContext);

            Type keyListConcreteType = serializationContext.GetGenericListTypeFromCache(keyType);
            Type valueListConcreteType = serializationContext.GetGenericListTypeFromCache(valueType);
            // Each list is instantiated from the list type the context returns for the key or the
            // value type.
            KeyList = (IList)Activator.CreateInstance(keyListConcreteType);
            ValueList = (IList)Activator.CreateInstance(valueListConcreteType);

            foreach (object key in source.Keys)
            {
                // Key and value are added in the same iteration, which keeps the two lists
                // index-aligned.
                KeyList.Add(key);
                ValueList.Add(source[key]);
            }
        }


        public object ReconstructSource(StraySerializationContext serializationContext)
        {
            return ReconstructSourceTyped(serializationContext);
        }

        public IDictionary ReconstructSourceTyped(StraySerializationContext serializationContext)
        {
            Type dictionaryGenericType = typeof(Dictionary<,>);
            // The result is always a Dictionary<,> built from the reconstructed key and value
            // types, whatever the source's concrete type was.
            dictionaryGenericType = dictionaryGenericType.MakeGenericType(KeyType.ReconstructSourceTyped(serializationContext), ValueType.ReconstructSourceTyped(serializationContext));
            IDictionary retDict = (IDictionary)Activator.CreateInstance(dictionaryGenericType);
            for(int i = 0; i < KeyList.Count; i++)
            {
                // Add throws on a repeated key; keys taken from a source dictionary are distinct.
                retDict.Add(KeyList[i], ValueList[i]);
            }
            return retDict;
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(KeyList);
            traceResult.Add(ValueList);
        }

        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 2;

            // The first atom becomes KeyList and the second ValueList, the same order
            // RetrieveSerializableAtoms appended them.
            object[] atoms = thisNode.ValuesAtOffsets(2);

            KeyList = (IList)atoms[0];
            ValueList = (IList)atoms[1];
        }



    }
}
