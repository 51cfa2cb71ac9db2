namespace Fenrivel.Usb
{
	/// <summary>
	/// Handler for the USBMonitor USB connect / disconnect events
	/// </summary>
	/// <param name="sender">the USBMonitor raising the event</param>
	/// <param name="e">event data</param>
	public delegate void USBMonitorEventHandler( object sender, USBMonitorEventArgs e );
}
