using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods
{
	/// <summary>
	/// Static helpers that write jump and air control values straight into the entity's rigid body
	/// velocity.
	/// </summary>
	class MovementAir
	{
		/// <summary>
		/// Start's a jump given a height, this method will set
		/// the vector Y axis on velocity to fit in the given 
		/// height for that jump.
		/// </summary>
		/// <param name="EntityHandle">Character executing the jump.</param>
		/// <param name="maxJumpHeight">Max height to jump</param>
		public static void JumpStart(EntityBase EntityHandle, float maxJumpHeight)
		{
			//get the body's current velocity. In order to change it and apply it afterwards.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
			// Jump speed comes from sqrt(19.6 * height); for height 1.0 that is about 4.43.
			float jumpVelocity = JumpMethods.getJumpVelocity(maxJumpHeight);

			velocity.Y = jumpVelocity;
			// velocity.Y was set to the jump velocity, so the applied upward speed is jumpVelocity.
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X, velocity.Y, velocity.Z);
		}

		/// <summary>
		/// Method applies air control whenever the object is falling.
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		/// <param name="airControlBooster">Acceleration of air movement percentage reference.</param>
		/// <param name="maxAirControlSpeed">Max speed allowed ON AIR MOVEMENT.</param>
		/// <param name="direction">Direction into which to move.</param>
		/// <param name="deltaTime">Time since last frame for character simulation.</param>
		public static void Falling(EntityBase EntityHandle, float airControlBooster, float maxAirControlSpeed, Vector2 direction, float deltaTime)
		{
			// Air control acceleration scales with (booster + 1) and deltaTime, so a booster of 0
			// still gives a base rate of 1 per second.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
			//Velocity and slowdown over time.
			float Acceleration = (airControlBooster + 1.0f) * deltaTime * direction.X;
			float airFriction = 0.5f * deltaTime;


			//Max terminal velocity allowed. char acceleration applied by gravity.
			float maxFallingSpeed = -10f;

			//Reached the cap in terminal velocity.
			if (velocity.Y < maxFallingSpeed)
			{
				// Falling speed is capped at -10; anything faster downward is clamped each call.
				velocity.Y = maxFallingSpeed;
			}

			//Checks if the direction ins in the valid limit of air movement
			//right limit is the positive maxAirControlSpeed for direction X
			if (velocity.X <= maxAirControlSpeed && direction.X > 0)
			{
				velocity.X += Acceleration;
			}
			//left limit is the negative maxAirControlSpeed for direction X
			else if (velocity.X >= maxAirControlSpeed * -1.0f && direction.X < 0)
			{
				velocity.X += Acceleration;
			}

			//Air is slowing down the object movement.
			velocity.X = velocity.X / (1.0f + airFriction);


			// Friction divides X by (1 + 0.5 * deltaTime); at deltaTime 1/60 that is about 0.83%
			// lost per frame.
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X, velocity.Y, velocity.Z);

		}

		/// <summary>
		/// Sets the velocity down if its going up.  Occurs when jump button is released
		/// before jump is finished by timer.
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		public static void JumpStop(EntityBase EntityHandle)
		{
			//get the body's current velocity, change it and apply it afterwards.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
			//if the velocity is going up, then set it to zero.
			if (velocity.Y > 0)
			{
				// Only upward motion is cut; a falling body keeps its downward speed.
				velocity = new Vector3(velocity.X, 0, velocity.Z);
			}
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = velocity;
		}
	}
}
