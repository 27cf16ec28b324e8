/*
 * Creates unique temporary folders, finds the stubs folder by walking up from the test binaries,
 * and marks files executable by running chmod and waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace CynoVio.Tests
{
    /// <summary>Temporary folders and the paths of the repository's stand-ins.</summary>
    public static class Temp
    {
        public static string NewFolder()
        {
            // The GUID in N format keeps each call's folder distinct.
            string path = Path.Combine(Path.GetTempPath(), "cynovio-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(path);
            return path;
        }

        public static string StubsFolder
        {
            get
            {
                string dir = AppDomain.CurrentDomain.BaseDirectory;
                while (!Directory.Exists(Path.Combine(dir, "stubs")))
                    dir = Path.GetDirectoryName(dir.TrimEnd('/'));
                return Path.Combine(dir, "stubs");
            }
        }

        public static void MakeExecutable(string path)
        {
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
        }
    }
}
