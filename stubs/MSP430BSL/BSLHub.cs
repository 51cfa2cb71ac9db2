// Stand-in for the MSP430BSL library (the MSP430 serial bootstrap loader, a device no registry serves):
// finding a device that waits in its loader. The stand-in's one device is always found.
using System.Threading.Tasks;

namespace MSP430BSL
{
    public static class BSLHub
    {
        public static Task<BSLConnection> DiscoverBSL(bool invokeBsl)
        {
            return BSLConnection.CreateFromPortName(null, "BSL", invokeBsl);
        }
    }
}
