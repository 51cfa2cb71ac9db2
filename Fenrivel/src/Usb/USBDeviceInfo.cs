using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Management;

namespace Fenrivel.Usb
{
	/*
	 * USB DevicID is in the format:
	 *   "USB\VID_0403&PID_6001&MI_11\6&20803434&0&0011"
	 *   "USB\VID_1234&PID_5678\1234"
	 *   "USB\\VID_1234&PID_5678\\1234"
	 *   USB\ROOT_HUB21\4&1B4BE8A6&0&0
	 *   
	 *   In the second and third example says VID_1234&PID_5678, but that VID&PID are not registered.
	 *   They are only example VID&PID.
	 *     \                      - separator at the end of first part
	 *     6&20803434             - means that communication is via VCP driver, 6 is unique for each connected device
	 *     &0&                    - usually means that this is the first port on USB hub
	 *     0011                   - port number in this case 11, else usually = 0000 
	 *     &MI_xx                 - means that other driver than VCP
	*/
	/// <summary>
	/// Class to parse a USB DeviceID string into its components,
	/// and optionally connect to the device and collect additional information.
	/// </summary>
	public class USBDeviceInfo
	{
		/// <summary>
		/// True if this device matches the criteria
		/// </summary>
		public bool Valid { get; private set; }

		public string Key { get; private set; }

		/// <summary>
		/// The USB path
		/// </summary>
		public string Path { get; private set; }

		/// <summary>
		/// PNPClass 
		/// </summary>
		public string PNPClass { get; private set; }

		/// <summary>
		/// ClassGuid 
		/// </summary>
		public string ClassGuid { get; private set; }

		/// <summary>
		/// DeviceID
		/// </summary>
		public string DeviceID { get; private set; }
		/// <summary>
		/// Hardware IDs
		/// </summary>
		public string[] HardwareID { get; private set; }
		/// <summary>
		/// Vendor ID, extracted from DeviceID
		/// </summary>
		public string VID { get; private set; }
		/// <summary>
		/// Product ID, extracted from DeviceID
		/// </summary>
		public string PID { get; private set; }
		/// <summary>
		/// Multi-Function ID (which interface), extracted from DeviceID
		/// </summary>
		public string MI { get; private set; }
		/// <summary>
		/// Revision number, extracted from DeviceID
		/// </summary>
		public string REV { get; private set; }
		/// <summary>
		/// Last part of the DeviceID: serial number of assigned port
		/// </summary>
		public string IID { get; private set; }

		/// <summary>
		/// Manufacturer
		/// </summary>
		public string Manufacturer { get; private set; }

		/// <summary>
		/// Name
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Status
		/// </summary>
		public string Status { get; private set; }

		/// <summary>
		/// Port assigned to serial device, extracted from Name of Ports
		/// </summary>
		public string Port { get; private set; }

		/// <summary>
		/// Description - usually the same as Name except in same cases like USB-serial adapters
		/// which include the chip designation
		/// </summary>
		public string Description { get; private set; }


