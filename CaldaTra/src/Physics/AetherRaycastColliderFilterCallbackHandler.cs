using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using CaldaTra.Engine.Physics;
using tainicom.Aether.Physics2D.Dynamics;

namespace CaldaTra.Physics
{
	/// <summary>
	/// Utilizes callbacks to return a list of filtered results once a raycast is done using the Aether Physics 2D raycast function.
	/// </summary>
	public class AetherRaycastColliderFilterCallbackHandler<T> where T : IComponentCollider
	{
		/// <summary>
		/// Holds a reference to the results accumulated.
		/// </summary>
		List<RaycastCollisionResult<T>> results;

		Vector2 rayStart;
		Vector2 rayEnd;

		/// <summary>
        /// Initializes a new instance of the <see cref="AetherRaycastColliderFilterCallbackHandler"/> class.
		/// </summary>
		public AetherRaycastColliderFilterCallbackHandler()
		{
			// The list is created once and reused. Raycast returns this same instance and clears
			// it on the next call, so callers that keep hits must copy them first.
			this.results = new List<RaycastCollisionResult<T>>();
		}

		/// <summary>
		/// Performs a raycast from the starting coordinate to the end coordinate in the world provided.
		/// </summary>
		/// <returns>The successful collision results</returns>
		/// <param name="start">Ray start position</param>
		/// <param name="end">Ray end position</param>
		/// <param name="physicsWorld">Physics world to check against</param>
		public List<RaycastCollisionResult<T>> Raycast(Vector2 start, Vector2 end, World physicsWorld)
		{
			this.rayStart = start;
			this.rayEnd = end;
			this.results.Clear();

			// Aether calls RayCastReportFixture once for each fixture the segment crosses, in no
			// guaranteed order. The sort below puts the nearest hit first.
			physicsWorld.RayCast(this.RayCastReportFixture, this.rayStart, this.rayEnd);

			// sort the hits so they are in order from closest to furthest
			if (this.results.Count > 1)
				results.Sort((a, b) => a.FractionalDistanceAlongRay.CompareTo(b.FractionalDistanceAlongRay));

			return this.results;
		}

		/// <summary>
		/// Callback raycast is invoked for every fixture that the ray
		/// intersects in a physics world.
		/// </summary>
		/// <returns>Value from 0 to 1 representing the fractional fraction that the ray should continue (1 meaning continue)</returns>
		/// <param name="fixture">Aether fixture collided with</param>
		/// <param name="point">Intersection point</param>
		/// <param name="normal">Normal of wall fixture intersects with</param>
		/// <param name="fraction">Fractional fraction of the ray length from 0 to 1.</param>
		public float RayCastReportFixture(Fixture fixture, Vector2 point, Vector2 normal, float fraction)
		{
			var result = fixture.Tag;

			// Fixtures whose Tag is null or is not a T are skipped and never reach the results.
			if (result is T)
			{
                this.results.Add(new RaycastCollisionResult<T> { Result = (T)result, Point = point, CollisionNormal = normal, FractionalDistanceAlongRay = fraction });
			}
			// Returning 1 keeps the full ray length, so every fixture along the segment is
			// reported. Returning the fraction would clip the ray at this hit.
			return 1f;
		}

	}

}
