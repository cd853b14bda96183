using Microsoft.Xna.Framework;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// The eraser: the brush stroke with the eraser's shape, painting transparent pixels. Its
    /// preview marks the erased pixels in a see-through grey, since transparent would not show.
    /// </summary>
    public class DrawEraserFactory : ActionFactory
    {
        static readonly Color PreviewColor = new Color(128, 128, 128, 128);

        public override ICommand Create(CurrentActionState action)
        {
            Color[] colors = action.SourceTexture.Ref.GetColorArrayReference();
            return new DrawPointCommand(action.CurrentPencilBlocks, action.SelectedEraserShape, action.SourceTexture.Ref.Width, action.FrameRectangle.Height,
                Color.Transparent, ref colors, action.SourceTexture);
        }

        public override ICommand CreatePreview(CurrentActionState action)
        {
            Color[] colors = action.PreviewTexture.Ref.GetColorArrayReference();
            return new DrawPointCommand(action.CurrentPreviewPencilBlocks, action.SelectedEraserShape, action.PreviewTexture.Ref.Width, action.PreviewTexture.Ref.Height,
                PreviewColor, ref colors, action.PreviewTexture);
        }
    }
}
