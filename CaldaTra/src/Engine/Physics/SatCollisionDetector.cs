/*
 * Runs a separating-axis test between two vertex sets: for each axis it projects both sets and
 * checks whether the two intervals overlap. SATCollisionCheck stops at the first axis without
 * overlap. If every axis overlaps, it returns all per-axis results. FindShortestDisplacement then
 * picks the result with the smallest absolute overlap. One cache list is reused across calls to
 * gather the results.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;

namespace CaldaTra.Engine.Physics
{
	public class SATCollisionDetector
	{
		List<SATAxisOverlapCheckResult> overlapResultCache = null;

		public SATCollisionDetector() 
		{
			overlapResultCache = new List<SATAxisOverlapCheckResult>();
		}

		/// <summary>
		/// Ties keep the earliest axis because the comparison is strict. An empty list returns a
		/// default result with a zero axis and zero overlaps.
		/// </summary>
		public SATAxisOverlapCheckResult FindShortestDisplacement(List<SATAxisOverlapCheckResult> allOverlaps)
		{
			float shortestDist = float.MaxValue;
			SATAxisOverlapCheckResult shortestDist_Result = new SATAxisOverlapCheckResult();
			for (int i = 0; i < allOverlaps.Count; i++)
			{
				SATAxisOverlapCheckResult curOverlapResult = allOverlaps[i];
				if (curOverlapResult.ShortestAbsoluteOverlap < shortestDist)
				{
					shortestDist = curOverlapResult.ShortestAbsoluteOverlap;
					shortestDist_Result = curOverlapResult;
				}
			}

			return shortestDist_Result;
		}

		public bool SATCollisionCheck(
			SATAxisDefinition[] axes, 
			Vector3[] vertsA, 
			Vector3[] vertsB,
			Vector3 posA,
			Vector3 posB,
			out List<SATAxisOverlapCheckResult> allOverlaps)
		{
			bool collisionStatus = true;
			allOverlaps = null;
			// The list handed out is a copy, so clearing the cache on the next call does not empty
			// a list the caller still holds.
			overlapResultCache.Clear();
			for (int i = 0; i < axes.Length; i++)
			{
				SATAxisDefinition curAxis = axes[i];

				AxisWithProjections curProj = GetProjectionsForAxis(curAxis, vertsA, vertsB);
				SATAxisOverlapCheckResult result = new SATAxisOverlapCheckResult(curAxis, curProj, i);
				result.CalculateOverlap();

				// Axis does not overlap, no intersection is possible
				if (!result.DoesOverlap)
				{
					collisionStatus = false;
					break;
				}

				overlapResultCache.Add(result);
			}
			// allOverlaps stays null when a separating axis is found. An empty axes array returns
			// true with an empty list.
			if (collisionStatus)
			{
				allOverlaps = new List<SATAxisOverlapCheckResult>(overlapResultCache);
			}

			return collisionStatus;
		}

		/// <summary>
		/// Projections are plain dot products, so an axis that is not unit length scales all four
		/// bounds by its length. An empty vertex array leaves that shape's bounds at float.MaxValue
		/// and float.MinValue.
		/// </summary>
		private AxisWithProjections GetProjectionsForAxis(SATAxisDefinition axis, Vector3[] vertsA, Vector3[] vertsB)
		{
			float minProjectionA = float.MaxValue;
			float minProjectionB = float.MaxValue;
			float maxProjectionA = float.MinValue;
			float maxProjectionB = float.MinValue;
			int lengthA = vertsA.Length;
			int lengthB = vertsB.Length;
			Vector3 checkAxis = axis.Axis;

			// iterate over all vertecies of shape A
			for (int i = 0; i < lengthA; i++)
			{
				float curDotProj = Vector3.Dot(checkAxis, vertsA[i]);

				if (curDotProj < minProjectionA)
				{
					minProjectionA = curDotProj;
				}

				if (curDotProj > maxProjectionA)
				{
					maxProjectionA = curDotProj;
				}
			}

			// iterate over all vertecies of shape B
			for (int i = 0; i < lengthB; i++)
			{
				float curDotProj = Vector3.Dot(checkAxis, vertsB[i]);

				if (curDotProj < minProjectionB)
				{
					minProjectionB = curDotProj;
				}

				if (curDotProj > maxProjectionB)
				{
					maxProjectionB = curDotProj;
				}
			}

			return new AxisWithProjections(axis, minProjectionA, minProjectionB, maxProjectionA, maxProjectionB);
		}

		private void ProjectOnAxis(Vector3 axis, Vector3[] points, out float min, out float max)
		{
			min = float.MaxValue;
			max = float.MinValue;

			for (int i = 0; i < points.Length; i++)
			{
				float curDotProd = Vector3.Dot(axis, points[i]);
				if (curDotProd < min)
				{
					min = curDotProd;
				}
				if (curDotProd > max)
				{
					max = curDotProd;
				}
			}
		}
	}
}
