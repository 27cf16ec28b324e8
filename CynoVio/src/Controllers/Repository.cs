using System.Collections;
using System.Collections.Generic;
using CynoVio.Util;

namespace CynoVio.Controllers
{
	/// <summary>
	/// A repository of the master and its versions, keyed by version text.
	/// </summary>
	public class Repository
	{
		private string name;
		private readonly SortedList<string, Version> versions = new SortedList<string, Version>();

		public string Name { get { return name; } }
		public SortedList<string, Version> Versions { get { return versions; } }

		public void Init(string name)
		{
			this.name = name;
			try
			{
				Update();
			}
			catch (DCDSException)
			{
				// The worker's next Update reports it.
			}
		}

		/// <summary>
		/// Adds the versions and packages the SDK has newly and updates every package.
		/// </summary>
		public void Update()
		{
			int count = 0;
			ArrayList names = new ArrayList();
			int rc = Program.AA3DCDSSdk.GetRepositoryVersionList(name, ref count, ref names);
			if (rc < 0)
				throw new DCDSException("The versions of " + name + " could not be listed (error " + rc + ")");
			foreach (string versionName in names)
			{
				if (!versions.ContainsKey(versionName))
					versions.Add(versionName, new Version(name, versionName));
			}
			foreach (Version version in new List<Version>(versions.Values))
				version.Update();
		}

		public void Free()
		{
			versions.Clear();
		}

		/// <summary>
		/// The version with the highest number; null when there is none.
		/// </summary>
		public Version FindLatestVersion()
		{
			Version latest = null;
			foreach (Version version in versions.Values)
				if (latest == null || version.Number > latest.Number)
					latest = version;
			return latest;
		}

		/// <summary>
		/// The version with the lowest number above the given one; null when there is none.
		/// </summary>
		public Version FindNextVersion(System.Version current)
		{
			Version next = null;
			foreach (Version version in versions.Values)
				if (version.Number > current && (next == null || version.Number < next.Number))
					next = version;
			return next;
		}

		/// <summary>
		/// The latest version whose core package is downloaded; null when there is none.
		/// </summary>
		public Version FindDownloadedGameVersion()
		{
			Version downloaded = null;
			foreach (Version version in versions.Values)
				if (version.IsPackageDownloaded("core") && (downloaded == null || version.Number > downloaded.Number))
					downloaded = version;
			return downloaded;
		}

		/// <summary>
		/// How many versions lie above current, up to and including newest.
		/// </summary>
		public int GetVersionIncrementCount(System.Version newest, System.Version current)
		{
			int count = 0;
			foreach (Version version in versions.Values)
				if (version.Number > current && version.Number <= newest)
					count++;
			return count;
		}
	}
}
