using System;
using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The move tool: shifts the selection by the stroke's travel from where the last move left
    /// it. The pixels are taken from where they still are on the sheet, the origin of a move not
    /// yet committed, if there is one.
    /// </summary>
    public class MoveActionFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            return new MoveAction(action.SourceTexture, action.FrameRectangle, action.SelectedImage, Origin(action), Destination(action));
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Tuple<int, int> origin = Origin(action);
            Tuple<int, int> destination = Destination(action);
            Rectangle previewRectangle = new Rectangle(0, 0, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height);
            return new MoveAction(action.PreviewTexture, previewRectangle, action.SelectedImage,
                new Tuple<int, int>(origin.Item1 - action.FrameRectangle.X, origin.Item2 - action.FrameRectangle.Y),
                new Tuple<int, int>(destination.Item1 - action.FrameRectangle.X, destination.Item2 - action.FrameRectangle.Y));
        }

        private static Tuple<int, int> Origin(CurrentActionState action)
        {
            MoveAction pendingMove = action.PotentialMoveAction as MoveAction;
            return pendingMove != null ? pendingMove.Origin : action.SelectedLocation;
        }

        private static Tuple<int, int> Destination(CurrentActionState action)
        {
            return new Tuple<int, int>(action.SelectedLocation.Item1 + action.SpriteEndPoint.Item1 - action.SpriteStartPoint.Item1,
                action.SelectedLocation.Item2 + action.SpriteEndPoint.Item2 - action.SpriteStartPoint.Item2);
        }
    }
}
