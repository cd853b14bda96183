using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Graphics
{
    ///<summary>
    /// Manages screen resolutions to work with different aspect ratios
    ///</summary>
    public class AspectRatioManager
    {
        /// <summary>
        /// The desired aspect ratio that the game should be using
        /// </summary>
        public float TargetAspectRatio { get; private set; }

        /// <summary>
        /// The viewport to set in SpriteBatch.Draw and during a spritefont Draw
        /// </summary>
        public Viewport CorrectedViewport { get; private set; }

        /// <summary>
        /// The rectangle to pass to the BlackBar Texture. Use it to confine spritebatch to certain area of the screen
        /// </summary>
        public Rectangle BlackBarRectangle { get; private set; }

        /// <summary>
        /// Current width of the screen the game is running in
        /// </summary>
        public int ScreenWidth { get; private set; }

        /// <summary>
        /// Current height of the screen the game is running in
        /// </summary>
        public int ScreenHeight { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the current resolution is a pillarbox resolution.
        /// </summary>
        /// <value><c>true</c> if this instance is pillarbox; otherwise, <c>false</c>.</value>
        public bool IsPillarbox { get; private set; }

        /// <summary>
        /// Initialize the AspectRatioManager with a desired aspect ratio, ie 16/9
        /// </summary>
        /// <param name="targetAspectRatio">The desired aspect ratio</param>
        public AspectRatioManager(float targetAspectRatio)
        {
            // A zero or negative ratio would make the width-to-height maths below meaningless, so
            // it is rejected here.
            if (targetAspectRatio <= 0)
                throw new ArgumentException("Target aspect ratio must be positive", nameof(targetAspectRatio));

            TargetAspectRatio = targetAspectRatio;
        }

        /// <summary>
        /// Updates the viewport based on the current screen dimensions
        /// </summary>
        /// <param name="screenWidth">Current Screen Width</param>
        /// <param name="screenHeight">Current Screen Height</param>
        public void UpdateViewport(int screenWidth, int screenHeight)
        {
            // A zero height would make the screen ratio divide by zero, so sizes must be positive.
            if (screenWidth <= 0 || screenHeight <= 0)
                throw new ArgumentException("Screen dimensions must be positive");

            ScreenWidth = screenWidth;
            ScreenHeight = screenHeight;
            
            // Each update recalculates the viewport, the bars and IsPillarbox from the new size.
            CalculateViewport();
        }

        /// <summary>
        /// Updates the viewport based on the current GraphicsDevice's back buffer dimensions
        /// </summary>
        /// <param name="graphicsDevice">The graphics device to get dimensions from</param>
        public void UpdateViewport(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null)
                throw new ArgumentNullException(nameof(graphicsDevice));

            UpdateViewport(graphicsDevice.PresentationParameters.BackBufferWidth, 
                          graphicsDevice.PresentationParameters.BackBufferHeight);
        }

        private void CalculateViewport()
        {
            float screenAspectRatio = (float)ScreenWidth / ScreenHeight;
            
            int viewportWidth, viewportHeight, viewportX, viewportY;

            // A screen wider than the target keeps the full height and narrows the width. At
            // 1920x1200 with a 16/9 target the width is 2133, so the letterbox branch is taken and
            // gives 1920x1080 at Y 60.
            if (screenAspectRatio > TargetAspectRatio)
            {
                // PILLARBOX - black bars on left and right sides
                IsPillarbox = true;
                
                viewportHeight = ScreenHeight;
                // At 2560x1080 with 16/9, the width is (int)1920.0 = 1920 and X is 320.
                viewportWidth = (int)(ScreenHeight * TargetAspectRatio);
                
                viewportY = 0;
                // Integer division puts any odd leftover pixel on the right bar.
                viewportX = (ScreenWidth - viewportWidth) / 2;
            }
            else
            {
                // LETTERBOX - black bars on top and bottom
                IsPillarbox = false;
                
                viewportWidth = ScreenWidth;
                // The cast truncates, so the viewport height never exceeds the screen height.
                viewportHeight = (int)(ScreenWidth / TargetAspectRatio);
                
                viewportX = 0;
                viewportY = (ScreenHeight - viewportHeight) / 2;
            }

            // Create the corrected viewport
            CorrectedViewport = new Viewport(
                viewportX, 
                viewportY, 
                viewportWidth, 
                viewportHeight
            );

            // Set up the black bar rectangle (full screen)
            BlackBarRectangle = new Rectangle(0, 0, ScreenWidth, ScreenHeight);
        }

        /// <summary>
        /// Gets the appropriate black bar drawing rectangles for the current viewport
        /// Returns rectangles that should be filled with black
        /// </summary>
        public Rectangle[] GetBlackBarRectangles()
        {
            // Both bars are as wide as the viewport offset. When the ratios match, the offset is
            // zero and both rectangles are empty.
            var rectangles = new Rectangle[2];
            
            if (IsPillarbox)
            {
                // Left and right black bars
                int barWidth = CorrectedViewport.X;
                rectangles[0] = new Rectangle(0, 0, barWidth, ScreenHeight); // Left bar
                // With an odd leftover the right bar starts one pixel too far right, leaving one
                // pixel column uncovered.
                rectangles[1] = new Rectangle(ScreenWidth - barWidth, 0, barWidth, ScreenHeight); // Right bar
            }
            else
            {
                // Top and bottom black bars
                int barHeight = CorrectedViewport.Y;
                rectangles[0] = new Rectangle(0, 0, ScreenWidth, barHeight); // Top bar
                rectangles[1] = new Rectangle(0, ScreenHeight - barHeight, ScreenWidth, barHeight); // Bottom bar
            }

            return rectangles;
        }

        /// <summary>
        /// Gets the scaling factor that was applied to fit the content
        /// </summary>
        public float GetScaleFactor()
        {
            // Width ratio, for example 1920/2560 = 0.75 in pillarbox; in letterbox it is always 1.
            return (float)CorrectedViewport.Width / ScreenWidth;
        }
    }
}
