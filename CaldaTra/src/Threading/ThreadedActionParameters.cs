using System;
namespace CaldaTra.Threading;

/// <summary>
/// Stores a threaded action to be called by the threading system with 1 parameter passed into the method
/// </summary>
/// <typeparam name="T">First parameter of the method invocation</typeparam>
public class ThreadedActionParameters<T> : IThreadedAction
{
    private T p1;
    System.Action<T> actionToDo;

    public ThreadedActionParameters(System.Action<T> actionToDo, T p1)
    {

        this.p1 = p1;
        this.actionToDo = actionToDo;
    }

    public void DoAction()
    {
        actionToDo.Invoke(p1);
    }
}

/// <summary>
/// Stores a threaded action to be called by the threading system with 2 parameters passed into the method
/// </summary>
/// <typeparam name="T1">First parameter of the method invocation</typeparam>
/// <typeparam name="T2">Second parameter of the method invocation</typeparam>
public class ThreadedActionParameters<T1, T2> : IThreadedAction
{
    private T1 p1;
    private T2 p2;
    System.Action<T1, T2> actionToDo;
    public ThreadedActionParameters(System.Action<T1, T2> actionToDo, T1 p1, T2 p2)
    {
        this.p1 = p1;
        this.p2 = p2;
        this.actionToDo = actionToDo;
    }

    public void DoAction()
    {
        actionToDo.Invoke(p1, p2);
    }
}
