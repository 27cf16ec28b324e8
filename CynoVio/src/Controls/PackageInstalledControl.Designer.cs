using System;
using DMSoft;

namespace CynoVio.Controls
{
  partial class PackageInstalledControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label folderLabel;
    private System.Windows.Forms.Button uninstallButton;
    private System.Windows.Forms.Button deleteButton;
    private SkinCrafter skinCrafter;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null)) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.folderLabel = new System.Windows.Forms.Label();
      this.uninstallButton = new System.Windows.Forms.Button();
      this.deleteButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // folderLabel
      // 
      this.folderLabel.Location = new System.Drawing.Point(15, 10);
      this.folderLabel.Name = "folderLabel";
      this.folderLabel.Size = new System.Drawing.Size(430, 32);
      this.folderLabel.TabIndex = 0;
      this.folderLabel.Text = "";
      // 
      // uninstallButton
      // 
      this.uninstallButton.BackColor = System.Drawing.Color.Silver;
      this.uninstallButton.ForeColor = System.Drawing.Color.Black;
      this.uninstallButton.Location = new System.Drawing.Point(235, 85);
      this.uninstallButton.Name = "uninstallButton";
      this.uninstallButton.Size = new System.Drawing.Size(100, 26);
      this.uninstallButton.TabIndex = 1;
      this.uninstallButton.Text = "Uninstall";
      this.uninstallButton.Click += new System.EventHandler(this.uninstallButton_Click);
      // 
      // deleteButton
      // 
      this.deleteButton.BackColor = System.Drawing.Color.Silver;
      this.deleteButton.ForeColor = System.Drawing.Color.Black;
      this.deleteButton.Location = new System.Drawing.Point(345, 85);
      this.deleteButton.Name = "deleteButton";
      this.deleteButton.Size = new System.Drawing.Size(100, 26);
      this.deleteButton.TabIndex = 2;
      this.deleteButton.Text = "Delete";
      this.deleteButton.Click += new System.EventHandler(this.deleteButton_Click);
      // 
      // PackageInstalledControl
      // 
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(this.folderLabel);
      this.Controls.Add(this.uninstallButton);
      this.Controls.Add(this.deleteButton);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ForeColor = System.Drawing.Color.White;
      this.Name = "PackageInstalledControl";
      this.Size = new System.Drawing.Size(459, 130);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
