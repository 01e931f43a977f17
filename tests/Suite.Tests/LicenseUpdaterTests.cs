/*
 * Checks the cross-process license callback: a handler set with LicenseUpdateHandler.SetHandler
 * must run when a second application domain calls DoHandler on the instance published over an IPC
 * channel. The server channel's port name and the marshalled object name must both match the URI
 * the caller builds.
 */
using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using LicenseUpdater;
using Xunit;

namespace Suite.Tests
{
    public class LicenseUpdaterTests
    {
        /// <summary>
        /// The caller's URI repeats this value literally, so the two must change together.
        /// </summary>
        const string ApplicationId = "{07B919ED-693F-4707-AEDD-ED990894A763}";

        // The receipt app (012) publishes the handler; the scanning app (009) calls it from elsewhere,
        // here a second application domain. Mono's IPC channel is a unix socket, which cannot be
        // registered with ensureSecurity.
        [Fact]
        public void HandlerSetInTheReceiptAppRunsWhenAnotherProcessCallsDoHandler()
        {
            var called = new ManualResetEventSlim();
            var server = new IpcServerChannel(ApplicationId);
            ChannelServices.RegisterChannel(server, false);
            try
            {
                LicenseUpdateHandler.SetHandler((s, e) => called.Set());
                RemotingServices.Marshal(new LicenseUpdateHandler(), "LicenseHandler", typeof(LicenseUpdateHandler));

                var setup = new AppDomainSetup { ApplicationBase = System.IO.Path.GetDirectoryName(typeof(LicenseUpdaterTests).Assembly.Location) };
                var caller = AppDomain.CreateDomain("ScanSmart", null, setup);
                // The lambda uses no locals, so no closure object has to cross the domain
                // boundary.
                caller.DoCallBack(() =>
                {
                    var channel = new IpcClientChannel();
                    ChannelServices.RegisterChannel(channel, false);
                    var remote = (LicenseUpdateHandler)Activator.GetObject(typeof(LicenseUpdateHandler), "ipc://{07B919ED-693F-4707-AEDD-ED990894A763}/LicenseHandler");
                    remote.DoHandler();
                    ChannelServices.UnregisterChannel(channel);
                });
                AppDomain.Unload(caller);
                // The five-second timeout turns a lost call into a failure instead of a hang.
                Assert.True(called.Wait(5000));
            }
            finally
            {
                // Removing the handler and the channel lets a later test register the same port
                // name again.
                LicenseUpdateHandler.RemoveHandler();
                ChannelServices.UnregisterChannel(server);
            }
        }
    }
}
