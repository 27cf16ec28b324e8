using System;
using CynoVio.Controllers;
using DMSoft;
using Tools  = CynoVio.Util.Tools;


namespace CynoVio.Controls
{
  partial class DownloadControl
  {

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;
    private System.Windows.Forms.GroupBox downloadAreaGroupBox;
    private System.Windows.Forms.Timer updateTimer;
    private System.Windows.Forms.DataGridView packageDataGridView;
    private System.Windows.Forms.DataGridViewTextBoxColumn PackageNameColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn StateColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn ProgressColumn;
    private System.Windows.Forms.DataGridViewTextBoxColumn DownloadRateColumn;
    private System.Windows.Forms.GroupBox overalGroupBox;
    private System.Windows.Forms.Label overallUploadRateLabel;
    private System.Windows.Forms.Label overallDownloadRateLabel;
    private PackageDownloadControl packageDownloadControl;
    private PackageInstallControl packageInstallControl;
    private System.Windows.Forms.Label versionLabel;
    private System.Windows.Forms.PictureBox uploadWarningPictureBox;
    private System.Windows.Forms.ToolTip uploadWarningToolTip;
    private System.Windows.Forms.Label label1;
    private System.Windows.Forms.PictureBox downloadWarningPictureBox;
    private System.Windows.Forms.Label label2;
    private PackageInstalledControl packageInstalledControl;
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
      this.components = new System.ComponentModel.Container();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
      System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
      this.downloadAreaGroupBox = new System.Windows.Forms.GroupBox();
      this.versionLabel = new System.Windows.Forms.Label();
      this.overalGroupBox = new System.Windows.Forms.GroupBox();
      this.label2 = new System.Windows.Forms.Label();
      this.label1 = new System.Windows.Forms.Label();
      this.overallUploadRateLabel = new System.Windows.Forms.Label();
      this.overallDownloadRateLabel = new System.Windows.Forms.Label();
      this.downloadWarningPictureBox = new System.Windows.Forms.PictureBox();
      this.uploadWarningPictureBox = new System.Windows.Forms.PictureBox();
      this.packageDataGridView = new System.Windows.Forms.DataGridView();
      this.updateTimer = new System.Windows.Forms.Timer(this.components);
      this.uploadWarningToolTip = new System.Windows.Forms.ToolTip(this.components);
      this.PackageNameColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.StateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.ProgressColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.DownloadRateColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
      this.packageInstalledControl = new CynoVio.Controls.PackageInstalledControl();
      this.packageInstallControl = new CynoVio.Controls.PackageInstallControl();
      this.packageDownloadControl = new CynoVio.Controls.PackageDownloadControl();
      this.downloadAreaGroupBox.SuspendLayout();
      this.overalGroupBox.SuspendLayout();
      ((System.ComponentModel.ISupportInitialize)(this.downloadWarningPictureBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.uploadWarningPictureBox)).BeginInit();
      ((System.ComponentModel.ISupportInitialize)(this.packageDataGridView)).BeginInit();
      this.SuspendLayout();
      // 
      // downloadAreaGroupBox
      // 
      this.downloadAreaGroupBox.Controls.Add(this.packageInstalledControl);
      this.downloadAreaGroupBox.Controls.Add(this.versionLabel);
      this.downloadAreaGroupBox.Controls.Add(this.packageInstallControl);
      this.downloadAreaGroupBox.Controls.Add(this.packageDownloadControl);
      this.downloadAreaGroupBox.Controls.Add(this.overalGroupBox);
      this.downloadAreaGroupBox.Controls.Add(this.packageDataGridView);
      this.downloadAreaGroupBox.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.downloadAreaGroupBox.ForeColor = System.Drawing.SystemColors.HighlightText;
      this.downloadAreaGroupBox.Location = new System.Drawing.Point(0, 0);
      this.downloadAreaGroupBox.Margin = new System.Windows.Forms.Padding(0);
      this.downloadAreaGroupBox.Name = "downloadAreaGroupBox";
      this.downloadAreaGroupBox.Size = new System.Drawing.Size(469, 363);
      this.downloadAreaGroupBox.TabIndex = 1;
      this.downloadAreaGroupBox.TabStop = false;
      this.downloadAreaGroupBox.Text = "Download";
      // 
      // versionLabel
      // 
      this.versionLabel.AutoSize = true;
      this.versionLabel.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.versionLabel.Location = new System.Drawing.Point(20, 20);
      this.versionLabel.Name = "versionLabel";
      this.versionLabel.Size = new System.Drawing.Size(62, 16);
      this.versionLabel.TabIndex = 8;
      this.versionLabel.Text = "Version:";
      // 
      // overalGroupBox
      // 
      this.overalGroupBox.Controls.Add(this.label2);
      this.overalGroupBox.Controls.Add(this.label1);
      this.overalGroupBox.Controls.Add(this.overallUploadRateLabel);
      this.overalGroupBox.Controls.Add(this.overallDownloadRateLabel);
      this.overalGroupBox.Controls.Add(this.downloadWarningPictureBox);
      this.overalGroupBox.Controls.Add(this.uploadWarningPictureBox);
      this.overalGroupBox.Location = new System.Drawing.Point(10, 317);
      this.overalGroupBox.Name = "overalGroupBox";
      this.overalGroupBox.Size = new System.Drawing.Size(449, 40);
      this.overalGroupBox.TabIndex = 5;
      this.overalGroupBox.TabStop = false;
      // 
      // label2
      // 
      this.label2.AutoSize = true;
      this.label2.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label2.ForeColor = System.Drawing.Color.White;
      this.label2.Location = new System.Drawing.Point(15, 17);
      this.label2.Name = "label2";
      this.label2.Size = new System.Drawing.Size(106, 14);
      this.label2.TabIndex = 7;
      this.label2.Text = "Download Rate:";
      // 
      // label1
      // 
      this.label1.AutoSize = true;
      this.label1.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.label1.ForeColor = System.Drawing.Color.White;
      this.label1.Location = new System.Drawing.Point(229, 17);
      this.label1.Name = "label1";
      this.label1.Size = new System.Drawing.Size(86, 14);
      this.label1.TabIndex = 6;
      this.label1.Text = "Upload Rate:";
      // 
      // overallUploadRateLabel
      // 
      this.overallUploadRateLabel.AutoSize = true;
      this.overallUploadRateLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.overallUploadRateLabel.ForeColor = System.Drawing.Color.White;
      this.overallUploadRateLabel.Location = new System.Drawing.Point(321, 17);
      this.overallUploadRateLabel.Name = "overallUploadRateLabel";
      this.overallUploadRateLabel.Size = new System.Drawing.Size(40, 14);
      this.overallUploadRateLabel.TabIndex = 4;
      this.overallUploadRateLabel.Text = "0 B/s";
      // 
      // overallDownloadRateLabel
      // 
      this.overallDownloadRateLabel.AutoSize = true;
      this.overallDownloadRateLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      this.overallDownloadRateLabel.ForeColor = System.Drawing.Color.White;
      this.overallDownloadRateLabel.Location = new System.Drawing.Point(127, 17);
      this.overallDownloadRateLabel.Name = "overallDownloadRateLabel";
      this.overallDownloadRateLabel.Size = new System.Drawing.Size(40, 14);
      this.overallDownloadRateLabel.TabIndex = 0;
      this.overallDownloadRateLabel.Text = "0 B/s";
      // 
      // downloadWarningPictureBox
      // 
      this.downloadWarningPictureBox.Location = new System.Drawing.Point(173, 15);
      this.downloadWarningPictureBox.MaximumSize = new System.Drawing.Size(20, 16);
      this.downloadWarningPictureBox.MinimumSize = new System.Drawing.Size(20, 16);
      this.downloadWarningPictureBox.Name = "downloadWarningPictureBox";
      this.downloadWarningPictureBox.Size = new System.Drawing.Size(20, 16);
      this.downloadWarningPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.downloadWarningPictureBox.TabIndex = 8;
      this.downloadWarningPictureBox.TabStop = false;
      this.downloadWarningPictureBox.Visible = false;
      // 
      // uploadWarningPictureBox
      // 
      this.uploadWarningPictureBox.Location = new System.Drawing.Point(203, 15);
      this.uploadWarningPictureBox.MaximumSize = new System.Drawing.Size(20, 16);
      this.uploadWarningPictureBox.MinimumSize = new System.Drawing.Size(20, 16);
      this.uploadWarningPictureBox.Name = "uploadWarningPictureBox";
      this.uploadWarningPictureBox.Size = new System.Drawing.Size(20, 16);
      this.uploadWarningPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
      this.uploadWarningPictureBox.TabIndex = 5;
      this.uploadWarningPictureBox.TabStop = false;
      this.uploadWarningPictureBox.Visible = false;
      // 
      // packageDataGridView
      // 
      this.packageDataGridView.AllowUserToAddRows = false;
      this.packageDataGridView.AllowUserToDeleteRows = false;
      this.packageDataGridView.AllowUserToResizeRows = false;
      this.packageDataGridView.BackgroundColor = System.Drawing.Color.Black;
      dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle1.BackColor = System.Drawing.Color.DimGray;
      dataGridViewCellStyle1.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle1.ForeColor = System.Drawing.Color.White;
      dataGridViewCellStyle1.SelectionBackColor = System.Drawing.Color.Silver;
      dataGridViewCellStyle1.SelectionForeColor = System.Drawing.Color.Black;
      dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
      this.packageDataGridView.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
      this.packageDataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
      this.packageDataGridView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.PackageNameColumn,
            this.StateColumn,
            this.ProgressColumn,
            this.DownloadRateColumn});
      dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
      dataGridViewCellStyle2.BackColor = System.Drawing.Color.Black;
      dataGridViewCellStyle2.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
      dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.HighlightText;
      dataGridViewCellStyle2.SelectionBackColor = System.Drawing.Color.Silver;
      dataGridViewCellStyle2.SelectionForeColor = System.Drawing.Color.Black;
      dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
      this.packageDataGridView.DefaultCellStyle = dataGridViewCellStyle2;
      this.packageDataGridView.EditMode = System.Windows.Forms.DataGridViewEditMode.EditProgrammatically;
      this.packageDataGridView.GridColor = System.Drawing.Color.Black;
      this.packageDataGridView.Location = new System.Drawing.Point(20, 35);
      this.packageDataGridView.MultiSelect = false;
      this.packageDataGridView.Name = "packageDataGridView";
      this.packageDataGridView.ReadOnly = true;
      this.packageDataGridView.RowHeadersVisible = false;
      this.packageDataGridView.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
      this.packageDataGridView.ShowCellErrors = false;
      this.packageDataGridView.ShowEditingIcon = false;
      this.packageDataGridView.ShowRowErrors = false;
      this.packageDataGridView.Size = new System.Drawing.Size(429, 153);
      this.packageDataGridView.TabIndex = 0;
      this.packageDataGridView.CellFormatting += new System.Windows.Forms.DataGridViewCellFormattingEventHandler(this.packageDataGridView_CellFormatting);
      this.packageDataGridView.SelectionChanged += new System.EventHandler(this.packageDataGridView_SelectionChanged);
      // 
      // updateTimer
      // 
      this.updateTimer.Tick += new System.EventHandler(this.updateTimer_Tick);
      // 
      // PackageNameColumn
      // 
      this.PackageNameColumn.HeaderText = "Package";
      this.PackageNameColumn.Name = "PackageNameColumn";
      this.PackageNameColumn.ReadOnly = true;
      this.PackageNameColumn.ToolTipText = "Package Name";
      this.PackageNameColumn.Width = 94;
      // 
      // StateColumn
      // 
      this.StateColumn.HeaderText = "Status";
      this.StateColumn.Name = "StateColumn";
      this.StateColumn.ReadOnly = true;
      this.StateColumn.ToolTipText = "Package Status";
      this.StateColumn.Width = 105;
      // 
      // ProgressColumn
      // 
      this.ProgressColumn.HeaderText = "Progress";
      this.ProgressColumn.Name = "ProgressColumn";
      this.ProgressColumn.ReadOnly = true;
      this.ProgressColumn.ToolTipText = "Action Progress";
      this.ProgressColumn.Width = 85;
      // 
      // DownloadRateColumn
      // 
      this.DownloadRateColumn.HeaderText = "Download";
      this.DownloadRateColumn.Name = "DownloadRateColumn";
      this.DownloadRateColumn.ReadOnly = true;
      this.DownloadRateColumn.ToolTipText = "Download Rate";
      this.DownloadRateColumn.Width = 120;
      // 
      // packageInstalledControl
      // 
      this.packageInstalledControl.BackColor = System.Drawing.Color.Black;
      this.packageInstalledControl.ForeColor = System.Drawing.Color.White;
      this.packageInstalledControl.Location = new System.Drawing.Point(5, 191);
      this.packageInstalledControl.Name = "packageInstalledControl";
      this.packageInstalledControl.Size = new System.Drawing.Size(459, 130);
      this.packageInstalledControl.TabIndex = 9;
      // 
      // packageInstallControl
      // 
      this.packageInstallControl.BackColor = System.Drawing.Color.Black;
      this.packageInstallControl.ForeColor = System.Drawing.Color.White;
      this.packageInstallControl.Location = new System.Drawing.Point(5, 190);
      this.packageInstallControl.Name = "packageInstallControl";
      this.packageInstallControl.Size = new System.Drawing.Size(459, 130);
      this.packageInstallControl.TabIndex = 7;
      // 
      // packageDownloadControl
      // 
      this.packageDownloadControl.BackColor = System.Drawing.Color.Black;
      this.packageDownloadControl.ForeColor = System.Drawing.Color.White;
      this.packageDownloadControl.Location = new System.Drawing.Point(5, 190);
      this.packageDownloadControl.Name = "packageDownloadControl";
      this.packageDownloadControl.Size = new System.Drawing.Size(459, 130);
      this.packageDownloadControl.TabIndex = 6;
      this.packageDownloadControl.Visible = false;
      // 
      // DownloadControl
      // 
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
      this.BackColor = System.Drawing.Color.Black;
      this.Controls.Add(this.downloadAreaGroupBox);
      this.Name = "DownloadControl";
      this.Size = new System.Drawing.Size(469, 364);
      this.VisibleChanged += new System.EventHandler(this.DownloadControl_VisibleChanged);
      this.downloadAreaGroupBox.ResumeLayout(false);
      this.downloadAreaGroupBox.PerformLayout();
      this.overalGroupBox.ResumeLayout(false);
      this.overalGroupBox.PerformLayout();
      ((System.ComponentModel.ISupportInitialize)(this.downloadWarningPictureBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.uploadWarningPictureBox)).EndInit();
      ((System.ComponentModel.ISupportInitialize)(this.packageDataGridView)).EndInit();
      this.ResumeLayout(false);

    }

    #endregion

  }
}
