/*
 * Connects a download client to a DCDS server and manages the repositories, versions and packages
 * that server offers, and it also launches and uninstalls the installed game. One object holds the
 * connection state, the repository list and the target game version, and it shares them between UI
 * callers and two long-lived worker threads. Most writes to that shared state go through
 * lock(this). The constructor creates the update and image threads, and StartWorkers runs them.
 * The update worker then sees the STARTUP state and calls Init, and after that it polls once a
 * second to refresh repositories, set throttling, offer self and game updates and start queued
 * package work. Cache repair and defrag run on their own short-lived threads and pass their result
 * back through a status field that the update worker reads.
 */
using System;
using System.Threading;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.IO;
using CynoVio.Util;
using CynoVio.Models;
using System.Net;


namespace CynoVio.Controllers
{
	public class PackageController
	{
		#region declarations

		/// <summary>
		/// Runs UpdateWorker. It is created in the constructor and started only by StartWorkers, so
		/// calling StartWorkers a second time throws, because a Thread can be started once.
		/// </summary>
		private Thread updateWorkerThread;
		/// <summary>
		/// Runs DCDSImageWorker, which checks the server's image version once an hour for as long
		/// as the thread lives.
		/// </summary>
		private Thread dcdsImageWorkerThread;
		/// <summary>
		/// A new thread is created by each RepairDownloadCache call that finds a cache file to
		/// restore. Its outcome reaches UpdateWorker only through repairStatus.
		/// </summary>
		private Thread repairFmapThread;
		/// <summary>
		/// A new thread is created by each DefragDownloadCache call made while the cache folder
		/// exists. Its outcome reaches UpdateWorker only through defragStatus.
		/// </summary>
		private Thread defragFmapThread;
		
		/// <summary>
		/// Asks whether to install a downloaded self-update, and true means install. The
		/// self-update check in UpdateWorker is skipped entirely while this callback or
		/// mainFormClose is null.
		/// </summary>
		private UpdateWarningCallback warnAboutSelfUpdate;
		/// <summary>
		/// Asks whether to download a newer game patch. True queues the patch, and false falls back
		/// to the latest full aa2 version as the target.
		/// </summary>
		private UpdateWarningCallback warnAboutGameUpdate;
		/// <summary>
		/// Init, Refresh and both worker loops call this directly, mostly without a null check, so
		/// it must be registered before StartWorkers.
		/// </summary>
		private DisplayErrorCallback displayError;
		private DisplayWarningCallback displayWarning;
		private CloseWithWarningCallback mainFormCloseWithWarning;
		/// <summary>
		/// Called by Restart, after an accepted self-update has started installing, and when a
		/// worker thread hits an exception other than an abort.
		/// </summary>
		private CloseCallback mainFormClose;

		/// <summary>
		/// Keyed by repository name and ordered and matched by the current culture. Init fills it
		/// from the server's list and Free frees each entry and then clears it. This class looks up
		/// the keys aa2, aa2-patch and aadc.
		/// </summary>
		private SortedList<string, Repository> repositories;
		/// <summary>
		/// The version whose queued downloads, installs and uninstalls UpdateWorker drives. It is
		/// null until Init picks one, and it is set to null while the game-update prompt is open,
		/// so CoreInstallState reports NONE during that time.
		/// </summary>
		private Version targetVersion;

		/// <summary>
		/// Starts true so that a downloaded self-update is offered once. After the user answers, it
		/// stays false for the rest of the process, so a declined update is not offered again.
		/// </summary>
		private bool selfUpdateWarningActivated;

	  /// <summary>
	  /// Becomes true once the game-update prompt has been shown. From then on UpdateWorker stops
	  /// prompting and instead checks whether the target patch has been installed.
	  /// </summary>
	  private bool isWarnedAboutGamePatch;

		/// <summary>
		/// The state that decides what every public operation and each UpdateWorker pass may do.
		/// Writers change it under lock(this), and the ConnectStatus property reads it under the
		/// same lock.
		/// </summary>
		private ServerConnectState connectStatus;
		/// <summary>
		/// Written by the repair thread and read by UpdateWorker while the state is REPAIR_CACHE.
		/// UNFINISHED makes the worker wait for another pass.
		/// </summary>
		private RepairState repairStatus;
		private DefragState defragStatus;
		
		/// <summary>
		/// True only after Init gets a fully successful SDK start. A server-start failure leaves
		/// the client connected but not sharing, and Free always clears it.
		/// </summary>
		private bool isAbleToShare;

		/// <summary>
		/// Restart sets this just before closing the main form, so code that runs after the close
		/// can tell that a restart was requested. Init resets it to false.
		/// </summary>
		public bool requiresRestart;
		
		/// <summary>
		/// Only CONNECTED and NOTCONNECTED let UpdateWorker update repositories. CONNECTED alone
		/// enables throttling and the SDK calls made through UsePeerToPeer and SetThrottlingValues.
		/// </summary>
		public enum ServerConnectState
		{
			CONNECT_STATE_STARTUP,
			CONNECT_STATE_CHECKING_CACHE,
			CONNECT_STATE_REPAIR_CACHE,
			CONNECT_STATE_DEFRAG_CACHE,
			CONNECT_STATE_INITIALIZING,
			CONNECT_STATE_UNINITIALIZED,
			CONNECT_STATE_LOSTCONNECTION,
			CONNECT_STATE_RECONNECTING,
			CONNECT_STATE_CONNECTED,
			CONNECT_STATE_NOTCONNECTED,
			CONNECT_STATE_SHUTDOWN
		};
		
		/// <summary>
		/// The members must stay in the same order as DefragState, because UpdateWorker casts a
		/// DefragState value to RepairState so one switch can handle both results.
		/// </summary>
		private enum RepairState
		{
			REPAIR_STATE_UNFINISHED,
			REPAIR_STATE_FAILED,
			REPAIR_STATE_SUCCESS
		};
		
		private enum DefragState
		{
			DEFRAG_STATE_UNFINISHED,
			DEFRAG_STATE_FAILED,
			DEFRAG_STATE_SUCCESS
		};
		
		/// <summary>
		/// GetInstallState and CoreInstallState test from the furthest stage backwards, so the
		/// first stage that matches wins.
		/// </summary>
		public enum InstallState
		{
			INSTALL_STATE_NONE,
			INSTALL_STATE_AVAILABLE,
			INSTALL_STATE_DOWNLOADING,
			INSTALL_STATE_READYTOINSTALL,
			INSTALL_STATE_INSTALLING,
			INSTALL_STATE_INSTALLED
		};

		/// <summary>
		/// Outcome of UninstallGame. Only SUCCESS means that uninstalls were queued.
		/// </summary>
		public enum UninstallResult
		{
			UNINSTALL_RESULT_SUCCESS,
			UNINSTALL_RESULT_NOTINSTALLED,
			UNINSTALL_RESULT_NOTFOUND,
			UNINSTALL_RESULT_RUNNING
		};

		/// <summary>
		/// UI hooks. The delegates that return bool report the user's answer, and true means go
		/// ahead.
		/// </summary>
		public delegate bool UpdateWarningCallback();
		public delegate void DisplayErrorCallback(string errorMessage);
		public delegate bool DisplayWarningCallback(string warningMessage);
		public delegate void CloseWithWarningCallback(string warningMessage);
		public delegate void CloseCallback();

		/// <summary>
		/// DownloadGame uses this to compare the free bytes on the download location's drive with
		/// the summed size of the required packages.
		/// </summary>
		[DllImport("kernel32.dll",CharSet=CharSet.Auto, SetLastError=true)]
		static extern bool GetDiskFreeSpaceEx(string lpDirectoryName,
			out ulong lpFreeBytesAvailable,
			out ulong lpTotalNumberOfBytes,
			out ulong lpTotalNumberOfFreeBytes);

		/// <summary>
		/// UpdateWorker polls this to move between CONNECTED and LOSTCONNECTION. Only its boolean
		/// result is used.
		/// </summary>
		[DllImport("wininet.dll")]
		static extern bool InternetGetConnectedState(out int Description, int ReservedValue);

		#endregion
		#region properties
		/// <summary>
		/// Returns the live list itself, so callers see the entries Init adds and the clearing that
		/// Free does.
		/// </summary>
		public SortedList<string, Repository> Repositories
		{
			get
			{
				return repositories;
			}
		}

		public Version TargetVersion
		{
			get
			{
				return targetVersion;
			}
		}

		/// <summary>
		/// Lets code that runs after the main form closes check whether Restart triggered the
		/// close.
		/// </summary>
		public bool RequiresRestart
		{
			get
			{
				return requiresRestart;
			}
		}

		public bool IsAbleToShare
		{
			get
			{
				return isAbleToShare;
			}
		}
		#endregion properties

