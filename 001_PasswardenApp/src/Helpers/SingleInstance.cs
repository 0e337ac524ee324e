using System;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// One running app a user: the first start holds a named mutex and listens on a named pipe; a
    /// later start hands its arguments to the first over the pipe and ends.
    /// </summary>
    public class SingleInstance
    {
        private readonly string name;
        private Mutex mutex;

        /// <summary>
        /// Raised in the first instance, on its UI thread, with the arguments of a later start.
        /// </summary>
        public event Action<string[]> ArgsRecieved;

        public SingleInstance(Guid appGuid)
        {
            name = $"{appGuid}-{Environment.UserDomainName}-{Environment.UserName}";
        }

        public Window Run(Func<Window> createMainWindow, string[] args)
        {
            mutex = new Mutex(true, name, out bool first);
            if (first)
            {
                Listen();
                return createMainWindow();
            }

            try
            {
                using (var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out))
                using (var writer = new BinaryWriter(pipe))
                {
                    pipe.Connect(3000);
                    writer.Write(args.Length);
                    foreach (var arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
            catch (Exception e) when (e is IOException || e is TimeoutException)
            {
                // The first instance is not listening yet or any more: the arguments are dropped.
            }
            Environment.Exit(0);
            return null;
        }

        private async void Listen()
        {
            while (true)
            {
                using (var pipe = new NamedPipeServerStream(name, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    await Task.Factory.FromAsync(pipe.BeginWaitForConnection, pipe.EndWaitForConnection, null);
                    string[] args;
                    try
                    {
                        args = await Task.Run(() =>
                        {
                            var reader = new BinaryReader(pipe);
                            var read = new string[reader.ReadInt32()];
                            for (int i = 0; i < read.Length; i++)
                            {
                                read[i] = reader.ReadString();
                            }
                            return read;
                        });
                    }
                    catch (IOException)
                    {
                        // A start that broke off while writing: nothing to hand on.
                        continue;
                    }
                    ArgsRecieved?.Invoke(args);
                }
            }
        }
    }
}
