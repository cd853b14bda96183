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
		/// Changes tile color and recursively spreads by checking neighbors X and Y
		/// </summary>
		/// <param name="fillPixel">Postion in texture Array that is to be changed</param>
		private void DoPaintBucket(Tuple<int, int> fillPixel) {
			// Bounds are half-open: left and top are included, right and bottom are not.
			if (fillPixel.Item1 < left || fillPixel.Item1 >= right || fillPixel.Item2 < top || fillPixel.Item2 >= bottom) return;

			int rowIndex = (fillPixel.Item2 * totalImageWidth);
			int index = rowIndex + fillPixel.Item1;

			Color Pixel = ColorArray[index];

			// Stops at pixels already filled, which also ends recursion if InitialColor equals
			// ReplacementColor.
			if (Pixel.Equals(ReplacementColor)) return;

			// Recursion: changes color and process neighbors
			if (Pixel.Equals(InitialColor)) {
				// Each call goes up to four levels deeper, so a large single-colour area gives
				// very deep recursion.
				PixelsChanged.Add(fillPixel);
				ColorArray[index] = ReplacementColor;
				DoPaintBucket(new Tuple<int, int>(fillPixel.Item1 + 1, fillPixel.Item2));
				DoPaintBucket(new Tuple<int, int>(fillPixel.Item1 - 1, fillPixel.Item2));
				DoPaintBucket(new Tuple<int, int>(fillPixel.Item1, fillPixel.Item2 + 1));
				DoPaintBucket(new Tuple<int, int>(fillPixel.Item1, fillPixel.Item2 - 1));
			}
		}
	}
}
