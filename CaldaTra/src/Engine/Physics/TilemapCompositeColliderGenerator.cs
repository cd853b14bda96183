/*
 * Builds outline edges for a set of solid tiles. Each tile is a unit square centered on its grid
 * point. Its four edges are toggled in a set, so an edge shared by two tiles cancels and only the
 * outer boundary remains. The remaining edges are then chained end to start, and collinear
 * neighbors are merged into longer lines, returned as start/end tuples.
 */
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using System.Collections.Generic;
using System.Linq;

namespace CaldaTra.Engine.Physics
{
	public class TilemapCompositeColliderGenerator
	{
		private struct InternalColliderLine
		{
			public Vector2 Start;
			public Vector2 End;

			public InternalColliderLine(Vector2 start, Vector2 end)
			{
				Start = start;
				End = end;
			}

			/// <summary>
			/// Equality ignores direction because two neighbors generate the same edge in opposite
			/// directions. Tile (0,0) top runs (-0.5,0.5)-&gt;(0.5,0.5); tile (0,1) bottom runs
			/// (0.5,0.5)-&gt;(-0.5,0.5).
			/// </summary>
			public override bool Equals(object obj)
			{
				if (obj is InternalColliderLine)
				{
					InternalColliderLine other = (InternalColliderLine)obj;
					return (Start.Equals(other.Start) && End.Equals(other.End)) ||
						(Start.Equals(other.End) && End.Equals(other.Start));
				}

				return false;
			}

			public override int GetHashCode()
			{
				// Bitwise AND is order-independent, so reversed lines that are equal also share a
				// hash code.
				return Start.GetHashCode() & End.GetHashCode();
			}
		}

		private class Pair<T, U>
		{
			public T A;
			public U B;

			public Pair(T a, U b)
			{
				A = a;
				B = b;
			}
		}

		public List<System.Tuple<Vector2, Vector2>> GetEdgeColliderLines(
			Dictionary<Point, ObjectHandle<CTileMapTile>> collidableTiles)
		{
			Dictionary<Point, ObjectHandle<CTileMapTile>> tilesToCheck = collidableTiles;
			List<Point> tileKeys = tilesToCheck.Keys.ToList();

			HashSet<InternalColliderLine> internalColliders = new HashSet<InternalColliderLine>();
			for (int i = 0; i < tileKeys.Count; i++)
			{
				Point curKey = tileKeys[i];
				CTileMapTile tileRef = tilesToCheck[curKey].Ref;

				float leftX = curKey.X - 0.5f;
				float rightX = leftX + 1;
				float bottomY = curKey.Y - 0.5f;
				float topY = bottomY + 1;

				// Edges wind top left-to-right, right top-to-bottom, bottom right-to-left and left
				// bottom-to-top. Along an outline, each edge's End is therefore the next edge's
				// Start.
				InternalColliderLine topLine = new InternalColliderLine(
					new Vector2(leftX, topY), new Vector2(rightX, topY));
				if (!internalColliders.Add(topLine))
				{
					internalColliders.Remove(topLine);
				}
				InternalColliderLine bottomLine = new InternalColliderLine(
					new Vector2(rightX, bottomY), new Vector2(leftX, bottomY));
				if (!internalColliders.Add(bottomLine))
				{
					internalColliders.Remove(bottomLine);
				}
				InternalColliderLine leftLine = new InternalColliderLine(
					new Vector2(leftX, bottomY), new Vector2(leftX, topY));
				if (!internalColliders.Add(leftLine))
				{
					internalColliders.Remove(leftLine);
				}
				InternalColliderLine rightLine = new InternalColliderLine(
					new Vector2(rightX, topY), new Vector2(rightX, bottomY));
				if (!internalColliders.Add(rightLine))
				{
					internalColliders.Remove(rightLine);
				}
			}

			List<InternalColliderLine> colliderLines = internalColliders.ToList();

			for (int i = 0; i < colliderLines.Count; i++)
			{
				InternalColliderLine curLine = colliderLines[i];

				for (int k = 0; k < colliderLines.Count; k++)
				{
					InternalColliderLine check = colliderLines[k];
					// Merges only when check continues the same horizontal or vertical line.
					// Example: the top edges of tiles (0,0) and (1,0) become
					// (-0.5,0.5)->(1.5,0.5). The i-- revisits the extended line so it can absorb
					// further pieces.
					if (check.Start == curLine.End)
					{
						if ((curLine.Start.X == curLine.End.X && curLine.End.X == check.End.X)
							|| (curLine.Start.Y == curLine.End.Y && curLine.End.Y == check.End.Y))
						{
							curLine.End = check.End;
							colliderLines[i] = curLine;

							colliderLines.RemoveAt(k);
							i--;
							break;
						}
					}
				}
			}

			return colliderLines.Select(a => new System.Tuple<Vector2, Vector2>(a.Start, a.End)).ToList();
		}
	}
}
