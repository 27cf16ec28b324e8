/*
 * Shows the Package in Tag with an install folder and the script progress, and enables the control
 * only while the package is ready to install. Install passes the folder and the user's desktop
 * folder to Program.PkgController.InstallPackage, shows any exception in a message box and then
 * refreshes the control.
 */
using System;
using System.Windows.Forms;
using CynoVio.Controllers;
using DMSoft;
using Tools=CynoVio.Util.Tools;

namespace CynoVio.Controls {

  /// <summary>
  /// The selected package (Tag) while it is ready to install or installing: the install folder
  /// (the game's folder for the game's own packages), Install and the script progress.
  /// </summary>
  public partial class PackageInstallControl : UserControl {

    private Package shownPackage;

    public PackageInstallControl() {
      InitializeComponent();
    }

    public void Init(SkinCrafter skinCrafter) {
      this.skinCrafter = skinCrafter;
    }

    public void UpdateControl() {
      Package p = (Package)Tag;
      if (p == null) {
        Tools.disableContainerControl(this);
        return;
      }
      // The folder box is reset only when the selection changes, so text the user typed survives
      // the periodic refreshes.
      if (p != shownPackage) {
        shownPackage = p;
        // Packages of repository "aa2" default to the game's install folder; all others start
        // empty.
        folderTextBox.Text = p.Repository == "aa2" ? Program.RegistryConfig.GameInstallDir : "";
      }
      Package.State s = p.CurrentState;
      bool installing = s == Package.State.PACKAGE_STATE_INSTALLING;
      operationLabel.Text = installing ? "Installing: " + p.ScriptPercentComplete + "%" : "";
      // Clamped to the ProgressBar's default range of 0 to 100, outside which Value throws.
      progressBar.Value = installing ? Math.Max(0, Math.Min(100, p.ScriptPercentComplete)) : 0;
      if (s == Package.State.PACKAGE_STATE_READYTOINSTALL)
        Tools.enableContainerControl(this);
      else
        Tools.disableContainerControl(this);
    }

    private void installButton_Click(object sender, EventArgs e) {
      try {
        // An empty box is passed as null.
        string folder = folderTextBox.Text == "" ? null : folderTextBox.Text;
        Program.PkgController.InstallPackage((Package)Tag, folder, Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory));
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message);
      }
      UpdateControl();
    }
  }
}
