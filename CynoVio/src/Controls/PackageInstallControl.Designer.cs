using System;
using DMSoft;

namespace CynoVio.Controls
{
  partial class PackageInstallControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label folderLabel;
    private System.Windows.Forms.TextBox folderTextBox;
    private System.Windows.Forms.Label operationLabel;
    private System.Windows.Forms.ProgressBar progressBar;
    private System.Windows.Forms.Button installButton;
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
      this.folderTextBox = new System.Windows.Forms.TextBox();
      this.operationLabel = new System.Windows.Forms.Label();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.installButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // folderLabel
      // 
      this.folderLabel.Location = new System.Drawing.Point(15, 10);
      this.folderLabel.Name = "folderLabel";
      this.folderLabel.Size = new System.Drawing.Size(100, 16);
      this.folderLabel.TabIndex = 0;
      this.folderLabel.Text = "Install folder:";
      // 
      // folderTextBox
      // 
      this.folderTextBox.Location = new System.Drawing.Point(120, 8);
      this.folderTextBox.Name = "folderTextBox";
      this.folderTextBox.Size = new System.Drawing.Size(325, 22);
      this.folderTextBox.TabIndex = 1;
      // 
      // operationLabel
      // 
      this.operationLabel.Location = new System.Drawing.Point(15, 38);
      this.operationLabel.Name = "operationLabel";
      this.operationLabel.Size = new System.Drawing.Size(430, 16);
      this.operationLabel.TabIndex = 2;
      this.operationLabel.Text = "";
      // 
      // progressBar
      // 
      this.progressBar.Location = new System.Drawing.Point(15, 58);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(430, 18);
      this.progressBar.TabIndex = 3;
      // 
      // installButton
      // 
      this.installButton.BackColor = System.Drawing.Color.Silver;
      this.installButton.ForeColor = System.Drawing.Color.Black;
      this.installButton.Location = new System.Drawing.Point(345, 85);
      this.installButton.Name = "installButton";
      this.installButton.Size = new System.Drawing.Size(100, 26);
      this.installButton.TabIndex = 4;
      this.installButton.Text = "Install";
      this.installButton.Click += new System.EventHandler(this.installButton_Click);
      // 
      // PackageInstallControl
      // 
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(this.folderLabel);
      this.Controls.Add(this.folderTextBox);
      this.Controls.Add(this.operationLabel);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.installButton);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ForeColor = System.Drawing.Color.White;
      this.Name = "PackageInstallControl";
      this.Size = new System.Drawing.Size(459, 130);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
