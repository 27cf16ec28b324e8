using System;
using DMSoft;

namespace CynoVio.Controls
{
  partial class PackageDownloadControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.Label bytesLabel;
    private System.Windows.Forms.Label timeLabel;
    private System.Windows.Forms.Label rateLabel;
    private System.Windows.Forms.ProgressBar progressBar;
    private System.Windows.Forms.Button downloadButton;
    private System.Windows.Forms.Button pauseButton;
    private System.Windows.Forms.Button resumeButton;
    private System.Windows.Forms.Button stopButton;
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
      this.bytesLabel = new System.Windows.Forms.Label();
      this.timeLabel = new System.Windows.Forms.Label();
      this.rateLabel = new System.Windows.Forms.Label();
      this.progressBar = new System.Windows.Forms.ProgressBar();
      this.downloadButton = new System.Windows.Forms.Button();
      this.pauseButton = new System.Windows.Forms.Button();
      this.resumeButton = new System.Windows.Forms.Button();
      this.stopButton = new System.Windows.Forms.Button();
      this.SuspendLayout();
      // 
      // bytesLabel
      // 
      this.bytesLabel.Location = new System.Drawing.Point(15, 10);
      this.bytesLabel.Name = "bytesLabel";
      this.bytesLabel.Size = new System.Drawing.Size(430, 16);
      this.bytesLabel.TabIndex = 0;
      this.bytesLabel.Text = "";
      // 
      // timeLabel
      // 
      this.timeLabel.Location = new System.Drawing.Point(15, 30);
      this.timeLabel.Name = "timeLabel";
      this.timeLabel.Size = new System.Drawing.Size(210, 16);
      this.timeLabel.TabIndex = 1;
      this.timeLabel.Text = "";
      // 
      // rateLabel
      // 
      this.rateLabel.Location = new System.Drawing.Point(235, 30);
      this.rateLabel.Name = "rateLabel";
      this.rateLabel.Size = new System.Drawing.Size(210, 16);
      this.rateLabel.TabIndex = 2;
      this.rateLabel.Text = "";
      // 
      // progressBar
      // 
      this.progressBar.Location = new System.Drawing.Point(15, 52);
      this.progressBar.Name = "progressBar";
      this.progressBar.Size = new System.Drawing.Size(430, 18);
      this.progressBar.TabIndex = 3;
      // 
      // downloadButton
      // 
      this.downloadButton.BackColor = System.Drawing.Color.Silver;
      this.downloadButton.ForeColor = System.Drawing.Color.Black;
      this.downloadButton.Location = new System.Drawing.Point(15, 85);
      this.downloadButton.Name = "downloadButton";
      this.downloadButton.Size = new System.Drawing.Size(100, 26);
      this.downloadButton.TabIndex = 4;
      this.downloadButton.Text = "Download";
      this.downloadButton.Click += new System.EventHandler(this.downloadButton_Click);
      // 
      // pauseButton
      // 
      this.pauseButton.BackColor = System.Drawing.Color.Silver;
      this.pauseButton.ForeColor = System.Drawing.Color.Black;
      this.pauseButton.Location = new System.Drawing.Point(125, 85);
      this.pauseButton.Name = "pauseButton";
      this.pauseButton.Size = new System.Drawing.Size(100, 26);
      this.pauseButton.TabIndex = 5;
      this.pauseButton.Text = "Pause";
      this.pauseButton.Click += new System.EventHandler(this.pauseButton_Click);
      // 
      // resumeButton
      // 
      this.resumeButton.BackColor = System.Drawing.Color.Silver;
      this.resumeButton.ForeColor = System.Drawing.Color.Black;
      this.resumeButton.Location = new System.Drawing.Point(235, 85);
      this.resumeButton.Name = "resumeButton";
      this.resumeButton.Size = new System.Drawing.Size(100, 26);
      this.resumeButton.TabIndex = 6;
      this.resumeButton.Text = "Resume";
      this.resumeButton.Click += new System.EventHandler(this.resumeButton_Click);
      // 
      // stopButton
      // 
      this.stopButton.BackColor = System.Drawing.Color.Silver;
      this.stopButton.ForeColor = System.Drawing.Color.Black;
      this.stopButton.Location = new System.Drawing.Point(345, 85);
      this.stopButton.Name = "stopButton";
      this.stopButton.Size = new System.Drawing.Size(100, 26);
      this.stopButton.TabIndex = 7;
      this.stopButton.Text = "Stop";
      this.stopButton.Click += new System.EventHandler(this.stopButton_Click);
      // 
      // PackageDownloadControl
      // 
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(this.bytesLabel);
      this.Controls.Add(this.timeLabel);
      this.Controls.Add(this.rateLabel);
      this.Controls.Add(this.progressBar);
      this.Controls.Add(this.downloadButton);
      this.Controls.Add(this.pauseButton);
      this.Controls.Add(this.resumeButton);
      this.Controls.Add(this.stopButton);
      this.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.ForeColor = System.Drawing.Color.White;
      this.Name = "PackageDownloadControl";
      this.Size = new System.Drawing.Size(459, 130);
      this.ResumeLayout(false);
    }

    #endregion
  }
}
