/*
 * Holds the lookup tables and sky-plot, firmware and delegate helpers for the GSatMicro form. The
 * static tables map trace subclass codes to labels and command names to numeric IDs, and key range
 * strings, descriptions and defaults by those IDs; for example "GPS_TIMEOUT" is 1, whose range
 * string is "0,86400" and default "120". The short lowercase keys map to command names, and both
 * "sos_sleep" and "alert_sleep" lead to "ALERT_SLEEP". The two drawing methods place the sun, the
 * moon and satellites on a circular plot through SatelliteToXY, using ephemeris predictions for
 * the Latitude and Longitude in the application settings. The firmware method fills the file path
 * box from a dialog and can copy the file into a folder under the user's application data.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using InTheHand.Net;
using InTheHand.Net.Sockets;
using WELLANO.GSatMircoTraceParser;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        /// <summary>
        /// Constant list of available report formats
        /// </summary>
        private static List<string> reportFormatsList = new List<string> { "WELLANO proprietary", "10-byte public", "18-byte public", "PECOS3" };
        /// <summary>
        /// Constant list of trace subclasses description
        /// </summary>
        /* Contient les sous-classe de trace. */
        private static Dictionary<string, string> TraceSubclassesDescriptions = new Dictionary<string, string>()
        {
            {"T", "Text"},
            {"SH", "Shutdown"},
            {"S", "State"},
            {"P", "Parameters"},
            {"F", "Flushing"},
            {"I", "Information"},
            {"SS", "GPS_REG_SETTINGS"},
            {"M", "GPS_MEAS_REPORT"},
            {"RP", "Reset_Pswd"},
            {"R", "Radio"},
            { "TX", "TX"},
            {"RX", "RX"},
            {"H", "GPS_SETT_TMR"},
            {"EP", "Encode_Possition"},
            {"SHK", "SET_HEX_KEY"},
            {"E", "Error"},
            {"N", "Notification"},
            {"LT", "Linetype"},
            {"SM", "SM"},
            {"D", "Drift"},
            {"HC", "HC"},
            {"DCM", "DCM"},
            {"HM", "HM"},
            {"SC", "SC"},
            {"GC", "Garbale Collecor"},
            {"CC", "CC"},
            {"UT", "Univers_Time_Param"}
        };
        /// <summary>
        /// Constant list of GSatMicro commands
        /// </summary>
        private static Dictionary<string, int> GSatMicroCmds = new Dictionary<string, int>()
        {
            { "GPS_TIMEOUT", 1},
            { "GPS_HDOP",    2 },
            { "GPS_SETTLE",  3 },
            { "IRIDIUM_TX_TIMEOUT",  4 },
            { "IRIDIUM_SIGNAL_TIMEOUT",  5 },
            { "IRIDIUM_TX_RETRIES",  6 },
            { "SLEEP",   7},
            { "ALERT_SLEEP", 8 },
            { "SLEEP_WHEN_POWERED",  9 },
            { "LED_MASK",    10 },
            { "IRIDIUM_RX_ALWAYS",   11},
            { "TX_ALTITUDE", 12 },
            { "LOW_BAT_OFF", 13 },
            { "TRIGGER_ADC_ID",  14 },
            { "TRIGGER_ADC_THRESHOLD",   15 },
            { "CONSOLE_STATUS_LINE", 16 },
            { "GPS_HIBERNATE_WHILE_SLEEPING",    17 },
            { "CACHE_REPORTS",   18 },
            { "MOVING_SLEEP",    19 },
            { "MOVING_THRESH",   20 },
            { "REQUIRE_ENCRYPTED_MT",    21 },
            { "GPS_ON_ALWAYS",   22 },
            { "SLEEP_WITH_BATTERY",  23 },
            { "TX_SECONDS",  24 },
            { "REPORT_FORMAT",   25 },
            { "EXTPWR_SLEEP",    26 },
            { "EXTPWR_AUTOSTART",    27 },
            { "NMEA",    28 },
            { "BLE_OFF", 29 },
            { "ACCEL_THRESH", 30 },
            { "DEFAULT_VERSION", 31 },
        };
        /// <summary>
        /// Constant list of GSatMicro commands Ranges
        /// </summary>
        private static Dictionary<int, string> GSatMicroCmdsRanges = new Dictionary<int, string>()
        {
            {1, "0,86400"},
            {2, "10,50"},
            {3, "0,86400"},
            {4, "0,86400"},
            {5, "0,86400"},
            {6, "0,10"},
            {7, "0,2592000"},
            {8, "1,2592000"},
            {9, "0,1"},
            {10, "0,31"},
            {11, "0,1"},
            {12, "0,1"},
            {13, "0,1"},
            {14, "0,1"},
            {15, "0,10000"},
            {16, "0,1"},
            {17, "0,1"},
            {18, "0,1"},
            {19, "0,2592000"},
            {20, "1,515"},
            {21, "0,1"},
            {22, "0,1"},
            {23, "0,1"},
            {24, "0,1"},
            {25, "0,4"},
            {26, "0,2592000"},
            {27, "0,1"},
            {28, "0,1"},
            {29, "0,1"},
            {30, "1,16"},
            {31, "0,100000"},
        };
        /// <summary>
        /// Constant list of GSatMicro commands descriptions
        /// </summary>
        private static Dictionary<int, string> GSatMicroCmdsDescriptions = new Dictionary<int, string>()
        {
            {1, "Seconds, GPS Timeout" },
            {2, "Tenth value. GPS Horizontal Diluition of Presicion" },
            {3, "Seconds, Time to settle GPS after getting a fix" },
            {4, "Iridium transmit timeout" },
            {5, "Iridium signal timeout" },
            {6, "Iridium transmition attempts" },
            {7, "Time to sleep when in NORMAL reporting mode between transmitting attempts" },
            {8, "Time to sleep when in SOS reporting mode between transmitting attempts" },
            {9, "Whether or not to sleep when powered" },
            {10, "Which LEDs to enable or disable in the LED module" },
            {11, "Whether to keep the radio awake always to receive commands" },
            {12, "Whether or not to include altitude in position reports" },
            {13, "Whether or not to turn automatically off when battery is low" },
            {14, "Input for ADC conversion" },
            {15, "Millivolts, Voltage at which an input is considered high/low" },
            {16, "Whether console status is enabled or not" },
            {17, "Whether to hybernate GPS for faster initialization from sleep" },
            {18, "Whether to cache up to 30 position reports when GSP is available but Iridium is not \n(if No, failed transmition reports are discarded)" },
            {19, "Time to sleep when in MOVING mode" },
            {20, "Meters per second, Speed threshold for switching to MOVING mode,\nonly triggered while GPS is active" },
            {21, "Whether to require encryprion for mobile-terminated messages" },
            {22, "Whether the GPS remains active and tracking arfet acquiring a position" },
            {23, "Whether to enter low-power sleep while on battery power\nuntil triggered to wake or next report interval" },
            {24, "Whether to transmit seconds with position reports (default reports are 2 minutes resolution)" },
            {25, "The format using when reporting positions" },
            {26, "Time to sleep when on external power (between cycles)" },
            {27, "Whether or not to wake up the unit when external power applied" },
            {28, "Whether NMEA output is enabled or not" },
            {29, "Whether BLE is enabled or not" },
            {30, "Accelerometer g-range in units of g" },
            {31, "" },
        };
        /// <summary>
        /// Constant list of GSatMicro commands defaults
        /// </summary>
        private static Dictionary<int, string> GSatMicroCmdsDefaults = new Dictionary<int, string>()
        {
            {1, "120" },
            {2, "20" },
            {3, "15" },
            {4, "60" },
            {5, "60" },
            {6, "3" },
            {7, "300" },
            {8, "300" },
            {9, "0" },
            {10, "31" },
            {11, "1" },
            {12, "1" },
            {13, "0" },
            {14, "0" },
            {15, "0" },
            {16, "0" },
            {17, "0" },
            {18, "1" },
            {19, "900" },
            {20, "0" },
            {21, "0" },
            {22, "0" },
            {23, "1" },
            {24, "0" },
            {25, "2" },
            {26, "1" },
            {27, "1" },
            {28, "0" },
            {29, "1" },
            {30, "0" },
            {31, "0" },
        };
        /// <summary>
        /// Constant list of GSatMicro commands personal descriptions
        /// </summary>
        private static Dictionary<string, string> GSatMicroCmdsDescription = new Dictionary<string, string>()
        {
            { "g_timeout","GPS_TIMEOUT"},
            { "g_hdop","GPS_HDOP"},
            { "g_settle","GPS_SETTLE"},
            { "i_tx_timeout","IRIDIUM_TX_TIMEOUT"},
            { "i_signal_timeout","IRIDIUM_SIGNAL_TIMEOUT"},
            { "i_tx_retries","IRIDIUM_TX_RETRIES"},
            { "sleep","SLEEP"},
            { "sos_sleep","ALERT_SLEEP"},
            { "alert_sleep","ALERT_SLEEP"},
            { "sleep_w_power","SLEEP_WHEN_POWERED"},
            { "led_mask","LED_MASK"},
            { "i_rx_always","IRIDIUM_RX_ALWAYS"},
            { "tx_altitude","TX_ALTITUDE"},
            { "low_bat_off","LOW_BAT_OFF"},
            { "t_adc_id","TRIGGER_ADC_ID"},
            { "t_adc_threshold","TRIGGER_ADC_THRESHOLD"},
            { "status_line","CONSOLE_STATUS_LINE"},
            { "g_hibernate_sleep","GPS_HIBERNATE_WHILE_SLEEPING"},
            { "cache_reports","CACHE_REPORTS"},
            { "moving_sleep","MOVING_SLEEP"},
            { "moving_thresh","MOVING_THRESH"},
            { "require_encrypted_mt","REQUIRE_ENCRYPTED_MT"},
            { "g_on_always","GPS_ON_ALWAYS"},
            { "sleep_w_bat","SLEEP_WITH_BATTERY"},
            { "tx_seconds","TX_SECONDS"},
            { "report_format","REPORT_FORMAT"},
            { "extpwr_sleep","EXTPWR_SLEEP"},
            { "extpwr_autostart","EXTPWR_AUTOSTART"},
            { "nmea","NMEA"},
            { "ble_off","BLE_OFF"},
            { "accel_thresh","ACCEL_THRESH"},
            { "defaultv","DEFAULT_VERSION"},
        };

        /// <summary>
        /// Draws the sun, the moon and the predicted satellite positions on the simulated sky plot
        /// </summary>
        private async Task DrawSimulatedSatellitesAsync(Graphics simulatedSatGraphics, int diameter)
        {
            // The sun is drawn down to 5 degrees below the horizon, while the moon below needs an
            // elevation of at least 0, so only the sun can show just after sunset.
            if (_simulatedSunPositionValid && _simulatedSunElevation >= -5d)
            {
                // SatelliteToXY turns elevation and azimuth into a point for a plot of the given
                // diameter, and the same call places every body and satellite below.
                DrawImage(simulatedSatGraphics, _simulatedSunImage, SatelliteToXY(_simulatedSunElevation, _simulatedSunAzimuth, diameter));
            }
            // Both checks need the valid flag, so stale elevation and azimuth values are not drawn
            // once the flag is cleared.
            if (_simulatedMoonPositionValid && _simulatedMoonElevation >= 0)
            {
                // The moon uses its own image but the same mapping as the satellites, so it sits
                // on the same sky scale.
                DrawImage(simulatedSatGraphics, _simulatedMoonImage, SatelliteToXY(_simulatedMoonElevation, _simulatedMoonAzimuth, diameter));
            }
            // The sun and moon are drawn before this check, so they still appear when the map
            // bitmap is null; only the satellites depend on it.
            if (_simulatedMapBitmap == null)
            {
                // With no await in this method, this return and the whole body run synchronously
                // before the returned task completes.
                return;
            }

            // The device's per-constellation lists are only read here, never cleared, as the live
            // plot draws from them. The "not already listed" checks below leave out predicted
            // satellites the device already reports.
            GpsSatelliteList gpsList = _micro.gpsSatelliteList;
            // The five lists are read once here and then only searched inside the loops, so each
            // constellation's check sees the contents as they stood when the method began.
            GlonassSatelliteList glonassList = _micro.glonassSatelliteList;
            GalileoSatelliteList galileoList = _micro.galileoSatelliteList;
            SbasSatelliteList sbasList = _micro.sbasSatelliteList;
            IridiumSatelliteList iridiumList = _micro.iridiumSatelliteList;

            // Each constellation has its own checkbox, loop range and draw method, and the blocks
            // are independent, so any mix of them can be shown.
            if (ShowSimulatedGPSSatsCB.Checked)
            {
                // GPS IDs 1 to 32 are queried; an ID counts only if the ephemeris returns true,
                // the device list has no GPS entry with that ID, and the elevation is strictly
                // above 0.
                for (int svid = 1; svid <= 32; svid++)
                {
                    // azimuth and elevation are reset to 0 on each pass and filled by
                    // GetCoordinates through ref, so a failed lookup cannot carry values over from
                    // the previous ID.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // The conditions are joined with &&, so the device list is searched only when
                    // the ephemeris gives a position, and the elevation is tested last.
                    if (_gpsEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && gpsList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.GPS && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // The point is computed only for satellites that passed all three checks,
                        // so nothing below the horizon reaches the drawing call.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // The label joins the enum name and the ID with a space, for example "GPS
                        // 7".
                        string label = string.Format("{0} {1}", GnssSatellite.GnssTypes.GPS, svid);
                        // Predicted satellites have no measured signal, so -1 is passed in place
                        // of the SNR that the live plot passes.
                        DrawGSatellite(simulatedSatGraphics, point, label, -1d);
                    }
                }
            }
            // GLONASS uses DrawLSatellite, so predicted GLONASS marks share the style of the live
            // GLONASS ones.
            if (ShowSimulatedGlonassSatsCB.Checked)
            {
                // The loop covers two ranges: IDs 1 to 100, then the jump below moves svid from
                // 100 to 899, and the loop increment makes it 900, so IDs 900 to 1000 follow and
                // 101 to 899 are never queried.
                for (int svid = 1; svid <= 1000; svid++)
                {
                    // Same per-ID reset as in the GPS loop, needed because GetCoordinates writes
                    // through ref.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // The device list is searched by GnssType and SVID together, so an ID reported
                    // by the device hides the matching prediction.
                    if (_glonassEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && glonassList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.GLONASS && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // The plot position is found only after the checks pass, so no point is
                        // computed for hidden or sub-horizon IDs.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // Label example: ID 905 gives "GLONASS 905".
                        string label = string.Format("{0} {1}", GnssSatellite.GnssTypes.GLONASS, svid);
                        // -1 again stands in for the SNR, as for every predicted satellite in this
                        // method.
                        DrawLSatellite(simulatedSatGraphics, point, label, -1d);
                    }
                    // This assignment runs after ID 100 has been handled, so 100 itself is still
                    // drawn before the jump.
                    if (svid == 100)
                    {
                        // Changing the loop variable inside the body steers the for loop: after
                        // this, svid++ gives 900.
                        svid = 899;
                    }
                }
            }
            // Galileo predictions are drawn with DrawUSatellite, as in the live plot.
            if (ShowSimulatedGalileoSatsCB.Checked)
            {
                // Galileo IDs 1 to 18 are queried.
                for (int svid = 1; svid <= 18; svid++)
                {
                    // Same per-ID reset of the ref outputs as in the other loops.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // A Galileo ID shows only with an ephemeris position, no matching device entry
                    // and an elevation above 0.
                    if (_galileoEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && galileoList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.Galileo && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // Mapped the same way as the other constellations.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // Label example: ID 12 gives "Galileo 12".
                        string label = string.Format("{0} {1}", GnssSatellite.GnssTypes.Galileo, svid);
                        // -1 in place of an SNR, as for the other predictions.
                        DrawUSatellite(simulatedSatGraphics, point, label, -1d);
                    }
                }
            }
            // SBAS predictions are drawn with DrawSSatellite, matching the live SBAS marks.
            if (ShowSimulatedSBASSatsCB.Checked)
            {
                // SBAS IDs 1 to 16 are queried.
                for (int svid = 1; svid <= 16; svid++)
                {
                    // Same per-ID reset of the ref outputs.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // The SBAS list is filtered by type and ID, so a reported SBAS satellite is
                    // not drawn twice.
                    if (_sbasEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && sbasList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.SBAS && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // Mapped only after all checks pass.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // Label example: ID 3 gives "SBAS 3".
                        string label = string.Format("{0} {1}", GnssSatellite.GnssTypes.SBAS, svid);
                        // -1 in place of an SNR.
                        DrawSSatellite(simulatedSatGraphics, point, label, -1d);
                    }
                }
            }
            // Iridium IDs run from 1 to 1000 with one ID left out.
            if (ShowSimulatedIridiumSatsCB.Checked)
            {
                // Each pass searches the device list with FirstOrDefault, so the work grows with
                // the list length times the roughly thousand IDs.
                for (int svid = 1; svid <= 1000; svid++)
                {
                    // Same per-ID reset of the ref outputs.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // When the loop reaches 30 it moves straight to 31, so ID 30 is never queried;
                    // after 31 the loop increment gives 32, so 31 is handled once.
                    if (svid == 30)
                    {
                        // This changes the loop variable itself, so the bump also shifts where the
                        // next pass starts.
                        svid++;
                    }
                    // An Iridium ID is drawn only with an ephemeris position, no matching device
                    // entry and an elevation above 0.
                    if (_iridiumEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && iridiumList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.Iridium && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // Mapped like every other predicted satellite.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // Label example: ID 45 gives "Iridium 45", with a space, unlike the live
                        // plot's label.
                        string label = string.Format("{0} {1}", GnssSatellite.GnssTypes.Iridium, svid);
                        // DrawISatellite is given -1 in place of an SNR.
                        DrawISatellite(simulatedSatGraphics, point, label, -1d);
                    }
                }
            }
        }

        /// <summary>
        /// Draws the sun, the moon and the satellites reported by the device on the sky plot
        /// </summary>
        private async Task DrawSatellitesAsync(Graphics satGraphics, int diameter)
        {
            // The same visibility limits as the simulated plot, but read from the live sun fields,
            // so the two plots can show the sun and moon at different places.
            if (_sunPositionValid && _sunElevation >= -5d)
            {
                // Placed by the same SatelliteToXY mapping as the satellites.
                DrawImage(satGraphics, _sunImage, SatelliteToXY(_sunElevation, _sunAzimuth, diameter));
            }
            // The moon is drawn only at or above the horizon.
            if (_moonPositionValid && _moonElevation >= 0)
            {
                // The live moon image and position fields are separate from the simulated ones.
                DrawImage(satGraphics, _moonImage, SatelliteToXY(_moonElevation, _moonAzimuth, diameter));
            }
            // As in the simulated plot, the sun and moon are drawn even when the map bitmap is
            // null.
            if (_mapBitmap == null)
            {
                // No await occurs in this method either, so it finishes synchronously.
                return;
            }

            // This list is not cleared here, as in the simulated plot. Iridium IDs the device
            // already reports are left out of the predicted overlay drawn below.
            IridiumSatelliteList iridiumList = _micro.iridiumSatelliteList;

            // GPS, GLONASS, Galileo and SBAS are drawn from the form's satellite lists, with each
            // satellite's own elevation, azimuth and SNR; only Iridium below comes from
            // predictions.
            if (ShowGPSSatsCB.Checked)
            {
                // Every satellite in the list is drawn, with no elevation filter, unlike the
                // predicted loops.
                foreach (GnssSatellite satellite in gpsMicroSatelliteList)
                {
                    // Position comes straight from the stored elevation and azimuth.
                    Point point = SatelliteToXY(satellite.Elevation, satellite.Azimuth, diameter);
                    // The label is the enum name and ID with a space, as in the simulated plot.
                    string label = string.Format("{0} {1}", satellite.GnssType.ToString(), satellite.SVID);
                    // The measured SNR is passed here, where the predicted plot passes -1.
                    DrawGSatellite(satGraphics, point, label, satellite.SNR);
                }
            }
            // Drawn from glonassMicroSatelliteList with the same steps as GPS.
            if (ShowGlonassSatsCB.Checked)
            {
                // No elevation filter on listed satellites.
                foreach (GnssSatellite satellite in glonassMicroSatelliteList)
                {
                    // Stored elevation and azimuth give the position.
                    Point point = SatelliteToXY(satellite.Elevation, satellite.Azimuth, diameter);
                    // Same label format as the other live constellations.
                    string label = string.Format("{0} {1}", satellite.GnssType.ToString(), satellite.SVID);
                    // Measured SNR is passed on.
                    DrawLSatellite(satGraphics, point, label, satellite.SNR);
                }
            }
            // Drawn from galileoMicroSatelliteList with the same steps.
            if (ShowGalileoSatsCB.Checked)
            {
                // No elevation filter on listed satellites.
                foreach (GnssSatellite satellite in galileoMicroSatelliteList)
                {
                    // Stored elevation and azimuth give the position.
                    Point point = SatelliteToXY(satellite.Elevation, satellite.Azimuth, diameter);
                    // Same label format.
                    string label = string.Format("{0} {1}", satellite.GnssType.ToString(), satellite.SVID);
                    // Measured SNR is passed on.
                    DrawUSatellite(satGraphics, point, label, satellite.SNR);
                }
            }
            // Drawn from sbasMicroSatelliteList with the same steps.
            if (ShowSBASSatsCB.Checked)
            {
                // No elevation filter on listed satellites.
                foreach (GnssSatellite satellite in sbasMicroSatelliteList)
                {
                    // Stored elevation and azimuth give the position.
                    Point point = SatelliteToXY(satellite.Elevation, satellite.Azimuth, diameter);
                    // Same label format.
                    string label = string.Format("{0} {1}", satellite.GnssType.ToString(), satellite.SVID);
                    // Measured SNR is passed on.
                    DrawSSatellite(satGraphics, point, label, satellite.SNR);
                }
            }
            // Iridium on the live plot is drawn from the ephemeris, not from a list of measured
            // satellites.
            if (ShowIridiumSatsCB.Checked)
            {
                // Same ID walk as the simulated Iridium loop: 1 to 1000 with 30 left out.
                for (int svid = 1; svid <= 1000; svid++)
                {
                    // Reset so a failed lookup cannot reuse the previous ID's values.
                    double azimuth = 0d;
                    double elevation = 0d;
                    // Reaching 30 jumps to 31; the increment then gives 32, so 31 is handled once.
                    if (svid == 30)
                    {
                        // Changes the loop variable, which shifts the start of the next pass.
                        svid++;
                    }
                    // Filtered against the device's Iridium list in the same way as the simulated
                    // plot.
                    if (_iridiumEphemeris.GetCoordinates(Properties.Settings.Default.Latitude, Properties.Settings.Default.Longitude, svid, ref azimuth, ref elevation)
                        && iridiumList.FirstOrDefault(x => x.GnssType == GnssSatellite.GnssTypes.Iridium && x.SVID == svid) == null
                        && elevation > 0d)
                    {
                        // Only IDs above the horizon reach this mapping.
                        Point point = SatelliteToXY(elevation, azimuth, diameter);
                        // This label has no space, for example "Iridium45", while the simulated
                        // plot writes "Iridium 45".
                        string label = string.Format("Iridium{0}", svid);
                        // -1 stands in for the SNR of these predicted marks.
                        DrawISatellite(satGraphics, point, label, -1d);
                    }
                }
            }
        }

        /// <summary>
        /// Lets the user pick a firmware file and optionally copies it to the local repository
        /// </summary>
        private async Task BrowseFirmwareFileAsync()
        {
            // Any exception from the dialog, the folder creation or the copy is shown to the user
            // in a message box.
            try
            {
                // The dialog lives on staticForm and is set up again on every call, so any changes
                // made elsewhere are overwritten here.
                staticForm.browseFWFileDialog.DefaultExt = "bin";
                // The filter shows only .bin files, but the check below still tests the chosen
                // name, since the user can type any name.
                staticForm.browseFWFileDialog.Filter = "GSatMicro Firmware File | *.bin";
                // AddExtension with DefaultExt lets a name typed without an extension get ".bin"
                // added.
                staticForm.browseFWFileDialog.AddExtension = true;
                // Any result other than OK, such as Cancel, goes to the cancel branch, which
                // clears the path box.
                if (DialogResult.OK == staticForm.browseFWFileDialog.ShowDialog())
                {
                    // Path.GetExtension returns the extension with its leading dot, so the
                    // comparison below uses ".bin".
                    string extension = Path.GetExtension(staticForm.browseFWFileDialog.FileName);
                    // The check is on the extension only, in any case. The file contents are not
                    // checked.
                    if (string.Equals(extension, ".bin", StringComparison.OrdinalIgnoreCase))
                    {
                        // The chosen full path is kept for the copy and for the box text.
                        string fileName = staticForm.browseFWFileDialog.FileName;
                        // The path box is filled before the copy question, so it holds the file
                        // even if the user answers No.
                        FWFilepath.Text = fileName;
                        // A Yes answer copies the file into the repository folder and then reloads
                        // the box's list from that folder.
                        if (MessageBox.Show("Would you like to copy selected firmware file to the local repository?", "Local firmware files", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            // The folder is joined with a backslash, so this path form is for
                            // Windows.
                            string repositoryFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GSatMicroFirmwareFiles";
                            // The folder is created on first use, after a notice to the user.
                            if (!Directory.Exists(repositoryFolder))
                            {
                                // This message has only an OK button, so the user cannot stop the
                                // creation.
                                MessageBox.Show("Local repository folder does not exist. Shall create...");
                                // CreateDirectory also creates any missing parent folders.
                                Directory.CreateDirectory(repositoryFolder);
                            }
                            // Only the file name is kept, so files with the same name from
                            // different folders collide in the repository.
                            string destination = repositoryFolder + "\\" + Path.GetFileName(fileName);
                            // File.Copy without the overwrite flag throws if a file with the same
                            // name is already in the repository. The outer catch then shows the
                            // error, and the list is not refreshed.
                            File.Copy(fileName, destination);
                            // The drop-down items are rebuilt from scratch, so removed repository
                            // files do not linger in the list.
                            FWFilepath.Items.Clear();
                            // GetFiles returns every file in the folder, not only .bin files.
                            foreach (string file in Directory.GetFiles(repositoryFolder))
                            {
                                // Full paths are listed, so picking an item gives a path that can
                                // be used directly.
                                FWFilepath.Items.Add(file);
                            }
                            // The text is set again after the item reload, pointing at the chosen
                            // source file rather than the repository copy.
                            FWFilepath.Text = fileName;
                        }
                    }
                    else
                    {
                        // On a wrong extension only the status label changes; the path box keeps
                        // its earlier text.
                        ConfigStatusLabel.Text = "Incorrect or correpted firmware file selected...";
                    }
                }
                else
                {
                    // Reached for any dialog result other than OK.
                    MessageBox.Show("Operation cancelled by user...");
                    // Clearing the box leaves no firmware path selected after a cancel.
                    FWFilepath.Text = string.Empty;
                }
            }
            catch (Exception e)
            {
                // Only the message is shown; the exception type and stack trace are dropped.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Delegate signatures taking text, a percentage or nothing, suitable for passing methods
        /// to Control.Invoke.
        /// </summary>
        private delegate void AppendTextDelegate(string text);
        private delegate void BaudDelegate();
        private delegate void SetCaretDelegate();
        private delegate void ParseTraceDataDelegate(string text);
        /// <summary>
        /// The int argument is named percent, a progress value.
        /// </summary>
        private delegate void ProgressDelegate(int percent);

        /// <summary>
        /// Eight colours numbered 0 to 7, in the same order as the eight standard ANSI terminal
        /// colours.
        /// </summary>
        private enum TextColorEnum
        {
            Black = 0,
            Red = 1,
            Green = 2,
            Yellow = 3,
            Blue = 4,
            Magenta = 5,
            Cyan = 6,
            White = 7,
        }

        /// <summary>
        /// Takes a single string of arguments.
        /// </summary>
        private delegate void ToMicroCommandsDelegate(string args);
        /// <summary>
        /// Takes one parsed trace record from the trace parser library.
        /// </summary>
        private delegate void TraceProcessorDelegate(ParsedTraceData source);
    }
}
