/*
 * Stores and reads per-package state in the local machine registry under
 * Software\<company>\<product>\PackageStatus\<packageId>, using the application's company and
 * product names. Every load and save first calls GetPackageKey, which finds the PackageStatus key
 * through GetPackageStatusKey and opens the package's numbered subkey for writing. Loads treat a
 * missing package key as "not set", while saves create the key first. Each call opens and closes
 * its own keys, so no handle stays open between calls.
 */
using System;
using Microsoft.Win32;
using CynoVio.Util;

namespace CynoVio.Models {
	public class PackageStatusSave {

		public PackageStatusSave()
		{
		}

        /// <summary>
        /// Opens PackageStatus for writing, and creates it if it is missing but the product key
        /// exists. If the product key is also missing, statusKey stays null.
        /// </summary>
        private void GetPackageStatusKey(ref RegistryKey statusKey)
        {
            statusKey = Registry.LocalMachine.OpenSubKey("Software\\" + System.Windows.Forms.Application.CompanyName + "\\" + System.Windows.Forms.Application.ProductName + "\\PackageStatus", true);
            if (statusKey == null)
            {
                RegistryKey productKey = Registry.LocalMachine.OpenSubKey("Software\\" + System.Windows.Forms.Application.CompanyName + "\\" + System.Windows.Forms.Application.ProductName, true);
                if (productKey != null)
                {
                    statusKey = productKey.CreateSubKey("PackageStatus");
                    productKey.Close();
                }
            }
        }

		/// <summary>
		/// Throws InvalidRegistryException when PackageStatus cannot be obtained. A missing package
		/// subkey is not an error: retval comes back null and the caller decides what to do.
		/// </summary>
		private void GetPackageKey(int packageId, ref RegistryKey retval)
		{
			RegistryKey packagestatuskey = null;
			GetPackageStatusKey(ref packagestatuskey);

			if (packagestatuskey == null) {
				throw new InvalidRegistryException("Missing/Invalid registry entry");
			}

            // The subkey name is the decimal id, so package 42 maps to PackageStatus\42.
            retval = packagestatuskey.OpenSubKey(packageId.ToString(), true);

			packagestatuskey.Close();
		}

		// PAUSED
		public bool LoadPausedState(int packageId) {
			int paused;

			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			if (packagekey == null) {
				paused = 0;
			} else {
				Object temp = packagekey.GetValue("Paused");
				if (temp == null) {
					paused = 0;
				} else {
					// The cast expects the value to be a DWORD, which is how SavePausedState
					// writes it.
					paused = (int)temp;
				}
				packagekey.Close();
			}

			// Only a stored 1 counts as paused. Any other number, such as 2, gives false.
			if (paused == 1) {
				return true;
			} else {
				return false;
			}
		}
		public void SavePausedState(int packageId, bool state) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			// The package key is created on first save. GetPackageStatusKey is called again
			// because GetPackageKey has already closed its PackageStatus handle.
			if (packagekey == null) {
				RegistryKey pstatuskey = null;
				GetPackageStatusKey(ref pstatuskey);
				if (pstatuskey == null) {
					throw new InvalidRegistryException("Missing/Invalid registry entry");
				}
				packagekey = pstatuskey.CreateSubKey(packageId.ToString(), RegistryKeyPermissionCheck.ReadWriteSubTree);
				pstatuskey.Close();
			}

			if (state) {
				packagekey.SetValue("Paused", 1, RegistryValueKind.DWord);
			} else {
				packagekey.SetValue("Paused", 0, RegistryValueKind.DWord);
			}
			
			packagekey.Close();
		}

		// INSTALLED
		public bool LoadInstalledState(int packageId) {
			int installed;

			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);


			if (packagekey == null) {
				installed = 0;
			} else {
				Object temp = packagekey.GetValue("Installed");
				if (temp == null) {
					installed = 0;
				} else {
					// The cast expects a DWORD, which SaveInstalledState writes. Only a value of 1
					// is read as installed.
					installed = (int)temp;
				}
				packagekey.Close();
			}

			if (installed == 1) {
				return true;
			} else {
				return false;
			}
		}
		public void SaveInstalledState(int packageId, bool state) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			if (packagekey == null)
			{
				RegistryKey pstatuskey = null;
				GetPackageStatusKey(ref pstatuskey);
				if (pstatuskey == null)
				{
					throw new InvalidRegistryException("Missing/Invalid registry entry");
				}
				// CreateSubKey opens the key if it already exists.
				packagekey = pstatuskey.CreateSubKey(packageId.ToString(), RegistryKeyPermissionCheck.ReadWriteSubTree);
				pstatuskey.Close();
			}

			if (state) {
				packagekey.SetValue("Installed", 1, RegistryValueKind.DWord);
			} else {
				packagekey.SetValue("Installed", 0, RegistryValueKind.DWord);
			}
			
			packagekey.Close();
		}

		// INSTALLDIR
		public string LoadInstallDir(int packageId) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			string value;

			if (packagekey == null) {
				// An empty string is returned only when the package key is absent.
				value = "";
			} else {
				// If the key exists but has no InstallLocation value, GetValue returns null, so
				// the caller gets null instead of "".
				value = (string)packagekey.GetValue("InstallLocation");
				packagekey.Close();
			}

			return value;
		}

		public void SaveInstallDir(int packageId, string installDir) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			if (packagekey == null) {
				RegistryKey pstatuskey = null;
				GetPackageStatusKey(ref pstatuskey);
				if (pstatuskey == null) {
					throw new InvalidRegistryException("Missing/Invalid registry entry");
				}
				// This call creates the key without a RegistryKeyPermissionCheck argument, unlike
				// the paused and installed saves.
				packagekey = pstatuskey.CreateSubKey(packageId.ToString());
				pstatuskey.Close();
			}

			packagekey.SetValue("InstallLocation", installDir, RegistryValueKind.String);
			packagekey.Close();
		}

		// DESKTOPDIR
		public string LoadDesktopDir(int packageId) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			string value;

			if (packagekey == null) {
				value = "";
			} else {
				// As with the install directory, a package key that lacks DesktopLocation yields
				// null.
				value = (string)packagekey.GetValue("DesktopLocation");
				packagekey.Close();
			}

			return value;
		}

		public void SaveDesktopDir(int packageId, string desktopDir) {
			RegistryKey packagekey = null;
			GetPackageKey(packageId, ref packagekey);

			if (packagekey == null) {
				RegistryKey pstatuskey = null;
				GetPackageStatusKey(ref pstatuskey);
				if (pstatuskey == null) {
					throw new InvalidRegistryException("Missing/Invalid registry entry");
				}
				packagekey = pstatuskey.CreateSubKey(packageId.ToString());
				pstatuskey.Close();
			}

			// The value is written as a plain REG_SZ string, which the string cast in
			// LoadDesktopDir relies on.
			packagekey.SetValue("DesktopLocation", desktopDir, RegistryValueKind.String);
			packagekey.Close();
		}
	}
}
