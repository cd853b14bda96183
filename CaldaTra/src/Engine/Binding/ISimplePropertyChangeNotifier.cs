/*
 * Lets an object raise a single event when one of its properties changes.
 */
using System;

namespace CaldaTra.Engine.Binding;

public interface ISimplePropertyChangeNotifier
{
    event EventHandler<SimplePropertyChangeEventArgs> SimplePropertyChanged; 
}
