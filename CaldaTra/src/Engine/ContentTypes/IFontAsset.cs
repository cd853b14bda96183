/*
 * Builds vertex and index arrays for a text string laid out from an origin within a maximum size,
 * and returns the font texture to draw with and the measured text size.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Engine.ContentTypes;

public interface IFontAsset
{
    void GetVerticesForText(
        string text,
        Vector2 origin,
        Vector2 maxDimensions,
        out VertexArray verts,
        out IndexArray indices,
        out ObjectHandle<STexture> fontTexture,
        out Vector2 textSize);
}
