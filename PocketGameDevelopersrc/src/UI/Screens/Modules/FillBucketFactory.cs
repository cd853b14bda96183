using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The fill bucket: fills the area of the tapped pixel's colour within the frame. Only the
    /// finished tap counts; the preview marks the tapped pixel.
    /// </summary>
    public class FillBucketFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            // Set first so only the finished tap builds a fill, not each step while the finger
            // moves.
            action.IgnoreTransitoryStates = true;
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            // Pixels are stored row by row, so (x, y) is at y * width + x; in a 16-wide texture,
            // (3, 2) is 2 * 16 + 3 = 35. A start point outside the texture makes this read throw.
            Color initialColor = colors[action.SpriteStartPoint.Item2 * action.SourceTexture.Ref.Width + action.SpriteStartPoint.Item1];
            return new FillBucketCommand(action.SpriteStartPoint, action.FrameRectangle.Left, action.FrameRectangle.Right, action.FrameRectangle.Top, action.FrameRectangle.Bottom,
                action.SourceTexture.Ref.Width, action.SourceTexture.Ref.Height, ref colors, initialColor, action.CurrentColor, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            // The preview stamps one square at the tapped pixel instead of previewing the fill.
            return new DrawPointCommand(new System.Collections.Generic.List<System.Tuple<int, int>>() { action.PreviewSpriteStartPoint }, DrawShapeConstants.Square,
                action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height, action.CurrentColor, ref colors, action.PreviewTexture);
        }
    }
}