		#region public members
		/// <summary>
		/// The threads are created here but not started. After StartWorkers, UpdateWorker finds the
		/// STARTUP state set below and runs Init on its first pass.
		/// </summary>
		public PackageController()
		{
			// The CurrentCulture comparer controls both the sort order and key lookup, so
			// repository names are matched culture-sensitively.
			repositories = new SortedList<string, Repository>(StringComparer.CurrentCulture);
			
			selfUpdateWarningActivated = true;

			isWarnedAboutGamePatch = false;

			connectStatus = ServerConnectState.CONNECT_STATE_STARTUP;

			repairStatus = RepairState.REPAIR_STATE_UNFINISHED;

			defragStatus = DefragState.DEFRAG_STATE_UNFINISHED;

			requiresRestart = false;

			targetVersion = null;

			updateWorkerThread = new Thread(new ThreadStart(this.UpdateWorker));

			dcdsImageWorkerThread = new Thread(new ThreadStart(this.DCDSImageWorker));


			isAbleToShare = false;
		}

		/// <summary>
		/// Tests from the furthest stage back. The file on disk means INSTALLED. A downloaded
		/// version means INSTALLING or READYTOINSTALL. Otherwise the latest version decides between
		/// DOWNLOADING and AVAILABLE, and a missing repository also yields AVAILABLE. For example,
		/// with no exe on disk but a downloaded aa2 version that is not installing the package, the
		/// result is READYTOINSTALL.
		/// </summary>
		private InstallState GetInstallState(string installDir, string repository, string package, string filePath, string fileName)
		{
			if (Tools.IsFileInstalled(installDir, filePath, fileName))
			{
				return InstallState.INSTALL_STATE_INSTALLED;
			}

			Version version = FindDownloadedGameVersion(repository);
			if (version != null)
			{
				if (version.IsPackageInstalling(package))
				{
					return InstallState.INSTALL_STATE_INSTALLING;
				}
				return InstallState.INSTALL_STATE_READYTOINSTALL;
			}

			version = FindLatestGameVersion(repository);
			if (version != null)
			{
				if (version.IsPackageDownloading(package) || version.IsPackageDownloadPaused(package))
				{
					return InstallState.INSTALL_STATE_DOWNLOADING;
				}
				return InstallState.INSTALL_STATE_AVAILABLE;
			}

			return InstallState.INSTALL_STATE_AVAILABLE;
		}

		/// <summary>
		/// Finds a Version object locally referring to the downloaded Version, or else the latest Version that the user has available for download
		/// </summary>
		/// <returns>Version object if a version was found, null if no versions were found</returns>
		public Version FindGameVersion(string repository)
		{
			// A downloaded version takes priority over the latest available one. The result is
			// null only when the repository is missing or neither lookup finds a version.
			Version version = FindDownloadedGameVersion(repository);
			if (version == null)
			{
				version = FindLatestGameVersion(repository);
				if (version == null)
				{
					return null;
				}
			}
			return version;
		}

		
		/// <summary>
		/// Reads the core package of targetVersion, not the disk, so it can disagree with
		/// GameInstallState. When there is no target it returns NONE rather than AVAILABLE.
		/// </summary>
		public InstallState CoreInstallState
		{
			get
			{
				String packageName = "core";
				if (targetVersion == null)
					return InstallState.INSTALL_STATE_NONE;
				if (targetVersion.IsPackageInstalled(packageName))
					return InstallState.INSTALL_STATE_INSTALLED;
				if (targetVersion.IsPackageInstalling(packageName))
					return InstallState.INSTALL_STATE_INSTALLING;
				if (targetVersion.IsPackageDownloaded(packageName))
					return InstallState.INSTALL_STATE_READYTOINSTALL;
				if (targetVersion.IsPackageDownloading(packageName) || targetVersion.IsPackageDownloadPaused(packageName))
					return InstallState.INSTALL_STATE_DOWNLOADING;
				return InstallState.INSTALL_STATE_AVAILABLE;
			}
		}

		/// <summary>
		/// Gets the current download progress of the game
		/// </summary>
		public int GameDownloadProgress
		{
			get
			{
				// Both progress properties return 0 when there is no target or the target has no
				// core package, so a 0 does not by itself mean the work has not started.
				if (targetVersion == null || !targetVersion.Packages.ContainsKey("core"))
					return 0;
				return targetVersion.Packages["core"].DownloadPercentComplete;
			}
		}

		/// <summary>
		/// Gets the current install progress of the game
		/// </summary>
		public int GameInstallProgress
		{
			get
			{
				if (targetVersion == null || !targetVersion.Packages.ContainsKey("core"))
					return 0;
				return targetVersion.Packages["core"].ScriptPercentComplete;
			}
		}

		public InstallState GameInstallState
		{
			get
			{
				// Judges the game by whether System\ArmyOps.exe exists under the registry install
				// dir, and otherwise by the core package of the aa2 repository.
				String installDir = Program.RegistryConfig.GameInstallDir;
				String repository= "aa2";
				String package = "core";
				String filePath = "System";
				String fileName = "ArmyOps.exe";


				return GetInstallState(installDir, repository, package, filePath, fileName);
			}
		}

		public InstallState GamePunkbusterInstallState
		{
			get
			{
				// Same test as GameInstallState, but it looks for the exe in System\pbsetup. It
				// still uses the core package for the download stages.
				String installDir = Program.RegistryConfig.GameInstallDir;
				String repository = "aa2";
				String package = "core";
				String filePath = "System\\pbsetup";
				String fileName = "pbsetup.exe";

				return GetInstallState(installDir, repository, package, filePath, fileName);
			}
		}

		public InstallState GameEditorInstallState
		{
			get
			{
				// Judges the editor by its own exe on disk and by the editor package of aa2.
				String installDir = Program.RegistryConfig.GameInstallDir;
				String repository = "aa2";
				String package = "editor";
				String filePath = "System";
				String fileName = "AAEditor.exe";

				return GetInstallState(installDir, repository, package, filePath, fileName);
			}
		}

		/// <summary>
		/// The field is copied under the same lock that writers use. Several members of this class
		/// read the field directly instead.
		/// </summary>
		public ServerConnectState ConnectStatus
		{
			get
			{
				ServerConnectState state;
				lock(this)
				{
					state = connectStatus;
				}
				return state;
			}
		}

