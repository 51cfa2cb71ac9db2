/*
 * Checks that a USBDeviceInfo built from a WMI device path fills in key, VID, PID, interface
 * number and instance ID when the path matches a listed USBDeviceID, is invalid with no instance
 * ID when none matches, and has empty fields for text that is not a path.
 */
using System.Collections.ObjectModel;
using Fenrivel.Usb;
using Xunit;

namespace MemToolApp.Tests
{
    public class UsbDeviceInfoTests
    {
        private const string WmiPath = "\\\\PC\\root\\cimv2:Win32_PnPEntity.DeviceID=\"USB\\\\VID_0403&PID_6001&MI_01\\\\6&20803434&0&0011\"";

        [Fact]
        public void DevicePathParsesIntoItsFields()
        {
            // The first ID does not match the path's VID, so the asserted key shows the second
            // entry was picked.
            var ids = new Collection<USBDeviceID> { new USBDeviceID("other", "1234"), new USBDeviceID("gauge", "0403", "6001") };
            USBDeviceInfo info = new USBDeviceInfo(WmiPath, false, ids);

            Assert.True(info.Valid);
            Assert.Equal("gauge", info.Key);
            Assert.Equal("0403", info.VID);
            Assert.Equal("6001", info.PID);
            Assert.Equal("01", info.MI);
            Assert.Equal("6&20803434&0&0011", info.IID);
        }

        [Fact]
        public void OtherDeviceIsNotValid()
        {
            // The VID matches but the PID differs (6015 versus 6001), so both must match for
            // Valid.
            USBDeviceInfo info = new USBDeviceInfo(WmiPath, false, new Collection<USBDeviceID> { new USBDeviceID("gauge", "0403", "6015") });

            Assert.False(info.Valid);
            Assert.Null(info.IID);
        }

        [Fact]
        public void BadPathGivesEmptyFields()
        {
            USBDeviceInfo info = new USBDeviceInfo("no device here");

            // Unparsed string fields come back empty, while IID stays null.
            Assert.Equal("", info.DeviceID);
            Assert.Equal("", info.VID);
            Assert.Equal("", info.PID);
            Assert.Null(info.IID);
        }
    }
}
