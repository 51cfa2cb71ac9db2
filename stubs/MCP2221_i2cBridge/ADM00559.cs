// Stand-in for the MCP2221 USB-I2C bridge library (board ADM00559, a device no registry serves) that
// programs the smart battery. Nothing goes to USB: the battery's EEPROM is an in-memory image that
// SendDataToI2c writes from address 0 and GetDataFromI2c reads back; there is no LED to light.
using System;
using System.Threading.Tasks;

namespace i2cBridge
{
    public class ADM00559
    {
        private readonly byte[] _eeprom = new byte[256];

        private ADM00559()
        {
        }

        /// <summary>The bridge on USB.</summary>
        public static ADM00559 Instance { get; } = new ADM00559();

        /// <summary>Writes the bytes into the EEPROM from address 0.</summary>
        public Task SendDataToI2c(byte[] data)
        {
            Array.Copy(data, _eeprom, data.Length);
            return Task.CompletedTask;
        }

        /// <summary>Fills the buffer with the EEPROM from address 0.</summary>
        public Task GetDataFromI2c(byte[] buffer)
        {
            Array.Copy(_eeprom, buffer, Math.Min(buffer.Length, _eeprom.Length));
            return Task.CompletedTask;
        }

        public void LEDOn()
        {
        }

        public void LEDOff()
        {
        }
    }
}
