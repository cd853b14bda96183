/*
 * Classifies a binding source object as one of three kinds.
 */
namespace CaldaTra.Engine.Binding;

public enum BindingSourceObjectClassType
{
    BaseObject,
    NotifierObject,
    DumbObject
}
