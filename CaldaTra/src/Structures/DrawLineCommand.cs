/*
 * Draws a one-pixel straight line between two image points as an undoable command. Excecute walks
 * the pixels with Bresenham's integer stepping and writes each pixel to the texture as it goes.
 * Before each write it records the pixel's colour in ColorArray, so Undo can put those colours
 * back and keep the overwritten ones for a later swap. The update methods leave the command
 * unchanged.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.MathHelpers;
using System.Collections.Generic;

namespace CaldaTra.Structures {
	public class DrawLineCommand : ICommand {
		private Tuple<int, int> LineStartPoint;
		private Tuple<int, int> LineEndPoint;
		private Color CurrentColor;
		private Color[] ColorArray;
		private ObjectHandle<STexture> CurrentTexture;
		private int ImageWidth;
		private int ImageHeight;
		private List<Tuple<Point[], Color[]>> PixelsChanged;

		public DrawLineCommand(Tuple<int, int> lineStartPoint, Tuple<int, int> lineEndPoint, int imageWidth, int imageHeight, Color currentColor, ref Color[] colorArray, ObjectHandle<STexture> currentTexture) {
			this.LineStartPoint = lineStartPoint;
			this.LineEndPoint = lineEndPoint;
			this.CurrentColor = currentColor;
			this.ColorArray = colorArray;
			this.CurrentTexture = currentTexture;
			this.ImageHeight = imageHeight;
			this.ImageWidth = imageWidth;
		}

		public void Excecute() {
			// If either end lies outside the image nothing is drawn and PixelsChanged stays empty.
			PixelsChanged = new List<Tuple<Point[], Color[]>>();
			if (LineStartPoint.Item1 < 0 || LineStartPoint.Item1 >= ImageWidth || LineStartPoint.Item2 < 0 || LineStartPoint.Item2 >= ImageHeight)
				return;

			if (LineEndPoint.Item1 < 0 || LineEndPoint.Item1 >= ImageWidth || LineEndPoint.Item2 < 0 || LineEndPoint.Item2 >= ImageHeight)
				return;

			PixelsChanged = new List<Tuple<Point[], Color[]>>();

			int width = LineEndPoint.Item1 - LineStartPoint.Item1;
			int height = LineEndPoint.Item2 - LineStartPoint.Item2;

			// longestSide is the length along the major axis and sets the pixel count to
			// longestSide + 1; shortestSide is added to the error term on every step.
			var longestSide = Math.Abs(width);
			var shortestSide = Math.Abs(height);

			// dx1/dy1 form the diagonal step, and dx2/dy2 the straight step along the major axis,
			// which starts as X.
			var dx1 = 0;
			if (width < 0) dx1 = -1;
			else if (width > 0) dx1 = 1;
			var dy1 = 0;
			if (height < 0) dy1 = -1;
			else if (height > 0) dy1 = 1;
			var dx2 = 0;
			if (width < 0) dx2 = -1;
			else if (width > 0) dx2 = 1;
			var dy2 = 0;
			// When the line is at least as tall as it is wide, Y becomes the major axis and the
			// straight step moves only in Y; a 45-degree line also takes this branch.
			if (longestSide <= shortestSide) {
				longestSide = Math.Abs(height);
				shortestSide = Math.Abs(width);
				if (height < 0) dy2 = -1;
				else if (height > 0) dy2 = 1;
				dx2 = 0;
			}

			// Starting the error at half the major length centres the diagonal steps. For (0,0) to
			// (4,2) the numerator starts at 2. It then reaches 4 (diagonal to (1,1), back to 0), 2
			// (straight to (2,1)), 4 (diagonal to (3,2)) and 2 (straight to (4,2)), giving five
			// pixels that end on the end point.
			var numerator = longestSide >> 1;
			var x = LineStartPoint.Item1;
			var y = LineStartPoint.Item2;
			// A zero-length line still runs once and plots its start point.
			for (var i = 0; i <= longestSide; i++) {
				Point startPoint = new Point(x, y);
				Color Pixel = ColorArray[(startPoint.Y * ImageWidth) + startPoint.X];
				Tuple<Point[], Color[]> previousPixel = new Tuple<Point[], Color[]>(new Point[] { startPoint }, new Color[] { Pixel });

				Color newPixel = CurrentColor;
				if (CurrentColor.A < 255) {
					newPixel = AlphaBlendingHelper.BlendColors(CurrentColor, Pixel);
				}
				Tuple<Point[], Color[]> changedPixel = new Tuple<Point[], Color[]>(new Point[] { startPoint }, new Color[] { newPixel });

				CurrentTexture.Ref.SetColors(changedPixel.Item1, changedPixel.Item2);
				// The old colour is kept, not the new one, because that is what Undo writes back.
				PixelsChanged.Add(previousPixel);

				numerator += shortestSide;
				if (numerator >= longestSide) {
					numerator -= longestSide;
					x += dx1;
					y += dy1;
				}
				else {
					x += dx2;
					y += dy2;
				}
			}
		}

		/// <summary>
		/// Undo reads the texture's current colours before restoring and stores them in
		/// PixelsChanged, so a second Undo swaps the line back in.
		/// </summary>
		public void Undo() {
			List<Tuple<Point[], Color[]>> initialPixels = new List<Tuple<Point[], Color[]>>();

			Color[] Real = CurrentTexture.Ref.GetColorArrayReference();
			foreach (Tuple<Point[], Color[]> changed in PixelsChanged) {
				int index = (changed.Item1[0].Y * ImageWidth) + changed.Item1[0].X;
				Color Pixel = Real[index];
				initialPixels.Add(new Tuple<Point[], Color[]>(changed.Item1, new Color[] { Pixel }));
				CurrentTexture.Ref.SetColors(changed.Item1, changed.Item2);
			}

			PixelsChanged = initialPixels;
		}

		/// <summary>
		/// The end points are fixed at construction, so the action state is not read.
		/// </summary>
		public void updateActionForDrawState(CurrentActionState action) {
		}

		public void updateActionForFinishState(CurrentActionState action) {
		}
	}
}
