namespace Evritra.ConnectSDK
{
    using System;
    using Windows.Foundation;

    public interface ISearch : IDisposable
    {
        IAsyncAction SearchDevice();
    }
}
