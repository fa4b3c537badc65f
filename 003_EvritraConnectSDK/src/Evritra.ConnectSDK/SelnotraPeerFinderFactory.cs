namespace Evritra.ConnectSDK
{
    using System.Runtime.InteropServices.WindowsRuntime;
    using Windows.Foundation;
    using Evritra.SDKCommon;

    /// <summary>
    /// To return an instance of SelnotraPeerFinder.
    /// </summary>
    public sealed class SelnotraPeerFinderFactory
    {
        /// <summary>
        /// To get an instance of SelnotraPeerFinder
        /// </summary>
        /// <returns>the identical SelnotraPeerFinder instance</returns>
        public static ISelnotraPeerFinder GetSelnotraPeerFinderInstance()
        {
            SelnotraPeerFinder instance = SelnotraPeerFinder.Instance;
            instance.Initilize();
            return instance;
        }
    }
}
