/*
 * Shows the Package in Tag with its byte counts, time left, rate and progress, and enables only
 * the buttons that fit its state. Each button hands the package to Program.PkgController through
 * Run, which shows any exception in a message box and then refreshes the control.
 */
using System;
using System.Windows.Forms;
using CynoVio.Controllers;
using DMSoft;
using Tools=CynoVio.Util.Tools;

namespace CynoVio.Controls {

  /// <summary>
  /// The selected package (Tag) while it is available or downloading: its figures and the
  /// Download, Pause, Resume and Stop buttons.
  /// </summary>
  public partial class PackageDownloadControl : UserControl {

    public PackageDownloadControl() {
      InitializeComponent();
    }

    public void Init(SkinCrafter skinCrafter) {
      this.skinCrafter = skinCrafter;
    }

    public void UpdateControl() {
      Package p = (Package)Tag;
      // With no selection, the whole control is disabled.
      if (p == null) {
        Tools.disableContainerControl(this);
        return;
      }
      Package.State s = p.CurrentState;
      // A queued download counts as downloading for the labels and for the Pause and Stop buttons.
      bool downloading = s == Package.State.PACKAGE_STATE_DOWNLOADING || s == Package.State.PACKAGE_STATE_DOWNLOADQUEUED;
      bytesLabel.Text = Tools.formatBytesString(p.DownloadBytesReceived) + " of " + Tools.formatBytesString(p.DownloadBytesTotal);
      // A negative remaining time shows n/a.
      timeLabel.Text = "Time left: " + (downloading && p.DownloadTimeRemaining >= 0 ? Tools.formatTimeString(p.DownloadTimeRemaining) : "n/a");
      rateLabel.Text = "Rate: " + (downloading ? Tools.formatDownloadRateString(p.DownloadRecentBps) : "n/a");
      // Clamped because ProgressBar.Value throws outside Minimum and Maximum, which default to 0
      // and 100.
      progressBar.Value = Math.Max(0, Math.Min(100, p.DownloadPercentComplete));

      // Everything is enabled first, then each button that does not fit the state is disabled; for
      // example, a paused download leaves only Resume and Stop enabled.
      Tools.enableContainerControl(this);
      if (s != Package.State.PACKAGE_STATE_AVAILABLE)
        Tools.disableContainerControl(downloadButton);
      if (!downloading)
        Tools.disableContainerControl(pauseButton);
      if (s != Package.State.PACKAGE_STATE_PAUSEDOWNLOAD)
        Tools.disableContainerControl(resumeButton);
      if (!downloading && s != Package.State.PACKAGE_STATE_PAUSEDOWNLOAD)
        Tools.disableContainerControl(stopButton);
    }

    private void Run(Action<Package> action) {
      try {
        action((Package)Tag);
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message);
      }
      // Runs even after a failure, so the control shows the package's current state.
      UpdateControl();
    }

    private void downloadButton_Click(object sender, EventArgs e) {
      Run(Program.PkgController.DownloadPackage);
    }

    private void pauseButton_Click(object sender, EventArgs e) {
      // false marks a user pause, which is saved across restarts.
      Run(p => Program.PkgController.PauseDownload(p, false));
    }

    private void resumeButton_Click(object sender, EventArgs e) {
      Run(Program.PkgController.ResumeDownload);
    }

    private void stopButton_Click(object sender, EventArgs e) {
      Run(Program.PkgController.StopDownload);
    }
  }
}
