using Evritra.ConnectSDK.Trigger;
using System;

namespace Evritra.ConnectSDK.EventArgs
{
	class NFCExchangeInfoReadyEventArgs
	{
		public NFCExchangeInfoReadyEventArgs(NFCExchangeInfo oInfo)
		{
			Info = oInfo;
		}

		public NFCExchangeInfo Info { get; private set; }
	}
}
