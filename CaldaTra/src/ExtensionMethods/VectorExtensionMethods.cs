/*
 * Snaps a Vector2 to a unit direction along X, along Y, or along whichever axis has the larger
 * magnitude. The result is always one of the static vectors built once in the static constructor,
 * with up being positive Y. When the chosen component is zero, defaultDirection is returned
 * instead. The one-argument overloads pass the zero vector as that default.
 */
using Microsoft.Xna.Framework;
using System;

namespace CaldaTra.ExtensionMethods
{
	public static class VectorExtensionMethods
	{
		private static readonly Vector2 defaultEmptyVector2;
		private static readonly Vector2 left;
		private static readonly Vector2 right;
		private static readonly Vector2 up;
		private static readonly Vector2 down;
		private static readonly Vector2 upleft;
		private static readonly Vector2 upright;
		private static readonly Vector2 downleft;
		private static readonly Vector2 downright;

		static VectorExtensionMethods()
		{
			defaultEmptyVector2 = new Vector2(0, 0);
			left = new Vector2(-1, 0);
			right = new Vector2(1, 0);
			// Positive Y is treated as up and negative Y as down.
			up = new Vector2(0, 1);
			down = new Vector2(0, -1);
			upleft = new Vector2(-1, 1);
			// The diagonals are normalized to length one, about (-0.707, 0.707) for upleft.
			upleft.Normalize();
			upright = new Vector2(1, 1);
			upright.Normalize();
			downleft = new Vector2(-1, -1);
			downleft.Normalize();
			downright = new Vector2(1, -1);
			downright.Normalize();
		}

		public static Vector2 SnapToX(this Vector2 a)
		{
			// Zero X input gives (0,0) here.
			return a.SnapToX(defaultEmptyVector2);
		}

		public static Vector2 SnapToX(this Vector2 a, Vector2 defaultDirection)
		{
			if (a.X < 0)
			{
				return left;
			}
			else if (0 < a.X)
			{
				return right;
			}
			return defaultDirection;
		}

		public static Vector2 SnapToY(this Vector2 a)
		{
			return a.SnapToY(defaultEmptyVector2);
		}

		public static Vector2 SnapToY(this Vector2 a, Vector2 defaultDirection)
		{
			if (a.Y < 0)
			{
				return down;
			}
			else if (0 < a.Y)
			{
				return up;
			}
			return defaultDirection;
		}

		public static Vector2 SnapToCardinalXY(this Vector2 a)
		{
			return a.SnapToCardinalXY(defaultEmptyVector2);
		}

		public static Vector2 SnapToCardinalXY(this Vector2 a, Vector2 defaultDirection)
		{
			float xAbs = Math.Abs(a.X);
			float yAbs = Math.Abs(a.Y);
			// Ties go to X: for (-3,3), xAbs 3 >= yAbs 3, so the result is left.
			if (xAbs >= yAbs)
			{
				// X is bigger than Y
				if (a.X < 0)
				{
					return left;
				}
				else if (0 < a.X)
				{
					return right;
				}
			}
			else if (yAbs > xAbs)
			{
				//Y is bigger than X
				if (a.Y < 0)
				{
					return down;
				}
				else if (0 < a.Y)
				{
					return up;
				}
			}
			// Reached when the dominant component is zero; for (0,0) the X branch is taken,
			// neither sign test passes, and the default is returned.
			return defaultDirection;
		}
	}
}
