using System.Collections;
using System.Configuration.Install;

/// <summary>
/// Example host for the installer custom action: does InstallUtil's part and no more.
/// Usage: InstallHost.exe [/u] installDir sourceDir productName
/// </summary>
public static class InstallHost
{
    public static void Main(string[] args)
    {
        bool uninstall = args.Length > 0 && args[0] == "/u";
        int first = uninstall ? 1 : 0;
        MyInstallerClass installer = new MyInstallerClass();
        installer.Context = new InstallContext();
        installer.Context.Parameters["installDir"] = args[first];
        installer.Context.Parameters["sourceDir"] = args[first + 1];
        installer.Context.Parameters["productName"] = args[first + 2];
        if (uninstall)
            installer.Uninstall(new Hashtable());
        else
            installer.Install(new Hashtable());
    }
}
