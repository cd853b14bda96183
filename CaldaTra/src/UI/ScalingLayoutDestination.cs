/*
 * Pairs skin scaling values with a destination vector, serialized as two atoms in a fixed order:
 * RetrieveSerializableAtoms appends ScalingValues then Destination, and ReconstructFromAtoms reads
 * them back from the two nodes after its own.
 */
using CaldaTra.Engine.Serialization;
using CaldaTra.UI.UIRendering;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using CaldaTra.ExtensionMethods;
using ProtoBuf;

namespace CaldaTra.UI
{
    [ProtoContract]
    public class ScalingLayoutDestination : ISerializableAtom
    {
        public SkinScalingValues ScalingValues { get; set; }
        public Vector4 Destination { get; set; }

        public ScalingLayoutDestination()
        {
            ScalingValues = new SkinScalingValues(0f, 0f, 1f, 1f);
            Destination = Vector4.Zero;
        }

        public ScalingLayoutDestination(SkinScalingValues scalingValues, Vector4 destination)
        {
            ScalingValues = scalingValues;
            Destination = destination;
        }

        /// <summary>
        /// Multiplies component-wise, X and Y by the parent position change and Z and W by the
        /// parent size change; Destination (0.5, 1, 2, 0) with position delta (10, 20) and size
        /// delta (30, 40) gives (5, 20, 60, 0).
        /// </summary>
        public Vector4 MeasureDestination(Vector2 deltaParentPosition, Vector2 deltaParentSize)
        {
            return new Vector4(
                Destination.X * deltaParentPosition.X,
                Destination.Y * deltaParentPosition.Y,
                Destination.Z * deltaParentSize.X,
                Destination.W * deltaParentSize.Y);
        }

        public void RetrieveSerializableAtoms(List<object> traceResult)
        {
            traceResult.Add(ScalingValues);
            traceResult.Add(Destination);
        }

        /// <summary>
        /// currentIndex is left unchanged; the two atoms read are reported through totalChildren.
        /// </summary>
        public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
        {
            totalChildren = 2; //i.e. this generation.
            ScalingValues = (SkinScalingValues)thisNode.ValueAtOffset(currentIndex + 1);
            Destination = (Vector4)thisNode.ValueAtOffset(currentIndex + 2);
        }
    }
}
