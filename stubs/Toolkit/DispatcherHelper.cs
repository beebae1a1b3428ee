// Replacement for the maker's Pritebex.Toolkit DispatcherHelper: retries a function on the
// current dispatcher at an interval until it succeeds or its tries run out.
namespace Pritebex.Toolkit
{
  using System;
  using System.Windows.Threading;

  public static class DispatcherHelper
  {
    public static DispatcherRepeatOperation Repeat(int interval, Func<bool> action, int times, Action exitAction)
    {
      var operation = new DispatcherRepeatOperation(interval, action, times, exitAction);
      operation.Start();
      return operation;
    }

    /// <summary>
    /// As Repeat, but returns only when done, pumping the dispatcher meanwhile.
    /// </summary>
    public static void RepeatAndWait(int interval, Func<bool> action, int times)
    {
      var frame = new DispatcherFrame();
      Repeat(interval, action, times, () => frame.Continue = false);
      Dispatcher.PushFrame(frame);
    }
  }

  public class DispatcherRepeatOperation
  {
    private readonly Func<bool> _action;
    private readonly int _times;
    private readonly Action _exitAction;
    private readonly DispatcherTimer _timer;
    private int _tries;

    internal DispatcherRepeatOperation(int interval, Func<bool> action, int times, Action exitAction)
    {
      _action = action;
      _times = times;
      _exitAction = exitAction;
      _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(interval) };
      _timer.Tick += (s, e) => Attempt();
    }

    public bool IsCompleted { get; private set; }

    internal void Start()
    {
      // The first try is made as soon as the dispatcher is free, the others every interval.
      Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(Attempt));
    }

    private void Attempt()
    {
      _timer.Stop();
      if (IsCompleted)
      {
        return;
      }

      if (_tries < _times)
      {
        _tries++;
        if (!_action())
        {
          if (_tries < _times)
          {
            _timer.Start();
            return;
          }
        }
      }

      IsCompleted = true;
      if (_exitAction != null)
      {
        _exitAction();
      }
    }
  }
}
