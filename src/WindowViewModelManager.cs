/*
 * Manages at most one window at a time. Build creates the window and its view model by reflection
 * and links them. When the window closes, the handler unhooks it, unloads the view model and
 * forgets the window, after which Build may be called again. Show and Close return false when no
 * window is held.
 */
namespace DirectConnect
{
    using System;
    using System.Windows;

    using Pritebex.Toolkit;

    public class WindowViewModelManager
    {
        public void Build<TWindow, TViewModel>(params object[] args)
            where TWindow : Window
        {
            if (View != null) throw new InvalidOperationException("There is a window be managed already.");
            var baseWindow = (TWindow)Activator.CreateInstance(typeof(TWindow));
            // args must match a TViewModel constructor; for example, DCDevicePropertiesWindowModel
            // needs a single DCDevice. TWindow needs a parameterless constructor.
            var viewModel = Activator.CreateInstance(typeof(TViewModel), args);
            baseWindow.DataContext = viewModel;
            View = baseWindow;
            View.Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            var unloader = View.DataContext as IUnloadable;
            // The handler is unhooked and the DataContext cleared before Unload, so the closed
            // window keeps no reference to the view model.
            View.Closed -= OnWindowClosed;
            View.DataContext = null;
            if(unloader != null)
            {
                unloader.Unload();
            }
            View = null;
            ExperimentalGC.Collect();
        }

        public Window View { get; private set; }

        public bool IsInvalid { get { return View == null; } }

        public bool Show()
        {
            if (View == null) return false;
            View.Show();
            // Activate brings an already open window to the front.
            View.Activate();
            return true;
        }

        public bool Close()
        {
            if (View == null) return false;
            // Closing raises Closed, and the handler then releases the window and sets View to
            // null.
            View.Close();
            return true;
        }
    }
}
