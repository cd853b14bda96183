/*
 * Copies a rectangular region out of a flat, row-major pixel array whose rows are width pixels
 * long, and returns it as a new array sized to that region.
 */
using Microsoft.Xna.Framework;

namespace PocketGameDeveloper.src.UI.Screens.Components
{
    public static class ImageProcessing
    {
        public static Color[] GetImageData(Color[] colorData, int width, Rectangle rectangle)
        {
            Color[] color = new Color[rectangle.Width * rectangle.Height];

            for (int x = 0; x < rectangle.Width; x++)
            {
                for (int y = 0; y < rectangle.Height; y++)
                {
                    // The source index uses the full image width and the destination uses the
                    // region width. For example, with width 10 and the rectangle at (2,3), pixel
                    // (1,0) reads index 1+2+3*10 = 33 into slot 1. The rectangle must lie inside
                    // the image.
                    color[x + y * rectangle.Width] = colorData[x + rectangle.X + (y + rectangle.Y) * width];
                }
            }

            return color;
        }
    }
}
