/*
 * Provides static helpers for a Windows Forms client: recursive walks that enable or disable a
 * control tree and recolour its buttons, formatters that turn byte counts, second counts and byte
 * rates into short strings with 1024-based units, a lookup of the host's first IPv4 address, and a
 * check that a file exists under an install directory.
 */
using System;
using System.Net;
using System.IO;
using System.Windows.Forms;

using Microsoft.Win32;

using CynoVio.Properties;

namespace CynoVio.Util
{
	public class Tools
	{
		/// <summary>
		/// Handles the tree depth-first: a child that has its own children goes through a recursive
		/// call before it is disabled itself.
		/// </summary>
		public static void disableContainerControl(Control control)
		{
			control.Enabled = false;
			foreach(Control childControl in control.Controls)
			{
				if (childControl.Controls.Count > 0)
				{
					disableContainerControl(childControl);
				}
				childControl.Enabled = false;
				
				Type childType = childControl.GetType();
				// Only the exact runtime type name is compared, so a Button subclass under another
				// name keeps its colour, and the control passed in is never recoloured.
				if (childType.Name == "Button")
				{
					childControl.BackColor = Constants.DisabledButtonColor;
				}
			}
		}


		public static void enableContainerControl(Control control)
		{
			control.Enabled = true;
			foreach(Control childControl in control.Controls)
			{
				if (childControl.Controls.Count > 0)
				{
					enableContainerControl(childControl);
				}
				childControl.Enabled = true;
				
				Type childType = childControl.GetType();
				if (childType.Name == "Button")
				{
					childControl.BackColor = Constants.EnabledButtonColor;
				}
			}
		}


		/// <summary>
		/// Example: 1536 gives 1.5 KB; anything from 1024^3 up, however large, stays in GB, and the
		/// current culture sets the decimal separator.
		/// </summary>
		public static string formatBytesString(ulong bytes)
		{
			if (bytes < 1024)
				return bytes.ToString() + " bytes";
			else if (bytes < (1024 * 1024))
			{
				double tempBytes = Math.Round((double) bytes / 1024, 2);
				return tempBytes.ToString() + " KB";
			}
			else if (bytes < (1024 * 1024 * 1024))
			{
				double tempBytes = Math.Round((double) bytes / (1024 * 1024), 2);
				return tempBytes.ToString() + " MB";
			}
			else
			{
				double tempBytes = Math.Round((double) bytes / (1024 * 1024 * 1024), 2);
				return tempBytes.ToString() + " GB";
			}
		}


		/// <summary>
		/// Example: 90061 splits into 1 day, 1 hour, 1 minute and 1 second, giving "1d 1h 1m 1s ".
		/// Once a larger unit is nonzero, the smaller ones print even when they are 0. Every result
		/// ends with a space, and negative input skips all splits.
		/// </summary>
		public static string formatTimeString(int timeInSeconds)
		{
			int timeInDays = 0;
			int timeInHours = 0;
			int timeInMinutes = 0;
			int timeInSecondsLeft;
			
			if (timeInSeconds >= 24 * 60 * 60)
			{
				timeInDays = (int)Math.Floor((double)timeInSeconds / (24 * 60 * 60));
				timeInSeconds -= timeInDays * 60 * 60 * 24;
			}

			if (timeInSeconds >= 60 * 60)
			{
				timeInHours = (int)Math.Floor((double)timeInSeconds / (60 * 60));
				timeInSeconds -= timeInHours * 60 * 60;
			}

			if (timeInSeconds >= 60)
			{
				timeInMinutes = (int)Math.Floor((double)timeInSeconds / 60);
				timeInSeconds -= timeInMinutes * 60;
			}

			timeInSecondsLeft = timeInSeconds;
			
			if (timeInDays > 0)
			{
				return timeInDays.ToString() + "d " + timeInHours.ToString() + "h " + timeInMinutes.ToString() + "m " + timeInSecondsLeft.ToString() + "s ";
			}
			else if (timeInHours > 0)
			{
				return timeInHours.ToString() + "h " + timeInMinutes.ToString() + "m " + timeInSecondsLeft.ToString() + "s ";
			}
			else if (timeInMinutes > 0)
			{
				return timeInMinutes.ToString() + "m " + timeInSecondsLeft.ToString() + "s ";
			}
			else
				return timeInSecondsLeft.ToString() + "s ";
		}


		/// <summary>
		/// Same scheme as formatBytesString but capped at MB/s; 2048 gives "2 KB/s", and negative
		/// rates stay in B/s.
		/// </summary>
		public static string formatDownloadRateString(int downloadRate)
		{
			if (downloadRate < 1024)
				return downloadRate.ToString() + " B/s";
			else if (downloadRate < (1024 * 1024))
			{
				double tempRate = Math.Round((double) downloadRate / 1024, 2);
				return tempRate.ToString() + " KB/s";
			}
			else
			{
				double tempRate = Math.Round((double) downloadRate / (1024 * 1024), 2);
				return tempRate.ToString() + " MB/s";
			}
		}


		/// <summary>
		/// Returns the first IPv4 address in the order DNS lists them for this host, or an empty
		/// string if there is none; DNS errors are not caught.
		/// </summary>
		public static string GetMyIpAddress()
		{
			string myip = string.Empty;
			
			// Get the local computer host name...
			string hostname = Dns.GetHostName();
			
			// Get the local computer host addresses...
			IPAddress[] localIPs = Dns.GetHostAddresses(hostname);
			foreach(IPAddress ipaddr in localIPs)
			{
				// Get 1st IPv4 Address...
				if (ipaddr.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					myip = ipaddr.ToString();
					break;
				}
			}
			return myip;
		}


		public static bool IsFileInstalled(string installDir, string filePath, string fileName)
		{

			// A null or empty installDir, a missing file or any exception while building or
			// checking the backslash-joined path all give false.
			try
			{
				if (installDir == null || installDir == "")
					return false;
				if (!File.Exists(installDir + "\\" + filePath + "\\" + fileName))
					return false;
			}
			catch (Exception)
			{
				return false;
			}
			return true;

		}	

	}
}
