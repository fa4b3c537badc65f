/*
 * Internal contract to query, start and stop a discovery host.
 */
namespace Evritra.ConnectSDK.Implementation.DevHost
{
    interface ISelnotraDevHost
    {
        bool IsDiscoveryEnabled();
        
        bool StartDiscoveryHost();
        
        bool StopDiscoveryHost();
    }
}
