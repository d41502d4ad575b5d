using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;

namespace GSatMicroToolkit.Tests
{
    /// <summary>
    /// A socat pseudo-terminal pair: the toolkit opens PortPath as its serial port, the test plays
    /// the device on PeerPath with Write and Received. Dispose stops socat. Opening PortPath as a
    /// serial port needs the pty shim, which the test host loads (see the test project).
    /// </summary>
    sealed class Pty : IDisposable
    {
        static int _count;

        readonly Process _socat;
        readonly FileStream _peerIn;
        readonly FileStream _peerOut;
        readonly StringBuilder _received = new StringBuilder();

        public string PortPath { get; private set; }
        public string PeerPath { get; private set; }

        public Pty()
        {
            string name = string.Format("/tmp/gsat-test-{0}-{1}", Process.GetCurrentProcess().Id, _count++);
            PortPath = name + "-port";
            PeerPath = name + "-peer";
            _socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", PortPath, PeerPath)) { UseShellExecute = false });
            var end = DateTime.Now.AddSeconds(5);
            while (!(File.Exists(PortPath) && File.Exists(PeerPath)) && DateTime.Now < end)
                Thread.Sleep(20);

            _peerIn = new FileStream(PeerPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            _peerOut = new FileStream(PeerPath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite);
            var reader = new Thread(() =>
            {
                var bytes = new byte[1024];
                try
                {
                    int count;
                    while ((count = _peerIn.Read(bytes, 0, bytes.Length)) > 0)
                        lock (_received)
                            _received.Append(Encoding.ASCII.GetString(bytes, 0, count));
                }
                catch (Exception)
                {
                    // socat stopped
                }
            });
            reader.IsBackground = true;
            reader.Start();
        }

        /// <summary>Everything the peer end has received so far.</summary>
        public string Received
        {
            get { lock (_received) return _received.ToString(); }
        }

        /// <summary>Sends text from the peer end to the toolkit.</summary>
        public void Write(string text)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(text);
            _peerOut.Write(bytes, 0, bytes.Length);
            _peerOut.Flush();
        }

        /// <summary>Pumps the window until the peer end has received the text.</summary>
        public bool WaitFor(string text, int ms = 5000)
        {
            return Ui.WaitUntil(() => Received.Contains(text), ms);
        }

        public void Dispose()
        {
            _socat.Kill();
            _socat.WaitForExit();
            _socat.Dispose();
            _peerOut.Dispose();
            _peerIn.Dispose();
            // Killed, socat cannot remove its links itself.
            File.Delete(PortPath);
            File.Delete(PeerPath);
        }
    }
}
