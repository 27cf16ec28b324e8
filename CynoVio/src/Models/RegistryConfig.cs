using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;

namespace CynoVio.Models
{
	/// <summary>
	/// The client's settings under HKLM\Software\&lt;CompanyName&gt;\&lt;ProductName&gt;, the key the
	/// installer writes InstallDir into. The key and its subkeys are created when absent.
	/// </summary>
	public class RegistryConfig
	{
		private static readonly string RootKeyName = "Software\\" + Application.CompanyName + "\\" + Application.ProductName;
		private const string DownloadKeyName = "Options\\Download";
		private const string GameKeyName = "Game";

		/// <summary>
		/// Under Mono, closing a key drops the values of every other open key of the same name,
		/// so the client's threads take this lock for each use of the registry.
		/// </summary>
		public static readonly object SyncRoot = new object();

		private string gameInstallDir;
		private System.Version gameVersion;
		private string aasmDir;

		public RegistryConfig()
		{
			lock (SyncRoot)
			{
				using (RegistryKey download = Registry.LocalMachine.CreateSubKey(RootKeyName + "\\" + DownloadKeyName))
				{
					// The installer's Uninstall finds the cache through this value alone.
					if (download.GetValue("DownloadCachePath") == null)
						download.SetValue("DownloadCachePath", InstallDir, RegistryValueKind.String);
				}
				Registry.LocalMachine.CreateSubKey(RootKeyName + "\\" + GameKeyName).Close();
			}
			LoadGameKeys();
		}

		public static T Locked<T>(Func<T> use)
		{
			lock (SyncRoot)
				return use();
		}

		public static void Locked(Action use)
		{
			lock (SyncRoot)
				use();
		}

		private object Read(string subKey, string name, object defaultValue)
		{
			lock (SyncRoot)
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey == null ? RootKeyName : RootKeyName + "\\" + subKey))
				{
					return key == null ? defaultValue : key.GetValue(name, defaultValue);
				}
		}

		private void Write(string subKey, string name, object value, RegistryValueKind kind)
		{
			lock (SyncRoot)
				using (RegistryKey key = Registry.LocalMachine.CreateSubKey(subKey == null ? RootKeyName : RootKeyName + "\\" + subKey))
				{
					key.SetValue(name, value, kind);
				}
		}

		/// <summary>
		/// Reads the game's keys again; the game's setup writes them.
		/// </summary>
		public void LoadGameKeys()
		{
			gameInstallDir = (string)Read(GameKeyName, "InstallDir", null);
			string version = (string)Read(GameKeyName, "Version", null);
			gameVersion = version == null ? null : new System.Version(version);
			aasmDir = (string)Read(GameKeyName, "AASMDir", null);
		}

		/// <summary>
		/// The client's folder, written by the installer; the client's own folder when absent.
		/// </summary>
		public string InstallDir
		{
			get { return (string)Read(null, "InstallDir", Application.StartupPath); }
		}

		public string DCDSMasterHost
		{
			get { return (string)Read(null, "DCDSMasterHost", "localhost"); }
		}

		public int DCDSMasterPort
		{
			get { return (int)Read(null, "DCDSMasterPort", 8585); }
		}

		public int DCDSImagePort
		{
			get { return (int)Read(null, "DCDSImagePort", 8586); }
		}

		public bool CleanShutdown
		{
			get { return (int)Read(null, "CleanShutdown", 1) != 0; }
			set { Write(null, "CleanShutdown", value ? 1 : 0, RegistryValueKind.DWord); }
		}

		/// <summary>
		/// Options\Download\DownloadCachePath, the value the installer's Uninstall reads.
		/// </summary>
		public string DCDSDownloadLocation
		{
			get { return (string)Read(DownloadKeyName, "DownloadCachePath", null) ?? InstallDir; }
		}

		/// <summary>
		/// Index 0-17 into PackageController's download speeds.
		/// </summary>
		public int MaxDownloadSpeedValue
		{
			get { return (int)Read(DownloadKeyName, "MaxDownloadSpeed", 0); }
		}

		/// <summary>
		/// Index 0-9 into PackageController's upload speeds.
		/// </summary>
		public int MaxUploadSpeedValue
		{
			get { return (int)Read(DownloadKeyName, "MaxUploadSpeed", 0); }
		}

		public bool AllowUploads
		{
			get { return (int)Read(DownloadKeyName, "AllowUploads", 1) != 0; }
		}

		public bool UsePeerToPeer
		{
			get { return (int)Read(DownloadKeyName, "UsePeerToPeer", 1) != 0; }
		}

		public string GameInstallDir
		{
			get { return gameInstallDir; }
		}

		public System.Version GameVersion
		{
			get { return gameVersion; }
		}

		public string AASMDir
		{
			get { return aasmDir; }
		}

		public string Version
		{
			get { return Application.ProductVersion; }
		}

		/// <summary>
		/// The first line of the distribution file that the installer writes; "" when absent.
		/// </summary>
		public string PartnerId
		{
			get
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\" + Application.ProductName + "\\distribution";
				if (!File.Exists(path))
					return "";
				using (StreamReader reader = File.OpenText(path))
				{
					return reader.ReadLine() ?? "";
				}
			}
		}
	}
}
