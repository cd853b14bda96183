using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Selects a rectangle of the frame for the move tool and outlines it on the preview. The
    /// selection is kept as a frame-sized image, transparent outside the rectangle, placed at the
    /// frame's corner; the frame's corner is the sheet location less the preview location.
    /// </summary>
    public class SelectAction : ICommand
    {
        private static readonly Color OutlineColor = new Color(255, 255, 255, 160);

        private int Width;
        private int Height;
        private Tuple<int, int> SpriteLocation;
        private Tuple<int, int> PreviewLocation;
        private ObjectHandle<STexture> PreviewTexture;
        private ObjectHandle<STexture> SourceTexture;

        private Color[] SelectedImage;
        private Tuple<int, int> FrameLocation;
        private Color[] PreviewPixelsBefore;

        public SelectAction(int width, int height, Tuple<int, int> spriteLocation, Tuple<int, int> previewLocation, ObjectHandle<STexture> previewTexture, ObjectHandle<STexture> sourceTexture)
        {
            this.Width = width;
            this.Height = height;
            this.SpriteLocation = spriteLocation;
            this.PreviewLocation = previewLocation;
            this.PreviewTexture = previewTexture;
            this.SourceTexture = sourceTexture;
        }

        public void Excecute()
        {
            int frameWidth = PreviewTexture.Ref.Width;
            int frameHeight = PreviewTexture.Ref.Height;
            FrameLocation = new Tuple<int, int>(SpriteLocation.Item1 - PreviewLocation.Item1, SpriteLocation.Item2 - PreviewLocation.Item2);

            Color[] sheet = SourceTexture.Ref.GetColorArrayReference();
            Color[] preview = PreviewTexture.Ref.GetColorArrayReference();
            PreviewPixelsBefore = PreviewTexture.Ref.GetColorCopy();
            SelectedImage = new Color[frameWidth * frameHeight];
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    int frameX = PreviewLocation.Item1 + x;
                    int frameY = PreviewLocation.Item2 + y;
                    if (frameX < 0 || frameX >= frameWidth || frameY < 0 || frameY >= frameHeight)
                    {
                        continue;
                    }
                    SelectedImage[frameY * frameWidth + frameX] = sheet[(FrameLocation.Item2 + frameY) * SourceTexture.Ref.Width + FrameLocation.Item1 + frameX];
                    // Only the rectangle's border is marked on the preview.
                    if (x == 0 || y == 0 || x == Width - 1 || y == Height - 1)
                    {
                        preview[frameY * frameWidth + frameX] = OutlineColor;
                    }
                }
            }
            PreviewTexture.Ref.SetColor(preview);
        }

        /// <summary>
        /// A selection leaves the sprite untouched, so undoing it only takes its outline off the
        /// preview.
        /// </summary>
        public void Undo()
        {
            PreviewTexture.Ref.SetColor(PreviewPixelsBefore);
        }

        // The rectangle is fixed when the action is made; a drag makes a new action.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
            action.SelectedImage = SelectedImage;
            action.SelectedLocation = FrameLocation;
        }
    }
}
