/*
 * Keeps the list of previously used devices and persists it as an XML array of HistoryDevice in
 * the local data folder. The list is loaded once at construction. Add and Remove change the
 * in-memory collection on the calling thread and then queue a background rewrite of the whole
 * file. Entries are matched by P2P MAC when added but by MAC when removed.
 */
namespace DirectConnect
{
    using System;
    using System.Collections.ObjectModel;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Xml.Serialization;

    using Pritebex.Toolkit;

    public class ExperienceTracker : IExperienceTracker
    {

        public ExperienceTracker()
        {
            _historyDevices = new ObservableCollection<HistoryDevice>();
            _readonlyHistoryDevices = new ReadOnlyObservableCollection<HistoryDevice>(_historyDevices);

            // A missing, empty or malformed file only logs a warning and leaves the list empty.
            LoadHitoryDevices();
        }

        /// <summary>
        /// Observers see every change, but only AddHistoryDevice and RemoveHistoryDevice can change
        /// the list.
        /// </summary>
        public ReadOnlyObservableCollection<HistoryDevice> HistoryDevices
        {
            get { return _readonlyHistoryDevices; }
        }

        public bool AddHistoryDevice(HistoryDevice device)
        {
            // A device without both MACs is refused without touching the list or the file.
            if (device == null || string.IsNullOrEmpty(device.MacAddress) || string.IsNullOrEmpty(device.P2PMacAddress))
            {
                return false;
            }
            // An entry with the same P2P MAC is replaced and the new one goes to the end, so the
            // list ends up ordered by last update. For example, adding A, then B, then A again
            // gives B, A. The string comparison is case-sensitive.
            var oldDevice = _historyDevices.FirstOrDefault(d => d.P2PMacAddress.Equals(device.P2PMacAddress));
            if (oldDevice != null)
            {
                _historyDevices.Remove(oldDevice);
            }

            // CreationTime comes from the passed object and is not carried over from any replaced
            // entry.
            device.LastAccessTime = DateTime.Now;

            _historyDevices.Add(device);
            FlushHistoryDevices();

            Logging.Info("ExperienceTracker: History device {0} updated.", device.DeviceName);
            return true;
        }

        public bool RemoveHistoryDevice(HistoryDevice device)
        {
            // The device must not be null. Only the first entry with an equal MacAddress is
            // removed.
            var removeObject = _historyDevices.FirstOrDefault(d => d.MacAddress.Equals(device.MacAddress));
            if (removeObject != null && _historyDevices.Remove(removeObject))
            {
                FlushHistoryDevices();
                Logging.Info("ExperienceTracker: History device {0} removed.", device.DeviceName);
                return true;
            }
            // Reached when no entry has that MAC; the file is then left unchanged.
            Logging.Warn("ExperienceTracker: Remove history device {0} failed.", device.DeviceName);
            return false;
        }

        /// <summary>
        /// Snapshots the list on the calling thread so the background write never enumerates the
        /// live collection while it changes. Writes run one at a time and each writes the newest
        /// snapshot, so an older one never lands last.
        /// </summary>
        private void FlushHistoryDevices()
        {
            _flushDevices = _historyDevices.ToArray();

            ThreadPool.QueueUserWorkItem((state) =>
            {
                lock (_flushLock)
                {
                    try
                    {
                        // FileMode.Create truncates any existing file, so a shorter list leaves no
                        // leftover XML from the previous write.
                        using (var fs = new FileStream(HistoryDevicesFilePath, FileMode.Create, FileAccess.Write))
                        {
                            var serializer = new XmlSerializer(typeof (HistoryDevice[]));
                            serializer.Serialize(fs, _flushDevices);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed write is only logged, and the in-memory list keeps the change.
                        Logging.Error("FlushHistoryDevices: {0}", e);
                    }
                }
            });
        }

        private void LoadHitoryDevices()
        {
            try
            {
                using (var reader = new StreamReader(HistoryDevicesFilePath))
                {
                    var serializer = new XmlSerializer(typeof (HistoryDevice[]));
                    var devices = (HistoryDevice[]) serializer.Deserialize(reader);

                    // The list is cleared only after deserializing succeeds, so a bad file leaves
                    // it as it was.
                    _historyDevices.Clear();
                    foreach (var device in devices)
                    {
                        _historyDevices.Add(device);
                    }
                }
            }
            catch (Exception e)
            {
                Logging.Warn("LoadHitoryDevices: {0}", e);
            }
        }

        /// <summary>
        /// Read for every load and flush. The data folder is passed to CreateRecursively before the
        /// file name is appended.
        /// </summary>
        private string HistoryDevicesFilePath
        {
            get
            {
                var d = Settings.LocalAppDataDataFolder;
                var dir = new DirectoryInfo(d);
                dir.CreateRecursively();
                return System.IO.Path.Combine(d, "HistoryDevices.xml");
            }
        }

        private readonly ObservableCollection<HistoryDevice> _historyDevices;
        private readonly ReadOnlyObservableCollection<HistoryDevice> _readonlyHistoryDevices;
        private readonly object _flushLock = new object();
        /// <summary>
        /// Volatile so the pool thread reads the latest snapshot assigned by the calling thread.
        /// </summary>
        private volatile HistoryDevice[] _flushDevices;
    }
}
