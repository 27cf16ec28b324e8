/*
 * Models one SDK package of a repository version and merges the SDK's download status, the
 * client's own queue flags and the saved per-package state into one State for the UI. Update reads
 * the status and download figures and, while a script runs, its progress, and it records the
 * result of a finished script. The action methods clear their queue flag, call the SDK through
 * Check and then call Update. The Queue methods only set flags, which Version's …AnyQueuedPackage
 * methods act on later. Flags read by CurrentState are written under lock(this), and saved state
 * goes through RegistryConfig.Locked.
 */
using System;
using CynoVio.Models;
using CynoVio.Util;

namespace CynoVio.Controllers
{
	/// <summary>
	/// A package of a repository version. Its state comes from the SDK's package status, the
	/// actions queued here and PackageStatusSave (installed, paused, folders by package ID).
	/// </summary>
	public class Package
	{
		public enum State
		{
			PACKAGE_STATE_NONE,
			PACKAGE_STATE_AVAILABLE,
			PACKAGE_STATE_DOWNLOADQUEUED,
			PACKAGE_STATE_DOWNLOADING,
			PACKAGE_STATE_PAUSEDOWNLOAD,
			PACKAGE_STATE_CANCELDOWNLOAD,
			PACKAGE_STATE_READYTOINSTALL,
			PACKAGE_STATE_INSTALLQUEUED,
			PACKAGE_STATE_INSTALLING,
			PACKAGE_STATE_INSTALLED,
			PACKAGE_STATE_UNINSTALLQUEUED,
			PACKAGE_STATE_UNINSTALLING,
			PACKAGE_STATE_CANCELINSTALL
		};

		/// <summary>
		/// Indexed by the State ordinal in CurrentStateName, so these 13 names must stay in the
		/// enum's order; both cancel states show "Cancelling".
		/// </summary>
		private static readonly string[] StateNames = {
			"n/a", "Available", "Queued", "Downloading", "Paused", "Cancelling", "Ready to install",
			"Install queued", "Installing", "Installed", "Uninstall queued", "Uninstalling", "Cancelling"
		};

		private readonly int id;
		private readonly string name;
		private readonly string repository;
		private readonly string version;

		private AA3_DCDS_SDK_DEF.PackageState sdkStatus;
		/// <summary>
		/// False when the last PackageStatus call failed; CurrentState then ignores sdkStatus.
		/// </summary>
		private bool knownStatus;
		private bool installed;
		private bool downloadQueued;
		private bool installQueued;
		private bool uninstallQueued;
		/// <summary>
		/// Set only after the SDK accepted a script, and cleared by Update when the script ends;
		/// scriptInstalls says whether it installs or uninstalls.
		/// </summary>
		private bool scriptRunning;
		private bool scriptInstalls;
		private string installLocation;
		private string desktopLocation;

		private ulong bytesTotal, bytesReceived, bytesUploaded;
		private int timeRemaining, timeElapsed, bpsTotalUp, bpsRecentUp, bpsTotalDown, bpsRecentDown, percentComplete;
		private int scriptPercentComplete;

		public Package(int id, string name, string repository, string version)
		{
			this.id = id;
			this.name = name;
			this.repository = repository;
			this.version = version;
			// Update can throw DCDSException through Check, and then construction fails.
			Update();
			// A partial download that the user did not pause (a forced pause, or the client was
			// closed) goes on after a restart.
			if (sdkStatus == AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_PARTIAL_DOWNLOAD && !RegistryConfig.Locked(() => Program.PackageStatusSave.LoadPausedState(id)))
				downloadQueued = true;
		}

		public int ID { get { return id; } }
		public string Name { get { return name; } }
		public string Repository { get { return repository; } }
		public string Description { get { return repository + " " + version + " " + name; } }

		public ulong DownloadBytesTotal { get { return bytesTotal; } }
		public ulong DownloadBytesReceived { get { return bytesReceived; } }
		public int DownloadTimeRemaining { get { return timeRemaining; } }
		public int DownloadRecentBps { get { return bpsRecentDown; } }
		public int UploadRecentBps { get { return bpsRecentUp; } }
		public int DownloadPercentComplete { get { return percentComplete; } }
		public int ScriptPercentComplete { get { return scriptPercentComplete; } }

		/// <summary>
		/// The download is complete in the cache (whether installed or not).
		/// </summary>
		public bool IsDownloaded
		{
			get { return sdkStatus == AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_DOWNLOADED; }
		}

