using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Turns the frame a quarter turn clockwise; undo puts the frame's earlier pixels back. Sprite
    /// frames are square; in a frame that is not, only its top-left square turns.
    /// </summary>
    public class RotationCommand : ICommand
    {
        private ObjectHandle<STexture> SourceTexture;
        private Rectangle FrameRectangle;
        private Color[] PreviousPixels;

        public RotationCommand(ObjectHandle<STexture> sourceTexture, Rectangle frameRectangle)
        {
            this.SourceTexture = sourceTexture;
            this.FrameRectangle = frameRectangle;
        }

        public void Excecute()
        {
            PreviousPixels = STexture.GetImageData(SourceTexture.Ref.GetColorArrayReference(), SourceTexture.Ref.Width, FrameRectangle);
            int width = FrameRectangle.Width;
            int side = Math.Min(FrameRectangle.Width, FrameRectangle.Height);
            Color[] rotated = (Color[])PreviousPixels.Clone();
            // Clockwise: the pixel at (x, y) goes to (side - 1 - y, x).
            for (int y = 0; y < side; y++)
            {
                for (int x = 0; x < side; x++)
                {
                    rotated[y * width + x] = PreviousPixels[(side - 1 - x) * width + y];
                }
            }
            WriteFrame(rotated);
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

        // A rotation is a single tap: the stroke state has nothing to follow.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
        }
    }
}
