using System;
using System.Runtime.InteropServices;
using System.Collections;


namespace CynoVio.Models
{
	/// <summary>
	/// Implementation of SDK
	/// </summary>
	[StructLayout(LayoutKind.Sequential, Size=4)]
	public class AA3_DCDS_SDK_DEF
	{
		/// <summary>
		/// Every native call receives this instance by pointer, so the handle kept in data belongs
		/// to one instance. Use the same instance from Init through Free, and do not create a new
		/// one per call.
		/// </summary>
		public IntPtr				data;

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_init (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String master_node_hostname,
			int master_node_port,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String user_name,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String password,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String ip_address,
			int port,
			int will_upload,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String basedir);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_refresh (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_use_only_download_peers (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int flag);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_free (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_log_client_state (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk);

		//hack because of arrays of pointers
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern IntPtr aa3_dcds_get_news (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			ref int size);

		//hack because we cannot reference IntPtr as ref parameter i.e. out returns as LPAnsi
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_error (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int error_code,
			ref IntPtr error_string,
			ref int error_string_length);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_set_build_type (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int build_type);

		//hack because of arrays of pointers
		[DllImport ("libaa3dcds.dll", SetLastError=false,CharSet=CharSet.Ansi, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_repository_list (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			ref int repositories_count,
			ref IntPtr repositories);

		//hack because of arrays of pointers
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_repository_version_list (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String repository,
			ref int repository_versions_count,
			ref IntPtr repository_versions);

		//hack because of arrays of pointers
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_package_list (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String repository,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String repository_version,
			ref int package_count,
			ref IntPtr package_names,
			ref IntPtr package_ids);

		//hack because we cannot reference IntPtr as ref parameter
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_repository (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref IntPtr repository);

		//hack because we cannot reference IntPtr as ref parameter
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_version (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref IntPtr version);

		//hack because we cannot reference IntPtr as ref parameter
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_package_name (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref IntPtr package_name);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_package_status (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref int status);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_download_package (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_pause_download (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_stop_download (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_install_downloaded_package (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String location,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String desktop_location);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_uninstall_downloaded_package (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String location,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String desktop_location);

		//hack because we cannot reference IntPtr as ref parameter
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_script_progress (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref IntPtr current_op,
			ref int percent,
			ref int error);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_pause_script (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_resume_script (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_cancel_script (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_cancel_script_progress (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref int percent,
			ref int error);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_delete_package (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_download_progress (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int package_id,
			ref ulong bytes_total,
			ref ulong bytes_received,
			ref ulong bytes_uploaded,
			ref int time_remaining,
			ref int time_elapsed,
			ref int bps_total_up,
			ref int bps_recent_up,
			ref int bps_total_down,
			ref int bps_recent_down,
			ref int percent_complete);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_get_latest_ping_time (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_reset_throttling_values (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_get_throttling_values (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int data_set_flag,
			ref int out_threshold,
			ref int in_threshold,
			ref int host_threshold,
			ref int use_user_config);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_set_throttling_values (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			int data_set_flag,
			int out_threshold,
			int in_threshold,
			int host_threshold);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		public static extern int aa3_dcds_netlog_key_value (
			[In, MarshalAs(UnmanagedType.LPStruct)]
			AA3_DCDS_SDK_DEF sdk,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String event_name,
			[In, MarshalAs(UnmanagedType.LPStr)]
			String event_value);

		public	AA3_DCDS_SDK_DEF ()
		{
			// Starts as a zero handle until Init runs.
			data = new IntPtr();
		}

		/// <summary>
		/// Initializes the member functions of the SDK
		/// </summary>
		/// <param name="masterNodeHostname">Hostname of DCDS server</param>
		/// <param name="masterNodePort">Port number of DCDS server</param>
		/// <param name="userName">NetID for usage accounting purposes</param>
		/// <param name="password">Authentication help; for internal use only</param>
		/// <param name="ipAddress">Pulled from optout.cfg</param>
		/// <param name="port">P2P listen port</param>
		/// <param name="willUpload">Sends UDP packets with package_id to master node indicating loss of peer availability if will_upload is FALSE</param>
		/// <param name="basedir">Directory location where packages are to be stored and ALLOWSEEDS flag to be read</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int Init (
			String masterNodeHostname,
			int masterNodePort,
			String userName,
			String password,
			String ipAddress,
			int port,
			bool willUpload,
			String basedir)
		{
			int			rc = 0;
			int			will_upload_int = 0;
			
			//External bool to internal int mapping
			if (willUpload==true)
			{
				will_upload_int = 1;
			}
			else
			{
				will_upload_int = 0;
			}
			
			// The native return code is passed through unchanged. Zero or positive means success;
			// negative values match ErrorCode.
			rc = aa3_dcds_init (this, masterNodeHostname, masterNodePort, userName, password, ipAddress, port, will_upload_int, basedir);
			
			return rc;
		}
		
		/// <summary>
		/// Reloads CA and local cache files
		/// </summary>
		/// <returns>Indicates whether the function succeeded</returns>
		public int Refresh ()
		{
			int			rc = 0;
			
			rc = aa3_dcds_refresh (this);
			
			return rc;
		}

		/// <summary>
		/// This function is added for PMA.  It provides the capability for consumers of the DCDS SDK to restrict their download requests to only those peers which have completely downloaded the package"
		/// </summary>
		/// <param name="flag">Set to true to restrict; set to false to disable</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int UseOnlyDownloadPeers (bool flag)
		{
			int			rc = 0;
			
			//External bool to internal int mapping
			if (flag==true)
			{
				rc = aa3_dcds_use_only_download_peers (this, 1);
			}
			else
			{
				rc = aa3_dcds_use_only_download_peers (this, 0);
			}
			
			return rc;
		}

		/// <summary>
		/// Free the resources that were allocated.Shuts down all the threads and frees up all allocated resources before exiting the SDK.
		/// </summary>
		/// <returns>Indicates whether the function succeeded</returns>
		public int Free ()
		{
			int			rc = 0;
			
			// After this call the instance's native resources are released, as the summary says.
			// Other calls on it should not follow.
			rc = aa3_dcds_free (this);
			
			return rc;
		}
		
		/// <summary>
		/// Log client state to NetLog.
		/// </summary>
		/// <returns>Indicates whether the function succeeded</returns>
		public int LogClientState ()
		{
			int			rc = 0;
			
			rc = aa3_dcds_log_client_state (this);
			
			return rc;
		}
		
		/// <summary>
		/// Fetches the news text.
		/// </summary>
		/// <param name="size">Size reported for the news</param>
		/// <returns>The news string</returns>
		public string GetNews (ref int size)
		{
			string			news_string;
			IntPtr			news_pointer;
			
			news_pointer = aa3_dcds_get_news(this,ref size);
			// PtrToStringAnsi reads up to the first null byte, so size does not limit what is
			// copied. A zero pointer gives null rather than an empty string.
			news_string = Marshal.PtrToStringAnsi(news_pointer);
			
			return news_string;
		}

		/// <summary>
		/// Fetches a description of the error if a function fails
		/// </summary>
		/// <param name="errorCode">Code for which the string representation is to be returned</param>
		/// <param name="errorString">A descriptive string of error_code</param>
		/// <param name="errorStringLength">Length of error_string</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetError (
			int errorCode,
			ref string errorString,
			ref int errorStringLength)
		{
			int			rc = 0;
			IntPtr			error_string_ptr;
			error_string_ptr = new IntPtr();
			
			rc = aa3_dcds_get_error (this, errorCode, ref error_string_ptr, ref errorStringLength);
			// The string is copied whatever rc says. A zero pointer becomes null, so callers
			// should check rc before trusting errorString.
			errorString = Marshal.PtrToStringAnsi(error_string_ptr);
			
			return rc;
		}

		/// <summary>
		/// Sets build type of client
		/// </summary>
		/// <param name="buildType">Build type of client</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int SetBuildType (int buildType)
		{
			int			rc = 0;
			
			rc = aa3_dcds_set_build_type (this, buildType);
			
			return rc;
		}

		/// <summary>
		/// Fetches the set of deployment repositories in DCDS; for example "AA_MAIN", "AA_BETA", "AA_TEST", "MOVING_PICTURES_MAIN" etc.
		/// </summary>
		/// <param name="repositoriesCount">Size of the repositories array</param>
		/// <param name="repositories">Array of repository names</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetRepositoryList (ref int repositoriesCount, ref ArrayList repositories)
		{
			IntPtr tmp;
			tmp = new IntPtr();
			int rc = 0;
			int i=0;

			rc = aa3_dcds_get_repository_list (this, ref repositoriesCount, ref tmp);
			
			// The loop trusts repositoriesCount as filled in by the native call, and rc is not
			// checked first. If the count stays 0 nothing is read. Names are appended to the
			// caller's list, so entries from an earlier call are kept.
			for (i=0; i<repositoriesCount; i++)
			{
				// Reads the i-th element of the native pointer array. The offset scales with
				// IntPtr.Size, so this works for both 32-bit and 64-bit processes.
				IntPtr pp = Marshal.ReadIntPtr(tmp,i*IntPtr.Size);
				String name = Marshal.PtrToStringAnsi(pp);
				repositories.Add(name);
			}
			
			return rc;
		}

		/// <summary>
		/// Fetches the versions of a specific repository including those that are no longer being maintained
		/// </summary>
		/// <param name="repository">Repository of which the version subset is to be retrieved</param>
		/// <param name="repositoryVersionsCount">Size of the repositories array</param>
		/// <param name="repositoryVersions">Array of repository version names</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetRepositoryVersionList (
			String repository,
			ref int repositoryVersionsCount,
			ref ArrayList repositoryVersions)
		{
			IntPtr tmp;
			tmp = new IntPtr();
			int rc = 0;
			int i=0;
			
			rc = aa3_dcds_get_repository_version_list (this, repository, ref repositoryVersionsCount, ref tmp);
			
			// The count comes from the native call and is not checked against rc. Results are
			// appended to the caller's list, not swapped in for it.
			for (i=0; i<repositoryVersionsCount; i++)
			{
				//Returns pointer to the pointer of the string
				IntPtr pp = Marshal.ReadIntPtr(tmp,i*IntPtr.Size);
				//Dereferences pointer of string into the string
				String name = Marshal.PtrToStringAnsi(pp);
				//Store the dertefenced string in the array
				string[] pieces = name.Split('/');
				// The stored version is the last '/'-separated segment of the native string. For
				// "x/y" that is "y".
				repositoryVersions.Add(pieces[pieces.Length-1]);
			}

			return rc;
		}

		/// <summary>
		/// Fetches the list of packages available in a repository version
		/// </summary>
		/// <param name="repository">Repository of which the package id and corresponding name list in a version subset is to be retrieved</param>
		/// <param name="repositoryVersion">Repository_version of which the package id and corresponding name list is to be retrieved</param>
		/// <param name="packageCount">Size of package_names and package_ids arrays</param>
		/// <param name="packageNames">Array of package names</param>
		/// <param name="packageIds">Array of package_ids</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetPackageList (
			String repository,
			String repositoryVersion,
			ref int packageCount,
			ref ArrayList packageNames,
			ref ArrayList packageIds)
		{
			IntPtr tmp_names, tmp_ids;
			tmp_names = new IntPtr();
			tmp_ids = new IntPtr();
			int rc = 0;
			int i=0;

			// The native call expects the full path of the version, not the bare name. It gets
			// repository and version joined by '/', so "AA_MAIN" and "1.0" become "AA_MAIN/1.0".
			// That is the reverse of the split below, which keeps only the last segment of each
			// returned name.
			rc = aa3_dcds_get_package_list (this, repository, repository+"/"+repositoryVersion, ref packageCount, ref tmp_names, ref tmp_ids);
			
			// The two native arrays have different strides. Names are read as pointers,
			// IntPtr.Size apart (4 or 8 bytes). Ids are read as 32-bit ints, 4 bytes apart, so
			// entry 3 of the ids sits at byte offset 12. The same index i pairs a name with its id
			// in the output lists.
			for (i=0; i<packageCount; i++)
			{
				//Store the name
				//Returns pointer to the pointer of the string
				IntPtr pp = Marshal.ReadIntPtr(tmp_names,i*IntPtr.Size);
				//Dereferences pointer of string into the string
				String name = Marshal.PtrToStringAnsi(pp);
				//Store the dertefenced string in the array
				string[] pieces = name.Split('/');
				// Only the text after the last '/' is kept, so "a/b/c" gives "c". A name with no
				// '/' is kept whole.
				packageNames.Add(pieces[pieces.Length-1]);

                //Store the package id
                int package_id = Marshal.ReadInt32(tmp_ids, i * 4);
                packageIds.Add(package_id);
			}
			
			return rc;
		}

		//hack because we cannot reference IntPtr as ref parameter
		/// <summary>
		/// Fetches the repository name from a package id
		/// </summary>
		/// <param name="packageId">Repository of which the string corresponding to the package_id is to be retrieved</param>
		/// <param name="repository">The package repository corresponding to package id</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetRepository (
			int packageId,
			ref string repository)
		{
			int			rc = 0;
			IntPtr			repository_ptr;
			repository_ptr = new IntPtr();
			
			rc = aa3_dcds_get_repository (this, packageId, ref repository_ptr);
			// Copied regardless of rc. A zero pointer yields null, not "".
			repository = Marshal.PtrToStringAnsi(repository_ptr);
			
			return rc;
		}

		//hack because we cannot reference IntPtr as ref parameter
		/// <summary>
		/// Fetches the repository version from package id
		/// </summary>
		/// <param name="packageId">Repository of which the string corresponding to the package_id is to be retrieved</param>
		/// <param name="version">The package version corresponding to the package id</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetVersion (
			int packageId,
			ref string version)
		{
			int			rc = 0;
			IntPtr			version_ptr;
			version_ptr = new IntPtr();
			// Starts out empty, so a failing call (negative rc) leaves version as "" rather than
			// the caller's old value.
			version = "";
			
			rc = aa3_dcds_get_version (this, packageId, ref version_ptr);

			string version_constant = Marshal.PtrToStringAnsi(version_ptr);
			
			// Only a non-negative rc counts as success; every ErrorCode value is negative. Only
			// then is the native string split and its last '/' segment kept.
			if (rc >= 0)
			{
				string[] version_pieces = version_constant.Split('/');
				version = version_pieces[version_pieces.Length-1];
			}

			return rc;
		}

		//hack because we cannot reference IntPtr as ref parameter
		/// <summary>
		/// Fetches the package name from package id
		/// </summary>
		/// <param name="packageId">Repository of which the string corresponding to the package_id is to be retrieved</param>
		/// <param name="packageName">The package repository corresponding to package id</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetPackageName (
			int packageId,
			ref string packageName)
		{
			int			rc = 0;
			IntPtr			name_ptr;
			name_ptr = new IntPtr();
			// Starts out empty, so a negative rc leaves packageName as "".
			packageName = "";
			
			rc = aa3_dcds_get_package_name (this, packageId, ref name_ptr);
			
			string name_constant = Marshal.PtrToStringAnsi(name_ptr);

			// Same rule as GetVersion: only rc >= 0 is success, and only the text after the last
			// '/' is kept.
			if (rc >= 0)
			{
				string[] pieces = name_constant.Split('/');
				packageName = pieces[pieces.Length-1];
			}
			
			return rc;
		}

		/// <summary>
		/// Get the status of a package.
		/// </summary>
		/// <param name="packageId">Package to query for the status</param>
		/// <param name="status">Actual package state</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int PackageStatus (int packageId, ref PackageState status)
		{
			int			rc = 0;
			int			status_int = 0;
			
			rc = aa3_dcds_package_status(this, packageId, ref status_int);
			
			// Status codes outside 1 to 7 match no case, so status keeps whatever value the caller
			// passed in. Callers should set status before the call if they need to detect that.
			// The numbers here must stay in step with PackageState.
			switch (status_int){
				case 1: status = PackageState.AA3_DCDS_PACKAGE_STATUS_AVAILABLE; break;
				case 2: status = PackageState.AA3_DCDS_PACKAGE_STATUS_PARTIAL_DOWNLOAD; break;
				case 3: status = PackageState.AA3_DCDS_PACKAGE_STATUS_DOWNLOADED; break;
				case 4: status = PackageState.AA3_DCDS_PACKAGE_STATUS_INITIALIZING; break;
				case 5: status = PackageState.AA3_DCDS_PACKAGE_STATUS_GETTING_AVAILABILITY; break;
				case 6: status = PackageState.AA3_DCDS_PACKAGE_STATUS_CANCELLING; break;
				case 7: status = PackageState.AA3_DCDS_PACKAGE_STATUS_DOWNLOADING; break;
			}
			
			return rc;
		}

		/// <summary>
		/// Download a package
		/// </summary>
		/// <param name="packageId">Package to download</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int DownloadPackage (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_download_package(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Pause download of a package 
		/// </summary>
		/// <param name="packageId">Package to pause</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int PauseDownload (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_pause_download(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Stop download of a package --> Idnetical to cancel script at present, SP5 fix should bring the distinction between cancel and stop
		/// </summary>
		/// <param name="packageId">Package to stop</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int StopDownload (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_stop_download(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Install a downloaded package
		/// </summary>
		/// <param name="packageId">Package to install</param>
		/// <param name="location">The directory to place the package. This can be a path or NULL</param>
		/// <param name="desktop_location">The directory to place the desktop icon. This can be a path or NULL</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int InstallDownloadedPackage (
			int packageId,
			String location,
			String desktop_location)
		{
			int			rc = 0;
			
			// location and desktop_location are marshalled as ANSI strings. A null string reaches
			// the native side as a null pointer, which the doc comment allows for.
			rc = aa3_dcds_install_downloaded_package(this, packageId, location, desktop_location);
			
			return rc;
		}
		
		/// <summary>
		/// Uninstall a previously installed package installed with aa3_dcds_install_downloaded_package
		/// </summary>
		/// <param name="packageId">Package to uninstall</param>
		/// <param name="location">The directory containing the package. This can be a path or NULL</param>
		/// <param name="desktop_location">The directory containing the desktop icon. This can be a path or NULL</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int UninstallDownloadedPackage (
			int packageId,
			String location,
			String desktop_location)
		{
			int			rc = 0;
			
			// Takes the same arguments as the install call, so the locations should be the ones
			// used when the package was installed.
			rc = aa3_dcds_uninstall_downloaded_package(this, packageId, location, desktop_location);
			
			return rc;
		}

		//hack because we cannot reference IntPtr as ref parameter
		/// <summary>
		/// Fetch the string representation of the current script operation
		/// </summary>
		/// <param name="packageId">Package for which script progress is desired</param>
		/// <param name="currentOp">String representation of the current script operation</param>
		/// <param name="percentComplete">Percentage of the installation script which has completed</param>
		/// <param name="error">If an error occured during the running of the install scripts</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetScriptProgress (
			int packageId,
			ref string currentOp,
			ref int percentComplete,
			ref int error)
		{
			int			rc = 0;
			IntPtr			currentOp_ptr;
			currentOp_ptr = new IntPtr();
			
			rc = aa3_dcds_get_script_progress(this, packageId, ref currentOp_ptr, ref percentComplete, ref error);		
			// Copied regardless of rc. A zero pointer yields null for currentOp.
			currentOp = Marshal.PtrToStringAnsi(currentOp_ptr);
			
			return rc;
		}
		
		/// <summary>
		/// Stop a running install script
		/// </summary>
		/// <param name="packageId">Package for which install script should stop running</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int PauseScript (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_pause_script(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Resume the run of an install script after stopping it
		/// </summary>
		/// <param name="packageId">Package for which install script should continue running</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int ResumeScript (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_resume_script(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// End the install script currently running, canceling the install
		/// </summary>
		/// <param name="packageId">Package for which install script should be canceled</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int CancelScript (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_cancel_script(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Request the percentage of the cancel script' execution that has been complete
		/// </summary>
		/// <param name="packageId">Package for which cancel script progress is desired</param>
		/// <param name="percentComplete">Percentage of the cancel script which has completed</param>
		/// <param name="error">If an error occured during the running of the cancel scripts</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetCancelScriptProgress (
			int packageId,
			ref int percentComplete,
			ref int error)
		{
			int			rc = 0;
			
			// Unlike GetScriptProgress, no operation text is returned here, only the percent and
			// the error flag.
			rc = aa3_dcds_get_cancel_script_progress(this, packageId, ref percentComplete, ref error);
			
			return rc;
		}

		/// <summary>
		/// Remove the downloaded package from the local user directory and remove it from the index
		/// </summary>
		/// <param name="packageId">Package to delete</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int DeletePackage (int packageId)
		{
			int			rc = 0;
			
			rc = aa3_dcds_delete_package(this, packageId);
			
			return rc;
		}

		/// <summary>
		/// Request the progress of a given package download
		/// </summary>
		/// <param name="packageId">Package to query for progress</param>
		/// <param name="bytesTotal">Total size of the package to download</param>
		/// <param name="bytesReceived">Number of bytes already downloaded</param>
		/// <param name="bytesUploaded">Bytes uploaded to other peers during download</param>
		/// <param name="timeRemaining">Estimated seconds remaining for download</param>
		/// <param name="timeElapsed">Seconds elapsed since download was started</param>
		/// <param name="bpsTotalUp">Total bytes per second uploaded</param>
		/// <param name="bpsRecentUp">Recent bytes per second uploaded</param>
		/// <param name="bpsTotalDown">Total bytes per second downloaded</param>
		/// <param name="bpsRecentDown">Recent bytes per second downloaded</param>
		/// <param name="percentComplete">Percent of package downloaded</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetDownloadProgress (
			int packageId,
			ref ulong bytesTotal,
			ref ulong bytesReceived,
			ref ulong bytesUploaded,
			ref int timeRemaining,
			ref int timeElapsed,
			ref int bpsTotalUp,
			ref int bpsRecentUp,
			ref int bpsTotalDown,
			ref int bpsRecentDown,
			ref int percentComplete)
		{
			int			rc = 0;
			
			// Byte counts are 64-bit unsigned, so packages over 4 GB report correctly. Times,
			// rates and percent are 32-bit ints. All eleven values are written by the native call
			// and passed straight through.
			rc = aa3_dcds_get_download_progress(
				this,
				packageId,
				ref bytesTotal,
				ref bytesReceived,
				ref bytesUploaded,
				ref timeRemaining,
				ref timeElapsed,
				ref bpsTotalUp,
				ref bpsRecentUp,
				ref bpsTotalDown,
				ref bpsRecentDown,
				ref percentComplete);
			
			return rc;
		}

		/// <summary>
		/// Fetch the time in microseconds since the last ping reply was received from the server
		/// </summary>
		/// <returns>Time in microseconds. -1 implies no reply was ever recieved</returns>
		public int GetLatestPingTime ()
		{
			int			elapsed_microseconds = 0;
			
			// This returns the native value itself, not a status code. Per the doc comment above,
			// -1 means no reply was ever received, so it cannot be read as an ErrorCode.
			elapsed_microseconds = aa3_dcds_get_latest_ping_time(this);
			
			return elapsed_microseconds;
		}

		/// <summary>
		/// Restores global bandwidth throttling to default values.
		/// </summary>
		/// <returns>Indicates whether the function succeeded</returns>
		public int ResetThrottlingValues ()
		{
			int			rc = 0;
			
			rc = aa3_dcds_reset_throttling_values(this);
			
			return rc;
		}

		/// <summary>
		/// 	Retrieves a set of bandwidth throttling threshold values
		/// Parameters:
		///		sdk : The SDK definition object
		///		data_set_flag	: Flag indicating which set to get bandwidth throttling threshold
		///			values from.
		///		out_threshold	: Outgoing bandwidth threshold value
		///					Only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER
		///		in_threshold	: Incoming bandwidth threshold value
		///					Only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER
		///		host_threshold	: host bandwidth thredshold value
		///					Only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER
		///		use_user_config	: set to 1 if values in user set should be used in place of values
		///				    in the master set. This should only be set when data_set_flag
		///				    is set to AA3_DCDS_DATA_SET_MASTER.
		/// </summary>
		/// <param name="dataSetFlag">Flags are defined in aa3_dcds_sdk.h: AA3_DCDS_DATA_SET_MASTER or AA3_DCDS_DATA_SET_CURRENT</param>
		/// <param name="outThreshold">	: Outgoing bandwidth threshold value; only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <param name="inThreshold">:	Incoming bandwidth threshold value; only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <param name="hostThreshold">:	Host bandwidth thredshold value; only Only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <param name="useUserConfig">set to 1 if values in user set should be used in place of values in the master set. This should only be set when data_set_flag is set toAA3_DCDS_DATA_SET_MASTER.</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int GetThrottlingValues (
			AA3_DCDS_SDK_DEF.DataSetFlags dataSetFlag,
			ref int outThreshold,
			ref int inThreshold,
			ref int hostThreshold,
			ref bool useUserConfig)
		{
			int			rc = 0;
			int			useUserConfigInt = 0;
			
			// dataSetFlag is cast straight to int, so the DataSetFlags numbers are what the native
			// side receives.
			rc = aa3_dcds_get_throttling_values(
				this,
				(int)dataSetFlag,
				ref outThreshold,
				ref inThreshold,
				ref hostThreshold,
				ref useUserConfigInt);
			
			//Internal int to external bool mapping
			if (useUserConfigInt==0)
			{
				// Any nonzero native value counts as true, not only 1.
				useUserConfig = false;
			}
			else
			{
				useUserConfig = true;
			}
			
			return rc;
		}

