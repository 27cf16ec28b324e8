/*
 * Custom install actions for the setup host. On install, the code records the install directory in
 * the product's HKLM key and sets up a distribution id file in the common application data folder.
 * The id comes from one of three sources: pidread.exe with pidread.ini, which writes the file
 * itself and whose first line is then sent in an HTTP request; the PartnerId in dist.ini; or the
 * fixed default 1000. Paths come from the installer context parameters installDir, sourceDir and
 * productName. On uninstall, the code reads the cache location from the Options\Download subkey
 * and asks the user before deleting cached data.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;

using Microsoft.Win32;
using inst.Util;

using System.Windows.Forms;


/// <summary>
/// RunInstaller(true) lets installer tools find this class and call its Install and Uninstall
/// overrides.
/// </summary>
[System.ComponentModel.RunInstaller(true)]
public class MyInstallerClass : System.Configuration.Install.Installer
{
    /// <summary>
    /// Win32 INI reader: it copies at most nSize - 1 characters of the value into the buffer, so
    /// longer values are cut short.
    /// </summary>
    [DllImport("kernel32.dll")]
    private static extern uint GetPrivateProfileString(string lpAppName, string lpKeyName, string lpDefault, StringBuilder lpReturnedString, uint nSize, string lpFileName);

    public MyInstallerClass()
    {
    }

    public override void Install(IDictionary savedState)
    {
        // The base install runs first, before any registry or file step here.
        base.Install(savedState);

        // The key is opened writable because InstallDir is stored in it. If the key is absent,
        // only a message is shown and none of the later steps run.
        RegistryKey rk = Registry.LocalMachine.OpenSubKey(Constants.DCRootRegistryKey, true);
        if (rk == null) {
            MessageBox.Show("Missing/Invalid registry entry");
            return;
        } else {
            // get common application data directory
            string commonAppData = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData);

            // write installDir as registry value
            rk.SetValue("InstallDir", this.Context.Parameters["installDir"], RegistryValueKind.String);

            // both pidread.exe and pidread.ini are required for pid reading
            if (Directory.Exists(this.Context.Parameters["sourceDir"])) {
                // sourceDir is joined to file names without a separator, so it must end with a
                // backslash, e.g. "D:\setup\" gives "D:\setup\pidread.exe".
                if (File.Exists(this.Context.Parameters["sourceDir"] + "pidread.exe")
                        && File.Exists(this.Context.Parameters["sourceDir"] + "pidread.ini")) {
                    // The product data folder must exist before pidread.exe runs, because the tool
                    // is given that folder as its output location.
                    if (!Directory.Exists(commonAppData + @"\" + this.Context.Parameters["productName"])) {
                        Directory.CreateDirectory(commonAppData + @"\" + this.Context.Parameters["productName"]);
                    }
                    Process p = new Process();
                    p.StartInfo.UseShellExecute = true;
                    // The path is not quoted: shell execute runs a path with spaces as it is.
                    p.StartInfo.FileName = this.Context.Parameters["sourceDir"] + "pidread.exe";
                    // The arguments are the first character of sourceDir and then the quoted data
                    // folder. For example, "D:\setup\" and product "Prod" give D
                    // "C:\ProgramData\Prod".
                    p.StartInfo.Arguments = this.Context.Parameters["sourceDir"].Substring(0, 1) + " \""
                        + commonAppData + @"\" + this.Context.Parameters["productName"] + "\"";
                    p.Start();
                    // The code waits for pidread.exe to exit so that the distribution file is
                    // complete before it is read.
                    p.WaitForExit();
                    // The distribution file is read here as written by pidread.exe. This method
                    // does not create it on this branch.
                    StreamReader SR = File.OpenText(commonAppData + @"\" + this.Context.Parameters["productName"] + @"\distribution");
                    // Peek returns -1 on an empty file, so nothing is sent in that case. An empty
                    // first line is skipped the same way below.
                    if (SR.Peek() >= 0) {
                        string line = SR.ReadLine();
                        if (!line.Equals("")) {
                            StringBuilder buffer = new StringBuilder(32);
                            // The code reads the Project key from the [pidread] section. If the
                            // key is missing, the default is an empty string, so the query then
                            // carries an empty project.
                            GetPrivateProfileString("pidread", "Project", "", buffer, (uint)buffer.Capacity, this.Context.Parameters["sourceDir"] + "pidread.ini");
                            string project = buffer.ToString();
                            // The project and the first line of the distribution file are put
                            // straight into the query string of the upload URL.
                            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create("http://datupload.example/ebridge/main/sdm.servlets.common.EbridgeDatUpload?datcontent=project_id|" + project + "|%3bcomponents|cid|0|%3bserial|serial|" + line + "|1000000000000|%3b%25%25");
                            // Only the request is sent. The response body is not read. A failed upload is shown
                            // to the user but does not fail the install.
                            try {
                                HttpWebResponse res = (HttpWebResponse)req.GetResponse();
                                res.Close();
                            } catch (WebException ex) {
                                MessageBox.Show(ex.ToString());
                            }
                        }
                    }
                    SR.Close();
                } else if (File.Exists(this.Context.Parameters["sourceDir"] + "dist.ini")) {
                    StringBuilder buffer = new StringBuilder(32);
                    // If the PartnerId key or the section is missing, the default "1000" is used,
                    // the same value as in the last branch.
                    GetPrivateProfileString("Distribution", "PartnerId", "1000", buffer, (uint)buffer.Capacity, this.Context.Parameters["sourceDir"] + "dist.ini");
                    string distributionId = buffer.ToString();

                    // write distributionId to the product's data directory
                    try {
                        if (!Directory.Exists(commonAppData + @"\" + this.Context.Parameters["productName"])) {
                            Directory.CreateDirectory(commonAppData + @"\" + this.Context.Parameters["productName"]);
                        }
                        // WriteAllText replaces any existing distribution file with the id alone.
                        File.WriteAllText(commonAppData + @"\" + this.Context.Parameters["productName"] + @"\distribution", distributionId);
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                } else {
                    // write default distributionId to the product's data directory
                    try {
                        if (!Directory.Exists(commonAppData + @"\" + this.Context.Parameters["productName"])) {
                            Directory.CreateDirectory(commonAppData + @"\" + this.Context.Parameters["productName"]);
                        }
                        // When neither pidread.exe with pidread.ini nor dist.ini is in sourceDir,
                        // the code writes the default id.
                        File.WriteAllText(commonAppData + @"\" + this.Context.Parameters["productName"] + @"\distribution", "1000");
                    } catch (Exception ex) {
                        MessageBox.Show(ex.ToString());
                    }
                }
            }
        }
        // rk is never null here, because a null key returns early above.
        rk.Close();
    }

    public override void Uninstall(IDictionary savedState)
    {
        base.Uninstall(savedState);

        // The subkey is opened read-only. If it is absent, uninstall removes no data.
        RegistryKey rk = Registry.LocalMachine.OpenSubKey(Constants.DCRootRegistryKey + @"\Options\Download", false);
        if (rk == null) {
            return;
        } else {
            object downloadCachePathObj = rk.GetValue("DownloadCachePath");
            if (downloadCachePathObj != null) {
                DialogResult dr = MessageBox.Show("Do you wish to remove cached data files?", "Warning", MessageBoxButtons.YesNo);
                if (dr == DialogResult.Yes) {
                    string downloadCachePath = (string)downloadCachePathObj;

                    // The dcds folder is deleted only if aa_data.fmap is inside it and the user
                    // confirms a second time.
                    if (File.Exists(downloadCachePath + @"\dcds\aa_data.fmap")) {
                        DialogResult detailsDialogResult = MessageBox.Show("The directory '" + downloadCachePath + @"\dcds' and all its contents are about to be removed permanently. Continue?", "Warning", MessageBoxButtons.YesNo);
                        if (detailsDialogResult == DialogResult.Yes) {
                            Directory.Delete(downloadCachePath + @"\dcds", true);
                        }
                    }
                    // Images under installDir is deleted after the first Yes alone, whether or not
                    // dcds was found.
                    if (Directory.Exists(this.Context.Parameters["installDir"] + @"\Images")) {
                        Directory.Delete(this.Context.Parameters["installDir"] + @"\Images", true);
                    }
                }
            }
        }
        rk.Close();
    }
    /// <summary>
    /// Empty entry point. The work runs through the Install and Uninstall overrides.
    /// </summary>
    public static void Main()
    {
    }
}
