/*
 * Serves a package catalog over HTTP from a temporary folder and builds the client's parts against
 * it. CatalogServer writes catalog.txt lines and package tars through AddPackage, and it answers
 * each request on the thread pool. Client points the client's registry key at that server, creates
 * the parts through Program.CreateParts, records the callbacks a form would handle and starts the
 * controller's workers. The registry key is wiped on construction and on Dispose, so each Client
 * starts from the same settings.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CynoVio.Controllers;
using CynoVio.Models;
using Microsoft.Win32;

namespace CynoVio.Tests
{
    /// <summary>
    /// A static web server on 127.0.0.1 for a catalog folder, with HEAD and ranges.
    /// </summary>
    public sealed class CatalogServer : IDisposable
    {
        public readonly string Folder = Temp.NewFolder();
        public readonly int Port = FreePort();
        private HttpListener listener;

        public static int FreePort()
        {
            // Binding to port 0 lets the OS pick a free port, and the probe is stopped at once so
            // that HttpListener can bind the port later.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        public void Start()
        {
            // A second Start is ignored, which lets a test start the client again after Shutdown
            // while the server keeps running.
            if (listener != null)
                return;
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        private void Serve()
        {
            // GetContext throws once Dispose closes the listener, and that ends this thread. Each
            // request goes to the thread pool, so a slow, throttled transfer does not hold up the
            // next request.
            HttpListener own = listener;
            while (own.IsListening)
            {
                HttpListenerContext context;
                try { context = own.GetContext(); } catch (Exception) { return; }
                ThreadPool.QueueUserWorkItem(delegate { Answer(context); });
            }
        }

        private void Answer(HttpListenerContext context)
        {
            try
            {
                string path = Path.Combine(Folder, Uri.UnescapeDataString(context.Request.Url.AbsolutePath.TrimStart('/')));
                if (!File.Exists(path))
                {
                    context.Response.StatusCode = 404;
                    context.Response.Close();
                    return;
                }
                long length = new FileInfo(path).Length, from = 0;
                string range = context.Request.Headers["Range"];
                // Only the start of a range is read, and the body always runs to the end of the
                // file. For a 40000-byte file and 'bytes=10000-', the answer is 206 with 'bytes
                // 10000-39999/40000' and a length of 30000.
                if (range != null && range.StartsWith("bytes="))
                {
                    from = long.Parse(range.Substring(6).Split('-')[0]);
                    context.Response.StatusCode = 206;
                    context.Response.AddHeader("Content-Range", "bytes " + from + "-" + (length - 1) + "/" + length);
                }
                context.Response.ContentLength64 = length - from;
                // HEAD gets the same status and length, but without a body.
                if (context.Request.HttpMethod != "HEAD")
                    using (FileStream file = File.OpenRead(path))
                    {
                        file.Seek(from, SeekOrigin.Begin);
                        file.CopyTo(context.Response.OutputStream);
                    }
                context.Response.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>Adds a package line to catalog.txt and its tar made of the given files.</summary>
        public void AddPackage(int id, string repository, string version, string name, params string[] filesAndContents)
        {
            File.AppendAllText(Path.Combine(Folder, "catalog.txt"), id + " " + repository + " " + version + " " + name + "\n");
            string content = Temp.NewFolder();
            // filesAndContents alternates a path inside the package with that file's content, so
            // it needs an even length.
            for (int i = 0; i < filesAndContents.Length; i += 2)
            {
                string file = Path.Combine(content, filesAndContents[i]);
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Content starting with 'int main' is compiled as C by gcc reading from stdin,
                // which gives a real executable; any other content is written as text.
                if (filesAndContents[i + 1].StartsWith("int main"))
                    Process.Start(new ProcessStartInfo("sh", "-c \"echo '" + filesAndContents[i + 1] + "' | gcc -x c -o '" + file + "' -\"") { UseShellExecute = false }).WaitForExit();
                else
                    File.WriteAllText(file, filesAndContents[i + 1]);
            }
            string tar = Path.Combine(Folder, repository, version, name + ".tar");
            Directory.CreateDirectory(Path.GetDirectoryName(tar));
            // Using -C with '.' stores the paths relative to the content folder, so the tar holds
            // System/ArmyOps.exe rather than the temporary path.
            Process.Start(new ProcessStartInfo("tar", "-cf \"" + tar + "\" -C \"" + content + "\" .") { UseShellExecute = false }).WaitForExit();
        }

        public void Dispose()
        {
            if (listener != null)
                listener.Close();
        }
    }

    /// <summary>
    /// The client's parts as Program joins them, against a catalog served on 127.0.0.1, with the
    /// callbacks a main form registers recorded here.
    /// </summary>
    public sealed class Client : IDisposable
    {
        /// <summary>The client's key is the one the installer writes.</summary>
        public static readonly string RootKey = inst.Util.Constants.DCRootRegistryKey;
        public readonly CatalogServer Server = new CatalogServer();
        public readonly string InstallDir = Temp.NewFolder();
        public readonly List<string> Errors = new List<string>();
        public bool AnswerSelfUpdate, AnswerGameUpdate, Closed;
        public int SelfUpdateQuestions, GameUpdateQuestions;

        public Client()
        {
            // An empty catalog and a news file exist before any test adds packages.
            File.WriteAllText(Path.Combine(Server.Folder, "catalog.txt"), "");
            File.WriteAllText(Path.Combine(Server.Folder, "news.txt"), "Hello from the master");
            // Passing false lets the delete pass silently when no key is left from an earlier run.
            Registry.LocalMachine.DeleteSubKeyTree(RootKey, false);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RootKey))
            {
                key.SetValue("InstallDir", InstallDir);
                key.SetValue("DCDSMasterHost", "127.0.0.1");
                // The master port and the image port both point at the one server.
                key.SetValue("DCDSMasterPort", Server.Port, RegistryValueKind.DWord);
                key.SetValue("DCDSImagePort", Server.Port, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// The tests look here for netlog.log, .part files and downloaded tars.
        /// </summary>
        public string CacheFolder { get { return Path.Combine(InstallDir, "dcds"); } }

        public void SetOption(string subKey, string name, object value)
        {
            // Takes the lock that the client's threads use for the registry. Ints are stored as
            // DWord, which the client's (int) casts need, and an empty subKey writes into the root
            // key.
            lock (RegistryConfig.SyncRoot)
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(RootKey + (subKey == "" ? "" : "\\" + subKey)))
                    key.SetValue(name, value, value is int ? RegistryValueKind.DWord : RegistryValueKind.String);
        }

        /// <summary>Creates the parts and registers the callbacks; the controller is not started.</summary>
        public PackageController Create()
        {
            Program.CreateParts();
            PackageController controller = Program.PkgController;
            // Messages are recorded instead of shown. Warnings always answer yes, and the two
            // update questions count their calls and return the answers the test set.
            controller.RegisterDisplayErrorCallback(delegate(string message) { lock (Errors) Errors.Add(message); });
            controller.RegisterDisplayWarningCallback(delegate { return true; });
            controller.RegisterSelfUpdateWarningCallback(delegate { SelfUpdateQuestions++; return AnswerSelfUpdate; });
            controller.RegisterGameUpdateWarningCallback(delegate { GameUpdateQuestions++; return AnswerGameUpdate; });
            controller.RegisterCloseCallback(delegate { Closed = true; });
            controller.RegisterCloseWithWarningCallback(delegate { Closed = true; });
            return controller;
        }

        /// <summary>Starts the client as its main form does, and waits until it is connected.</summary>
        public PackageController Start()
        {
            Server.Start();
            PackageController controller = Create();
            controller.StartWorkers();
            try
            {
                // The client counts as ready once it is connected and a target version is loaded.
                // On timeout, the state and the recorded errors go into the exception message.
                WaitFor(() => controller.ConnectStatus == PackageController.ServerConnectState.CONNECT_STATE_CONNECTED && controller.TargetVersion != null);
            }
            catch (TimeoutException)
            {
                throw new TimeoutException("not started: " + controller.ConnectStatus + " " + string.Join(" | ", Errors));
            }
            return controller;
        }

        public Package Package(string name)
        {
            return Program.PkgController.TargetVersion.Packages[name];
        }

        /// <summary>
        /// Polls every 100 ms and throws TimeoutException after the given number of seconds, 30 by
        /// default.
        /// </summary>
        public static void WaitFor(Func<bool> condition, int seconds = 30)
        {
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                    throw new TimeoutException("condition not reached in " + seconds + " s");
                Thread.Sleep(100);
            }
        }

        public void Dispose()
        {
            // Shuts down whatever controller Program holds, then closes the server and removes the
            // key, so the next test starts without it.
            if (Program.PkgController != null)
                Program.PkgController.Shutdown();
            Server.Dispose();
            Registry.LocalMachine.DeleteSubKeyTree(RootKey, false);
        }
    }
}