		/// <summary>
		/// Sets values in the user set for bandwidth throttling thresholds
		/// </summary>
		/// <param name="outThreshold">	: Outgoing bandwidth threshold value; only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <param name="inThreshold">:	Incoming bandwidth threshold value; only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <param name="hostThreshold">:	Host bandwidth thredshold value; only Only valid if data_set_flag is set to AA3_DCDS_DATA_SET_MASTER.</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int SetThrottlingValues (
			int outThreshold,
			int inThreshold,
			int hostThreshold,
			bool useUserConfig)
		{
			// The bool is mapped to the native int form: 1 for true, 0 for false.
			int			rc = 0;
			int			useUserConfig_int = 0;
			
			//External bool to internal int mapping
			if (useUserConfig==true)
			{
				useUserConfig_int = 1;
			}
			else
			{
				useUserConfig_int = 0;
			}
			
			// The native data_set_flag comes first: the user set when useUserConfig is true.
			rc = aa3_dcds_set_throttling_values(
				this,
				useUserConfig_int==1 ? (int)DataSetFlags.AA3_DCDS_DATA_SET_USER : (int)DataSetFlags.AA3_DCDS_DATA_SET_MASTER,
				outThreshold,
				inThreshold,
				hostThreshold);
			
			return rc;
		}

