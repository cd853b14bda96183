/*
 * Describes a collider built from a list of 3D line edges, together with the static, trigger,
 * restitution and friction settings.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProtoBuf;
using QuadTrees;
using CaldaTra.Structures;

namespace CaldaTra.Engine.Physics
{
    [ProtoContract]
    public class ColliderDataTileMapComposite : IColliderData
    {
        [ProtoMember(1)]
        public bool IsStatic { get; set; }

        [ProtoMember(2)]
        public bool IsTrigger { get; set; }

        [ProtoMember(3)]
        public List<Line3D> CompositeColliderEdges { get; set; }

        [ProtoMember(4)]
        public float Restitution { get; set; }

        [ProtoMember(5)]
        public float Friction { get; set; }

        public ColliderType ColliderType
        {
            get { return ColliderType.Composite; }
        }

        /// <summary>
        /// Unlike the other shapes, this box is not derived from the data. It is a plain settable
        /// value and is not serialized, so whoever builds or loads the collider must set it to
        /// cover the edges.
        /// </summary>
        public QuadTrees.RectangleF FlatBoundingBox { get; set; }

        public ColliderDataTileMapComposite()
        {
            this.CompositeColliderEdges = new List<Line3D>();
        }

        public ColliderDataTileMapComposite(List<Line3D> compositeColliderEdges, bool isStatic, bool isTrigger, float restitution, float friction)
        {
            this.IsStatic = isStatic;
            this.IsTrigger = isTrigger;
            // Keeps the caller's list object instead of copying it, so later changes to that list
            // show up here.
            this.CompositeColliderEdges = compositeColliderEdges;

            this.Restitution = restitution;
            this.Friction = friction;
        }
    }
}
