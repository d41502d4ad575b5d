// Part of the device stand-in: the trace lines the tracker prints on its console, made from the
// stand-in's own state (a slowly moving position, the satellites in view, battery, Bluetooth, IO,
// main, autorun, accelerometer, Iridium with its MO/MT messages, track, AES, LED mask and message
// cache), in the trace format "CLASS:SUBCLASS name=value, ..." the toolkit parses. Program calls
// Lines once a second and Command for each command line, both under its console lock.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

internal static class Traces
{
    static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    static readonly Regex ClearCache = new Regex(@"^cache\.clearcache\(cache\.MT,(\d+)\)$");

    /// <summary>Received (MT) messages the device still holds, by cache id.</summary>
    static readonly SortedDictionary<int, string> MtCache = new SortedDictionary<int, string>();
    /// <summary>Ids cleared by the toolkit and not yet reported as cleared.</summary>
    static readonly List<int> Cleared = new List<int>();
    static int _nextMtId = 1;
    static int _momsn;

    static readonly string[] MtTexts = { "Hello from base", "Check in at 18:00", "Return to camp", "Weather warning: wind, 60 km/h" };

    /// <summary>The trace lines to print at this second (tick counts up from 0).</summary>
    public static IEnumerable<string> Lines(int tick)
    {
        var lines = new List<string>();
        double lat = 46.5191 + 0.0002 * tick, lon = 6.6323 + 0.0003 * tick;
        // A fix every ten seconds: each one makes the toolkit rebuild its globe.
        if (tick % 10 == 0)
            lines.Add(string.Format(Inv, "G:P lat={0:f6}, lon={1:f6}, a={2:f1}, c={3:f1}, s={4:f2}, d={5:yyyy-MM-dd HH:mm:ss}, nv=1, f=4",
                lat, lon, 372 + 5 * Math.Sin(tick / 30.0), (56.3 + tick % 7) % 360, 1.5 + 0.5 * Math.Sin(tick / 10.0), DateTime.UtcNow));

        // Every dashboard tab gets its traces within the first ten seconds, then again every 10 s.
        switch (tick % 10)
        {
            case 0:
                lines.Add("G:S gps=on, init=1, t_valid=" + (tick + 12) + ", " + Satellites(tick));
                lines.Add("G:T gps=on, hdop=1.2, hotstart=yes, strat=1, int=60");
                lines.Add("G:H p=30, s=tracking, ehpe=4.5, hfull=1");
                break;
            case 1:
                lines.Add(string.Format(Inv, "B:S pct={0:f2}, v={1:f2}, pwr=1, mah=1850, temp=21.5", 100 - tick / 60.0, 4.10 - tick / 36000.0));
                lines.Add("B:P pwr=usb, rcomp=92");
                lines.Add("B:T vregin=5.02, vsys_mv=4080, err=none");
                break;
            case 2:
                lines.Add("BT:T bluetooth=on, module_configured=1");
                lines.Add("BT:P pairable=1, err=none");
                lines.Add("G:SM mode=nmea, bd=115200");
                lines.Add(string.Format(Inv, "G:I phdop=2.0, ptimer=30, psettle={0:f1}", 10 + tick % 5));
                break;
            case 3:
                lines.Add("IO:T alert=off, chkin=0, pwr=on, led=31, wk_reason=3, desc=\"RTC wake\", pwr_btn_down=120, chk_btn_down=80, cfg_btn_down=0");
                lines.Add("G:N sub=1, code=0");
                break;
            case 4:
                lines.Add("M:I el_version=1.4.2, gs_version=3.2.0, init=settings");
                lines.Add("M:T mv=4100, thresh=3400, alert=single");
                lines.Add("M:RP password=already_set");
                break;
            case 5:
                lines.Add("U:P sleep=300, sleep_time=" + (tick % 300));
                lines.Add("U: \"autorun.lua: report sent at tick " + tick + "\"");
                lines.Add("G:S gps=on, t_settled=" + (tick + 8) + ", " + Satellites(tick));
                break;
            case 6:
                lines.Add(string.Format(Inv, "A:T ax={0}, ay={1}, az=16384, mx=550, my=-120, mz=490", 120 + tick % 50, -40));
                lines.Add("A:S sensors=ok, or=face_up, accel=ok");
                lines.Add(tick % 20 == 6 ? "A:E err=none" : "A: err=none");
                break;
            case 7:
                lines.Add("GS:EP pos_enc=1, msg_enc=0, alt_enc=1");
                lines.Add("GS:HC hmac=ok, pass=1");
                lines.Add("GS:DCM aes_ccm=ok, len=32");
                lines.Add("E:T invalidKey=0, invalidIV=0");
                lines.Add("E:SHK key=\"2b7e151628aed2a6abf7158809cf4f3c\"");
                break;
            case 8:
                lines.Add("L:S mask=" + (tick / 10 % 32));
                lines.Add("C:SC id=" + _nextMtId + ", term=1, l=" + MtCache.Count + ", e=0");
                foreach (int id in Cleared)
                    lines.Add("C:CC id=" + id + ", term=1");
                Cleared.Clear();
                break;
            case 9:
                lines.AddRange(IridiumSession(tick, lat, lon));
                break;
        }
        return lines;
    }

