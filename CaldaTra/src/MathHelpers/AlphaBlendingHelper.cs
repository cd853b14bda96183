/*
 * Composites a top color over a bottom color with the over operator, premultiplying the top
 * color's RGB by its alpha first.
 */
using Microsoft.Xna.Framework;

namespace CaldaTra.MathHelpers
{
    public static class AlphaBlendingHelper
    {
        public static Color BlendColors(Color topColor, Color bottomColor)
        {

            // Top colors that are fully transparent or fully opaque are returned unchanged.
            if (topColor.A == 0 || topColor.A == 255)
            {
                return topColor;
            }

            // Scales RGB by alpha, so R 255 at A 128 becomes 255 × 128 / 255 = 128.
            topColor = Color.FromNonPremultiplied(topColor.R, topColor.G , topColor.B, topColor.A);

            // aA + bB(1-a)

            float aAlpha = topColor.A / 255.0f + ((bottomColor.A / 255.0f) * (1 - (topColor.A / 255.0f)));
            // With bottom R 200 this gives 128 + (int)(200 × (1 − 128/255)) = 128 + 99 = 227.
            int aRed = topColor.R + (int)(bottomColor.R * ( (1 - (topColor.A / 255.0f))));
            int aGreen = topColor.G + (int)(bottomColor.G * ((1 - (topColor.A / 255.0f))));
            int aBlue = topColor.B + (int)(bottomColor.B * ((1 - (topColor.A / 255.0f))));
            int aAlphaOut = (int)(aAlpha * 255);

            return new Color(aRed, aGreen, aBlue, aAlphaOut);
        }
    }
}
