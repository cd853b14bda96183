/*
 * Paints a freehand pencil stroke by stamping a brush, a list of pixel offsets in Shape, at each
 * point of the PixelPoints path. Excecute walks the path and stamps points next to the previous
 * one directly. Larger gaps are bridged by FixLine, which steps a Bresenham line and stamps at
 * every step. Each stamp goes through CraftShape, which clips offsets to the frame and image, and
 * then AddPoint, which writes a pixel at most once per stroke and keeps its colour from before the
 * stroke. Undo writes those colours back in one call, and the update methods extend the action
 * state's pencil paths.
 */
using System;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Referencing;
using CaldaTra.MathHelpers;
using System.Collections.Generic;

namespace CaldaTra.Structures {
	public class DrawPointCommand : ICommand {
		/// <summary>
		/// Pointer positions in image pixels, visited in list order.
		/// </summary>
		private List<Tuple<int, int>> PixelPoints;
		private List<Tuple<int, int>> Shape;
		private Color CurrentColor;
		private Color[] ColorArray;
		private ObjectHandle<STexture> CurrentTexture;
		private int ImageWidth;
		private int ImageHeight;
		/// <summary>
		/// Keyed by pixel, so each pixel is recorded once; the value is its colour from before this
		/// stroke.
		/// </summary>
		private Dictionary<Point, Color> PixelsChanged;

		public DrawPointCommand(List<Tuple<int, int>> pixelPoints, List<Tuple<int, int>> shape, int imageWidth, int imageHeight, Color currentColor, ref Color[] colorArray, ObjectHandle<STexture> currentTexture) {
			this.PixelPoints = pixelPoints;
			this.Shape = shape;
			this.CurrentColor = currentColor;
			this.CurrentTexture = currentTexture;
			this.ImageHeight = imageHeight;
			this.ImageWidth = imageWidth;
			this.ColorArray = colorArray;
		}

		public void Excecute() {

			PixelsChanged = new Dictionary<Point, Color>();
			// A null previous point makes IsNextTo return true, so the first point is stamped
			// rather than joined to anything.
			Tuple<int, int> previousPoint = null;
			foreach (Tuple<int, int> currentPoint in PixelPoints) {
				// A jump of more than one pixel in X or Y, such as (3,3) to (5,3), is bridged with
				// a line so the stroke has no gaps.
				if (!IsNextTo(previousPoint, currentPoint)) {
					FixLine(
						new Point(previousPoint.Item1, previousPoint.Item2),
						new Point(currentPoint.Item1, currentPoint.Item2)
						);
				}
				else {
					Point currentPointPoint = new Point(currentPoint.Item1, currentPoint.Item2);
					CraftShape(currentPointPoint);
				}

				previousPoint = currentPoint;
			}
		}

		public void Undo() {
			Dictionary<Point, Color> initialPixels = new Dictionary<Point, Color>();

			Color[] Real = CurrentTexture.Ref.GetColorArrayReference();

			// Points and Colors are filled in the same pass, so their entries stay paired for the
			// single SetColors call.
			Point[] Points = new Point[PixelsChanged.Count];
			Color[] Colors = new Color[PixelsChanged.Count];

			int index = 0;
			foreach (KeyValuePair<Point, Color> changed in PixelsChanged) {
				Point changedPoint = changed.Key;
				int arrayPosition = changedPoint.Y * ImageWidth + changedPoint.X;
				Color Pixel = Real[arrayPosition];
				Color ChangedColor = changed.Value;

				// The texture's current colour is kept, so the next Undo can swap the stroke back
				// in.
				initialPixels[changedPoint] = Pixel;
				Colors[index] = ChangedColor;
				Points[index] = changedPoint;
				index++;
			}
			// The texture call is skipped when the stroke changed no pixel.
			if (Points.Length != 0) CurrentTexture.Ref.SetColors(Points, Colors);

			PixelsChanged = initialPixels;
		}

		private bool IsNextTo(Tuple<int, int> point1, Tuple<int, int> point2) {
			if (point1 == null || point2 == null) return true;
			// Diagonal neighbours count as next to; each coordinate may differ by at most 1.
			return Math.Abs(point1.Item1 - point2.Item1) <= 1 && !(Math.Abs(point1.Item2 - point2.Item2) > 1);
		}

