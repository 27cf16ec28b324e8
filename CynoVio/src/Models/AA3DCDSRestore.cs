using System;
using System.Runtime.InteropServices;

namespace CynoVio.Models
{
	/// <summary>
	/// Repair and defrag of the download cache map (aa_data.fmap), in the SDK's native library.
	/// Return codes are AA3_DCDS_SDK_DEF.ErrorCode values; -11 means the map can't be opened.
	/// </summary>
	public class AA3DCDSRestore
	{
		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_restore_fmap (
			[In, MarshalAs(UnmanagedType.LPStr)]
			String directory);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_defrag_fmap (
			[In, MarshalAs(UnmanagedType.LPStr)]
			String directory);

		[DllImport ("libaa3dcds.dll", SetLastError=false, CallingConvention=CallingConvention.Cdecl)]
		private static extern int aa3_dcds_free_restore ();

		/// <summary>
		/// Drops the map entries whose downloaded file is missing or damaged
		/// </summary>
		/// <param name="directory">Folder holding aa_data.fmap</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int RestoreFmap (String directory)
		{
			int			rc = 0;

			rc = aa3_dcds_restore_fmap (directory);

			return rc;
		}

		/// <summary>
		/// Rewrites the map in order, without repeated entries
		/// </summary>
		/// <param name="directory">Folder holding aa_data.fmap</param>
		/// <returns>Indicates whether the function succeeded</returns>
		public int DefragFmap (String directory)
		{
			int			rc = 0;

			rc = aa3_dcds_defrag_fmap (directory);

			return rc;
		}

		/// <summary>
		/// Frees what a restore or defrag allocated
		/// </summary>
		/// <returns>Indicates whether the function succeeded</returns>
		public int FreeRestore ()
		{
			int			rc = 0;

			rc = aa3_dcds_free_restore ();

			return rc;
		}
	}
}
