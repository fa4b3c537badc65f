using System.Threading;

namespace Evritra.ConnectSDK
{
    internal static class CancellationTokenSourceDisposeHelper
    {
        internal static void TokenDispose(this CancellationTokenSource token)
        {
            CancellationTokenSource lToken = token;
            if (lToken != null)
            {
                if (!lToken.IsCancellationRequested)
                {
                    lToken.Cancel();
                }
                lToken?.Dispose();
            }
        }
    }
}
