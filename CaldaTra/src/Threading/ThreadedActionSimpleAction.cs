using System;
namespace CaldaTra.Threading;

/// <summary>
/// Stores a threaded action to be called by the threading system without parameters
/// </summary>
public class ThreadedActionSimpleAction : IThreadedAction
{

    System.Action actionToDo;

    public ThreadedActionSimpleAction(System.Action actionToDo)
    {
        this.actionToDo = actionToDo;
    }

    public void DoAction()
    {
        actionToDo.Invoke();
    }
}
