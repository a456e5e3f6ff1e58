/*
 * Covers how a launch is interpreted and what it sets up: the command-line parser's choice of mode
 * and arguments, context-menu entries in the registry, client detection from the executables in a
 * folder, resident start, and a second copy handing its upload to the copy already running. Each
 * test builds stations or services on temporary folders and checks their effects through the
 * registry, the file system and the window-message service. The registry is reset before each
 * test, so nothing written by one test is seen by the next.
 */
using System.IO;
using Microsoft.Win32;
using Velretra.Messaging;
using Velretra.MireZo.Model.App;
using Velretra.MireZo.Model.Service;
using Velretra.MireZo.UI.App;
using Xunit;

namespace Velretra.MireZo.Tests
{
    public class LaunchTests
    {
        /// <summary>
        /// xUnit creates a new instance of the class for each test, so this reset runs before every
        /// test here.
        /// </summary>
        public LaunchTests()
        {
            TestEnvironment.ResetRegistry();
        }

        /// <summary>
        /// Each row gives the expected mode first and then the command line; the Normal row passes
        /// no command line, so args is empty.
        /// </summary>
        [Theory]
        [InlineData(LaunchMode.Balloon, "/balloon", "t@c")]
        [InlineData(LaunchMode.Option, "/option")]
        [InlineData(LaunchMode.StartResident, "/start_resident")]
        [InlineData(LaunchMode.ContextMenuOn, "/imagefilecontextmenu=on")]
        [InlineData(LaunchMode.ContextMenuOff, "/imagefilecontextmenu=off")]
        [InlineData(LaunchMode.UploadFile, "/upload_file", "a.png")]
        [InlineData(LaunchMode.UploadFileTeams, "/upload_file_teams", "a.png")]
        [InlineData(LaunchMode.Normal)]
        public void EachOptionGivesItsMode(LaunchMode mode, params string[] args)
        {
            var option = new CommandLineParser().Parse(args);

            Assert.Equal(mode, option.LaunchMode);
            // Worked example: for "/balloon" "t@c", args.Length is 2, so the expected arguments
            // are { "t@c" }; for "/option" alone or for no arguments at all, the expected
            // arguments are an empty array.
            Assert.Equal(args.Length > 1 ? new[] { args[1] } : new string[0], option.Arguments);
        }

        [Fact]
        public void ParserRules()
        {
            var parser = new CommandLineParser();

            // An upload option without a path falls through to the next option.
            Assert.Equal(LaunchMode.Option, parser.Parse(new[] { "/upload_file", "/option" }).LaunchMode);
            // A path made only of whitespace counts as missing, and with no later option to fall
            // through to, the result is Normal.
            Assert.Equal(LaunchMode.Normal, parser.Parse(new[] { "/upload_file", " " }).LaunchMode);
            // The first valid option wins, and only the first argument after it is kept.
            var option = parser.Parse(new[] { "stray.png", "/upload_file_teams", "b.png", "c.png", "/balloon", "x@y" });
            Assert.Equal(LaunchMode.UploadFileTeams, option.LaunchMode);
            Assert.Equal(new[] { "b.png" }, option.Arguments);
            // Arguments before any option are ignored.
            Assert.Equal(LaunchMode.Normal, parser.Parse(new[] { "a.png", "b.png" }).LaunchMode);
        }

        [Fact]
        public void ContextMenuIsRegisteredForInstalledClientsAndRemovedInEveryForm()
        {
            var appDir = TestEnvironment.NewFolder();
            TestEnvironment.WriteStandInProgram(appDir, ClientAppDetector.ExeFileNameStandard);
            // Only the standard client's executable is written into the folder, so the Teams
            // client counts as not installed.
            var registrar = new AppRegistrar(new ContextMenuService(), new StartupService(), new FolderPathProvider(appDir), false);

            registrar.RegisterToContextMenu();

            Assert.True(registrar.IsRegisteredToContextMenu());
            var exePath = Path.Combine(appDir, ClientAppDetector.ExeFileNameStandard);
            // Every one of the four extensions gets its own verb under SystemFileAssociations; the
            // verb's default value is the menu text, and its command subkey quotes both the
            // program path and the %1 file placeholder.
            foreach (var extension in new[] { ".png", ".gif", ".jpg", ".jpeg" })
            {
                using (var key = Registry.CurrentUser.OpenSubKey($@"Software\Classes\SystemFileAssociations\{extension}\shell\Velretra"))
                using (var command = key.OpenSubKey("command"))
                {
                    Assert.Equal("Upload to Velretra (&G)", key.GetValue(""));
                    Assert.Equal($"\"{exePath}\" \"%1\"", command.GetValue(""));
                }
                // The Teams client is not installed, so it gets no entry.
                Assert.False(new ContextMenuService().IsAppRegistered(extension, "VelretraTeams"));
            }

            registrar.UnregisterFromContextMenu();
            Assert.False(registrar.IsRegisteredToContextMenu());

            // An entry of the old form, on the generic "image" key, is found and cleared too.
            Registry.CurrentUser.CreateSubKey(@"Software\Classes\image\shell\VelretraTeams").Dispose();
            Assert.True(registrar.IsRegisteredToContextMenu());
            registrar.UnregisterFromContextMenu();
            Assert.False(registrar.IsRegisteredToContextMenu());
            Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\image\shell\VelretraTeams"));
        }

