using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The line tool: a straight line from where the stroke started to where it is now.
    /// </summary>
    public class DrawLineFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            // The command gets the source texture's pixel array, its width and height, and the
            // texture handle itself.
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            return new DrawLineCommand(action.SpriteStartPoint, action.SpriteEndPoint, action.SourceTexture.Ref.Width, action.SourceTexture.Ref.Height,
                action.CurrentColor, ref colors, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            // The preview uses the preview points and the preview texture, leaving the source
            // texture to Create.
            return new DrawLineCommand(action.PreviewSpriteStartPoint, action.PreviewSpriteEndPoint, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height,
                action.CurrentColor, ref colors, action.PreviewTexture);
        }
    }
}
