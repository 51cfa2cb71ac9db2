// Stand-in for the MCP2221 USB-I2C bridge library (a device no registry serves): MainWindow names the
// namespace MCP2221_i2cBridge in a using and takes nothing from it, so it holds only this placeholder.
namespace MCP2221_i2cBridge
{
    public static class NamespacePlaceholder
    {
    }
}
