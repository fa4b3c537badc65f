/*
 * Declares a sealed factory class with only an empty constructor.
 */
namespace Evritra.ConnectSDK
{
    public sealed class WifiDirectSupportFactory
    {
        public WifiDirectSupportFactory()
        {
        }
    }
}