        [Fact]
        public void ClientDetectionFollowsTheExecutablesBesideTheProgram()
        {
            var appDir = TestEnvironment.NewFolder();
            var detector = new ClientAppDetector(new FolderPathProvider(appDir));
            // With an empty folder, Detect gives null rather than a client with no type.
            Assert.Null(detector.Detect());

            // Files are only added here, never removed, so the next detection sees both
            // executables.
            TestEnvironment.WriteStandInProgram(appDir, ClientAppDetector.ExeFileNameTeams);
            Assert.Equal(ClientType.Teams, detector.Detect().Type);

            TestEnvironment.WriteStandInProgram(appDir, ClientAppDetector.ExeFileNameStandard);
            var both = detector.Detect();
            Assert.Equal(ClientType.StandardAndTeams, both.Type);
            Assert.True(both.IsTeamsInstalled);
        }

        [Fact]
        public void StartResidentRegistersStartupAndStaysInTheTray()
        {
            using (var station = new Station(ClientAppDetector.ExeFileNameTeams))
            {
                station.Start(LaunchMode.StartResident);

                // A resident start turns on keep-in-tray, adds a startup entry named "Velretra"
                // for MireZo.exe in the station folder, shows the tray icon titled for the Teams
                // client, and opens the window-message service that other copies look for.
                Assert.True(station.SettingStore.LoadKeepInTaskTray());
                var exePath = Path.Combine(station.AppDir, "MireZo.exe");
                Assert.True(new StartupService().IsAppRegistered("Velretra", exePath));
                Assert.True(station.AppViewModel.IsNotifyIconVisible.Value);
                Assert.Equal("Velretra for Teams", station.AppViewModel.NotifyIconTitle.Value);
                Assert.True(new WindowMessageClient(MessagingConstants.ServiceNameForMireZo).DoesWindowMessageServiceExist());

                station.AppRegistrar.UnregisterFromStartupApps();
                Assert.False(new StartupService().IsAppRegistered("Velretra", exePath));
            }
            // Once the station is disposed, its message service no longer exists, so a later
            // launch would not find it.
            Assert.False(new WindowMessageClient(MessagingConstants.ServiceNameForMireZo).DoesWindowMessageServiceExist());
        }

        [Fact]
        public void SecondCopyForwardsItsUploadToTheRunningCopy()
        {
            // Both stations exist together; the first one started holds the message service, which
            // the second finds when it starts.
            using (var running = new Station())
            using (var second = new Station())
            {
                running.SettingStore.StoreOpenBrowser(false);
                var file = Path.Combine(second.AppDir, "shot.png");
                File.WriteAllBytes(file, new byte[] { 1, 2, 3 });
                var uploaded = 0;
                running.Uploader.OnUploaded += (_, __) => uploaded++;
                // The running copy's own upload accounts for the first count.
                running.Start(LaunchMode.UploadFile, file);

                // The second copy relays the path, then shuts down, which needs WPF.
                Assert.ThrowsAny<System.Exception>(() => second.Start(LaunchMode.UploadFileTeams, file));

                // Two uploads are expected: the running copy's own, and the one the second copy
                // relayed; the relayed one, sent with the Teams upload mode, lands in the "teams"
                // subfolder, and the second copy writes no file of its own.
                TestEnvironment.WaitUntil(() => uploaded == 2);
                Assert.Single(Directory.GetFiles(running.UploadDir));
                Assert.Single(Directory.GetFiles(Path.Combine(running.UploadDir, "teams")));
                Assert.Empty(Directory.GetFiles(second.UploadDir, "*", SearchOption.AllDirectories));
            }
        }
    }
}
