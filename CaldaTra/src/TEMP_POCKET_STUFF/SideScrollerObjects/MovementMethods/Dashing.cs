using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods
{
	/// <summary>
	/// Static dash helpers that set horizontal velocity directly and cancel vertical motion.
	/// </summary>
	internal static class Dashing
	{
		/// <summary>
		/// Starts the dash movement.  Check GetDashVelocity to see where the speed is calculated
		/// and the method used to achieve said speed so the physics simulation calculates the same
		/// values
		/// </summary>
		/// <param name="EntityHandle"></param>
		/// <param name="Direction"></param>
		/// <param name="DashDistance"></param>
		public static void Start(EntityBase EntityHandle, Vector2 Direction, float DashDistance)
		{
			float velocity = GetDashVelocity(DashDistance, Direction.X);
			// Vertical velocity is zeroed at dash start; Z is preserved.
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity, 0, EntityHandle.GetComponent<CRigidBody>().Ref.Velocity.Z);
		}

		/// <summary>
		/// Continues the dash and sets the vertical velocity to 0.
		/// </summary>
		/// <param name="EntityHandle"></param>
		public static void Continue(EntityBase EntityHandle)
		{
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(EntityHandle.GetComponent<CRigidBody>().Ref.Velocity.X, 0, EntityHandle.GetComponent<CRigidBody>().Ref.Velocity.Z);
		}

		/// <summary>
		/// Gets VELOCITY (not entirely speed) for a said distance. Serves as a
		/// distance based speed calculator.
		/// 
		/// In general the equation : 
		/// m(entity's mass) * vf(final velocity) / At(force time)
		/// 
		/// Is available to the physics engine and CAN be accurate.  For the sake of simplicity,
		/// I found solution that does not require mass and is the equivalent to the above.
		/// The normnal velocity equation can be altered to remove mass by the following steps
		/// 
		/// v^2 = vi^2 + 2ad where
		/// v(velocity at the point ) (0 at finish)
		/// vi(initial velocity) (0 at beginning)
		/// a (acceleration) due to gravity in this case
		/// d (distance)
		/// 
		/// So you can find the init speed at the starting point
		///	sqrt(2ad) - pure gravity
		/// 
		/// to move only in the x axis, 
		/// multiply that by the direction in that axis.
		/// 
		/// Do not update the velocity more than once in a frame per entity apparently
		/// this method will not work with the amount of velocity added up to the normal
		/// method. More time on the air... or more physics needed.
		/// </summary>
		/// <param name="DashDistance"></param>
		/// <param name="DirectionXAxis"></param>
		/// <returns></returns>
		public static float GetDashVelocity(float DashDistance, float DirectionXAxis)
		{
			//sqrt ( 2 * gravity * distance )
			float diveVelocity = (float)(System.Math.Sqrt(19.6133f * DashDistance));
			// 19.6133 is 2 * 9.80665, so a distance of 2 gives sqrt(39.23) which is about 6.26; a
			// negative distance makes Sqrt return NaN.
			diveVelocity *= DirectionXAxis;
			return diveVelocity;
		}
	}
}
