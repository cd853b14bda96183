/*
 * Paints a filled circle into a texture as an undoable command, clipped to the image and to the
 * frame cell that holds the centre. DrawCircle traces the circle with the midpoint algorithm,
 * Plot4points turns each step into mirrored rows, and HorizontalLine records every covered pixel
 * with its colour from ColorArray. Excecute then writes the new colours to the texture. Undo puts
 * the recorded colours back, and the update methods refresh Radius from the action state before
 * the next Excecute.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.MathHelpers;

namespace CaldaTra.Structures {
	public class DrawCircleCommand : ICommand {
		private ObjectHandle<STexture> CurrentTexture;
		private List<Tuple<Point[], Color[]>> PixelsChanged;
		private List<Tuple<Point[], Color[]>> NewPixels;
		private Tuple<int, int> CircleStartPoint;
		private int Radius;
		private int FrameWidth;
		private int FrameHeight;
		private int FrameX;
		private int FrameY;
		private Color[] ColorArray;
		private Color CurrentColor;
		private int ImageWidth;

		public DrawCircleCommand(Tuple<int, int> circleStartPoint, int radius, int imageWidth, ref Color[] colorArray, Color currentColor, ObjectHandle<STexture> currentTexture, int frameWidth, int frameHeight) {
			this.CurrentTexture = currentTexture;
			this.CircleStartPoint = circleStartPoint;
			this.Radius = radius;
			this.ImageWidth = imageWidth;
			this.ColorArray = colorArray;
			this.CurrentColor = currentColor;
			this.FrameWidth = frameWidth;
			this.FrameHeight = frameHeight;
			// This is the frame cell holding the centre, found by integer division: with
			// FrameWidth 16, a centre at X 40 lies in column 2. Pixels outside this cell are never
			// recorded or painted.
			this.FrameX = circleStartPoint.Item1 / FrameWidth;
			this.FrameY = circleStartPoint.Item2 / FrameHeight;
		}

		public void Excecute() {
			// DrawCircle records the old colours; SetColors below writes and uploads the new ones.
			DrawCircle(CircleStartPoint.Item1, CircleStartPoint.Item2, Radius);

			foreach (Tuple<Point[], Color[]> changed in PixelsChanged) {
				Color newPixel = CurrentColor;
				if (CurrentColor.A < 255) {
					// The blend mixes over the colour recorded before drawing, so a translucent
					// colour is applied once per pixel; opaque colours replace it.
					newPixel = AlphaBlendingHelper.BlendColors(CurrentColor, changed.Item2[0]);
				}

				CurrentTexture.Ref.SetColors(changed.Item1, new Color[] { newPixel });
			}
		}

		public void Undo() {
			List<Tuple<Point[], Color[]>> initialPixels = new List<Tuple<Point[], Color[]>>();

			// Before restoring, the texture's current colour at each pixel is saved, and
			// PixelsChanged is replaced by those, so a second Undo swaps the circle back in.
			Color[] Real = CurrentTexture.Ref.GetColorArrayReference();
			foreach (Tuple<Point[], Color[]> changed in PixelsChanged) {
				int index = (changed.Item1[0].Y * ImageWidth) + changed.Item1[0].X;
				Color Pixel = Real[index];
				initialPixels.Add(new Tuple<Point[], Color[]>(changed.Item1, new Color[] { Pixel }));
				CurrentTexture.Ref.SetColors(changed.Item1, changed.Item2);
			}

			PixelsChanged = initialPixels;
		}

		private void DrawCircle(int centerX, int centerY, int radius) {
			NewPixels = new List<Tuple<Point[], Color[]>>();
			// d is the midpoint error: each step up adds 2y+1 (old y plus new y), and each step
			// inward subtracts 2x-1. For radius 1, d starts at -1 and the first pass raises it to
			// 0. That pass plots row cy from cx-1 to cx+1, then single pixels above and below, and
			// drops x to 0, so the loop ends with a 5-pixel plus shape.
			int d = -radius;
			int x = radius;
			int y = 0;
			while (x >= y) {
				int lastY = y;
				d += y;
				y++;
				d += y;
				Plot4points(centerX, centerY, x, lastY);
				if (d >= 0) {
					if (x != lastY) {
						Plot4points(centerX, centerY, lastY, x);
					}
					d -= x;
					x--;
					d -= x;
				}
			}
			PixelsChanged = NewPixels;
		}
		private void Plot4points(int centerX, int centerY, int x, int y) {
			HorizontalLine(centerX - x, centerY + y, centerX + x);
			if (y != 0) {
				HorizontalLine(centerX - x, centerY - y, centerX + x);
			}
		}
		private void HorizontalLine(int startX, int startY, int endX) {
			int startRow = startY * ImageWidth;
			for (int i = startX; i <= endX; ++i) {
				Point pixelToChange = new(i, startY);
				if (pixelToChange.X / FrameWidth == FrameX && pixelToChange.Y / FrameHeight == FrameY) {
					// The frame check alone lets X -1 through, since -1 / FrameWidth truncates to
					// 0; this bounds check drops it. ColorArray.Length / ImageWidth is the image's
					// row count.
					if (pixelToChange.X < ImageWidth && pixelToChange.X >= 0 && pixelToChange.Y < ColorArray.Length / ImageWidth && pixelToChange.Y >= 0) {
						int colorArrayPosition = startRow + i;
						Tuple<Point[], Color[]> initialPixel = new(new Point[] { pixelToChange }, new Color[] { ColorArray[colorArrayPosition] });
						NewPixels.Add(initialPixel);
					}
				}
			}
		}

		public void updateActionForDrawState(CurrentActionState action) {
			// The radius is recomputed from the action so the next Excecute draws at the current
			// size; draw and finish states behave alike.
			action.CalculateRadius();
			Radius = action.Radius;
		}

		public void updateActionForFinishState(CurrentActionState action) {
			action.CalculateRadius();
			Radius = action.Radius;
		}
	}
}
