/*
 * Gets, sets and reports the type of a binding's source value, with Bind and Unbind attaching it
 * and SourceValueChanged reporting changes.
 */
using System;

namespace CaldaTra.Engine.Binding;

public interface ISourceObjectResolver
{
    bool IsBound { get; }
    object GetValue();
    Type GetValueType();
    void SetValue(object valueToSet);
    void Bind();
    void Unbind();

    event EventHandler SourceValueChanged;
}
