using CaldaTra.Engine.Systems;
using CaldaTra.UI;

namespace CaldaTra.Templates
{
}
