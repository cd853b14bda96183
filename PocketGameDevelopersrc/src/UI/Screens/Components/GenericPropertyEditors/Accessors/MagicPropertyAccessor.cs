/*
 * Exposes an engine Property<T> to the generic editors by forwarding reads and writes to its
 * Value. Each edit therefore goes through that property's own getter and setter.
 */
using CaldaTra.Engine.Properties;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors
{
    public class MagicPropertyAccessor<T> : IGenericValueAccessor<T>
    {
        private Property<T> Value;

        public MagicPropertyAccessor(Property<T> value)
        {
            this.Value = value;
        }

        public T GetValue()
        {
            return Value.Value;
        }

        public void SetValue(T value)
        {
            Value.Value = value;
        }
    }
}
