// Replacement for the maker's Pritebex.Toolkit CompositeAsyncTask: a task made of asynchronous
// steps that run one after another, followed by its callbacks.
namespace Pritebex.Toolkit
{
  using System;
  using System.Collections.Generic;

  public interface ICompositeAsyncTask
  {
    void AddAsyncTask(Action<Action> asyncTask);
  }

  public class CompositeAsyncTask : ICompositeAsyncTask
  {
    private readonly Queue<Action<Action>> _steps = new Queue<Action<Action>>();
    private readonly Action _completed;
    private bool _done;

    public CompositeAsyncTask(Action callback)
    {
      _completed = callback;
    }

    /// <summary>
    /// The callback given to Take, if any.
    /// </summary>
    public Action Callback { get; private set; }

    /// <summary>
    /// Each step gets a continuation that it calls when it is done.
    /// </summary>
    public void AddAsyncTask(Action<Action> asyncTask)
    {
      _steps.Enqueue(asyncTask);
    }

    /// <summary>
    /// Adds a callback that runs after the constructor's one; it runs at once if the task is done.
    /// </summary>
    public void Take(Action callback)
    {
      if (_done)
      {
        callback();
        return;
      }

      Callback = Callback == null ? callback : Callback + callback;
    }

    public void Execute()
    {
      RunNext();
    }

    private void RunNext()
    {
      if (_steps.Count > 0)
      {
        var step = _steps.Dequeue();
        var continued = false;
        step(() =>
        {
          if (!continued)
          {
            continued = true;
            RunNext();
          }
        });
        return;
      }

      _done = true;
      if (_completed != null)
      {
        _completed();
      }

      if (Callback != null)
      {
        Callback();
      }
    }
  }
}
