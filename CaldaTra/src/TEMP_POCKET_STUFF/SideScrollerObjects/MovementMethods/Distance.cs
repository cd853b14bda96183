using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Referencing;
using System;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods
{
	/// <summary>
	/// Planar distance helpers that use only the X and Y of positions.
	/// </summary>
	internal static class Distance
	{
		/// <summary>
		/// Calculates the euclidean path distance for the transform specified
		/// and the X,Y values specified in startingPosition
		/// </summary>
		/// <param name="transform"></param>
		/// <param name="startingPosition"></param>
		/// <returns></returns>
		public static float calculateAgainstTransform(ObjectHandle<CTransform> transform, Vector2 startingPosition)
		{
			// A null transform is measured from (1, 1) rather than throwing.
			Vector2 cTransformPosition = getPosition(transform);

			// The Y difference is taken in reverse order, which does not change the result because
			// it is squared.
			Vector2 distanceOnAxis = new Vector2(startingPosition.X - cTransformPosition.X,
													cTransformPosition.Y - startingPosition.Y);

			float distance = (float)System.Math.Sqrt(distanceOnAxis.X * distanceOnAxis.X + distanceOnAxis.Y * distanceOnAxis.Y); // euclidean distance
			return distance;
		}


		/// <summary>
		/// General method to calculate distance between two vectors
		/// </summary>
		/// <param name="otherEntitiesPosition"></param>
		/// <param name="thisEntitiesPosition"></param>
		/// <returns></returns>
		public static float calculateWithVectors(Vector2 otherEntitiesPosition, Vector2 thisEntitiesPosition)
		{
			Vector2 distanceOnAxis = new Vector2(otherEntitiesPosition.X - thisEntitiesPosition.X,
													otherEntitiesPosition.Y - thisEntitiesPosition.Y);
			float distance = (float)System.Math.Sqrt(distanceOnAxis.X * distanceOnAxis.X + distanceOnAxis.Y * distanceOnAxis.Y); // euclidean distance
			return distance;
		}

		/// <summary>
		/// What comparer and vectorizer for distance calculations has to use
		/// </summary>
		/// <param name="transform"></param>
		/// <returns></returns>
		public static Vector2 getPosition(ObjectHandle<CTransform> transform)
		{
			if(transform != null)
			{
				return new Vector2(transform.Ref.Position.X, transform.Ref.Position.Y);
			}

			// Fallback position when no transform is given; callers cannot tell it apart from a
			// real position at (1, 1).
			return new Vector2(1.0f, 1.0f);
		}
	}
}
