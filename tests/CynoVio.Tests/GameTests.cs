/*
 * Drives the package controller end to end against the test server that each Client sets up. Each
 * test adds packages on the server, starts or creates the controller, waits on controller or
 * package state, and then asserts on files, options and returned results. Game paths and versions
 * reach the controller only through options written with SetOption followed by LoadGameKeys.
 * Launch and running-game checks use real shell scripts or a copy of /bin/sleep, so they observe
 * actual child processes.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Controls;
using Xunit;
using State = CynoVio.Controllers.PackageController.ServerConnectState;

namespace CynoVio.Tests
{
    public class GameTests : IDisposable
    {
        /// <summary>
        /// C source text used as the contents of every self-update file; the tests only check which
        /// of these files gets downloaded.
        /// </summary>
        const string Sleeper = "int main(void) { sleep(4); return 0; }";
        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test gets its own
        /// Client, released in Dispose.
        /// </summary>
        readonly Client client = new Client();

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// The options are written first and LoadGameKeys rereads them, so the states and uninstall
        /// results asserted after each call reflect the new folder and version.
        /// </summary>
        void SetGameKeys(string folder, string version)
        {
            client.SetOption("Game", "InstallDir", folder);
            client.SetOption("Game", "Version", version);
            Program.RegistryConfig.LoadGameKeys();
        }

        [Fact]
        public void DownloadGameIsRefusedWhenTheDiskIsTooSmall()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "System/ArmyOps.exe", "game");
            // SetLength grows core.tar to 15L << 40 bytes, that is 15 × 2^40 or 15 TiB, without
            // writing data, so the package is far larger than any test disk.
            using (FileStream huge = File.OpenWrite(Path.Combine(client.Server.Folder, "aa2", "2.8.0.0", "core.tar")))
                huge.SetLength(15L << 40);
            PackageController controller = client.Start();

            // DownloadGame must throw before changing anything: the message names disk space and
            // the core state stays Available.
            Exception refused = Assert.Throws<InsufficientMemoryException>(() => controller.DownloadGame());
            Assert.Contains("Not enough disk space", refused.Message);
            Assert.Equal(PackageController.InstallState.INSTALL_STATE_AVAILABLE, controller.CoreInstallState);
        }

        [Fact]
        public void GameDownloadInstallLaunchAndUninstall()
        {
            // Core carries two shell scripts named like the game and editor executables; each one
            // touches a file in its working directory when run.
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "System/ArmyOps.exe", "#!/bin/sh\ntouch launched\n", "System/AAEditor.exe", "#!/bin/sh\ntouch edited\n");
            client.Server.AddPackage(2, "aa2", "2.8.0.0", "maps", "Maps/a.map", "m");
            PackageController controller = client.Start();
            string folder = Temp.NewFolder();
            // With nothing installed yet, uninstall reports NOTINSTALLED rather than failing.
            Assert.Equal(PackageController.UninstallResult.UNINSTALL_RESULT_NOTINSTALLED, controller.UninstallGame());

            controller.DownloadGame();
            // Download and install run in the background, so each step waits for the next state
            // before the following call.
            Client.WaitFor(() => controller.CoreInstallState == PackageController.InstallState.INSTALL_STATE_READYTOINSTALL);
            controller.InstallGame(folder, null);
            Client.WaitFor(() => controller.CoreInstallState == PackageController.InstallState.INSTALL_STATE_INSTALLED);
            Assert.Equal(100, controller.GameInstallProgress);
            // The game and punkbuster states come from the game keys, so they are checked only
            // after the keys name the folder and version.
            SetGameKeys(folder, "2.8.0.0");
            Assert.Equal(PackageController.InstallState.INSTALL_STATE_INSTALLED, controller.GameInstallState);
            Assert.Equal(PackageController.InstallState.INSTALL_STATE_READYTOINSTALL, controller.GamePunkbusterInstallState);

            // Both scripts need the execute bit before the controller can start them.
            Temp.MakeExecutable(Path.Combine(folder, "System", "ArmyOps.exe"));
            Temp.MakeExecutable(Path.Combine(folder, "System", "AAEditor.exe"));
            controller.LaunchGame();
            controller.LaunchEditor();
            // The marker files appear under System, so both programs ran with that folder as their
            // working directory.
            Client.WaitFor(() => File.Exists(Path.Combine(folder, "System", "launched")) && File.Exists(Path.Combine(folder, "System", "edited")));

            // A copy of /bin/sleep named ArmyOps, run for 30 seconds, is the running game that
            // uninstall must detect and refuse with RUNNING.
            File.Copy("/bin/sleep", Path.Combine(folder, "ArmyOps"));
            Temp.MakeExecutable(Path.Combine(folder, "ArmyOps"));
            using (Process game = Process.Start(new ProcessStartInfo(Path.Combine(folder, "ArmyOps"), "30") { UseShellExecute = false }))
            {
                Assert.Equal(PackageController.UninstallResult.UNINSTALL_RESULT_RUNNING, controller.UninstallGame());
                game.Kill();
                game.WaitForExit();
            }
            SetGameKeys(folder, "2.7.0.0");
            Assert.Equal(PackageController.UninstallResult.UNINSTALL_RESULT_NOTFOUND, controller.UninstallGame());
            SetGameKeys(folder, "2.8.0.0");
            Assert.Equal(PackageController.UninstallResult.UNINSTALL_RESULT_SUCCESS, controller.UninstallGame());
            // Files are removed in the background, so the test waits for the game executable to
            // disappear.
            Client.WaitFor(() => !File.Exists(Path.Combine(folder, "System", "ArmyOps.exe")));
            // The add-on that was never installed passes quietly.
            Client.WaitFor(() => client.Package("maps").CurrentState == Package.State.PACKAGE_STATE_AVAILABLE);
            // The client must not have recorded any error during the whole sequence.
            Assert.Empty(client.Errors);
        }

        [Fact]
        public void ServerManagerIsLaunchedFromItsFolder()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            PackageController controller = client.Start();
            // The trailing slash matters because the paths below are built by plain string
            // concatenation.
            string folder = Temp.NewFolder() + "/";
            client.SetOption("Game", "AASMDir", folder);
            Program.RegistryConfig.LoadGameKeys();
            // The check is false until AA Server Manager.exe exists in the configured folder.
            Assert.False(controller.aasmIsPresent());
            File.WriteAllText(folder + "AA Server Manager.exe", "#!/bin/sh\ntouch started\n");
            Temp.MakeExecutable(folder + "AA Server Manager.exe");
            Assert.True(controller.aasmIsPresent());
            controller.LaunchAASM();
            // The script touches a relative path, so the marker in the configured folder shows
            // that it started there.
            Client.WaitFor(() => File.Exists(folder + "started"));
        }

        /// <summary>
        /// With one self-update version the patch file is expected, and with two it is the newest
        /// version's full file. In both cases only the newest version's chosen file is downloaded.
        /// </summary>
        [Theory]
        [InlineData(new[] { "1.2.4.3" }, "patch")]
        [InlineData(new[] { "1.2.4.3", "1.2.4.4" }, "full")]
        public void SelfUpdateIsDownloadedAskedInstalledAndClosesTheClient(string[] versions, string kind)
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            // Each version takes two consecutive package ids starting at 10: one version uses 10
            // and 11, and two versions use 10 to 13.
            int id = 10;
            foreach (string version in versions)
            {
                client.Server.AddPackage(id++, "aadc", version, "patch", "aadc." + version + ".patch", Sleeper);
                client.Server.AddPackage(id++, "aadc", version, "full", "aadc." + version + ".full", Sleeper);
            }
            // The client answers yes to the self-update question; the test then waits for the
            // client to close.
            client.AnswerSelfUpdate = true;
            PackageController controller = client.Start();
            string newest = versions[versions.Length - 1];

            Client.WaitFor(() => client.Closed);
            // Exactly one question is asked, even when two versions are offered.
            Assert.Equal(1, client.SelfUpdateQuestions);
            Assert.True(File.Exists(Path.Combine(client.CacheFolder, "aadc." + newest + "." + kind)));
            Assert.True(controller.Repositories["aadc"].Versions[newest].IsPackageDownloaded(kind));
            // The other kind of file for the same version must not have been downloaded.
            Assert.False(controller.Repositories["aadc"].Versions[newest].IsPackageDownloaded(kind == "patch" ? "full" : "patch"));
        }

        [Fact]
        public void GamePatchIsOfferedDownloadedAndBecomesTheTarget()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            client.Server.AddPackage(2, "aa2-patch", "2.8.0.0", "patch", "b.txt", "b");
            client.Server.AddPackage(3, "aa2-patch", "2.9.0.0", "patch", "c.txt", "c");
            client.SetOption("Game", "Version", "2.8.0.0");
            client.AnswerGameUpdate = true;
            PackageController controller = client.Start();

            Client.WaitFor(() => controller.TargetVersion != null && controller.TargetVersion.Repository == "aa2-patch"
                && controller.TargetVersion.IsPackageDownloaded("patch"));
            Assert.Equal(new System.Version(2, 9, 0, 0), controller.TargetVersion.Number);
            Assert.Equal(1, client.GameUpdateQuestions);
        }

        [Fact]
        public void RepairAfterAnUncleanShutdownAndDefragBackToConnected()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            // Only the server is started here. Create builds the controller without its workers,
            // so repair or defrag can be requested before StartWorkers runs.
            client.Server.Start();
            Directory.CreateDirectory(client.CacheFolder);
            // The cache holds one four-byte file, 7.tar, and a map with four entries. The asserts
            // expect repair to keep just the two "7 4" entries and defrag to fold them into one.
            File.WriteAllText(Path.Combine(client.CacheFolder, "7.tar"), "1234");
            File.WriteAllText(Path.Combine(client.CacheFolder, "aa_data.fmap"), "9 100\n7 4\n7 4\n5 3\n");
            // CleanShutdown set to 0 marks the previous run as not shut down cleanly, which the
            // controller reads when it is created.
            client.SetOption("", "CleanShutdown", 0);
            PackageController controller = client.Create();
            Assert.False(Program.RegistryConfig.CleanShutdown);

            controller.RepairDownloadCache();
            // The request only changes the connect state; the work begins with StartWorkers and
            // ends back in CONNECTED.
            Assert.Equal(State.CONNECT_STATE_REPAIR_CACHE, controller.ConnectStatus);
            controller.StartWorkers();
            Client.WaitFor(() => controller.ConnectStatus == State.CONNECT_STATE_CONNECTED);
            Assert.Equal("7 4\n7 4\n", File.ReadAllText(Path.Combine(client.CacheFolder, "aa_data.fmap")));
            // The first controller is shut down before a second one is created over the same cache
            // folder.
            controller.Shutdown();

            controller = client.Create();
            controller.DefragDownloadCache();
            Assert.Equal(State.CONNECT_STATE_DEFRAG_CACHE, controller.ConnectStatus);
            controller.StartWorkers();
            Client.WaitFor(() => controller.ConnectStatus == State.CONNECT_STATE_CONNECTED);
            Assert.Equal("7 4\n", File.ReadAllText(Path.Combine(client.CacheFolder, "aa_data.fmap")));
        }

        [Fact]
        public void PostersAreFetchedAndCopiedIntoTheGame()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            // The server publishes a version file, a list of poster names and the two posters that
            // the list names.
            File.WriteAllText(Path.Combine(client.Server.Folder, "aa.dcds.image.version"), "3\n");
            File.WriteAllText(Path.Combine(client.Server.Folder, "aa.dcds.image.list"), "poster1.jpg\nposter2.jpg\n");
            File.WriteAllText(Path.Combine(client.Server.Folder, "poster1.jpg"), "one");
            File.WriteAllText(Path.Combine(client.Server.Folder, "poster2.jpg"), "two");
            string game = Temp.NewFolder();
            // System/DynamicContent exists in the game folder before the start, and the posters
            // are expected in its Posters subfolder.
            Directory.CreateDirectory(Path.Combine(game, "System", "DynamicContent"));
            client.SetOption("Game", "InstallDir", game);
            client.Start();

            string posters = Path.Combine(game, "System", "DynamicContent", "Posters");
            Client.WaitFor(() => File.Exists(Path.Combine(posters, "poster2.jpg")));
            Assert.Equal("one", File.ReadAllText(Path.Combine(posters, "poster1.jpg")));
            // The version file is kept under the client's own Images/Posters folder with the
            // server's text, compared after trimming the newline.
            Assert.Equal("3", File.ReadAllText(Path.Combine(client.InstallDir, "Images", "Posters", "aa.dcds.image.version")).Trim());
        }

        [Fact]
        public void ClosingTheMainFormFreesTheClientAndRestartCloses()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            client.Server.Start();
            // This test builds the real parts and main form, so the waits pump messages with
            // Application.DoEvents while the form connects and closes.
            Program.CreateParts();
            MainForm form = new MainForm();
            form.Show();
            Client.WaitFor(() => { Application.DoEvents(); return Program.PkgController.ConnectStatus == State.CONNECT_STATE_CONNECTED; });
            // CleanShutdown stays false while the client runs and becomes true only once closing
            // completes.
            Assert.False(Program.RegistryConfig.CleanShutdown);

            // Restart must close and dispose the main form, mark the controller as needing a
            // restart, reset it to UNINITIALIZED and leave the SDK uninitialized.
            Program.PkgController.Restart();
            Client.WaitFor(() => { Application.DoEvents(); return form.IsDisposed; });
            Assert.True(Program.PkgController.RequiresRestart);
            Assert.Equal(State.CONNECT_STATE_UNINITIALIZED, Program.PkgController.ConnectStatus);
            Assert.True(Program.RegistryConfig.CleanShutdown);
            Assert.Equal((int)Models.AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SDK_NOT_INITIALIZED, Program.AA3DCDSSdk.Refresh());
        }
    }
}
