/*
 * Tests EPPlus start-up code through reflection and .NET Remoting. Command-line arguments go
 * through App's private PerseArgs into the AppConfig singleton, and the tests cover the log
 * switch, the saved image folders in Settings, and the handoff of a second launch's arguments over
 * IPC. The constructor clears AppConfig so each test sees a fresh one. Parsing and reading the
 * config both go through Foreground.Run, because AppConfig is first created there. Shared state
 * that a test changes, such as the logger, Settings, a registered channel or the ArgsReceived
 * handler, is put back in Dispose or in a finally block.
 */
extern alias EPPlusStart;

using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using Xunit;
using App = EPPlusStart::EPPlus.App;
using AppConfig = EPPlusStart::EPPlus.Util.AppConfig;
using CommandLineArgsNotifier = EPPlusStart::EPPlus.Util.CommandLineArgsNotifier;
using LogUtil = EPPlusStart::EPPlus.Util.LogUtil;
using Settings = EPPlusStart::EPPlus.Properties.Settings;

namespace Suite.Tests
{
    /// <summary>
    /// EPPlus (001) is WPF and does not build whole yet: these run its start-up files through the
    /// test-only project tests/EPPlus.Start (see there).
    /// </summary>
    public class EPPlusTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets its own folder.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "EPPlusTests-" + Guid.NewGuid().ToString("N"));

        public EPPlusTests()
        {
            Directory.CreateDirectory(_dir);
            // Every test starts from a fresh AppConfig, as a new process would.
            typeof(AppConfig).GetField("_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        public void Dispose()
        {
            // The log test turns on the process-wide logger, so it is switched off after every
            // test.
            LogUtil.GetInstance().IsEnabled = false;
            Directory.Delete(_dir, true);
        }

        /// <summary>
        /// The parsing tests only need the path to exist, so the file is left empty.
        /// </summary>
        private string NewFile(string name)
        {
            var path = Path.Combine(_dir, name);
            File.WriteAllText(path, "");
            return path;
        }

        // AppConfig refuses to be created on a background thread, and test threads are pool threads.
        private static bool ParseArgs(params string[] args)
        {
            return Foreground.Run(() =>
            {
                var app = new App();
                // PerseArgs is private, so it is found by reflection under the spelling App uses.
                var perseArgs = typeof(App).GetMethod("PerseArgs", BindingFlags.NonPublic | BindingFlags.Instance);
                try
                {
                    // The returned bool says whether start-up goes on; false ends it, as the
                    // missing-file test shows.
                    return (bool)perseArgs.Invoke(app, new object[] { args });
                }
                catch (TargetInvocationException e)
                {
                    // Invoke wraps any exception from PerseArgs in TargetInvocationException.
                    // Rethrowing the inner exception with its original stack keeps its real type
                    // for Assert.Throws. The throw after it only satisfies the compiler, because
                    // Throw never returns.
                    ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    throw;
                }
            });
        }

        private static AppConfig Config
        {
            // Read through Foreground.Run too, because the first GetInstance after the reset in
            // the constructor is the one that creates AppConfig.
            get { return Foreground.Run(() => AppConfig.GetInstance()); }
        }

        [Fact]
        public void TemplateFileStartsEditModeWithSettingsFileAndWriteProtection()
        {
            var etdx = NewFile("card.etdx");
            var settings = NewFile("print.settings");

            // The settings path is joined to /set: in a single argument, and /UA is given in upper
            // case.
            Assert.True(ParseArgs(etdx, "/set:" + settings, "/UA"));

            var config = Config;
            Assert.Equal(AppConfig.LaunchMode.EditMode, config.AppLaunchMode);
            Assert.Equal(etdx, config.EtdxPath);
            Assert.Equal(settings, config.SettingsDataPath);
            Assert.True(config.IsUnableArchiveMode);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SilentModeWinsOverATemplateFileInEitherOrder(bool silentFirst)
        {
            var etdx = NewFile("card.etdx");

            // Whether the silent switch comes before or after the file, the mode is SilentMode and
            // the file path is still kept. Both /s and /S are accepted.
            Assert.True(silentFirst ? ParseArgs("/s", etdx) : ParseArgs(etdx, "/S"));

            var config = Config;
            Assert.Equal(AppConfig.LaunchMode.SilentMode, config.AppLaunchMode);
            Assert.Equal(etdx, config.EtdxPath);
            // No /UA was given, so write protection stays off.
            Assert.False(config.IsUnableArchiveMode);
        }

        [Fact]
        public void MissingFileOrEmptySettingsPathEndsTheStart()
        {
            // A missing template file, a missing settings file, and /set: with nothing after it
            // each make PerseArgs return false.
            Assert.False(ParseArgs(Path.Combine(_dir, "missing.etdx")));
            Assert.False(ParseArgs("/set:" + Path.Combine(_dir, "missing.settings")));
            Assert.False(ParseArgs("/set:"));
            // After these failed parses, the launch mode is still NormalMode.
            Assert.Equal(AppConfig.LaunchMode.NormalMode, Config.AppLaunchMode);
        }

        [Fact]
        public void LogSwitchTurnsTheLogOnAndRecordsTheStart()
        {
            var log = LogUtil.GetInstance();
            // The old log is deleted first, so the StartUpTime line checked below can only come
            // from this start.
            if (File.Exists(log.LogFilePath))
            {
                File.Delete(log.LogFilePath);
            }

            // /nonex keeps the exception handlers off this test process.
            Assert.True(ParseArgs("/log", "/nonex"));

            Assert.True(log.IsEnabled);
            Assert.Contains("StartUpTime: ", File.ReadAllText(log.LogFilePath));
        }

        // A second launch hands its file to the running instance through CommandLineArgsNotifier.
        // Mono's IPC channel is a unix socket that refuses ensureSecurity, with which CreateServer
        // and Send register theirs, so here the channels are registered without it; the handler
        // object, its URI and the ArgsReceived event are the notifier's own.
        [Fact]
        public void SecondLaunchHandsItsFileAndWriteProtectionToTheRunningInstance()
        {
            // ApplicationId, HandlerName and the nested Handler type are private, so reflection
            // reads them to set up the endpoint under the notifier's own names.
            var notifier = typeof(CommandLineArgsNotifier);
            var applicationId = (string)notifier.GetField("ApplicationId", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var handlerName = (string)notifier.GetField("HandlerName", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var handlerType = notifier.GetNestedType("Handler", BindingFlags.NonPublic);
            var etdx = NewFile("card.etdx");

            string[] received = null;
            var done = new ManualResetEventSlim();
            // Handle is reached through remoting, so the handler keeps the arguments and then sets
            // the event the test waits on.
            CommandLineArgsNotifier.CommandLineNotificationHandler onArgs = (s, e) => { received = e.Params; done.Set(); };
            var server = new IpcServerChannel("EPPlusTests", applicationId);
            ChannelServices.RegisterChannel(server, false);
            CommandLineArgsNotifier.ArgsReceived += onArgs;
            try
            {
                // Handler's constructor is non-public, hence the true passed to CreateInstance.
                // Marshal publishes the instance under HandlerName on the server channel
                // registered above.
                RemotingServices.Marshal((MarshalByRefObject)Activator.CreateInstance(handlerType, true), handlerName, handlerType);

                var setup = new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(typeof(EPPlusTests).Assembly.Location) };
                // A second AppDomain plays the part of the second launch. It registers its own
                // client channel and reaches the handler only through the ipc URI.
                var secondLaunch = AppDomain.CreateDomain("EPPlus second launch", null, setup);
                secondLaunch.SetData("uri", "ipc://" + applicationId + "/" + handlerName);
                // DoCallBack takes a static method without parameters, so the URI and the
                // arguments reach it through SetData.
                secondLaunch.SetData("args", new[] { etdx, App.UnableArchiveMode });
                secondLaunch.DoCallBack(SendFromSecondLaunch);
                AppDomain.Unload(secondLaunch);

                // The wait allows up to 5000 ms for ArgsReceived to fire.
                Assert.True(done.Wait(5000));
                // The file path arrives unchanged, and the write-protection switch arrives as
                // "/ua".
                Assert.Equal(new[] { etdx, "/ua" }, received);
            }
            finally
            {
                // The handler is unhooked and the channel unregistered even when the test fails,
                // so a later run can register the same channel name again.
                CommandLineArgsNotifier.ArgsReceived -= onArgs;
                ChannelServices.UnregisterChannel(server);
            }
        }

        /// <summary>
        /// Runs inside the second domain. It reads its inputs from the domain data, gets a proxy to
        /// the published Handler, and calls Handle by reflection because the type is not public.
        /// </summary>
        private static void SendFromSecondLaunch()
        {
            var domain = AppDomain.CurrentDomain;
            var handlerType = typeof(CommandLineArgsNotifier).GetNestedType("Handler", BindingFlags.NonPublic);
            var channel = new IpcClientChannel();
            ChannelServices.RegisterChannel(channel, false);
            var handler = Activator.GetObject(handlerType, (string)domain.GetData("uri"));
            handlerType.GetMethod("Handle").Invoke(handler, new object[] { (string[])domain.GetData("args") });
            ChannelServices.UnregisterChannel(channel);
        }

        [Fact]
        public void LastSelectedImageFoldersComeBackAsStored()
        {
            // Settings.Default is persisted user settings, so the stored value is kept and saved
            // back in finally.
            string stored = Settings.Default.LastSelectImageDirName;
            try
            {
                // Non-ASCII folder names and a bare drive must all come back unchanged from the
                // one stored setting.
                var folders = new[] { @"C:\Users\a\Pictures", @"D:\写真\2024", "E:" };
                AppConfig.SetLastSelectImageDirName(folders);
                Assert.Equal(folders, AppConfig.GetLastSelectImageDir());

                // An empty list comes back as an empty list, not as one empty name.
                AppConfig.SetLastSelectImageDirName(new string[0]);
                Assert.Empty(AppConfig.GetLastSelectImageDir());
            }
            finally
            {
                Settings.Default.LastSelectImageDirName = stored;
                Settings.Default.Save();
            }
        }
    }
}
