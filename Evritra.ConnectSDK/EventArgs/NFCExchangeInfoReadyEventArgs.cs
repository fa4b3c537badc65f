/*
 * Event data carrying the TriggerExchangeInfo given at construction. It cannot be replaced from
 * outside.
 */
using Evritra.ConnectSDK.Trigger;
using System;

namespace Evritra.ConnectSDK.EventArgs
{
	class NFCExchangeInfoReadyEventArgs
	{
		public NFCExchangeInfoReadyEventArgs(TriggerExchangeInfo oInfo)
		{
			Info = oInfo;
		}

		public TriggerExchangeInfo Info { get; private set; }
	}
}
