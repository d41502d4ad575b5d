// Part of the device stand-in: its Bluetooth link. With GSAT_BT_PORT set, it listens on that port
// of 127.0.0.1, where the toolkit's Bluetooth stand-in (stubs/InTheHand.cs) connects, and treats
// what arrives there as console input. Answers go out on the serial console as usual.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

internal static class BluetoothLink
{
    /// <summary>Does nothing when GSAT_BT_PORT is unset; otherwise serves one link at a time.</summary>
    public static void Start(Action<string> onInput)
    {
        string port = Environment.GetEnvironmentVariable("GSAT_BT_PORT");
        if (string.IsNullOrEmpty(port))
            return;
        TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
        listener.Start();
        Thread thread = new Thread(() =>
        {
            while (true)
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (StreamReader reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    char[] buffer = new char[1024];
                    int count;
                    try
                    {
                        while ((count = reader.Read(buffer, 0, buffer.Length)) > 0)
                            onInput(new string(buffer, 0, count));
                    }
                    catch (IOException)
                    {
                    }
                }
            }
        });
        thread.IsBackground = true;
        thread.Start();
    }
}
