/*
 * Hooks an object can implement to run code before serialization and after deserialization, each
 * given a StraySerializationContext.
 */
using System.Buffers.Text;

namespace CaldaTra.Engine.Serialization
{
    public interface ISerializableCallbacks
    {
        public void OnBeforeSerialize(StraySerializationContext context);
        public void OnAfterDeserialize(StraySerializationContext context);
    }
}
