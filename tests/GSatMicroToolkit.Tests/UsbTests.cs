/*
 * These tests point USBDevices' private static folder field at a temporary tree shaped like a
 * sysfs USB folder, then check the tracker lookup by vendor and product id and the main form's
 * WM_DEVICECHANGE handling. WithDevices builds the tree, swaps the field, runs the test, and then
 * restores the field and deletes the tree even if the test throws. SendDeviceChange hands the
 * message straight to the form's WndProc.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WELLANO.Shared;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>Finding the tracker on USB, and the window's attach and remove paths.</summary>
    public class UsbTests
    {
        /// <summary>
        /// The private static field is read and set by reflection; the tests run one at a time, so
        /// the swap cannot leak into another test.
        /// </summary>
        static readonly FieldInfo DevicesFolder = typeof(USBDevices).GetField("UsbDevicesFolder", BindingFlags.Static | BindingFlags.NonPublic);

        /// <summary>
        /// Points the scan at a folder laid out like /sys/bus/usb/devices holding the given
        /// devices ("vid:pid:tty path below the device"), runs the action, and points it back.
        /// </summary>
        static void WithDevices(Action<string> action, params string[] devices)
        {
            // A fresh name for each call keeps trees from different runs apart.
            string root = Path.Combine(Path.GetTempPath(), "usbtests-" + Guid.NewGuid().ToString("N"));
            for (int i = 0; i < devices.Length; i++)
            {
                // A spec such as "10C4:8819:tty/ttyACM1" splits into vendor, product and a tty
                // path, which may include a subfolder.
                string[] parts = devices[i].Split(':');
                string device = Path.Combine(root, "1-" + i);
                Directory.CreateDirectory(Path.Combine(device, "1-" + i + ":1.0", parts[2]));
                // The interface folder is created both inside the device folder and at the root,
                // as in the sysfs layout.
                Directory.CreateDirectory(Path.Combine(root, "1-" + i + ":1.0"));
                // The id files end with a newline, as sysfs files do.
                File.WriteAllText(Path.Combine(device, "idVendor"), parts[0] + "\n");
                File.WriteAllText(Path.Combine(device, "idProduct"), parts[1] + "\n");
            }
            // This creates the root even when no devices are given.
            Directory.CreateDirectory(root);
            object saved = DevicesFolder.GetValue(null);
            DevicesFolder.SetValue(null, root);
            try
            {
                action(root);
            }
            finally
            {
                DevicesFolder.SetValue(null, saved);
                Directory.Delete(root, true);
            }
        }

        static void SendDeviceChange(Form form, int eventType)
        {
            // 0x0219 is WM_DEVICECHANGE; wParam carries the event type, and lParam is left empty.
            Ui.Call(form, "WndProc", Message.Create(form.Handle, 0x0219, (IntPtr)eventType, IntPtr.Zero));
        }

        [Fact]
        public void StartFindsTheTrackerAttached()
        {
            WithDevices(root =>
            {
                using (var form = Ui.NewForm())
                {
                    Assert.True(Ui.Get<bool>(form, "GSatMicroUSBConnected"));
                    form.Close();
                }
            }, "10c4:8819:ttyUSB0");
        }

        [Fact]
        public void AnotherDeviceIsNotTheTracker()
        {
            WithDevices(root =>
            {
                // The list starts with a stale entry, and a failed lookup must leave it empty.
                var list = new List<USBDevices.DeviceProperties> { new USBDevices.DeviceProperties { COMPort = "/dev/ttyUSB9" } };
                Assert.False(USBDevices.GetUSBDevice(0x10C4, 0x8819, ref list, true, null));
                Assert.Empty(list);
            }, "10c4:ea60:ttyUSB0");
        }

        [Fact]
        public void TrackerPortsAreListedForEitherSerialDriver()
        {
            WithDevices(root =>
            {
                var list = new List<USBDevices.DeviceProperties>();
                Assert.True(USBDevices.GetUSBDevice(0x10C4, 0x8819, ref list, true));
                // The upper-case "10C4" still matches, the tty/ttyACM1 subfolder is found, and the
                // 0403 device is left out; the ports are sorted because no scan order is assumed.
                Assert.Equal(new[] { "/dev/ttyACM1", "/dev/ttyUSB0" }, list.Select(d => d.COMPort).OrderBy(p => p));
            }, "10c4:8819:ttyUSB0", "10C4:8819:tty/ttyACM1", "0403:6001:ttyUSB2");
        }

        [Fact]
        public void DeviceChangeMessagesRunTheAttachAndRemovePaths()
        {
            using (var form = Ui.NewForm())
            {
                WithDevices(root =>
                {
                    // Device-node changes other than arrival and removal are left alone.
                    SendDeviceChange(form, 0x0007);
                    // 0x0007 is a general device-node change, not an arrival, so it sets nothing.
                    Assert.False(Ui.Get<bool>(form, "GSatMicroUSBConnected"));

                    // 0x8000 is device arrival, which rescans and finds the tracker.
                    SendDeviceChange(form, 0x8000);
                    Assert.True(Ui.Get<bool>(form, "GSatMicroUSBConnected"));

                    // As after ConnectSerial found the configured port on the tracker.
                    form.GetType().GetField("_serialPort", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, new ControlledSerial());
                    form.GetType().GetField("attachedOnUSB", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(form, true);
                    // Deleting the device folder before 0x8004 (removal complete) makes the rescan
                    // find no tracker, so the form must close the port, clear _serialPort and log
                    // the closing.
                    Directory.Delete(Path.Combine(root, "1-0"), true);
                    SendDeviceChange(form, 0x8004);
                    Assert.False(Ui.Get<bool>(form, "GSatMicroUSBConnected"));
                    Assert.Null(Ui.Get<ControlledSerial>(form, "_serialPort"));
                    Assert.Contains("Closing COM port", Ui.Get<RichTextBox>(form, "logRichTextBox").Text);
                }, "10c4:8819:ttyUSB7");
                form.Close();
            }
        }
    }
}
