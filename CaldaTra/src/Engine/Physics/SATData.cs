/*
 * Holds per-axis data for separating-axis tests: an axis definition, the min and max projections
 * of shapes A and B on it, and a result that turns those two intervals into overlap amounts. A
 * detector builds AxisWithProjections, wraps it in SATAxisOverlapCheckResult, then calls
 * CalculateOverlap. That call fills the overlap fields the constructor zeroes.
 */
using Microsoft.Xna.Framework;

namespace CaldaTra.Engine.Physics
{
	public struct SATAxisOverlapCheckResult
	{
		public SATAxisDefinition Axis;
		public AxisWithProjections Projections;
		public int IndexOfOverlap;
		public float ShortestAbsoluteOverlap;
		public float LongestAbsoluteOverlap;
		public float ShortestDirectionalOverlap;
		public float LongestDirectionalOverlap;
		public bool AContainsB;
		public bool BContainsA;
		public bool DoesOverlap;
		public bool ShortestIsAToRight;

		public SATAxisOverlapCheckResult(SATAxisDefinition axis, AxisWithProjections projections, int indexOfOverlap)
		{
			Axis = axis;
			Projections = projections;
			IndexOfOverlap = indexOfOverlap;

			DoesOverlap = false;
			ShortestAbsoluteOverlap = 0;
			LongestAbsoluteOverlap = 0;
			ShortestDirectionalOverlap = 0;
			LongestDirectionalOverlap = 0;
			AContainsB = false;
			BContainsA = false;
			ShortestIsAToRight = false;
		}

		/// <summary>
		/// Negates only the X and Y of the axis, leaving Z, and flips the sign of both directional
		/// overlaps. An axis marked EnforceDirection is rejected before anything is changed.
		/// </summary>
		public void FlipDirection()
		{
			Vector3 axis = Axis.Axis;
			axis = new Vector3(-axis.X, -axis.Y, axis.Z);

			if (Axis.EnforceDirection)
			{
				throw new System.NotSupportedException("shruuuuuuuuuug");
			}

			ShortestDirectionalOverlap *= -1f;
			LongestDirectionalOverlap *= -1f;

			Axis.Axis = axis;
		}

		public void CalculateOverlap()
		{
			float minA = Projections.MinA;
			float maxA = Projections.MaxA;
			float minB = Projections.MinB;
			float maxB = Projections.MaxB;

			float actualMin = System.Math.Max(minA, minB);
			float actualMax = System.Math.Min(maxA, maxB);

			// Intervals that only touch, such as maxA equal to minB, count as separated.
			if (maxA <= minB || minA >= maxB)
			{
				ShortestAbsoluteOverlap = 0;
				LongestAbsoluteOverlap = 0;
				ShortestIsAToRight = false;
				DoesOverlap = false;
				return;
			}

			DoesOverlap = true;
			float absoluteFlockingMinMax = System.Math.Abs(
				System.Math.Max(actualMin, actualMax) - System.Math.Min(actualMin, actualMax));

			// Containment uses strict inequalities, so intervals sharing an endpoint are not
			// marked as containing each other.
			AContainsB = minA > minB && maxA < maxB;
			BContainsA = minB > minA && maxB < maxA;

			// There are two candidate pushes. maxB - minA is positive and moves A along the axis
			// past B's max; minB - maxA is negative and moves A against the axis past B's min. The
			// smaller magnitude wins. Example: A=[5,9], B=[3,6] gives 1 and -6, so the shortest is
			// 1 with A to the right. A=[0,4], B=[3,6] gives 6 and -1, so the shortest directional
			// overlap is -1.
			float absoluteOverlapNormal = maxB - minA;
			float absoluteOverlapSpan = minB - maxA;

			float absNormal = System.Math.Abs(absoluteOverlapNormal);
			float absSpan = System.Math.Abs(absoluteOverlapSpan);

			if (AContainsB || BContainsA)
			{
				if (absNormal <= absSpan)
				{
					ShortestIsAToRight = true;
					ShortestAbsoluteOverlap = absNormal;
					LongestAbsoluteOverlap = absSpan;
					ShortestDirectionalOverlap = absoluteOverlapNormal;
					LongestDirectionalOverlap = absoluteOverlapSpan;
				}
				else
				{
					ShortestIsAToRight = false;
					ShortestAbsoluteOverlap = absSpan;
					LongestAbsoluteOverlap = absNormal;
					ShortestDirectionalOverlap = absoluteOverlapSpan;
					LongestDirectionalOverlap = absoluteOverlapNormal;
				}

				return;
			}

			if (absNormal <= absSpan)
			{
				ShortestIsAToRight = true;
				ShortestAbsoluteOverlap = absNormal;
				LongestAbsoluteOverlap = absSpan;
				ShortestDirectionalOverlap = absoluteOverlapNormal;
				LongestDirectionalOverlap = absoluteOverlapSpan;
			}
			else
			{
				ShortestIsAToRight = false;
				ShortestAbsoluteOverlap = absSpan;
				LongestAbsoluteOverlap = absNormal;
				ShortestDirectionalOverlap = absoluteOverlapSpan;
				LongestDirectionalOverlap = absoluteOverlapNormal;
			}
		}
	}

	public struct AxisWithProjections
	{
		public SATAxisDefinition Axis;
		public float MinA;
		public float MinB;
		public float MaxA;
		public float MaxB;

		public AxisWithProjections(SATAxisDefinition axis, float minA, float minB, float maxA, float maxB)
		{
			Axis = axis;
			MinA = minA;
			MinB = minB;
			MaxA = maxA;
			MaxB = maxB;
		}
	}

	public struct SATAxisDefinition
	{
		public Vector3 Axis;
		public bool EnforceDirection;
		public bool IsPointingAtA;

		public SATAxisDefinition(Vector3 axis)
		{
			Axis = axis;
			EnforceDirection = false;
			IsPointingAtA = false;
		}

		public SATAxisDefinition(
			Vector3 axis,
			bool enforceDirection,
			bool isPointingAtA)
		{
			Axis = axis;
			EnforceDirection = enforceDirection;
			IsPointingAtA = isPointingAtA;
		}
	}
}
