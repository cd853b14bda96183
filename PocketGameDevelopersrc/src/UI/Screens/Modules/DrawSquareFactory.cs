using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The rectangle tool: the rectangle with the stroke's start and current point as corners.
    /// </summary>
    public class DrawSquareFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            // The start and end points are the corners; width and height are the whole source
            // texture's, not the frame's.
            return new DrawSquareCommand(action.SpriteStartPoint, action.SpriteEndPoint, action.SourceTexture.Ref.Width, action.SourceTexture.Ref.Height,
                action.CurrentColor, ref colors, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            // The preview uses the preview points and the preview texture, leaving the source
            // texture to Create.
            return new DrawSquareCommand(action.PreviewSpriteStartPoint, action.PreviewSpriteEndPoint, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height,
                action.CurrentColor, ref colors, action.PreviewTexture);
        }
    }
}
