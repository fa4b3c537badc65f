/*
 * Kinds of socket failure; Reserved is fixed at 3, right after LocalIOException.
 */
namespace Evritra.ConnectSDK
{
    public enum SocketExceptionType : uint
    {
        Unknown = 0,

        NetworkException,

        LocalIOException,

        Reserved = 0x03
    }
}
