using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The brush: stamps the selected shape in the current colour along every point of the stroke.
    /// </summary>
    public class DrawPointFactory : ActionFactory
    {
        public override ICommand Create(CurrentActionState action)
        {
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            // One stamp of SelectedShape per entry of CurrentPencilBlocks. Here the height passed
            // is the frame's, while the preview passes its texture's height.
            return new DrawPointCommand(action.CurrentPencilBlocks, action.SelectedShape, action.SourceTexture.Ref.Width, action.FrameRectangle.Height,
                action.CurrentColor, ref colors, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            // The preview stamps the preview stroke's points on the preview texture.
            return new DrawPointCommand(action.CurrentPreviewPencilBlocks, action.SelectedShape, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height,
                action.CurrentColor, ref colors, action.PreviewTexture);
        }
    }
}
