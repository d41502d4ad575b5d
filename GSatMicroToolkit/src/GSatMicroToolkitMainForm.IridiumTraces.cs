/*
 * Turns parsed device trace records into screen updates. Each static Process method takes one
 * ParsedTraceData, branches on its Subclass string, then walks its Fields and acts only on field
 * names it recognises. A matched field becomes a grid row of a timestamp, a description from
 * TraceSubclassesDescriptions, the field name and its value, added to IridiumInfoDGV,
 * GSatTrackInfoDGV, AESInfoDGV or LEDInfoDGV; many also set a status label or add a list-view
 * message line. All UI access goes through the shared staticForm field, which must reference a
 * form before any of these static methods run. The instance method removeMTMsg goes the other way,
 * sending a cache-clearing command text through the "writeToSerial" entry of ToMicroCommands.
 */
using System;
using System.ComponentModel;
using System.Dynamic;
using System.IO.Ports;
using System.Management;
using System.Net.Mime;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using WELLANO.GSatMicroLibrary;
using WELLANO.GSatMircoTraceParser;
using WELLANO.Shared;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        /// <summary>
        /// Handles one "I" class trace. Unlike the other handlers it does work before checking
        /// Subclass, so every call restarts the timer and marks power "On" even when the subclass
        /// or all field names go unmatched. Within each branch, fields are handled in array order,
        /// so when two fields drive the same label the later one's text is what stays on screen.
        /// </summary>
        private static void ProcessI(ParsedTraceData source)
        {
            // Stop followed by Start restarts the timer's countdown, so its next Tick comes one
            // full interval after the most recent trace passed in here rather than on the earlier
            // schedule.
            staticForm.iridiumUpdateCtrlTimer.Stop();
            staticForm.iridiumUpdateCtrlTimer.Start();

            // Set before the subclass test on purpose of ordering: an "S" trace whose "pwr" field
            // says "off" runs later in this same call and overwrites this with "Off", so the power
            // field can still win.
            staticForm.IridiumPowerStateLabel.Text = "On";
            // The Subclass null test is paired with == on each branch; comparing a null string
            // with == would just be false, so the explicit check only makes the intent visible.
            // Subclass names other than RX, TX, T, S, R and F reach no branch and leave only the
            // timer and power label changed.
            if (source.Subclass != null && source.Subclass == "RX")
            {
                // Four slots: time, subclass description, field name, field value. Column 0 is
                // filled once before the loop and columns 1 to 3 are overwritten for each matched
                // field, so one trace with two matched fields adds two grid rows sharing the same
                // timestamp.
                object[] row = new object[4];
                int currRow = 0;
                // Uses the local clock at the moment of processing, not any time carried in the
                // trace, so rows show when the toolkit saw the record.
                row[currRow] = DateTime.Now.ToLongTimeString();

                // Fields with a null Name fail every branch test and are skipped; a name matching
                // nothing produces no row or message.
                for (int i = 0; i < source.Fields.Length; i++)
                {
                    // A "buf" field adds only a message-log line with time, subclass, the raw
                    // value and its converted text; it adds no row to IridiumInfoDGV.
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("buf")) // Iridium has received message
                    {
                        ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                        // The whole trace object is kept as the Tag here, whereas the "recv_cmd"
                        // branch below stores only the field value, so code reading Tag from
                        // MessagesLogLV items can get either type.
                        item.Tag = source;
                        item.SubItems.Add(source.Subclass);
                        item.SubItems.Add(source.Fields[i].Value.ToString());
                        // StringConverter hands text input back as a string, so the cast gives the
                        // field's text unchanged; that text is then passed through
                        // CommonUtilities.HexToString and the result fills the fourth column
                        // without the noise stripping used for "recv_cmd".
                        item.SubItems.Add(CommonUtilities.HexToString(
                            (string)new StringConverter().ConvertFromString(source.Fields[i].Value.ToString())));
                        staticForm.MessagesLogLV.Items.Add(item);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("err"))
                    {
                        // The description comes from an indexer lookup keyed by the subclass text,
                        // here "RX", so that key has to be present in TraceSubclassesDescriptions
                        // for this row to be built.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        // Same reused array for each matched field; only columns 1 to 3 change
                        // between calls.
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("recv_cmd"))
                    {
                        // A "recv_cmd" field both adds a grid row and, when it has a value, a
                        // four-column message-log line; a null value gives only a grid row showing
                        // "Unavailable".
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            object cvalue = source.Fields[i].Value;
                            row[currRow + 3] = cvalue;

                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            // Only the field value is stored as Tag here, not the trace.
                            item.Tag = cvalue;
                            item.SubItems.Add(source.Subclass);
                            item.SubItems.Add(cvalue.ToString());
                            var hextostringWithNoise = CommonUtilities.HexToString(
                                (string)new StringConverter().ConvertFromString(cvalue.ToString()));
                            var stripnoise = Regex.Replace(hextostringWithNoise, @"[^\u000A-\u007F]+", string.Empty);
                            item.SubItems.Add(stripnoise);
                            staticForm.MessagesLogLV.Items.Add(item);
                        }
                        else
                        {
                            // A null value is shown as the text "Unavailable" in the grid so the
                            // row still records that the field arrived.
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "TX")
            {   
                // Same four-slot row layout as the RX branch, with column 0 stamped once per
                // trace.
                object[] row = new object[4];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    // Mirrors the RX "buf" handling: a message-log line tagged with the whole
                    // trace and no grid row.
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("buf")) // Iridium has said to send this message
                    {
                        ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                        item.Tag = source;
                        item.SubItems.Add(source.Subclass);
                        item.SubItems.Add(source.Fields[i].Value.ToString());
                        item.SubItems.Add(CommonUtilities.HexToString(
                            (string)new StringConverter().ConvertFromString(source.Fields[i].Value.ToString())));
                        staticForm.MessagesLogLV.Items.Add(item);
                    }
                    // This test is a plain if rather than else-if; since one name cannot equal
                    // both "buf" and "msg", each field still takes at most one of the two paths.
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("msg"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            object cvalue = source.Fields[i].Value;
                            row[currRow + 3] = cvalue;

                            // This line goes to MOMessagesLV, not MessagesLogLV, and carries three
                            // columns: time, raw value, and stripped converted text, with no
                            // subclass column.
                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            item.Tag = cvalue;
                            item.SubItems.Add(cvalue.ToString());
                            var hextostringWithNoise = CommonUtilities.HexToString(
                                (string)new StringConverter().ConvertFromString(cvalue.ToString()));
                            // Same stripping rule as for "recv_cmd": character runs outside U+000A
                            // to U+007F are removed after conversion.
                            var stripnoise = Regex.Replace(hextostringWithNoise, @"[^\u000A-\u007F]+", string.Empty);
                            item.SubItems.Add(stripnoise);
                            staticForm.MOMessagesLV.Items.Add(item);

                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "T")
            {
                // Sized Fields.Length + 3 rather than 4; whenever the loop body runs there is at
                // least one field, so the array has at least 4 slots and index 3 is valid. Slots
                // past index 3 stay null.
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    // An "sbdring" field is only logged to the grid; it changes no label.
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("sbdring"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("time"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // The raw value text is copied to the label as-is, with no parsing or
                            // mapping.
                            staticForm.isTimeAvalLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("int"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && (source.Fields[i].Name.Equals("t_tx") || source.Fields[i].Name.Equals("t_lockout") ||
                             source.Fields[i].Name.Equals("t_timeout") || source.Fields[i].Name.Equals("t_tx_fail") ||
                             source.Fields[i].Name.Equals("t_signal")))
                    {
                        // All five names (t_tx, t_lockout, t_timeout, t_tx_fail, t_signal) write
                        // the same label, so if a trace holds several of them the label ends with
                        // the value of the last one in Fields order, while each still gets its own
                        // grid row.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.IridiumTimeAwakeLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("query"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // Like "time", the query value is shown verbatim on its label.
                            staticForm.queryStatusLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("mo"))
                    {
                        // Maps the numeric "mo" status to a readable sentence on moStatusLabel;
                        // the grid row keeps the raw value.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // convert Iridium MO status code 'source.Fields[i].Value' to string, "else" may contain error #
                            string mostatus = "N/A";
                            // int.Parse needs plain integer text; a value like "ok" or "" throws
                            // FormatException, which nothing in this method catches, so the
                            // exception leaves ProcessI before this field's grid row is added.
                            var status = int.Parse( source.Fields[i].Value.ToString() );
                            // Codes 0 to 65 each have a case; many share texts, e.g. 20 through 31
                            // and 39 through 63 all give "Failure". Worked example: value "32"
                            // gives "No network service, unable to initiate call". A code outside
                            // 0 to 65, such as 70 or -1, matches no case and the label reads
                            // "N/A".
                            switch ( status )
                            {
                                case 0:
                                    mostatus = "MO message, if any, transferred successfully";
                                    break;
                                case 1:
                                    mostatus = "MO message, if any, transferred successfully, but the MT message in the queue was too big to be transferred";
                                    break;
                                case 2:
                                    mostatus = "MO message, if any, transferred successfully, but the requested Location Update was not accepted";
                                    break;
                                case 3:
                                    mostatus = "MO session success if used";
                                    break;
                                case 4:
                                    mostatus = "MO session success if used";
                                    break;
                                case 5:
                                    mostatus = "MO session failure if used";
                                    break;
                                case 6:
                                    mostatus = "MO session failure if used";
                                    break;
                                case 7:
                                    mostatus = "MO session failure if used";
                                    break;
                                case 8:
                                    mostatus = "MO session failure if used";
                                    break;
                                case 9:
                                    mostatus = "Unknown";
                                    break;
                                case 10:
                                    mostatus = "GSS reported that the call did not complete in the allowed time";
                                    break;
                                case 11:
                                    mostatus = "MO message queue at the GSS is full";
                                    break;
                                case 12:
                                    mostatus = "MO message has too many segments";
                                    break;
                                case 13:
                                    mostatus = "GSS reported that the session did not complete";
                                    break;
                                case 14:
                                    mostatus = "Invalid segment size";
                                    break;
                                case 15:
                                    mostatus = "Access is denied";
                                    break;
                                case 16:
                                    mostatus = "ISU has been locked and may not make SBD calls (see +CULK command)";
                                    break;
                                case 17:
                                    mostatus = "Gateway not responding (local session timeout)";
                                    break;
                                case 18:
                                    mostatus = "Connection lost (RF drop)";
                                    break;
                                case 19:
                                    mostatus = "Link failure (A protocol error caused termination of the call)";
                                    break;
                                case 20:
                                    mostatus = "Failure";
                                    break;
                                case 21:
                                    mostatus = "Failure";
                                    break;
                                case 22:
                                    mostatus = "Failure";
                                    break;
                                case 23:
                                    mostatus = "Failure";
                                    break;
                                case 24:
                                    mostatus = "Failure";
                                    break;
                                case 25:
                                    mostatus = "Failure";
                                    break;
                                case 26:
                                    mostatus = "Failure";
                                    break;
                                case 27:
                                    mostatus = "Failure";
                                    break;
                                case 28:
                                    mostatus = "Failure";
                                    break;
                                case 29:
                                    mostatus = "Failure";
                                    break;
                                case 30:
                                    mostatus = "Failure";
                                    break;
                                case 31:
                                    mostatus = "Failure";
                                    break;
                                case 32:
                                    mostatus = "No network service, unable to initiate call";
                                    break;
                                case 33:
                                    mostatus = "Antenna fault, unable to initiate call";
                                    break;
                                case 34:
                                    mostatus = "Radio is disabled, unable to initiate call (see *Rn command)";
                                    break;
                                case 35:
                                    mostatus = "ISU is busy, unable to initiate call";
                                    break;
                                case 36:
                                    mostatus = "Try later, must wait 3 minutes since last registration";
                                    break;
                                case 37:
                                    mostatus = "SBD service is temporarily disabled";
                                    break;
                                case 38:
                                    mostatus = "Try later, traffic management period (see +SBDLOE command)";
                                    break;
                                case 39:
                                    mostatus = "Failure";
                                    break;
                                case 40:
                                    mostatus = "Failure";
                                    break;
                                case 41:
                                    mostatus = "Failure";
                                    break;
                                case 42:
                                    mostatus = "Failure";
                                    break;
                                case 43:
                                    mostatus = "Failure";
                                    break;
                                case 44:
                                    mostatus = "Failure";
                                    break;
                                case 45:
                                    mostatus = "Failure";
                                    break;
                                case 46:
                                    mostatus = "Failure";
                                    break;
                                case 47:
                                    mostatus = "Failure";
                                    break;
                                case 48:
                                    mostatus = "Failure";
                                    break;
                                case 49:
                                    mostatus = "Failure";
                                    break;
                                case 50:
                                    mostatus = "Failure";
                                    break;
                                case 51:
                                    mostatus = "Failure";
                                    break;
                                case 52:
                                    mostatus = "Failure";
                                    break;
                                case 53:
                                    mostatus = "Failure";
                                    break;
                                case 54:
                                    mostatus = "Failure";
                                    break;
                                case 55:
                                    mostatus = "Failure";
                                    break;
                                case 56:
                                    mostatus = "Failure";
                                    break;
                                case 57:
                                    mostatus = "Failure";
                                    break;
                                case 58:
                                    mostatus = "Failure";
                                    break;
                                case 59:
                                    mostatus = "Failure";
                                    break;
                                case 60:
                                    mostatus = "Failure";
                                    break;
                                case 61:
                                    mostatus = "Failure";
                                    break;
                                case 62:
                                    mostatus = "Failure";
                                    break;
                                case 63:
                                    mostatus = "Failure";
                                    break;
                                case 64:
                                    mostatus = "Band violation (attempt to transmit outside permitted frequency band)";
                                    break;
                                case 65:
                                    mostatus = "PLL lock failure; hardware error during attempted transmit";
                                    break;
                            }
                            // Written only when the value is non-null; a null "mo" leaves the
                            // previous label text in place.
                            staticForm.moStatusLabel.Text = mostatus;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("momsn"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;

                            // Shown verbatim; no parsing, so any text is accepted.
                            staticForm.moMSNLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("mt"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;

                            // convert Iridium MT status code 'source.Fields[i].Value' to string, "else" may contain error #
                            string mtstatus = "N/A";
                            // Same parse rule as for "mo": non-integer text throws here.
                            var status = int.Parse( source.Fields[i].Value.ToString() );
                            // Three mapped codes: 0, 1 and 2. Any other integer, e.g. 3, leaves
                            // mtstatus at "N/A".
                            switch ( status )
                            {
                                case 0:
                                    mtstatus = "No SBD message to receive from the GSS";
                                    break;
                                case 1:
                                    mtstatus = "SBD message successfully received from the GSS";
                                    break;
                                case 2:
                                    mtstatus = "An error occurred while attempting to perform a mailbox check or receive a message from the GSS";
                                    break;
                            }
                            staticForm.mtStatusLabel.Text = mtstatus;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("mtmsn"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // The MT sequence number is displayed as received.
                            staticForm.mtMSNLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("len"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;

                            // Shown verbatim as the length text; no conversion to a number.
                            staticForm.mtLengthLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("qd"))
                    {
                        // Accepted values are exactly the strings "0" and "1"; Equals is called on
                        // the value object, so anything else, including "2" or a non-string value,
                        // is shown as "Unavailable" and leaves mtQueuedLabel unchanged.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null &&
                            ((source.Fields[i].Value.Equals("0")) || (source.Fields[i].Value.Equals("1"))))
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // Parsing is safe from format errors here because the test above
                            // admits only "0" or "1": "0" shows "No", "1" shows "Yes".
                            switch (int.Parse(source.Fields[i].Value.ToString()))
                            {
                                case 0:
                                    staticForm.mtQueuedLabel.Text = "No";
                                    break;
                                case 1:
                                    staticForm.mtQueuedLabel.Text = "Yes";
                                    break;
                                default:
                                    staticForm.mtQueuedLabel.Text = "Unknown";
                                    break;
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("a"))
                    {
                        // Same acceptance rule as "qd": only the strings "0" and "1" reach the
                        // switch, anything else logs "Unavailable".
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null &&
                            ((source.Fields[i].Value.Equals("0")) || (source.Fields[i].Value.Equals("1"))))
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // "0" shows "SBDIX" and "1" shows "SBDIXA" on transmissionTypeLabel.
                            switch (int.Parse(source.Fields[i].Value.ToString()))
                            {
                                case 0:
                                    staticForm.transmissionTypeLabel.Text = "SBDIX";
                                    break;
                                case 1:
                                    staticForm.transmissionTypeLabel.Text = "SBDIXA";
                                    break;
                                default:
                                    staticForm.transmissionTypeLabel.Text = "Unknown";
                                    break;
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && (source.Fields[i].Name.Equals("lockout") || source.Fields[i].Name.Equals("timer")))
                    {
                        // "lockout" and "timer" share lockoutLabel; with both present the later
                        // field in Fields order sets the final text.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.lockoutLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("retries_left"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // The remaining-retries value is shown as received.
                            staticForm.retriesLabel.Text = source.Fields[i].Value.ToString();
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("signal"))
                    {
                        // This "signal" under subclass T is a numeric bar level, distinct from the
                        // yes/no "signal" handled under subclass S.
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // The text "no" is treated as level 0 and skips int.Parse, which would
                            // throw on it.
                            if (source.Fields[i].Value.Equals("no"))
                            {staticForm.signalLevelLabel.Text = "0";}
                            else
                            {
                            // Levels 0 to 5 become 0 to 100 in steps of 20; for example "3" shows
                            // "60". Non-numeric text other than "no" throws from int.Parse.
                            switch (int.Parse(source.Fields[i].Value.ToString()))
                            {
                                case 0:
                                    staticForm.signalLevelLabel.Text = "0";
                                    break;
                                case 1:
                                    staticForm.signalLevelLabel.Text = "20";
                                    break;
                                case 2:
                                    staticForm.signalLevelLabel.Text = "40";
                                    break;
                                case 3:
                                    staticForm.signalLevelLabel.Text = "60";
                                    break;
                                case 4:
                                    staticForm.signalLevelLabel.Text = "80";
                                    break;
                                case 5:
                                    staticForm.signalLevelLabel.Text = "100";
                                    break;
                                // Integers outside 0 to 5, such as 6 or -1, show "Data
                                // unavailable".
                                default:
                                    staticForm.signalLevelLabel.Text = "Data unavailable";
                                    break;
                            }
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "S")
            {
                // Same row sizing as the T branch; at least 4 slots whenever a field is processed.
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("pwr"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // Matching is case-sensitive: only lowercase "off" and "on" are
                            // recognised, so "ON" shows "Data unavailable". Because this runs
                            // after the unconditional "On" above, "off" here is what the user
                            // finally sees.
                            switch ((source.Fields[i].Value).ToString())
                            {
                                case "off":
                                    staticForm.IridiumPowerStateLabel.Text = "Off";
                                    break;
                                case "on":
                                    staticForm.IridiumPowerStateLabel.Text = "On";
                                    break;
                                default:
                                    staticForm.IridiumPowerStateLabel.Text = "Data unavailable";
                                    break;
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("radio"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // Four recognised lowercase states; "tx" and "rx" are spelled out as
                            // Transmitting and Receiving, anything else gives "Data unavailable".
                            switch ((source.Fields[i].Value).ToString())
                            {
                                case "off":
                                    staticForm.IridiumRadioStateLabel.Text = "Off";
                                    break;
                                case "on":
                                    staticForm.IridiumRadioStateLabel.Text = "On";
                                    break;
                                case "tx":
                                    staticForm.IridiumRadioStateLabel.Text = "Transmitting";
                                    break;
                                case "rx":
                                    staticForm.IridiumRadioStateLabel.Text = "Receiving";
                                    break;
                                default:
                                    staticForm.IridiumRadioStateLabel.Text = "Data unavailable";
                                    break;
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("signal"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                            // Only lowercase "no" and "yes" are recognised; other text shows "Data
                            // unavailable" on IridiumSignalStateLabel.
                            switch ((source.Fields[i].Value).ToString())
                            {
                                case "no":
                                    staticForm.IridiumSignalStateLabel.Text = "No";
                                    break;
                                case "yes":
                                    staticForm.IridiumSignalStateLabel.Text = "Yes";
                                    break;
                                default:
                                    staticForm.IridiumSignalStateLabel.Text = "Data unavailable";
                                    break;
                            }
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "R")
            {
                // Only the "int" field is handled for subclass R; it is logged to the grid with no
                // label change.
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("int"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "F")
            {
                // Only the "flush" field is handled for subclass F; it is logged to the grid, with
                // null shown as "Unavailable".
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("flush"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        if (source.Fields[i].Value != null)
                        {
                            row[currRow + 3] = source.Fields[i].Value;
                        }
                        else
                        {
                            row[currRow + 3] = "Unavailable";
                        }
                        staticForm.IridiumInfoDGV.Rows.Add(row);
                    }
                }
            }
        }
        /// <summary>
        /// Handles "GS" class traces for subclasses EP, HC and DCM, logging whitelisted field names
        /// to GSatTrackInfoDGV. Unlike ProcessI it sets no labels and does nothing for other
        /// subclasses.
        /// </summary>
        private static void ProcessGS(ParsedTraceData source)
        {
            if (source.Subclass != null && source.Subclass == "EP")
            {
                // Row layout matches ProcessI: slot 0 is a timestamp taken once, slots 1 to 3 are
                // refilled per matched field.
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null)
                    {
                        // Five recognised names for subclass EP; every other field name is
                        // ignored.
                        if (source.Fields[i].Name.Equals("pos_enc") || source.Fields[i].Name.Equals("msg_enc") ||
                            source.Fields[i].Name.Equals("alt_enc") || source.Fields[i].Name.Equals("seconds_enc") ||
                            source.Fields[i].Name.Equals("hrs_enc"))
                        {
                            row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                            row[currRow + 2] = source.Fields[i].Name;
                            // The value goes in unchanged; there is no "Unavailable" substitution
                            // here, so a null value leaves an empty-valued cell.
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.GSatTrackInfoDGV.Rows.Add(row);
                        }
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "HC")
            {
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null)
                    {
                        // The last test uses Contains rather than Equals, so any name with
                        // "param_set_" anywhere in it matches, e.g. both "param_set_1" and
                        // "x_param_set_1".
                        if (source.Fields[i].Name.Equals("warn") || source.Fields[i].Name.Equals("err") ||
                            source.Fields[i].Name.Equals("hmac") || source.Fields[i].Name.Equals("pass") ||
                            source.Fields[i].Name.Equals("lua_cmd") || source.Fields[i].Name.Equals("text_message") ||
                            source.Fields[i].Name.Contains("param_set_"))
                        {
                            row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                            row[currRow + 2] = source.Fields[i].Name;
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.GSatTrackInfoDGV.Rows.Add(row);
                        }
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "DCM")
            {
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null)
                    {
                        // For subclass DCM only "err", "len" and "aes_ccm" are logged.
                        if (source.Fields[i].Name.Equals("err") || source.Fields[i].Name.Equals("len") ||
                            source.Fields[i].Name.Equals("aes_ccm"))
                        {
                            row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                            row[currRow + 2] = source.Fields[i].Name;
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.GSatTrackInfoDGV.Rows.Add(row);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles "E" class traces, logging selected fields of subclasses T and SHK to AESInfoDGV
        /// with no label updates.
        /// </summary>
        private static void ProcessE(ParsedTraceData source)
        {
            if (source.Subclass != null && source.Subclass == "T")
            {
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null)
                    {
                        // Either name produces its own row; a trace with both adds two rows with
                        // the same timestamp.
                        if (source.Fields[i].Name.Equals("invalidKey") || source.Fields[i].Name.Equals("invalidIV"))
                        {
                            row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                            row[currRow + 2] = source.Fields[i].Name;
                            row[currRow + 3] = source.Fields[i].Value;
                            staticForm.AESInfoDGV.Rows.Add(row);
                        }
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "SHK")
            {
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    // For subclass SHK only the "key" field is logged, with its value placed in
                    // the grid unchanged.
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("key"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        row[currRow + 3] = source.Fields[i].Value;
                        staticForm.AESInfoDGV.Rows.Add(row);
                    }
                }
            }
        }
        /// <summary>
        /// Only subclass "P" is acted on, by handing the whole trace to ProcessSP; any other
        /// subclass of this class is dropped without effect.
        /// </summary>
        private static void ProcessS(ParsedTraceData source)
        {
            if (source.Subclass != null && source.Subclass == "P")
            {
                ProcessSP(source);
            }
        }
        /// <summary>
        /// Handles "L" class traces: for subclass S it logs the "mask" field and passes its numeric
        /// value to ProcessLEDMask.
        /// </summary>
        private static void ProcessL(ParsedTraceData source)
        {
            if (source.Subclass != null && source.Subclass == "S")
            {
                object[] row = new object[source.Fields.Length + 3];
                int currRow = 0;
                row[currRow] = DateTime.Now.ToLongTimeString();

                for (int i = 0; i < source.Fields.Length; i++)
                {
                    if (source.Fields[i].Name != null && source.Fields[i].Name.Equals("mask"))
                    {
                        row[currRow + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[currRow + 2] = source.Fields[i].Name;
                        row[currRow + 3] = source.Fields[i].Value;
                        // Int32Converter takes decimal text and also hex written with a 0x prefix,
                        // so "12" and "0xC" both pass 12. This call runs before the grid row is
                        // added, so text it cannot convert throws and no row appears for that
                        // field.
                        ProcessLEDMask((int)new Int32Converter().ConvertFromString(source.Fields[i].Value.ToString()));
                        // The row is added only after ProcessLEDMask returns.
                        staticForm.LEDInfoDGV.Rows.Add(row);
                    }
                }
            }
        }

        /// <summary>
        /// Asks the device to clear one cached MT message by number, by building a command line and
        /// passing it to the "writeToSerial" delegate. For messageNum 5 the text sent is
        /// "cache.clearcache(cache.MT,5)\n", ending in a newline.
        /// </summary>
        private void removeMTMsg(int messageNum)
        {
            // The key looked up in ToMicroCommands; the command is sent only if an entry with
            // exactly this name exists.
            const string commandName = "writeToSerial";
            try
            {
                // When no "writeToSerial" entry exists, nothing is sent and no message is shown,
                // so the caller gets no sign the removal did not happen.
                if (ToMicroCommands.ContainsKey(commandName))
                    ToMicroCommands[commandName]((string.Format("cache.clearcache(cache.MT,{0})\n",
                        messageNum)));
            }
            catch (Exception ex)
            {
                // Any exception thrown by the delegate is caught and shown in a message box with
                // the message number and the full exception text on the next line; it is not
                // rethrown.
                MessageBox.Show(string.Format("{0} {1}\n{2}", "Error occured while attempting to remove message#",
                    messageNum, ex.ToString()));
            }
        }
    }
}
