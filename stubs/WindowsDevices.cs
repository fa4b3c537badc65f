// Stand-in for Windows.Devices.Enumeration and Windows.Devices.Enumeration.Pnp (device watchers and UPnP
// enumeration): this machine has no such devices, so nothing ever arrives and an enumeration completes at once.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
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

        /// <summary>
        /// Empty in this stub, so Added and the other events never fire, unlike Windows, where
        /// Start enumerates the matching devices and reports each one through Added.
        /// </summary>
        public void Start()
        {
        }
    }
}

namespace Windows.Devices.Enumeration.Pnp
{
    public enum PnpObjectType
    {
        DeviceInterface = 1,
        DeviceContainer = 2,
        Device = 3
    }

    public sealed class PnpObject
    {
        public string Id { get; }

        public IReadOnlyDictionary<string, object> Properties { get; }

        public static PnpObjectWatcher CreateWatcher(PnpObjectType type, IEnumerable<string> requestedProperties, string aqsFilter) => new PnpObjectWatcher();

        public static IAsyncOperation<PnpObjectCollection> FindAllAsync(PnpObjectType type, IEnumerable<string> requestedProperties, string aqsFilter) =>
            Task.FromResult(new PnpObjectCollection()).AsAsyncOperation();

        /// <summary>
        /// This stub always fails, whatever the id, where Windows looks up the object.
        /// </summary>
        public static IAsyncOperation<PnpObject> CreateFromIdAsync(PnpObjectType type, string id, IEnumerable<string> requestedProperties) =>
            Task.FromException<PnpObject>(new ArgumentException("No such device: " + id)).AsAsyncOperation();
    }

    public sealed class PnpObjectUpdate
    {
        public string Id { get; }
    }

    public sealed class PnpObjectCollection : List<PnpObject>
    {
    }

    public sealed class PnpObjectWatcher
    {
#pragma warning disable CS0067 // no device ever arrives, leaves or changes
        public event TypedEventHandler<PnpObjectWatcher, PnpObject> Added;
        public event TypedEventHandler<PnpObjectWatcher, PnpObjectUpdate> Updated;
        public event TypedEventHandler<PnpObjectWatcher, PnpObjectUpdate> Removed;
#pragma warning restore CS0067
        public event TypedEventHandler<PnpObjectWatcher, object> EnumerationCompleted;

        public void Start() => EnumerationCompleted?.Invoke(this, null);

        public void Stop()
        {
        }
    }
}
