namespace Evritra.ConnectSDK
{
    using System;

    /// <summary>
    /// To provide the function of finding peers in network.
    /// </summary>
    public interface ISelnotraPeerFinder : IDisposable
    {
        bool StopSelnotraPeerDiscovery();

        bool IsBackgroundUpdatePeerListEnabled { get; set; }

        bool IsDiscoveryHostRequired { get; set; }

        bool AllowSelnotraDeviceWiFiDirect { get; set; }

        bool AllowSelnotraDiscoveryUDP { get; set; }

        bool AllowSelnotraDiscoveryUPNP { get; set; }

        void FindSelnotraPeersAsync();

        void CancelFindSelnotraPeersAsync();

        void PublishConnectionInfoByNFC();

        void UnpublishConnectionInfoByNFC();
    }
}
