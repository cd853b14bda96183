using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;

namespace CaldaTra.Structures
{
    /// <summary>
    /// State of the sprite editor's stroke in progress: the textures and frame it draws on, the
    /// brush settings, the points touched so far and the commands waiting to be committed.
    /// Sprite points are (x, y) in sheet coordinates; preview points are the same points relative
    /// to the frame, since the preview texture is the size of the frame.
    /// </summary>
    public class CurrentActionState
    {
        public ObjectHandle<STexture> SourceTexture { get; private set; }
        public ObjectHandle<STexture> PreviewTexture { get; private set; }
        public Rectangle FrameRectangle { get; private set; }

        public Color CurrentColor { get; set; }
        public List<Tuple<int, int>> SelectedShape { get; set; }
        public List<Tuple<int, int>> SelectedEraserShape { get; set; }

        /// <summary>
        /// Set for tools that make no command, such as the eyedropper.
        /// </summary>
        public bool NoCommand { get; set; }

        /// <summary>
        /// When set, drag events make no preview and no pending command; only the finish counts.
        /// </summary>
        public bool IgnoreTransitoryStates { get; set; }

        /// <summary>
        /// The command built from the latest drag, committed by the tool box if the stroke is cut
        /// short.
        /// </summary>
        public ICommand PotentialCommand { get; set; }

        /// <summary>
        /// A finished move, committed when the tool box cleans up.
        /// </summary>
        public ICommand PotentialMoveAction { get; set; }

        /// <summary>
        /// The pixels of the current selection and where it sits in the sheet; both stay null
        /// until a selection is made.
        /// </summary>
        public Color[] SelectedImage { get; set; }
        public Tuple<int, int> SelectedLocation { get; set; }

        public Tuple<int, int> SpriteStartPoint { get; private set; }
        public Tuple<int, int> SpriteEndPoint { get; private set; }
        public Tuple<int, int> PreviewSpriteStartPoint { get; private set; }
        public Tuple<int, int> PreviewSpriteEndPoint { get; private set; }

        /// <summary>
        /// Every point of a pencil stroke so far, in sheet and in preview coordinates.
        /// </summary>
        public List<Tuple<int, int>> CurrentPencilBlocks { get; private set; }
        public List<Tuple<int, int>> CurrentPreviewPencilBlocks { get; private set; }

        /// <summary>
        /// Distance in whole pixels from the start point to the end point, set by CalculateRadius.
        /// </summary>
        public int Radius { get; private set; }

        public CurrentActionState(ObjectHandle<STexture> sourceTexture, ObjectHandle<STexture> previewTexture, Rectangle frameRectangle)
        {
            SourceTexture = sourceTexture;
            PreviewTexture = previewTexture;
            FrameRectangle = frameRectangle;
            CurrentPencilBlocks = new List<Tuple<int, int>>();
            CurrentPreviewPencilBlocks = new List<Tuple<int, int>>();
        }

        /// <summary>
        /// Starts the stroke at the given sheet point; the point is also the stroke's first
        /// pencil block.
        /// </summary>
        public void SetSpriteStartPoints(Point sourcePoint)
        {
            SpriteStartPoint = new Tuple<int, int>(sourcePoint.X, sourcePoint.Y);
            PreviewSpriteStartPoint = ToPreviewPoint(sourcePoint);
            CurrentPencilBlocks.Add(SpriteStartPoint);
            CurrentPreviewPencilBlocks.Add(PreviewSpriteStartPoint);
        }

        public void SetSpriteEndPoints(Point sourcePoint)
        {
            SpriteEndPoint = new Tuple<int, int>(sourcePoint.X, sourcePoint.Y);
            PreviewSpriteEndPoint = ToPreviewPoint(sourcePoint);
        }

        /// <summary>
        /// Example: start (10, 10) and end (13, 14) give a radius of 5.
        /// </summary>
        public void CalculateRadius()
        {
            int width = SpriteEndPoint.Item1 - SpriteStartPoint.Item1;
            int height = SpriteEndPoint.Item2 - SpriteStartPoint.Item2;
            Radius = (int)Math.Round(Math.Sqrt(width * width + height * height));
        }

        private Tuple<int, int> ToPreviewPoint(Point sourcePoint)
        {
            return new Tuple<int, int>(sourcePoint.X - FrameRectangle.X, sourcePoint.Y - FrameRectangle.Y);
        }
    }
}