		/// <summary>
		/// Export user events to NetLog.
		/// </summary>
		/// <param name="eventName">Event name.</param>
		/// <param name="eventValue">Event key:value pairs. Key and value are separated '|', and pair is separated
		///        by newline.</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int NetlogKeyValue (String eventName, String eventValue)
		{
			int			rc = 0;
			String			netlogEventValue;
			
			// Every event value is wrapped before it is sent: the client version goes in front
			// under the key "Version", and PartnerId is appended last without a key. With version
			// 2.1, eventValue "a|b" and PartnerId 7, the native side gets "Version:2.1|a|b|7".
			netlogEventValue = "Version:"+Program.RegistryConfig.Version+"|"+eventValue+"|"+Program.RegistryConfig.PartnerId;
			
			rc = aa3_dcds_netlog_key_value (this, eventName, netlogEventValue);
			
			return rc;
		}

		/// <summary>
		/// List of error codes
		/// </summary>
		public enum ErrorCode
		{
			/// <summary>
			/// The native calls return these as negative return codes. Any code at zero or above is
			/// success, which is why GetVersion and GetPackageName test rc &gt;= 0.
			/// </summary>
			AA3_DCDS_RC_OK = 0,
			AA3_DCDS_RC_BAD_AVAILABILITY_ENTRY = -1,
			AA3_DCDS_RC_BAD_HASH_FOR_SEGMENT = -2,
			AA3_DCDS_RC_BAD_PACKAGE_ID = -3,
			AA3_DCDS_RC_BAD_READ_LENGTH = -4,
			AA3_DCDS_RC_BAD_SERVER_STATE = -5,
			AA3_DCDS_RC_BADLY_FORMED_RESPONSE = -6,
			AA3_DCDS_RC_CONFIG_LOAD_ERROR = -7,
			AA3_DCDS_RC_CONFIG_READ_ERROR = -8,
			AA3_DCDS_RC_CONNECT_FAILED = -9,
			AA3_DCDS_RC_EMPTY_READ = -10,
			AA3_DCDS_RC_FILE_ACCESS_ERROR = -11,
			AA3_DCDS_RC_FILE_IO_ERROR = -12,
			AA3_DCDS_RC_FILE_READ_ERROR = -13,
			AA3_DCDS_RC_FILE_WRITE_ERROR = -14,
			AA3_DCDS_RC_INCOMING_BANDWIDTH_EXCEEDED = -15,
			AA3_DCDS_RC_MEMORY_FAILURE = -16,
			AA3_DCDS_RC_MISSING_PARAMETER = -17,
			AA3_DCDS_RC_MSG_COMPILE_FAILED = -18,
			AA3_DCDS_RC_NO_HOST_PICKED = -19,
			AA3_DCDS_RC_NO_REQUESTS = -20,
			AA3_DCDS_RC_NO_SEGMENT_PICKED = -21,
			AA3_DCDS_RC_NOT_FOUND = -22,
			AA3_DCDS_RC_OPEN_BASEDIR_FAILURE = -23,
			AA3_DCDS_RC_OUTGOING_BANDWIDTH_EXCEEDED = -24,
			AA3_DCDS_RC_SEGMENT_COUNT_ERROR = -25,
			AA3_DCDS_RC_SEGMENT_MAP_ERROR = -26,
			AA3_DCDS_RC_SEND_FAILED = -27,
			AA3_DCDS_RC_SERVER_RETURNED_ERROR = -28,
			AA3_DCDS_RC_SERVER_START_FAILED = -29,
			AA3_DCDS_RC_SERVER_STOP_FAILED = -30,
			AA3_DCDS_RC_SOCKET_TIMEOUT = -31,
			AA3_DCDS_RC_WRITE_FAILED = -32,
			AA3_DCDS_RC_WRONG_FILE_IN_RESPONSE = -33,
			AA3_DCDS_RC_SDK_NOT_INITIALIZED = -34,
			AA3_DCDS_RC_SCRIPT_ERROR = -35,
			AA3_DCDS_RC_NO_INSTALL_SCRIPT = -36,
			AA3_DCDS_RC_BAD_STATE = -37,
			AA3_DCDS_RC_SERVER_BUSY = -38,
			AA3_DCDS_RC_TIMEOUT = -39,
			AA3_DCDS_RC_NETLOG_FAILED = -40,
		}

