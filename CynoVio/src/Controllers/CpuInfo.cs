/*
 * Declares CpuInfo as a HardwareInfo subtype with only a parameterless constructor.
 */
namespace CynoVio.Controllers
{
    public class CpuInfo : HardwareInfo
    {
        public CpuInfo() { }
    }
}
