/*
 * Extension that cancels a CancellationTokenSource if nothing has requested cancellation yet, then
 * disposes it. A null source is ignored.
 */
using System.Threading;

namespace Evritra.ConnectSDK
{
    internal static class CancellationTokenSourceDisposeHelper
    {
        internal static void TokenDispose(this CancellationTokenSource token)
        {
            if (token != null)
            {
                if (!token.IsCancellationRequested)
                {
                    token.Cancel();
                }
                token.Dispose();
            }
        }
    }
}
