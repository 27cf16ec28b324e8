/*
 * Shows and acts on the package held in Tag. UpdateControl reads the folder saved for it at
 * install and enables only the buttons that its state allows. Each button hands the package to
 * Program.PkgController, shows any exception in a message box, then calls UpdateControl so the
 * buttons follow the new state.
 */
using System;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Models;
using DMSoft;
using Tools=CynoVio.Util.Tools;

namespace CynoVio.Controls {

  /// <summary>
  /// The selected package (Tag) once installed: its install folder, Uninstall (with the folders
  /// saved at install) and Delete download.
  /// </summary>
  public partial class PackageInstalledControl : UserControl {

    public PackageInstalledControl() {
      InitializeComponent();
    }

    public void Init(SkinCrafter skinCrafter) {
      this.skinCrafter = skinCrafter;
    }

    /// <summary>
    /// Enabling the whole control first undoes any button disabled by an earlier call, and the two
    /// checks after it disable just what does not apply. For example, a package that is downloaded
    /// but not installed keeps Delete and loses Uninstall.
    /// </summary>
    public void UpdateControl() {
      Package p = (Package)Tag;
      if (p == null) {
        Tools.disableContainerControl(this);
        return;
      }
      folderLabel.Text = "Installed in: " + RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstallDir(p.ID));
      Tools.enableContainerControl(this);
      if (p.CurrentState != Package.State.PACKAGE_STATE_INSTALLED)
        Tools.disableContainerControl(uninstallButton);
      if (!p.IsDownloaded)
        Tools.disableContainerControl(deleteButton);
    }

    private void uninstallButton_Click(object sender, EventArgs e) {
      Package p = (Package)Tag;
      try {
        // Both folders are the ones saved at install, read under the registry lock that the
        // client's threads share.
        string installDir = RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstallDir(p.ID));
        string desktopDir = RegistryConfig.Locked(() => Program.PackageStatusSave.LoadDesktopDir(p.ID));
        Program.PkgController.UninstallPackage(p, installDir, desktopDir);
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message);
      }
      UpdateControl();
    }

    private void deleteButton_Click(object sender, EventArgs e) {
      try {
        Program.PkgController.DeletePackage((Package)Tag);
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message);
      }
      UpdateControl();
    }
  }
}
