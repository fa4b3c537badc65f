/*
 * Finds the local IP address of the adapter behind the current internet connection profile, then
 * uses it to tell whether a given address is this machine. CurrentIPAddress matches host-name
 * entries to the profile's adapter ID. When several entries match, it prefers one outside 169.254,
 * the link-local autoconfiguration range. It returns an empty string when there is no profile or
 * no matching entry.
 */
using Evritra.SDKCommon;
using System;
using System.Linq;
using Windows.Networking;
using Windows.Networking.Connectivity;

namespace Evritra.ConnectSDK
{
    using Trigger;

    internal class NetworkInterfaceHelper
    {
        public static string CurrentIPAddress()
        {
            string strResult = string.Empty;

            var internetCP = NetworkInformation.GetInternetConnectionProfile();
            if (internetCP != null && internetCP.NetworkAdapter != null)
            {
                var hostnames = NetworkInformation.GetHostNames();
                var firstIp = from hn in hostnames
                              where hn.IPInformation != null &&
                              hn.IPInformation.NetworkAdapter != null &&
                              hn.IPInformation.NetworkAdapter.NetworkAdapterId == internetCP.NetworkAdapter.NetworkAdapterId
                              select hn;
                var adapterHostNames = firstIp.ToList();
                //off line network has these state, no need network cann't set to NIC1. off network  DHCP
                if (adapterHostNames.Count == 1)
                { strResult = adapterHostNames[0].CanonicalName; }
                else if (adapterHostNames.Count > 1)
                {
                    var hostName = adapterHostNames.Where(item => !item.CanonicalName.StartsWith("169.254")).FirstOrDefault() ?? adapterHostNames[0];
                    strResult = hostName.CanonicalName;
                }
            }
            return strResult;
        }

        public static bool IsLocalQuickCast(string sIPAddr)
        {
            if (string.IsNullOrEmpty(sIPAddr))
            {
                return false;
            }

            string strLocalIp = NetworkInterfaceHelper.CurrentIPAddress();
            // A case-insensitive match means the target is this device itself, which the log
            // reports as filtered.
            if (string.Compare(strLocalIp, sIPAddr, StringComparison.OrdinalIgnoreCase) == 0
                || strLocalIp == null)
            {
                Logger.Log("Get local QuickCast, filter itself.strLocalIp=" + strLocalIp + ", Target =" + sIPAddr);
                return true;
            }
            return false;
        }
    }
}
