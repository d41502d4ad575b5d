using CommandLine;
using WELLANO.Shared;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// The toolkit's command-line options: "--port name" and "--baud rate" connect to that serial
    /// port at start (GSatMicroToolkitMainForm_Load).
    /// </summary>
    public class ShellLineOptions : CommandLineOptions
    {
        [Option('p', "port", HelpText = "Serial port to connect to at start, e.g. COM3.")]
        public string SerialPort { get; set; }

        [Option('b', "baud", HelpText = "Baud rate used with --port.")]
        public int? SerialBaud { get; set; }
    }
}
