/*
 * Turns parsed device trace records into rows on the form's grids and text on its status labels,
 * through five static handlers for Bluetooth, IO, main, U and accelerometer records. Each handler
 * branches on the record's Subclass and walks its Fields array. For each field name it recognizes,
 * it fills a row array with a timestamp, the description looked up in TraceSubclassesDescriptions
 * for the subclass, the field name and its value, then adds the row to that handler's grid. Some
 * fields also set a label, either to the raw value or to a word picked by a switch. Every handler
 * reaches the controls through the static staticForm reference, so that reference must be set
 * before any handler runs.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WELLANO.GSatMircoTraceParser;
using System.Management;
using System.Security.Cryptography;

namespace WELLANO.GSatMicroToolkit
{   //
    // GSatMicroToolkitMainForm class definition.
    //
    public partial class GSatMicroToolkitMainForm : Form
    {
        //
        // Trace handler for Bluetooth events and errors
        //
        private static void ProcessBT(ParsedTraceData source)
        {
            // Only subclasses T, P and C are handled here, and a record with any other or a null
            // subclass changes nothing on the form. In every branch, a field whose name the branch
            // does not test adds no row.
            if ((source.Subclass != null) && (source.Subclass == "T"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                // Slot 0 holds the time, slot 1 the subclass description, slot 2 the field name
                // and slot 3 the value. The length Fields.Length + 3 leaves room for index 3
                // whenever the loop body runs, since that needs at least one field: one field
                // gives four slots. With zero fields the array has three slots and nothing past
                // index 0 is written. Slots beyond 3 stay null.
                object[] row = new object[source.Fields.Length + 3];

                // The timestamp is taken once per record, so every row added from this record
                // carries the same time even though slots 1 to 3 are refilled for each field.
                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // The same array is reused for every matched field. Each Rows.Add call builds
                    // a new grid row from the array's current values, so overwriting slots 1 to 3
                    // for the next field does not alter rows already added.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("bluetooth"))
                    {
                        // The description is looked up by the subclass string, here T, so slot 1
                        // describes the kind of record rather than the field.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // The label keeps only the latest bluetooth value, while the grid keeps
                        // one row for each occurrence.
                        staticForm.BLEStatusLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.BLEInfoDGV.Rows.Add(row);
                    }
                    // This is a separate if rather than an else-if, but one name cannot equal both
                    // strings, so at most one of the two blocks runs for a field.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("module_configured"))
                    {
                        // A module_configured field adds a grid row only and changes no label.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.BLEInfoDGV.Rows.Add(row);
                    }
                }
                 
                
            }
            //
            // Check for other fields of interest
            //
            else if ((source.Subclass != null) && (source.Subclass == "P"))
            {
                //
                // Variables definition
                //

                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // For subclass P, an err field sets the error label and adds a row, while
                    // pairable or unpairable fields add a row only.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("err"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // BLEErrorLabel is also written by subclass C, so it shows whichever err
                        // value arrived last across both subclasses.
                        staticForm.BLEErrorLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.BLEInfoDGV.Rows.Add(row);
                    }


                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("pairable") || source.Fields[idx].Name.Equals("unpairable")))
                    {
                        // Both names share one block, and slot 2 keeps the actual name, so the
                        // grid shows which of the two was seen.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.BLEInfoDGV.Rows.Add(row);
                    }
                 
                }
            }
            else if ((source.Subclass != null) && ((source.Subclass == "C")))
            {
                //
                // Variables definition
                //

                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // Subclass C looks only at err fields and updates the same error label as
                    // subclass P.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("err"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.BLEErrorLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.BLEInfoDGV.Rows.Add(row);
                    }

                }

            }

    }
        //
        // Trace handler for GPIO events, errors and interruptions
        //
        private static void ProcessIO(ParsedTraceData source)
        {
            // Only subclass T is handled, and any other subclass, including null, leaves the form
            // unchanged. All rows from this handler go to IOInfoDGV.
            if ((source.Subclass != null) && (source.Subclass == "T"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("alert"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // The switch compares the exact lowercase text. "off" and "on" become Off
                        // and On, and anything else, such as "ON", shows Unknown, while the grid
                        // row still keeps the raw value.
                        switch (source.Fields[idx].Value.ToString())
                        {
                            case "off":
                            {
                                staticForm.GPIOAlertStatusLabel.Text = "Off";
                                break;
                            }
                            case "on":
                            {
                                staticForm.GPIOAlertStatusLabel.Text = "On";
                                break;
                            }
                            default:
                            {
                                staticForm.GPIOAlertStatusLabel.Text = "Unknown";
                                break;
                            }
                        }
                        // The row is added for every alert value, including one shown as Unknown
                        // on the label.
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }



                    // This chain is separate from the alert test above. Because alert matches none
                    // of the names below, each field still reaches at most one block.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("chkin"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // The check-in label shows the raw value text with no mapping.
                        staticForm.GPIOCheckInLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("pwr"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // The power status label also shows the raw value text.
                        staticForm.GPIOPowerStatLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("led"))
                    {
                        // led and desc fields add grid rows only and set no label.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("wk_reason"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                    
                        // The value text must parse as an integer for int.Parse. Codes 0 through 8
                        // pick a fixed label text, and any other integer, such as 9 or -1, shows
                        // Unknown. For example, a value of "3" sets the label to RTC. Text that is
                        // not an integer makes int.Parse throw before the row is added.
                        switch (int.Parse(source.Fields[idx].Value.ToString()))
                        {
                            case 0:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Powerup";
                                break;
                            }
                            case 1:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Reset pin";
                                break;
                            }
                            case 2:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Wake pin";
                                break;
                            }
                            case 3:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "RTC";
                                break;
                            }
                            case 4:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "External power";
                                break;
                            }
                            case 5:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "IO";
                                break;
                            }
                            case 6:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Watchdog";
                                break;
                            }
                            case 7:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "On";
                                break;
                            }
                            case 8:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Bluetooth";
                                break;
                            }
                            default:
                            {
                                staticForm.GPIOWakeupResLabel.Text = "Unknown";
                                break;
                            }
                        }

                        // The row is added after the label is set, and slot 3 holds the raw code,
                        // so the grid shows the number while the label shows the word.
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("desc"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("pwr_btn_down"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // The power label is set to the field name itself, and the time label gets
                        // the value with "ms." appended, so a value of 250 shows as 250ms.
                        staticForm.GPIOPowerLabel.Text = source.Fields[idx].Name;
                        staticForm.GPIOPowerTimeLabel.Text = source.Fields[idx].Value.ToString() + "ms.";
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("chk_btn_down"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // Unlike the power and config cases, this case sets only the time label
                        // and leaves GPIOCheckInLabel, which chkin fields set, unchanged.
                        staticForm.GPIOCheckInTimeLabel.Text = source.Fields[idx].Value.ToString() + "ms.";
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("cfg_btn_down"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // As with the power button, the config label gets the field name and the
                        // time label gets the value followed by "ms.".
                        staticForm.GPIOConfigLabel.Text = source.Fields[idx].Name;
                        staticForm.GPIOConfigTimeLabel.Text = source.Fields[idx].Value.ToString() + "ms.";
                        staticForm.IOInfoDGV.Rows.Add(row);
                    }
                }
            }

        }
        //
        // Trace handler for general events and errors, as well as for management messages and GPS status
        //
        private static void ProcessM(ParsedTraceData source)
        {
            if ((source.Subclass != null) && (source.Subclass == "SH"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // A field with a null name or value is skipped here and adds no row.
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Value != null))
                    {
                        // Since SH does not filter by name, the grid shows the whole record as one
                        // row per field.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;

                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if ((source.Subclass != null) && (source.Subclass == "T"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    
                    // mv and thresh fields add rows only, and the alert field also sets
                    // MainInfoAlertLabel.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("mv"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("thresh"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("alert"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // Only "on" and "single" have label texts, and any other value shows
                        // Unknown.
                        switch (source.Fields[idx].Value.ToString())
                        {
                            case ("on"):
                            {
                                staticForm.MainInfoAlertLabel.Text = "On";
                                break;
                            }
                            case ("single"):
                            {
                                staticForm.MainInfoAlertLabel.Text = "Single";
                                break;
                            }
                            default:
                            {
                                staticForm.MainInfoAlertLabel.Text = "Unknown";
                                break;
                            }
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if ((source.Subclass != null) && (source.Subclass == "I"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];
                // For subclass I, the version fields put their raw value on a label, and the init
                // and error fields map known values to label words.
                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("el_version"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.MainInfoeLuaVerLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("gs_version"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // MainInfoGSatMicroVerLabel is also set by gs_version in subclass RP, so
                        // it shows the latest version seen in either subclass.
                        staticForm.MainInfoGSatMicroVerLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("init"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // Known stage names map to capitalized words; for example "bat" shows
                        // Battery, and any other text shows Unknown. When a record holds several
                        // init fields, each overwrites the label, so the last one stays visible
                        // while each gets its own row.
                        switch (source.Fields[idx].Value.ToString())
                        {
                            case ("filesystem"):
                                {
                                    staticForm.MainInfoInitLabel.Text = "Filesystem";
                                    break;
                                }
                            case ("bat"):
                                {
                                    staticForm.MainInfoInitLabel.Text = "Battery";
                                    break;
                                }
                            case ("settings"):
                                {
                                    staticForm.MainInfoInitLabel.Text = "Settings";
                                    break;
                                }
                            case ("led"):
                                {
                                    staticForm.MainInfoInitLabel.Text = "Led";
                                    break;
                                }
                            case ("sensors"):
                                {
                                    staticForm.MainInfoInitLabel.Text = "Sensors";
                                    break;
                                }
                            default:
                            {
                                staticForm.MainInfoInitLabel.Text = "Unknown";
                                break;
                            }
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("error"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // Only "filesystem" has a word here. Every other error value shows Unknown
                        // on the label, while the grid row keeps the raw text.
                        switch (source.Fields[idx].Value.ToString())
                        {
                            case ("filesystem"):
                            {
                                staticForm.MainInfoErrorLabel.Text = "Filesystem";
                                break;
                            }
                            default:
                            {
                                staticForm.MainInfoErrorLabel.Text = "Unknown";
                                break;
                            }
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }

            }
            }
            else if ((source.Subclass != null) && (source.Subclass == "RP"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                // For subclass RP, password and err fields go through one switch to
                // MainInfoPswdLabel, and gs_version updates the version label.
                row[dgv_row] = DateTime.Now.ToLongTimeString();
                //
                // Check password status
                //
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // password and err share the same label, so whichever comes later in Fields
                    // decides what the label finally shows.
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("password") || source.Fields[idx].Name.Equals("err")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // Three known codes become readable text. Any other value is shown as it
                        // is, unlike the other switches in this file, whose defaults show Unknown.
                        switch (source.Fields[idx].Value.ToString())
                        {
                            case ("already_set"):
                                {
                                    staticForm.MainInfoPswdLabel.Text = "Already set";
                                    break;
                                }
                            case ("generation_failed"):
                                {
                                    staticForm.MainInfoPswdLabel.Text = "Generation failed";
                                    break;
                                }
                            case ("couldn't_get_info"):
                                {
                                    staticForm.MainInfoPswdLabel.Text = "Couldn't get info";
                                    break;
                                }
                            default:
                                {
                                    staticForm.MainInfoPswdLabel.Text = source.Fields[idx].Value.ToString();
                                    break;
                                }
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    // This is a separate if rather than an else-if, but gs_version cannot also
                    // equal password or err, so a field still adds at most one row.
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("gs_version"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.MainInfoGSatMicroVerLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                }
            }
        }
        //
        // Trace handler for main events, errors and configuration changes
        //
        private static void ProcessU(ParsedTraceData source)
        {
            // Handles subclass P and records with no subclass. Only subclass P adds grid rows.
            if ((source.Subclass != null) && (source.Subclass == "P"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // Only sleep and sleep_time fields add rows, and they set no label.
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("sleep") || source.Fields[idx].Name.Equals("sleep_time")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                }
            }

            else if ((source.Subclass == null) && (source.Fields.Length != 0))
            {

                // With no subclass, no grid row is added. The loop writes each field's value to
                // AutorunLastMsgLabel in turn, so only the last field's value stays visible;
                // fields with values a, b, c leave the label showing c. Field names are not
                // checked here.
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    staticForm.AutorunLastMsgLabel.Text = source.Fields[idx].Value.ToString();

                }
            }
        }
        //
        // Trace handler for accelerometer events, errors and interruptions
        //
        private static void ProcessA(ParsedTraceData source)
        {
            // Handles subclasses T, S and E, plus records with no subclass, and every row goes to
            // AccelInfoDGV. Branch T scales raw magnetic and acceleration readings into units
            // before display.
            if ((source.Subclass != null) && (source.Subclass == "T"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("buf"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("INT1src") || source.Fields[idx].Name.Equals("hd") || source.Fields[idx].Name.Equals("INT2src") || source.Fields[idx].Name.Equals("INT1_THS_A") || source.Fields[idx].Name.Equals("INT2_THS_A") || source.Fields[idx].Name.Equals("CTRL_REG1_A") || source.Fields[idx].Name.Equals("CTRL_REG2_A") || source.Fields[idx].Name.Equals("CTRL_REG3_A") || source.Fields[idx].Name.Equals("CTRL_REG4_A") || source.Fields[idx].Name.Equals("CTRL_REG6_A") || source.Fields[idx].Name.Equals("STATUS_REG_A") || source.Fields[idx].Name.Equals("INT1_CFG_A") || source.Fields[idx].Name.Equals("INT1_DURATION_A") || source.Fields[idx].Name.Equals("REFERENCE_REG_A") || source.Fields[idx].Name.Equals("minPower")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("mx") || source.Fields[idx].Name.Equals("my")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;

                        // The parsed number is divided by conv_value and rounded to dec_num
                        // decimal places, and then the unit is appended. For example, 550 gives
                        // 550 / 1100 = 0.5, shown as "0.5 gauss", and 1234 gives 1.121818...,
                        // rounded to 1.1218.
                        Int32 conv_value = 1100;
                        Int32 dec_num = 4;
                        double temp_mx_my = 0;
                        // TryParse and the later conversion of the rounded double to text both use
                        // the current culture, so the decimal separator read from the value and
                        // written to the grid follows the machine's settings.
                        Double.TryParse(source.Fields[idx].Value.ToString(), out temp_mx_my);

                        // Every value that parses is scaled, negative ones too. Zero and
                        // unparseable values stay as the raw text, because TryParse leaves the
                        // value at 0 on failure.
                        if (temp_mx_my != 0)
                        {
                            row[(dgv_row + 3)] = Math.Round(temp_mx_my / conv_value, dec_num) + " gauss";
                        }
                        else
                        {
                            // The unit is appended to the original text, so 0 shows as "0 gauss"
                            // and text that does not parse, such as "n/a", shows as "n/a gauss".
                            row[(dgv_row + 3)] = source.Fields[idx].Value + " gauss";
                        }
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("mz"))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;

                        // The z axis uses its own divisor, so 490 becomes 490 / 980 = 0.5 gauss.
                        Int32 conv_value = 980; 
                        Int32 dec_num = 4;
                        double temp_mz = 0;
                        Double.TryParse(source.Fields[idx].Value.ToString(), out temp_mz);

                        // As with x and y, a value that is zero or unparseable is shown as the
                        // raw text.
                        if (temp_mz != 0)
                        {
                           row[(dgv_row + 3)] = Math.Round(temp_mz / conv_value, dec_num) + " gauss";
                        }
                        else
                        {
                            row[(dgv_row + 3)] = source.Fields[idx].Value + " gauss";
                        }
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("ax") || source.Fields[idx].Name.Equals("ay") || source.Fields[idx].Name.Equals("az")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;

                        // Acceleration uses divisor 16384 and the unit G. For example, 8192 shows
                        // as 0.5 G, and 1234 gives 0.075317..., rounded to 0.0753 G.
                        Int32 conv_value = 16384;
                        Int32 dec_num = 4;
                        double temp_ax_ay_az = 0;
                        Double.TryParse(source.Fields[idx].Value.ToString(), out temp_ax_ay_az);

                        // Zero and unparseable readings are shown unscaled, followed by the
                        // unit.
                        if (temp_ax_ay_az != 0)
                        {
                            row[(dgv_row + 3)] = Math.Round(temp_ax_ay_az / conv_value, dec_num) + " G";
                        }
                        else
                        {
                            row[(dgv_row + 3)] = source.Fields[idx].Value + " G";
                        }
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Equals("immediateTX"))
                    {
                        // immediateTX adds its raw value as a row with no scaling and no label.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;

                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && source.Fields[idx].Name.Contains("pendingTX"))
                    {
                        // This block is reached for any name that contains pendingTX, since the
                        // test uses Contains rather than Equals. Slot 2 keeps the full name, so
                        // such fields stay told apart in the grid.
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name; 
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }

                }
            }
            else if ((source.Subclass != null) && (source.Subclass == "S"))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // For subclass S, each of the four names sets a label to its raw value and
                    // adds a row.
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("sensors")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelSensorsLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }

                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("or")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelOrientLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }

                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("accel")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // accel and mag both write AccelStatLabel, so when a record carries both,
                        // the one later in Fields decides the label.
                        staticForm.AccelStatLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                    else if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("mag")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelStatLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if ((source.Subclass != null) && source.Subclass == "E")
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    // Subclass E looks only at err fields.
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("err")))
                    {
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions[source.Subclass];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        staticForm.AccelErrorLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }


                }
            }
                //
                // Retrieve general failures
                //
            else if ((source.Subclass == null) && (source.Fields != null))
            {
                //
                // Variables definition
                //
                int dgv_row = 0;
                // This branch is reached only when the subclass is null and Fields is set, and
                // like E it takes only err fields.
                object[] row = new object[source.Fields.Length + 3];

                row[dgv_row] = DateTime.Now.ToLongTimeString();
                for (int idx = 0; idx < source.Fields.Length; idx++)
                {
                    if ((source.Fields[idx].Name != null) && (source.Fields[idx].Name.Equals("err")))
                    {
                        // The subclass is null in this branch, so the row is described as an error,
                        // as in subclass "E".
                        row[(dgv_row + 1)] = TraceSubclassesDescriptions["E"];
                        row[(dgv_row + 2)] = source.Fields[idx].Name;
                        row[(dgv_row + 3)] = source.Fields[idx].Value;
                        // AccelErrorLabel is shared with subclass E, so it shows the latest err
                        // value from either branch.
                        staticForm.AccelErrorLabel.Text = source.Fields[idx].Value.ToString();
                        staticForm.AccelInfoDGV.Rows.Add(row);
                    }

                }
            }
        }
    }
}
