using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace WELLANO.Shared
{
	/// <summary>
	/// Finds the serial ports of attached USB devices by vendor and product id, and turns the
	/// window system's device-change messages into attach and remove events.
	/// </summary>
	public class USBDevices
	{
		const int WM_DEVICECHANGE = 0x0219;
		const int DBT_DEVICEARRIVAL = 0x8000;
		const int DBT_DEVICEREMOVECOMPLETE = 0x8004;

		/// <summary>Where the kernel lists the attached USB devices and their interfaces (tests point it elsewhere).</summary>
		static string UsbDevicesFolder = "/sys/bus/usb/devices";

		/// <summary>One serial port of an attached USB device.</summary>
		public class DeviceProperties
		{
			/// <summary>Port name as the serial port opens it, e.g. /dev/ttyUSB0.</summary>
			public string COMPort;
		}

		public class USBDeviceEventArgs : EventArgs
		{
		}

		public delegate void USBDeviceEventHandler(object sender, USBDeviceEventArgs e);

		/// <summary>Raised when a device-change message reports a device arrival.</summary>
		public event USBDeviceEventHandler USBDeviceIsAttached;

		/// <summary>Raised when a device-change message reports a completed device removal.</summary>
		public event USBDeviceEventHandler USBDeviceIsRemoved;

		bool notify;

		/// <summary>
		/// Turns the attach and remove events on or off. Port arrival and removal messages are sent
		/// to every top-level window, so the window itself needs no registration.
		/// </summary>
		/// <param name="register">TRUE to raise the events</param>
		/// <param name="windowHandle">Window whose messages are passed to ProcessWindowsMessage</param>
		public void RegisterForDeviceChange(bool register, IntPtr windowHandle)
		{
			notify = register;
		}

		/// <summary>
		/// Raises USBDeviceIsAttached for a WM_DEVICECHANGE arrival and USBDeviceIsRemoved for a
		/// WM_DEVICECHANGE removal; any other message is left alone.
		/// </summary>
		public void ProcessWindowsMessage(int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
		{
			if (!notify || msg != WM_DEVICECHANGE)
				return;
			if (wParam.ToInt32() == DBT_DEVICEARRIVAL)
			{
				handled = true;
				USBDeviceIsAttached?.Invoke(this, new USBDeviceEventArgs());
			}
			else if (wParam.ToInt32() == DBT_DEVICEREMOVECOMPLETE)
			{
				handled = true;
				USBDeviceIsRemoved?.Invoke(this, new USBDeviceEventArgs());
			}
		}

		/// <summary>
		/// Looks for attached USB devices with the given VID and PID. Never throws: a missing
		/// device, or a system without the USB device folder, gives false.
		/// </summary>
		/// <param name="vid">HEX - USB Device VID</param>
		/// <param name="pid">HEX - USB Device PID</param>
		/// <param name="list">Cleared, then given the serial ports of the devices found when getCOMPort is TRUE</param>
		/// <param name="getCOMPort">TRUE to list the serial ports of the devices found</param>
		/// <param name="deviceData">Not used on this platform</param>
		/// <returns>TRUE if such a device is attached</returns>
		public static bool GetUSBDevice(uint vid, uint pid, ref List<DeviceProperties> list, bool getCOMPort = false, object deviceData = null)
		{
			bool found = false;
			list.Clear();
			try
			{
				foreach (string device in Directory.GetDirectories(UsbDevicesFolder))
				{
					// Interfaces (e.g. 1-1:1.0) are listed too but have no idVendor file.
					string vendorFile = Path.Combine(device, "idVendor");
					if (!File.Exists(vendorFile)
						|| Convert.ToUInt32(File.ReadAllText(vendorFile).Trim(), 16) != vid
						|| Convert.ToUInt32(File.ReadAllText(Path.Combine(device, "idProduct")).Trim(), 16) != pid)
						continue;
					found = true;
					if (!getCOMPort)
						continue;
					foreach (string usbInterface in Directory.GetDirectories(device, Path.GetFileName(device) + ":*"))
					{
						// USB serial drivers put ttyUSBn right below the interface, the ACM driver
						// puts ttyACMn below the interface's tty folder.
						string ttyFolder = Path.Combine(usbInterface, "tty");
						IEnumerable<string> ttys = Directory.GetDirectories(usbInterface, "ttyUSB*");
						if (Directory.Exists(ttyFolder))
							ttys = ttys.Concat(Directory.GetDirectories(ttyFolder, "ttyACM*"));
						foreach (string tty in ttys)
							list.Add(new DeviceProperties { COMPort = "/dev/" + Path.GetFileName(tty) });
					}
				}
			}
			catch (Exception)
			{
				// No USB device folder, or a device unplugged during the scan: what was found so
				// far is the answer.
			}
			return found;
		}
	}
}
