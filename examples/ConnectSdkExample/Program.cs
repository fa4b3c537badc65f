using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ConnectSDKInterface;
using Evritra.ConnectSDK;
using Evritra.SDKCommon;
using GalaSoft.MvvmLight.Ioc;

namespace ConnectSdkExample
{
    /// <summary>
    /// A host of the Connect SDK: "listen port" prints what each connected peer sends;
    /// "find port text" finds the first peer on the app port, connects to it and sends the text.
    /// </summary>
    static class Program
    {
        static int Main(string[] args)
        {
            // The host's part: the SDK finds this machine's PlatformInformation in SimpleIoc.
            var uid = Guid.NewGuid().ToString();
            // Registered before Listen or Find runs, since both reach the SDK, and the SDK looks
            // its PlatformInformation up here.
            SimpleIoc.Default.Register(() => new PlatformInformation(uid));
            int port;
            // A port that does not parse, or a wrong word or count, falls through to the usage
            // line and exit code 2.
            if (args.Length == 2 && args[0] == "listen" && int.TryParse(args[1], out port))
                return Listen(port);
            if (args.Length == 3 && args[0] == "find" && int.TryParse(args[1], out port))
                return Find(port, args[2]);
            Console.Error.WriteLine("usage: ConnectSdkExample listen <port> | find <port> <text>");
            return 2;
        }

        static int Listen(int port)
        {
            // Each worker is served on its own task, so the callback returns at once and one slow
            // peer does not hold up the next one.
            ConnectSdkInterface.RegisterCallback(workerId => Task.Run(() =>
            {
                byte[] data;
                int socketError;
                // Read hands back the bytes read: none means the peer has closed.
                while (ConnectSdkInterface.Read(out data, workerId, out socketError) == 0 && data.Length > 0)
                    Console.WriteLine("peer " + workerId + ": " + Encoding.UTF8.GetString(data));
                // Reached on a nonzero status as well as on an empty read.
                ConnectSdkInterface.Close(workerId);
            }));
            int status = ConnectSdkInterface.Initialize(port);
            Console.WriteLine(status == 0 ? "listening on " + port : "cannot start: " + status);
            // Workers run on thread-pool threads, which are background threads, so Main must not
            // return while listening.
            if (status == 0)
                Thread.Sleep(Timeout.Infinite);
            return status;
        }

        static int Find(int port, string text)
        {
            var finder = SelnotraPeerFinderFactory.GetSelnotraPeerFinderInstance();
            var found = new TaskCompletionSource<SelnotraPeerInformation>();
            // TrySetResult keeps only the first peer of the first report; later reports are
            // ignored.
            finder.SelnotraFindPeersEvent += (sender, e) => found.TrySetResult(e.AddedPeerInfoList[0]);
            finder.StartSelnotraPeerDiscovery((SelnotraConnectPort)port);
            // Discovery binds its sockets in the background (the tests wait for them to appear),
            // so the search waits a moment first.
            Thread.Sleep(1000);
            finder.FindSelnotraPeersAsync();
            // After 15 seconds with no peer the program gives up with exit code 1.
            if (!found.Task.Wait(15000))
            {
                Console.Error.WriteLine("no peer found");
                return 1;
            }
            var peer = found.Task.Result;
            Console.WriteLine("found " + peer.Name + " at " + peer.IPAddress);
            // Blocks on the connect; a null socket means no link was made.
            var socket = finder.ConnectSelnotraPeerAsync(peer).GetAwaiter().GetResult();
            if (socket == null)
            {
                Console.Error.WriteLine("cannot connect");
                return 1;
            }
            socket.Send(Encoding.UTF8.GetBytes(text));
            finder.DisconnectSelnotraPeer(peer);
            finder.Dispose();
            return 0;
        }
    }
}
