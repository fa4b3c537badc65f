using System;
using Evritra.ConnectSDK.Control;

namespace Evritra.ConnectSDK
{
    internal partial class ControlCommander
    {
        /// <summary>
        /// A peer's CheckConnection is its heart beat: it keeps the control link alive.
        /// </summary>
        private void OnControlCommandReceived(object sender, ControlCommandEventArgs args)
        {
            if (args.Command.Type == ControlCommandType.CheckConnection)
            {
                // The heartbeat manager reads this timestamp. It is refreshed before subscribers
                // run.
                HeartBeatManager.LastHeartBeatComing = DateTime.Now;
            }

            // Copied to a local so an unsubscribe between the null check and the call cannot null
            // the delegate.
            var temp = ControlCommandReceived;
            if (temp != null)
            {
                temp(sender, args);
            }
        }
    }
}
