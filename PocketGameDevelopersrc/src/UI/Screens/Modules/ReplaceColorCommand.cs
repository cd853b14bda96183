using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.Structures;

namespace PocketGameDeveloper.src.UI.Screens.Modules
{
    /// <summary>
    /// Gives every pixel of the frame that has the tapped colour the new colour, touching or not;
    /// undo gives those pixels the tapped colour back.
    /// </summary>
    public class ReplaceColorCommand : ICommand
    {
        private ObjectHandle<STexture> Texture;
        private Rectangle FrameRectangle;
        private Color InitialColor;
        private Color ReplacementColor;
        private List<int> PixelsChanged;

        public ReplaceColorCommand(ObjectHandle<STexture> texture, Rectangle frameRectangle, Color initialColor, Color replacementColor)
        {
            this.Texture = texture;
            this.FrameRectangle = frameRectangle;
            this.InitialColor = initialColor;
            this.ReplacementColor = replacementColor;
        }

        public void Excecute()
        {
            Color[] sheet = Texture.Ref.GetColorArrayReference();
            int sheetWidth = Texture.Ref.Width;
            PixelsChanged = new List<int>();
            for (int y = FrameRectangle.Top; y < FrameRectangle.Bottom; y++)
            {
                for (int x = FrameRectangle.Left; x < FrameRectangle.Right; x++)
                {
                    int index = y * sheetWidth + x;
                    if (sheet[index] == InitialColor)
                    {
                        sheet[index] = ReplacementColor;
                        PixelsChanged.Add(index);
                    }
                }
            }
            Texture.Ref.SetColor(sheet);
        }

        public void Undo()
        {
            Color[] sheet = Texture.Ref.GetColorArrayReference();
            foreach (int index in PixelsChanged)
            {
                sheet[index] = InitialColor;
            }
            Texture.Ref.SetColor(sheet);
        }

        // The replacement is made from the tapped pixel alone: the stroke state has nothing to follow.
        public void updateActionForDrawState(CurrentActionState action)
        {
        }

        public void updateActionForFinishState(CurrentActionState action)
        {
        }
    }
}
