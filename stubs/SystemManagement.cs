// Stand-in for System.Management (WMI; Mono's throws NotImplementedException): there is no WMI here, so a query
// returns no objects.
using System.Collections.Generic;

namespace System.Management
{
    public class ManagementObject
    {
        public object this[string propertyName] => null;
    }

    public class ManagementObjectCollection : List<ManagementObject>
    {
    }

    public class ManagementObjectSearcher
    {
        public ManagementObjectSearcher(string scope, string queryString)
        {
        }

        /// <summary>
        /// Ignores the scope and query and returns no objects, where System.Management runs the
        /// query against WMI.
        /// </summary>
        public ManagementObjectCollection Get() => new ManagementObjectCollection();
    }
}
