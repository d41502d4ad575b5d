// Part of the device stand-in: the tracker's console on the pseudo-terminal end given as the only
// argument (start.sh passes /tmp/ttyGSAT1). It echoes what it receives, answers each command line,
// keeps the 31 settings in memory, and prints the trace lines of Traces every second. Input also
// arrives from BluetoothLink, so all console handling is done under one lock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

internal static class Program
{
    const string Prompt = "> ";

    static readonly object ConsoleLock = new object();
    static Stream _output;
    /// <summary>True while the last text written did not end a line (a prompt, an echo).</summary>
    static bool _lineOpen;

    /// <summary>
    /// The settings by the names that settings.listflash() prints, starting from the device's own
    /// defaults. alert_sleep is also flashed as sos_sleep.
    /// </summary>
    static readonly Dictionary<string, string> Settings = new Dictionary<string, string>
    {
        { "g_timeout", "120" }, { "g_hdop", "20" }, { "g_settle", "15" }, { "i_tx_timeout", "60" },
        { "i_signal_timeout", "60" }, { "i_tx_retries", "3" }, { "sleep", "300" }, { "alert_sleep", "300" },
        { "sleep_w_power", "0" }, { "led_mask", "31" }, { "i_rx_always", "1" }, { "tx_altitude", "1" },
        { "low_bat_off", "0" }, { "t_adc_id", "0" }, { "t_adc_threshold", "0" }, { "status_line", "0" },
        { "g_hibernate_sleep", "0" }, { "cache_reports", "1" }, { "moving_sleep", "900" }, { "moving_thresh", "5" },
        { "require_encrypted_mt", "0" }, { "g_on_always", "0" }, { "sleep_w_bat", "1" }, { "tx_seconds", "0" },
        { "report_format", "2" }, { "extpwr_sleep", "1" }, { "extpwr_autostart", "1" }, { "nmea", "0" },
        { "ble_off", "1" }, { "accel_thresh", "2" }, { "defaultv", "0" },
    };

    static readonly Regex FlashCommand = new Regex(@"^settings\.flash\(settings\.(\w+),([^)]*)\)$");

    /// <summary>Text received since the last line end, one buffer per input source.</summary>
    class LineBuffer
    {
        public readonly StringBuilder Text = new StringBuilder();
        public bool LastWasCr;
    }

    static void Main(string[] args)
    {
        var input = new FileStream(args[0], FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        _output = new FileStream(args[0], FileMode.Open, FileAccess.Write, FileShare.ReadWrite);

        var bluetooth = new LineBuffer();
        BluetoothLink.Start(text => Receive(bluetooth, text));

        var serial = new LineBuffer();
        var reader = new Thread(() =>
        {
            var bytes = new byte[1024];
            int count;
            while ((count = input.Read(bytes, 0, bytes.Length)) > 0)
                Receive(serial, Encoding.ASCII.GetString(bytes, 0, count));
            Environment.Exit(0);
        });
        reader.IsBackground = true;
        reader.Start();

        for (int tick = 0; ; tick++)
        {
            Thread.Sleep(1000);
            lock (ConsoleLock)
            {
                foreach (string line in Traces.Lines(tick))
                    Write((_lineOpen ? "\r\n" : "") + line + "\r\n");
            }
        }
    }

    /// <summary>
    /// Echoes the text and answers each line ended by '\r' or '\n'; the '\n' of a "\r\n" pair ends
    /// nothing.
    /// </summary>
    static void Receive(LineBuffer buffer, string text)
    {
        lock (ConsoleLock)
        {
            foreach (char c in text)
            {
                bool lineEnd = c == '\r' || (c == '\n' && !buffer.LastWasCr);
                buffer.LastWasCr = c == '\r';
                if (c == '\n' && !lineEnd)
                    continue;
                if (!lineEnd)
                {
                    buffer.Text.Append(c);
                    Write(c.ToString());
                    continue;
                }
                Write("\r\n");
                string line = buffer.Text.ToString().Trim();
                buffer.Text.Clear();
                string reply = Answer(line);
                if (reply != null)
                    Write(reply);
                Write(Prompt);
            }
        }
    }

    /// <summary>The reply lines to one command line, each ending in "\r\n", or null for none.</summary>
    static string Answer(string line)
    {
        if (line.Length == 0)
            return null;

        if (line == "settings.listflash()")
            return string.Concat(Settings.Select(s => "S:P " + s.Key + "=" + s.Value + "\r\n"));

        Match flash = FlashCommand.Match(line);
        if (flash.Success)
        {
            string name = flash.Groups[1].Value == "sos_sleep" ? "alert_sleep" : flash.Groups[1].Value;
            if (!Settings.ContainsKey(name))
                return "ERROR: unknown setting " + flash.Groups[1].Value + "\r\n";
            Settings[name] = flash.Groups[2].Value;
            return "OK\r\n";
        }

        string traceReply = Traces.Command(line);
        if (traceReply != null)
            return traceReply;

        return "ERROR: unknown command " + line + "\r\n";
    }

    static void Write(string text)
    {
        byte[] bytes = Encoding.ASCII.GetBytes(text);
        _output.Write(bytes, 0, bytes.Length);
        _output.Flush();
        _lineOpen = !text.EndsWith("\n");
    }
}
