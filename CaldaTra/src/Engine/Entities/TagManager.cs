using CaldaTra.Structures;

namespace CaldaTra.Engine.Entities
{
}
