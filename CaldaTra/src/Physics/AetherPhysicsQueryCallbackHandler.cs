using System.Collections.Generic;

using tainicom.Aether.Physics2D.Dynamics;

using Microsoft.Xna.Framework;

using CaldaTra.Engine;
using CaldaTra.Engine.Entities;
using CaldaTra.Engine.Entities.Sensors;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Physics
{
    public class AetherPhysicsQueryCallbackHandler<T>
    {
        public List<T> Results { get; set; }

        public AetherPhysicsQueryCallbackHandler()
        {
            Results = new List<T>();
        }

        public void Clear()
        {
            Results.Clear();
        }

        // Specifically T must be an Entity
        // This takes T (should be entity) out of the fixture tag
        // and adds it to a list of results
        public bool FilterCallback(Fixture fixture)
        {
            // Fixtures whose Tag is not a T are ignored.
            if (fixture.Tag is T)
            {
                T res = (T)fixture.Tag;
                // Results build up across queries until Clear is called.
                Results.Add(res);
            }
            // Returning true tells Aether to keep the query going, so all overlapping fixtures are
            // collected.
            return true;
        }
    }
}
