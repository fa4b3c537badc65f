namespace Evritra.ConnectSDK
{
    /// <summary>
    /// A failure of the control link to a peer: a socket read or write, or a missed heart beat.
    /// </summary>
    public sealed class SelnotraPeerSocketExceptionEventArgs
    {
        /// <summary>
        /// The exception type is fixed here. Message and FileName are optional and set afterwards.
        /// </summary>
        public SelnotraPeerSocketExceptionEventArgs(SocketExceptionType eExceptionType)
        {
            ExceptionType = eExceptionType;
        }

        public SocketExceptionType ExceptionType
        {
            get;
            private set;
        }

        public string Message
        {
            get;
            set;
        }

        public string FileName
        {
            get;
            set;
        }
    }
}
