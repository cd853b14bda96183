/*
 * Holds a debug snapshot of a separating-axis test: whether a collision was found, a center point,
 * and one record per tested axis with both shapes' projected intervals. An axis record can be
 * built from an SATAxisOverlapCheckResult or from raw values. Both constructors also rescale the
 * intervals to fractions of their combined range, so A and B can be drawn on one shared bar.
 */
using Microsoft.Xna.Framework;
using System;

namespace CaldaTra.Engine.Physics
{
	public struct DebugSATCollisionResolution
	{
		public bool CollisionFound;
		public Vector3 CollisionCenter;
		public DebugSATAxisCalculation[] ProjectedAxes;

		public DebugSATCollisionResolution(
			bool collisionFound,
			Vector3 collisionCenter,
			DebugSATAxisCalculation[] projectedAxes)
		{
			CollisionFound = collisionFound;
			CollisionCenter = collisionCenter;
			ProjectedAxes = projectedAxes;
		}
	}

	public struct DebugSATAxisCalculation
	{
		public Vector3 Axis;
		public int OverlapDirection;
		public float OverlapAmount;
		public float MinA;
		public float MaxA;
		public float MinB;
		public float MaxB;
		public bool DirectionEnforced;
		public bool IsChosenAxis;
		public bool IsInvalidated;

		public float AbsoluteMin;
		public float AbsoluteMax;
		public float AbsoluteSpan;

		public float PercMinA;
		public float PercMaxA;
		public float PercMinB;
		public float PercMaxB;

		public DebugSATAxisCalculation(SATAxisOverlapCheckResult overlapCheck)
		{
			Axis = overlapCheck.Axis.Axis;

			// A zero shortest overlap is reported as direction 1.
			OverlapDirection = overlapCheck.ShortestDirectionalOverlap < 0 ? -1 : 1;
			OverlapAmount = overlapCheck.ShortestAbsoluteOverlap;

			DirectionEnforced = overlapCheck.Axis.EnforceDirection;
			// When built from a check result both flags start cleared; only the other constructor
			// takes them as arguments.
			IsChosenAxis = false;
			IsInvalidated = false;

			MinA = overlapCheck.Projections.MinA;
			MinB = overlapCheck.Projections.MinB;
			MaxA = overlapCheck.Projections.MaxA;
			MaxB = overlapCheck.Projections.MaxB;

			// percentile stuff :3
			AbsoluteMin = Math.Min(MinA, MinB);
			AbsoluteMax = Math.Max(MaxA, MaxB);
			AbsoluteSpan = AbsoluteMax - AbsoluteMin;

			// Example: A=[0,4] and B=[3,6] give a span of 6, so A covers 0 to 0.67 and B covers
			// 0.5 to 1. If all four bounds coincide, the span is zero and these float divisions
			// yield NaN.
			PercMinA = (MinA - AbsoluteMin) / AbsoluteSpan;
			PercMaxA = (MaxA - AbsoluteMin) / AbsoluteSpan;

			PercMinB = (MinB - AbsoluteMin) / AbsoluteSpan;
			PercMaxB = (MaxB - AbsoluteMin) / AbsoluteSpan;
		}

		public DebugSATAxisCalculation(Vector3 axis, int overlapDirection, float overlapAmount,
			float minA, float maxA, float minB, float maxB, bool directionEnforced, bool isChosenAxis, bool isInvalidated)
		{
			Axis = axis;
			OverlapDirection = overlapDirection;
			OverlapAmount = overlapAmount;
			MinA = minA;
			MaxA = maxA;
			MinB = minB;
			MaxB = maxB;
			DirectionEnforced = directionEnforced;
			IsChosenAxis = isChosenAxis;
			IsInvalidated = isInvalidated;

			// percentile stuff :3
			AbsoluteMin = Math.Min(MinA, MinB);
			AbsoluteMax = Math.Max(MaxA, MaxB);
			AbsoluteSpan = AbsoluteMax - AbsoluteMin;

			PercMinA = (MinA - AbsoluteMin) / AbsoluteSpan;
			PercMaxA = (MaxA - AbsoluteMin) / AbsoluteSpan;

			PercMinB = (MinB - AbsoluteMin) / AbsoluteSpan;
			PercMaxB = (MaxB - AbsoluteMin) / AbsoluteSpan;
		}
	}
}
