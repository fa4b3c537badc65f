using System.ServiceProcess;
using Microsoft.Win32;

namespace QuickControlNativeLib
{
    public static class ServiceHelper
    {
        /// <summary>
        /// Sets how the service starts: its Start value (2 automatic, 3 manual, 4 disabled) under the services key.
        /// </summary>
        public static void ChangeStartMode(ServiceController service, ServiceStartMode mode)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Services\" + service.ServiceName))
            {
                key.SetValue("Start", (int)mode, RegistryValueKind.DWord);
            }
        }
    }
}
