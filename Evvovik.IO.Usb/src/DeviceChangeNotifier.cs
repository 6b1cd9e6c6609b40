namespace Evvovik.IO.Usb
{
    using System;
    using System.Collections.Generic;
    using System.Management;
    using System.Text.RegularExpressions;
    using Evvovik.Diagnostics;

    /// <summary>
    /// Watches WMI for PnP devices (Win32_PnPEntity) being added, removed or changed and raises
    /// <see cref="DeviceChanged"/> for those whose device id matches <see cref="SearchPattern"/>
    /// (a case-insensitive regular expression). It watches only while <see cref="IsEnabled"/> is
    /// set. Where WMI events cannot be had (Mono's System.Management), it logs that and stays inert.
    /// </summary>
    public class DeviceChangeNotifier : IDisposable
    {
        private static readonly IAppLog AppLog = AppLogManager.GetLogger(typeof(DeviceChangeNotifier));
        private static readonly List<DeviceChangeNotifier> Instances = new List<DeviceChangeNotifier>();

        private readonly object _SyncRoot = new object();
        private ManagementEventWatcher _Watcher;
        private bool _IsEnabled;
        private bool _IsDisposed;

        public DeviceChangeNotifier()
        {
            lock (Instances)
                Instances.Add(this);
        }

        /// <summary>
        /// Occurs when a matching device was added, removed or changed.
        /// </summary>
        public event EventHandler<DeviceChangeEventArgs> DeviceChanged;

        /// <summary>
        /// Gets or sets the regular expression a device id must match, for example
        /// @"HID\\VID_0927&amp;PID_701C". Null or empty matches every device.
        /// </summary>
        public string SearchPattern { get; set; }

        /// <summary>
        /// Gets or sets whether device changes are watched and reported.
        /// </summary>
        public bool IsEnabled
        {
            get { return _IsEnabled; }
            set
            {
                lock (_SyncRoot)
                {
                    if (_IsEnabled == value || (value && _IsDisposed))
                        return;
                    _IsEnabled = value;
                    if (value)
                        StartWatching();
                    else
                        StopWatching();
                }
            }
        }

        /// <summary>
        /// Stops every notifier of the process, as at shutdown.
        /// </summary>
        public static void Halt()
        {
            DeviceChangeNotifier[] instances;
            lock (Instances)
                instances = Instances.ToArray();
            foreach (var notifier in instances)
                notifier.IsEnabled = false;
        }

        private void StartWatching()
        {
            try
            {
                var query = new WqlEventQuery("__InstanceOperationEvent", TimeSpan.FromSeconds(1), "TargetInstance ISA 'Win32_PnPEntity'");
                var watcher = new ManagementEventWatcher(query);
                watcher.EventArrived += Watcher_EventArrived;
                watcher.Start();
                _Watcher = watcher;
            }
            catch (Exception e)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Warning, "Device change notifications are not available (" + SearchPattern + "). Reason: " + e.Message);
            }
        }

        private void StopWatching()
        {
            var watcher = _Watcher;
            _Watcher = null;
            if (watcher == null)
                return;
            try
            {
                watcher.EventArrived -= Watcher_EventArrived;
                watcher.Stop();
                watcher.Dispose();
            }
            catch (Exception e)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Warning, "Error stopping device change notifications. Reason: " + e.Message);
            }
        }

        private void Watcher_EventArrived(object sender, EventArrivedEventArgs e)
        {
            try
            {
                var targetInstance = e.NewEvent["TargetInstance"] as ManagementBaseObject;
                var deviceId = targetInstance == null ? null : targetInstance["DeviceID"] as string;
                if (deviceId == null || !IsEnabled)
                    return;
                if (!string.IsNullOrEmpty(SearchPattern) && !Regex.IsMatch(deviceId, SearchPattern, RegexOptions.IgnoreCase))
                    return;

                DeviceChangeEvent changeEvent;
                switch (e.NewEvent.ClassPath.ClassName)
                {
                    case "__InstanceCreationEvent":
                        changeEvent = DeviceChangeEvent.Creation;
                        break;
                    case "__InstanceDeletionEvent":
                        changeEvent = DeviceChangeEvent.Deletion;
                        break;
                    default:
                        changeEvent = DeviceChangeEvent.Modification;
                        break;
                }

                var handler = DeviceChanged;
                if (handler != null)
                    handler(this, new DeviceChangeEventArgs(changeEvent, targetInstance));
            }
            catch (Exception exc)
            {
                AppLog.WriteEntry(this, AppLogEntryType.Warning, "Error handling device change. Reason: " + exc);
            }
        }

        public void Dispose()
        {
            lock (_SyncRoot)
            {
                _IsDisposed = true;
                _IsEnabled = false;
                StopWatching();
            }
            lock (Instances)
                Instances.Remove(this);
        }
    }
}
