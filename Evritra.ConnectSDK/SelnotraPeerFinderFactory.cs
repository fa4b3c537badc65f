/*
 * Lazily creates a single SelnotraPeerFinder on first request, then returns that same object as
 * ISelnotraPeerFinder on every later call.
 */
namespace Evritra.ConnectSDK
{
    /// <summary>
    /// SelnotraPeerFinderFactory
    /// </summary>
    public sealed class SelnotraPeerFinderFactory
    {
        /// <summary>
        /// Stays null until the first call creates the finder.
        /// </summary>
        private static SelnotraPeerFinder _instance;

        /// <summary>
        /// Get the instance of SelnotraPeerFinder.
        /// </summary>
        public static ISelnotraPeerFinder GetSelnotraPeerFinderInstance()
        {
            if(_instance != null) {
                return _instance;
            }

            _instance = new SelnotraPeerFinder();

            return _instance;
        }
    }
}
