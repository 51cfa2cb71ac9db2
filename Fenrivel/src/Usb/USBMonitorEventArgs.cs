using System;
using System.Linq;

namespace Fenrivel.Usb
{
	/// <summary>
	/// Provides argument data for the USBMonitor USB connect / disconnect event
	/// </summary>
	public class USBMonitorEventArgs : EventArgs
	{
		/// <summary>
		/// The USBDeviceInfo object
		/// </summary>
		public USBDeviceInfo Info { get; private set; }

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="path">DeviceID path from which to obtain info</param>
		public USBMonitorEventArgs( string path = "") : this(new USBDeviceInfo(path) )
		{
		}

		/// <summary>
		/// Constructor that accepts a USBDeviceInfo object
		/// </summary>
		/// <param name="info">USBDeviceInfo object</param>
		public USBMonitorEventArgs( USBDeviceInfo info )
		{
			// Info is stored as given. A path-only construction never queries WMI.
			Info = info;
		}
	}
}
