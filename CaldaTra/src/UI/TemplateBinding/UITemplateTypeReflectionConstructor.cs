/*
 * Picks a UI control type for a data object by its runtime type, falling back to a default type,
 * and creates the control by reflection, passing the stored system provider as the only
 * constructor argument.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Systems;

namespace CaldaTra.UI.TemplateBinding;

public class UITemplateTypeReflectionConstructor : IUITemplateSelector
{
    ISystemProvider systemProvider;
    public Dictionary<Type, Type> DataContextTypeToUIControl { get; set; }
    public Type DefaultUIControlType { get; set; }

    public UITemplateTypeReflectionConstructor(ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;
        DataContextTypeToUIControl = new Dictionary<Type, Type>();
    }

    public UITemplateTypeReflectionConstructor(Type defaultUIType, ISystemProvider systemProvider)
    {
        this.systemProvider = systemProvider;
        DataContextTypeToUIControl = new Dictionary<Type, Type>();
        DefaultUIControlType = defaultUIType;
    }


    public UITemplateTypeReflectionConstructor(Dictionary<Type, Type> dataContextTypesToUIControlType, Type defaultUIType, ISystemProvider systemProvider)
    {
        DataContextTypeToUIControl = dataContextTypesToUIControlType;
        DefaultUIControlType = defaultUIType;
        this.systemProvider = systemProvider;
    }

    public UIControl ConstructForData(object dataContext, UIControl parent)
    {
        Type componentType = dataContext.GetType();
        Type? uiType = null;
        // Lookup is by exact type, so a subclass of a mapped type gets the default instead, and
        // the parent argument is not used. The chosen type needs a public constructor that accepts
        // the provider.
        if (!DataContextTypeToUIControl.TryGetValue(componentType, out uiType))
        {
            uiType = DefaultUIControlType;
        }
        return (UIControl)Activator.CreateInstance(uiType, systemProvider);
        
    }
}
