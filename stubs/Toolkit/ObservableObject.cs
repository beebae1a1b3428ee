// Replacement for the maker's Pritebex.Toolkit view-model and command helpers: ObservableObject,
// DelegateCommand<T> and the small interfaces the program implements.
namespace Pritebex.Toolkit
{
  using System;
  using System.ComponentModel;
  using System.Windows.Input;

  public abstract class ObservableObject : INotifyPropertyChanged
  {
    public event PropertyChangedEventHandler PropertyChanged;

    /// <summary>
    /// With no name (or an empty one) every property is reported as changed.
    /// </summary>
    protected void RaisePropertyChanged(params string[] propertyNames)
    {
      if (propertyNames == null || propertyNames.Length == 0)
      {
        RaisePropertyChanged(string.Empty);
        return;
      }

      foreach (var name in propertyNames)
      {
        RaisePropertyChanged(name);
      }
    }

    protected void RaisePropertyChanged(string propertyName)
    {
      var handler = PropertyChanged;
      if (handler != null)
      {
        handler(this, new PropertyChangedEventArgs(propertyName));
      }
    }

    protected void RemoveAllPropertyChangedEventHandlers()
    {
      PropertyChanged = null;
    }
  }

  public class DelegateCommand<T> : ICommand
  {
    private readonly Action<T> _executeMethod;
    private readonly Func<T, bool> _canExecuteMethod;
    private EventHandler _canExecuteChanged;

    public DelegateCommand(Action<T> executeMethod)
      : this(executeMethod, null)
    {
    }

    public DelegateCommand(Action<T> executeMethod, Func<T, bool> canExecuteMethod)
    {
      if (executeMethod == null)
      {
        throw new ArgumentNullException("executeMethod");
      }

      _executeMethod = executeMethod;
      _canExecuteMethod = canExecuteMethod;
    }

    /// <summary>
    /// Also follows WPF's CommandManager.RequerySuggested, as WPF's own commands do.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      add
      {
        _canExecuteChanged += value;
        RequerySuggested.Add(value);
      }
      remove
      {
        _canExecuteChanged -= value;
        RequerySuggested.Remove(value);
      }
    }

    public bool CanExecute(T parameter)
    {
      return _canExecuteMethod == null || _canExecuteMethod(parameter);
    }

    public void Execute(T parameter)
    {
      _executeMethod(parameter);
    }

    public void RaiseCanExecuteChanged()
    {
      var handler = _canExecuteChanged;
      if (handler != null)
      {
        handler(this, EventArgs.Empty);
      }
    }

    bool ICommand.CanExecute(object parameter)
    {
      return CanExecute((T)parameter);
    }

    void ICommand.Execute(object parameter)
    {
      Execute((T)parameter);
    }

    // Kept apart so that only a view's subscription loads PresentationCore.
    private static class RequerySuggested
    {
      public static void Add(EventHandler handler)
      {
        CommandManager.RequerySuggested += handler;
      }

      public static void Remove(EventHandler handler)
      {
        CommandManager.RequerySuggested -= handler;
      }
    }
  }

  public interface IUnloadable
  {
    void Unload();
  }

  public interface IResourceLoader
  {
  }
}
