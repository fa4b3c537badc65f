/*
 * Pairs a numbered set of control codes, running from connecting through transmission to
 * messaging, with a sealed command class that holds one command type set in its constructor.
 */
namespace Evritra.ConnectSDK.Control
{
    using System.Runtime.InteropServices.WindowsRuntime;

    /// <summary>
    /// Backed by uint with explicit values 0 to 16; Unknown is 0, which is also the default of an
    /// unassigned field of this enum.
    /// </summary>
    internal enum ControlCommandCode : uint
    {
        Unknown = 0,
        RequestConnecting = 1,
        AcceptConnectingRequest = 2,
        RejectConnectingRequest = 3,
        CancelConnecting = 4,
        Disconnet = 5,
        CheckConnection = 6,
        RequestSending = 7,
        AcceptSendingRequest = 8,
        RejectSendingRequest = 9,
        CancelTransmission = 10,
        RequestResuming = 11,
        ReplyResumingRequest = 12,
        CompleteTransmission = 13,
        CancelResuming = 14,
        InstantMessage = 15,
        Reserved = 16,
    }

    public sealed class ControlCommand : IControlCommand
    {
        public ControlCommand(ControlCommandType commandType)
        {
            Type = commandType;
        }

        /// <summary>
        /// Only the constructor assigns this, so the type stays fixed after creation.
        /// </summary>
        public ControlCommandType Type { get; private set; }
    }
}
