/*
 * Static helpers that read the local machine's identity. Two of them scan
 * NetworkInformation.GetHostNames for the first domain-name entry and the first IPv4 entry. A
 * third test checks a host name against a PlatformInformation that is fetched lazily from the
 * MvvmLight SimpleIoc container and cached. Each lookup logs and swallows exceptions, returning
 * null rather than throwing.
 */
using Evritra.SDKCommon;
using System;
using Windows.Networking;
using Windows.Networking.Connectivity;

namespace Evritra.ConnectSDK
{
    internal class ConnectCommonHelper
    {
        public static string GetLocalHostName()
        {
            string strResult = null;

            try
            {
                var oHostNameCollection = NetworkInformation.GetHostNames();
                foreach (var oHostName in oHostNameCollection)
                {
                    // Only the first DomainName entry is kept. Null comes back when none exists or
                    // when the enumeration throws.
                    if (oHostName.Type == HostNameType.DomainName)
                    {
                        strResult = oHostName.DisplayName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetLocalHostName exception:" + ex.Message);
            }
            return strResult;
        }

        public static string GetLocalHostIP()
        {
            string strResult = null;

            try
            {
                var oHostNameCollection = NetworkInformation.GetHostNames();
                foreach (var oHostName in oHostNameCollection)
                {
                    // Same scan as GetLocalHostName, keeping the first Ipv4 entry. A machine with
                    // several IPv4 addresses reports whichever GetHostNames lists first.
                    if (oHostName.Type == HostNameType.Ipv4)
                    {
                        strResult = oHostName.DisplayName;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log("GetLocalHostIP exception:" + ex.Message);
            }
            return strResult;
        }

        public static bool IsLocalHost(string hostName)
        {
            // Without PlatformInformation the local name becomes empty, so only an empty hostName
            // matches. The comparison ignores case, so "PC1" equals "pc1".
            string tempHost = GetPlatformInformation == null ? string.Empty : GetPlatformInformation.HostName;
            return string.Compare(tempHost, hostName, StringComparison.OrdinalIgnoreCase) == 0;
        }

        /// <summary>
        /// Filled on the first successful container lookup. A failed lookup leaves it null, so the
        /// next access tries again.
        /// </summary>
        private static PlatformInformation _sPlatformInfo = null;
        public static PlatformInformation GetPlatformInformation
        {
            get
            {
                if (_sPlatformInfo == null)
                {
                    try
                    {
                        _sPlatformInfo = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<PlatformInformation>();
                    }
                    catch (Exception ex)
                    {
                        Logger.Log("GetPlatformInformation exception:" + ex.Message);
                    }
                }
                return _sPlatformInfo;
            }
        }
    }
}
