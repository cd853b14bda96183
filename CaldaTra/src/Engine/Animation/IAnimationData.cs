using ProtoBuf;

namespace CaldaTra.Engine.Animation
{
}
