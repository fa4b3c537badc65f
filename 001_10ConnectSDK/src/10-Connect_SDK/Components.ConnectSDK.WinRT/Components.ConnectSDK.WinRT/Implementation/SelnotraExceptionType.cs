namespace Evritra.ConnectSDK
{
    public enum SocketExceptionType : uint
    {
        Unknown = 0,

        NetworkException,

        Reserved = 0x02
    }
}
