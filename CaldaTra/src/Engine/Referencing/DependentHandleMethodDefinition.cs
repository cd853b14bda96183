/*
 * Runs a callback once every handle in a set of ObjectHandles holds a valid reference that has
 * loaded. The constructor and AddNewDependency hook each handle's load, dispose and
 * reference-change events. Load and reference-change events, and adding or removing a dependency,
 * re-test all handles through CheckAndRun, while a dispose event just drops that handle. Unless
 * RunMultipleTimes is set, the callback fires at most once per instance. Destroy unhooks every
 * handle; until it is called, the handles' events keep reaching this instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CaldaTra.Engine.Systems;

namespace CaldaTra.Engine.Referencing
{
    public class DependentHandleMethodDefinition
    {
        List<ObjectHandle> Dependencies;
        Action<ISystemProvider> MethodToRun;
        public bool RunMultipleTimes { get; private set; }
        public bool TryRunInitially { get; private set; }
        /// <summary>
        /// This is the provider passed to the constructor. Event-driven checks always use it, while
        /// public CheckAndRun calls can pass another.
        /// </summary>
        ISystemProvider systemProvider;
        /// <summary>
        /// Set after the first successful run; Destroy leaves it untouched.
        /// </summary>
        bool hasRun;

        public DependentHandleMethodDefinition(IEnumerable<ObjectHandle> dependencies, Action<ISystemProvider> methodToRun, bool runMultipleTimes, bool tryRunInitially, ISystemProvider systemProvider)
        {
            foreach(ObjectHandle dependency in dependencies)
            {
                dependency.ObjectLoaded += Dependency_ObjectLoaded;
                dependency.HandleDisposed += Dependency_HandleDisposed;
                dependency.BaseReferenceChanged += Dependency_BaseReferenceChanged;
            }

            // Copies the sequence into a new list, so later changes to the caller's collection do
            // not alter the dependency set.
            Dependencies = new List<ObjectHandle>(dependencies);
            MethodToRun = methodToRun;
            RunMultipleTimes = runMultipleTimes;
            TryRunInitially = tryRunInitially;
            this.systemProvider = systemProvider;
            if (TryRunInitially)
            {
                CheckAndRun(systemProvider);
            }
        }

        private void Dependency_HandleDisposed(object sender, ObjectHandleDisposedArgs e)
        {
            ObjectHandle objectHandle = (ObjectHandle)sender;
            // A disposed handle is dropped without re-checking; the remaining handles are tested
            // on their next event.
            ActualRemoveDependency(objectHandle, false);
        }

        public void Destroy()
        {
            foreach (ObjectHandle dependency in Dependencies)
            {
                dependency.ObjectLoaded -= Dependency_ObjectLoaded;
                dependency.HandleDisposed -= Dependency_HandleDisposed;
                dependency.BaseReferenceChanged -= Dependency_BaseReferenceChanged;
            }

            Dependencies.Clear();
        }

        private void Dependency_BaseReferenceChanged(object sender, ReferenceChangedEventArgs e)
        {
            CheckAndRun(systemProvider);
        }

        private void Dependency_ObjectLoaded(object sender, EventArgs e)
        {
            CheckAndRun(systemProvider);
        }

        public bool HasDependency(ObjectHandle Dependency)
        {
            return Dependencies.Contains(Dependency);
        }

        public void CheckAndRun(ISystemProvider systemProvider)
        {
            if(!RunMultipleTimes && hasRun)
            {
                return;
            }

            foreach(ObjectHandle dependency in Dependencies)
            {
                // Returns unless the handle is both valid and loaded. With no dependencies the
                // loop passes and the callback runs straight away.
                if(!dependency.ReferenceIsValid || (dependency.ReferenceIsValid && !dependency.HasLoaded))
                {
                    return;
                }
            }

            MethodToRun(systemProvider);
            // Marked only after the callback returns. If the callback throws, hasRun stays false
            // and a later check tries again.
            hasRun = true;
        }

        /// <summary>
        /// Adds a new dependency on the fly
        /// </summary>
        public void AddNewDependency(ObjectHandle dependency, ISystemProvider systemProvider)
        {
            dependency.ObjectLoaded += Dependency_ObjectLoaded;
            dependency.HandleDisposed += Dependency_HandleDisposed;
            dependency.BaseReferenceChanged += Dependency_BaseReferenceChanged;

            Dependencies.Add(dependency);
            CheckAndRun(systemProvider);
        }

        private void ActualRemoveDependency(ObjectHandle dependency, bool tryRerun = true)
        {
            if (HasDependency(dependency))
            {
                dependency.ObjectLoaded -= Dependency_ObjectLoaded;
                dependency.HandleDisposed -= Dependency_HandleDisposed;
                dependency.BaseReferenceChanged -= Dependency_BaseReferenceChanged;

                // Removes every entry whose SerializedReferenceId matches the given handle's, not
                // just that instance.
                Dependencies.RemoveAll(a => a.SerializedReferenceId == dependency.SerializedReferenceId);

                if (tryRerun)
                {
                    CheckAndRun(systemProvider);
                }
            }
        }

        public void RemoveDependency(ObjectHandle dependency)
        {
            ActualRemoveDependency(dependency);
        }
    }
}
