using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The circle tool: a circle around the stroke's start point, reaching the current point, kept
    /// inside the frame.
    /// </summary>
    public class DrawCircleFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            // The radius must be recalculated from the current points before it is read below.
            action.CalculateRadius();
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            // The committed circle is bounded by the frame's width and height, not the whole
            // texture's.
            return new DrawCircleCommand(action.SpriteStartPoint, action.Radius, action.SourceTexture.Ref.Width, ref colors,
                action.CurrentColor, action.SourceTexture, action.FrameRectangle.Width, action.FrameRectangle.Height);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            // The preview circle is bounded by the whole preview texture's size.
            action.CalculateRadius();
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            return new DrawCircleCommand(action.PreviewSpriteStartPoint, action.Radius, action.PreviewTexture.Ref.Width, ref colors,
                action.CurrentColor, action.PreviewTexture, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height);
        }
    }
}
