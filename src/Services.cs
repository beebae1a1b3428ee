/*
 * Declares small service contracts: a tracker of history devices whose add and remove calls report
 * a bool, an application close request, and an options view.
 */
using System.Collections.ObjectModel;

namespace DirectConnect
{
    public interface IExperienceTracker
    {
        ReadOnlyObservableCollection<HistoryDevice> HistoryDevices { get; }
        bool AddHistoryDevice(HistoryDevice device);
        bool RemoveHistoryDevice(HistoryDevice device);
    }

    public interface IMainClosable
    {
        void TryCloseApplication();
    }

    public interface IOptionsService
    {
        void Show();
        bool IsActive { get; }
    }
}
