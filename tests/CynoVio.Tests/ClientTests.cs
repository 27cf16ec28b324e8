/*
 * Drives the client's PackageController against the local catalog server, from startup and login
 * through download, pause, resume, stop, install, uninstall and delete. xUnit builds a new
 * ClientTests for each test, so each test gets its own Client, server and temporary folders, and
 * Dispose shuts the controller down and clears the registry key. Downloads and installs run on the
 * controller's workers, so the tests poll package state with Client.WaitFor.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Models;
using Microsoft.Win32;
using Xunit;
using State = CynoVio.Controllers.PackageController.ServerConnectState;

namespace CynoVio.Tests
{
    public class ClientTests : IDisposable
    {
        readonly Client client = new Client();

        public void Dispose()
        {
            client.Dispose();
        }

        void AddGame(string version = "2.8.0.0", int firstId = 1)
        {
            // Each call adds two packages with consecutive IDs, core and editor. Core also carries
            // a 40000-byte readme, which gives a throttled download enough bytes to be seen part
            // way through.
            client.Server.AddPackage(firstId, "aa2", version, "core", "System/ArmyOps.exe", "game " + version, "readme.txt", new string('x', 40000));
            client.Server.AddPackage(firstId + 1, "aa2", version, "editor", "System/AAEditor.exe", "editor");
        }

        [Fact]
        public void StartLoadsRepositoriesLogsInAndShowsTheNews()
        {
            AddGame("2.7.0.0", 1);
            AddGame("2.8.0.0", 3);
            string distribution = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Example Game Deploy Client");
            Directory.CreateDirectory(distribution);
            // RegistryConfig.PartnerId returns the first line of this file, and that line must
            // appear in the login entry of netlog.log.
            File.WriteAllText(Path.Combine(distribution, "distribution"), "4711\n");
            try
            {
                PackageController controller = client.Start();

                Assert.Equal(new[] { "aa2" }, controller.Repositories.Keys);
                Assert.Equal(new System.Version(2, 8, 0, 0), controller.TargetVersion.Number);
                Assert.Equal(new[] { "core", "editor" }, controller.TargetVersion.Packages.Keys);
                Assert.Equal("Hello from the master", Program.NewsController.News);
                Assert.Contains("Login Version:1.2.4.2|Login|4711", File.ReadAllText(Path.Combine(client.CacheFolder, "netlog.log")));
                // The flag reads false while the client runs; MainForm writes it true only on
                // closing.
                Assert.False(Program.RegistryConfig.CleanShutdown);
                Assert.Empty(client.Errors);
            }
            finally
            {
                // The file is removed so that later tests see no partner id.
                Directory.Delete(distribution, true);
            }
        }

        [Fact]
        public void UnreachableMasterIsReportedAndConnectTriesAgain()
        {
            AddGame();
            // The server is not started yet, so nothing listens on the port, and Init must report
            // the failure through the error callback without throwing.
            PackageController controller = client.Create();
            controller.Init();
            Assert.Equal(State.CONNECT_STATE_NOTCONNECTED, controller.ConnectStatus);
            Assert.Contains(client.Errors, e => e.StartsWith("Error: Unable to connect"));

            client.Server.Start();
            controller.Connect();
            Assert.Equal(State.CONNECT_STATE_CONNECTED, controller.ConnectStatus);

            // Init runs again with the repositories loaded, as after a cache repair.
            controller.Init();
            // Running Init twice more must keep the connection and leave a single repository
            // rather than a duplicate.
            controller.Init();
            Assert.Equal(State.CONNECT_STATE_CONNECTED, controller.ConnectStatus);
            Assert.Equal(new[] { "aa2" }, controller.Repositories.Keys);
        }

        [Fact]
        public void DownloadReachesReadyToInstallWithRealProgress()
        {
            AddGame();
            // Under speed index 15 the test can observe partial progress, and the recent rate must
            // stay within 1 to 20000 bytes a second.
            client.SetOption(@"Options\Download", "MaxDownloadSpeed", 15);
            PackageController controller = client.Start();
            Package core = client.Package("core");
            Assert.Equal(Package.State.PACKAGE_STATE_AVAILABLE, core.CurrentState);

            controller.DownloadPackage(core);
            Assert.Equal(Package.State.PACKAGE_STATE_DOWNLOADQUEUED, core.CurrentState);
            // The package is queued first, then Downloading once some but not all of its bytes
            // have arrived.
            Client.WaitFor(() => core.DownloadBytesReceived > 0 && core.DownloadBytesReceived < core.DownloadBytesTotal);
            Assert.Equal(Package.State.PACKAGE_STATE_DOWNLOADING, core.CurrentState);
            Client.WaitFor(() => core.DownloadRecentBps > 0);
            Assert.InRange(core.DownloadRecentBps, 1, 20000);
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
            Assert.Equal(100, core.DownloadPercentComplete);
            Assert.Equal(PackageController.InstallState.INSTALL_STATE_READYTOINSTALL, controller.CoreInstallState);
        }

        /// <summary>Starts the core's download under the given speed index and waits for its first bytes.</summary>
        PackageController StartThrottledDownload(int speedIndex, ulong received, out Package core)
        {
            AddGame();
            client.SetOption(@"Options\Download", "MaxDownloadSpeed", speedIndex);
            PackageController controller = client.Start();
            Package started = core = client.Package("core");
            controller.DownloadPackage(started);
            // received is a lower bound on the bytes seen before returning, so the caller pauses
            // or stops a transfer that is already under way.
            Client.WaitFor(() => started.DownloadBytesReceived > received);
            return controller;
        }

        [Fact]
        public void UsersPauseSurvivesARestartAndResumeContinues()
        {
            Package core;
            PackageController controller = StartThrottledDownload(15, 10000, out core);
            // Passing false marks a pause by the user. It is kept across Shutdown and a new Start,
            // with the byte count unchanged, until ResumeDownload.
            controller.PauseDownload(core, false);
            ulong kept = core.DownloadBytesReceived;
            Assert.Equal(Package.State.PACKAGE_STATE_PAUSEDOWNLOAD, core.CurrentState);

            controller.Shutdown();
            controller = client.Start();
            core = client.Package("core");
            Assert.Equal(Package.State.PACKAGE_STATE_PAUSEDOWNLOAD, core.CurrentState);
            Assert.Equal(kept, core.DownloadBytesReceived);

            // Sets the speed back to index 0, the value RegistryConfig reads when none is set,
            // before resuming.
            client.SetOption(@"Options\Download", "MaxDownloadSpeed", 0);
            controller.ResumeDownload(core);
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
        }

        [Fact]
        public void ForcedPauseGoesOnAfterARestart()
        {
            Package core;
            PackageController controller = StartThrottledDownload(16, 0, out core);
            // Passing true marks a forced pause. After a restart, the download goes on without a
            // ResumeDownload call and finishes.
            controller.PauseDownload(core, true);

            controller.Shutdown();
            client.SetOption(@"Options\Download", "MaxDownloadSpeed", 0);
            client.Start();
            Client.WaitFor(() => client.Package("core").CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
        }

        [Fact]
        public void StopRemovesThePartialDownload()
        {
            Package core;
            PackageController controller = StartThrottledDownload(16, 0, out core);

            // Stop resets the package to Available with zero bytes received and leaves no .part
            // file in the cache.
            controller.StopDownload(core);
            Assert.Equal(Package.State.PACKAGE_STATE_AVAILABLE, core.CurrentState);
            Assert.Equal(0UL, core.DownloadBytesReceived);
            Assert.Empty(Directory.GetFiles(client.CacheFolder, "*.part"));
        }

        Package Download(PackageController controller, string name)
        {
            Package package = client.Package(name);
            controller.DownloadPackage(package);
            Client.WaitFor(() => package.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
            return package;
        }

        [Fact]
        public void InstallIntoAFolderAndRefusalOfAnAddOnWithoutTheGame()
        {
            AddGame();
            PackageController controller = client.Start();
            Package editor = Download(controller, "editor");
            string folder = Temp.NewFolder();

            // An add-on needs the game installed first, and the refusal is thrown synchronously
            // with this exact message.
            Exception refused = Assert.Throws<Exception>(() => controller.InstallPackage(editor, folder, null));
            Assert.Equal("The package 'editor' could not be installed because America's Army could not be found.", refused.Message);

            Package core = Download(controller, "core");
            controller.InstallPackage(core, folder, null);
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_INSTALLED);
            Assert.True(File.Exists(Path.Combine(folder, "System", "ArmyOps.exe")));
            Assert.True(RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstalledState(core.ID)));
            // The saved folder is the one passed in, with a backslash appended.
            Assert.Equal(folder + "\\", RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstallDir(core.ID)));

            // Once core is installed, the same editor download now installs.
            controller.InstallPackage(editor, folder, null);
            Client.WaitFor(() => editor.CurrentState == Package.State.PACKAGE_STATE_INSTALLED);
            Assert.True(File.Exists(Path.Combine(folder, "System", "AAEditor.exe")));
        }

        [Fact]
        public void UninstallRemovesTheFilesAndDeleteTheDownload()
        {
            AddGame();
            PackageController controller = client.Start();
            Package core = Download(controller, "core");
            string folder = Temp.NewFolder();
            controller.InstallPackage(core, folder, null);
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_INSTALLED);

            // Uninstall keeps the download, so the package returns to ReadyToInstall, while its
            // files and its installed flag are gone.
            controller.UninstallPackage(core, folder, null);
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
            Assert.False(File.Exists(Path.Combine(folder, "System", "ArmyOps.exe")));
            Assert.False(RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstalledState(core.ID)));

            // DeletePackage takes effect at once. The state is Available without waiting, and the
            // tar named by the package ID is removed from the cache.
            controller.DeletePackage(core);
            Assert.Equal(Package.State.PACKAGE_STATE_AVAILABLE, core.CurrentState);
            Assert.False(File.Exists(Path.Combine(client.CacheFolder, core.ID + ".tar")));
        }
    }
}
