using CaldaTra.Engine.ContentTypes;
using CaldaTra.Engine.Serialization;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Referencing
{
}
