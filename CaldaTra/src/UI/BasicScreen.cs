using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using CaldaTra.Engine.Systems;
using CaldaTra.Platform;
using CaldaTra.UI.Widgets;

namespace CaldaTra.UI
{
}
