using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Structures;
using CaldaTra.Engine.Serialization;
using System.Reflection;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Referencing
{
    /// <summary>
    /// A manifest of objects and their ID associations. Used in serialization and deserialization. Objects with an ID less than 1000 are predefined, so be sure to add things with a higher ID value.
    /// </summary>
    /// <remarks>
    /// Changing the list of these ID values can result in complete loss of backwards compatability with pre-existing data, so be careful!
    /// </remarks>
    public partial class TypeManifest : ISerializableReferenceAsset, ISerializableTransformSource<SurrogateTypeManifest>
    {
        public event EventHandler<TypeSurrogatesRegisteredArgs> OnTypeSurrogatesRegistered;

        /// <summary>
        /// ID for the Type Manifest. Cannot be changed. ( 1)
        /// </summary>
        public const int Predefined_TypeManifest = 1; // never write a serialized version of the type manifest within a data file
        /// <summary>
        /// ID for the base Asset Cache type. Cannot be changed. ( 2)
        /// </summary>
        public const int Predefined_AssetCache = 2;
        /// <summary>
        /// ID for the base EntityBase object. Cannot be changed. ( 3)
        /// </summary>
        public const int Predefined_EntityBase = 3;
        /// <summary>
        /// ID for the base ObjectHandle object. Cannot be changed. ( 4)
        /// </summary>
        public const int Predefined_ObjectHandle = 4;
        /// <summary>
        /// ID for the base BaseObject object. Cannot be changed. ( 5)
        /// </summary>
        public const int Predefined_BaseObject = 5;
        /// <summary>
        /// ID for the Type system type. Cannot be changed. ( 6)
        /// </summary>
        public const int Predefined_Type = 6;
        /// <summary>
        /// ID for the Int system type. Cannot be changed. ( 7)
        /// </summary>
        public const int Predefined_Int = 7;
        /// <summary>
        /// ID for the Long system type. Cannot be changed. (8)
        /// </summary>
        public const int Predefined_Long = 8;
        /// <summary>
        /// ID for the ULong system type. Cannot be changed. (9)
        /// </summary>
        public const int Predefined_ULong = 9;
        /// <summary>
        /// ID for the Float system type. Cannot be changed. (10)
        /// </summary>
        public const int Predefined_Float = 10;
        /// <summary>
        /// ID for the Double system type. Cannot be changed. (11)
        /// </summary>
        public const int Predefined_Double = 11;
        /// <summary>
        /// ID for the null system type. Cannot be changed. (12)
        /// </summary>
        public const int Predefined_Null = 12;

        /// <summary>
        /// ID for the SurrogateObjectHandle type. Cannot be changed. (500)
        /// </summary>
        public const int Predefined_SurrogateObjectHandle = 500;
        /// <summary>
        /// ID for the SurrogateBaseObject type. Cannot be changed. (501)
        /// </summary>
        public const int Predefined_SurrogateBaseObject = 501;
        /// <summary>
        /// ID for the SurrogateType type. Cannot be changed. (502)
        /// </summary>
        public const int Predefined_SurrogateType = 502;
        /// <summary>
        /// ID for the SurrogateIDictionary type. Cannot be changed. (503)
        /// </summary>
        public const int Predefined_SurrogateIDictionary = 503;
        /// <summary>
        /// ID for the SurrogateIList type. Cannot be changed. (504)
        /// </summary>
        public const int Predefined_SurrogateIList = 504;
        /// <summary>
        /// ID for the SurrogatePropertyMetadata type. Cannot be changed. (505)
        /// </summary>
        public const int Predefined_SurrogatePropertyMetadata = 505;
        /// <summary>
        /// ID for the SurrogateTypeManifest type. Cannot be changed. (506)
        /// </summary>
        public const int Predefined_SurrogateTypeManifest = 506;
        /// <summary>
        /// ID for the SurrogateTypeFast type. Cannot be changed. (507)
        /// </summary>
        public const int Predefined_SurrogateTypeFast = 507;

        /// <summary>
        /// The minimum ID that the manifest will generate for types. Setting this higher will cause data files to become less efficient as the numbers become larger.
        /// </summary>
        public const int NonReservedIdStart = 1000;

        /// <summary>
        /// Predefined IDs live below NonReservedIdStart; RetrieveTypeById relies on that split to
        /// pick which map to search, so a predefined ID of 1000 or more would never be found by ID.
        /// </summary>
        private Dictionary<Type, int> predefinedTypesByType;
        private Dictionary<int, Type> predefinedTypesByID;

        /// <summary>
        /// Generated IDs start at NonReservedIdStart and grow by one per new type; both maps of a
        /// pair must stay in step so lookups by type and by ID agree.
        /// </summary>
        private Dictionary<Type, int> additionalTypesByType;
        private Dictionary<int, Type> additionalTypesByID;

        /// <summary>
        /// Surrogate maps are keyed by the origin type's manifest ID, not by the Type, so the
        /// origin type must be registered before a surrogate can be stored.
        /// </summary>
        private Dictionary<int, Type> predefinedSurrogates;
        private Dictionary<int, Type> additionalSurrogates;

        /// <summary>
        /// Always one past the highest generated ID known to this manifest; MergeManifest raises it
        /// so merged IDs are never handed out again.
        /// </summary>
        private int nextTypeId;

        ILogSystem Log = null;
        ISystemProvider systemProvider = null;

        /// <summary>
        /// Builds a fresh manifest: predefined types first, then surrogates, because registering
        /// surrogates registers origin types and must see the predefined IDs to avoid giving them
        /// new ones.
        /// </summary>
        public TypeManifest()
        {
            predefinedTypesByType = new Dictionary<Type, int>();
            predefinedTypesByID = new Dictionary<int, Type>();
            additionalTypesByType = new Dictionary<Type, int>();
            additionalTypesByID = new Dictionary<int, Type>();
            predefinedSurrogates = new Dictionary<int, Type>();
            additionalSurrogates = new Dictionary<int, Type>();
            // The first type registered after construction gets ID 1000.
            nextTypeId = NonReservedIdStart;
            ConstructPredefinedTypes();
            ConstructPredefinedSurrogates();
        }

        /// <summary>
        /// Initializes a TypeManifest based on the named tuples that are passed in.
        /// </summary>
        public TypeManifest(Dictionary<Type, int> predefinedTypesByType, Dictionary<int, Type> predefinedTypesByID, Dictionary<Type, int> additionalTypesByType, Dictionary<int, Type> additionalTypesByID, Dictionary<int, Type> predefinedSurrogates, Dictionary<int, Type> additionalSurrogates, int nextTypeId) {
            this.predefinedTypesByType = predefinedTypesByType;
            this.predefinedTypesByID = predefinedTypesByID;
            this.additionalTypesByType = additionalTypesByType;
            this.additionalTypesByID = additionalTypesByID;
            this.predefinedSurrogates = predefinedSurrogates;
            this.additionalSurrogates = additionalSurrogates;
            this.nextTypeId = nextTypeId;
        }

        /// <summary>
        /// A method to retrieve all class objects.
        /// </summary>
        internal void GetSerializableRequirements(out Dictionary<Type, int> predefinedTypesByType, out Dictionary<int, Type> predefinedTypesByID, out Dictionary<Type, int> additionalTypesByType, out Dictionary<int, Type> additionalTypesByID, out Dictionary<int, Type> predefinedSurrogates, out Dictionary<int, Type> additionalSurrogates, out int nextTypeId) {
            predefinedTypesByType = this.predefinedTypesByType;
            predefinedTypesByID = this.predefinedTypesByID;
            additionalTypesByType = this.additionalTypesByType;
            additionalTypesByID = this.additionalTypesByID;
            predefinedSurrogates = this.predefinedSurrogates;
            additionalSurrogates = this.additionalSurrogates;
            nextTypeId = this.nextTypeId;
        }

        /// <summary>
        /// Log must be set before RetrieveTypeById misses an ID or MergeManifest runs, since both
        /// call it without a null check.
        /// </summary>
        public void SetLogger(ILogSystem log, ISystemProvider systemProvider) {
            this.Log = log;
            this.systemProvider = systemProvider;
        }

        /// <summary>
        /// A bunch of predefined types that must be assigned a specific ID outside of the range of the type manager.
        /// </summary>
        void ConstructPredefinedTypes()
        {
            AddPredefinedType(typeof(TypeManifest), Predefined_TypeManifest);
            AddPredefinedType(typeof(AssetManifest), Predefined_AssetCache);
            AddPredefinedType(typeof(Entities.EntityBase), Predefined_EntityBase);
            AddPredefinedType(typeof(ObjectHandle), Predefined_ObjectHandle);
            AddPredefinedType(typeof(BaseObject), Predefined_BaseObject);
            // System.Type itself needs a fixed ID so type references can be written with a stable
            // number.
            AddPredefinedType(typeof(Type), Predefined_Type);

            AddPredefinedType(typeof(SurrogateObjectHandle), Predefined_SurrogateObjectHandle);
            AddPredefinedType(typeof(SerializableBaseObject), Predefined_SurrogateBaseObject);
            AddPredefinedType(typeof(SerializableType), Predefined_SurrogateType);
            AddPredefinedType(typeof(SurrogateIDictionary), Predefined_SurrogateIDictionary);
            AddPredefinedType(typeof(SurrogateIList), Predefined_SurrogateIList);
            AddPredefinedType(typeof(SurrogatePropertyMetadata), Predefined_SurrogatePropertyMetadata);
            AddPredefinedType(typeof(SurrogateTypeFast), Predefined_SurrogateTypeFast);

            AddPredefinedType(typeof(int), Predefined_Int);
            AddPredefinedType(typeof(long), Predefined_Long);
            AddPredefinedType(typeof(ulong), Predefined_ULong);
            AddPredefinedType(typeof(float), Predefined_Float);
            AddPredefinedType(typeof(double), Predefined_Double);
            // SurrogateNull stands for a null value and takes the Predefined_Null ID.
            AddPredefinedType(typeof(SurrogateNull), Predefined_Null);

            AddPredefinedType(typeof(SurrogateTypeManifest), Predefined_SurrogateTypeManifest);
        }

        /// <summary>
        /// Every origin here is registered through the normal path, so origins that are not
        /// predefined (the Vector, Color and similar types) receive generated IDs from 1000 upward
        /// in this array order. Reordering the list changes those IDs and so the meaning of
        /// existing data.
        /// </summary>
        void ConstructPredefinedSurrogates() {

            // Both arrays are paired by index; each origin at position i maps to the surrogate at
            // the same position.
            RegisterSurrogates(new Type[] { 
                typeof(BaseObject), 
                typeof(System.Collections.IDictionary), 
                typeof(Properties.PropertyMetadata), 
                typeof(System.Collections.IList), 
                typeof(Type), 
                typeof(Microsoft.Xna.Framework.Vector2), 
                typeof(Microsoft.Xna.Framework.Vector3), 
                typeof(Microsoft.Xna.Framework.Vector4), 
                typeof(Microsoft.Xna.Framework.Quaternion), 
                typeof(Microsoft.Xna.Framework.Color), 
                typeof(Microsoft.Xna.Framework.Matrix), 
                typeof(Microsoft.Xna.Framework.Rectangle), 
                typeof(Microsoft.Xna.Framework.Point), 
                typeof(TypeManifest), 
                typeof(ObjectHandleWrapperList), 
            }, new Type[] { 
                typeof(SerializableBaseObject), 
                typeof(SurrogateIDictionary), 
                typeof(SurrogatePropertyMetadata), 
                typeof(SurrogateIList), 
                typeof(SurrogateTypeFast), 
                typeof(SerializableVector2), 
                typeof(SerializableVector3), 
                typeof(SerializableVector4), 
                typeof(SerializableQuaternion), 
                typeof(SerializableColor), 
                typeof(SerializableMatrix), 
                typeof(SerializableRectangle), 
                typeof(SerializablePoint), 
                typeof(SurrogateTypeManifest),
                typeof(SurrogateObjectHandleWrapperList )
            });
        }

        /// <summary>
        /// Surrogate maps are left as they are, so their keys may point at additional IDs that no
        /// longer exist until types are registered again in the same order.
        /// </summary>
        internal void Clear()
        {
            predefinedTypesByID.Clear();
            predefinedTypesByType.Clear();
            additionalTypesByID.Clear();
            additionalTypesByType.Clear();
            nextTypeId = NonReservedIdStart;
            ConstructPredefinedTypes();
        }

        /// <summary>
        /// A later call with the same type or ID overwrites the earlier entry in that map; the
        /// other map may then keep a stale pairing.
        /// </summary>
        void AddPredefinedType(Type t, int id)
        {
            int localType;
            if (predefinedTypesByType.TryGetValue(t, out localType))
            {
                // already exists, should not be adding
            }
            // Always writes, whether or not the type was already present.
            predefinedTypesByType[t] = id;

            Type localId;
            if (predefinedTypesByID.TryGetValue(id, out localId))
            {
                t.Equals(localId);
            }
            predefinedTypesByID[id] = t;
        }
        /// <summary>
        /// Same overwrite rules as AddPredefinedType, but for IDs at or above NonReservedIdStart.
        /// </summary>
        void AddAdditionalType(Type t, int id)
        {
            string name = t.FullName;

            int localType;
            if (additionalTypesByType.TryGetValue(t, out localType))
            {
                // already exists, should not be adding
            }
            additionalTypesByType[t] = id;

            Type localId;
            if (additionalTypesByID.TryGetValue(id, out localId))
            {
                t.Equals(localId);
            }
            additionalTypesByID[id] = t;
        }

        /// <summary>
        /// Registers a type to the manifest, using an increasing index id. 
        /// </summary>
        /// <param name="t">The type to register.</param>
        /// <remarks>
        /// Not recommended to call externally, use RegisterOrRetrieveType to instead grab an ID for a type.
        /// </remarks>
        public int RegisterType(Type t)
        {
            int type;
            if (predefinedTypesByType.TryGetValue(t, out type))
            {
                return type;
            }
            if (additionalTypesByType.TryGetValue(t, out type))
            {
                return type;
            }

            // This type was not already registered to the manifest, so register it!
            type = nextTypeId;
            AddAdditionalType(t, nextTypeId);
            nextTypeId++;
            return type;
        }

        /// <summary>
        /// The event fires only when a new surrogate was stored; an origin that already has one is
        /// left unchanged and raises nothing.
        /// </summary>
        public void RegisterSurrogate(Type originType, Type surrogateType) {
            if (TryRegisterSurrogate(originType, surrogateType)) {
                if (OnTypeSurrogatesRegistered != null) {
                    OnTypeSurrogatesRegistered.Invoke(this, new TypeSurrogatesRegisteredArgs(new Type[] { originType }, new Type[] { surrogateType }));
                }
            }
        }

        /// <summary>
        /// Registers the origin type as a side effect even when it returns false. Only
        /// additionalSurrogates is checked, so an origin with a predefined surrogate can also get
        /// an additional entry, though lookups prefer the predefined one.
        /// </summary>
        public bool TryRegisterSurrogate(Type originType, Type surrogateType) {
            int originTypeId = RetrieveOrRegisterType(originType);
            if (additionalSurrogates.ContainsKey(originTypeId)) {
                return false;
            }

            additionalSurrogates[originTypeId] = surrogateType;
            return true;
        }

        /// <summary>
        /// Mismatched lengths throw before anything is registered. One event is raised for the
        /// whole batch, listing only the pairs that were newly stored, and none is raised if
        /// nothing was new.
        /// </summary>
        public void RegisterSurrogates(Type[] originTypes, Type[] surrogateTypes) {
            if (originTypes.Length != surrogateTypes.Length) {
                throw new IndexOutOfRangeException("Length of originTypes does not match length of surrogateTypes");
            }

            List<Type> origins = new List<Type>();
            List<Type> surrogates = new List<Type>();

            for (int ot = 0; ot < originTypes.Length; ot++) {
                Type originType = originTypes[ot];
                Type surrogateType = surrogateTypes[ot];

                if (TryRegisterSurrogate(originType, surrogateType)) {
                    origins.Add(originType);
                    surrogates.Add(surrogateType);
                }
            }

            if (origins.Count > 0) {
                if (OnTypeSurrogatesRegistered != null) {
                    OnTypeSurrogatesRegistered.Invoke(this, new TypeSurrogatesRegisteredArgs(origins.ToArray(), surrogates.ToArray()));
                }
            }
        }

        /// <summary>
        /// An exact match wins, predefined before additional. With tryInheritance, every surrogate
        /// origin assignable from sourceType is tried and the last match in pool order wins, not
        /// the closest base type. Looking up an unknown sourceType registers it.
        /// </summary>
        public bool TryGetSurrogateType(Type sourceType, bool tryInheritance, out Type surrogateType) {
            surrogateType = null;
            int id = RetrieveIdByType(sourceType);
            if (!predefinedSurrogates.TryGetValue(id, out surrogateType)) {
                if (!additionalSurrogates.TryGetValue(id, out surrogateType)) {
                    if (tryInheritance) {
                        List<int> inheritancePool = new List<int>();
                        inheritancePool.AddRange(predefinedSurrogates.Keys);
                        inheritancePool.AddRange(additionalSurrogates.Keys);
                        for (int i = 0; i < inheritancePool.Count; i++) {
                            Type checkType = RetrieveTypeById(inheritancePool[i]);
                            if (checkType.GetTypeInfo().IsAssignableFrom(sourceType.GetTypeInfo())) {
                                if (!predefinedSurrogates.TryGetValue(inheritancePool[i], out surrogateType)) {
                                    additionalSurrogates.TryGetValue(inheritancePool[i], out surrogateType);
                                }
                            }
                        }
                    }
                }
            }
            // True only when a surrogate type was found.
            return surrogateType != null;
        }

        /// <summary>
        /// Returns the existing ID or registers a new one; never returns -1.
        /// </summary>
        public int RetrieveOrRegisterType(Type type) {
            int dataTypeId = -1;
            if (!predefinedTypesByType.TryGetValue(type, out dataTypeId)) {
                if (!additionalTypesByType.TryGetValue(type, out dataTypeId)) {
                    dataTypeId = RegisterType(type);
                }
            }
            return dataTypeId;
        }

        /// <summary>
        /// Like RetrieveOrRegisterType, this registers unknown types, so a lookup can change the
        /// manifest and nextTypeId.
        /// </summary>
        public int RetrieveIdByType(Type type)
        {
            int dataTypeId = -1;
            if (predefinedTypesByType.TryGetValue(type, out dataTypeId))
            {
                return dataTypeId;
            }
            else if (additionalTypesByType.TryGetValue(type, out dataTypeId))
            {
                return dataTypeId;
            }

            return RegisterType(type);
        }

        /// <summary>
        /// IDs below NonReservedIdStart are searched only among predefined types, and the rest only
        /// among additional ones. A miss logs an error and returns null.
        /// </summary>
        public Type RetrieveTypeById(int id)
        {
            Type type = null;
            if (id < NonReservedIdStart) {
                if (predefinedTypesByID.TryGetValue(id, out type))
                    return type;
            }
            else {
                if (additionalTypesByID.TryGetValue(id, out type))
                    return type;
            }
            this.Log.LogErrorSource("Failed to retrieve type of ID {0}", "TypeManifest", new object[] { id });
            return type;
        }

        public void PrintManifest(ILogSystem localLog)
        {
            localLog.LogCritical("PRINTING TYPE MANIFEST");
            localLog.LogCritical("PREDEFINED");
            foreach (KeyValuePair<int, Type> type in predefinedTypesByID)
            {
                localLog.LogCritical(type.Key.ToString() + ":" + type.Value?.ToString());
            }
            localLog.LogCritical("ADDITIONAL");
            foreach (KeyValuePair<int, Type> type in additionalTypesByID)
            {
                localLog.LogCritical(type.Key.ToString() + ":" + type.Value?.ToString());
            }
        }

        /// <summary>
        /// Merges the current type manifest data with a source. The source's IDs win, since data
        /// written with them is read next; a local entry they displace is removed from both maps,
        /// and its surrogate follows its type to the ID it gets next.
        /// </summary>
        /// <param name="other">The source to merge from.</param>
        public void MergeManifest(TypeManifest other)
        {
            this.Log.LogVerboseSource("Merging manifest file", "TypeManifest");

            Dictionary<Type, Type> surrogatesByType = new Dictionary<Type, Type>();
            foreach (int key in additionalSurrogates.Keys.Where(additionalTypesByID.ContainsKey).ToList())
            {
                surrogatesByType[additionalTypesByID[key]] = additionalSurrogates[key];
                additionalSurrogates.Remove(key);
            }

            foreach (int key in other.predefinedTypesByID.Keys)
            {
                AddPredefinedType(other.predefinedTypesByID[key], key);
            }
            foreach (int key in other.additionalTypesByID.Keys)
            {
                Type otherType = other.additionalTypesByID[key];
                if (additionalTypesByID.TryGetValue(key, out Type displacedType) && displacedType != otherType)
                {
                    additionalTypesByType.Remove(displacedType);
                }
                if (additionalTypesByType.TryGetValue(otherType, out int oldId) && oldId != key)
                {
                    additionalTypesByID.Remove(oldId);
                }
                AddAdditionalType(otherType, key);
                // For example, merging ID 1005 into a manifest whose nextTypeId is 1002 moves it
                // to 1006.
                nextTypeId = Math.Max(nextTypeId, key + 1);
            }
            foreach (KeyValuePair<Type, Type> pair in surrogatesByType)
            {
                additionalSurrogates[RetrieveOrRegisterType(pair.Key)] = pair.Value;
            }

            // Origin IDs are resolved against this manifest after the types are merged, so they
            // map to the merged types. Only the other side's predefined surrogates are carried
            // over.
            List<Type> localUnderlinedTypes = new List<Type>();
            List<Type> otherSurrogates = new List<Type>();
            foreach (int otherUnderlinedTypeId in other.predefinedSurrogates.Keys) {
                localUnderlinedTypes.Add(RetrieveTypeById(otherUnderlinedTypeId));
                otherSurrogates.Add(other.predefinedSurrogates[otherUnderlinedTypeId]);
            }
            // Register surrogates will now take care of paring and assigning, rather than just cloning.
            this.RegisterSurrogates(localUnderlinedTypes.ToArray(), otherSurrogates.ToArray());
        }

        /// <summary>
        /// Returns an array of all registered types, predefined ones first.
        /// </summary>
        public Type[] AllRegisteredTypes() {
            List<Type> res = new List<Type>(predefinedTypesByID.Count + additionalTypesByID.Count);
            res.AddRange(predefinedTypesByID.Values);
            res.AddRange(additionalTypesByID.Values);
            return res.ToArray();
        }

        /// <summary>
        /// Both arrays are paired by index, predefined surrogates first. An origin whose ID cannot
        /// be resolved appears as null.
        /// </summary>
        public void AllRegisteredSurrogates(out Type[] origins, out Type[] surrogates) {
            List<Type> _origins = new List<Type>();
            List<Type> _surrogates = new List<Type>();

            foreach (var x in predefinedSurrogates.Keys) {
                _origins.Add(RetrieveTypeById(x));
                _surrogates.Add(predefinedSurrogates[x]);
            }
            foreach (var x in additionalSurrogates.Keys) {
                _origins.Add(RetrieveTypeById(x));
                _surrogates.Add(additionalSurrogates[x]);
            }

            origins = _origins.ToArray();
            surrogates = _surrogates.ToArray();
        }

        public CaldaTra.Engine.Serialization.SurrogateTypeManifest TransformToSerializableTyped(StraySerializationContext serializationContext) {
            return new CaldaTra.Engine.Serialization.SurrogateTypeManifest(this, serializationContext);
        }
        public ISerializableTransformTarget TransformToSerializable(StraySerializationContext serializationContext) {
            return TransformToSerializableTyped(serializationContext);
        }

        public ulong SerializedAssetId { get; set; }
        public ISystemProvider OriginSystemProvider {
            get {
                return this.systemProvider;
            }
        }

        /// <summary>
        /// A type manifest references no assets and owns no handles, so these have nothing to
        /// gather or release.
        /// </summary>
        public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload) {
        }
        public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned) {
        }
        public void HandleAssetUnloaded() {
        }
    }

    /// <summary>
    /// OriginTypes[i] was given the surrogate SurrogateTypes[i].
    /// </summary>
    public class TypeSurrogatesRegisteredArgs : EventArgs {
        public Type[] OriginTypes { get; private set; }
        public Type[] SurrogateTypes { get; private set; }
        public TypeSurrogatesRegisteredArgs(Type[] originTypes, Type[] surrogateTypes) {
            OriginTypes = originTypes;
            SurrogateTypes = surrogateTypes;
        }
    }
}
