/*
 * Builds the main window and connects Program.PkgController's callbacks to it, so questions,
 * errors and close requests raised on worker threads reach the UI thread. OnLoad repairs the
 * download cache when the last run did not record a clean shutdown, then starts the workers.
 * Closing stops the news timer, frees the download control and shuts the controller down, and only
 * after that records a clean shutdown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Controls;
using DMSoft;

namespace CynoVio
{
	/// <summary>
	/// The main window: the package grid and the news. It hands PackageController's callbacks to
	/// the UI thread.
	/// </summary>
	public class MainForm : Form
	{
		private readonly DownloadControl downloadControl = new DownloadControl();
		private readonly TextBox newsTextBox = new TextBox();
		private readonly Timer newsTimer = new Timer();

		public MainForm()
		{
			Text = Application.ProductName;
			BackColor = Color.Black;
			ClientSize = new Size(469, 464);
			downloadControl.Dock = DockStyle.Top;
			newsTextBox.Multiline = true;
			newsTextBox.ReadOnly = true;
			newsTextBox.Dock = DockStyle.Fill;
			newsTextBox.BackColor = Color.Black;
			newsTextBox.ForeColor = Color.White;
			newsTextBox.Font = new Font("Tahoma", 9F);
			// The Fill box is added before the Top control, so docking gives downloadControl the
			// top strip and the box the rest of the window.
			Controls.Add(newsTextBox);
			Controls.Add(downloadControl);
			newsTimer.Interval = 1000;
			// A Windows Forms timer ticks on the UI thread, so the box can be set here directly;
			// null news shows as an empty box.
			newsTimer.Tick += delegate { newsTextBox.Text = Program.NewsController.News ?? ""; };

			PackageController controller = Program.PkgController;
			controller.RegisterSelfUpdateWarningCallback(delegate { return Ask("A new version of " + Application.ProductName + " is ready. Install it now? The client will close."); });
			controller.RegisterGameUpdateWarningCallback(delegate { return Ask("A patch for the game is available. Download it now?"); });
			// Errors use Invoke, which waits until the box is dismissed. The close callbacks use
			// BeginInvoke, which queues the work and returns at once.
			controller.RegisterDisplayErrorCallback(delegate(string message) { Invoke(new MethodInvoker(delegate { MessageBox.Show(this, message, Text); })); });
			controller.RegisterDisplayWarningCallback(Ask);
			controller.RegisterCloseWithWarningCallback(delegate(string message) { BeginInvoke(new MethodInvoker(delegate { MessageBox.Show(this, message, Text); Close(); })); });
			controller.RegisterCloseCallback(delegate { BeginInvoke(new MethodInvoker(Close)); });
		}

		private bool Ask(string question)
		{
			// Invoke blocks the calling thread until the user answers, so the controller gets the
			// choice as its return value.
			return (bool)Invoke(new Func<bool>(delegate { return MessageBox.Show(this, question, Text, MessageBoxButtons.YesNo) == DialogResult.Yes; }));
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			if (!Program.RegistryConfig.CleanShutdown)
				Program.PkgController.RepairDownloadCache();
			Program.PkgController.StartWorkers();
			downloadControl.Init(new SkinCrafter());
			newsTimer.Start();
		}

		protected override void OnFormClosing(FormClosingEventArgs e)
		{
			newsTimer.Stop();
			downloadControl.Free();
			Program.PkgController.Shutdown();
			Program.RegistryConfig.CleanShutdown = true;
			base.OnFormClosing(e);
		}
	}
}
