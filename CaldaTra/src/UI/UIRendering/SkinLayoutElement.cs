/*
 * Describes a UI skin as a tree of layout elements, each with an authored rectangle and an
 * optional texture region, and turns it into texture quads sized to a target rectangle.
 * CalculateRenderPoints walks the tree depth first, shifting and stretching each child by the
 * difference between the target size and the authored size, weighted by that child's scaling
 * values. The static builders create a nine-slice layout: eight border pieces around a stretching
 * center, all cut from one texture. The remaining methods feed the engine's atom serialization,
 * unload grouping and handle collection by walking the same child list.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using ProtoBuf;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;
using CaldaTra.ExtensionMethods;
using CaldaTra.Graphics;
using CaldaTra.UI.TemplateBinding;

namespace CaldaTra.UI.UIRendering;

[ProtoContract]
public class SkinLayoutElement : ISerializableReferenceAsset, ISerializableAtom
{
    public ulong SerializedAssetId { get; set; }
    ISystemProvider systemProvider;
    public ISystemProvider OriginSystemProvider => systemProvider;
    /// <summary>
    /// Authored rectangle: X and Y are the position, Z and W the width and height, as DestPos,
    /// DestDims and DestRightBottom read them.
    /// </summary>
    public Vector4 Destination { get; set; }
    public Vector2 DestPos => new Vector2(Destination.X, Destination.Y);
    public Vector2 DestDims => new Vector2(Destination.Z, Destination.W);
    public Vector2 DestRightBottom => new Vector2(Destination.X + Destination.Z, Destination.Y + Destination.W);
    /// <summary>
    /// children and scalingValues are parallel lists: entry i of scalingValues says how child i
    /// moves and grows, so scalingValues must have at least as many entries as children.
    /// </summary>
    List<SkinLayoutElement> children;
    List<SkinScalingValues> scalingValues;
    /// <summary>
    /// Null for pure container elements; such an element emits no quad of its own but still lays
    /// out its children.
    /// </summary>
    ObjectHandle<TextureRegion>? textureRegion;
    public SkinLayoutElement()
    {
        Destination = Vector4.Zero;
        children = new List<SkinLayoutElement>();
        scalingValues = new List<SkinScalingValues>();
        textureRegion = null;
    }

    /// <summary>
    /// Copies both lists, so later edits to the caller's lists do not reach this element, though
    /// the child elements themselves are shared.
    /// </summary>
    public SkinLayoutElement(List<SkinLayoutElement> layoutElements, List<SkinScalingValues> scalingValues, Vector4 destination)
    {
        Destination = destination;
        children = new List<SkinLayoutElement>(layoutElements);
        this.scalingValues = new List<SkinScalingValues>(scalingValues);
        textureRegion = null;
    }

    public SkinLayoutElement(ObjectHandle<TextureRegion> textureRegion, Vector4 destination)
    {
        Destination = destination;
        this.textureRegion = textureRegion;
        children = new List<SkinLayoutElement>();
        scalingValues = new List<SkinScalingValues>();
    }

    /// <summary>
    /// How far the target position lies from the authored position; CalculateRenderPoints adds this
    /// to the offset handed to every child.
    /// </summary>
    public Vector2 PositionOffset(Vector2 targetPosition)
    {
        return targetPosition - DestPos;
    }

    /// <summary>
    /// How much larger the target is than the authored size; for example, authored 40x40 drawn at
    /// 80x60 gives (40, 20). The result is negative when shrinking.
    /// </summary>
    public Vector2 DimensionIncrease(Vector2 targetDimensions)
    {
        return targetDimensions - DestDims;
    }

    /// <summary>
    /// Draws this element at destPos shifted by destPosOffset, then lays out each child in this
    /// element's authored space and recurses with the accumulated offset. Example: a nine-slice
    /// with corners of 10 and a center of 20 (authored 0,0,40,40) drawn at (100,50), size 80x60,
    /// with zero offset. The increase is (40,20) and the offset passed down is (100,50). The
    /// top-right child at (30,0,10,10), with position scaling (1,0), moves to (70,0) and emits a
    /// 10x10 quad at (170,50), ending at x 180, the right edge of the target.
    /// </summary>
    public void CalculateRenderPoints(Vector2 destPos, Vector2 destDims, Vector2 destPosOffset, float componentLifetime, ref int currentRenderDepth, ref List<UITextureRenderQuad> textureQuads)
    {
        //Add new render quad for this element if it has a valid texture region
        if (textureRegion != null && textureRegion.ReferenceIsValid)
        {
            textureQuads.Add(new UITextureRenderQuad(destPos.X + destPosOffset.X,
                                                    destPos.Y + destPosOffset.Y,
                                                    destDims.X,
                                                    destDims.Y,
                                                    currentRenderDepth,
                                                    textureRegion.Ref));
        }

        //iterate over children, scaling by the global dest pos offset
        for (int i = 0; i < children.Count; i++)
        {
            SkinLayoutElement child = children[i];
            SkinScalingValues skinScalingValues = scalingValues[i];


            //What position should be offset
            Vector2 destinationPositionOffset = PositionOffset(destPos);

            //What dimensions of the target should be scaled
            Vector2 dimensionOffset = DimensionIncrease(destDims);


            // Position scaling moves the child by that share of the size increase, and dimension
            // scaling grows it by that share. In the example above, the center piece with
            // dimension scaling (1,1) becomes (20+40, 20+20) = 60x40.
            Vector2 childSourcePos = child.DestPos + dimensionOffset * skinScalingValues.PositionScaling;
            Vector2 childSourceDims = child.DestDims + dimensionOffset * skinScalingValues.DimensionScaling;


            // Depth is shared through ref and bumped before each child, so every quad in the tree
            // gets a distinct depth, increasing in depth-first order, with the root's own quad at
            // the starting value.
            currentRenderDepth++;
            child.CalculateRenderPoints(childSourcePos, childSourceDims, destPosOffset + destinationPositionOffset, componentLifetime, ref currentRenderDepth, ref textureQuads);
        }
    }

    public void RetrieveSerializableAtoms(List<object> traceResult)
    {
        // The order of these four atoms is the order ReconstructFromAtoms reads them back;
        // changing one without the other mismatches the casts.
        traceResult.Add(children);
        traceResult.Add(scalingValues);
        traceResult.Add(textureRegion);
        traceResult.Add(Destination);
    }
    public void ReconstructFromAtoms(LinkedListNode<object> thisNode, ref int currentIndex, out int totalChildren)
    {
        // Reads the four atoms at offsets 1 to 4 past currentIndex, in the order
        // RetrieveSerializableAtoms added them, and reports 4 so the caller knows how many values
        // belong to this element.
        totalChildren = 4;
        children = (List<SkinLayoutElement>)thisNode.ValueAtOffset(currentIndex + 1);
        scalingValues = (List<SkinScalingValues>)thisNode.ValueAtOffset(currentIndex + 2);
        textureRegion = (ObjectHandle<TextureRegion>?)thisNode.ValueAtOffset(currentIndex + 3);
        Destination = (Vector4)thisNode.ValueAtOffset(currentIndex + 4);
    }

    /// <summary>
    /// Constructs a skin layout element that outputs 9 elements as defined in nine splice format
    /// </summary>
    /// <param name="topLeftCorner"></param>
    /// <param name="topCenterEdge"></param>
    /// <param name="topRightCorner"></param>
    /// <param name="leftCenterEdge"></param>
    /// <param name="centerStretch"></param>
    /// <param name="rightCenterEdge"></param>
    /// <param name="bottomLeftCorner"></param>
    /// <param name="bottomCenterEdge"></param>
    /// <param name="bottomRightCorner"></param>
    /// <param name="destination"></param>
    /// <returns></returns>
    public static SkinLayoutElement ConstructNineSpliceLayout(SkinLayoutElement topLeftCorner,
                                                              SkinLayoutElement topCenterEdge,
                                                              SkinLayoutElement topRightCorner,
                                                              SkinLayoutElement leftCenterEdge,
                                                              SkinLayoutElement centerStretch,
                                                              SkinLayoutElement rightCenterEdge,
                                                              SkinLayoutElement bottomLeftCorner,
                                                              SkinLayoutElement bottomCenterEdge,
                                                              SkinLayoutElement bottomRightCorner,
                                                              Vector4 destination)
    {
        // The order of the nine pieces must line up with the scaling table below, entry by entry.
        List<SkinLayoutElement> skinLayoutElements = new List<SkinLayoutElement>()
        {
            topLeftCorner,
            topCenterEdge,
            topRightCorner,
            leftCenterEdge,
            centerStretch,
            rightCenterEdge,
            bottomLeftCorner,
            bottomCenterEdge,
            bottomRightCorner,
        };

        // Each entry gives x, y, width and height scaling. Corners keep their size, the top and
        // bottom edges stretch in width, the left and right edges stretch in height and the center
        // stretches both ways. Pieces in the right column or bottom row move by the full width or
        // height increase.
        List<SkinScalingValues> skinScalingValues = new List<SkinScalingValues>()
        {
            new SkinScalingValues(0, 0, 0, 0),
            new SkinScalingValues(0, 0, 1, 0),
            new SkinScalingValues(1, 0, 0, 0),
            new SkinScalingValues(0, 0, 0, 1),
            new SkinScalingValues(0, 0, 1, 1),
            new SkinScalingValues(1, 0, 0, 1),
            new SkinScalingValues(0, 1, 0, 0),
            new SkinScalingValues(0, 1, 1, 0),
            new SkinScalingValues(1, 1, 0, 0),
        };

        return new SkinLayoutElement(skinLayoutElements, skinScalingValues, destination);
    }

    /// <summary>
    /// Cuts 9 texture regions out of a texture, adds them to a theme and constructs a nine splice layout from them
    /// </summary>
    /// <param name="themeToAddTo"></param>
    /// <param name="textureSource"></param>
    /// <param name="cornerSourceSize"></param>
    /// <param name="centerSourceSize"></param>
    /// <param name="cornerTargetSize"></param>
    /// <param name="centerTargetSize"></param>
    /// <param name="sourceStartPosition"></param>
    /// <param name="sourceGapSize"></param>
    /// <param name="assetCacheSystem"></param>
    /// <returns></returns>
    public static SkinLayoutElement ConstructNineSpliceLayoutFromTexture(UITheme themeToAddTo,
                                                                         ObjectHandle<STexture> textureSource,
                                                                         Point cornerSourceSize,
                                                                         Point centerSourceSize,
                                                                         Vector2 cornerTargetSize,
                                                                         Vector2 centerTargetSize,
                                                                         Point sourceStartPosition,
                                                                         Point sourceGapSize,
                                                                         IAssetCacheSystem assetCacheSystem)

    {
        // Source rectangles form a three-by-three grid starting at sourceStartPosition, with
        // sourceGapSize between cells. For example, corners of 8x8, a center of 16x16, start (0,0)
        // and gap (1,1) give columns at x 0, 9 and 26 and rows at y 0, 9 and 26. Edge pieces take
        // the center size along the edge and the corner size across it.
        ObjectHandle<TextureRegion> topLeft = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X, sourceStartPosition.Y, cornerSourceSize.X, cornerSourceSize.Y));
        ObjectHandle<TextureRegion> topCenter = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y, centerSourceSize.X, cornerSourceSize.Y));
        ObjectHandle<TextureRegion> topRight = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X + centerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y, cornerSourceSize.X, cornerSourceSize.Y));

        ObjectHandle<TextureRegion> middle = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y, cornerSourceSize.X, centerSourceSize.Y));
        ObjectHandle<TextureRegion> middleCenter = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y, centerSourceSize.X, centerSourceSize.Y));
        ObjectHandle<TextureRegion> middleRight = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X + centerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y, cornerSourceSize.X, centerSourceSize.Y));

        ObjectHandle<TextureRegion> bottomLeft = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y + centerSourceSize.Y + sourceGapSize.Y, cornerSourceSize.X, cornerSourceSize.Y));
        ObjectHandle<TextureRegion> bottomCenter = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y + centerSourceSize.Y + sourceGapSize.Y, centerSourceSize.X, cornerSourceSize.Y));
        ObjectHandle<TextureRegion> bottomRight = assetCacheSystem.RequestHandleForAsset<TextureRegion>(new TextureRegion(textureSource, sourceStartPosition.X + cornerSourceSize.X + sourceGapSize.X + centerSourceSize.X + sourceGapSize.X, sourceStartPosition.Y + cornerSourceSize.Y + sourceGapSize.Y + centerSourceSize.Y + sourceGapSize.Y, cornerSourceSize.X, cornerSourceSize.Y));

        // Each of the nine region handles is added to the theme as well as referenced by its
        // layout element.
        themeToAddTo.AddTexture(topLeft);
        themeToAddTo.AddTexture(topCenter);
        themeToAddTo.AddTexture(topRight);
        themeToAddTo.AddTexture(middle);
        themeToAddTo.AddTexture(middleCenter);
        themeToAddTo.AddTexture(middleRight);
        themeToAddTo.AddTexture(bottomLeft);
        themeToAddTo.AddTexture(bottomCenter);
        themeToAddTo.AddTexture(bottomRight);

        // Target rectangles tile the same grid without gaps, using the target sizes. The whole
        // layout's authored size is two corners plus one center in each direction, and
        // CalculateRenderPoints measures growth against that size.
        SkinLayoutElement completeLayout = ConstructNineSpliceLayout(new SkinLayoutElement(topLeft, new Vector4(0, 0, cornerTargetSize.X, cornerTargetSize.Y)),
                                                                     new SkinLayoutElement(topCenter, new Vector4(cornerTargetSize.X, 0, centerTargetSize.X, cornerTargetSize.Y)),
                                                                     new SkinLayoutElement(topRight, new Vector4(cornerTargetSize.X + centerTargetSize.X, 0, cornerTargetSize.X, cornerTargetSize.Y)),
                                                                     new SkinLayoutElement(middle, new Vector4(0, cornerTargetSize.Y, cornerTargetSize.X, centerTargetSize.Y)),
                                                                     new SkinLayoutElement(middleCenter, new Vector4(cornerTargetSize.X, cornerTargetSize.Y, centerTargetSize.X, centerTargetSize.Y)),
                                                                     new SkinLayoutElement(middleRight, new Vector4(cornerTargetSize.X + centerTargetSize.X, cornerTargetSize.Y, cornerTargetSize.X, centerTargetSize.Y)),
                                                                     new SkinLayoutElement(bottomLeft, new Vector4(0, cornerTargetSize.Y + centerTargetSize.Y, cornerTargetSize.X, cornerTargetSize.Y)),
                                                                     new SkinLayoutElement(bottomCenter, new Vector4(cornerTargetSize.X, cornerTargetSize.Y + centerTargetSize.Y, centerTargetSize.X, cornerTargetSize.Y)),
                                                                     new SkinLayoutElement(bottomRight, new Vector4(cornerTargetSize.X + centerTargetSize.X, cornerTargetSize.Y + centerTargetSize.Y, cornerTargetSize.X, cornerTargetSize.Y)),
                                                                     new Vector4(0, 0, cornerTargetSize.X * 2 + centerTargetSize.X, cornerTargetSize.Y * 2 + centerTargetSize.Y));


        return completeLayout;
    }

    /// <summary>
    /// The child elements belong to this element and are unloaded with it; the texture region is
    /// shared and stays.
    /// </summary>
    public void AssembleUnloadGroup(HashSet<ISerializableReferenceAsset> allToUnload)
    {
        foreach (SkinLayoutElement child in children)
        {
            // HashSet.Add returns false for elements already collected, which stops the walk
            // there, so a child reached through several parents is visited only once and its
            // subtree is not walked again.
            if (allToUnload.Add(child))
            {
                child.AssembleUnloadGroup(allToUnload);
            }
        }
    }

    /// <summary>
    /// Unlike the unload group, this collects the texture region handles of the whole subtree; a
    /// region shared by several elements is added once per element.
    /// </summary>
    public void RetrieveAllHandles(List<ObjectHandle> allHandlesOwned)
    {
        if (textureRegion != null)
        {
            allHandlesOwned.Add(textureRegion);
        }
        foreach (SkinLayoutElement child in children)
        {
            child.RetrieveAllHandles(allHandlesOwned);
        }
    }

    public void HandleAssetUnloaded()
    {
    }
}
