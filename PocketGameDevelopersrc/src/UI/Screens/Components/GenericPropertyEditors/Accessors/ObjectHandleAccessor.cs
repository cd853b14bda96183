/*
 * Holds an ObjectHandle for an editor. SetValue only swaps which handle this accessor stores and
 * leaves the object behind the old handle untouched, so callers see the change only by reading
 * GetValue again.
 */
using CaldaTra.Engine.Referencing;

namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors
{
    public class ObjectHandleAccessor : IGenericValueAccessor<ObjectHandle>
    {
        private ObjectHandle Value;

        public ObjectHandleAccessor(ObjectHandle value)
        {
            this.Value = value;
        }

        public ObjectHandle GetValue()
        {
            return Value;
        }

        public void SetValue(ObjectHandle value)
        {
            this.Value = value;
        }
    }
}
