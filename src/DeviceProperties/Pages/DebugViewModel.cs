/*
 * Backs the Debug page of the device properties window, letting the user open or close the filter
 * graph view of the device's display proxy. The constructor resolves that proxy through the
 * display context from ServiceLocator and listens to its PropertyChanged. Each State change
 * re-evaluates both commands, which are enabled only while a stream or session is started. Unload
 * detaches the listener by clearing the proxy.
 */
using System;

using Pritebex.DCWlan;

using Pritebex.Toolkit;

namespace DirectConnect.DeviceProperties.Pages
{
    /// <summary>
    /// Ties this model to the Debug category and DebugView; OrderIndex is 1, where GeneralViewModel
    /// leaves it at the default 0.
    /// </summary>
    [PropertiesRegistration("Debug", typeof(DebugView), OrderIndex = 1)]
    public class DebugViewModel : ObservableObject, IUnloadable
    {
        readonly DCDevice _device;
        IDCDisplayDeviceProxy _displayDevice;

        public DebugViewModel(DCDevice device)
        {
            if (device == null)
            {
                throw new System.ArgumentNullException("device");
            }

            _device = device;
            // If no context is found, DisplayDevice stays null and both commands stay disabled.
            ResetDisplayDevice();

            DisplayGraphViewCommand = new DelegateCommand<object>(DisplayGraphView, CanDisplaygraphView);
            DeleteGraphViewCommand = new DelegateCommand<object>(DeleteGraphView, CanDeleteGraphView);
        }

        private void ResetDisplayDevice()
        {
            // Get the current display device
            IDCDisplayContext context = ServiceLocator.GetInstance<IDCDisplayContext>(null);

            // This should not happen unless the application failed to initialize the context
            if (context != null)
            {
                DisplayDevice = context.GetDisplayProxy(_device);
            }
        }

        void DisplayDevice_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Other property names are ignored; only State affects whether the commands can run.
            if (e.PropertyName == "State")
            {
                OnDisplayDeviceStateChanged((IDCDisplayDeviceProxy)sender);
            }
        }

        void OnDisplayDeviceStateChanged(IDCDisplayDeviceProxy device)
        {
            // Makes bound controls query CanDisplaygraphView and CanDeleteGraphView again.
            DisplayGraphViewCommand.RaiseCanExecuteChanged();
            DeleteGraphViewCommand.RaiseCanExecuteChanged();
        }

        public bool IsDebuggable
        {
            get
            {
                // Reads the EnableDebugView setting, passing false as the fallback.
                return Settings.Get<bool>("EnableDebugView", false);
            }
        }

        private IDCDisplayDeviceProxy DisplayDevice
        {
            get
            {
                return _displayDevice;
            }
            set
            {
                // Assigning the same proxy again does nothing, and the old proxy is detached
                // before the new one is attached, so at most one proxy notifies this model.
                if (_displayDevice != value)
                {
                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged -= DisplayDevice_PropertyChanged;
                    }

                    _displayDevice = value;

                    if (_displayDevice != null)
                    {
                        _displayDevice.PropertyChanged += DisplayDevice_PropertyChanged;
                    }
                }
            }
        }

        public DelegateCommand<object> DisplayGraphViewCommand
        {
            get
            {
                return _displayGraphViewCommand;
            }
            private set
            {
                _displayGraphViewCommand = value;
            }
        }
        private DelegateCommand<object> _displayGraphViewCommand;

        private void DisplayGraphView(object parameter)
        {
            // Covers execution after Unload or when no context was found.
            if (DisplayDevice != null)
            {
                DisplayDevice.OpenFilterGraphView();
            }
        }

        private bool CanDisplaygraphView(object parameter)
        {
            // No proxy, or a proxy in any state other than StreamStared or SessionStarted,
            // disables the command.
            return DisplayDevice != null && (DisplayDevice.State == DCDisplayDeviceState.StreamStared || DisplayDevice.State == DCDisplayDeviceState.SessionStarted);
        }

        public DelegateCommand<object> DeleteGraphViewCommand
        {
            get
            {
                return _deleteGraphViewCommand;
            }
            private set
            {
                _deleteGraphViewCommand = value;
            }
        }
        private DelegateCommand<object> _deleteGraphViewCommand;

        private void DeleteGraphView(object parameter)
        {
            if (DisplayDevice != null)
            {
                DisplayDevice.CloseFilterGraphView();
            }
        }

        private bool CanDeleteGraphView(object parameter)
        {
            return DisplayDevice != null && (DisplayDevice.State == DCDisplayDeviceState.StreamStared || DisplayDevice.State == DCDisplayDeviceState.SessionStarted);
        }

        #region IUnloadable Members

        public void Unload()
        {
            // Going through the setter removes this model from the proxy's PropertyChanged list,
            // so the proxy stops referencing it.
            DisplayDevice = null;
        }

        #endregion
    }
}
