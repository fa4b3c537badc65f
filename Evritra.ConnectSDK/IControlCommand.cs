/*
 * Exposes which control command a message carries, as a read-only ControlCommandType.
 */
using System;
using Evritra.ConnectSDK.Control;

namespace Evritra.ConnectSDK
{
    #region IControlCommand Interface

    public interface IControlCommand
    {
        ControlCommandType Type
        {
            get;
        }
    }
    #endregion IControlCommand Interface
}
