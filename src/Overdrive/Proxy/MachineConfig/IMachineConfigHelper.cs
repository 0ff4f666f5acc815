/*
 * Exposes a single lookup that returns the machine identifier as a string.
 */
namespace Overdrive.Proxy.MachineConfig
{
    public interface IMachineConfigHelper
    {
        string GetMachineID();
    }
}
