using Evritra.SDKCommon;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Evritra.ConnectSDK
{
    interface IConnect
    {
        Task<Socket> Connect(SelnotraPeerInformation peerInfo);

        void CancelConnect(SelnotraPeerInformation peerInfo);

        bool DisConnect(SelnotraPeerInformation peerInfo);

        Task<Socket> ReConnect(SelnotraPeerInformation peerInfo);
    }
}
