namespace QuickControlNativeLib
{
    public static class MACRO_DATA
    {
        /// <summary>
        /// The port QuickControl listens on unless it is taken.
        /// </summary>
        public const int DEFAULT_PORT = 5366;
    }
}
