/*
 * Holds the HKLM registry path that the installer reads and writes.
 */
namespace inst.Util {
    public class Constants {
        public static string DCRootRegistryKey = @"Software\Example Publisher\Example Game Deploy Client";
    }
}
