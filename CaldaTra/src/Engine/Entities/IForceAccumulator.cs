/*
 * Contract for objects that apply a force, tagged with a ForceCategories value, to a CRigidBody
 * over deltaTime.
 */
using CaldaTra.Engine.Physics;

namespace CaldaTra.Engine.Entities
{
    public interface IForceAccumulator
    {
        ForceCategories ForceCategory { get; set; }

        void ApplyForceToRigidBody(CRigidBody rigidBody, float deltaTime);
    }
}
