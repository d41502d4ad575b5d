/*
 * Turns parsed G and B trace records into display updates on the main form, reached through the
 * static staticForm reference. Each callback branches on the record's Subclass and then walks its
 * Fields array. Some branches first collect named fields into a dictionary and hand parsed values
 * to Update* helpers. The others add one grid row per recognised field name, as time, subclass
 * description, field name and value, and copy selected values into status labels. G records feed
 * GNSSInfoDGV and the GNSS labels; B records feed BatteryInfoDGV, MainInfoDGV and the power and
 * battery labels.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Windows.Forms;


using WELLANO.GSatMircoTraceParser;
using WELLANO.GSatMicroToolkit.Properties;

namespace WELLANO.GSatMicroToolkit
{
	public partial class GSatMicroToolkitMainForm : Form
	{
		#region Parser Callbacks
		/// <summary>
		/// Handles one G trace record by picking a branch from Subclass, which is compared
		/// case-sensitively, so a null or unrecognised subclass falls through every branch and
		/// changes nothing. Field names are matched exactly and case-sensitively too; a field whose
		/// name matches no branch is skipped without a row.
		/// </summary>
		static void ProcessG(ParsedTraceData source)
		{
            // While this flag is set, G records are dropped before the timer restart, so they
            // neither touch the display nor delay the timer.
            if(staticForm.firstStartMicroShowSat)
            {
                return;
            }

            // Stop followed by Start restarts the timer's interval. It therefore elapses only
            // after a full interval passes with no G record arriving.
            staticForm.gnssUpdateCtrlTimer.Stop();
            staticForm.gnssUpdateCtrlTimer.Start();

            // Position records are reduced to a name-to-string dictionary first, so every lookup
            // below is by key and no longer depends on field order.
            if (source.Subclass != null && source.Subclass == "P")
            {
                // Fields with a null name are skipped. Each value is stored as its ToString text.
                // Add throws on a repeated field name, and ToString throws on a null Value, so
                // either stops the whole record.
                var fieldsDictionary = new Dictionary<string, object>();
                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null)
                    {
                        fieldsDictionary.Add(source.Fields[index].Name, source.Fields[index].Value.ToString());
                    }
                }

                // Latitude and longitude are only forwarded as a pair. If either key is missing,
                // the position update is skipped while the other fields below are still applied.
                // Double.Parse uses the current culture's number format.
                if (fieldsDictionary.ContainsKey("lat") && !fieldsDictionary["lat"].Equals(null) &&
                    fieldsDictionary.ContainsKey("lon") && !fieldsDictionary["lon"].Equals(null))
                {
                    UpdatePositionInfo(Double.Parse(fieldsDictionary["lat"].ToString()), Double.Parse(fieldsDictionary["lon"].ToString()));
                }

                // Each optional key is handled on its own, so a record with only "a" and "s"
                // updates altitude and speed and leaves heading and date untouched.
                if (fieldsDictionary.ContainsKey("a") && !fieldsDictionary["a"].Equals(null))
                {
                    UpdateAltitude(Double.Parse(fieldsDictionary["a"].ToString()));
                }

                if (fieldsDictionary.ContainsKey("c") && !fieldsDictionary["c"].Equals(null))
                {
                    UpdateHeading(Double.Parse(fieldsDictionary["c"].ToString()));
                }

                if (fieldsDictionary.ContainsKey("s") && !fieldsDictionary["s"].Equals(null))
                {
                    UpdateSpeed(Double.Parse(fieldsDictionary["s"].ToString()));
                }

                if (fieldsDictionary.ContainsKey("d") && !fieldsDictionary["d"].Equals(null))
                {
                    // The "d" value goes on as its raw string, with no parsing here.
                    UpdateDatetime(fieldsDictionary["d"]);
                }

                // The fix status needs both "nv" and "f". One without the other updates nothing.
                if (fieldsDictionary.ContainsKey("nv") && !fieldsDictionary["nv"].Equals(null)
                 && fieldsDictionary.ContainsKey("f") && !fieldsDictionary["f"].Equals(null))
                {
                    UpdateFixStatus(fieldsDictionary["nv"], fieldsDictionary["f"]);
                }

                // Runs once per P record after the individual updates, even when none of the keys
                // above were present.
                staticForm.GSatMicroPositionUpdated();
            }
            else if (source.Subclass != null && source.Subclass == "M")
            {
                // Builds the same string dictionary as the P branch, with the same skip and throw
                // rules for unnamed, null-valued or repeated fields.
                var fieldsDictionary = new Dictionary<string, object>();
                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null)
                    {
                        fieldsDictionary.Add(source.Fields[index].Name, source.Fields[index].Value.ToString());
                    }
                }

                // The indexer lookups throw if any of x, y, z or h is absent, so the measure is
                // only processed from a complete record. x, y and z must parse as integers and h
                // as a double.
                ProcessNewMeasure(Int32.Parse(fieldsDictionary["x"].ToString()),
                                  Int32.Parse(fieldsDictionary["y"].ToString()),
                                  Int32.Parse(fieldsDictionary["z"].ToString()),
                                  Double.Parse(fieldsDictionary["h"].ToString()),
                                  Int32.Parse(fieldsDictionary["z"].ToString())
                                 );
            }
            else if (source.Subclass != null && source.Subclass == "T")
            {
                // Row layout for every grid branch below: slot 0 holds the time, slot 1 the
                // subclass description, slot 2 the field name and slot 3 the value. The array is
                // sized Fields.Length + 3, so with 2 fields it has 5 slots, slots 0 to 3 are
                // filled, and slot 4 stays null.
                object[] row = new object[source.Fields.Length + 3];
                // fieldIndex is never changed, so the offsets +1 to +3 always address the same
                // fixed slots.
                int fieldIndex = 0;
                // The time is taken once per record, so every row added from this record shows the
                // same time.
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    // These three names share one handler whose numeric code is mapped to a fixed
                    // display string.
                    if (source.Fields[index].Name != null && (source.Fields[index].Name.Equals("start_strategy") || source.Fields[index].Name.Equals("strategy_store") || source.Fields[index].Name.Equals("strat")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            // The value must parse as an integer or Int32.Parse throws. Tracing
                            // the switch: 0 gives "19200", 1 gives "115200", 2 gives "9600", and 7
                            // falls to "Unknown".
                            switch (Int32.Parse(source.Fields[index].Value.ToString()))
                            {
                                case 0:
                                    row[fieldIndex + 3] = "19200";
                                    break;

                                case 1:
                                    row[fieldIndex + 3] = "115200";
                                    break;

                                case 2:
                                    row[fieldIndex + 3] = "9600";
                                    break;

                                default:
                                    row[fieldIndex + 3] = "Unknown";
                                    break;
                            }
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        // One row is added per matching field. The same array is reused for the
                        // next match, which overwrites slots 1 to 3 while keeping the time in slot
                        // 0.
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("int"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("simple_start"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("epf"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("gps"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // "gps" and "hdop" both write GNSSStatusLabel, so when a record
                            // carries both, the one later in field order is what stays on the
                            // label.
                            staticForm.GNSSStatusLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("hdop"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // The hdop text goes to UpdateHDOPInfo unparsed, as a string, as well
                            // as to the grid and the status label.
                            UpdateHDOPInfo(source.Fields[index].Value.ToString());
                            staticForm.GNSSStatusLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("thdop"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("hotstart"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // The match is exact and case-sensitive: "yes" shows "Yes", while
                            // "Yes" or "1" falls to the default and shows "Data unavailable".
                            switch(source.Fields[index].Value.ToString())
                            {
                                case "no":
                                    staticForm.GNSSHotStartLabel.Text = "No";
                                    break;

                                case "yes":
                                    staticForm.GNSSHotStartLabel.Text = "Yes";
                                    break;

                                default:
                                    staticForm.GNSSHotStartLabel.Text = "Data unavailable";
                                    break;
                            }
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("POLL"))
                    {
                        // A POLL field puts its own name in the description column instead of the
                        // subclass description, and fills name and value with "N/A". Its value is
                        // never read.
                        row[fieldIndex + 1] = source.Fields[index].Name;
                        row[fieldIndex + 2] = "N/A";
                        row[fieldIndex + 3] = "N/A";
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "LT")
            {
                // LT records show values only for "NA" and "len". Every other named field still
                // gets a row, with "N/A" as its value.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null &&
                        (source.Fields[index].Name.Equals("NA") || source.Fields[index].Name.Equals("len")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null)
                    {
                        // This catch-all means any named LT field produces a row, so the row count
                        // equals the number of named fields.
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        row[fieldIndex + 3] = "N/A";
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "SS")
            {
                // Only "constraints" and "lna" produce rows here. Other fields of an SS record are
                // ignored.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && 
                        (source.Fields[index].Name.Equals("constraints") || source.Fields[index].Name.Equals("lna")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "H")
            {
                // H records drive three labels: "p" sets the P-timer label, "s" the state label
                // and "ehpe" the EHPE label. "hfull" and the he_ fields only add grid rows.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("p"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // The label shows the raw value text, with no formatting or parsing.
                            staticForm.GNSSPtimerLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("s"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // Here the name "s" belongs to the H subclass. It is independent of
                            // the "s" key handled in the P branch.
                            staticForm.GNSSStateLabel.Text = source.Fields[index].Value.ToString();             
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("ehpe"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            staticForm.GNSSEhpeLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("hfull"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && 
                            (source.Fields[index].Name.Equals("he_20") || source.Fields[index].Name.Equals("he_15") ||
                             source.Fields[index].Name.Equals("he_10") || source.Fields[index].Name.Equals("he_5")))
                    {
                        // The four he_ names are listed exactly, so any other he_ suffix matches
                        // no branch and gets no row.
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "E")
            {
                // Only "sid" is shown from E records.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("sid"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "N")
            {
                // N records match four names. Each match overwrites GNSSNotificationLabel, so the
                // label ends up showing the last of them in field order.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && (source.Fields[index].Name.Equals("sub")    || 
                                                              source.Fields[index].Name.Equals("id")     ||
                                                              source.Fields[index].Name.Equals("idsub")  ||
                                                              source.Fields[index].Name.Equals("code")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            staticForm.GNSSNotificationLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "UT")
            {
                // Only "offset" is shown from UT records.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("offset"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "D")
            {
                // Only "hz" is shown from D records.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("hz"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "SM")
            {
                // SM records show "mode" and "bd". Only "mode" also updates a label.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("mode"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // Exact, case-sensitive mapping: "bin" shows "Binary", "nmea" shows
                            // "NMEA", and anything else, for example "BIN", shows "Unknown".
                            switch (source.Fields[index].Value.ToString())
                            {
                                case "bin":
                                    staticForm.GNSSOutputModeLabel.Text = "Binary";
                                    break;

                                case "nmea":
                                    staticForm.GNSSOutputModeLabel.Text = "NMEA";
                                    break;

                                default:
                                    staticForm.GNSSOutputModeLabel.Text = "Unknown";
                                    break;
                            }
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("bd"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "S")
            {
                // S records are checked against the named branches in order. Any named field that
                // matches none of them reaches the broad condition at the end.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("pwr"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // Only "off", "hibernate" and "shutdown" map to their own label text.
                            // Any other value shows "Data unavailable" on the label, while the
                            // grid still gets the raw value.
                            switch(source.Fields[index].Value.ToString())
                            {
                                case "off":
                                    staticForm.GNSSPowerStateLabel.Text = "Off";
                                    break;

                                case "hibernate":
                                    staticForm.GNSSPowerStateLabel.Text = "Hibernate";
                                    break;

                                case "shutdown":
                                    staticForm.GNSSPowerStateLabel.Text = "Shutdown";
                                    break;

                                default:
                                    staticForm.GNSSPowerStateLabel.Text = "Data unavailable";
                                    break;
                            }
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("init"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("gps"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // This writes the same GNSSStatusLabel as the T branch's "gps" and
                            // "hdop" fields, so the most recent record of either subclass decides
                            // its text.
                            staticForm.GNSSStatusLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && (source.Fields[index].Name.Equals("t_valid") || source.Fields[index].Name.Equals("t_settled")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // "t_valid" and "t_settled" write the same label, so when both are
                            // present the one later in field order wins.
                            staticForm.GNSSTimeAwakeLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && (source.Fields[index].Name.Contains("G") || 
                                                                   !source.Fields[index].Name.Contains("L") || 
                                                                   !source.Fields[index].Name.Contains("S") || 
                                                                   (!source.Fields[index].Name.Contains("U") && !source.Fields[index].Value.ToString().Contains(","))))
                    {
                        // A name passes when it contains "G", or lacks "L", or lacks "S". Any name
                        // without an "L", such as "GPS" or "ABC", passes at once. Because ||
                        // short-circuits, the value is only read when the name contains "L" and
                        // "S" but no "G" and no "U". In that case a value containing a comma fails
                        // the test, as in name "LS" with value "3,4", and the field gets no row.
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // Each passing field goes to PlotMicroVisibleSats as its name plus the
                            // value text, so one S record can plot several entries.
                            staticForm.PlotMicroVisibleSats(source.Fields[index].Name, source.Fields[index].Value.ToString());
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "I")
            {
                // Builds the same string dictionary as the P branch. All three keys below must be
                // present, or the indexer throws before any later update runs.
                var fieldsDictionary = new Dictionary<string, object>();
                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null)
                    {
                        fieldsDictionary.Add(source.Fields[index].Name, source.Fields[index].Value.ToString());
                    }
                }

                // The values go on as strings, unparsed, in this fixed order: HDOP, then ptimer,
                // then psettle.
                UpdateHDOPInfo(fieldsDictionary["phdop"]);
                UpdatePtimer(fieldsDictionary["ptimer"]);
                UpdatePsettle(fieldsDictionary["psettle"]);
            }
            else if (source.Subclass != null && source.Subclass == "F")
            {
                // F records: "internal" only marks a row, while "f" and "hfull" show their values.
                object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && (source.Fields[index].Name.Equals("internal")))
                    {                        
                        // Like POLL, the field name fills the description column and the value is
                        // not read.
                        row[fieldIndex + 1] = source.Fields[index].Name;
                        row[fieldIndex + 2] = "N/A";
                        row[fieldIndex + 3] = "N/A";
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && (source.Fields[index].Name.Equals("f")))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("hfull"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.GNSSInfoDGV.Rows.Add(row);
                    }
                }
            }
		}

        /// <summary>
        /// Handles one B trace record. The S subclass builds a single positional row for
        /// BatteryInfoDGV. P and R only set labels. T adds per-field rows to MainInfoDGV, plus one
        /// BatteryInfoDGV row for a pwr, pct, v triple.
        /// </summary>
        static void ProcessB(ParsedTraceData source)
		{
			if (source.Subclass != null && source.Subclass == "S")
			{
				// Unlike the G rows, this row is positional: field i lands in slot i + 1 after the
				// time in slot 0. Fields [pct, v, pwr] give [time, pct, v, pwr], so grid columns
				// follow the order in which the device sends the fields. A field with a null name
				// leaves its slot null.
				object[] row = new object[source.Fields.Length + 1];
                row[0] = DateTime.Now.ToLongTimeString();  
                for (int index = 0; index < source.Fields.Length; index++)
                {
					if (source.Fields[index].Name != null && !source.Fields[index].Name.Equals("pwr"))
					{
                        // The percentage is capped for display. A value of "103.5" is shown as
                        // "100.00", while "87.2" passes through as sent. Parsing uses Double.Parse
                        // with the current culture.
                        if (source.Fields[index].Name.Equals("pct"))
                        {
                            if(Double.Parse(source.Fields[index].Value.ToString()) > 100.0)
                                row[index + 1] = "100.00";
                            else row[index + 1] = source.Fields[index].Value;
                        }
                        else
                        {
                            row[index + 1] = source.Fields[index].Value;
                        }
					}
                    else if(source.Fields[index].Name != null)
    				{
	    				// The pwr value must parse as an integer. Only 1 becomes "True". Any other
	    				// integer, for example 0 or 2, becomes "False".
	    				row[index + 1] = (Int32.Parse(source.Fields[index].Value.ToString()) == 1).ToString();
					}
				}
                // Exactly one row is added per S record, however many fields it has.
                staticForm.BatteryInfoDGV.Rows.Add(row);

			}
			else if (source.Subclass != null && source.Subclass == "P")
			{
                for (int index = 0; index < source.Fields.Length; index++)
                {
					// Both labels receive raw value text. PowerStatLabel is also written by the T
					// branch, so the latest record of either kind decides what it shows.
					if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("pwr"))
					{
                        staticForm.PowerStatLabel.Text = source.Fields[index].Value.ToString();
					}
					else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("rcomp"))
					{
                        staticForm.BatteryRCompLabel.Text = source.Fields[index].Value.ToString();
					}
				}        
			}
            else if (source.Subclass != null && source.Subclass == "R")
            {
                // R records only refresh the rcomp label. Every other field is ignored.
                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("rcomp"))
                    {
                        staticForm.BatteryRCompLabel.Text = source.Fields[index].Value.ToString();
                    }
                }
            }
			else if (source.Subclass != null && source.Subclass == "T")
			{
				// Same four-slot row layout as the G grid branches, but these rows go to
				// MainInfoDGV, except the pwr triple below.
				object[] row = new object[source.Fields.Length + 3];
                int fieldIndex = 0;
                row[fieldIndex] = DateTime.Now.ToLongTimeString();  

                for (int index = 0; index < source.Fields.Length; index++)
                {
                    if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("vregin"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // "vregin" and "vsys_mv" both write VRegBatLabel, so when a record
                            // carries both, the later one in field order is shown.
                            staticForm.VRegBatLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("storage"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // "storage" shares PowerStatLabel with "pwr", so the label reflects
                            // whichever of them was processed last.
                            staticForm.PowerStatLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("vsys_mv"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            staticForm.VRegBatLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("pwr") && index + 2 < source.Fields.Length &&
                             source.Fields[index + 1].Name != null && source.Fields[index + 1].Name.Equals("pct") &&
                             source.Fields[index + 2].Name != null && source.Fields[index + 2].Name.Equals("v"))
                    {
                        // Matches only when pwr is followed directly by pct and then v. The pct
                        // and v values take slots 1 and 2, and slots 3 to 5 hold "N/A". With
                        // exactly those three fields the array has 6 slots, so slot 5 is the last.
                        // For pwr=1, pct=80, v=3900 the row is [time, 80, 3900, N/A, N/A, N/A].
                        // The loop then visits pct and v on their own, which match no branch, so
                        // no extra rows appear.
                        row[fieldIndex + 1] = source.Fields[index + 1].Value;
                        row[fieldIndex + 2] = source.Fields[index + 2].Value;
                        row[fieldIndex + 3] = "N/A";
                        row[fieldIndex + 4] = "N/A";
                        row[fieldIndex + 5] = "N/A";
                        // This row goes to the battery grid, not MainInfoDGV, and the label gets
                        // the pwr value itself rather than pct or v.
                        staticForm.BatteryInfoDGV.Rows.Add(row);
                        staticForm.PowerStatLabel.Text = source.Fields[index].Value.ToString();
                    }
                    else if (source.Fields[index].Name != null && source.Fields[index].Name.Equals("err"))
                    {
                        row[fieldIndex + 1] = TraceSubclassesDescriptions[source.Subclass];
                        row[fieldIndex + 2] = source.Fields[index].Name;
                        if (source.Fields[index].Value != null)
                        {
                            row[fieldIndex + 3] = source.Fields[index].Value;
                            // Error text is both logged as a row and shown on BatteryErrorLabel. A
                            // later "err" field in the same record replaces the label text.
                            staticForm.BatteryErrorLabel.Text = source.Fields[index].Value.ToString();
                        }
                        else
                        {
                            row[fieldIndex + 3] = "Unavailable";
                        }
                        staticForm.MainInfoDGV.Rows.Add(row);
                    }
                }
			}
		}
		#endregion Parser Callbacks
	}
}
