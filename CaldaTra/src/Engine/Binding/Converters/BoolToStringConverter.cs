/*
 * Maps a boolean source to one of two strings fixed at construction; converting back throws
 * NotImplementedException, so the binding must be one-way.
 */
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Binding.Converters
{
    public class BoolToStringConverter : IDataConverter
    {
        public string TrueString { get; private set; }
        public string FalseString { get; private set; }

        public BoolToStringConverter(string trueString, string falseString)
        {
            // Either string may be null or empty, and it is passed to the target exactly as given.
            this.TrueString = trueString;
            this.FalseString = falseString;
        }

        public object ConvertFromSourceToTarget(object source)
        {
            // A non-bool source throws InvalidCastException and a null source throws
            // NullReferenceException.
            bool value = (bool)source;
            if (value)
            {
                return TrueString;
            }
            else
            {
                return FalseString;
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            throw new NotImplementedException();
        }
    }
}
