// Stand-in for the maker's backend: runs the server on the loopback address, port from the command line.
using System;
using System.Threading;

namespace Passwarden.Stubs.Server
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("usage: Server.exe <port>");
                return 2;
            }
            var server = new BackendServer();
            server.Accounts.OnMail = (login, kind, code) => Console.WriteLine($"mail to {login}: {kind} code {code}");
            server.Start(port);
            Console.WriteLine($"Listening on {server.Url}/ (set the app's ServerUrl to {server.Url}); Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