		/// <summary>
		/// Package states
		/// </summary>
		public enum PackageState
		{
			/// <summary>
			/// The numbers must match the native status codes mapped in PackageStatus. A new native
			/// state needs both an entry here and a case there.
			/// </summary>
			AA3_DCDS_PACKAGE_STATUS_AVAILABLE = 1,
			AA3_DCDS_PACKAGE_STATUS_PARTIAL_DOWNLOAD = 2,
			AA3_DCDS_PACKAGE_STATUS_DOWNLOADED = 3,
			AA3_DCDS_PACKAGE_STATUS_INITIALIZING = 4,
			AA3_DCDS_PACKAGE_STATUS_GETTING_AVAILABILITY = 5,
			AA3_DCDS_PACKAGE_STATUS_CANCELLING = 6,
			AA3_DCDS_PACKAGE_STATUS_DOWNLOADING = 7,
		}

		/// <summary>
		/// Data set to request throttling values from
		/// </summary>
		public enum DataSetFlags
		{
			/// <summary>
			/// These values are sent to the native side as plain ints, so their numbers must not
			/// change.
			/// </summary>
			AA3_DCDS_DATA_SET_MASTER = 1,
			AA3_DCDS_DATA_SET_CURRENT = 2,
			AA3_DCDS_DATA_SET_USER = 3,
		}
	}
}
