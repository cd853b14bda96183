using Microsoft.Xna.Framework.Graphics;
using CaldaTra.Platform;

namespace CaldaTra.Performance
{
}