		/// <summary>
		/// Path is a WMI reference such as
		/// "...DeviceID=\"USB\\VID_0403&amp;PID_6001\\6&amp;20803434&amp;0&amp;0011\"". A null or
		/// empty id list accepts every device. With connect false, only the id fields and IID are
		/// filled.
		/// </summary>
		public USBDeviceInfo( string path = "", bool connect = false, Collection<USBDeviceID> ids = null )
		{
			// first set the DeviceID
			//   "DeviceID="USB\\VID_0403&PID_6001\\6&20803434&0&0011""
			DeviceID = getField( path, "=", -1 );
			// remove the double quotes
			DeviceID = DeviceID.Trim( '"' );
			// Fixed widths: VID and PID take 4 characters, MI takes 2. A tag at index 0 or a field
			// that runs past the end gives "".
			VID = getField( DeviceID, @"\VID_", 4 );
			PID = getField( DeviceID, "&PID_", 4 );
			MI = getField( DeviceID, "&MI_", 2 );

			// check if VID/PID is the device we are looking for?
			// always valid if no USB id is given
			Valid = (ids == null || ids.Count == 0);

			// not valid yet?
			if( !Valid )
			{
				// check if our device
				foreach( USBDeviceID d in ids )
				{
					// The first id entry whose non-empty fields all match, compared
					// case-insensitively, supplies Key. Later entries are not checked.
					if( string.IsNullOrEmpty( d.VID ) || VID.ToLower() == d.VID.ToLower() )
					{
						if( string.IsNullOrEmpty( d.PID ) || PID.ToLower() == d.PID.ToLower() )
						{
							if( string.IsNullOrEmpty( d.MI ) || MI.ToLower() == d.MI.ToLower() )
							{
								// the key will be the same as what was passed in
								Key = d.KEY;
								Valid = true;
								break;
							}
						}
					}
				}
			}


			// not interested in the rest of it?
			if( Valid )
			{
				// set last part of DevicedID (usually the same for the same device )
				int start = DeviceID.LastIndexOf( @"\" );
				// For "USB\VID_1234&PID_5678\1234", IID is "1234". A trailing backslash gives an
				// empty IID.
				if( start > 0 && start < DeviceID.Length ) IID = DeviceID.Substring( start + 1 );

				// look at other info?
				if( connect )
				{
					// Quotes are escaped so the DeviceID can sit inside the WQL string literal.
					// LIKE with no wildcard works as an exact match.
					string query = "SELECT * FROM Win32_PnPEntity WHERE DeviceID LIKE '" + DeviceID.Replace( "'", "\\'" ) + "'";
					ManagementObjectSearcher searcher = new ManagementObjectSearcher( @"root\CIMV2", query );
					foreach( ManagementObject queryObj in searcher.Get() )
					{
						try
						{
							// Any missing or null property throws here. The empty catch below
							// leaves this and later fields unset for that object.
							ClassGuid = queryObj[ "ClassGuid" ].ToString().ToUpper();
							Name = queryObj[ "Name" ].ToString();
							Description = queryObj[ "Description" ].ToString();
							Manufacturer = queryObj[ "Manufacturer" ].ToString();
							Status = queryObj[ "Status" ].ToString();
							HardwareID = (string[]) queryObj[ "HardwareID" ];

							// extract REV field from HardwareID array (which usually has 3 strings in it)
							// find a string with the REV in it, probably will only do 1 pass here each time
							REV = "";
							// Stops at the first hardware id that yields a 4-character REV, so a
							// more specific id earlier in the array wins.
							foreach( string hid in HardwareID )
							{
								if( !string.IsNullOrEmpty( hid ) ) REV = getField( hid, "&REV_", 4 );
								if( !string.IsNullOrEmpty( REV ) ) break;
							}

							// try using the property, will throw if not there, but usually there
							try
							{
								// Indexing an absent property throws, so the fallback is the
								// ClassGuid lookup below.
								PNPClass = queryObj[ "PNPClass" ].ToString();
							}
							catch
							{
								PNPClass = "";
							}
							// if PNPClass is empty, set it based on the ClassId
							if( string.IsNullOrEmpty( PNPClass ) )
							{
								// http://lists.mysql.com/win32/36530
								// https://msdn.microsoft.com/en-us/library/windows/hardware/dn613901(v=vs.85).aspx
								// http://msdn.microsoft.com/en-us/library/windows/hardware/ff553426(v=vs.85).aspx
								switch( ClassGuid.ToUpper() )
								{
									// Ports devices
									case "{4D36E978-E325-11CE-BFC1-08002BE10318}": PNPClass = "Ports"; break;
									// CDROM
									case "{4D36E965-E325-11CE-BFC1-08002BE10318}": PNPClass = "CDROM"; break;
									// Disk drive
									case "{4D36E967-E325-11CE-BFC1-08002BE10318}": PNPClass = "DISKDRIVE"; break;
									// Display adapters
									case "{4D36E968-E325-11CE-BFC1-08002BE10318}": PNPClass = "Diaplay"; break;
									// Hard disk controller
									case "{4D36E96A-E325-11CE-BFC1-08002BE10318}": PNPClass = "HDC"; break;
									// HID Devices
									case "{745A17A0-74D3-11D0-B6FE-00A0C90F57DA}": PNPClass = "HIDClass"; break;
									// Imaging devices (cameras/scanners)
									case "{6BDD1FC6-810F-11D0-BEC7-08002BE2092F}": PNPClass = "Image"; break;
									// Keyboards
									case "{4D36E96B-E325-11CE-BFC1-08002BE10318}": PNPClass = "Keyboard"; break;
									// Mouse devices
									case "{4D36E96F-E325-11CE-BFC1-08002BE10318}": PNPClass = "Mouse"; break;
									// Multimedia devices
									case "{4D36E96C-E325-11CE-BFC1-08002BE10318}": PNPClass = "Media"; break;
									// Network adapter
									case "{4D36E972-E325-11CE-BFC1-08002BE10318}": PNPClass = "Net"; break;
									// System devices
									case "{4D36E97D-E325-11CE-BFC1-08002BE10318}": PNPClass = "System"; break;
									// USB Host controller
									case "{36FC9E60-C465-11CF-8056-444553540000}": PNPClass = "USB"; break;

									// Windows 7 and above class GUIDs
									// Biometric
									case "{53D29EF7-377C-4D14-864B-EB3A85769359}": PNPClass = "Biometric"; break;
									// Bluetooth
									case "{E0CBF06C-CD8B-4647-BB8A-263B43F0F974}": PNPClass = "Bluetooth"; break;
									// GPS
									case "{6BDD1FC3-810F-11D0-BEC7-08002BE2092F}": PNPClass = "GPS"; break;
									// Monitor
									case "{4D36E96E-E325-11CE-BFC1-08002BE10318}": PNPClass = "Monitor"; break;
									// Battery
									case "{72631E54-78A4-11D0-BCF7-00AA00B7B32A}": PNPClass = "Battery"; break;
									// Multi-function
									case "{4D36E971-E325-11CE-BFC1-08002BE10318}": PNPClass = "Multifunction"; break;
									// NetClient
									case "{4D36E973-E325-11CE-BFC1-08002BE10318}": PNPClass = "NetClient"; break;
									// other 'false' matches I have come across:
									// Bus Controller (Bluetooth devices)
									// 95C7A0A0-3094-11D7-A202-00508B9D7D5A
									// Tape drives
									// 6D807884-7D21-11CF-801C-08002BE10318
									// SmartCard Readers
									// 50DD5230-BA8A-11D1-BF5D-0000F805F530
									// BIOS flash type devices
									// F2E7DD72-6468-4E36-B6F1-6488F42C1B52
									// Media-Center Extenders
									// D61CA365-5AF4-4486-998B-9DB4734C6CA3
									// Windows Portable Device (MTP/PTP)
									// EEC5AD98-8080-425F-922A-DABF3DE3F69A
									// Sound-Video (media-player type info, registered in \SYSTEM\Registry\Machine\Software\Classes)
									// 4D36E96C-E325-11CE-BFC1-08002BE10318
									default: PNPClass = "Unknown"; break;
								}
							}

							// if this is a port, extract COM port number from Name string
							if( PNPClass == "Ports" )
							{
								// "USB Serial Port (COM3)" gives Port "COM3". The name must end in
								// ')' and be longer than 6 characters.
								int last = Name.Length - 1;
								if( last > 5 && Name[ last ] == ')' )
								{
									int open = Name.LastIndexOf( "(" );
									// Uses the last '(' so earlier parentheses in the name are
									// skipped.
									if( open >= 0 ) Port = Name.Substring( open + 1, last - open - 1 );
								}
							}
						}
						catch { }
					}


				}
			}
		}

		public override string ToString()
		{
			string info = "";

			if( !string.IsNullOrEmpty( Key ) )
				info += Key + ": ";

			info += "VID=" + VID + ", PID=" + PID;
			if( !string.IsNullOrEmpty( MI ) ) info += ", MI=" + MI;
			if( !string.IsNullOrEmpty( REV ) ) info += ", REV=" + REV;

			info += ", IID=" + IID;

			if( !string.IsNullOrEmpty( Port ) ) info += ", Port=" + Port;
			if( !string.IsNullOrEmpty( Name ) ) info += ", \"" + Name + "\"";

			return info;
		}

		/// <summary>
		/// given a tag to look for, will return the field or value that follows the tag
		/// </summary>
		/// <param name="src">source string to parse</param>
		/// <param name="tag">tag to locate</param>
		/// <param name="length"># of chars to return, negative == all</param>
		/// <returns>found field</returns>
		private string getField( string src, string tag, int length )
		{
			string field = "";
			// A match at index 0 is treated as not found, which is why every tag starts with a
			// separator.
			int index = src.IndexOf( tag );
			if( index > 0 )
			{
				try
				{
					// A negative length takes the rest of the string, as the DeviceID value after
					// "=" does.
					if( length < 0 ) field = src.Substring( index + tag.Length );
					else field = src.Substring( index + tag.Length, length );
				}
				catch { }
			}
			return field;
		}
	}
}
