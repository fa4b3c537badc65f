// Stand-in for Windows.Devices.Enumeration (device watchers): this machine has no such devices, so a watcher
// starts and nothing ever arrives.
using Windows.Foundation;

namespace Windows.Devices.Enumeration
{
    public sealed class DeviceInformation
    {
        public string Id { get; }

        public static DeviceWatcher CreateWatcher(string aqsFilter) => new DeviceWatcher();
    }

    public sealed class DeviceInformationUpdate
    {
        public string Id { get; }
    }

    public sealed class DeviceWatcher
    {
#pragma warning disable CS0067 // no device ever arrives, leaves or changes
        public event TypedEventHandler<DeviceWatcher, DeviceInformation> Added;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Removed;
        public event TypedEventHandler<DeviceWatcher, DeviceInformationUpdate> Updated;
#pragma warning restore CS0067

        public void Start()
        {
        }
    }
}
