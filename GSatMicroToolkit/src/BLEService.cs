using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using InTheHand.Net.Sockets;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// Link to a service of a Bluetooth device. Commands written here reach the device's console;
    /// its answers still come back on the serial console.
    /// </summary>
    class BLEService
    {
        private readonly BluetoothClient _client = new BluetoothClient();
        private readonly Stream _stream;

        /// <summary>
        /// Connects at once. When the device does not answer, the service stays unconnected and
        /// every Write returns false.
        /// </summary>
        public BLEService(BluetoothDeviceInfo device, Guid service)
        {
            try
            {
                _client.Connect(device.DeviceAddress, service);
                _stream = _client.GetStream();
            }
            catch (SocketException)
            {
            }
        }

        /// <summary>
        /// Sends the text as UTF-8 and returns whether it went out.
        /// </summary>
        public bool Write(string content)
        {
            if (_stream == null)
                return false;
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(content);
                _stream.Write(data, 0, data.Length);
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }
}
