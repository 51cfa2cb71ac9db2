/*
 * Pairs a key with optional VID, PID and MI filters for USB device matching.
 */
namespace Fenrivel.Usb
{
	// "USB\VID_0403&PID_6001\&MI_11"
	public struct USBDeviceID
	{
		public string KEY;
		public string VID;
		public string PID;
		public string MI;

		/// <summary>
		/// Empty parts act as wildcards in USBDeviceInfo's matching, and ToString prints them as
		/// "*".
		/// </summary>
		public USBDeviceID( string key, string vid = "", string pid = "", string mi = "")
		{
			KEY = key;
			VID = vid;
			PID = pid;
			MI = mi;
		}

		public override string ToString()
		{
			return "KEY '" + KEY + "', VID " + (string.IsNullOrEmpty(VID) ? "*" : VID) + ", PID " + (string.IsNullOrEmpty(PID) ? "*" : PID) + ", MI " + (string.IsNullOrEmpty(MI) ? "*" : MI);
		}
	};
}
