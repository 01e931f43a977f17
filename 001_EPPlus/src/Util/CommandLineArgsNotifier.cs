/*
 * Passes command-line arguments from a second process to a running one over .NET Remoting IPC. The
 * running process calls CreateServer, which opens a named IPC server channel and publishes a
 * Handler object. Another process calls Send, which connects to the same name and calls
 * Handler.Handle remotely. Handle then raises the static ArgsReceived event in the server process
 * with a null sender. Errors on both sides are only logged.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;

namespace EPPlus.Util
{
    /// <summary>
    /// Carries the argument array exactly as Handle received it.
    /// </summary>
    public class CommandLineEventArgs : EventArgs
    {
        public CommandLineEventArgs(string[] args)
        {
            Params = args;
        }

        public string[] Params
        {
            get;
            private set;
        }
    }

    internal static class CommandLineArgsNotifier
    {
        private static LogUtil logUtil = LogUtil.GetInstance();
        private static readonly string ApplicationId = @"74D7C099-FDD2-4DD9-B5F5-584A6D881C1A";
        private static readonly string HandlerName = @"EPPlusHandler";
        private class Handler : MarshalByRefObject
        {
            public void Handle(string[] args)
            {
                ArgsReceived?.Invoke(null, new CommandLineEventArgs(args));
            }

            /// <summary>
            /// Returning null gives the published object an unlimited lease, so remoting does not
            /// disconnect it while the server runs.
            /// </summary>
            public override object InitializeLifetimeService()
            {
                return null;
            }
        }

        public delegate void CommandLineNotificationHandler(object sender, CommandLineEventArgs e);
        public static event CommandLineNotificationHandler ArgsReceived;

        public static void CreateServer()
        {
            try
            {
                // If any channel of any kind is already registered, the method returns early, so a
                // second call does not register the name again.
                if (ChannelServices.RegisteredChannels.Length > 0)
                {
                    return;
                }

                ChannelServices.RegisterChannel(new IpcServerChannel(ApplicationId), true);
                // Publishes one Handler instance under HandlerName; every Send reaches this same
                // object.
                RemotingServices.Marshal(new Handler(), HandlerName, typeof(Handler));
            }
            catch (Exception ex)
            {
                logUtil.I(ex.ToString());
            }
        }

        public static void Send(string[] value)
        {
            try
            {
                ChannelServices.RegisterChannel(new IpcClientChannel(), true);
                // GetObject only builds a proxy; the connection is attempted at Handle, so a
                // missing server raises an exception there, which is logged.
                Handler handler = (Handler)Activator.GetObject(typeof(Handler), "ipc://" + ApplicationId + "/" + HandlerName);
                handler.Handle(value);
            }
            catch (Exception ex)
            {
                logUtil.I(ex.ToString());
            }
        }
    }
}
