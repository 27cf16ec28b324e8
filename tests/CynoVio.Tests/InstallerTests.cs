/*
 * Runs the installer class in-process against a real HKLM key and temporary source and install
 * folders, and checks what it writes. That covers the install folder in the registry, a
 * distribution id file in a per-product data folder, an upload of a disc id, and the removal of
 * cache and images on uninstall. Dialogs answers the message boxes, and a loopback listener set as
 * the default web proxy catches the one HTTP request. Each test instance uses a new product name,
 * and Dispose deletes the registry key and the data folder.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace CynoVio.Tests
{
    public class InstallerTests : IDisposable
    {
        const string RootKey = @"Software\Example Publisher\Example Game Deploy Client";
        /// <summary>
        /// A GUID in N format keeps every instance's data folder separate.
        /// </summary>
        readonly string productName = "CynoVioTest" + Guid.NewGuid().ToString("N");
        readonly string sourceDir = Temp.NewFolder();
        readonly string installDir = Temp.NewFolder();
        string DataFolder { get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), productName); } }

        public void Dispose()
        {
            // The false argument lets the deletion pass quietly when a test never created the key.
            Registry.LocalMachine.DeleteSubKeyTree(RootKey, false);
            if (Directory.Exists(DataFolder))
                Directory.Delete(DataFolder, true);
        }

        /// <summary>
        /// Every installer gets the same three parameters, with sourceDir passed with a trailing
        /// slash.
        /// </summary>
        MyInstallerClass NewInstaller()
        {
            MyInstallerClass installer = new MyInstallerClass();
            installer.Context = new InstallContext();
            installer.Context.Parameters["installDir"] = installDir;
            installer.Context.Parameters["sourceDir"] = sourceDir + "/";
            installer.Context.Parameters["productName"] = productName;
            return installer;
        }

        /// <summary>
        /// PartnerId is taken only from the Distribution section, with spaces around "=" allowed.
        /// Another section, or no dist.ini at all, gives 1000.
        /// </summary>
        [Theory]
        [InlineData("[Distribution]\nPartnerId = 4711\n", "4711")]
        [InlineData("[Other]\nPartnerId=5\n", "1000")]
        [InlineData(null, "1000")]
        public void InstallWritesInstallDirAndDistributionId(string distIni, string expected)
        {
            // The key must exist before Install; without it the installer shows a message and
            // writes nothing, as a later test checks.
            Registry.LocalMachine.CreateSubKey(RootKey).Close();
            if (distIni != null)
                File.WriteAllText(Path.Combine(sourceDir, "dist.ini"), distIni);

            NewInstaller().Install(new Hashtable());

            Assert.Equal(installDir, Registry.LocalMachine.OpenSubKey(RootKey).GetValue("InstallDir"));
            Assert.Equal(expected, File.ReadAllText(Path.Combine(DataFolder, "distribution")));
        }

        [Theory]
        [InlineData("200 OK", 0)]
        [InlineData("500 Internal Server Error", 1)]
        public void InstallWithPidreadSendsTheDiscIdToTheUploadAddress(string status, int messages)
        {
            Registry.LocalMachine.CreateSubKey(RootKey).Close();
            File.Copy(Path.Combine(Temp.StubsFolder, "pidread.exe"), Path.Combine(sourceDir, "pidread.exe"));
            Temp.MakeExecutable(Path.Combine(sourceDir, "pidread.exe"));
            File.WriteAllText(Path.Combine(sourceDir, "pidread.ini"), "[pidread]\nProject=proj9\n");
            Environment.SetEnvironmentVariable("PIDREAD_ID", "SERIAL123");
            // Port 0 lets the system choose a free port, which the proxy address below then uses.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            string request = null;
            Thread server = new Thread(delegate() {
                using (TcpClient client = listener.AcceptTcpClient())
                {
                    NetworkStream stream = client.GetStream();
                    // A request sent through a proxy carries the absolute URL in its request line.
                    // Unescaping that line exposes the upload address and its fields for the
                    // asserts.
                    request = Uri.UnescapeDataString(new StreamReader(stream).ReadLine());
                    byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 " + status + "\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
                    stream.Write(answer, 0, answer.Length);
                }
            });
            server.Start();
            IWebProxy savedProxy = WebRequest.DefaultWebProxy;
            // The default proxy sends the installer's web request to the listener; the previous
            // proxy is restored in finally.
            WebRequest.DefaultWebProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            try
            {
                // A failed upload is shown, and the install goes on.
                using (Dialogs dialogs = new Dialogs(DialogResult.OK))
                {
                    NewInstaller().Install(new Hashtable());
                    // A 200 status shows nothing, while a 500 status must show exactly one
                    // message.
                    Assert.Equal(messages, dialogs.Texts.Count);
                }
            }
            finally
            {
                WebRequest.DefaultWebProxy = savedProxy;
                // The wait is limited to five seconds, so a request that never arrives cannot hang
                // the test.
                server.Join(5000);
                listener.Stop();
            }

            // The serial taken from PIDREAD_ID becomes the distribution id.
            Assert.Equal("SERIAL123", File.ReadAllText(Path.Combine(DataFolder, "distribution")).Trim());
            Assert.Contains("http://datupload.example/", request);
            Assert.Contains("project_id|proj9|", request);
            Assert.Contains("serial|serial|SERIAL123|", request);
        }

        [Fact]
        public void InstallWithoutTheRegistryKeyShowsAMessageAndWritesNothing()
        {
            File.WriteAllText(Path.Combine(sourceDir, "dist.ini"), "[Distribution]\nPartnerId=4711\n");
            using (Dialogs dialogs = new Dialogs(DialogResult.OK))
            {
                NewInstaller().Install(new Hashtable());
                Assert.Equal(new[] { "Missing/Invalid registry entry" }, dialogs.Texts);
            }
            Assert.Null(Registry.LocalMachine.OpenSubKey(RootKey));
            Assert.False(Directory.Exists(DataFolder));
        }

        /// <summary>
        /// The cases show the order of questions. The first decides the Images folder, and a No
        /// ends the uninstall with both folders kept. The second, about the cache, is asked only
        /// when aa_data.fmap exists and the first answer was Yes.
        /// </summary>
        [Theory]
        [InlineData(true, new[] { DialogResult.Yes, DialogResult.Yes }, 2, false, false)]
        [InlineData(true, new[] { DialogResult.Yes, DialogResult.No }, 2, true, false)]
        [InlineData(false, new[] { DialogResult.Yes }, 1, true, false)]
        [InlineData(true, new[] { DialogResult.No }, 1, true, true)]
        public void UninstallAsksThenRemovesCacheAndImages(bool withMap, DialogResult[] answers, int questions, bool cacheKept, bool imagesKept)
        {
            Registry.LocalMachine.CreateSubKey(RootKey).Close();
            NewInstaller().Install(new Hashtable());
            // The client's first start after the install settles where its cache lies.
            CynoVio.Program.CreateParts();
            // CreateParts reads the cache location from what the install left, so the test builds
            // its dcds folder there.
            string cache = CynoVio.Program.RegistryConfig.DCDSDownloadLocation;
            Directory.CreateDirectory(Path.Combine(cache, "dcds"));
            if (withMap)
                File.WriteAllText(Path.Combine(cache, "dcds", "aa_data.fmap"), "");
            Directory.CreateDirectory(Path.Combine(installDir, "Images"));

            using (Dialogs dialogs = new Dialogs(answers))
            {
                NewInstaller().Uninstall(new Hashtable());
                Assert.Equal(questions, dialogs.Texts.Count);
            }
            Assert.Equal(cacheKept, Directory.Exists(Path.Combine(cache, "dcds")));
            Assert.Equal(imagesKept, Directory.Exists(Path.Combine(installDir, "Images")));
        }
    }
}
