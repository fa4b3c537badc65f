// Stand-in for System.ServiceProcess (the Windows service control manager; Mono's throws NotImplementedException):
// the services are held in this process's memory, each Stopped until it is started.
using System;
using System.Collections.Generic;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped = 1,
        Running = 4
    }

    public enum ServiceStartMode
    {
        Automatic = 2,
        Manual = 3,
        Disabled = 4
    }

    public class ServiceController : IDisposable
    {
        static readonly Dictionary<string, ServiceControllerStatus> Running = new Dictionary<string, ServiceControllerStatus>(StringComparer.OrdinalIgnoreCase);

        public ServiceController(string name)
        {
            ServiceName = name;
        }

        public string ServiceName { get; }

        public ServiceControllerStatus Status
        {
            get
            {
                lock (Running)
                {
                    ServiceControllerStatus status;
                    return Running.TryGetValue(ServiceName, out status) ? status : ServiceControllerStatus.Stopped;
                }
            }
        }

        public void Start() => Set(ServiceControllerStatus.Running, ServiceControllerStatus.Stopped);

        public void Stop() => Set(ServiceControllerStatus.Stopped, ServiceControllerStatus.Running);

        /// <summary>
        /// In this stub the method does not wait: it checks the status once and throws at once on a
        /// mismatch, unlike the real class, which polls until the timeout passes.
        /// </summary>
        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            if (Status != desiredStatus)
                throw new TimeoutException("The service " + ServiceName + " did not reach " + desiredStatus + ".");
        }

        public void Dispose()
        {
        }

        void Set(ServiceControllerStatus status, ServiceControllerStatus from)
        {
            lock (Running)
            {
                if (Status != from)
                    throw new InvalidOperationException("The service " + ServiceName + " is not " + from + ".");
                Running[ServiceName] = status;
            }
        }
    }
}
