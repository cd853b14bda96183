/*
 * Runs a 2D Aether rigid-body simulation for entities that carry a transform, a rigid body and a
 * collider, and turns its contacts into per-collider collision events. On registration each entity
 * gets one Aether body, and each of its colliders adds fixtures to it: polygon fixtures for
 * rectangles, or loop shapes chained from tile-map edges. Changes to a collider or to the
 * transform's local scale rebuild those fixtures through event handlers that are attached on add
 * and detached on removal. Each Service call copies entity state into the bodies, steps the world,
 * copies the results back, then gathers touching contacts into a per-frame cache and fires them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Physics;
using CaldaTra.Engine.Services;
using CaldaTra.Engine.Systems;
using CaldaTra.Structures;
using tainicom.Aether.Physics2D.Collision;
using tainicom.Aether.Physics2D.Collision.Shapes;
using tainicom.Aether.Physics2D.Common;
using tainicom.Aether.Physics2D.Dynamics;
using tainicom.Aether.Physics2D.Dynamics.Contacts;

namespace CaldaTra.Physics
{
    /// <summary>
    /// This class is a physics service that uses the tainicom.Aether.Physics2D
    /// physics library to simulate the physics of the collider and rigid body
    /// components in the caldatra
    /// </summary>
    public class AetherPhysicsService : EntityBaseService<TripleComponent<CTransform, CRigidBody, IComponentCollider>>
    {
        // cache objects to avoid allocating/de-allocating all of the time when generating
        // collisions
        private Dictionary<EntityBase, List<Body>> entityToBodyMap;
        /// <summary>
        /// Per-frame event store, keyed by the collider receiving the event and then by the
        /// collider it touched. Keeping one entry per pair means a pair produces at most one event
        /// each frame. It is cleared at the start of every Service call.
        /// </summary>
        private Dictionary<IComponentCollider, Dictionary<IComponentCollider, EntityCollisionEventArgs>> eventCache;
        /// <summary>
        /// Maps a collider type T to the AetherRaycastColliderFilterCallbackHandler&lt;T&gt; made
        /// for it. GetRaycastHandlerFromCache depends on each value matching its key's type when it
        /// casts the value back.
        /// </summary>
        private Dictionary<Type, Object> raycastHandlerCache;

        /// <summary>
        /// Gets the physics world used by this service
        /// </summary>
        public World PhysicsWorld { get; private set; }

        /// <summary>
        /// Constructor to generate an instance of this class
        /// </summary>
        /// <param name="PassPriority">The world pass priority of this service</param>
        /// <param name="systemProvider">Reference to a system provider</param>
        public AetherPhysicsService(int PassPriority, ISystemProvider systemProvider)
            : base("AetherPhysicsService", PassPriority, systemProvider)
        {
            // Gravity is zero, so bodies move only through the velocities, damping and forces
            // copied in from their rigid-body components.
            PhysicsWorld = new World(Vector2.Zero);
            entityToBodyMap = new();
            eventCache = new();
            raycastHandlerCache = new();
        }

        /// <inheritdoc/>
        public override void Register(EntityBase Entity)
        {
            // The base registration runs first so that RegisteredComponents already holds this
            // entity's component collections when HandleColliderAdded looks them up.
            base.Register(Entity);

            if(CanRegister(Entity))
            {
                HandleColliderAdded(Entity);
            }
        }

        /// <inheritdoc/>
        public override void Remove(EntityBase Entity)
        {
            if(CanRemove(Entity))
            {
                // Runs before base.Remove so the entity's component collections can still be
                // looked up while the event handlers are detached.
                HandleColliderRemoved(Entity);
                base.Remove(Entity);
            }
        }

        /// <summary>
        /// Queries a AABB for world fixtures that intersect and can be
        /// converted to the templated type
        /// </summary>
        /// <typeparam name="T">The type to convert the world fixtures to</typeparam>
        /// <exception cref="NotSupportedException">Always thrown, the query is not supported</exception>
        public bool QueryAABB<T>()
        {
            // The query box is fixed at corners (0,0) and (1,1) rather than taken from arguments,
            // and the gathered results are not returned because of the throw below.
            Vector2 lower = Vector2.Zero;
            Vector2 upper = Vector2.One;
            tainicom.Aether.Physics2D.Collision.AABB aabb = new tainicom.Aether.Physics2D.Collision.AABB(ref lower, ref upper);

            AetherPhysicsQueryCallbackHandler<T> callbackHandler = new AetherPhysicsQueryCallbackHandler<T>();

            PhysicsWorld.QueryAABB(callbackHandler.FilterCallback, ref aabb);
            List<T> casted_fixtures = callbackHandler.Results;


            throw new NotSupportedException("CAUSE GARVEDEX ZALDAVEX");
        }

        /// <summary>
        /// Performs a raycast on the world and returns all of the results
        /// that intersect from the given point to the second
        /// </summary>
        /// <typeparam name="T">The type of colliders to query for</typeparam>
        /// <param name="start">The start of the raycast</param>
        /// <param name="end">The end of the raycast</param>
        /// <returns>a list of raycast results for the query</returns>
        public List<RaycastCollisionResult<T>> Raycast<T>(Vector2 start, Vector2 end)
            where T : IComponentCollider
        {
            // create filter handler
            AetherRaycastColliderFilterCallbackHandler<T> raycastHandler = GetRaycastHandlerFromCache<T>();

            // perform raycast query through world
            return raycastHandler.Raycast(start, end, PhysicsWorld);
        }

        /// <summary>
        /// Creates one raycast handler per collider type on first use and returns the same instance
        /// on later calls with that type.
        /// </summary>
        private AetherRaycastColliderFilterCallbackHandler<T> GetRaycastHandlerFromCache<T>()
            where T : IComponentCollider
        {
            object cachedObject = null;
            
            // if no cached object, then allocate a new handler
            if(!raycastHandlerCache.TryGetValue(typeof(T), out cachedObject))
            {
                cachedObject = new AetherRaycastColliderFilterCallbackHandler<T>();
                raycastHandlerCache[typeof(T)] = cachedObject;
            }

            return ((AetherRaycastColliderFilterCallbackHandler<T>)cachedObject);
        }
        
        /// <summary>
        /// Undoes HandleColliderAdded: it removes every body mapped to the entity from the world,
        /// drops the map entry, and detaches the scale and collider-modified handlers. Indexing the
        /// map throws KeyNotFoundException if the entity was never given a body.
        /// </summary>
        private void HandleColliderRemoved(EntityBase Entity)
        {
            List<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> collection = RegisteredComponents.ComponentCollectionForEntity(Entity);

            List<Body> bodiesList = entityToBodyMap[Entity];
            foreach(Body body in bodiesList)
            {
                PhysicsWorld.Remove(body);
            }

            entityToBodyMap.Remove(Entity);

            Entity.GetComponent<CTransform>().Ref.localScaleProperty.PropertyChanged -= LocalScaleProperty_PropertyChanged;

            for(int i = 0; i < collection.Count; i++)
            {
                TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection = collection[i];
                curCollection.ComponentC.OnColliderModified -= CompCollider_OnColliderModified;
            }
        }

        /// <summary>
        /// Adds fixtures for each transform, rigid body and collider grouping registered for the
        /// entity. All groupings share the entity's single body.
        /// </summary>
        private void HandleColliderAdded(EntityBase Entity)
        {
            List<TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection> collection = RegisteredComponents.ComponentCollectionForEntity(Entity);

            for(int i = 0; i < collection.Count; i++)
            {
                TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection = collection[i];
                AddPrimsForCollection(Entity, curCollection);
            }
        }

        /// <summary>
        /// Finds or creates the entity's one body and then attaches this collider's fixtures to it.
        /// A new body is created only when the map has no list, a null list or an empty list for
        /// the entity. Otherwise the first existing body is reused and checked for consistency.
        /// </summary>
        private void AddPrimsForCollection(EntityBase owningEntity, TripleComponent<CTransform, CRigidBody, IComponentCollider>.ComponentCollection curCollection)
        {
            CTransform curTransform = curCollection.ComponentA;
            CRigidBody curRigid = curCollection.ComponentB;
            IComponentCollider compCollider = curCollection.ComponentC;
            IColliderData colData = compCollider.ColliderData;
            // Subscribing here lets later collider edits reach HandleColliderModified, which
            // rebuilds only the fixtures tagged with this collider.
            compCollider.OnColliderModified += CompCollider_OnColliderModified;

            List<Body> curBody;
            bool canAdd = false;
            Body bodyAdded = null;
            if (!entityToBodyMap.TryGetValue(owningEntity, out curBody)) { curBody = new List<Body>(); canAdd = true; entityToBodyMap.Add(owningEntity, curBody); }
            else if (curBody == null) { curBody = new List<Body>(); entityToBodyMap[owningEntity] = curBody; canAdd = true; }
            else if (curBody.Count == 0) { canAdd = true; }
            else
            {
                // Only one body per entity is expected. Any extra bodies are reported in a
                // critical log and ignored here.
                bodyAdded = curBody[0];
                if (curBody.Count > 1) { Log.LogCritical($"GARVEDEX YOU FRACKING MORON HOW THE HELL DO YOU HAVE {curBody.Count} BODIES FOR THIS FRIGGING ENTITY WITH ID {owningEntity.SerializedAssetId}"); }
            }

            // sanity checker
            if (!canAdd)
            {
                // A reused body keeps the type it was created with. If this collider disagrees
                // with that type, a critical message is logged and the body is not changed.
                if (colData.IsStatic && bodyAdded.BodyType != BodyType.Static) { Log.LogCritical($"GARVEDEX YOU IDIOT THE COLLIDER SAYS STATIC BUT THERES AN EXISTING BODY WHERE TYPE IS {bodyAdded.BodyType}"); }
                if (!colData.IsStatic && bodyAdded.BodyType != BodyType.Dynamic) { Log.LogCritical($"GARVEDEX YOU IDIOT THE COLLIDER SAYS NOT STATIC BUT THERES AN EXISTING BODY WHERE TYPE IS {bodyAdded.BodyType}"); }
            }
            if (canAdd)
            {
                // The body starts at the transform's X and Y with rotation 0. Rotation, velocity
                // and position are overwritten from the components before each step in Service.
                bodyAdded = PhysicsWorld.CreateBody(new Vector2(curTransform.Position.X, curTransform.Position.Y), 0, colData.IsStatic ? BodyType.Static : BodyType.Dynamic);
                // The owning entity is stored in the body's Tag. Service and BodyAdded_OnCollision
                // cast Tag back to EntityBase, so the Tag must stay an entity.
                bodyAdded.Tag = curCollection.ComponentA.EntityHandle.Ref;
                bodyAdded.FixedRotation = curCollection.ComponentB.FixedRotation;
                bodyAdded.OnCollision += BodyAdded_OnCollision;
                curBody.Add(bodyAdded);
            }
            curRigid.IsAwake = true;

            // add fixtures onto this body
            AddFixturesToBodyForSingleCollider(owningEntity, curTransform, curRigid, compCollider, bodyAdded);
        }

        /// <summary>
        /// Tile-map colliders become closed loop shapes chained from their edges, and rectangle
        /// colliders become one polygon fixture each. Any other collider type raises
        /// NotSupportedException. Each fixture's Tag holds its collider, and that tag is how
        /// fixtures are found again on modification, scale change and contact reporting.
        /// </summary>
        private void AddFixturesToBodyForSingleCollider(EntityBase owningEntity, CTransform curTransform, CRigidBody curRigid, IComponentCollider compCollider, Body bodyAdded)
        {
            List<CollidingPrimitive> collisionPrims = CalculatePrimsForCollider(curTransform, curRigid, compCollider);

            if (compCollider is CTileMapCompositeCollider)
            {
                // try to stringify the vertices
                // convert to 3d lines
                List<List<Line3D>> lineCollection = new List<List<Line3D>>();
                // lineCollection holds the finished chains, curLinesConnected holds the chain
                // being built, and structEdges holds the edges not yet placed.
                List<Line3D> curLinesConnected = new List<Line3D>();
                List<Line3D> structEdges = new List<Line3D>();

                foreach (CollidingPrimitive collPrim in collisionPrims)
                {
                    if (collPrim.ComponentCollider is CTileMapCompositeCollider)
                    {
                        ColliderDataLine3D currentCollider = collPrim.Collider as ColliderDataLine3D;
                        structEdges.Add(currentCollider.CollisionLine);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }

                // A tile map with no edges adds nothing to the body.
                if (structEdges.Count == 0)
                {
                    return;
                }
                // Edges are consumed from the end of the list. A chain grows by finding an edge
                // whose Start exactly equals the last added edge's End, using Equals rather than a
                // distance tolerance.
                Line3D lastAdded = structEdges[structEdges.Count - 1];
                curLinesConnected.Add(lastAdded);
                structEdges.RemoveAt(structEdges.Count - 1);
                List<Line3D> matchingLines = new List<Line3D>();
                while (structEdges.Count > 0)
                {
                    // matching lines
                    foreach (Line3D line in structEdges)
                    {
                        if (lastAdded.End.Equals(line.Start))
                        {
                            matchingLines.Add(line);
                        }
                    }

                    // A dead end closes the current chain and starts a new one from the last
                    // remaining edge. For example, two separate squares end up as two chains.
                    if (matchingLines.Count == 0)
                    {
                        lineCollection.Add(curLinesConnected);
                        curLinesConnected = new List<Line3D>();
                        lastAdded = structEdges[structEdges.Count - 1];
                        structEdges.RemoveAt(structEdges.Count - 1);
                        curLinesConnected.Add(lastAdded);
                    }
                    else if (matchingLines.Count == 1)
                    {
                        // With exactly one continuation the chain simply extends. For a square
                        // with edges A (0,0 to 1,0), B, C and D (0,1 to 0,0), starting from D
                        // finds A, then B, then C.
                        lastAdded = matchingLines[0];
                        curLinesConnected.Add(lastAdded);
                        structEdges.Remove(lastAdded);
                    }
                    else if (matchingLines.Count == 2)
                    {
                        // When two edges continue the chain, the first one in list order is taken
                        // and the other stays for a later chain.
                        Vector2 lastAddedVector = new Vector2(lastAdded.EX - lastAdded.SX, lastAdded.EY - lastAdded.SY);
                        Line3D matchA = matchingLines[0];
                        Line3D matchB = matchingLines[1];
                        Vector2 simMatchA = new Vector2(matchA.EX - matchA.SX, matchA.EY - matchA.SY);
                        Vector2 simMatchB = new Vector2(matchB.EX - matchB.SX, matchB.EY - matchB.SY);
                        lastAdded = matchingLines[0];
                        curLinesConnected.Add(lastAdded);
                        structEdges.Remove(lastAdded);
                    }
                    else
                    {
                        throw new NotSupportedException("How did this even happen multiple continuation matches");
                    }
                    matchingLines.Clear();
                }
                // The chain still open when the edges run out is kept as the final structure.
                lineCollection.Add(curLinesConnected);

                Vertices fixedVertices = new Vertices();
                foreach (List<Line3D> structure in lineCollection)
                {
                    // build structure
                    foreach (Line3D l in structure)
                    {
                        // Only the start point of each line is used, which is enough for a closed
                        // chain because each end equals the next start. Z is dropped. The square
                        // chain D, A, B, C gives (0,1), (0,0), (1,0), (1,1).
                        fixedVertices.Add(new Vector2(l.SX, l.SY));
                    }
                    // A chain of fewer than three edges cannot form a loop and adds no fixture.
                    // The vertex list is reused for every chain and cleared afterwards.
                    if (fixedVertices.Count >= 3)
                    {
                        Fixture chainShape = bodyAdded.CreateLoopShape(fixedVertices);
                        chainShape.Friction = compCollider.Friction;
                        chainShape.Restitution = compCollider.Restitution;
                        chainShape.Tag = compCollider;
                        chainShape.OnCollision += OnFixtureCollisionEventHandler;
                    }
                    fixedVertices.Clear();
                }
            }
            else
            {
                foreach (CollidingPrimitive prim in collisionPrims)
                {
                    if (prim.ComponentCollider is CRectangleCollider)
                    {
                        // Removing the handler before adding it keeps exactly one subscription,
                        // because this method runs again on every collider modification for the
                        // same transform.
                        curTransform.localScaleProperty.PropertyChanged -= LocalScaleProperty_PropertyChanged;
                        curTransform.localScaleProperty.PropertyChanged += LocalScaleProperty_PropertyChanged;
                        CRectangleCollider currentCollider = prim.ComponentCollider as CRectangleCollider;
                        Vector2 topLeft = currentCollider.TopLeft;
                        Vector2 bottomRight = currentCollider.BottomRight;
                        // The collider's corners are in local space and are scaled by the
                        // transform's local scale. For example, TopLeft (-1,1) and BottomRight
                        // (1,-1) at scale 2 become (-2,2) and (2,-2).
                        Matrix scaleMatrix = Matrix.CreateScale(new Vector3(curTransform.LocalScale.X, curTransform.LocalScale.Y, curTransform.LocalScale.Z));
                        topLeft = Vector2.Transform(topLeft, scaleMatrix);
                        bottomRight = Vector2.Transform(bottomRight, scaleMatrix);

                        // The box shrinks by 0.01 on every side, which assumes the top Y is
                        // greater than the bottom Y. The example becomes (-1.99,1.99) and
                        // (1.99,-1.99).
                        topLeft.X += .01f;
                        topLeft.Y -= .01f;
                        bottomRight.X -= .01f;
                        bottomRight.Y += .01f;

                        // create fixture definition
                        Vertices boundaryPoints = new Vertices(4);
                        // The four corners go in order top-left, top-right, bottom-right,
                        // bottom-left.
                        boundaryPoints.Add(new Vector2(topLeft.X, topLeft.Y));
                        boundaryPoints.Add(new Vector2(bottomRight.X, topLeft.Y));
                        boundaryPoints.Add(new Vector2(bottomRight.X, bottomRight.Y));
                        boundaryPoints.Add(new Vector2(topLeft.X, bottomRight.Y));

                        float fixtureDensity = 1.0f;
                        // When the rigid body has finite mass, density is mass divided by box
                        // area, so this fixture gives the body its configured mass. For example, a
                        // mass of 10 over 3.98 × 3.98 = 15.84 gives a density of about 0.631.
                        // Infinite-mass bodies keep a density of 1.
                        if (curRigid.InverseMass != 0)
                        {
                            float xSide = Math.Abs(topLeft.X - bottomRight.X);
                            float ySide = Math.Abs(topLeft.Y - bottomRight.Y);
                            float area = xSide * ySide;
                            float rigidbodyMass = curRigid.Mass;
                            fixtureDensity = rigidbodyMass / area;
                        }

                        // create fixture
                        Fixture createdFixture = new Fixture(new PolygonShape(boundaryPoints, fixtureDensity));
                        createdFixture.Restitution = currentCollider.Restitution;
                        createdFixture.Friction = currentCollider.Friction;
                        // Trigger colliders become sensors, which still report contacts but get no
                        // collision response.
                        createdFixture.IsSensor = currentCollider.IsTrigger;
                        createdFixture.Tag = prim.ComponentCollider;
                        createdFixture.OnCollision += OnFixtureCollisionEventHandler;
                        bodyAdded.Add(createdFixture);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
            }
        }

        /// <summary>
        /// Handler for a collider's OnColliderModified event. The sender is expected to be the
        /// collider itself.
        /// </summary>
        private void CompCollider_OnColliderModified(Object sender, EventArgs e)
        {
            IComponentCollider compCollider = (sender as IComponentCollider);
            HandleColliderModified(compCollider);
        }

        /// <summary>
        /// Rebuilds the fixtures of one collider. It removes every fixture tagged with that
        /// collider from the entity's bodies and then recreates them from the collider's current
        /// data and the transform's scale. Fixtures of the entity's other colliders stay as they
        /// are.
        /// </summary>
        private void HandleColliderModified(IComponentCollider compCollider)
        {
            EntityBase Entity = (compCollider as IComponentCollider).ParentEntity;
            CTransform curTransform = Entity.GetComponent<CTransform>().Ref;
            CRigidBody curRigid = Entity.GetComponent<CRigidBody>().Ref;

            if (!entityToBodyMap.ContainsKey(Entity))
            {
                // An entity with no body is reported to the analytics crash log and skipped
                // instead of throwing.
                systemProvider.GetSystem<IAnalyticsSystem>().CrashLog("Failed to handle collider because entity wasn't in entity map");
                return;
            }

            List<Body> bodiesList = entityToBodyMap[Entity];
            for (int i = 0; i < bodiesList.Count; i++)
            {
                    Body curBody = bodiesList[i];
                    List<Fixture> curFlist = curBody.FixtureList;
                    // NOTE: it can't use for each here because of the fact it 
                    // can't guarantee the state of the enumerator after removal
                    // in the for loop below
                    List<Fixture> fixturesToRemove = new List<Fixture>();

                    for (int j = 0; j < curFlist.Count; j++)
                    {
                        Fixture curFixture = curFlist[j];
                        if (curFixture.Tag == compCollider)
                        {
                            fixturesToRemove.Add(curFixture);
                        }
                    }

                    foreach (Fixture fix in fixturesToRemove)
                    {
                        curBody.Remove(fix);
                    }

                    AddFixturesToBodyForSingleCollider(Entity, curTransform, curRigid, compCollider, curBody);
            }
        }

        /// <summary>
        /// Handler for changes to a transform's local scale. It rebuilds every rectangle fixture on
        /// the entity's bodies at the new scale, using the same corner, shrink and density rules as
        /// AddFixturesToBodyForSingleCollider. Any fixture whose tag is not a rectangle collider
        /// raises NotSupportedException.
        /// </summary>
        private void LocalScaleProperty_PropertyChanged(object sender, Engine.Properties.PropertyChangedEventArgs<Vector3> e)
        {
            // The transform is taken from the changed property's owner rather than from the
            // sender.
            CTransform curTransform = (CTransform)e.PropertyChanged.Owner;
            EntityBase Entity = curTransform.EntityHandle.Ref;
            CRigidBody curRigid = Entity.GetComponent<CRigidBody>().Ref;
            List<Body> bodyList = entityToBodyMap[Entity];
            List<Fixture> toRemove = new List<Fixture>();
            List<Fixture> toAdd = new List<Fixture>();
            foreach (Body body in bodyList)
            {
                foreach (Fixture fix in body.FixtureList)
                {
                    IComponentCollider compCollider = fix.Tag as IComponentCollider;
                    if(compCollider is CRectangleCollider)
                    {
                        // it only works with rectangle colliders now
                        CRectangleCollider currentCollider = (CRectangleCollider)compCollider;
                        Vector2 topLeft = currentCollider.TopLeft;
                        Vector2 bottomRight = currentCollider.BottomRight;
                        Matrix scaleMatrix = Matrix.CreateScale(new Vector3(curTransform.LocalScale.X, curTransform.LocalScale.Y, curTransform.LocalScale.Z));
                        topLeft = Vector2.Transform(topLeft, scaleMatrix);
                        bottomRight = Vector2.Transform(bottomRight, scaleMatrix);

                        topLeft.X += .01f;
                        topLeft.Y -= .01f;
                        bottomRight.X -= .01f;
                        bottomRight.Y += .01f;

                        // create fixture definition
                        Vertices boundaryPoints = new Vertices(4);
                        boundaryPoints.Add(new Vector2(topLeft.X, topLeft.Y));
                        boundaryPoints.Add(new Vector2(bottomRight.X, topLeft.Y));
                        boundaryPoints.Add(new Vector2(bottomRight.X, bottomRight.Y));
                        boundaryPoints.Add(new Vector2(topLeft.X, bottomRight.Y));

                        float fixtureDensity = 1.0f;
                        if(curRigid.InverseMass != 0)
                        {
                            float xSide = Math.Abs(topLeft.X - bottomRight.X);
                            float ySide = Math.Abs(topLeft.Y - bottomRight.Y);
                            float area = xSide * ySide;
                            float rigidbodyMass = curRigid.Mass;
                            fixtureDensity = rigidbodyMass / area;
                        }

                        // create fixture
                        PolygonShape polygonShape = fix.Shape as PolygonShape;
                        polygonShape.Vertices = boundaryPoints;
                        // The old fixture's collision handler is detached before it is replaced,
                        // so the removed fixture can no longer raise this service's handler.
                        fix.OnCollision -= OnFixtureCollisionEventHandler;
                        Fixture createdFixture = new Fixture(new PolygonShape(boundaryPoints, fixtureDensity));
                        createdFixture.Restitution = currentCollider.Restitution;
                        createdFixture.Friction = currentCollider.Friction;
                        createdFixture.IsSensor = currentCollider.IsTrigger;
                        createdFixture.Tag = compCollider;
                        createdFixture.OnCollision += OnFixtureCollisionEventHandler;
                        toRemove.Add(fix);
                        toAdd.Add(createdFixture);
                    }
                    else
                    {
                        throw new NotSupportedException();
                    }
                }
                // Removal and addition wait until the loop over FixtureList has finished, because
                // changing a body's fixtures while enumerating that list would break the
                // enumeration.
                foreach (Fixture fix in toRemove)
                {
                    body.Remove(fix);
                }
                foreach (Fixture fix in toAdd)
                {
                    body.Add(fix);
                }
                toRemove.Clear();
                toAdd.Clear();

            }
        }

        /// <summary>
        /// Per-body collision callback. Returning true lets Aether keep the contact, and collision
        /// events are built later from the world's contact list in Service.
        /// </summary>
        private bool BodyAdded_OnCollision(Fixture sender, Fixture other, Contact contact)
        {
            Body thisBodyThing = sender.Body;
            Body otherBodyThing = other.Body;
            EntityBase thisEntity = (EntityBase)thisBodyThing.Tag;
            EntityBase otherEntity = (EntityBase)otherBodyThing.Tag;

            return true;
        }

        /// <summary>
        /// A tile-map collider yields one primitive per composite edge, each wrapping its line
        /// together with the composite's static, trigger, restitution and friction values. Any
        /// other collider yields a single primitive built from its own ColliderData. Both kinds
        /// record the transform's current position and world matrix.
        /// </summary>
        private List<CollidingPrimitive> CalculatePrimsForCollider(CTransform transform, CRigidBody rigidBody, IComponentCollider compCollider)
        {
            CTileMapCompositeCollider mapComp = compCollider as CTileMapCompositeCollider;
            if (mapComp != null)
            {
                // iterate of composite data
                ColliderDataTileMapComposite compData = mapComp.CompositeColliderData;
                List<CollidingPrimitive> collPrims = new List<CollidingPrimitive>(compData.CompositeColliderEdges.Count);
                for (int i = 0; i < compData.CompositeColliderEdges.Count; i++)
                {
                    Line3D line = compData.CompositeColliderEdges[i];
                    CollidingPrimitive curCollPrim = new CollidingPrimitive(rigidBody, transform, compCollider, new ColliderDataLine3D(line, compData.IsStatic, compData.IsTrigger, compData.Restitution, compData.Friction), transform.Position, transform.WorldTransformation);
                    collPrims.Add(curCollPrim);
                }
                return collPrims;
            }

            CollidingPrimitive primitiveCollider = new CollidingPrimitive(rigidBody, transform, compCollider, compCollider.ColliderData, transform.Position, transform.WorldTransformation);
            return new List<CollidingPrimitive>() { primitiveCollider };
        }

        /// <inheritdoc/>
        public override void Service(EngineInstance Engine, GameTime time)
        {
            // The order matters. Components are pushed into bodies, the world is stepped, results
            // are pulled back, and only then are contacts collected and events fired, so handlers
            // see post-step state.
            base.Service(Engine, time);

            // Clearing first means events reflect only the contacts that are touching after this
            // frame's step.
            eventCache.Clear();

            // push kinematic data onto physics world
            foreach (Body body in PhysicsWorld.BodyList)
            {
                // Static bodies are skipped in both copy passes, so moving a static entity's
                // transform after registration does not move its body.
                if(body.BodyType != BodyType.Static)
                {
                    SetBodyToEntity(body.Tag as EntityBase, body);
                }
            }

            // step the world for physics
            PhysicsWorld.Step((float)time.ElapsedGameTime.TotalSeconds);

            // ship data back to game objects
            foreach (Body body in PhysicsWorld.BodyList)
            {
                if(body.BodyType != BodyType.Static)
                {
                    SetEntityToBody(body.Tag as EntityBase, body);
                }
            }

            /* EVENTS AHOY */
            // find all fixtures that intersect with others and fire the fixture overlap
            // event for them
            HandleFireRepeatingCollisionEvents();

            // spawn forward events for all triggers from this frame
            FireEvents();
        }

        /// <summary>
        /// Copies a component's state into its body before the step. The entity's transform and
        /// rigid body are authoritative: the body's position, velocity, rotation and damping are
        /// overwritten every frame.
        /// </summary>
        private void SetBodyToEntity(EntityBase entity, Body body)
        {
            CTransform transform = entity.GetComponent<CTransform>().Ref;
            CRigidBody rigidBody = entity.GetComponent<CRigidBody>().Ref;

            // we assume that the position was for the center of the eventual bounding box
            // because of the way we calculate primitives
            body.Position = new Vector2(transform.Position.X, transform.Position.Y);
            body.LinearVelocity = new Vector2(rigidBody.Velocity.X, rigidBody.Velocity.Y);

            Quaternion q = transform.Rotation;
            // These are the terms for the rotation about the Z axis: atan2(2(wz + xy), 1 − 2(y² +
            // z²)). A quarter turn about Z has w = z ≈ 0.707, giving atan2(1, 0) = π/2.
            double yaw = 2f * (q.W * q.Z + q.X * q.Y);
            double pitch = 1f - 2f * (q.Y * q.Y + q.Z * q.Z);
            float angle = (float)Math.Atan2(yaw, pitch);
            if (body.Mass != rigidBody.Mass)
            {
                float invMass = rigidBody.InverseMass;
            }
            bool isAwakeTransform = rigidBody.IsAwake;
            bool isBodyAwake = body.Awake;
            body.Rotation = (float)angle;
            body.LinearDamping = rigidBody.DragCoefficient;
            // Accumulated force is applied once and then zeroed, so a force added for one frame is
            // not applied again on the next.
            if (rigidBody.AccumulatedForce != Vector3.Zero)
            {
                body.ApplyForce(new Vector2(rigidBody.AccumulatedForce.X, rigidBody.AccumulatedForce.Y));
                rigidBody.AccumulatedForce = Vector3.Zero;
            }
        }

        /// <summary>
        /// Writes the stepped body state back to the components. Z of position and velocity is
        /// preserved because the simulation is 2D.
        /// </summary>
        private void SetEntityToBody(EntityBase entity, Body body)
        {
            CTransform transform = entity.GetComponent<CTransform>().Ref;
            CRigidBody rigidBody = entity.GetComponent<CRigidBody>().Ref;

            transform.Position = new Vector3(body.Position.X, body.Position.Y, transform.Position.Z);
            rigidBody.Velocity = new Vector3(body.LinearVelocity.X, body.LinearVelocity.Y, rigidBody.Velocity.Z);
            // Vector3.Forward is (0,0,−1), so rotating by −angle about it equals rotating by
            // +angle about +Z. This matches the angle extraction in SetBodyToEntity.
            transform.Rotation = Quaternion.CreateFromAxisAngle(Vector3.Forward, -body.Rotation);
            rigidBody.IsAwake = body.Awake;
        }

        private void HandleFireRepeatingCollisionEvents()
        {
            // The world's contact list is circular with the list head as a sentinel. Iteration
            // starts at the head's Next and stops on returning to the head.
            for (Contact contact = ((Contact)PhysicsWorld.ContactList).Next; contact != PhysicsWorld.ContactList; contact = contact.Next)
            {
                if (contact.IsTouching)
                {
                    // collisions need two bodies
                    Fixture fixtureA = contact.FixtureA;
                    Fixture fixtureB = contact.FixtureB;

                    // Each touching contact is registered from both sides, so each of the two
                    // colliders receives an event naming the other.
                    RegisterPhysicsCollisionCall(fixtureA, fixtureB, contact);
                    RegisterPhysicsCollisionCall(fixtureB, fixtureA, contact);
                }
            }
        }

        /// <summary>
        /// Records one event for sender's collider about other's collider. The event carries
        /// other's entity and contact data with a normal that points the same way whichever fixture
        /// sent it. Only the first registration for a given pair in a frame is kept.
        /// </summary>
        private void RegisterPhysicsCollisionCall(Fixture sender, Fixture other, Contact contact)
        {
            if (!contact.IsTouching)
                return;

            IComponentCollider compColliderA = sender.Tag as IComponentCollider;
            IComponentCollider compColliderB = other.Tag as IComponentCollider;

            // world contact normal
            Vector2 contactNormal;

            // world space contact
            FixedArray2<Vector2> resultA;

            // Only the first manifold point is used as the contact point.
            contact.GetWorldManifold(out contactNormal, out resultA);

            // contact normal faces outwards for first collider in contact, we want it to face the other
            // way generally for calculations, since A is the owner and B is the hitter
            contactNormal = -contactNormal;
            // Combined with the negation above, the normal is the negated manifold normal when the
            // sender is FixtureA and the manifold normal unchanged when the sender is FixtureB, so
            // the two sides receive opposite normals.
            if (contact.FixtureA != sender)
            {
                // the resulting collision normal is always in perspective to fixture B, so flip it if we have the reverse
                contactNormal = -contactNormal;
            }

            // create collision events
            Dictionary<IComponentCollider, EntityCollisionEventArgs> cachedEventB;
            if (!eventCache.TryGetValue(compColliderA, out cachedEventB))
            {
                cachedEventB = new Dictionary<IComponentCollider, EntityCollisionEventArgs>();
                eventCache.Add(compColliderA, cachedEventB);
            }

            // add event for B on A
            if (!cachedEventB.ContainsKey(compColliderB))
            {
                CollisionContact contactData = new CollisionContact();
                contactData.ContactNormal = new Vector3(contactNormal.X, contactNormal.Y, 0.0f);
                contactData.ContactPoint = new Vector3(resultA[0].X, resultA[0].Y, 0.0f);
                contactData.Penetration = 0.0f;
                // Both primitives are rebuilt from each collider's own data and its entity's
                // current transform. For tile maps this is the whole composite, not the single
                // edge that touched.
                contactData.PrimA = new CollidingPrimitive(compColliderA.ParentEntity.GetComponent<CRigidBody>().Ref, compColliderA.ParentEntity.GetComponent<CTransform>().Ref, compColliderA, compColliderA.ColliderData, compColliderA.ParentEntity.GetComponent<CTransform>().Ref.Position, compColliderA.ParentEntity.GetComponent<CTransform>().Ref.WorldTransformation);
                contactData.PrimB = new CollidingPrimitive(compColliderB.ParentEntity.GetComponent<CRigidBody>().Ref, compColliderB.ParentEntity.GetComponent<CTransform>().Ref, compColliderB, compColliderB.ColliderData, compColliderB.ParentEntity.GetComponent<CTransform>().Ref.Position, compColliderB.ParentEntity.GetComponent<CTransform>().Ref.WorldTransformation);
                // we don't calculate these atm
                contactData.Friction = 0.0f;
                contactData.Restitution = 0.0f;

                cachedEventB.Add(compColliderB, new EntityCollisionEventArgs(compColliderB.ParentEntity, contactData));
            }
        }

        /// <summary>
        /// Fixture-level collision callback. It returns true so Aether keeps the contact, and event
        /// data comes from the contact list after the step.
        /// </summary>
        private bool OnFixtureCollisionEventHandler(Fixture sender, Fixture other, Contact contact)
        {
            IComponentCollider colliderSelf = sender.Tag as IComponentCollider;
            IComponentCollider colliderOther = other.Tag as IComponentCollider;

            return true;
        }

        /// <summary>
        /// Fires each cached event on the collider it was recorded for, once per other collider
        /// touched. Dictionary enumeration order does not define the order in which the events
        /// fire.
        /// </summary>
        private void FireEvents()
        {
            foreach (var kvp in eventCache)
            {
                IComponentCollider selfKey = kvp.Key;
                foreach (var key in kvp.Value)
                {
                    IComponentCollider otherKey = key.Key;
                    selfKey.FireEntityCollisionEvent(key.Value);
                }
            }
        }
    }
}
