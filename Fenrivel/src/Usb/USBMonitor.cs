using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Management;

namespace Fenrivel.Usb
{
	/// <summary>
	/// The USBMonitor class is used to monitor for USB device connect and disconnect events
	///  - it can be used to watch for pre-defined Vendor ID/Product ID (VID/PID) values
	///  - it will go on to connect to the device and retrieve additional information about it
	/// </summary>
	public class USBMonitor
	{
		#region CTOR
		/// <summary>
		/// Initialize a new instance of the USBMonitor class
		/// </summary>
		public USBMonitor()
		{
			// http://stackoverflow.com/questions/5094970/managementeventwatcher-keeps-triggering-events-for-every-usb-port-instead-of-jus

			ManagementScope scope = new ManagementScope(@"root\CIMV2");
			// Polls every second for changes to USB controller-device links. Creation, deletion
			// and modification events all arrive as subclasses of this event class.
			WqlEventQuery query = new WqlEventQuery
			{
				EventClassName = "__InstanceOperationEvent",
				Condition = @"TargetInstance ISA 'Win32_USBControllerDevice'",
				WithinInterval = new System.TimeSpan(0, 0, 1)
			};
			// The watcher is built here but receives nothing until Start.
			usbWatcher = new ManagementEventWatcher( scope, query );
			usbWatcher.EventArrived += new EventArrivedEventHandler( USBWMIEventHandler );
		}
		#endregion

		#region MEMBERS
		/// <summary>
		/// Connected event handler
		/// </summary>
		public event USBMonitorEventHandler Connected;

		/// <summary>
		/// Disconnected event handler
		/// </summary>
		public event USBMonitorEventHandler Disconnected;

		/// <summary>
		/// List of USBDeviceID Vendor ID (VID) and Product ID (PID) combinations of device to look for
		/// </summary>
		public Collection<USBDeviceID> DeviceIDs
		{
			get
			{
				return _DeviceIDs;
			}
		}
		/// <summary>
		/// Read at every event, so filters added after Start apply to later events. Entries are
		/// matched in order.
		/// </summary>
		private Collection<USBDeviceID> _DeviceIDs = new Collection<USBDeviceID>();

		/// <summary>
		/// Start the monitor
		/// </summary>
		public void Start( bool includeExisting = true )
		{
			// if include existing, will send first connect message for each device already found in the system
			if( includeExisting )
			{
				// connect those that are already connected
				foreach( USBDeviceInfo c in GetDevices() )
				{
					// Existing devices are reported before the watcher starts, so their Connected
					// events arrive on the caller's thread before any WMI event.
					OnConnect( new USBMonitorEventArgs( c ) );
				}
			}

			// now start the monitor it self
			usbWatcher.Start();
		}


		/// <summary>
		/// Stop the monitor
		/// </summary>
		public void Stop()
		{
			usbWatcher.Stop();
		}
		#endregion

		#region HELPER METHODS
		private List<USBDeviceInfo> GetDevices()
		{
			List<USBDeviceInfo> devices = new List<USBDeviceInfo>();
			string query = "Select * From Win32_USBControllerDevice";
			ManagementObjectCollection collection;
			// Get returns before the searcher is disposed. The collection is enumerated after
			// that.
			using( ManagementObjectSearcher searcher = new ManagementObjectSearcher( query ) )
				collection = searcher.Get();

			foreach( ManagementBaseObject device in collection )
			{
				// Full WMI details are fetched for each device, and devices failing the id filter
				// are dropped.
				USBDeviceInfo info = new USBDeviceInfo( device.Properties[ "Dependent" ].Value as string, true, DeviceIDs );
				if( info.Valid ) devices.Add( info );
			}

			return devices;
		}


		/// <summary>
		/// Called by the system when WMI detects a USB event
		/// </summary>
		private void USBWMIEventHandler( object sender, EventArrivedEventArgs e )
		{
			string eventType = e.NewEvent.ClassPath.ClassName;
			// Dependent holds the device reference string that USBDeviceInfo parses.
			string rawPath = ( e.NewEvent.Properties[ "TargetInstance" ].Value as ManagementBaseObject ).Properties[ "Dependent" ].Value as string;

			// if device inserted:
			// __InstanceCreationEvent           get ALL info
			// __InstanceCreationEvent           get ALL info
			// __InstanceOperationEvent  (x2)    Sometimes
			// __InstanceDeletionEvent
			// __InstanceDeletionEvent

			// if device removed:
			// __InstanceDeletionEvent           get path
			// __InstanceDeletionEvent
			// __InstanceOperationEvent (x2)     Sometimes

			bool connect = eventType == "__InstanceCreationEvent";
			// Modification events are neither, so they raise nothing even when valid.
			bool disconnect = eventType == "__InstanceDeletionEvent";
			// Details are queried only on creation. On deletion the device is gone, so only the
			// parsed id fields are filled.
			USBDeviceInfo info = new USBDeviceInfo( rawPath, connect, DeviceIDs );
			if( info.Valid )
			{
				if( connect ) OnConnect( new USBMonitorEventArgs( info ) );
				else if( disconnect ) OnDisconnect( new USBMonitorEventArgs( info ) );
			}
		}


		/// <summary>
		/// If the Connected event handler is not null, call it
		/// </summary>
		/// <param name="e">argument</param>
		private void OnConnect( USBMonitorEventArgs e )
		{
			// Handlers run on the WMI event thread, except for those raised from Start.
			if( Connected != null )
				Connected( this, e );
		}


		/// <summary>
		/// If the Disconnected event handler is not null, call it
		/// </summary>
		/// <param name="e">argument</param>
		private void OnDisconnect( USBMonitorEventArgs e )
		{
			if( Disconnected != null )
				Disconnected( this, e );
		}
		#endregion

		#region PRIVATE
		/// <summary>
		/// USB / WMI watcher
		/// </summary>
		private ManagementEventWatcher usbWatcher;

		#endregion
	}
}
