using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Flips the frame left to right; undo puts the frame's earlier pixels back.
    /// </summary>
    public class MirrorCommand : ICommand
    {
        private ObjectHandle<STexture> SourceTexture;
        private Rectangle FrameRectangle;
        private Color[] PreviousPixels;

        public MirrorCommand(ObjectHandle<STexture> sourceTexture, Rectangle frameRectangle)
        {
            this.SourceTexture = sourceTexture;
            this.FrameRectangle = frameRectangle;
        }

        /// <summary>
        /// Flips only the pixels inside FrameRectangle. The rest of the sheet keeps its colors.
        /// </summary>
        public void Excecute()
        {
            // This is saved on every run, so Undo restores the frame as it was just before the
            // latest flip. Undo must follow an Excecute, since only this line sets PreviousPixels.
            PreviousPixels = STexture.GetImageData(SourceTexture.Ref.GetColorArrayReference(), SourceTexture.Ref.Width, FrameRectangle);
            int width = FrameRectangle.Width;
            Color[] mirrored = new Color[PreviousPixels.Length];
            for (int y = 0; y < FrameRectangle.Height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    // Rows are stored one after another with the frame width as stride. At width
                    // 4, x 0 takes column 3 and x 3 takes column 0.
                    mirrored[y * width + x] = PreviousPixels[y * width + (width - 1 - x)];
                }
            }
            WriteFrame(mirrored);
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
                    // Frame pixel (x,y) goes to sheet index (Y+y)*sheetWidth+X+x. A frame at
                    // (16,8) on a 64-wide sheet starts at 8*64+16 = 528.
                    sheet[(FrameRectangle.Y + y) * sheetWidth + FrameRectangle.X + x] = framePixels[y * FrameRectangle.Width + x];
                }
            }
            SourceTexture.Ref.SetColor(sheet);
        }

        // A flip is a single tap: the stroke state has nothing to follow.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
        }
    }
}
