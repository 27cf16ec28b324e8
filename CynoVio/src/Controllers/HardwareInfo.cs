namespace CynoVio.Controllers
{
    /// <summary>
    /// Base class of the hardware descriptions such as CpuInfo.
    /// </summary>
    public class HardwareInfo
    {
    }
}
