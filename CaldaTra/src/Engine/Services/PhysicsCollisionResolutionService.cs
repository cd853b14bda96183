/*
 * Resolves overlaps between colliders each frame. Each registered transform, rigid body and
 * collider triple becomes one or more colliding primitives, which are kept in a quad tree and
 * split into a non-static list and a static list. Registration, removal and collider-modified
 * events keep those lists, two lookup maps and the tree in step, and they rebuild a combined
 * non-static-then-static list whose order sets each primitive's id. Service finds contacts by
 * querying the tree for each non-static primitive and resolves them deepest first. It repeats
 * detection for a bounded number of passes, then fires the collision events gathered during
 * resolution.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Physics.Partitioning;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Engine.Services
{
    public class PhysicsCollisionResolutionService : EntityBaseService<TripleComponent<CTransform, CRigidBody, IComponentCollider>>
    {
        private CollisionDetector detector;
        /// <summary>
        /// Contacts from the latest detection pass; Service clears and refills it before each
        /// resolution pass.
        /// </summary>
        private List<CollisionContact> allContacts;
        /// <summary>
        /// Scratch lists reused for each primitive pair: the detector's raw output, and the part of
        /// it whose keys were not already seen in this call.
        /// </summary>
        private List<CollisionContact> innerCalculationContacts;
        private List<CollisionContact> innerCalculationsWithoutDupes;
        /// <summary>
        /// Keys of contacts already accepted during one calculateContacts call, so any later
        /// contact with the same key in that call is dropped.
        /// </summary>
        private HashSet<CollisionContact.CollisionKey> duplicateCollisionsCheck;
        private List<CollidingPrimitive> onlyNonStaticRegistered;
        private List<CollidingPrimitive> onlyStaticRegistered;
        /// <summary>
        /// All non-static primitives followed by all static ones. It is rebuilt after every add,
        /// remove or modify, and its index order becomes each primitive's PrimId when ids are
        /// dirty.
        /// </summary>
        private List<CollidingPrimitive> nonStaticThenStatic;
        /// <summary>
        /// Reused buffer for the quad tree's candidate list for one primitive.
        /// </summary>
        private List<CollidingPrimitive> treeCollisionCheckHolder;
        /// <summary>
        /// Traces a primitive back to its component triple. The reverse map below lists every
        /// primitive created for a triple, and a tile map composite can have more than one.
        /// </summary>
        private Dictionary<CollidingPrimitive, TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> collidingPrimitiveToComponentCollectionMap;
        private Dictionary<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection, List<CollidingPrimitive>> componentCollectionToCollidingPrimitivesMap;
        /// <summary>
        /// Filled during contact resolution and read only after all passes. It is keyed by collider
        /// and then by a second collider, and Service fires every argument set stored in it.
        /// </summary>
        private Dictionary<IComponentCollider, Dictionary<IComponentCollider, EntityCollisionEventArgs>> eventCache;
        /// <summary>
        /// PrimIds of non-static primitives already resolved in the current pass; cleared between
        /// passes.
        /// </summary>
        private HashSet<ulong> curIterationProcessedEntityCache;
        private QuadTree<CollidingPrimitive> physicsTree;
        /// <summary>
        /// Starts true so ids are assigned on the first detection pass, and is set again whenever
        /// primitives are added.
        /// </summary>
        private bool colliderIdsAreDirty = true;
        public bool EnableDebugCollisions { get; set; }
        /// <summary>
        /// Debug data is filled in calculateContacts: candidate pairs only in pass 0 with
        /// EnableDebugCollisions on, contacts per pass with it on, and SAT info from pass 0
        /// whenever the detector has some.
        /// </summary>
        public List<Tuple<CollidingPrimitive, CollidingPrimitive>> AllDebugZeroIterationPossibleCollisions { get; private set; }
        public Dictionary<int, List<CollisionContact>> AllDebugCollisionContactsPerIteration { get; private set; }
        public List<DebugSATCollisionResolution> DebugSATCollisionInfo { get; private set; }

        public QuadTree<CollidingPrimitive> PhysicsTree { get { return physicsTree; } }
        public PhysicsCollisionResolutionService(int PassPriority, Systems.ISystemProvider systemProvider) 
            : base("PhysicsCollisionResolutionService",PassPriority, systemProvider)
        {
            AllDebugZeroIterationPossibleCollisions = new List<Tuple<CollidingPrimitive, CollidingPrimitive>>();
            AllDebugCollisionContactsPerIteration = new Dictionary<int, List<CollisionContact>>();
            DebugSATCollisionInfo = new List<DebugSATCollisionResolution>();

            detector = new CollisionDetector(systemProvider);
            allContacts = new List<CollisionContact>();
            onlyNonStaticRegistered = new List<CollidingPrimitive>();
            onlyStaticRegistered = new List<CollidingPrimitive>();
            nonStaticThenStatic = new List<CollidingPrimitive>();
            treeCollisionCheckHolder = new List<CollidingPrimitive>();
            collidingPrimitiveToComponentCollectionMap = new Dictionary<CollidingPrimitive, TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection>();
            componentCollectionToCollidingPrimitivesMap = new Dictionary<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection, List<CollidingPrimitive>>();
            duplicateCollisionsCheck = new HashSet<CollisionContact.CollisionKey>();
            innerCalculationContacts = new List<CollisionContact>();
            innerCalculationsWithoutDupes = new List<CollisionContact>();
            curIterationProcessedEntityCache = new HashSet<ulong>();
            physicsTree = new QuadTree<CollidingPrimitive>(systemProvider);
            eventCache = new Dictionary<IComponentCollider, Dictionary<IComponentCollider, EntityCollisionEventArgs>>();

        }

        public override void Register(EntityBase Entity)
        {
            // The base registration runs first. Primitives are built only if the entity passes
            // CanRegister, which here defers to the base rule.
            base.Register(Entity);

            if(CanRegister(Entity))
            {
                HandleColliderAdded(Entity);
            }
        }

        public override void Remove(EntityBase Entity)
        {
            // The entity's triples are read and their primitives removed before base.Remove is
            // called. The combined list is then rebuilt from the primitives that remain.
            if(CanRemove(Entity))
            {
                List<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> compCollections = RegisteredComponents.ComponentCollectionForEntity(Entity);
                for(Int32 i = 0; i < compCollections.Count; ++i)
                {
                    TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection = compCollections[i];
                    RemovePrimsForCollection(curCollection);
                }
                nonStaticThenStatic.Clear();
                nonStaticThenStatic.AddRange(onlyNonStaticRegistered);
                nonStaticThenStatic.AddRange(onlyStaticRegistered);
                
            }

            base.Remove(Entity);
        }

        private void CompCollider_OnColliderModified(Object sender, EventArgs e)
        {
            // The sender is cast to the collider whose data changed, and all primitives of that
            // collider's entity are rebuilt.
            HandleColliderModified((IComponentCollider)sender);
        }

        public override bool CanRegister(EntityBase Entity)
        {
            return base.CanRegister(Entity);
        }

        /// <summary>
        /// Builds primitives for every triple of a newly registered entity, then rebuilds the
        /// combined list so non-static primitives stay ahead of static ones.
        /// </summary>
        private void HandleColliderAdded(EntityBase Entity)
        {
            List<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> compCollections = RegisteredComponents.ComponentCollectionForEntity(Entity);
            for (Int32 i = 0; i < compCollections.Count; ++i)
            {
                TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection = compCollections[i];
                AddPrimsForCollection(curCollection);
            }
            nonStaticThenStatic.Clear();
            nonStaticThenStatic.AddRange(onlyNonStaticRegistered);
            nonStaticThenStatic.AddRange(onlyStaticRegistered);
        }

        /// <summary>
        /// Rebuilds the primitives of every triple on the collider's entity, not only the one
        /// collider. Remove unsubscribes the handler and Add subscribes it again, so each collider
        /// keeps a single handler.
        /// </summary>
        private void HandleColliderModified(IComponentCollider compCollider)
        {
            EntityBase Entity = compCollider.ParentEntity;
            List<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> compCollections = RegisteredComponents.ComponentCollectionForEntity(Entity);
            for (Int32 i = 0; i < compCollections.Count; ++i)
            {
                TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection = compCollections[i];
                RemovePrimsForCollection(curCollection);
                AddPrimsForCollection(curCollection);
            }
            nonStaticThenStatic.Clear();
            nonStaticThenStatic.AddRange(onlyNonStaticRegistered);
            nonStaticThenStatic.AddRange(onlyStaticRegistered);
        }

        /// <summary>
        /// Creates the primitives for one triple and records them in both maps, in the static or
        /// non-static list according to the collider data's IsStatic flag, and in the tree.
        /// </summary>
        private void AddPrimsForCollection(TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection)
        {
            CTransform transform = curCollection.ComponentA;
            CRigidBody rigidBody = curCollection.ComponentB;
            IComponentCollider compCollider = curCollection.ComponentC;
            IColliderData colData = compCollider.ColliderData;

            List<CollidingPrimitive> primsFromCollector = CalculatePrimsForCollider(transform, rigidBody, compCollider);

            // Any later change to this collider's data triggers a rebuild through
            // CompCollider_OnColliderModified.
            compCollider.OnColliderModified += CompCollider_OnColliderModified;

            // record entries based on resulting primitives and determine type

            for (Int32 j = 0; j < primsFromCollector.Count; ++j)
            {
                // Dictionary.Add throws on a key already present. The primitives here are newly
                // created, so each one is a new key.
                collidingPrimitiveToComponentCollectionMap.Add(primsFromCollector[j], curCollection);
            }

            List<CollidingPrimitive> gottenList;
            // A triple that already has a list keeps it, and the new primitives are appended to
            // it.
            if (!componentCollectionToCollidingPrimitivesMap.TryGetValue(curCollection, out gottenList))
            {
                gottenList = new List<CollidingPrimitive>();
                componentCollectionToCollidingPrimitivesMap.Add(curCollection, gottenList);
            }
            gottenList.AddRange(primsFromCollector);

            if (colData.IsStatic)
            {
                onlyStaticRegistered.AddRange(primsFromCollector);
            }
            else
            {
                onlyNonStaticRegistered.AddRange(primsFromCollector);
            }
            physicsTree.AddRange(gottenList);
            // New primitives have no valid id yet, so the next detection pass renumbers every
            // primitive.
            colliderIdsAreDirty = true;
        }

        /// <summary>
        /// Undoes AddPrimsForCollection for one triple: it unsubscribes the handler and drops each
        /// primitive from both lists, the primitive map and the tree. The indexer throws
        /// KeyNotFoundException if the triple was never added.
        /// </summary>
        private void RemovePrimsForCollection(TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection)
        {
            List<CollidingPrimitive> primsFromCollector = componentCollectionToCollidingPrimitivesMap[curCollection];

            IComponentCollider compCollider = curCollection.ComponentC;
            compCollider.OnColliderModified -= CompCollider_OnColliderModified;

            for (Int32 j = 0; j < primsFromCollector.Count; ++j)
            {
                CollidingPrimitive curPrim = primsFromCollector[j];

                // Removing from both lists avoids checking which list the primitive was placed in.
                onlyNonStaticRegistered.Remove(curPrim);
                onlyStaticRegistered.Remove(curPrim);
                collidingPrimitiveToComponentCollectionMap.Remove(curPrim);
                physicsTree.Remove(curPrim);
            }

            componentCollectionToCollidingPrimitivesMap.Remove(curCollection);
        }

        /// <summary>
        /// A tile map composite yields one line primitive per composite edge, and each edge copies
        /// the composite's static, trigger, restitution and friction values. A composite with no
        /// edges yields an empty list and adds nothing to the tree. Any other collider yields a
        /// single primitive with its own collider data. Position and world transform are taken from
        /// the transform as it is at this moment.
        /// </summary>
        private List<CollidingPrimitive> CalculatePrimsForCollider(CTransform transform, CRigidBody rigidBody, IComponentCollider compCollider)
        {
            CTileMapCompositeCollider asComposite = compCollider as CTileMapCompositeCollider;
            if(asComposite != null)
            {
                ColliderDataTileMapComposite compData = asComposite.CompositeColliderData;
                List<CollidingPrimitive> compositeReturn = new List<CollidingPrimitive>(compData.CompositeColliderEdges.Count);

                for(Int32 i = 0; i < compData.CompositeColliderEdges.Count; ++i)
                {
                    Line3D edge = compData.CompositeColliderEdges[i];
                    CollidingPrimitive createdEdge = new CollidingPrimitive(rigidBody, transform, compCollider, new ColliderDataLine3D(edge, compData.IsStatic, compData.IsTrigger,
                        compData.Restitution, compData.Friction), transform.Position, transform.WorldTransformation);
                    compositeReturn.Add(createdEdge);
                }

                return compositeReturn;
            }
            CollidingPrimitive curPrim = new CollidingPrimitive(rigidBody, transform, compCollider, compCollider.ColliderData, transform.Position, transform.WorldTransformation);
            return new List<CollidingPrimitive>() { curPrim };
        }

        public override void Service(EngineInstance Engine, GameTime time)
        {
            base.Service(Engine, time);

            // Per-frame state is reset; the per-pass debug lists are emptied, but their keys are
            // kept.
            allContacts.Clear();
            eventCache.Clear();
            DebugSATCollisionInfo.Clear();
            foreach (Int32 key in AllDebugCollisionContactsPerIteration.Keys)
            {
                AllDebugCollisionContactsPerIteration[key].Clear();
            }

            // Pass 0 detects contacts from the current transforms before any resolution.
            calculateContacts(onlyNonStaticRegistered, nonStaticThenStatic, 0, ref allContacts);

            // Detection and resolution alternate for at most 8 passes and stop early when a pass
            // finds no contacts. Overlaps still present after the last pass stay unresolved for
            // this frame.
            Int32 maxIterations = 8;
            Int32 curIteration = 0;
            Boolean showLimitWarning = false;

            while(allContacts.Count > 0 && curIteration < maxIterations)
            {
                // Deepest penetration first: penetrations 0.5, 2 and 1 are handled in the order 2,
                // 1, 0.5.
                allContacts.Sort((a, b) => {
                    return -1 * a.Penetration.CompareTo(b.Penetration);
                    });

                for (Int32 i = 0; i < allContacts.Count; ++i)
                {
                    CollisionContact contact = allContacts[i];
                    // A non-static primitive takes part in at most one non-trigger resolution per
                    // pass. The deepest contact wins, and shallower ones wait for redetection
                    // after the primitive has moved. Trigger contacts are not skipped. Static
                    // primitives are not recorded, so one static wall can resolve against several
                    // movers in the same pass.
                    if (contact.InvolvesTrigger || (!curIterationProcessedEntityCache.Contains(contact.PrimAId) && !curIterationProcessedEntityCache.Contains(contact.PrimBId)))
                    {
                        contact.CalculateInternals();

                        if (showLimitWarning)
                        {
                            this.Log.LogCritical("Ignoring collision of size {0} between {1} and {2}", new Object[]
                            {
                                contact.Penetration,
                                contact.PrimAId,
                                contact.PrimBId
                            });
                        }
                        else
                        {
                            // Resolution receives eventCache by reference; whatever it stores
                            // there is fired only after all passes.
                            contact.Resolve(ref eventCache);
                            if (!contact.InvolvesTrigger)
                            {
                                if (contact.PrimA.Collider.IsStatic == false)
                                {
                                    curIterationProcessedEntityCache.Add(contact.PrimAId);
                                }
                                if (contact.PrimB.Collider.IsStatic == false)
                                {
                                    curIterationProcessedEntityCache.Add(contact.PrimBId);
                                }
                            }
                        }
                    }
                }
                allContacts.Clear();
                ++curIteration;

                curIterationProcessedEntityCache.Clear();
                // Contacts are recalculated from the moved transforms with the next pass number,
                // so pass-0 debug data is not touched again.
                calculateContacts(onlyNonStaticRegistered, nonStaticThenStatic, curIteration, ref allContacts);
            }

            // Events fire after every pass has finished, so handlers run once positions are final
            // for this frame.
            foreach(IComponentCollider parent in eventCache.Keys)
            {
                foreach(EntityCollisionEventArgs args in eventCache[parent].Values)
                {
                    parent.FireEntityCollisionEvent(args);
                }
            }
        }

        /// <summary>
        /// Fills contacts with each new contact between a non-static primitive and its tree
        /// candidates. Static primitives are never queried themselves, so they are only found from
        /// the non-static side, and two static primitives are never tested against each other.
        /// </summary>
        private void calculateContacts(List<CollidingPrimitive> nonStatic, List<CollidingPrimitive> allRegisteredInOrder, Int32 currentIteration, ref List<CollisionContact> contacts)
        {
            if(currentIteration == 0)
            {
                AllDebugZeroIterationPossibleCollisions.Clear();
            }

            // Ids follow nonStaticThenStatic order. For example, with three non-static and two
            // static primitives the ids are 0, 1, 2 and then 3, 4.
            if (colliderIdsAreDirty)
            {
                this.Log.LogCritical("Collider Ids Dirty, recalculating");
                for (Int32 i = 0; i < nonStaticThenStatic.Count; ++i)
                {
                    nonStaticThenStatic[i].PrimId = (UInt32)i;
                }
                colliderIdsAreDirty = false;
            }

            // Throws when the combined list, the tree's wrapped content and a traversal count of
            // the tree disagree in size.
            if (nonStaticThenStatic.Count != physicsTree.WrappedContent.Keys.Count || physicsTree.WrappedContent.Keys.Count != physicsTree.AllContentsOfTracedTree())
            {
                throw new NotImplementedException("WHAT");
            }

            // Only non-static primitives are refreshed from their transforms and moved in the
            // tree. Static primitives keep the position they had when they were created.
            Int32 maxPosition = nonStatic.Count;
            for (Int32 i = 0; i < maxPosition; ++i)
            {
                CollidingPrimitive item = nonStatic[i];
                item.Position = item.Transform.Position;
                item.WorldTransform = item.Transform.WorldTransformation;
                item.UpdateBoundingBox();
                physicsTree.Move(item);
            }

            // Duplicate keys are tracked across all pairs in this call, not per pair.
            duplicateCollisionsCheck.Clear();

            for (Int32 i = 0; i < maxPosition; ++i)
            {
                CollidingPrimitive curPrim = nonStatic[i];
                treeCollisionCheckHolder.Clear();
                physicsTree.GetPossibleCollisions(curPrim, treeCollisionCheckHolder);

                if(EnableDebugCollisions && currentIteration == 0)
                {
                    for (Int32 j = 0; j < treeCollisionCheckHolder.Count; ++j)
                    {
                        AllDebugZeroIterationPossibleCollisions.Add(new Tuple<CollidingPrimitive, CollidingPrimitive>(curPrim, treeCollisionCheckHolder[j]));
                    }
                }

                Int32 possibleCount = treeCollisionCheckHolder.Count;
                for (Int32 j = 0; j < possibleCount; ++j)
                {
                    CollidingPrimitive comparer = treeCollisionCheckHolder[j];
                    // A primitive may appear among its own candidates, and pairing it with itself
                    // is skipped.
                    if (comparer.Equals(curPrim)) { continue; }
                    innerCalculationContacts.Clear();
                    innerCalculationsWithoutDupes.Clear();

                    detector.AllCollisionTypes(curPrim, comparer, ref innerCalculationContacts);

                    // Only the detector's latest SAT info after this pair is stored, and only in
                    // pass 0.
                    if(detector.HasDebugInfo && currentIteration == 0)
                    {
                        DebugSATCollisionInfo.Add(detector.DebugSATCollisionInfo);
                    }

                    for (Int32 k = 0; k < innerCalculationContacts.Count; ++k)
                    {
                        CollisionContact innerContact = innerCalculationContacts[k];
                        if (duplicateCollisionsCheck.Contains(innerContact.UniqueCollisionKey))
                        {
                            continue;
                        }

                        if (EnableDebugCollisions)
                        {
                            if (!AllDebugCollisionContactsPerIteration.ContainsKey(currentIteration))
                                AllDebugCollisionContactsPerIteration[currentIteration] = new List<CollisionContact>();

                            AllDebugCollisionContactsPerIteration[currentIteration].Add(innerContact);
                        }

                        innerCalculationsWithoutDupes.Add(innerContact);
                        duplicateCollisionsCheck.Add(innerContact.UniqueCollisionKey);
                    }
                    // Only contacts with unseen keys reach the output list.
                    contacts.AddRange(innerCalculationsWithoutDupes);
                }
            }
        }
    }
}
