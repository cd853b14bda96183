using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Engine.Serialization;
using CaldaTra.ExtensionMethods;

namespace CaldaTra.UI.UIRendering;

/// <summary>
/// A special positional scaling class used for UI contains low level positional scaling values in the range of 0.0 to 1.0.
/// These values map positions and scaling of source and target UI elements relative to themselves
/// </summary>
[ProtoContract]
public class SkinScalingValues : ISerializableAtom
{
    //We use protobuf to serialize skins, so we gotta include the "contract"
    public Vector2 PositionScaling { get; set; }
    public Vector2 DimensionScaling { get; set; }

    public SkinScalingValues()
    {
        PositionScaling = new Vector2();
        DimensionScaling = new Vector2();
    }

    public SkinScalingValues(float xScale,
                             float yScale,
                             float widthScale,
                             float heightScale)
    {
        PositionScaling = new Vector2(xScale, yScale);
        DimensionScaling = new Vector2(widthScale, heightScale);
    }

    public SkinScalingValues(Vector2 PositionScaling, Vector2 DimensionScaling)
    {
        this.PositionScaling = PositionScaling;
        this.DimensionScaling = DimensionScaling;
    }

    /// <summary>
    /// Atom order is PositionScaling then DimensionScaling, and ReconstructFromAtoms reads them
    /// back at +1 and +2.
    /// </summary>
    public void RetrieveSerializableAtoms(List<object> traceResult)
    {
        traceResult.Add(PositionScaling);
        traceResult.Add(DimensionScaling);
    }

    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        totalChildren = 2;
        PositionScaling = (Vector2)thisNode.ValueAtOffset(currentIndex + 1);
        DimensionScaling = (Vector2)thisNode.ValueAtOffset(currentIndex + 2);
    }
}
