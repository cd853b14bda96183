/*
 * Base class for objects that report changes through SimplePropertyChanged. When a setter calls
 * NotifyPropertyChange() with no argument, CallerMemberName fills in that setter's property name.
 * With no subscribers the call does nothing.
 */
using CaldaTra.Engine.Binding;
using System;

namespace CaldaTra.Structures
{
    public class BasePropertyChangeNotifier : ISimplePropertyChangeNotifier
    {
        public event EventHandler<SimplePropertyChangeEventArgs> SimplePropertyChanged;

        public void NotifyPropertyChange([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            if(SimplePropertyChanged != null)
            {
                SimplePropertyChanged.Invoke(this, new SimplePropertyChangeEventArgs(propertyName));
            }
        }

    }
}
