/*
 * Watches USB for devices with one vendor and product ID, keeps a set of those attached, and polls
 * once a second to open a serial ToolConnection on their ports. The constructor starts the monitor
 * and the polling loop, but polling does nothing until Start is called; Stop pauses it and
 * Shutdown ends it. When a connection's IsOpen turns false, it is removed from Connections, which
 * lets discovery run again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Fenrivel.Logger;
using Fenrivel.Usb;

namespace Lorvarix.MemoryToolLib
{
	public class ToolHub
	{
		ILogger _log;
		bool _stopped;
		bool _shutdown;
		USBMonitor _usbMonitor;
		HashSet<USBDeviceInfo> _connectedDeviceInfo;

		public ObservableCollection<ToolConnection> Connections { get; protected set; }
		private const string SI_LABS_KEY = "SILABS";
		private const string SI_LABS_VID = "10c4";
		private const string SI_LABS_PID = "ea60";

		public ToolHub(ILogger logger)
		{
			// Constructs a new hub

			_log = logger;
			Connections = new ObservableCollection<ToolConnection>();

			_connectedDeviceInfo = new HashSet<USBDeviceInfo>();

			_usbMonitor = new USBMonitor();
			_usbMonitor.Connected += USBMonitor_Connected;
			_usbMonitor.Disconnected += USBMonitor_Disconnected;
			_usbMonitor.DeviceIDs.Add(new USBDeviceID(SI_LABS_KEY, SI_LABS_VID, SI_LABS_PID, string.Empty));

			// Begins paused, so Discover is not called until Start.
			_stopped = true;
			_shutdown = false;

			_usbMonitor.Start(true);
	
			// Not awaited: the loop keeps running in the background until _shutdown is set.
			StartDiscovery(TimeSpan.FromSeconds(1));
		}

		public void Start()
		{
			_stopped = false;
		}

		public void Stop()
		{
			_stopped = true;
		}

		public void Shutdown()
		{
			_usbMonitor.Stop();
			_stopped = true;
			_shutdown = true;
			// Blocks for one discovery period, so a pending delay can elapse and the loop can see
			// _shutdown.
			Task.Delay(TimeSpan.FromSeconds(1)).Wait();
		}

		private void USBMonitor_Disconnected(object sender, USBMonitorEventArgs e)
		{
			// Matches on VID, PID and IID rather than on set equality, and removes only the first
			// match.
			IEnumerable<USBDeviceInfo> devices = _connectedDeviceInfo.Where(d => { return d.VID.Equals(e.Info.VID) && d.PID.Equals(e.Info.PID) && d.IID.Equals(e.Info.IID); });
			if (devices.Any())
			{
				_connectedDeviceInfo.Remove(devices.First());
			}
		}

		private void USBMonitor_Connected(object sender, USBMonitorEventArgs e)
		{
			// Just add it to the list here its a new device. They need to be unique to continue
			if (!_connectedDeviceInfo.Where(d => { return d.VID.Equals(e.Info.VID) && d.PID.Equals(e.Info.PID) && d.IID.Equals(e.Info.IID); }).Any())
			{
				// Skips a device whose VID, PID and IID are already listed, so each device has one
				// entry.
				_connectedDeviceInfo.Add(e.Info);
			}
		}

		async Task StartDiscovery(TimeSpan period) 
		{
			try
			{
				while (!_shutdown)
				{
					if (!_stopped) {
						await Discover();
					}
					await Task.Delay(period);
				}
			}
			catch (Exception ex)
			{
				_log.LogEx(ex, "Exception in Discovery loop");
			}
		}

		async Task Discover()
		{
			try
			{
				if (Connections.Any()) return; // only allowing one connection to one tool at at time so no need to discover until the current connection is closed

				foreach (USBDeviceInfo devInfo in _connectedDeviceInfo)
				{
					// Devices without a port name are skipped; the key from GetKey stops the same
					// port from being opened twice.
					if (!string.IsNullOrEmpty(devInfo.Port))
					{
						string key = SerialConnection.GetKey(devInfo.Port);
						if (!Connections.Where(c => c.Key == key).Any())
						{
							ToolConnection connection = await SerialConnection.CreateFromPortName(_log, devInfo.Port);
							// A null result leaves the port unconnected, and it is tried again on
							// the next pass.
							if (connection != null)
							{
								connection.PropertyChanged += connection_PropertyChanged;
								Connections.Add(connection);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				_log.LogEx(ex, "ToolHub.Discover()");
			}
		}

		private void connection_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			ToolConnection connection = sender as ToolConnection;
			switch (e.PropertyName)
			{
				case nameof(connection.IsOpen):
					// Unsubscribing and removing the closed connection lifts Discover's early
					// return.
					if (!connection.IsOpen)
					{
						// connection was closed so re-allow discovery by removing it
						connection.PropertyChanged -= connection_PropertyChanged;
						if (Connections.Contains(connection))
						{
							Connections.Remove(connection);
						}
					}
					break;
				default: break;
			}
		}
	}
}
