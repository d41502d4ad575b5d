// Stands in for 32feet's InTheHand.Net (Bluetooth device discovery and serial-port links), which no
// registry here serves. There is no Bluetooth radio here: the one device "in range" is the device
// stand-in's Bluetooth link, a TCP listener on 127.0.0.1 at the port that the GSAT_BT_PORT
// environment variable names. With the variable unset no device is found.
using System;
using System.Net.Sockets;

namespace InTheHand.Net
{
    /// <summary>Address of a Bluetooth device; here the loopback port of its link.</summary>
    public class BluetoothAddress
    {
        internal readonly int Port;

        internal BluetoothAddress(int port)
        {
            Port = port;
        }
    }
}

namespace InTheHand.Net.Sockets
{
    /// <summary>A device found by discovery.</summary>
    public class BluetoothDeviceInfo
    {
        internal BluetoothDeviceInfo(string deviceName, BluetoothAddress deviceAddress)
        {
            DeviceName = deviceName;
            DeviceAddress = deviceAddress;
        }

        public string DeviceName { get; private set; }

        public BluetoothAddress DeviceAddress { get; private set; }
    }

    /// <summary>Discovers devices and opens a stream to a service of one of them.</summary>
    public class BluetoothClient : IDisposable
    {
        private readonly TcpClient _tcp = new TcpClient();

        public BluetoothDeviceInfo[] DiscoverDevices()
        {
            string port = Environment.GetEnvironmentVariable("GSAT_BT_PORT");
            if (string.IsNullOrEmpty(port))
                return new BluetoothDeviceInfo[0];
            return new[] { new BluetoothDeviceInfo("GSatMicro", new BluetoothAddress(int.Parse(port))) };
        }

        /// <summary>Throws SocketException when the device does not answer.</summary>
        public void Connect(BluetoothAddress address, Guid service)
        {
            _tcp.Connect("127.0.0.1", address.Port);
        }

        public NetworkStream GetStream()
        {
            return _tcp.GetStream();
        }

        public void Dispose()
        {
            _tcp.Close();
        }
    }
}
