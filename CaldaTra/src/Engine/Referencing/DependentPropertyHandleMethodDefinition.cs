/*
 * Runs a callback once every one of a set of properties holds an ObjectHandle and those handles
 * are valid and loaded. It watches each property's value changes and keeps the properties that
 * currently hold a value, with their handles, in parallel lists. Whenever all properties have a
 * value, it builds a fresh DependentHandleMethodDefinition over those handles; when any property
 * is null, it destroys the current one. Rebuilding gives the inner definition a new run-once
 * state, so a single-run callback can fire again after a property is reassigned.
 */
using System;
using System.Collections.Generic;
using CaldaTra.Engine.Properties;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Referencing
{
    public class DependentPropertyHandleMethodDefinition
    {
        /// <summary>
        /// Properties whose value is currently non-null; legitimateValuePropertyHandles holds their
        /// handles in the same order of addition.
        /// </summary>
        List<Property> legitimateValueProperties;
        List<Property> allValueProperties;
        List<ObjectHandle> legitimateValuePropertyHandles;

        DependentHandleMethodDefinition currentDependentMethod;
        Action<ISystemProvider> methodToRun;
        bool runMultipleTimes;
        bool tryRunInitially;
        ISystemProvider systemProvider;
        ILogSystem log;

        public DependentPropertyHandleMethodDefinition(IEnumerable<Property> dependencies, Action<ISystemProvider> methodToRun, bool runMultipleTimes, bool tryRunInitially, ISystemProvider systemProvider)
        {
            legitimateValueProperties = new List<Property>();
            allValueProperties = new List<Property>();
            legitimateValuePropertyHandles = new List<ObjectHandle>();
            this.methodToRun = methodToRun;
            this.runMultipleTimes = runMultipleTimes;
            this.tryRunInitially = tryRunInitially;
            this.systemProvider = systemProvider;
            log = systemProvider.GetSystem<ILogSystem>();

            foreach (Property property in dependencies)
            {
                property.BasePropertyChanged += Property_BasePropertyChanged;
                allValueProperties.Add(property);
                if (property.BaseValue != null)
                {
                    legitimateValueProperties.Add(property);
                    // Property values must be ObjectHandles, or the cast throws
                    // InvalidCastException.
                    legitimateValuePropertyHandles.Add((ObjectHandle)property.BaseValue);
                }
            }

            CheckIfAllPropertiesAreValid();
        }

        private void Property_BasePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A property moving from one handle to another is removed and then re-added, so the
            // lists keep one entry for it.
            if (e.BaseOldValue != null)
            {
                legitimateValueProperties.Remove(e.BasePropertyChanged);
                legitimateValuePropertyHandles.Remove((ObjectHandle)e.BaseOldValue);
            }

            if (e.BaseNewValue != null)
            {
                legitimateValueProperties.Add(e.BasePropertyChanged);
                legitimateValuePropertyHandles.Add((ObjectHandle)e.BaseNewValue);
            }


            CheckIfAllPropertiesAreValid();
        }


        private void CheckIfAllPropertiesAreValid()
        {
            // An empty dependency list counts as complete. A definition over no handles is then
            // built at once and, with tryRunInitially, runs immediately.
            bool containsAllProperties = true;
            foreach(Property property in allValueProperties)
            {
                if (!legitimateValueProperties.Contains(property))
                {
                    containsAllProperties = false;
                    break;
                }
            }

            if(!containsAllProperties && currentDependentMethod != null)
            {
                currentDependentMethod.Destroy();
                currentDependentMethod = null;
            }


            if (containsAllProperties)
            {
                // Every change that leaves all properties set replaces the inner definition, even
                // if the handles are unchanged.
                if (currentDependentMethod != null)
                {
                    currentDependentMethod.Destroy();
                    currentDependentMethod = null;
                }

                // The inner definition copies the handle list, so later edits to
                // legitimateValuePropertyHandles only matter after the next rebuild.
                currentDependentMethod = new DependentHandleMethodDefinition(legitimateValuePropertyHandles, methodToRun, runMultipleTimes, tryRunInitially, systemProvider);
            }
        }
    }
}
