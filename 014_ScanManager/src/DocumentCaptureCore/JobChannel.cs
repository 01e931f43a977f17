/*
 * Connects processes through .NET Remoting over IPC so one process can hand push-scan requests to
 * another. JobChannelServer registers a server channel named "DCU_JobRunner_IPC_" plus a port name
 * and publishes JobChannel as a singleton at "BullteinBoard"; a client calls
 * JobChannel.CreateObject with the same port name to get a proxy for that object. Calling Start on
 * the proxy runs in the server process, which wraps the request in PushScanEventArgs and routes it
 * through ChannelMethods, a static handler table keyed by channel name. The server must exist
 * before CreateObject is used, and a handler must be added under the proxy's ChannelName before
 * Start, or the request is dropped.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Remoting.Lifetime;
using System.Runtime.Remoting.Channels;

namespace DocumentCaptureCore
{
    public static class ChannelMethods
    {
        /// <summary>
        /// Process-wide table holding one handler per channel name.
        /// </summary>
        static Dictionary<string, EventHandler> methods = new Dictionary<string, EventHandler>();
        /// <summary>
        /// Replaces any handler already stored under the same name instead of chaining to it.
        /// </summary>
        public static void AddMethod(string channelName, EventHandler handler)
        {
            ChannelMethods.methods[channelName] = handler;
        }
        /// <summary>
        /// Does nothing when no handler is registered for the name, so an unmatched request is lost
        /// without an error.
        /// </summary>
        public static void FireEvent(string channelName, object sender, EventArgs e)
        {
            if (ChannelMethods.methods.ContainsKey(channelName))
            {
                ChannelMethods.methods[channelName].Invoke(sender, e);
            }
        }
        /// <summary>
        /// Removing a name that was never added is a no-op.
        /// </summary>
        public static void RemoveMethod(string channelName)
        {
            if (ChannelMethods.methods.ContainsKey(channelName))
            {
                ChannelMethods.methods.Remove(channelName);
            }
        }
    }


    /// <summary>
    /// Deriving from MarshalByRefObject makes clients hold a proxy, so their property sets and
    /// Start calls run on the server's single instance.
    /// </summary>
    public sealed class JobChannel : MarshalByRefObject
    {

        public const string ChennelName = "DCU_JobRunner_IPC";
        public const string ClassName = "BullteinBoard";
        public const string RootPort = "DCU_RootPort";

        bool isRunning;

        public bool IsRunning
        {
            get
            {
                return this.isRunning;
            }
            set
            {
                this.isRunning = value;
            }
        }

        public string ChannelName { get; set; }
        public string CurrentDevice { get; set; }

        // SecurityPermissionAttribute->General public changes due to CA1800
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public static JobChannel CreateObject(String portName)
        {
            try
            {
                string channelName = "ipc://DCU_JobRunner_IPC_" + portName + "/BullteinBoard";

                // GetObject only builds a proxy without contacting the server; the first remote
                // call is the ChannelName set below, so an unreachable server throws there and the
                // method returns null.
                JobChannel obj = (JobChannel)Activator.GetObject(typeof(JobChannel), channelName);
                // Stores the full URL on the server-side instance; Start later passes it as the
                // key to ChannelMethods.FireEvent.
                obj.ChannelName = channelName;

                return obj;
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        public JobChannel()
            : base()
        {
        }

        public void Start(PushScanRequestType requestType, int operationTimeOut)
        {
            // Request types not listed below keep EventArgs.Empty, so handlers must check for
            // PushScanEventArgs before reading a request type.
            EventArgs e = EventArgs.Empty;
            switch (requestType)
            {
                case PushScanRequestType.NewScan:
                case PushScanRequestType.Continue:
                case PushScanRequestType.Complete:
                case PushScanRequestType.Cancel:
                case PushScanRequestType.KeepAlive:
                case PushScanRequestType.EndScan:
                    e = new PushScanEventArgs(requestType, operationTimeOut);
                    break;
                default:
                    break;
            }
            ChannelMethods.FireEvent(this.ChannelName, this, e);
        }
    }

    public sealed class JobChannelServer : IDisposable
    {
        IpcServerChannel servChannel = null;

        // SecurityPermissionAttribute->General public changes due to CA1800
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateServer(String portName)
        {
            try
            {
                // The Port attribute default for IPC is required to avoid an ArgumentNullException in the constructor of IpcChannel.
                servChannel = new IpcServerChannel("DCU_JobRunner_IPC_" + portName);

                // Passing true for ensureSecurity turns on channel security; the client channel in
                // TryConnect is registered the same way.
                ChannelServices.RegisterChannel(servChannel, true);
                // Singleton mode serves every client call from one JobChannel instance in this
                // process.
                RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobChannel), "BullteinBoard", WellKnownObjectMode.Singleton);

                // Zero lease times give remote objects in this AppDomain an infinite lifetime, so
                // the singleton and its ChannelName are not collected between calls.
                LifetimeServices.LeaseTime = TimeSpan.Zero;
                LifetimeServices.RenewOnCallTime = TimeSpan.Zero;

            }
            catch (System.Exception)
            {
                // Any registration failure is reported only as false; the exception is discarded.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Static, so the root server is shared by all JobChannelServer instances and created at
        /// most once per process; RemoveChannel and Dispose do not unregister it.
        /// </summary>
        static IpcServerChannel appRootServer;

        // SecurityPermissionAttribute->General public changes due to CA1800
        [System.Security.Permissions.SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.LinkDemand, Flags = System.Security.Permissions.SecurityPermissionFlag.SerializationFormatter)]
        public bool CreateAppRootServer(String portName)
        {
            try
            {
                // The Port attribute default for IPC is required to avoid an ArgumentNullException in the constructor of IpcChannel.
                {
                    // Later calls, whatever their port name, return true without registering
                    // anything, because the first channel already exists.
                    if (appRootServer == null)
                    {
                        appRootServer = new IpcServerChannel("DCU_JobRunner_IPC_" + portName);
                        ChannelServices.RegisterChannel(appRootServer, true);
                        RemotingConfiguration.RegisterWellKnownServiceType(typeof(JobChannel), "BullteinBoard", WellKnownObjectMode.Singleton);

                        LifetimeServices.LeaseTime = TimeSpan.Zero;
                        LifetimeServices.RenewOnCallTime = TimeSpan.Zero;
                    }
                }
            }
            catch (System.Exception)
            {
                return false;
            }
            return true;
        }

        public void RemoveChannel()
        {
            try
            {
                if (this.servChannel != null)
                    ChannelServices.UnregisterChannel(this.servChannel);
            }
            catch (System.Exception)
            {
            }
        }

        public void Dispose()
        {
            this.RemoveChannel();
            this.servChannel = null;
        }
    }


    public sealed class JobChannelClient : IDisposable
    {
        IpcClientChannel clientChannel = null;

        public bool TryConnect(String portName)
        {
            try
            {
                this.clientChannel = new IpcClientChannel();
                ChannelServices.RegisterChannel(this.clientChannel, true);

                JobChannel bp = new JobChannel();
                return bp.IsRunning;
            }
            catch (System.Exception)
            {
            }

            return false;
        }

        public void Dispose()
        {
            // Unregister failures are swallowed so Dispose never throws.
            try {
                if (this.clientChannel != null)
                    ChannelServices.UnregisterChannel(this.clientChannel);
                this.clientChannel = null;
            }
            catch (System.Exception)
            {
            }
        }
    }


    /// <summary>
    /// Carries the request type and the operation timeout, passed through unchanged from
    /// JobChannel.Start.
    /// </summary>
    public class PushScanEventArgs : EventArgs
    {
        public PushScanEventArgs(PushScanRequestType type, int operationTimeOut)
        {
            RequestType = type;
            OperationTimeOut = operationTimeOut;
        }
        public int OperationTimeOut { get; set; }
        public PushScanRequestType RequestType { get; set; }
    }

}
