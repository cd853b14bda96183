using System;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods
{
	/// <summary>
	/// Jump helpers built on 19.6, which is twice a gravity of 9.8.
	/// </summary>
	public static class JumpMethods
	{

		/// <summary>
		/// Calculates the gravity acceleration for a said height and time.
		/// </summary>
		/// <param name="jumpHeight"></param>
		/// <param name="timeToApex"></param>
		/// <returns></returns>
		public static float getJumpGravity(float jumpHeight, float timeToApex)
		{
			//gravity constant
			float gravity = (jumpHeight * 2) / (timeToApex * timeToApex);
			return gravity;
		}

		/// <summary>
		/// Calculates the initial velocity to reach a certain height for that jump.  Determined by gravity
		/// Changed method to use formula instead of newton here used
		/// </summary>
		/// <param name="jumpHeight"></param>
		/// <returns></returns>
		public static float getJumpVelocity(float jumpHeight)
		{
			float velocity = (float)(System.Math.Sqrt(19.6f * jumpHeight));
			// Sqrt is never negative, so Abs has no effect; a negative height still yields NaN.
			velocity = Math.Abs(velocity);
			return velocity;
		}

		/// <summary>
		/// Calculates the estimated time to reach the max height using newtons laws
		/// and the already known gravity acceleration and initial velocity.
		/// </summary>
		/// <param name="jumpHeight"></param>
		/// <returns></returns>
		public static float getTimeToMaxJumpHeight(float jumpHeight)
		{
			//v = vi + gt where vi is 0.
			float time;

			float jumpVelocity = getJumpVelocity(jumpHeight);

			// For height 1.0 the velocity is about 4.43, giving about 0.452 seconds.
			time = jumpVelocity / 9.8f;

			return time;
		}
	}
}
