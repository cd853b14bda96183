/*
 * Base for conversion steps that run through Execute. Execute sets the running flags, calls the
 * subclass's DoExecute, and then marks the task completed. ApplyContext stores the system provider
 * that subclasses can read.
 */
namespace CaldaTra.Engine.GameConversion;

using System.Collections.Generic;
using CaldaTra.Engine.Systems;

public abstract class BaseConversionTask
{
    public bool IsCompleted { get; set; }
    public bool IsRunning { get; set; }
    public List<BaseConversionTask> ChildTasks { get; set; }

    public ISystemProvider SystemProvider { get; private set; }

    /// <summary>
    /// Applies the context to the conversion task.
    /// </summary>
    public virtual void ApplyContext(CaldaTra.Engine.Systems.ISystemProvider systemProvider)
    {
        // Subclasses that override this should call the base so SystemProvider is set.
        SystemProvider = systemProvider;
    }

    public void PreExecute()
    {
        IsCompleted = false;
        IsRunning = true;
    }

    public void PostExecute()
    {
        IsCompleted = true;
        IsRunning = false;
    }

    public void Execute()
    {
        PreExecute();
        // If DoExecute throws, PostExecute is skipped and the task stays running and not
        // completed.
        DoExecute();
        PostExecute();
    }

    public abstract void DoExecute();
}
