using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Writes a copied frame's pixels over the frame; undo puts the frame's earlier pixels back.
    /// The copied pixels are row-major with the frame's width as stride.
    /// </summary>
    public class PasteCommand : ICommand
    {
        private ObjectHandle<STexture> SourceTexture;
        private Rectangle FrameRectangle;
        private Color[] PastedPixels;
        private Color[] PreviousPixels;

        public PasteCommand(ObjectHandle<STexture> sourceTexture, Rectangle frameRectangle, Color[] pastedPixels)
        {
            this.SourceTexture = sourceTexture;
            this.FrameRectangle = frameRectangle;
            this.PastedPixels = pastedPixels;
        }

        public void Excecute()
        {
            PreviousPixels = STexture.GetImageData(SourceTexture.Ref.GetColorArrayReference(), SourceTexture.Ref.Width, FrameRectangle);
            WriteFrame(PastedPixels);
        }

        public void Undo()
        {
            WriteFrame(PreviousPixels);
        }

        private void WriteFrame(Color[] framePixels)
        {
            Color[] sheet = SourceTexture.Ref.GetColorArrayReference();
            int sheetWidth = SourceTexture.Ref.Width;
            for (int y = 0; y < FrameRectangle.Height; y++)
            {
                for (int x = 0; x < FrameRectangle.Width; x++)
                {
                    sheet[(FrameRectangle.Y + y) * sheetWidth + FrameRectangle.X + x] = framePixels[y * FrameRectangle.Width + x];
                }
            }
            SourceTexture.Ref.SetColor(sheet);
        }

        // A paste is a single tap: the stroke state has nothing to follow.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
        }
    }
}
