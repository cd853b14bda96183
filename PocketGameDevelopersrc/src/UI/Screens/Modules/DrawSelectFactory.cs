using System;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The select tool: the rectangle with the stroke's start and current point as corners, both
    /// included. The same action serves as preview, since selecting only marks the preview.
    /// </summary>
    public class DrawSelectFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            int width = Math.Abs(action.SpriteEndPoint.Item1 - action.SpriteStartPoint.Item1) + 1;
            int height = Math.Abs(action.SpriteEndPoint.Item2 - action.SpriteStartPoint.Item2) + 1;
            Tuple<int, int> spriteCorner = new Tuple<int, int>(Math.Min(action.SpriteStartPoint.Item1, action.SpriteEndPoint.Item1), Math.Min(action.SpriteStartPoint.Item2, action.SpriteEndPoint.Item2));
            Tuple<int, int> previewCorner = new Tuple<int, int>(Math.Min(action.PreviewSpriteStartPoint.Item1, action.PreviewSpriteEndPoint.Item1), Math.Min(action.PreviewSpriteStartPoint.Item2, action.PreviewSpriteEndPoint.Item2));
            return new SelectAction(width, height, spriteCorner, previewCorner, action.PreviewTexture, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            return Create(action);
        }
    }
}