    /// <summary>
    /// One Iridium session: state, the MO position report sent, an MT message received, and the
    /// cache report of every MT message the device still holds (text, then binary).
    /// </summary>
    static IEnumerable<string> IridiumSession(int tick, double lat, double lon)
    {
        string mo = string.Format(Inv, "pos {0:f4},{1:f4}", lat, lon);
        string mt = MtTexts[_nextMtId % MtTexts.Length];
        // A new MT message arrives every other session while the cache holds fewer than two, so
        // one burst stays well under the toolkit's 1000-byte read buffer.
        bool receive = tick % 20 == 9 && MtCache.Count < 2;
        yield return "I:S pwr=on, radio=tx, signal=yes";
        yield return "I:TX msg=" + Hex(mo);
        yield return "I:T signal=" + (3 + tick % 3) + ", mo=0, momsn=" + (++_momsn) + ", mt=" + (receive ? 1 : 0)
            + ", mtmsn=" + _nextMtId + ", len=" + (receive ? mt.Length : 0) + ", qd=0, a=0, retries_left=3, lockout=0, t_tx=12, time=yes, query=done";
        if (receive)
        {
            yield return "I:RX buf=" + Hex(mt);
            MtCache[_nextMtId++] = mt;
        }
        foreach (var message in MtCache.ToList())
        {
            yield return "C:GC id=" + message.Key + ", term=0, msg=\"" + message.Value + "\"";
            yield return "C:GC id=" + message.Key + ", term=1, bin=" + Hex(message.Value);
        }
    }

    /// <summary>GPS, SBAS, Galileo and GLONASS satellites as "G12=azimuth,elevation,snr,0".</summary>
    static string Satellites(int tick)
    {
        var sats = new[] { "G5", "G12", "G17", "G24", "S123", "U301", "U312", "L65", "L72" };
        return string.Join(", ", sats.Select((id, i) =>
            string.Format("{0}={1},{2},{3},0", id, (i * 40 + tick / 10) % 360, 15 + i * 8 % 70, 30 + (i * 7 + tick) % 20)));
    }

    /// <summary>The text as "0x" and two hex digits per byte, as Iridium payloads are printed.</summary>
    static string Hex(string text)
    {
        return "0x" + string.Concat(Encoding.ASCII.GetBytes(text).Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// The reply to a command the trace part owns: cache.clearcache(cache.MT,id) forgets that MT
    /// message and answers "OK". Null for any other command.
    /// </summary>
    public static string Command(string line)
    {
        Match clear = ClearCache.Match(line);
        if (!clear.Success)
            return null;
        int id = int.Parse(clear.Groups[1].Value);
        if (MtCache.Remove(id))
            Cleared.Add(id);
        return "OK\r\n";
    }
}