		public State CurrentState
		{
			get
			{
				// Checks run in priority order: a running script, a queued uninstall, the saved
				// installed flag, a queued install, and only then the SDK status. For example, an
				// installed package with a queued uninstall reads UNINSTALLQUEUED, and a
				// downloaded package that is not installed reads READYTOINSTALL.
				lock (this)
				{
					if (scriptRunning)
						return scriptInstalls ? State.PACKAGE_STATE_INSTALLING : State.PACKAGE_STATE_UNINSTALLING;
					if (uninstallQueued)
						return State.PACKAGE_STATE_UNINSTALLQUEUED;
					if (installed)
						return State.PACKAGE_STATE_INSTALLED;
					if (installQueued)
						return State.PACKAGE_STATE_INSTALLQUEUED;
					if (!knownStatus)
						return State.PACKAGE_STATE_NONE;
					switch (sdkStatus)
					{
						case AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_DOWNLOADED:
							return State.PACKAGE_STATE_READYTOINSTALL;
						case AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_CANCELLING:
							return State.PACKAGE_STATE_CANCELDOWNLOAD;
						case AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_PARTIAL_DOWNLOAD:
							// A partial download shows as queued while it is marked to resume, and
							// as paused otherwise.
							return downloadQueued ? State.PACKAGE_STATE_DOWNLOADQUEUED : State.PACKAGE_STATE_PAUSEDOWNLOAD;
						case AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_AVAILABLE:
							return downloadQueued ? State.PACKAGE_STATE_DOWNLOADQUEUED : State.PACKAGE_STATE_AVAILABLE;
						default:
							// Any SDK status not named above maps to DOWNLOADING.
							return State.PACKAGE_STATE_DOWNLOADING;
					}
				}
			}
		}

		public string CurrentStateName
		{
			get { return StateNames[(int)CurrentState]; }
		}

		internal bool IsDownloadQueued { get { return downloadQueued; } }
		internal bool IsInstallQueued { get { return installQueued; } }
		internal bool IsUninstallQueued { get { return uninstallQueued; } }
		internal bool IsInstalling { get { return scriptRunning && scriptInstalls; } }
		internal bool IsUninstalling { get { return scriptRunning && !scriptInstalls; } }

		/// <summary>
		/// Throws a DCDSException with the SDK's text for a failed call.
		/// </summary>
		private void Check(int rc)
		{
			// Negative return codes are failures; zero and above pass.
			if (rc >= 0)
				return;
			string text = null;
			int length = 0;
			Program.AA3DCDSSdk.GetError(rc, ref text, ref length);
			// Without text from the SDK, the message carries the bare code, e.g. "error -5".
			throw new DCDSException("The package '" + name + "': " + (text ?? "error " + rc));
		}

		/// <summary>
		/// Reads the package's status, download and script progress from the SDK.
		/// </summary>
		public void Update()
		{
			// Preset because it is passed by ref.
			AA3_DCDS_SDK_DEF.PackageState status = AA3_DCDS_SDK_DEF.PackageState.AA3_DCDS_PACKAGE_STATUS_AVAILABLE;
			int rc = Program.AA3DCDSSdk.PackageStatus(id, ref status);
			lock (this)
			{
				// Stored before Check throws, so after a failed status call the package reads NONE
				// unless a flag outranks it.
				knownStatus = rc >= 0;
				sdkStatus = status;
				// The installed flag comes from saved state on every call, not from the SDK.
				installed = RegistryConfig.Locked(() => Program.PackageStatusSave.LoadInstalledState(id));
			}
			Check(rc);
			Check(Program.AA3DCDSSdk.GetDownloadProgress(id, ref bytesTotal, ref bytesReceived, ref bytesUploaded, ref timeRemaining,
				ref timeElapsed, ref bpsTotalUp, ref bpsRecentUp, ref bpsTotalDown, ref bpsRecentDown, ref percentComplete));
			// Script progress is read only after RunScript has started a script.
			if (!scriptRunning)
				return;
			string operation = null;
			int error = 0;
			rc = Program.AA3DCDSSdk.GetScriptProgress(id, ref operation, ref scriptPercentComplete, ref error);
			// With no error and less than 100%, the script is still running, and the next Update
			// polls again.
			if (error == 0 && scriptPercentComplete < 100)
				return;
			lock (this)
			{
				scriptRunning = false;
				// On a script error, the installed flag and saved state are left as they were;
				// Check below looks only at GetScriptProgress's return code.
				if (error == 0)
				{
					// A finished install marks the package installed and a finished uninstall
					// marks it not installed, both in memory and in saved state.
					installed = scriptInstalls;
					RegistryConfig.Locked(() => Program.PackageStatusSave.SaveInstalledState(id, scriptInstalls));
				}
			}
			Check(rc);
		}

