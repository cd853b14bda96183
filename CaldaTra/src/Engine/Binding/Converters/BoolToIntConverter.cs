/*
 * Maps a boolean source to one of two integers fixed at construction; converting back throws
 * NotImplementedException, so the binding must be one-way.
 */
using CaldaTra.Engine.Systems;
using System;

namespace CaldaTra.Engine.Binding.Converters
{
    public class BoolToIntConverter : IDataConverter
    {
        public int TrueInt { get; private set; }
        public int FalseInt { get; private set; }

        public BoolToIntConverter(int trueInt, int falseInt)
        {
            this.TrueInt = trueInt;
            this.FalseInt = falseInt;
        }

        public object ConvertFromSourceToTarget(object source)
        {
            // With trueInt 1 and falseInt 0, true yields a boxed 1 and false a boxed 0; the two
            // values may even be equal.
            bool value = (bool)source;
            if (value)
            {
                return TrueInt;
            }
            else
            {
                return FalseInt;
            }
        }

        public object ConvertFromTargetBackToSource(object target)
        {
            throw new NotImplementedException();
        }
    }
}
