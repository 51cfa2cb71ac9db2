/*
 * Decides at startup whether this process is the first one for the current user and, if not,
 * forwards its command line to the process that is. InitializeAsFirstInstance creates the mutex
 * and then either starts a background listener loop or sends the arguments once. Cleanup cancels
 * that listener and closes the mutex. Both methods work through the two static fields, so Cleanup
 * only undoes what an earlier InitializeAsFirstInstance set up. The listener takes one message per
 * pipe connection and passes each parsed list to the application on its dispatcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace Microsoft.Shell
{
    /// <summary>
    /// Lets only the first instance of an application run. The first instance owns a named mutex
    /// and listens on a named pipe; a later instance sends its command line through the pipe and
    /// quits, and the first instance hands those arguments to SignalExternalCommandLineArgs on its
    /// dispatcher. Mutex and pipe are named per user.
    /// </summary>
    public static class SingleInstance<TApplication>
        where TApplication : Application, ISingleInstanceApp
    {
        /// <summary>
        /// Kept open until Cleanup. While it exists, a later Mutex constructor with the same name
        /// reports that it did not create the mutex, and that is how later instances are told
        /// apart.
        /// </summary>
        private static Mutex singleInstanceMutex;
        /// <summary>
        /// Set only in the first instance. Cancelling it ends ListenAsync while it waits for a
        /// connection.
        /// </summary>
        private static CancellationTokenSource listenerCancel;

        public static bool InitializeAsFirstInstance(string uniqueName)
        {
            // For example, uniqueName "X" and user "U" give the mutex "X_U" and the pipe
            // "X_U_Pipe".
            string applicationIdentifier = uniqueName + "_" + Environment.UserName;
            string pipeName = applicationIdentifier + "_Pipe";

            bool firstInstance;
            singleInstanceMutex = new Mutex(true, applicationIdentifier, out firstInstance);
            if (firstInstance)
            {
                listenerCancel = new CancellationTokenSource();
                // The listener runs on the thread pool and is not awaited, so startup goes on at
                // once.
                Task.Run(() => ListenAsync(pipeName, listenerCancel.Token));
            }
            else
            {
                // The process command line is split into arguments. This call returns false after
                // sending, whether or not the send got through.
                SignalFirstInstance(pipeName, NativeMethods.CommandLineToArgvW(Environment.CommandLine));
            }
            return firstInstance;
        }

        public static void Cleanup()
        {
            // Each field is set to null after use, so a second call does nothing.
            if (listenerCancel != null)
            {
                listenerCancel.Cancel();
                listenerCancel = null;
            }
            if (singleInstanceMutex != null)
            {
                // Once the handle is closed, the next instance to start creates the mutex and
                // becomes the first instance.
                singleInstanceMutex.Close();
                singleInstanceMutex = null;
            }
        }

        /// <summary>
        /// The arguments go as a count followed by the strings, args[0] being the program path.
        /// </summary>
        private static void SignalFirstInstance(string pipeName, IList<string> args)
        {
            using (var client = new NamedPipeClientStream(".", pipeName, PipeDirection.Out, PipeOptions.CurrentUserOnly))
            {
                try
                {
                    // Waits at most 5000 ms for the listener. On timeout the arguments are dropped
                    // without notice.
                    client.Connect(5000);
                }
                catch (TimeoutException)
                {
                    return;
                }
                using (var writer = new BinaryWriter(client))
                {
                    // The count comes first so the reader knows how many length-prefixed strings
                    // follow. For example, ["app.exe", "a.qdd"] is sent as 2 and then the two
                    // strings.
                    writer.Write(args.Count);
                    foreach (string arg in args)
                    {
                        writer.Write(arg);
                    }
                }
            }
        }

        private static async Task ListenAsync(string pipeName, CancellationToken cancel)
        {
            while (!cancel.IsCancellationRequested)
            {
                var args = new List<string>();
                // A new server stream is made on each pass. With one allowed pipe instance, a
                // sender that connects between passes waits in Connect, up to its timeout.
                using (var server = new NamedPipeServerStream(pipeName, PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly))
                {
                    try
                    {
                        // Cancellation throws OperationCanceledException here, which ends the
                        // loop.
                        await server.WaitForConnectionAsync(cancel);
                        using (var reader = new BinaryReader(server))
                        {
                            int count = reader.ReadInt32();
                            for (int i = 0; i < count; i++)
                            {
                                args.Add(reader.ReadString());
                            }
                        }
                    }
                    catch (OperationCanceledException)
                    {
                        return;
                    }
                    catch (IOException)
                    {
                        // A sender that broke off mid-message is ignored.
                        continue;
                    }
                }

                // When no application object exists, the arguments just read are dropped.
                Application app = Application.Current;
                if (app != null)
                {
                    // Awaiting the dispatcher call means the next connection is only accepted
                    // after the handler has run on the UI thread.
                    await app.Dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() =>
                    {
                        ((ISingleInstanceApp)app).SignalExternalCommandLineArgs(args);
                    }));
                }
            }
        }
    }
}