		/// <summary>
		/// Runs on repairFmapThread. A FILE_ACCESS_ERROR from the restore sets FAILED and returns
		/// at once, which skips FreeRestore. Any other restore error still calls FreeRestore and
		/// ends in FAILED. When no aa_data.fmap exists, nothing is restored and the result is
		/// SUCCESS, and UpdateWorker then runs Init.
		/// </summary>
		private void RepairDownloadCacheWorker()
		{
			bool RestoreFailed = false;
			if (File.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds\\aa_data.fmap"))
			{
				int FAASDKError=Program.AA3DCDSRestore.RestoreFmap(Program.RegistryConfig.DCDSDownloadLocation + "\\dcds");
				if (FAASDKError!=0)
				{
					lock(this)
					{
						repairStatus=RepairState.REPAIR_STATE_FAILED;
					}
					if (FAASDKError==(int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_FILE_ACCESS_ERROR)
					{
						return;
					}
					else //Error in restore
					{
						RestoreFailed=true;
					}
				}

				// Runs after a successful restore and after any restore error other than a
				// file-access error. A failure here alone is enough to turn the result into
				// FAILED.
				FAASDKError=Program.AA3DCDSRestore.FreeRestore();
				if (FAASDKError!=0)
				{
					RestoreFailed=true;
				}
			}

			if (RestoreFailed==false)
			{
				lock(this)
				{
					repairStatus=RepairState.REPAIR_STATE_SUCCESS;
				}
			}
			else
			{
				lock(this)
				{
					repairStatus=RepairState.REPAIR_STATE_FAILED;
				}
			}
		}

		/// <summary>
		/// Runs only from states other than connected, not-connected, initializing or shutdown,
		/// such as STARTUP, UNINITIALIZED or LOSTCONNECTION. CHECKING_CACHE makes UpdateWorker idle
		/// meanwhile. The saved state is restored whenever there is nothing to repair.
		/// </summary>
		public void RepairDownloadCache()
		{
			if(connectStatus==ServerConnectState.CONNECT_STATE_CONNECTED ||
				connectStatus==ServerConnectState.CONNECT_STATE_NOTCONNECTED ||
				connectStatus==ServerConnectState.CONNECT_STATE_INITIALIZING ||
				connectStatus==ServerConnectState.CONNECT_STATE_SHUTDOWN
				)
			{
				return;
			}
			else
			{
				//Save our current state
				ServerConnectState SavedConnectStatus=connectStatus;

				lock(this)
				{
					connectStatus=ServerConnectState.CONNECT_STATE_CHECKING_CACHE;
				}

				// A missing cache folder is created and then treated as having nothing to repair.
				if (!Directory.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds"))
				{
					Directory.CreateDirectory(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds");
					lock(this)
					{
						connectStatus=SavedConnectStatus;
					}
				}
				else if (!File.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds\\aa_data.fmap"))
				{
					lock(this)
					{
						connectStatus=SavedConnectStatus;
					}
				}
				else
				{
					// REPAIR_CACHE is set before the thread starts, so UpdateWorker polls
					// repairStatus. UNFINISHED keeps it waiting until the thread writes a result.
					lock(this)
					{
						connectStatus=ServerConnectState.CONNECT_STATE_REPAIR_CACHE;
					}
					repairStatus=RepairState.REPAIR_STATE_UNFINISHED;
					repairFmapThread=new Thread(new ThreadStart(this.RepairDownloadCacheWorker));
					repairFmapThread.Start();
				}
			}
		}

		/// <summary>
		/// Has the same shape as RepairDownloadCacheWorker. A file-access error skips FreeRestore
		/// and ends FAILED, any other error ends FAILED after FreeRestore, and a missing fmap ends
		/// SUCCESS.
		/// </summary>
		private void DefragDownloadCacheWorker()
		{
			bool DefragFailed=false;
			
			if (File.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds\\aa_data.fmap"))
			{
				int FAASDKError=Program.AA3DCDSRestore.DefragFmap(Program.RegistryConfig.DCDSDownloadLocation + "\\dcds");
				if (FAASDKError!=0)
				{
					lock(this)
					{
						defragStatus=DefragState.DEFRAG_STATE_FAILED;
					}
					if (FAASDKError==(int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_FILE_ACCESS_ERROR)
					{
						return;
					}
					else
					{
						DefragFailed=true;
					}
				}

				FAASDKError=Program.AA3DCDSRestore.FreeRestore();
				if (FAASDKError!=0)
				{
					DefragFailed=true;
				}
			}

			if (DefragFailed==false)
			{
				lock(this)
				{
					defragStatus=DefragState.DEFRAG_STATE_SUCCESS;
				}
			}
			else
			{
				lock(this)
				{
					defragStatus=DefragState.DEFRAG_STATE_FAILED;
				}
			}
		}

		/// <summary>
		/// Unlike repair, defrag starts whenever the cache folder exists, even when aa_data.fmap
		/// does not. The worker then skips the SDK calls and reports success, so UpdateWorker
		/// re-runs Init.
		/// </summary>
		public void DefragDownloadCache()
		{
			if(connectStatus==ServerConnectState.CONNECT_STATE_CONNECTED ||
				connectStatus==ServerConnectState.CONNECT_STATE_NOTCONNECTED ||
				connectStatus==ServerConnectState.CONNECT_STATE_INITIALIZING ||
				connectStatus==ServerConnectState.CONNECT_STATE_SHUTDOWN
				)
			{
				return;
			}
			else
			{
				//Save our current state
				ServerConnectState SavedConnectStatus=connectStatus;

				lock(this)
				{
					connectStatus=ServerConnectState.CONNECT_STATE_CHECKING_CACHE;
				}

				if (!Directory.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds"))
				{
					Directory.CreateDirectory(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds");
					lock(this)
					{
						connectStatus=SavedConnectStatus;
					}
				}
				else
				{
					lock(this)
					{
						connectStatus=ServerConnectState.CONNECT_STATE_DEFRAG_CACHE;
					}
					defragStatus=DefragState.DEFRAG_STATE_UNFINISHED;
					defragFmapThread=new Thread(new ThreadStart(this.DefragDownloadCacheWorker));
					defragFmapThread.Start();
				}
			}
		}

		/// <summary>
		/// Must be called exactly once, after the callbacks are registered. UpdateWorker's first
		/// pass calls Init, which can call displayError.
		/// </summary>
		public void StartWorkers()
		{
			updateWorkerThread.Start();
			dcdsImageWorkerThread.Start();
		}
		/// <summary>
		/// Initializes the package controller. Call this after the registration of a loaded form's update callback
		/// </summary>
		public void Init()
		{
			// Holds the SDK's integer return code, which is compared against AA3_DCDS_RC_OK after
			// each call.
			int FAASDKError=0;
			requiresRestart=false;

			//Set the connection status to intializing
			lock(this)
			{
				// While INITIALIZING, repair and defrag refuse to start, and UpdateWorker neither
				// matches a switch case nor updates repositories.
				connectStatus = ServerConnectState.CONNECT_STATE_INITIALIZING;
			}

			//Set up our download and upload directory structure
			if (!Directory.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds"))
			{
				Directory.CreateDirectory(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds");
			}

			//Initialize the DCDS sdk
			FAASDKError = Program.AA3DCDSSdk.Init(Program.RegistryConfig.DCDSMasterHost, Program.RegistryConfig.DCDSMasterPort, "user_name", "password", Tools.GetMyIpAddress(),
				8590, Program.RegistryConfig.AllowUploads, Program.RegistryConfig.DCDSDownloadLocation+"\\dcds");

			//Check for errors
			if(FAASDKError != (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_OK)
			{
				// Errors lead to one of three outcomes. Parameter or script errors set
				// UNINITIALIZED and return. Network-type errors set NOTCONNECTED, show a message
				// and fall through to choosing targetVersion. A server-start failure still counts
				// as CONNECTED but turns sharing off. Any other code returns with the state left
				// at INITIALIZING.
				AA3_DCDS_SDK_DEF.ErrorCode error = (AA3_DCDS_SDK_DEF.ErrorCode)FAASDKError;
				switch(error)
				{
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_MISSING_PARAMETER:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SCRIPT_ERROR:
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_UNINITIALIZED;
						}
						displayError("Error: DCDS library unable to initialize");
						return;
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SERVER_RETURNED_ERROR:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SEND_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_MSG_COMPILE_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_MEMORY_FAILURE:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_EMPTY_READ:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_CONNECT_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_BADLY_FORMED_RESPONSE:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_BAD_READ_LENGTH:
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_NOTCONNECTED;
						}
						displayError("Error: Unable to connect\nYour internet connection may be down or the server may be undergoing maintenence");
						break;
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SERVER_START_FAILED:
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_CONNECTED;
						}
						isAbleToShare=false;
						break;
					default:
						return;
				}
			}
			else
			{
				lock(this)
				{
					connectStatus = ServerConnectState.CONNECT_STATE_CONNECTED;
				}
				isAbleToShare=true;
				// Only on a fully successful start is the login logged through the SDK and
				// CleanShutdown cleared.
				Program.AA3DCDSSdk.NetlogKeyValue("Login","Login");
				Program.RegistryConfig.CleanShutdown=false;
			}


			// Peers, throttling, repositories and news are set up only on the CONNECTED path.
			// NOTCONNECTED goes straight to choosing targetVersion from whatever repositories are
			// already listed.
			if(connectStatus == ServerConnectState.CONNECT_STATE_CONNECTED)
			{
				//Set toggle for UseOnlyDownloadPeers
				FAASDKError = UsePeerToPeer(Program.RegistryConfig.UsePeerToPeer);
				// UsePeerToPeer runs here because the state is already CONNECTED.
				// SDK_NOT_INITIALIZED puts the state back to STARTUP so UpdateWorker re-runs Init
				// on its next pass. Any other error returns with the state still CONNECTED and no
				// repositories loaded.
				if(FAASDKError != (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_OK)
				{
					if(FAASDKError == (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SDK_NOT_INITIALIZED)
					{
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_STARTUP;
						}
					}
					return;
				}

				//Set throttling
				int MaxDownloadSpeed=0;
				int MaxUploadSpeed=0;
				// The registry value is an index. Index 0 maps to 999999999, indices 1 to 17 step
				// down from 1000000 to 5000, and anything outside 0 to 17 gives -1. For example,
				// index 4 gives 250000. UpdateWorker repeats the same table, so the two copies
				// must be changed together.
				switch (Program.RegistryConfig.MaxDownloadSpeedValue)
				{
					case 0:
						MaxDownloadSpeed=999999999;
						break;
					case 1:
						MaxDownloadSpeed=1000000;
						break;
					case 2:
						MaxDownloadSpeed=750000;
						break;
					case 3:
						MaxDownloadSpeed=500000;
						break;
					case 4:
						MaxDownloadSpeed=250000;
						break;
					case 5:
						MaxDownloadSpeed=200000;
						break;
					case 6:
						MaxDownloadSpeed=150000;
						break;
					case 7:
						MaxDownloadSpeed=100000;
						break;
					case 8:
						MaxDownloadSpeed=75000;
						break;
					case 9:
						MaxDownloadSpeed=60000;
						break;
					case 10:
						MaxDownloadSpeed=50000;
						break;
					case 11:
						MaxDownloadSpeed=40000;
						break;
					case 12:
						MaxDownloadSpeed=30000;
						break;
					case 13:
						MaxDownloadSpeed=25000;
						break;
					case 14:
						MaxDownloadSpeed=20000;
						break;
					case 15:
						MaxDownloadSpeed=15000;
						break;
					case 16:
						MaxDownloadSpeed=10000;
						break;
					case 17:
						MaxDownloadSpeed=5000;
						break;
					default:
						MaxDownloadSpeed=-1;
						break;
				}
			
				// Upload uses a separate table. Index 0 maps to 999999999, indices 1 to 9 run from
				// 150000 down to 5000, and any other index gives -1. For example, index 3 gives
				// 75000.
				switch (Program.RegistryConfig.MaxUploadSpeedValue)
				{
					case 0:
						MaxUploadSpeed=999999999;
						break;
					case 1:
						MaxUploadSpeed=150000;
						break;
					case 2:
						MaxUploadSpeed=100000;
						break;
					case 3:
						MaxUploadSpeed=75000;
						break;
					case 4:
						MaxUploadSpeed=50000;
						break;
					case 5:
						MaxUploadSpeed=40000;
						break;
					case 6:
						MaxUploadSpeed=30000;
						break;
					case 7:
						MaxUploadSpeed=20000;
						break;
					case 8:
						MaxUploadSpeed=10000;
						break;
					case 9:
						MaxUploadSpeed=5000;
						break;
					default:
						MaxUploadSpeed=-1;
						break;
				}
				// Calls the SDK directly rather than through SetThrottlingValues. Upload comes
				// first, then download, then -1 for the host threshold, with the user-config flag
				// set.
				Program.AA3DCDSSdk.SetThrottlingValues(MaxUploadSpeed,MaxDownloadSpeed,-1,true);

				int OutNumRepos = 0;
				ArrayList repositoryList = new ArrayList();

				//Receive the list of repositories
				FAASDKError = Program.AA3DCDSSdk.GetRepositoryList(ref OutNumRepos, ref repositoryList);

				//Check for errors
				if(FAASDKError == (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_OK)
				{
					// Each listed name gets a new Repository initialised with that name. Assigning
					// through the indexer replaces any existing entry with the same key.
					foreach(string repositoryName in repositoryList)
					{
						Repository repository = new Repository();
						repository.Init(repositoryName);
						repositories[repositoryName] = repository;
					}

//check for out of date self-updater
if (repositories.ContainsKey("aadc")==true)
{
	// Parses the running version string from the registry and compares it with the newest version
	// in the aadc repository.
	System.Version CurrentVersion=new System.Version(Program.RegistryConfig.Version);
	Version NewestVersion=repositories["aadc"].FindLatestVersion();
	if (NewestVersion.Number>CurrentVersion)
	{
		//We are using old software that doesn't contain the latest DCDS libraries

		//Determine what kind of update to do
		int NumberVersionIncrements=repositories["aadc"].GetVersionIncrementCount(NewestVersion.Number, CurrentVersion);

		String UpdatePackageName;
		// A count above one selects the full package and anything else selects the patch. For
		// example, a count of 2 gives full, and a count of 1 gives patch.
		if (NumberVersionIncrements>1)
		{
			UpdatePackageName="full";
		}
		else
		{
			UpdatePackageName="patch";
		}

		//See if we have already downloaded the update
		if (NewestVersion.IsPackageDownloaded(UpdatePackageName)==true)
		{
			// Unlike the prompt in UpdateWorker, this path installs without asking. The return
			// below also skips news setup and the choice of targetVersion.
			NewestVersion.QueueInstallPackage(UpdatePackageName,
				Program.RegistryConfig.DCDSDownloadLocation+"\\dcds",
				System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory));
			NewestVersion.InstallPackage(UpdatePackageName);

			// The installer's process name is built from the version and package. For version 2.1
			// and package patch it is aadc.2.1.patch.
			String ProcessName="aadc."+NewestVersion.Number.ToString()+"."+UpdatePackageName;
			Process[] PList;
			int ListLengthOriginal;
			// Polls every 100 ms and refreshes the package's state each time, until a process with
			// that name appears or the package stops installing. The Process handles are closed on
			// each pass because only their count is used.
			while (true)
			{
				PList=Process.GetProcessesByName(ProcessName);
				ListLengthOriginal=PList.Length;
				foreach (Process P in PList)
				{
					P.Close();
				}

				// Stop waiting too when the install has ended without the installer seen running.
				if (ListLengthOriginal>0 || !NewestVersion.IsPackageInstalling(UpdatePackageName))
				{
					break;
				}
				else
				{
					Thread.Sleep(100);
					NewestVersion.Packages[UpdatePackageName].Update();
				}
			}

			return;
		}
	}
}

				}
				//Init News
				Program.NewsController.Init();
			}

			// Prefers a downloaded aa2 version over the latest available one. It is null when aa2
			// is not in the list, for example after a failed connection on the first Init.
			targetVersion = FindGameVersion("aa2");
		}

		/// <summary>
		/// Calls Init() if we can successfully reconnect to the server
		/// </summary>
		public void Connect()
		{
			//If we're just not connected, then update to initializing. Otherwise Initialize will occur within the update call
			if (connectStatus == ServerConnectState.CONNECT_STATE_NOTCONNECTED)
			{
				lock (this)
				{
					connectStatus = ServerConnectState.CONNECT_STATE_INITIALIZING;
				}
				Refresh();
				return;
			}

			if (connectStatus == ServerConnectState.CONNECT_STATE_UNINITIALIZED)
			{
				Init();
			}
		}
		/// <summary>
		/// Shutdown the package controller. Call this before calling the destructor (to kill off the threads)
		/// </summary>
		public void Shutdown()
		{
			// Free sets the shutdown state itself; set here, it made Free skip the SDK's free.
			Dispose();

			// Free runs only after both workers have been aborted and joined, so neither loop can
			// see the SHUTDOWN state or the cleared repositories partway through a pass.
			Free();
		}

		/// <summary>
		/// Aborts and joins each live worker. Both loops catch ThreadAbortException, so they end
		/// quietly. The repair and defrag threads are not stopped here.
		/// </summary>
		void Dispose()
		{
			if (updateWorkerThread != null)
			{
				if (updateWorkerThread.IsAlive)
				{
					updateWorkerThread.Abort();
					updateWorkerThread.Join();
				}
			}
			if (dcdsImageWorkerThread != null)
			{
				if (dcdsImageWorkerThread.IsAlive)
				{
					dcdsImageWorkerThread.Abort();
					dcdsImageWorkerThread.Join();
				}
			}
		}

		/// <summary>
		/// Frees resources held in the PackageController class. Does not kill threads
		/// </summary>
		public void Free()
		{
			int FAASDKError;

			// The state before shutdown decides the cleanup. Only CONNECTED, LOSTCONNECTION or
			// NOTCONNECTED lead to freeing news and the SDK, and from any other state only the
			// repositories are released.
			ServerConnectState PreFreeState=connectStatus;

			lock(this)
			{
				connectStatus = ServerConnectState.CONNECT_STATE_SHUTDOWN;
			}

			//Free Repositories
			foreach (KeyValuePair<string, Repository> repository_pair in repositories)
			{
				Repository repository = repository_pair.Value;
				repository.Free();
			}
			repositories.Clear();

			//dcds FREE call
			if (PreFreeState==ServerConnectState.CONNECT_STATE_CONNECTED ||
				PreFreeState==ServerConnectState.CONNECT_STATE_LOSTCONNECTION ||
				PreFreeState==ServerConnectState.CONNECT_STATE_NOTCONNECTED)
			{
				Program.NewsController.Free();
				FAASDKError = Program.AA3DCDSSdk.Free();
				// Whether the SDK free succeeds or fails, the state ends as UNINITIALIZED and
				// sharing is off. That lets Connect run Init again later.
				if(FAASDKError != (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_OK)
				{
					lock(this)
					{
						connectStatus = ServerConnectState.CONNECT_STATE_UNINITIALIZED;
					}
					isAbleToShare=false;
					return;
				}
				else
				{
					isAbleToShare=false;
				}
			}

			lock(this)
			{
				connectStatus = ServerConnectState.CONNECT_STATE_UNINITIALIZED;
			}
		}

		public void RegisterSelfUpdateWarningCallback(UpdateWarningCallback uwc)
		{
			// Each register method wraps the given delegate's Invoke in a new delegate of the same
			// type. Passing null throws here, because Invoke cannot be bound to a null target.
			warnAboutSelfUpdate = new UpdateWarningCallback(uwc.Invoke);
		}
		public void RegisterGameUpdateWarningCallback(UpdateWarningCallback uwc)
		{
			warnAboutGameUpdate = new UpdateWarningCallback(uwc.Invoke);
		}
		public void RegisterDisplayErrorCallback(DisplayErrorCallback dec)
		{
			displayError = new DisplayErrorCallback(dec.Invoke);
		}
		public void RegisterDisplayWarningCallback(DisplayWarningCallback dwc)
		{
			displayWarning = new DisplayWarningCallback(dwc.Invoke);
		}
		public void RegisterCloseCallback(CloseCallback fcc)
		{
			mainFormClose = new CloseCallback(fcc.Invoke);
		}
		public void RegisterCloseWithWarningCallback(CloseWithWarningCallback fcc)
		{
			mainFormCloseWithWarning = new CloseWithWarningCallback(fcc.Invoke);
		}
		#endregion

		#region non-public members
		/// <summary>
		/// Resolves both paths to full form, so any '..' segments are collapsed before comparing. A
		/// trailing separator is added to the folder, so a sibling such as Posters2 does not count
		/// as inside Posters. The comparison ignores case.
		/// </summary>
		private static bool IsInsideFolder(string folder, string filePath)
		{
			string folderFull = Path.GetFullPath(folder);
			if (!folderFull.EndsWith(Path.DirectorySeparatorChar.ToString()))
				folderFull += Path.DirectorySeparatorChar;
			string fileFull = Path.GetFullPath(filePath);
			return fileFull.StartsWith(folderFull, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Runs on dcdsImageWorkerThread with one pass an hour. A pass downloads the listed files
		/// when the local folder is new, the local version file is missing, or its first line
		/// differs from the server's. After a download, it copies every file in that folder into
		/// the game's DynamicContent\Posters folder when DynamicContent exists.
		/// </summary>
		public void DCDSImageWorker()
		{
			try
			{
				//This function determines if the poster launcher has any new poster files ready for download
				//If there are new files, they are downloaded into the download directory, and
				//then directly into the americas army\system\DynamicContent\Posters directory
				//This function executes in perpetuity

				while(true)
				{
					// A new WebClient is created for each pass. It is disposed after a pass that
					// ends normally or with a WebException.
					WebClient wc = new WebClient();
					try
					{
						bool atLeastOneFileNewer=false;
						String DCDSDownloadLocation=Program.RegistryConfig.DCDSDownloadLocation;
						// Adds a backslash if needed, so that the Images/Posters/ subpath joins
						// onto the download location.
						if(!DCDSDownloadLocation.EndsWith("\\"))
							DCDSDownloadLocation+="\\";
						String path=DCDSDownloadLocation+"Images/Posters/";
						if (!Directory.Exists(path))
						{
							Directory.CreateDirectory(path);
							atLeastOneFileNewer=true;
						}

						StreamReader file;
						String oldDCDSVersion="";
						String newDCDSVersion="";

						// A missing version file leaves oldDCDSVersion empty and forces a
						// download.
						if(!File.Exists(path+"aa.dcds.image.version"))
						{
							atLeastOneFileNewer=true;
						}
						else
						{
							file = File.OpenText(path+"aa.dcds.image.version");
							oldDCDSVersion = file.ReadLine();
							file.Close();
						}
						
						String address = "http://"+Program.RegistryConfig.DCDSMasterHost+":"+Program.RegistryConfig.DCDSImagePort;
						// The version is saved once every listed file has come, so a failed pass is tried again.
						String versionText = wc.DownloadString(address+"/aa.dcds.image.version");
						// Only the first line of the response is compared, but the full text is
						// what gets saved once the files arrive.
						newDCDSVersion = new StringReader(versionText).ReadLine();

						if(!newDCDSVersion.Equals(oldDCDSVersion))
						{
							atLeastOneFileNewer=true;
						}

						if (atLeastOneFileNewer==true)
						{
							wc.DownloadFile(address + "/aa.dcds.image.list",path+"aa.dcds.image.list");
							file = File.OpenText(path+"aa.dcds.image.list");
							try
							{
								while(!file.EndOfStream)
								{
									String filename = file.ReadLine();
									// List entries that resolve outside the posters folder are
									// skipped.
									if (!IsInsideFolder(path, path+filename))
										continue;
									wc.DownloadFile(address + "/" + filename,path+filename);
								}
							}
							finally
							{
								file.Close();
								file.Dispose();
							}
							File.WriteAllText(path+"aa.dcds.image.version", versionText);

							//Copy files over to America's Army poster folder if the game is installed and the folder exists
							if (Program.RegistryConfig.GameInstallDir!=null)
							{
								if (Directory.Exists(Program.RegistryConfig.GameInstallDir+"\\System\\DynamicContent"))
								{
									//Create the directory if it doesn't yet exist
									if (!Directory.Exists(Program.RegistryConfig.GameInstallDir + "\\System\\DynamicContent\\Posters"))
									{
										Directory.CreateDirectory(Program.RegistryConfig.GameInstallDir + "\\System\\DynamicContent\\Posters");
									}
									//Copy over new files
									DirectoryInfo DInfo = new DirectoryInfo(path);
									// Copies everything in the folder, including the version and
									// list files, and overwrites files of the same name in the
									// game folder.
									FileInfo[] Files = DInfo.GetFiles("*");
									foreach (FileInfo PosterFile in Files)
									{
										PosterFile.CopyTo(Path.Combine(Program.RegistryConfig.GameInstallDir + "\\System\\DynamicContent\\Posters",PosterFile.Name), true);
									}
								}
							}
						}
					}
					catch(WebException)
					{
						//Network exception, do nothing
					}
					wc.Dispose();

					// 3600000 ms is one hour between passes. An abort during the sleep is caught
					// below and ends the thread quietly.
					Thread.Sleep(3600000);
				}
			}
			catch (ThreadAbortException)
			{ }
			catch(Exception e)
			{
				// Any exception other than an abort shows a message box, closes the main form and
				// ends this thread.
				MessageBox.Show("DCDSImageWorker Exception: "+e+"\n\nThe application will now close.");
				mainFormClose();
				return;
			}
		}

		/// <summary>
		/// Maps the SDK refresh result onto the connection state. OK gives CONNECTED and every
		/// error gives NOTCONNECTED. Only the network-type errors also show a message.
		/// </summary>
		public void Refresh()
		{
			//Call the refresh method
			int FAASDKError = Program.AA3DCDSSdk.Refresh();

			//Check for errors
			if(FAASDKError != (int)AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_OK)
			{
				AA3_DCDS_SDK_DEF.ErrorCode error = (AA3_DCDS_SDK_DEF.ErrorCode)FAASDKError;
				switch(error)
				{
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SERVER_RETURNED_ERROR:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_SEND_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_MSG_COMPILE_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_MEMORY_FAILURE:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_EMPTY_READ:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_CONNECT_FAILED:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_BADLY_FORMED_RESPONSE:
					case AA3_DCDS_SDK_DEF.ErrorCode.AA3_DCDS_RC_BAD_READ_LENGTH:
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_NOTCONNECTED;
						}
						displayError("Error: Unable to connect\nYour internet connection may be down or the server may be undergoing maintenence");
						break;
					default:
						lock(this)
						{
							connectStatus = ServerConnectState.CONNECT_STATE_NOTCONNECTED;
						}
						break;
				}
			}
			else
			{
				lock(this)
				{
					connectStatus = ServerConnectState.CONNECT_STATE_CONNECTED;
				}
			}

			return;
		}

		/// <summary>
		/// Runs on updateWorkerThread with one pass a second. Each pass first advances the
		/// connection state. When connected, it sets throttling according to whether the game is
		/// running. It then updates repositories, checks for self and game updates, and starts
		/// queued work on targetVersion.
		/// </summary>
		public void UpdateWorker()
		{
			try
			{
				// True while a self-update package is downloading. It blocks the game-update check
				// and is reset only when the self-update prompt is handled.
				bool downloadingSelfUpdate=false;
	 
				while (true)
				{
					//Check connection state
					switch (ConnectStatus)
					{
						case ServerConnectState.CONNECT_STATE_STARTUP:
						{
							// The constructor sets STARTUP, and so does Init on
							// SDK_NOT_INITIALIZED, so a failed peer setup is retried here on the
							// next pass.
							Init();
							Program.RegistryConfig.CleanShutdown=false;
							break;
						}
						case ServerConnectState.CONNECT_STATE_DEFRAG_CACHE:
						case ServerConnectState.CONNECT_STATE_REPAIR_CACHE:
						{
							// The cast relies on DefragState and RepairState having the same
							// member order. While the result is UNFINISHED no case matches and the
							// state stays as it is, so the loop waits for the repair or defrag
							// thread.
							switch (ConnectStatus==ServerConnectState.CONNECT_STATE_DEFRAG_CACHE ? (RepairState)defragStatus : repairStatus)
							{
								case RepairState.REPAIR_STATE_SUCCESS:
								{
									Init();
									break;
								}
								case RepairState.REPAIR_STATE_FAILED:
								{
									// A failed scan shows the message, deletes aa_data.fmap and
									// then re-runs Init with an empty cache file.
									displayError("Scan Failed. Your download cache is going to be cleared.");
									if (System.IO.File.Exists(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds\\aa_data.fmap")==true)
									{
										System.IO.File.Delete(Program.RegistryConfig.DCDSDownloadLocation+"\\dcds\\aa_data.fmap");
									}
									Init();
									break;
								}
							}

							break;
						}
						case ServerConnectState.CONNECT_STATE_CONNECTED:
						{
							int description;
							// Only the wininet result moves the state. LOSTCONNECTION returns to
							// CONNECTED as soon as the check reports true, without re-running
							// Init.
							if(!InternetGetConnectedState(out description, 0))
							{
								lock(this)
								{
									connectStatus=ServerConnectState.CONNECT_STATE_LOSTCONNECTION;
								}
							}
							break;
						}

						case ServerConnectState.CONNECT_STATE_LOSTCONNECTION:
						{
							int description;
							if(InternetGetConnectedState(out description, 0))
							{
								lock(this)
								{
									connectStatus=ServerConnectState.CONNECT_STATE_CONNECTED;
								}
							}
							break;
						}
						case ServerConnectState.CONNECT_STATE_CHECKING_CACHE:
						{
							//Do nothing
							break;
						}
						case ServerConnectState.CONNECT_STATE_RECONNECTING:
						{
							break;
						}
					}

					// Reads the field directly, after the switch above may already have changed it
					// during this pass.
					if (connectStatus == ServerConnectState.CONNECT_STATE_CONNECTED)
					{
						Process[] PList=Process.GetProcessesByName("ArmyOps");
						Boolean AAIsRunning = false;
						foreach (Process P in PList)
						{
							if(P.ProcessName.Equals("ArmyOps"))
							{
								AAIsRunning=true;
							}
							P.Close();
							P.Dispose();
						}
						// While a game process exists, fixed limits of 2000 upload and 5000
						// download are applied. Otherwise the registry indices are mapped with the
						// same tables used in Init.
						if(AAIsRunning == true)
						{
							//America's Army is running, keep transfers low
							Program.AA3DCDSSdk.SetThrottlingValues(2000, 5000, -1, true);
						}
						else
						{
							int MaxDownloadSpeed=0;
							int MaxUploadSpeed=0;
							switch (Program.RegistryConfig.MaxDownloadSpeedValue)
							{
								case 0:
									MaxDownloadSpeed=999999999;
									break;
								case 1:
									MaxDownloadSpeed=1000000;
									break;
								case 2:
									MaxDownloadSpeed=750000;
									break;
								case 3:
									MaxDownloadSpeed=500000;
									break;
								case 4:
									MaxDownloadSpeed=250000;
									break;
								case 5:
									MaxDownloadSpeed=200000;
									break;
								case 6:
									MaxDownloadSpeed=150000;
									break;
								case 7:
									MaxDownloadSpeed=100000;
									break;
								case 8:
									MaxDownloadSpeed=75000;
									break;
								case 9:
									MaxDownloadSpeed=60000;
									break;
								case 10:
									MaxDownloadSpeed=50000;
									break;
								case 11:
									MaxDownloadSpeed=40000;
									break;
								case 12:
									MaxDownloadSpeed=30000;
									break;
								case 13:
									MaxDownloadSpeed=25000;
									break;
								case 14:
									MaxDownloadSpeed=20000;
									break;
								case 15:
									MaxDownloadSpeed=15000;
									break;
								case 16:
									MaxDownloadSpeed=10000;
									break;
								case 17:
									MaxDownloadSpeed=5000;
									break;
								default:
									MaxDownloadSpeed=-1;
									break;
							}
							switch (Program.RegistryConfig.MaxUploadSpeedValue)
							{
								case 0:
									MaxUploadSpeed=999999999;
									break;
								case 1:
									MaxUploadSpeed=150000;
									break;
								case 2:
									MaxUploadSpeed=100000;
									break;
								case 3:
									MaxUploadSpeed=75000;
									break;
								case 4:
									MaxUploadSpeed=50000;
									break;
								case 5:
									MaxUploadSpeed=40000;
									break;
								case 6:
									MaxUploadSpeed=30000;
									break;
								case 7:
									MaxUploadSpeed=20000;
									break;
								case 8:
									MaxUploadSpeed=10000;
									break;
								case 9:
									MaxUploadSpeed=5000;
									break;
								default:
									MaxUploadSpeed=-1;
									break;
							}
							
							// Goes through Program.PkgController's SetThrottlingValues, which does
							// nothing unless that controller is CONNECTED.
							Program.PkgController.SetThrottlingValues(MaxUploadSpeed,MaxDownloadSpeed,-1,true);
						}
					}

					if (connectStatus == ServerConnectState.CONNECT_STATE_CONNECTED ||
						connectStatus == ServerConnectState.CONNECT_STATE_NOTCONNECTED)
					{
						// Repository updates also run while NOTCONNECTED. A DCDSException from one
						// repository is reported, and the loop goes on to the next one.
						foreach (KeyValuePair<string, Repository> repository_pair in repositories)
						{
							Repository repository = repository_pair.Value;
							try
							{
								repository.Update();
							}
							catch(DCDSException e)
							{
								if(displayError != null)
								{
									displayError(e.Message);
								}
							}
						}

						//Check for self-update
						if ((warnAboutSelfUpdate!=null) && (mainFormClose!=null) && (repositories.ContainsKey("aadc")==true))
						{
							System.Version CurrentVersion=new System.Version(Program.RegistryConfig.Version);
							Version NewestVersion=repositories["aadc"].FindLatestVersion();
							if (NewestVersion.Number>CurrentVersion)
							{
								//We are using old software that doesn't contain the latest DCDS libraries

								//Determine what kind of update to do
								int NumberVersionIncrements=repositories["aadc"].GetVersionIncrementCount(NewestVersion.Number, CurrentVersion);

								String UpdatePackageName;
								if (NumberVersionIncrements>1)
								{
									UpdatePackageName="full";
								}
								else
								{
									UpdatePackageName="patch";
								}

								//See if we have already downloaded the update
								if (NewestVersion.IsPackageDownloaded(UpdatePackageName)==true)
								{
									// The prompt is reached only while selfUpdateWarningActivated
									// is true. Any answer clears that flag, so the update is not
									// offered again in this process.
									if (selfUpdateWarningActivated==true)
									{
										//Install the update package
										if(warnAboutSelfUpdate())
										{
											NewestVersion.QueueInstallPackage(UpdatePackageName,
												Program.RegistryConfig.DCDSDownloadLocation+"\\dcds",
												System.Environment.GetFolderPath(System.Environment.SpecialFolder.DesktopDirectory));
											NewestVersion.InstallPackage(UpdatePackageName);

											String ProcessName="aadc."+NewestVersion.Number.ToString()+"."+UpdatePackageName;
											Process[] PList;
											int ListLengthOriginal;
											while (true)
											{
												PList=Process.GetProcessesByName(ProcessName);
												ListLengthOriginal=PList.Length;
												foreach (Process P in PList)
												{
													P.Close();
												}

												// Stop waiting too when the install has ended without the installer seen running.
												if (ListLengthOriginal>0 || !NewestVersion.IsPackageInstalling(UpdatePackageName))
												{
													break;
												}
												else
												{
													Thread.Sleep(100);
													NewestVersion.Packages[UpdatePackageName].Update();
												}
											}

											//Exit the process so we don't have AA Deploy running simultaneously with
											//the uninstall/install batch process.
											mainFormClose();
										}
										lock(this)
										{
											selfUpdateWarningActivated=false;
										}
										downloadingSelfUpdate=false;
									}
								}
								else if (NewestVersion.IsPackageDownloadPaused(UpdatePackageName)==true)
								{
									NewestVersion.ResumeDownload(UpdatePackageName);
								}
								else
								{
									if (NewestVersion.IsPackageAvailable(UpdatePackageName)==true)
									{
										NewestVersion.DownloadPackage(UpdatePackageName);
										downloadingSelfUpdate=true;
									}
								}
							}
						}


						//Check for game update
						//if we know the game version, but it is old, display a warning
						//If game version is known version, and is not the latest update, display a warning
						if ((warnAboutGameUpdate!=null) && (downloadingSelfUpdate==false) && 
							(repositories.ContainsKey("aa2-patch")==true))
						{
							if (Program.RegistryConfig.GameVersion!=null)
							{
								System.Version CurrentVersion = Program.RegistryConfig.GameVersion;
								// FindNextVersion gives the patch that follows the installed
								// version. A prompt appears only when that patch is newer.
								Version NewVersion = repositories["aa2-patch"].FindNextVersion(CurrentVersion);

								// After the prompt, each pass checks whether the target patch in
								// aa2-patch is now installed. If it is, the game keys are reloaded
								// and the aa2 version with the same number becomes the target, and
								// otherwise the latest aa2 version does.
								if(isWarnedAboutGamePatch==true)
								{
									if ((targetVersion!=null) && (targetVersion.Repository=="aa2-patch") && 
										(targetVersion.IsPackageInstalled("patch")==true))
									{
										//We were ready to install a patch, but it didn't appear in the PGF, and we didn't wait
										//Recompute the keys
										lock(this)
										{
											isWarnedAboutGamePatch=false;
										}
										Program.RegistryConfig.LoadGameKeys();

										//If it is in there now, succeed, otherwise, install the latest
										if (repositories["aa2"].Versions[targetVersion.Number.ToString()]!=null)
										{
											lock(this)
											{
												targetVersion = repositories["aa2"].Versions[targetVersion.Number.ToString()];
											}
										}
										else
										{
											//We were ready to download a patch, but it didn't appear in the PGF - keys may not be regenerated yet
											lock(this)
											{
												targetVersion = FindLatestGameVersion("aa2");
											}
										}
									}
								}
								else if (NewVersion!=null && NewVersion.Number>CurrentVersion)
								{
									//Update game version in targetVersion
									//Download latest version of game
									//Warn the user about a pending game update
									lock(this)
									{
										// targetVersion stays null while the prompt is open, so
										// the queue step below is skipped and the core state reads
										// NONE.
										targetVersion=null;
									}

									//Inform user
									if(warnAboutGameUpdate())
									{
										//Clear out the saved state for the version to update to
										if (NewVersion.Packages.ContainsKey("patch")==true)
										{
											Program.PackageStatusSave.SaveInstalledState(NewVersion.Packages["patch"].ID,false);
										}

										//Start download
										NewVersion.QueueDownloadPackage("patch");
										lock(this)
										{
											targetVersion=NewVersion;
										}
									}
									else
									{
										lock(this)
										{
											targetVersion = FindLatestGameVersion("aa2");
										}
									}
							
									lock(this)
									{
										isWarnedAboutGamePatch=true;
									}
								}
							}
						}
						
						// Holds the lock across all three checks so that other locked writers of
						// targetVersion wait. Each kind of work starts only when none of that kind
						// is running and some is queued. For example, NumDownloads 0 with
						// NumDownloadQueues 2 calls DownloadAnyQueuedPackage.
						lock(this)
						{
							if (targetVersion != null)
							{
								try
								{
									if (targetVersion.NumDownloads == 0 && targetVersion.NumDownloadQueues > 0)
									{
										targetVersion.DownloadAnyQueuedPackage();
									}
									if (targetVersion.NumInstalls == 0 && targetVersion.NumInstallQueues > 0)
									{
										targetVersion.InstallAnyQueuedPackage();
									}
									if (targetVersion.NumUninstalls == 0 && targetVersion.NumUninstallQueues > 0)
									{
										targetVersion.UninstallAnyQueuedPackage();
									}
								}
								catch (DCDSException e)
								{
									displayError(e.Message);
								}
							}
						}

					}
					
					//Sleep for a small amount of time before re-running the loop
					Thread.Sleep(1000);
				}
			}
			catch (ThreadAbortException)
			{ }
			catch (Exception e)
			{
				// Any other exception is shown through displayError, and then the main form is
				// closed, which ends this worker.
				displayError("UpdateWorker Exception: "+e+"\n\nThe application will now close.");
				mainFormClose();
				return;
			}
		}

		/// <summary>
		/// Causes repositories to update in order to see if any new packages are available for download
		/// </summary>
		public void Update()
		{
			// Walks Program.PkgController's repositories rather than this instance's field. Unlike
			// UpdateWorker, it does not catch exceptions from a repository.
			foreach (KeyValuePair<string, Repository> repository_pair in Program.PkgController.Repositories)
			{
				Repository repository = repository_pair.Value;
				repository.Update();
			}
		}

		/// <summary>
		/// Finds a Version object locally which a user has downloaded and which is the current version of America's Army from a given repository
		/// </summary>
		/// <param name="repositoryKey">The name of the repository to find the downloaded game version from</param>
		/// <returns>Version object if a version was found, null if no versions were found</returns>
		public Version FindDownloadedGameVersion(string repositoryKey)
		{
			// Returns null when the repository is missing, for example before Init has listed
			// repositories or after Free has cleared them.
			if (!repositories.ContainsKey(repositoryKey))
				return null;
			return repositories[repositoryKey].FindDownloadedGameVersion();
		}

		/// <summary>
		/// Finds a Version object locally which a user can download and which is the current version of America's Army from a given repository
		/// </summary>
		/// <param name="repositoryKey">The name of the repository to find the latest version from</param>
		/// <returns>Version object if a version was found, null if no versions were found</returns>
		public Version FindLatestGameVersion(string repositoryKey)
		{
			if (!repositories.ContainsKey(repositoryKey))
				return null;
			return repositories[repositoryKey].FindLatestVersion();
		}

		/// <summary>
		/// Finds a Version object locally which a user can download and which superceded a given version
		/// </summary>
		/// <param name="repositoryKey">The name of the repository to find the version from</param>
		/// <param name="version">The Version object to superceded</param>
		/// <returns>Version object if a version was found, null if no versions were found</returns>
		public Version FindNextGameVersion(string repositoryKey, System.Version version)
		{
			if (!repositories.ContainsKey(repositoryKey))
				return null;
			return repositories[repositoryKey].FindNextVersion(version);
		}

		/// <summary>
		/// Downloads the core package of the current game
		/// </summary>
		public void DownloadGame()
		{
			// Sums DownloadBytesTotal over the required packages of the latest aa2 version and
			// compares it with the free bytes on the download location's drive. If space is short,
			// it throws with the gap in KB rounded to one decimal place. For example, 1,500,000
			// bytes needed with 1,000,000 free gives 500 KB. If the free-space call fails, the
			// download goes ahead anyway.
			ulong TotalBytesToDownload=0;
			double KBChange=0;
			ulong FreeBytesAvailable=0;
			ulong TotalNumberOfBytes=0;
			ulong TotalNumberOfFreeBytes=0;

			Version matchingVersion = FindLatestGameVersion("aa2");
			ArrayList packages=matchingVersion.GetRequiredPackages();
			foreach (Package ReqPackage in packages)
			{
				TotalBytesToDownload=TotalBytesToDownload+ReqPackage.DownloadBytesTotal;
			}
			if ( GetDiskFreeSpaceEx(Program.RegistryConfig.DCDSDownloadLocation, out FreeBytesAvailable, out TotalNumberOfBytes, out TotalNumberOfFreeBytes) == true)
			{
				if (FreeBytesAvailable<TotalBytesToDownload)
				{
					KBChange=Math.Round((TotalBytesToDownload-FreeBytesAvailable)/1000D,1);
					throw (new System.InsufficientMemoryException("InsufficientMemoryException:DownloadLatestVersion: Not enough disk space available to download. Please free "+KBChange+" KB of hard disk space on drive C and try again."));
				}
			}
			else
			{
				//Failed so we can't tell how much memory is available. We will try anyway
			}

			// All required packages are counted above, but only the core package is queued here.
			DownloadPackage(matchingVersion.Packages["core"]);
		}

		/// <summary>
		/// Queues the core package of the current game for installation
		/// </summary>
		public void InstallGame(String installLocation, String desktopPath)
		{
			// Only queues core on the downloaded aa2 version. Nothing in this method starts the
			// install.
			Version matchingVersion = FindDownloadedGameVersion("aa2");
			matchingVersion.QueueInstallPackage("core", installLocation, desktopPath);
		}

		/// <summary>
		/// Launches America's Army
		/// </summary>
		public void LaunchGame()
		{
			// Adds a backslash only when the install dir lacks one, then starts System\ArmyOps.exe
			// with System as the working directory. The Process handle is released right after the
			// start, without waiting for the game.
			Process P = new Process();	

			if(Program.RegistryConfig.GameInstallDir == null) return;
			if(!Program.RegistryConfig.GameInstallDir.Substring(Program.RegistryConfig.GameInstallDir.Length-1, 1).Equals("\\"))
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "\\System";
			else
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "System";

			P.StartInfo.FileName=Path.Combine(P.StartInfo.WorkingDirectory, "ArmyOps.exe");
			P.Start();

			P.Close();
			P.Dispose();
		}

		/// <summary>
		/// Launches PunkBuster
		/// </summary>
		public void LaunchPunkbuster()
		{
			// Follows the same pattern as LaunchGame, but uses the System\pbsetup folder and
			// pbsetup.exe.
			Process P = new Process();	

			if(Program.RegistryConfig.GameInstallDir == null) return;
			if(!Program.RegistryConfig.GameInstallDir.Substring(Program.RegistryConfig.GameInstallDir.Length-1, 1).Equals("\\"))
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "\\System\\pbsetup";
			else
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "System\\pbsetup";

			P.StartInfo.FileName=Path.Combine(P.StartInfo.WorkingDirectory, "pbsetup.exe");
			P.Start();

			P.Close();
			P.Dispose();
		}

		/// <summary>
		/// Launches America's Army Editor
		/// </summary>
		public void LaunchEditor()
		{
			// Follows the same pattern as LaunchGame, but starts AAEditor.exe in System.
			Process P = new Process();	

			if(Program.RegistryConfig.GameInstallDir == null) return;
			if(!Program.RegistryConfig.GameInstallDir.Substring(Program.RegistryConfig.GameInstallDir.Length-1, 1).Equals("\\"))
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "\\System";
			else
				P.StartInfo.WorkingDirectory = Program.RegistryConfig.GameInstallDir + "System";

			P.StartInfo.FileName=Path.Combine(P.StartInfo.WorkingDirectory, "AAEditor.exe");
			P.Start();

			P.Close();
			P.Dispose();
		}


		/// <summary>
		/// Launches AASM
		/// </summary>
		public void LaunchAASM()
		{
			Process P = new Process();	

			// Does nothing when no AASMDir is set. Otherwise it starts the executable in that
			// folder, using the folder as the working directory.
			if(Program.RegistryConfig.AASMDir == null) return;

			P.StartInfo.WorkingDirectory = Program.RegistryConfig.AASMDir;

			P.StartInfo.FileName=Path.Combine(P.StartInfo.WorkingDirectory, "AA Server Manager.exe");
			P.Start();

			P.Close();
			P.Dispose();
		}

		/// <summary>
		/// Uninstalls the installed version of America's Army
		/// </summary>
		/// <returns>UninstallResult value indicating the state of the uninstall procedure</returns>
		public UninstallResult UninstallGame()
		{
			// Refuses while the game process runs, or when the registry's game version is not a
			// key in aa2. Otherwise it queues an uninstall for every package other than core
			// first, and then core last.
			string gameInstallDir;
			string desktopPath;
			Process[] processList;
			
			if(Program.RegistryConfig.GameInstallDir == null) return UninstallResult.UNINSTALL_RESULT_NOTINSTALLED;

			processList = Process.GetProcessesByName("ArmyOps");
			if(processList.Length > 0)
			{
				foreach(Process p in processList)
				{
					p.Close();
				}
				return UninstallResult.UNINSTALL_RESULT_RUNNING;
			}

			if(!Repositories.ContainsKey("aa2")) return UninstallResult.UNINSTALL_RESULT_NOTFOUND;

			// The version key is the string form of the registry GameVersion. For example, version
			// 2.8.1 looks up the aa2 entry keyed "2.8.1".
			if(!Repositories["aa2"].Versions.ContainsKey(Program.RegistryConfig.GameVersion.ToString())) return UninstallResult.UNINSTALL_RESULT_NOTFOUND;
			
			gameInstallDir = Program.RegistryConfig.GameInstallDir;
			desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);

			Version version = Repositories["aa2"].Versions[Program.RegistryConfig.GameVersion.ToString()];
			foreach(KeyValuePair<string, Package> package_pair in version.Packages)
			{
				Package package = package_pair.Value;
				if(package.Name!="core")
					UninstallPackage(package, gameInstallDir, desktopPath);
			}
			UninstallPackage(version.Packages["core"], gameInstallDir, desktopPath);
			
			return UninstallResult.UNINSTALL_RESULT_SUCCESS;
		}

		/// <summary>
		/// Starts downloading a package
		/// </summary>
		/// <param name="package">The Package to download</param>
		public void DownloadPackage(Package package)
		{
			package.QueueDownload();
		}

		/// <summary>
		/// Pauses downloading a package
		/// </summary>
		/// <param name="package">The Package to pause the download of</param>
		/// <param name="forcedPause">Indicates if this action should be treated as a forced pause or not</param>
		public void PauseDownload(Package package, bool forcedPause)
		{
			package.PauseDownload(forcedPause);
		}

		/// <summary>
		/// Resumes downloading a package
		/// </summary>
		/// <param name="package">The Package to resume the download of</param>
		public void ResumeDownload(Package package)
		{
			package.ResumeDownload();
		}

		/// <summary>
		/// Stops downloading a package
		/// </summary>
		/// <param name="package">The Package to stop the download of</param>
		public void StopDownload(Package package)
		{
			package.StopDownload();
		}

		/// <summary>
		/// Installs a package if the installation directory is not null
		/// </summary>
		/// <param name="package">The Package to install</param>
		/// <param name="installLocation">The installation directory to install the package at</param>
		public void InstallPackage(Package package, String installLocation, String desktopPath)
		{
			// Normalises the location to end in a backslash. An aa2 package other than core needs
			// System\ArmyOps.exe to be present already, so add-ons cannot be queued without the
			// base game.
			if(installLocation == null)
				throw(new System.Exception("The package '" + package.Name + "' could not be installed because America's Army could not be found."));
			if(!installLocation.EndsWith("\\"))
				installLocation += "\\";
			if(package.Repository=="aa2" && package.Name!="core" && !File.Exists(installLocation+"System\\ArmyOps.exe"))
				throw(new System.Exception("The package '" + package.Name + "' could not be installed because America's Army could not be found."));
			package.QueueInstall(installLocation, desktopPath);
		}

		/// <summary>
		/// Uninstalls a package if the installation directory is not null
		/// </summary>
		/// <param name="package">The Package to uninstall</param>
		/// <param name="installLocation">The installation directory of the package</param>
		public void UninstallPackage(Package package, String installLocation, String desktopPath)
		{
			// Uses the same checks as InstallPackage, so an aa2 add-on cannot be uninstalled once
			// the game exe is gone. UninstallGame therefore queues add-ons before core.
			if(installLocation == null) throw(new System.Exception("The package '" + package.Name + "' could not be uninstalled because America's Army could not be found."));
			if(!installLocation.EndsWith("\\"))
				installLocation += "\\";
			if(package.Repository=="aa2" && package.Name!="core" && !File.Exists(installLocation+"System\\ArmyOps.exe"))
				throw(new System.Exception("The package '" + package.Name + "' could not be uninstalled because America's Army could not be found."));
			package.QueueUninstall(installLocation, desktopPath);
		}

		/// <summary>
		/// Deletes a package
		/// </summary>
		/// <param name="package">The Package to delete</param>
		public void DeletePackage(Package package)
		{
			package.Delete();
		}

		public int UsePeerToPeer(bool flag)
		{
			// Returns 0 without calling the SDK unless the state is CONNECTED. The flag is
			// inverted, so true tells the SDK not to use only download peers.
			if(connectStatus != ServerConnectState.CONNECT_STATE_CONNECTED)
				return 0;
			
			return Program.AA3DCDSSdk.UseOnlyDownloadPeers(!flag);
		}

		public int SetThrottlingValues(int outThreshold, int inThreshold, int hostThreshold, bool useUserConfig)
		{
			// Returns 0 without calling the SDK unless the state is CONNECTED. The thresholds are
			// passed through unchanged.
			if(connectStatus != ServerConnectState.CONNECT_STATE_CONNECTED)
				return 0;
			
			return Program.AA3DCDSSdk.SetThrottlingValues(outThreshold, inThreshold, hostThreshold, useUserConfig);
		}

		/// <summary>
		/// The flag must be set before the close, because closing the main form can end the program
		/// before any later line runs.
		/// </summary>
		public void Restart()
		{
			requiresRestart=true;
			mainFormClose();
		}

		public bool aasmIsPresent()
		{
			string aasmPath = Program.RegistryConfig.AASMDir + "AA Server Manager.exe";
			return File.Exists(aasmPath);
		}
		#endregion
	}
}
