using CaldaTra.Engine.Data;
using CaldaTra.Structures;

namespace CaldaTra.Engine.Entities
{
}
