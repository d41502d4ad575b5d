using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using InTheHand.Net.Sockets;
using WELLANO.GSatMicroToolkit;
using WELLANO.GSatMicroToolkit.Properties;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>
    /// The test plays the device: its Bluetooth side is a loopback listener named by GSAT_BT_PORT,
    /// as the Bluetooth stand-in expects, and its serial console is a pty pair.
    /// </summary>
    public class BluetoothTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system pick a free port, so runs side by side do not collide; the chosen
        /// port is read back in the constructor.
        /// </summary>
        readonly TcpListener _listener = new TcpListener(IPAddress.Loopback, 0);

        public BluetoothTests()
        {
            _listener.Start();
            Environment.SetEnvironmentVariable("GSAT_BT_PORT", ((IPEndPoint)_listener.LocalEndpoint).Port.ToString());
        }

        public void Dispose()
        {
            _listener.Stop();
            // Settings.Default and the environment are shared by every test, so the variable and
            // the BLEConnection flag are reset for the next test.
            Environment.SetEnvironmentVariable("GSAT_BT_PORT", null);
            Settings.Default.BLEConnection = false;
        }

        /// <summary>Opens the Bluetooth dialog from the menu and acts on it once it shows.</summary>
        static void ConnectBluetooth(GSatMicroToolkitMainForm form, Action<BLEConnectDialog> act)
        {
            ModalDialog.Handle(dialog =>
            {
                // Returning false passes over other windows, and over this dialog until it is
                // visible; true ends the wait.
                if (!(dialog is BLEConnectDialog) || !dialog.Visible)
                    return false;
                act((BLEConnectDialog)dialog);
                return true;
            }, () => Ui.Get<ToolStripMenuItem>(form, "bluetoothToolStripMenuItem").PerformClick());
        }

        [Fact]
        public void CommandTypedInTheShellGoesOverBluetoothAndTheTitleNamesTheDevice()
        {
            using (var pty = new Pty())
            using (var form = Ui.NewForm())
            {
                // The serial console is the pty: commands go out over Bluetooth, but the device's
                // answer comes back through this port.
                Settings.Default.Port = pty.PortPath;
                ConnectBluetooth(form, dialog =>
                {
                    Ui.Get<ListBox>(dialog, "deviceListBox").SelectedIndex = 0;
                    Ui.Get<Button>(dialog, "okBtn").PerformClick();
                });
                // The window system activates the window again when the dialog closes.
                Ui.Call(form, "OnActivated", EventArgs.Empty);
                Assert.Equal("GSatMicro - GSatMicro Toolkit", form.Text);

                var combo = Ui.Get<ComboBox>(form, "commandComboBox");
                combo.Text = "settings.listflash()";
                Ui.Call(form, "commandComboBox_KeyPress", combo, new KeyPressEventArgs('\r'));
                // Pending is checked first so that a missing connection fails the test instead of
                // blocking in AcceptTcpClient.
                Assert.True(_listener.Pending());
                using (var link = _listener.AcceptTcpClient())
                {
                    // Bounds the Read below to 5 seconds if the command never arrives.
                    link.ReceiveTimeout = 5000;
                    var buffer = new byte[64];
                    int count = link.GetStream().Read(buffer, 0, buffer.Length);
                    // The command goes out with the '\r' of the Enter key that sent it.
                    Assert.Equal("settings.listflash()\r", Encoding.UTF8.GetString(buffer, 0, count));
                }

                // The answer is sent on the serial side, not the Bluetooth link, and must still
                // reach the shell log.
                pty.Write("flash: 3 files\r\n");
                Assert.True(Ui.WaitUntil(() => form.logRichTextBox.Text.Contains("flash: 3 files")));
                form.Close();
            }
        }

        [Theory]
        [InlineData("cancelBtn")]
        [InlineData("okBtn")]   // OK with no device picked
        public void CancellingTheDialogLeavesTheToolkitAsItWas(string button)
        {
            using (var form = Ui.NewForm())
            {
                string title = form.Text;
                ConnectBluetooth(form, dialog => Ui.Get<Button>(dialog, button).PerformClick());
                // Neither button may leave a half-made connection: no flag, no service, no serial
                // port, and the same title.
                Assert.False(Settings.Default.BLEConnection);
                Assert.Null(Ui.Get<object>(form, "bleService"));
                Assert.Null(Ui.Get<object>(form, "_serialPort"));
                Assert.Equal(title, form.Text);
                form.Close();
            }
        }

        [Fact]
        public void WriteReportsFailureWhenTheDeviceDoesNotAnswer()
        {
            var device = new BluetoothClient().DiscoverDevices()[0];
            // The device is discovered while the listener still runs; stopping it afterwards
            // leaves nothing to answer Write, which must then report false.
            _listener.Stop();
            Assert.False(new BLEService(device, Guid.Empty).Write("settings.listflash()\r"));
        }
    }
}
