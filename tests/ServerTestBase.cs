using System;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using Passwarden.Stubs.Server;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;

namespace Passwarden.Tests
{
    /// <summary>
    /// The setup the tests of the app's services share: the server stand-in on a free loopback port,
    /// no headers left from another test, and IRpcServiceExtended and IMessenger in a fresh SimpleIoc
    /// as App() registers them, on that server.
    /// </summary>
    public abstract class ServerTestBase : IDisposable
    {
        internal readonly BackendServer server = new BackendServer();

        protected ServerTestBase()
        {
            server.Start(LoopbackHttp.FreePort());
            ClientRpcModule.ClearHeadersCache();
            SimpleIoc.Default.Reset();
            SimpleIoc.Default.Register<IRpcServiceExtended>(() => new RpcServiceDecorator(new RequestBuilder(new RpcLibraryTests.InfoProvider()),
                AccountRpcTests.ServerClient(server), new RpcLibraryTests.Localizer(), SimpleIoc.Default.GetInstance<IMessenger>()));
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
        }

        public void Dispose()
        {
            server.Dispose();
            SimpleIoc.Default.Reset();
        }
    }
}