		/// <summary>
		/// Takes a point and paints pixels near the point based on the shape defined
		/// </summary>
		/// <param name="currentPoint">Point that the shape will draw around</param>
		private void CraftShape(Point currentPoint) {
			foreach (Tuple<int, int> shapePoint in Shape) {
				// Brush offsets that would leave the image are dropped, so stamps near an edge are
				// clipped instead of wrapping or going out of range. ImageHeight is the frame's
				// height, so Y is clipped within the frame, and the painted row must lie in the image.
				int frameAbsoluteX = currentPoint.X;
				// With ImageHeight 16 and Y 20, frameAbsoluteY is 4. An offset of +13 gives 17 and
				// is dropped; +2 gives 6 and is kept.
				int frameAbsoluteY = currentPoint.Y % ImageHeight;
				if (frameAbsoluteX + shapePoint.Item1 >= 0 && frameAbsoluteX + shapePoint.Item1 < ImageWidth
					&& frameAbsoluteY + shapePoint.Item2 >= 0 && frameAbsoluteY + shapePoint.Item2 < ImageHeight
					&& currentPoint.Y + shapePoint.Item2 >= 0 && currentPoint.Y + shapePoint.Item2 < ColorArray.Length / ImageWidth) {
					AddPoint(new Point(currentPoint.X + shapePoint.Item1, currentPoint.Y + shapePoint.Item2));
				}
			}
		}

		private void AddPoint(Point currentPoint) {
			// Pixels already painted in this stroke are skipped. Overlapping stamps, and FixLine's
			// repeated start point, therefore blend a translucent colour only once, and the
			// recorded colour stays the one from before the stroke.
			if (!PixelsChanged.ContainsKey(currentPoint)) {
				Color Pixel = ColorArray[currentPoint.Y * ImageWidth + currentPoint.X];
				Color newPixel = CurrentColor;
				if (CurrentColor.A < 255) {
					newPixel = AlphaBlendingHelper.BlendColors(CurrentColor, Pixel);
				}

				// A pixel whose colour would not change is neither written nor recorded, so Undo
				// touches only real changes.
				if (Pixel != newPixel) {
					CurrentTexture.Ref.SetColors(new Point[] { currentPoint }, new Color[] { newPixel });
					PixelsChanged[currentPoint] = Pixel;
				}
			}
		}

		//Bresenham line patch
		private void FixLine(Point lineStartPoint, Point lineEndPoint) {
			// The stepping matches DrawLineCommand: xFactor/yFactor are the diagonal step, and
			// xBump/yBump the straight step along the major axis.
			int width = lineEndPoint.X - lineStartPoint.X;
			int height = lineEndPoint.Y - lineStartPoint.Y;

			int xFactor = 0;
			if (width < 0) xFactor = -1;
			else if (width > 0) xFactor = 1;
			int yFactor = 0;
			if (height < 0) yFactor = -1;
			else if (height > 0) yFactor = 1;

			int xBump = 0;
			if (width < 0) xBump = -1;
			else if (width > 0) xBump = 1;
			int yBump = 0;

			int longestSide = Math.Abs(width);
			int shortestSide = Math.Abs(height);
			if (longestSide <= shortestSide) {
				longestSide = Math.Abs(height);
				shortestSide = Math.Abs(width);
				if (height < 0) yBump = -1;
				else if (height > 0) yBump = 1;
				xBump = 0;
			}

			int numerator = longestSide >> 1;
			int x = lineStartPoint.X;
			int y = lineStartPoint.Y;
			// Both end points are stamped, and AddPoint drops any pixels already painted.
			for (int i = 0; i <= longestSide; i++) {
				Point startPoint = new Point(x, y);
				CraftShape(startPoint);

				numerator += shortestSide;
				if (numerator >= longestSide) {
					numerator -= longestSide;
					x += xFactor;
					y += yFactor;
				}
				else {
					x += xBump;
					y += yBump;
				}
			}
		}

		public void updateActionForDrawState(CurrentActionState action) {
			// Each update appends the latest end point to the action's pencil path and to its
			// preview path.
			action.CurrentPencilBlocks.Add(action.SpriteEndPoint);
			action.CurrentPreviewPencilBlocks.Add(action.PreviewSpriteEndPoint);
		}

		public void updateActionForFinishState(CurrentActionState action) {
			action.CurrentPencilBlocks.Add(action.SpriteEndPoint);
			action.CurrentPreviewPencilBlocks.Add(action.PreviewSpriteEndPoint);
		}
	}
}
