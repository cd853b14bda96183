/*
 * Event data naming the changed property; the parameterless constructor sets the name to an empty
 * string rather than null.
 */
using System;

namespace CaldaTra.Engine.Binding
{
    public class SimplePropertyChangeEventArgs : EventArgs
    {
        public string PropertyName { get; set; }

        public SimplePropertyChangeEventArgs()
        {
            PropertyName = string.Empty;
        }

        public SimplePropertyChangeEventArgs(string propertyName)
        {
            PropertyName = propertyName;
        }
    }
}
