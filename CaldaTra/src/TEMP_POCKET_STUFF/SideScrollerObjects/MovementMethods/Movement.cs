using Microsoft.Xna.Framework;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Systems;
using CaldaTra.Engine.Input;

namespace CaldaTra.TEMP_POCKET_STUFF.SideScrollerObjects.MovementMethods
{
	/// <summary>
	/// Static ground and free movement helpers that write velocity straight into the rigid body.
	/// </summary>
	internal static class Movement
	{
		//applies "accelarion" method to velocity thus adding up to a max speed
		/// <summary>
		/// Moves the character on the ground plane.  Accelerates the character up to the
		/// max speed threshold as time passes.
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		/// <param name="maxSpeed">maximum speed of character while moving.</param>
		/// <param name="acceleration">Acceleration of character over time.</param>
		/// <param name="direction">Direction to move the character.</param>
		/// <param name="friction">Slows down object movement.</param>
		public static void MoveGround(
			EntityBase EntityHandle,
			float maxSpeed,
			float acceleration,
			Vector2 direction,
			float friction,
			IInputSystem input = null
			)
		{
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;

			if (input != null)
			{
				// With an input system supplied, acceleration is only added while the "Joystick X"
				// axis is non-zero.
				if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() != 0f)
				{
					velocity.X += acceleration * direction.X;
				}
			}
			else
			{
				//We are increasing the speed a bit because we don't want to wait around
				velocity.X += acceleration * direction.X;
			}
			//Friction apply inversely proportional.
			//faster friction slows down quicker over time.
			velocity.X = velocity.X / (1.0f + friction);


			// Despite its name this holds the full maxSpeed, not half.
			float maxSpeedHalf = maxSpeed;
			//since speed is negative we need the positive calculation
			float velocityPositive = System.Math.Abs(velocity.X);



			//when velocity is lesser than maxSpeed
			//stop accelerating for max speed control.
			if (velocityPositive <= maxSpeedHalf)
			{
				EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X, velocity.Y, velocity.Z);

			}
			//This stops the speed once it reaches the max value
			//if we don't stop it we increase infinitely.
			else
			{
				// Over the cap the speed is set to maxSpeed / (1 + friction) along direction.X,
				// e.g. 5 / 1.5 = 3.33, so a zero direction stops horizontal motion.
				maxSpeedHalf /= (1f + friction); //Friction stuff for when it stops.
				EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(maxSpeedHalf * direction.X, velocity.Y, velocity.Z);

			}
		}

		/// <summary>
		/// Same as MoveGround without friction; Y only accelerates when no input system is passed.
		/// </summary>
		public static void MoveNoGravity(EntityBase EntityHandle, float maxSpeed, float acceleration, Vector2 direction, IInputSystem input = null)
		{
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;

			if (input != null)
			{
				if (input.Mapping.GetAxisMap("Joystick X").GetAxisValue() != 0f)
				{
					velocity.X += acceleration * direction.X;
				}
			}
			else
			{
				//We are increasing the speed a bit because we don't want to wait around
				velocity.X += acceleration * direction.X;
				velocity.Y += acceleration * direction.Y;
			}


			float maxSpeedHalf = maxSpeed;
			//since speed is negative we need the positive calculation
			float velocityPositive = System.Math.Abs(velocity.X);



			//when velocity is lesser than maxSpeed
			//stop accelerating for max speed control.
			if (velocityPositive <= maxSpeedHalf)
			{
				EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X, velocity.Y, velocity.Z);

			}
			//This stops the speed once it reaches the max value
			//if we don't stop it we increase infinitely.
			else
			{
				EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(maxSpeedHalf * direction.X, maxSpeedHalf * direction.Y, velocity.Z);

			}
		}

		/// <summary>
		/// Method sets velocity down when turning WHILE IS RUNNING, this avoids having
		/// the character do a J turn (which is fast, but not ideal for platformer).
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		public static void TurnWhileRunning(EntityBase EntityHandle)
		{
			//Get velocity in order to slow it down before turning.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;
			// Each call keeps 80% of horizontal speed, since dividing by 1.25 equals multiplying
			// by 0.8.
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X / 1.25f, velocity.Y, velocity.Z);
		}

		/// <summary>
		/// Self explanatory, stops horizontal (X) and vertical (Y) movement, Z velocity untouched
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		public static void Stop(EntityBase EntityHandle)
		{
			//get the body's current velocity, change it and apply it afterwards.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;

			Vector3 setStop = new Vector3(0, 0, velocity.Z);

			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = setStop;
		}

		/// <summary>
		/// Applys a slowdown force in the opposite direction to make the character stop running.
		/// </summary>
		/// <param name="EntityHandle">Character being controlled.</param>
		/// <param name="deltaTime">Delta time since last frame.</param>
		/// <param name="deceleration">Deceleration force intensity.</param>
		/// <param name="friction">Deceleration force setting.</param>
		/// <param name="direction">Deceleration direction.</param>
		public static void SlowDown(EntityBase EntityHandle, float deltaTime, float deceleration, float friction, Vector2 direction)
		{
			//get the body's current velocity, change it and apply it afterwards.
			var velocity = EntityHandle.GetComponent<CRigidBody>().Ref.Velocity;

			// For deceleration 1, deltaTime 1/60 and friction 0.5 the step is about 0.0083,
			// subtracted along direction.X; it can pass through zero and reverse the body.
			deceleration = deceleration * deltaTime * friction;
			deceleration *= direction.X;
			EntityHandle.GetComponent<CRigidBody>().Ref.Velocity = new Vector3(velocity.X - deceleration, velocity.Y, velocity.Z);

		}
	}
}
