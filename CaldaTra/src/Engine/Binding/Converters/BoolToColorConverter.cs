/*
 * Maps a boolean source to one of two Xna colors fixed at construction, for one-way bindings only,
 * since converting back throws NotImplementedException.
 */
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Binding.Converters
{
    public class BoolToColorConverter : IDataConverter
    {
        public Microsoft.Xna.Framework.Color TrueColor { get; private set; }
        public Microsoft.Xna.Framework.Color FalseColor { get; private set; }

        public BoolToColorConverter(Microsoft.Xna.Framework.Color trueColor, Microsoft.Xna.Framework.Color falseColor)
        {
            this.TrueColor = trueColor;
            this.FalseColor = falseColor;
        }

        public object ConvertFromSourceToTarget(object source)
        {
            // The unboxing cast needs a boxed bool: any other type throws InvalidCastException and
            // null throws NullReferenceException.
            bool value = (bool)source;
            if (value)
            {
                // The returned color is a boxed copy of the stored struct.
                return TrueColor;
            }
            else
            {
                return FalseColor;
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            throw new NotImplementedException();
        }
    }
}
