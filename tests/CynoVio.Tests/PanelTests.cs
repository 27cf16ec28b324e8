/*
 * Tests the download panel controls against a started controller. Reflection reaches their private
 * fields and tick handler, so the tests check grid rows, labels, button states and shown messages
 * without user input. The last test runs a throttled download and expects its measured rate to
 * drop while a process named ArmyOps runs, with no errors and the client still open.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Controls;
using DMSoft;
using Xunit;

namespace CynoVio.Tests
{
    public class PanelTests : IDisposable
    {
        readonly Client client = new Client();

        public void Dispose()
        {
            client.Dispose();
        }

        /// <summary>
        /// Reads a private instance field by name; the result of GetField is used directly, so the
        /// field must exist.
        /// </summary>
        static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>
        /// Runs the control's timer handler once with a null sender, so each refresh happens
        /// exactly when the test asks for it.
        /// </summary>
        static void Tick(DownloadControl control)
        {
            typeof(DownloadControl).GetMethod("updateTimer_Tick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { null, EventArgs.Empty });
        }

        [Fact]
        public void GridFollowsTheTargetVersionAndWarnsWhenThePeerPortIsTaken()
        {
            client.Server.AddPackage(1, "aa2-patch", "2.9.0.0", "patch", "a.txt", "a");
            client.Server.AddPackage(2, "aa2", "2.8.0.0", "core", "a.txt", "a");
            // Loopback port 8590 stays held until the finally block, through the controller start
            // and both ticks. While it is taken, IsAbleToShare is false and the upload warning
            // shows.
            TcpListener peerPort = new TcpListener(IPAddress.Loopback, 8590);
            peerPort.Start();
            try
            {
                PackageController controller = client.Start();
                Assert.False(controller.IsAbleToShare);
                using (Form form = new Form())
                {
                    DownloadControl control = new DownloadControl();
                    form.Controls.Add(control);
                    form.Show();
                    control.Init(new SkinCrafter());
                    DataGridView grid = Field<DataGridView>(control, "packageDataGridView");
                    // Before any tick, the grid holds only the base game's core package, Available
                    // and with no progress.
                    Assert.Equal(1, grid.RowCount);
                    Assert.Equal("core", grid.Rows[0].Cells["PackageNameColumn"].Value);
                    Assert.Equal("Available", grid.Rows[0].Cells["StateColumn"].FormattedValue);
                    Assert.Equal("n/a", grid.Rows[0].Cells["ProgressColumn"].FormattedValue);

                    Tick(control);
                    Assert.Equal("Version: 2.8.0.0", Field<Label>(control, "versionLabel").Text);
                    Assert.True(Field<PictureBox>(control, "uploadWarningPictureBox").Visible);

                    // Sets the private target version directly to the patch; one tick then
                    // switches the label and the single grid row to it.
                    typeof(PackageController).GetField("targetVersion", BindingFlags.NonPublic | BindingFlags.Instance)
                        .SetValue(controller, controller.Repositories["aa2-patch"].Versions["2.9.0.0"]);
                    Tick(control);
                    Assert.Equal("Version: 2.9.0.0 (patch)", Field<Label>(control, "versionLabel").Text);
                    Assert.Equal("patch", grid.Rows[0].Cells["PackageNameColumn"].Value);
                    Assert.Equal(1, grid.RowCount);
                }
            }
            finally
            {
                peerPort.Stop();
            }
        }

        [Fact]
        public void PanelButtonsReachTheController()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.txt", "a");
            client.Server.AddPackage(2, "aa2", "2.8.0.0", "editor", "b.txt", "b");
            PackageController controller = client.Start();
            Package core = client.Package("core");
            PackageDownloadControl download = new PackageDownloadControl();
            download.Tag = core;
            download.UpdateControl();
            // An Available package cannot be paused, so the pause button starts disabled.
            Assert.False(Field<Button>(download, "pauseButton").Enabled);
            Field<Button>(download, "downloadButton").PerformClick();
            Client.WaitFor(() => core.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);

            Package editor = client.Package("editor");
            // The editor is downloaded through the controller rather than through its button.
            controller.DownloadPackage(editor);
            Client.WaitFor(() => editor.CurrentState == Package.State.PACKAGE_STATE_READYTOINSTALL);
            PackageInstallControl install = new PackageInstallControl();
            install.Tag = editor;
            install.UpdateControl();
            // A new empty folder holds no game, so the install click must show exactly one message
            // and leave the editor ReadyToInstall.
            Field<TextBox>(install, "folderTextBox").Text = Temp.NewFolder();
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                Field<Button>(install, "installButton").PerformClick();
                Assert.Equal(new[] { "The package 'editor' could not be installed because America's Army could not be found." }, dialogs.Texts);
            }
            Assert.Equal(Package.State.PACKAGE_STATE_READYTOINSTALL, editor.CurrentState);
        }

        [Fact]
        public void SpeedSettingsReachTheSdkAndStayLowWhileTheGameRuns()
        {
            client.Server.AddPackage(1, "aa2", "2.8.0.0", "core", "a.bin", new string('x', 400000));
            // The limit set here must hold the recent rate between 20000 and 40000. The
            // 400000-byte file keeps the download running through both waits.
            client.SetOption(@"Options\Download", "MaxDownloadSpeed", 12);
            PackageController controller = client.Start();
            Package core = client.Package("core");
            controller.DownloadPackage(core);
            Client.WaitFor(() => core.DownloadBytesReceived > 60000);
            Client.WaitFor(() => core.DownloadRecentBps > 20000 && core.DownloadRecentBps < 40000);

            // A copy of /bin/sleep named ArmyOps, run for 30 seconds, is the game process the
            // controller looks for.
            string game = Path.Combine(Temp.NewFolder(), "ArmyOps");
            File.Copy("/bin/sleep", game);
            Temp.MakeExecutable(game);
            bool churn = true;
            // Other processes that end while the worker looks for the game must not stop it.
            System.Threading.Thread spawner = new System.Threading.Thread(delegate() {
                while (churn)
                    using (Process other = Process.Start(new ProcessStartInfo("true") { UseShellExecute = false }))
                        other.WaitForExit();
            });
            spawner.Start();
            using (Process running = Process.Start(new ProcessStartInfo(game, "30") { UseShellExecute = false }))
            {
                // While the game runs, the rate must fall below 7000 yet stay above zero, so the
                // download slows down rather than stopping.
                Client.WaitFor(() => core.DownloadRecentBps > 0 && core.DownloadRecentBps < 7000);
                // Three more seconds pass with the game running and processes churning before the
                // kill.
                System.Threading.Thread.Sleep(3000);
                running.Kill();
            }
            // Clearing the flag ends the spawner loop after the game is killed, and Join waits for
            // its last process.
            churn = false;
            spawner.Join();
            Assert.Empty(client.Errors);
            Assert.False(client.Closed);
        }
    }
}
