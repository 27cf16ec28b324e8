using System;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Models;

namespace CynoVio
{
	/// <summary>
	/// The client's start and the parts that every class reaches through Program.
	/// </summary>
	public static class Program
	{
		public static RegistryConfig RegistryConfig;
		public static PackageStatusSave PackageStatusSave;
		/// <summary>
		/// One SDK instance for the whole run, as AA3_DCDS_SDK_DEF asks.
		/// </summary>
		public static AA3_DCDS_SDK_DEF AA3DCDSSdk = new AA3_DCDS_SDK_DEF();
		public static AA3DCDSRestore AA3DCDSRestore;
		public static NewsController NewsController;
		public static PackageController PkgController;

		/// <summary>
		/// Creates the parts of one run of the client.
		/// </summary>
		public static void CreateParts()
		{
			RegistryConfig = new RegistryConfig();
			PackageStatusSave = new PackageStatusSave();
			AA3DCDSRestore = new AA3DCDSRestore();
			NewsController = new NewsController();
			PkgController = new PackageController();
		}

		[STAThread]
		public static void Main()
		{
			Application.EnableVisualStyles();
			do
			{
				CreateParts();
				Application.Run(new MainForm());
			}
			while (PkgController.RequiresRestart);
		}
	}
}
