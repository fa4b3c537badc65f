/*
 * Command codes carried by control messages, stored as uint; after Unknown = 0 each member counts
 * up by one.
 */
namespace Evritra.ConnectSDK.Control
{
    public enum ControlCommandType : uint
    {
        Unknown = 0,
        RequestConnecting,
        AcceptConnectingRequest,
        RejectConnectingRequest,
        CancelConnecting,
        Disconnet,
        CheckConnection,

        /// <summary>
        /// The blank line does not restart numbering: RequestSending is 7, and Reserved ends at 16.
        /// </summary>
        RequestSending,
        AcceptSendingRequest,
        RejectSendingRequest,
        CancelTransmission,
        RequestResuming,
        ReplyResumingRequest,
        CompleteTransmission,
        CancelResuming,
        InstantMessage,

        Reserved
    }
}