		/// <summary>
		/// Only marks the package; Version.DownloadAnyQueuedPackage starts it later.
		/// </summary>
		public void QueueDownload()
		{
			lock (this)
			{
				downloadQueued = true;
			}
		}

		public void Download()
		{
			lock (this)
			{
				// Cleared before the SDK call, so a call that throws leaves nothing queued to be
				// picked up again.
				downloadQueued = false;
			}
			Check(Program.AA3DCDSSdk.DownloadPackage(id));
			Update();
		}

		/// <summary>
		/// Pauses the download. A user's pause is saved and survives a restart; a forced one is not.
		/// </summary>
		public void PauseDownload(bool forcedPause)
		{
			lock (this)
			{
				downloadQueued = false;
			}
			// A forced pause is not saved, so the constructor queues the partial download again
			// after a restart.
			if (!forcedPause)
				RegistryConfig.Locked(() => Program.PackageStatusSave.SavePausedState(id, true));
			Check(Program.AA3DCDSSdk.PauseDownload(id));
			Update();
		}

		public void ResumeDownload()
		{
			// Clears the saved pause first, so the download also resumes after a later restart.
			RegistryConfig.Locked(() => Program.PackageStatusSave.SavePausedState(id, false));
			Download();
		}

		public void StopDownload()
		{
			lock (this)
			{
				downloadQueued = false;
			}
			// The saved pause is dropped along with the download.
			RegistryConfig.Locked(() => Program.PackageStatusSave.SavePausedState(id, false));
			Check(Program.AA3DCDSSdk.StopDownload(id));
			Update();
		}

		/// <summary>
		/// The folders are kept for Install, which runs later through
		/// Version.InstallAnyQueuedPackage.
		/// </summary>
		public void QueueInstall(string location, string desktopPath)
		{
			lock (this)
			{
				installLocation = location;
				desktopLocation = desktopPath;
				installQueued = true;
			}
		}

		/// <summary>
		/// Starts the SDK's install or uninstall script; Update follows it to its end.
		/// </summary>
		private void RunScript(bool install)
		{
			lock (this)
			{
				// The queue flag is cleared before the SDK call; if the call throws, scriptRunning
				// stays false and the package falls back to its earlier state.
				if (install)
					installQueued = false;
				else
					uninstallQueued = false;
			}
			Check(install ? Program.AA3DCDSSdk.InstallDownloadedPackage(id, installLocation, desktopLocation)
				: Program.AA3DCDSSdk.UninstallDownloadedPackage(id, installLocation, desktopLocation));
			lock (this)
			{
				// From here on, Update polls GetScriptProgress until it reports 100% or an error.
				scriptRunning = true;
				scriptInstalls = install;
				scriptPercentComplete = 0;
			}
		}

		public void Install()
		{
			// RunScript throws on failure, so the folders are saved only for a script that
			// started.
			RunScript(true);
			RegistryConfig.Locked(delegate {
				Program.PackageStatusSave.SaveInstallDir(id, installLocation);
				// A null desktop path is saved as an empty string.
				Program.PackageStatusSave.SaveDesktopDir(id, desktopLocation ?? "");
			});
		}

		public void QueueUninstall(string location, string desktopPath)
		{
			lock (this)
			{
				installLocation = location;
				desktopLocation = desktopPath;
				uninstallQueued = true;
			}
		}

		/// <summary>
		/// UninstallGame queues every add-on of the version: one that is not installed passes quietly.
		/// </summary>
		public void Uninstall()
		{
			lock (this)
			{
				// A package that is not installed leaves the queue without any SDK call.
				if (!installed)
				{
					uninstallQueued = false;
					return;
				}
			}
			RunScript(false);
		}

		public void Delete()
		{
			Check(Program.AA3DCDSSdk.DeletePackage(id));
			// Clears the saved pause, so it does not carry over to a later download of this
			// package.
			RegistryConfig.Locked(() => Program.PackageStatusSave.SavePausedState(id, false));
			Update();
		}
	}
}
