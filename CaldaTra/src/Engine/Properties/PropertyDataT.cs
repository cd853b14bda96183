/*
 * Typed holder whose BaseValue boxes Value on read and casts back to T on write, so setting a
 * value of another type throws InvalidCastException.
 */
namespace CaldaTra.Engine.Properties
{
    public class PropertyData<T>:PropertyData
    {
        public T Value { get; set; }

        #region PropertyData
        public override object BaseValue
        {
            get
            {
                return this.Value;
            }
            set
            {
                this.Value = (T)(value);
            }
        }
        #endregion
    }
}
