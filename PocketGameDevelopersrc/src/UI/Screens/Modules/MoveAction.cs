using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Moves the selected pixels: clears them where they were cut from (Origin) and draws them at
    /// the destination, both clipped to the frame. The selection is a frame-sized image whose
    /// transparent pixels are not part of it. Undo puts the frame's earlier pixels back.
    /// </summary>
    public class MoveAction : ICommand
    {
        private ObjectHandle<STexture> Texture;
        private Rectangle FrameRectangle;
        private Color[] SelectedImage;
        private Tuple<int, int> Destination;
        private Color[] PreviousPixels;

        /// <summary>
        /// Where the selected pixels still are on the texture; moves that follow one another
        /// before the tool box commits keep the first move's origin.
        /// </summary>
        public Tuple<int, int> Origin { get; private set; }

        public MoveAction(ObjectHandle<STexture> texture, Rectangle frameRectangle, Color[] selectedImage, Tuple<int, int> origin, Tuple<int, int> destination)
        {
            this.Texture = texture;
            this.FrameRectangle = frameRectangle;
            this.SelectedImage = selectedImage;
            this.Origin = origin;
            this.Destination = destination;
        }

        public void Excecute()
        {
            PreviousPixels = STexture.GetImageData(Texture.Ref.GetColorArrayReference(), Texture.Ref.Width, FrameRectangle);
            Color[] sheet = Texture.Ref.GetColorArrayReference();
            ForEachSelectedPixel(Origin, (index, color) => { sheet[index] = Color.Transparent; });
            ForEachSelectedPixel(Destination, (index, color) => { sheet[index] = color; });
            Texture.Ref.SetColor(sheet);
        }

        public void Undo()
        {
            Color[] sheet = Texture.Ref.GetColorArrayReference();
            int sheetWidth = Texture.Ref.Width;
            for (int y = 0; y < FrameRectangle.Height; y++)
            {
                for (int x = 0; x < FrameRectangle.Width; x++)
                {
                    sheet[(FrameRectangle.Y + y) * sheetWidth + FrameRectangle.X + x] = PreviousPixels[y * FrameRectangle.Width + x];
                }
            }
            Texture.Ref.SetColor(sheet);
        }

        /// <summary>
        /// Calls the action with the texture index and colour of every selected pixel placed with
        /// the image's corner at the location, skipping those outside the frame.
        /// </summary>
        private void ForEachSelectedPixel(Tuple<int, int> location, Action<int, Color> action)
        {
            int imageWidth = FrameRectangle.Width;
            for (int i = 0; i < SelectedImage.Length; i++)
            {
                if (SelectedImage[i].A == 0)
                {
                    continue;
                }
                int x = location.Item1 + (i % imageWidth);
                int y = location.Item2 + (i / imageWidth);
                if (x < FrameRectangle.Left || x >= FrameRectangle.Right || y < FrameRectangle.Top || y >= FrameRectangle.Bottom)
                {
                    continue;
                }
                action(y * Texture.Ref.Width + x, SelectedImage[i]);
            }
        }

        // The destination is fixed when the action is made; a drag makes a new action.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
            action.SelectedLocation = Destination;
        }
    }
}
