using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The colour replace tool: every pixel of the frame with the tapped pixel's colour takes the
    /// current colour. Only the finished tap counts; the preview marks the tapped pixel.
    /// </summary>
    public class ReplaceColorFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            action.IgnoreTransitoryStates = true;
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            Color initialColor = colors[action.SpriteStartPoint.Item2 * action.SourceTexture.Ref.Width + action.SpriteStartPoint.Item1];
            return new ReplaceColorCommand(action.SourceTexture, action.FrameRectangle, initialColor, action.CurrentColor);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            return new DrawPointCommand(new System.Collections.Generic.List<System.Tuple<int, int>>() { action.PreviewSpriteStartPoint }, DrawShapeConstants.Square,
                action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height, action.CurrentColor, ref colors, action.PreviewTexture);
        }
    }
}
