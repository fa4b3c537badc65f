namespace Evritra.ConnectSDK
{
    /// <summary>
    /// A control command received from the peer on the control link.
    /// </summary>
    internal sealed class ControlCommandEventArgs
    {
        /// <summary>
        /// The command is stored as given; null is not rejected.
        /// </summary>
        public ControlCommandEventArgs(IControlCommand oCommand)
        {
            Command = oCommand;
        }

        public IControlCommand Command { get; private set; }
    }
}
