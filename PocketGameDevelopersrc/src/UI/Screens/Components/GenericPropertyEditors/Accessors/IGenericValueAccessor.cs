/*
 * Contract for reading and writing a single value of type T.
 */
namespace PocketGameDeveloper.src.UI.Screens.Components.GenericPropertyEditors.Accessors {
    public interface IGenericValueAccessor<T> {
        T GetValue();
        void SetValue(T value);
    }
}
