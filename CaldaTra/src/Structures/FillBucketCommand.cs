using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using System.Collections.Generic;

namespace CaldaTra.Structures {
	/// <summary>
	/// Flood fill bounded by left/right/top/bottom; writes into the shared ColorArray and then
	/// pushes the whole array to the texture.
	/// </summary>
	public class FillBucketCommand : ICommand {
		private Tuple<int, int> FillStartPoint;
		private Color ReplacementColor;
		private Color InitialColor;
		private Color[] ColorArray;
		private ObjectHandle<STexture> CurrentTexture;
		private int left;
		private int right;
		private int top;
		private int bottom;
		private int totalImageWidth;
		private int totalImageHeight;

		private List<Tuple<int, int>> PixelsChanged;

		public FillBucketCommand(Tuple<int, int> fillStartPoint, int left, int right, int top, int bottom, int totalImageWidth, int totalImageHeight, ref Color[] colorArray, Color initialColor, Color replacementColor, ObjectHandle<STexture> currentTexture) {
			this.FillStartPoint = fillStartPoint;
			this.ReplacementColor = replacementColor;
			this.InitialColor = initialColor;
			this.ColorArray = colorArray;
			this.CurrentTexture = currentTexture;
			this.left = left;
			this.right = right;
			this.top = top;
			this.bottom = bottom;
			this.totalImageWidth = totalImageWidth;
			this.totalImageHeight = totalImageHeight;
			PixelsChanged = new List<Tuple<int, int>>();
		}

		public void Excecute() {
			PixelsChanged.Clear();
			DoPaintBucket(FillStartPoint);
			CurrentTexture.Ref.SetColor(ColorArray);
		}

		/// <summary>
		/// Every filled pixel had InitialColor, so one colour restores them all; the tool box's
		/// redo then runs Excecute again, which fills the same area from the start point.
		/// </summary>
		public void Undo() {
			Color initialColor = InitialColor;
			foreach (Tuple<int, int> fillPixel in PixelsChanged) {
				int index = (fillPixel.Item2 * totalImageWidth) + fillPixel.Item1;
				ColorArray[index] = initialColor;
			}
			CurrentTexture.Ref.SetColor(ColorArray);
		}

		public void updateActionForDrawState(CurrentActionState action) {

		}

		public void updateActionForFinishState(CurrentActionState action) {

		}

		/// <summary>
		/// Changes tile color and spreads by checking neighbors X and Y
		/// </summary>
		/// <param name="startPixel">Postion in texture Array that is to be changed</param>
		private void DoPaintBucket(Tuple<int, int> startPixel) {
			// Pixels still to visit are kept on a stack, so a large single-colour area does not
			// nest calls as deep as it has pixels.
			Stack<Tuple<int, int>> pixelsToVisit = new Stack<Tuple<int, int>>();
			pixelsToVisit.Push(startPixel);
			while (pixelsToVisit.Count > 0) {
				Tuple<int, int> fillPixel = pixelsToVisit.Pop();
				// Bounds are half-open: left and top are included, right and bottom are not.
				if (fillPixel.Item1 < left || fillPixel.Item1 >= right || fillPixel.Item2 < top || fillPixel.Item2 >= bottom) continue;

				int rowIndex = (fillPixel.Item2 * totalImageWidth);
				int index = rowIndex + fillPixel.Item1;

				Color Pixel = ColorArray[index];

				// Stops at pixels already filled, which also ends the fill if InitialColor equals
				// ReplacementColor.
				if (Pixel.Equals(ReplacementColor)) continue;

				// Changes color and queues the neighbors, to be visited right, left, down, up
				if (Pixel.Equals(InitialColor)) {
					PixelsChanged.Add(fillPixel);
					ColorArray[index] = ReplacementColor;
					pixelsToVisit.Push(new Tuple<int, int>(fillPixel.Item1, fillPixel.Item2 - 1));
					pixelsToVisit.Push(new Tuple<int, int>(fillPixel.Item1, fillPixel.Item2 + 1));
					pixelsToVisit.Push(new Tuple<int, int>(fillPixel.Item1 - 1, fillPixel.Item2));
					pixelsToVisit.Push(new Tuple<int, int>(fillPixel.Item1 + 1, fillPixel.Item2));
				}
			}
		}
	}
}
