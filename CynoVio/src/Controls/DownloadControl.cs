/*
 * Shows the packages of the package controller's target version in a grid and keeps the grid, the
 * version label and the overall rate labels current while the control is visible. Init must run
 * first: it stores the skin, sets up the upload warning icon and fills the grid. After that a
 * timer refreshes everything on each tick; visibility changes and Free start and stop it. Each
 * grid row carries its Package in Tag, and the cell formatting handler turns the raw values stored
 * by UpdateCells into text. A selection change passes the chosen package to the three detail
 * panels, and each tick shows the panel that matches that package's state.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CynoVio.Controllers;
using DMSoft;
using Tools=CynoVio.Util.Tools;

namespace CynoVio.Controls {

  public partial class DownloadControl : UserControl {

    public delegate void ClearCellsCallback();

    public DownloadControl() {
      InitializeComponent();
    }

    /// <summary>
    /// Stores the skin, sets the upload warning icon and tooltip, and fills the grid once. It then
    /// hands the same skin to each of the three detail panels.
    /// </summary>
    public void Init(SkinCrafter skinCrafter) {
      this.skinCrafter = skinCrafter;

      // create objects we need to generate content
      Icon info = SystemIcons.Warning;

      // create warning picture
      uploadWarningPictureBox.Image = info.ToBitmap();
      uploadWarningToolTip.SetToolTip(uploadWarningPictureBox, "Click the icon for more details");

      // Fills the grid at once rather than waiting for the first tick. If there is no target
      // version yet, this does nothing.
      UpdateCells();

      packageDownloadControl.Init(skinCrafter);
      packageInstallControl.Init(skinCrafter);
      packageInstalledControl.Init(skinCrafter);
    }

    /// <summary>
    /// Stopping the timer ends the periodic refresh. Making the control visible again restarts the
    /// timer.
    /// </summary>
    public void Free() {
      updateTimer.Stop();
    }

    /// <summary>
    /// Scans the rows in order and selects the first row whose package name matches, then stops. If
    /// no name matches, the selection is left unchanged.
    /// </summary>
    public void SelectPackage(string packageName) {
      for (int i = 0; i < packageDataGridView.RowCount; ++i) {
        DataGridViewRow row = packageDataGridView.Rows[i];
        Package p = (Package)packageDataGridView.Rows[i].Tag;

        if (packageName == p.Name) {
          row.Selected = true;
          return;
        }
      }
    }

    public void ClearCells() {
     packageDataGridView.Rows.Clear();
    }

    /// <summary>
    /// Works in three passes: remove rows whose package is no longer in the version, append rows
    /// for packages not yet shown, then rewrite the cells of every row. Returns early when no
    /// target version is set.
    /// </summary>
    private void UpdateCells() {
      CynoVio.Controllers.Version v = Program.PkgController.TargetVersion;

      if (v == null)
        return;

      // clear up non-existent packages
      for(int x = 0; x < packageDataGridView.RowCount; x++) {
        // After RemoveAt, the next row moves down into index x, so x is decremented to check that
        // row again. For example, with rows [A, B, C] and B removed at x = 1, C moves to index 1
        // and is examined next.
        if(!v.Packages.ContainsValue((Package)packageDataGridView.Rows[x].Tag)) {
          packageDataGridView.Rows.RemoveAt(x);
          x--;
        }
      }

      // add new packages
      foreach(KeyValuePair<string, Package> kvp in v.Packages) {
        Package nextadd = kvp.Value;
        bool found = false;
        // Compares this package against every row's Tag to decide whether a new row is needed.
        for (int i = 0; i < packageDataGridView.RowCount; ++i) {
          if(((Package)packageDataGridView.Rows[i].Tag).Equals(nextadd))
            found = true;
        }
        if(!found)
        {
          DataGridViewRow newrow = new DataGridViewRow();
          // The Package stored in Tag is what selection, formatting and refresh all read back from
          // the row.
          newrow.Tag = nextadd;
          packageDataGridView.Rows.Add(newrow);
          newrow.Dispose();
        }
      }

      // next update each cell
      for (int i = 0; i < packageDataGridView.RowCount; ++i) {
        Package p = (Package)packageDataGridView.Rows[i].Tag;
        Package.State s = p.CurrentState;
        for (int j = 0; j < packageDataGridView.Rows[i].Cells.Count; ++j) {
          // Every cell in the row gets the package description as its tooltip.
          packageDataGridView.Rows[i].Cells[j].ToolTipText = p.Description;
        }
        packageDataGridView.Rows[i].Cells["PackageNameColumn"].Value = p.Name;
        // Stores the raw state value here. The formatting handler displays CurrentStateName
        // instead.
        packageDataGridView.Rows[i].Cells["StateColumn"].Value = s;
        switch(s) {
          case Package.State.PACKAGE_STATE_NONE:
          case Package.State.PACKAGE_STATE_AVAILABLE:
          case Package.State.PACKAGE_STATE_CANCELDOWNLOAD:
          case Package.State.PACKAGE_STATE_CANCELINSTALL:
            // -1 is a marker that the formatting handler displays as "n/a".
            packageDataGridView.Rows[i].Cells["ProgressColumn"].Value = -1;
            packageDataGridView.Rows[i].Cells["DownloadRateColumn"].Value = -1;
            break;
          case Package.State.PACKAGE_STATE_READYTOINSTALL:
          case Package.State.PACKAGE_STATE_INSTALLED:
            // For example, a package in READYTOINSTALL shows "100%" for progress and "n/a" for the
            // rate.
            packageDataGridView.Rows[i].Cells["ProgressColumn"].Value = 100;
            packageDataGridView.Rows[i].Cells["DownloadRateColumn"].Value = -1;
            break;
          case Package.State.PACKAGE_STATE_DOWNLOADQUEUED:
          case Package.State.PACKAGE_STATE_DOWNLOADING:
            packageDataGridView.Rows[i].Cells["ProgressColumn"].Value = p.DownloadPercentComplete;
            packageDataGridView.Rows[i].Cells["DownloadRateColumn"].Value = p.DownloadRecentBps;
            break;
          case Package.State.PACKAGE_STATE_PAUSEDOWNLOAD:
            packageDataGridView.Rows[i].Cells["ProgressColumn"].Value = p.DownloadPercentComplete;
            packageDataGridView.Rows[i].Cells["DownloadRateColumn"].Value = -1;
            break;
          case Package.State.PACKAGE_STATE_INSTALLQUEUED:
          case Package.State.PACKAGE_STATE_INSTALLING:
          case Package.State.PACKAGE_STATE_UNINSTALLING:
          case Package.State.PACKAGE_STATE_UNINSTALLQUEUED:
            packageDataGridView.Rows[i].Cells["ProgressColumn"].Value = p.ScriptPercentComplete;
            packageDataGridView.Rows[i].Cells["DownloadRateColumn"].Value = -1;
            break;
        }
      }
    }

    /// <summary>
    /// The timer runs only while the control is visible. The immediate UpdateCells call keeps the
    /// grid from showing stale data until the first tick.
    /// </summary>
    private void DownloadControl_VisibleChanged(object sender, EventArgs e) {
      if (((DownloadControl)sender).Visible) {
        UpdateCells();
        updateTimer.Start();
      }
      else {
        updateTimer.Stop();
      }
    }

    /// <summary>
    /// Does nothing while there is no target version. Otherwise it refreshes the grid, the version
    /// text, the overall rates and the visible detail panel.
    /// </summary>
    private void updateTimer_Tick(object sender, EventArgs e) {
      CynoVio.Controllers.Version v = Program.PkgController.TargetVersion;

      if (v == null)
        return;

      UpdateCells();

      // version
      string versionString = "Version: " + v.Number;
      // Packages from the "aa2-patch" repository get a suffix, so version 1.2 reads "Version: 1.2
      // (patch)".
      if (v.Repository == "aa2-patch")
        versionString += " (patch)";
      versionLabel.Text = versionString;

      // overall download
      int downrate = v.GetOverallDownloadRate();
      overallDownloadRateLabel.Text = Tools.formatDownloadRateString(downrate);

      // overall upload
      if(Program.RegistryConfig.AllowUploads) {
        int uprate = v.GetOverallUploadRate();
        string uploadrateposstring = Tools.formatDownloadRateString(uprate);
        // The warning icon and its tooltip appear only while the controller reports that it cannot
        // share.
        if (!Program.PkgController.IsAbleToShare) {
          uploadWarningToolTip.SetToolTip(uploadWarningPictureBox, "No incoming connections. Click the icon for more details");
          uploadWarningPictureBox.Show();
          uploadWarningToolTip.Active = true;
        }
        else {
          uploadWarningPictureBox.Hide();
          uploadWarningToolTip.Active = false;
        }
        overallUploadRateLabel.Text = uploadrateposstring;
      }
      else {
        overallUploadRateLabel.Text = "n/a";
        uploadWarningPictureBox.Hide();
        uploadWarningToolTip.Active = false;
      }

      // get selected package
      Package p;

      // The grid uses full-row selection without multi-select, so only the first selected row is
      // used.
      if (packageDataGridView.SelectedRows.Count == 0) {
        p = null;
      }
      else {
        p = (Package)packageDataGridView.SelectedRows[0].Tag;
      }

      if (p == null) {
        packageDownloadControl.Visible = false;
        packageInstallControl.Visible = false;
        packageInstalledControl.Visible = false;
      }
      else {
        // States not listed here (NONE, CANCELINSTALL, UNINSTALLQUEUED) leave the panels as they
        // were after the previous tick.
        switch (p.CurrentState) {
          // available, downloading or queued for download
          case Package.State.PACKAGE_STATE_AVAILABLE:
          case Package.State.PACKAGE_STATE_DOWNLOADQUEUED:
          case Package.State.PACKAGE_STATE_DOWNLOADING:
          case Package.State.PACKAGE_STATE_PAUSEDOWNLOAD:
          case Package.State.PACKAGE_STATE_CANCELDOWNLOAD:
            packageDownloadControl.Visible = true;
            packageInstallControl.Visible = false;
            packageInstalledControl.Visible = false;
            packageDownloadControl.UpdateControl();
            break;

          // ready to install, installing or queued for install
          case Package.State.PACKAGE_STATE_READYTOINSTALL:
          case Package.State.PACKAGE_STATE_INSTALLQUEUED:
          case Package.State.PACKAGE_STATE_INSTALLING:
            packageDownloadControl.Visible = false;
            packageInstallControl.Visible = true;
            packageInstalledControl.Visible = false;
            packageInstallControl.UpdateControl();
            break;

          // installed or uninstalling
          case Package.State.PACKAGE_STATE_INSTALLED:
          case Package.State.PACKAGE_STATE_UNINSTALLING:
            packageDownloadControl.Visible = false;
            packageInstallControl.Visible = false;
            packageInstalledControl.Visible = true;
            packageInstalledControl.UpdateControl();
            break;
        }
      }
    }

    /// <summary>
    /// The state column ignores its stored value and reads CurrentStateName from the row's package.
    /// Progress and rate cells hold ints, and a negative value becomes "n/a". Otherwise progress 42
    /// becomes "42%", and a rate is passed through Tools.formatDownloadRateString.
    /// </summary>
    private void packageDataGridView_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e) {
      if (packageDataGridView.Columns[e.ColumnIndex].Name.Equals("StateColumn")) {
        Package p = (Package)packageDataGridView.Rows[e.RowIndex].Tag;
        e.Value = p.CurrentStateName;
      }
      else if (packageDataGridView.Columns[e.ColumnIndex].Name.Equals("ProgressColumn")) {
        if ((int)e.Value < 0) {
          e.Value = "n/a";
        }
        else {
          int percent = (int)e.Value;
          e.Value = percent.ToString() + "%";
        }
      }
      else if (packageDataGridView.Columns[e.ColumnIndex].Name.Equals("DownloadRateColumn")) {
        if ((int)e.Value < 0) {
          e.Value = "n/a";
        }
        else {
          int bps = (int)e.Value;
          e.Value = Tools.formatDownloadRateString(bps);
        }
      }
    }

    /// <summary>
    /// Passes the selected package, or null when nothing is selected, to every detail panel's Tag.
    /// The next tick then decides which of those panels is shown.
    /// </summary>
    private void packageDataGridView_SelectionChanged(object sender, EventArgs e) {
      // get selected package
      Package p;

      if (((DataGridView)sender).SelectedRows.Count == 0) {
        p = null;
      }
      else {
        p = (Package)((DataGridView)sender).SelectedRows[0].Tag;
      }

      packageDownloadControl.Tag = p;
      packageInstallControl.Tag = p;
      packageInstalledControl.Tag = p;
    }
  }
}
