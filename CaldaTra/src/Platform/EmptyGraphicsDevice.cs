using System.Linq;

using Microsoft.Xna.Framework.Graphics;

namespace CaldaTra.Platform
{
    /// <summary>
    /// An empty shell of a graphics device. Does nothing and just holding class
    /// for when an Evaluator will try to create a texture and needs a graphics device 
    /// from this class during constructors.
    /// </summary>
    class EmptyGraphicsDevice
    {
        /// <summary>
        /// This class has no members. It exists only as a type that constructors can be given.
        /// </summary>
        public EmptyGraphicsDevice()
        {
        }
    }
}
