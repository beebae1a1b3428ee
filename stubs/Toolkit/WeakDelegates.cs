// Replacement for the maker's Pritebex.Toolkit weak event helpers: WeakDelegateReference and
// WeakDelegateManager hold handlers without keeping their targets alive.
namespace Pritebex.Toolkit
{
  using System;
  using System.Collections.Generic;
  using System.Reflection;

  public class WeakDelegateReference
  {
    private readonly WeakReference _target;
    private readonly MethodInfo _method;
    private readonly Type _delegateType;
    private readonly Delegate _staticDelegate;

    public WeakDelegateReference(Delegate target)
    {
      if (target == null)
      {
        throw new ArgumentNullException("target");
      }

      _delegateType = target.GetType();
      if (target.Target == null)
      {
        _staticDelegate = target;
      }
      else
      {
        _target = new WeakReference(target.Target);
        _method = target.Method;
      }
    }

    /// <summary>
    /// The delegate again, or null once its target has been collected.
    /// </summary>
    public Delegate Target
    {
      get
      {
        if (_staticDelegate != null)
        {
          return _staticDelegate;
        }

        var target = _target.Target;
        return target == null ? null : Delegate.CreateDelegate(_delegateType, target, _method);
      }
    }

    internal bool Matches(Delegate handler)
    {
      return _staticDelegate != null
        ? _staticDelegate.Equals(handler)
        : handler.Method == _method && ReferenceEquals(handler.Target, _target.Target);
    }
  }

  public class WeakDelegateManager
  {
    private readonly List<WeakDelegateReference> _handlers = new List<WeakDelegateReference>();

    public void Add<TDelegate>(TDelegate handler) where TDelegate : class
    {
      var del = handler as Delegate;
      if (del == null)
      {
        return;
      }

      lock (_handlers)
      {
        foreach (var single in del.GetInvocationList())
        {
          _handlers.Add(new WeakDelegateReference(single));
        }
      }
    }

    public void Remove<TDelegate>(TDelegate handler) where TDelegate : class
    {
      var del = handler as Delegate;
      if (del == null)
      {
        return;
      }

      lock (_handlers)
      {
        foreach (var single in del.GetInvocationList())
        {
          var index = _handlers.FindIndex(h => h.Matches(single));
          if (index >= 0)
          {
            _handlers.RemoveAt(index);
          }
        }
      }
    }

    /// <summary>
    /// The live handlers, as a copy; handlers whose targets are gone are dropped.
    /// </summary>
    public IEnumerable<TDelegate> Enumerate<TDelegate>() where TDelegate : class
    {
      var live = new List<TDelegate>();
      lock (_handlers)
      {
        _handlers.RemoveAll(h => h.Target == null);
        foreach (var handler in _handlers)
        {
          var del = handler.Target as TDelegate;
          if (del != null)
          {
            live.Add(del);
          }
        }
      }

      return live;
    }
  }
}
