/*
 * Fills the rectangle spanned by two opposite corners, both included, as an undoable command.
 * Excecute draws nothing unless both corners lie inside the image. Otherwise it walks every pixel
 * from the start corner toward the end corner, writing CurrentColor, or a blend for translucent
 * colours, and recording each pixel's colour from ColorArray before the write. Undo writes the
 * recorded colours back and keeps the overwritten ones in their place.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.MathHelpers;
using System.Collections.Generic;

namespace CaldaTra.Structures {
	public class DrawSquareCommand : ICommand {
		private Tuple<int, int> SquareStartPoint;
		private Tuple<int, int> SquareEndPoint;
		private Color CurrentColor;
		private Color[] ColorArray;
		private ObjectHandle<STexture> CurrentTexture;
		private int ImageWidth;
		private int ImageHeight;
		/// <summary>
		/// The list starts empty, so Undo before any Excecute does nothing.
		/// </summary>
		private List<Tuple<Point[], Color[]>> PixelsChanged = new List<Tuple<Point[], Color[]>>();

		public DrawSquareCommand(Tuple<int, int> squareStartPoint, Tuple<int, int> squareEndPoint, int imageWidth, int imageHeight, Color currentColor, ref Color[] colorArray, ObjectHandle<STexture> currentTexture) {
			this.SquareStartPoint = squareStartPoint;
			this.SquareEndPoint = squareEndPoint;
			this.CurrentColor = currentColor;
			this.ColorArray = colorArray;
			this.CurrentTexture = currentTexture;
			this.ImageHeight = imageHeight;
			this.ImageWidth = imageWidth;
		}

		public void Excecute() {
			if (SquareStartPoint.Item1 < 0 || SquareStartPoint.Item1 >= ImageWidth
				|| SquareStartPoint.Item2 < 0 || SquareStartPoint.Item2 >= ImageHeight)
				return;

			if (SquareEndPoint.Item1 < 0 || SquareEndPoint.Item1 >= ImageWidth
				|| SquareEndPoint.Item2 < 0 || SquareEndPoint.Item2 >= ImageHeight)
				return;

			PixelsChanged = new List<Tuple<Point[], Color[]>>();

			// The spans are made positive and their signs kept as the step, so corners may be
			// given in any order. For start (5,2) and end (3,3), changeInX is 2 with spacingX -1
			// and changeInY is 1 with spacingY 1. That covers columns 5, 4 and 3 on rows 2 and 3,
			// six pixels in all.
			int changeInX = SquareEndPoint.Item1 - SquareStartPoint.Item1;
			int spacingX = 1;
			int changeInY = SquareEndPoint.Item2 - SquareStartPoint.Item2;
			int spacingY = 1;

			if (changeInX < 0) {
				changeInX = -changeInX;
				spacingX = -1;
			}
			if (changeInY < 0) {
				changeInY = -changeInY;
				spacingY = -1;
			}

			for (int y = 0; y <= changeInY; y++) {
				for (int x = 0; x <= changeInX; x++) {
					int xPosition = SquareStartPoint.Item1 + x * spacingX;
					int yPosition = SquareStartPoint.Item2 + y * spacingY;


					Point startPoint = new Point(xPosition, yPosition);
					Color Pixel = ColorArray[startPoint.Y * ImageWidth + startPoint.X];
					Tuple<Point[], Color[]> previousPixel = new Tuple<Point[], Color[]>(new Point[] { startPoint }, new Color[] { Pixel });

					Color newPixel = CurrentColor;
					// Translucent colours are blended over the existing pixel; opaque ones replace
					// it.
					if (CurrentColor.A < 255) {
						newPixel = AlphaBlendingHelper.BlendColors(CurrentColor, Pixel);
					}
					Tuple<Point[], Color[]> changedPixel = new Tuple<Point[], Color[]>(new Point[] { startPoint }, new Color[] { newPixel });


					CurrentTexture.Ref.SetColors(changedPixel.Item1, changedPixel.Item2);
					// Each pixel gets its own entry holding its colour from before the write.
					PixelsChanged.Add(previousPixel);
				}
			}
		}

		public void Undo() {
			List<Tuple<Point[], Color[]>> initialPixels = new List<Tuple<Point[], Color[]>>();

			foreach (Tuple<Point[], Color[]> changed in PixelsChanged) {
				int index = (changed.Item1[0].Y * ImageWidth) + changed.Item1[0].X;

				// The texture's current colour is saved before the recorded one is written, and
				// the saved list replaces PixelsChanged, so another Undo swaps them back.
				Color[] Real = CurrentTexture.Ref.GetColorArrayReference();
				Color Pixel = Real[index];

				initialPixels.Add(new Tuple<Point[], Color[]>(changed.Item1, new Color[] { Pixel }));
				CurrentTexture.Ref.SetColors(changed.Item1, changed.Item2);
			}

			PixelsChanged = initialPixels;
		}

		/// <summary>
		/// The corners are fixed at construction, so the action state is not used.
		/// </summary>
		public void updateActionForDrawState(CurrentActionState action) {
		}

		public void updateActionForFinishState(CurrentActionState action) {
		}
	}
}
