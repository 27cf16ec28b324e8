/*
 * Holds one repository version's packages by name and passes calls on to them. Update adds the
 * packages the SDK newly lists, pairing each name with the ID at the same index, and then
 * refreshes every package. The Is…, Num… and rate members read package state. The Queue…/…Package
 * members forward to one named package, and each …AnyQueuedPackage method starts at most one
 * queued package per call.
 */
using System.Collections;
using System.Collections.Generic;
using CynoVio.Util;

namespace CynoVio.Controllers
{
	/// <summary>
	/// A version of a repository and its packages, keyed by package name.
	/// </summary>
	public class Version
	{
		private readonly System.Version number;
		private readonly string repository;
		private readonly SortedList<string, Package> packages = new SortedList<string, Package>();

		public Version(string repository, string number)
		{
			this.repository = repository;
			// System.Version throws when the text is not a valid version such as "1.2.3".
			this.number = new System.Version(number);
		}

		public System.Version Number { get { return number; } }
		public string Repository { get { return repository; } }
		public SortedList<string, Package> Packages { get { return packages; } }

		/// <summary>
		/// Adds the packages the SDK lists newly and updates every package.
		/// </summary>
		public void Update()
		{
			int count = 0;
			ArrayList names = new ArrayList();
			ArrayList ids = new ArrayList();
			int rc = Program.AA3DCDSSdk.GetPackageList(repository, number.ToString(), ref count, ref names, ref ids);
			if (rc < 0)
				throw new DCDSException("The packages of " + repository + " " + number + " could not be listed (error " + rc + ")");
			// names and ids are parallel lists: the package named at index i has the ID at index
			// i.
			for (int i = 0; i < names.Count; i++)
			{
				// Known packages keep their Package objects, so queue flags and script state
				// survive an update.
				if (!packages.ContainsKey((string)names[i]))
					packages.Add((string)names[i], new Package((int)ids[i], (string)names[i], repository, number.ToString()));
			}
			// A package whose Update throws ends the loop, so the packages after it are not
			// refreshed in that round.
			foreach (Package package in new List<Package>(packages.Values))
				package.Update();
		}

		private bool IsPackageInState(string name, params Package.State[] states)
		{
			if (!packages.ContainsKey(name))
				return false;
			// An unknown name gives false.
			return System.Array.IndexOf(states, packages[name].CurrentState) >= 0;
		}

		public bool IsPackageAvailable(string name) { return IsPackageInState(name, Package.State.PACKAGE_STATE_AVAILABLE); }
		public bool IsPackageDownloading(string name) { return IsPackageInState(name, Package.State.PACKAGE_STATE_DOWNLOADING, Package.State.PACKAGE_STATE_DOWNLOADQUEUED); }
		public bool IsPackageDownloadPaused(string name) { return IsPackageInState(name, Package.State.PACKAGE_STATE_PAUSEDOWNLOAD); }
		/// <summary>
		/// Uses the SDK status directly, so an installed package still counts as downloaded, unlike
		/// the state-based checks, where INSTALLED outranks the SDK status.
		/// </summary>
		public bool IsPackageDownloaded(string name) { return packages.ContainsKey(name) && packages[name].IsDownloaded; }
		public bool IsPackageInstalling(string name) { return IsPackageInState(name, Package.State.PACKAGE_STATE_INSTALLING, Package.State.PACKAGE_STATE_INSTALLQUEUED); }
		public bool IsPackageInstalled(string name) { return IsPackageInState(name, Package.State.PACKAGE_STATE_INSTALLED); }

		/// <summary>
		/// The indexer throws KeyNotFoundException for an unknown name, where the Is… checks return
		/// false.
		/// </summary>
		public void QueueDownloadPackage(string name) { packages[name].QueueDownload(); }
		public void DownloadPackage(string name) { packages[name].Download(); }
		public void ResumeDownload(string name) { packages[name].ResumeDownload(); }
		public void QueueInstallPackage(string name, string location, string desktopPath) { packages[name].QueueInstall(location, desktopPath); }
		public void InstallPackage(string name) { packages[name].Install(); }

		private int Count(System.Predicate<Package> match)
		{
			int n = 0;
			foreach (Package package in packages.Values)
				if (match(package))
					n++;
			return n;
		}

		/// <summary>
		/// Counts the DOWNLOADING state only; queued downloads are counted by NumDownloadQueues.
		/// </summary>
		public int NumDownloads { get { return Count(p => p.CurrentState == Package.State.PACKAGE_STATE_DOWNLOADING); } }
		public int NumDownloadQueues { get { return Count(p => p.IsDownloadQueued); } }
		public int NumInstalls { get { return Count(p => p.IsInstalling); } }
		public int NumInstallQueues { get { return Count(p => p.IsInstallQueued); } }
		public int NumUninstalls { get { return Count(p => p.IsUninstalling); } }
		public int NumUninstallQueues { get { return Count(p => p.IsUninstallQueued); } }

		private Package FindQueued(System.Predicate<Package> match)
		{
			// Returns the first match in the list's sorted name order.
			foreach (Package package in packages.Values)
				if (match(package))
					return package;
			return null;
		}

		/// <summary>
		/// Starts one package per call; the others stay queued for later calls.
		/// </summary>
		public void DownloadAnyQueuedPackage()
		{
			Package package = FindQueued(p => p.IsDownloadQueued);
			if (package != null)
				package.Download();
		}

		public void InstallAnyQueuedPackage()
		{
			Package package = FindQueued(p => p.IsInstallQueued);
			if (package != null)
				package.Install();
		}

		public void UninstallAnyQueuedPackage()
		{
			Package package = FindQueued(p => p.IsUninstallQueued);
			if (package != null)
				package.Uninstall();
		}

		public int GetOverallDownloadRate()
		{
			int rate = 0;
			// Sums the recent rates of every package, idle ones included.
			foreach (Package package in packages.Values)
				rate += package.DownloadRecentBps;
			return rate;
		}

		public int GetOverallUploadRate()
		{
			int rate = 0;
			foreach (Package package in packages.Values)
				rate += package.UploadRecentBps;
			return rate;
		}

		/// <summary>
		/// The packages the game needs to play: its core.
		/// </summary>
		public ArrayList GetRequiredPackages()
		{
			ArrayList required = new ArrayList();
			// The list is empty when the version has no package named "core".
			if (packages.ContainsKey("core"))
				required.Add(packages["core"]);
			return required;
		}
	}
}
