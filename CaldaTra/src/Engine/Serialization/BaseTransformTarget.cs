using ProtoBuf;

namespace CaldaTra.Engine.Serialization
{
}
