/*
 * Records one resolved collision between two objects for debugging: their ids, the contact each
 * side was given, and the resolution. ToString turns all of it into text.
 */
namespace CaldaTra.Engine.Physics
{
	public class DebugCollisionContact
	{
		public ulong SourceObjectId { get; set; }
		public ulong TargetObjectId { get; set; }
		public CollisionContact ContactSentToSource { get; set; }
		public CollisionContact ContactSentToTarget { get; set; }
		public CollisionResolution Resolution { get; set; }

		public DebugCollisionContact(
			ulong sourceId,
			ulong targetId,
			CollisionContact sourceContact,
			CollisionContact targetContact,
			CollisionResolution resolution)
		{
			SourceObjectId = sourceId;
			TargetObjectId = targetId;
			ContactSentToSource = sourceContact;
			ContactSentToTarget = targetContact;
			Resolution = resolution;
		}

		/// <summary>
		/// Produces four lines: ids with mass and position, then normal, penetration and
		/// restitution for each contact, then the resolution. The mass comes from PrimA of the
		/// source contact and PrimB of the target contact.
		/// </summary>
		public override string ToString()
		{
			string idContact = $"({SourceObjectId} M:{ContactSentToSource.PrimA.RigidBody.Mass} P:{ContactSentToSource.PosA}) -> ({TargetObjectId} M:{ContactSentToTarget.PrimB.RigidBody.Mass} P:{ContactSentToTarget.PosB})";
			string sourceContact = $"(N:{ContactSentToSource.ContactNormal} P:{ContactSentToSource.Penetration} R:{ContactSentToSource.Restitution})";
			string targetContact = $"(N:{ContactSentToTarget.ContactNormal} P:{ContactSentToTarget.Penetration} R:{ContactSentToTarget.Restitution})";
			string resultString = $"{Resolution}";

			return idContact + System.Environment.NewLine + sourceContact + System.Environment.NewLine + targetContact + System.Environment.NewLine + resultString;
		}
	}
}
