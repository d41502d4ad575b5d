/*
 * Turns parsed trace records into rows of the cache and configuration grids and the MT message
 * list, and keeps the parameter editors in step with their edit checkboxes and with values
 * reported in traces. ProcessC picks a branch by the trace's subclass text, and ProcessSP maps
 * field names to a parameter index, then writes the value into the matching "Param{n}Label"
 * control. Ticking a parameter checkbox unlocks its editor and stores the current value in
 * paramsDatatable, keyed by that index in the "idx" column. Unticking locks it, restores the
 * stored value and deletes the row. Restoring needs a row that an earlier enable wrote, so for one
 * index an enable must come before a disable. All of this works on the shared staticForm instance,
 * the lookup tables and paramsDatatable.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.ComponentModel;

using PresentationControls;

using InTheHand.Net.Sockets;
using System.Net.Sockets;

using WELLANO.GSatMicroLibrary;
using WELLANO.Shared;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using CommandLine;
using CommandLine.Text;
using System.Drawing;
using System.Data;
using WELLANO.GSatMircoTraceParser;
using WELLANO.GSatMicroToolkit.Properties;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        #region Processing traces in dataview
        /// <summary>
        /// Processing Cache traces
        /// </summary>
        /// <param name="source"></param>
        private static void ProcessC(ParsedTraceData source)
        {
            // Only fields named id, term, l or e become grid rows, one row per field, in field
            // order. Other fields are skipped.
            if (source.Subclass != null && source.Subclass == "SC")
            {
                // Slot 0 holds the time, 1 the subclass description, 2 the field name and 3 the
                // value. The same array is filled again and added for each matched field.
                object[] items = new object[source.Fields.Length + 3];
                // i stays 0, so the offsets below always land in slots 1 to 3. The array has
                // Fields.Length + 3 slots, so with three fields slots 4 and 5 stay null.
                int i = 0;
                // The time is read once per trace, so every row from the same trace shows the same
                // time.
                items[i] = DateTime.Now.ToLongTimeString();
                for (int k = 0; k < source.Fields.Length; k++)
                {
                    if (source.Fields[k].Name != null)
                    {
                        if (source.Fields[k].Name.Equals("id") ||
                            source.Fields[k].Name.Equals("term") ||
                            source.Fields[k].Name.Equals("l") ||
                            source.Fields[k].Name.Equals("e"))
                        {
                            // The subclass string is also the key into
                            // TraceSubclassesDescriptions, so the description cell is the same for
                            // every row of this trace.
                            items[i + 1] = TraceSubclassesDescriptions[source.Subclass];
                            items[i + 2] = source.Fields[k].Name;
                            items[i + 3] = source.Fields[k].Value;
                            staticForm.CacheInfoDGV.Rows.Add(items);
                        }
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "GC")
            {
                // This branch first merges the trace into the MT message list, then adds grid
                // rows. The MT work happens only when there are exactly three fields in the order
                // id, term, msg or id, term, bin.
                object[] items = new object[source.Fields.Length + 3];
                int i = 0;
                items[i] = DateTime.Now.ToLongTimeString();
                // Checking the count first keeps the Fields[0] to Fields[2] reads in range.
                if (source.Fields.Length == 3)
                {
                    if (source.Fields[0].Name != null && source.Fields[0].Name.Equals("id") &&
                        source.Fields[1].Name != null && source.Fields[1].Name.Equals("term") &&
                        source.Fields[2].Name != null && source.Fields[2].Name.Equals("msg"))
                    {
                        //GSC id=0, term=0, msg="Scheduled CoFM #3376: {"fix_period”:100000,"pwr_stdby_on":false,"pwr_wakeup_holdoff_ms":0}"
                        //GSC id=0, term=1, msg="Done in 340 ms"
                        if (staticForm.MTMessagesLV.Items.Count > 0)
                        {
                            // The list is scanned in order and the first entry whose id column
                            // (subitem 1) matches wins. A text part and a binary part with the
                            // same id therefore end up in one entry.
                            for (int itemIdx = 0; itemIdx < staticForm.MTMessagesLV.Items.Count; itemIdx++)
                            {
                                // Both sides are trimmed and compared as exact, case-sensitive
                                // text, so " 0" matches "0" but "00" does not.
                                if (staticForm.MTMessagesLV.Items[itemIdx].SubItems[1].Text.Trim().Equals(source.Fields[0].Value.ToString().Trim()))
                                {
                                    // Subitem 3 holds the text part. If the binary column (subitem
                                    // 2) is already filled, both halves have now arrived and
                                    // removeMTMsg is called with the id.
                                    staticForm.MTMessagesLV.Items[itemIdx].SubItems[3].Text = source.Fields[2].Value.ToString();
                                    if (!staticForm.MTMessagesLV.Items[itemIdx].SubItems[2].Text.Trim().Equals(string.Empty))
                                    {
                                        // If the id is not an integer, TryParse leaves messageId
                                        // at 0, and 0 is what removeMTMsg receives.
                                        int.TryParse(source.Fields[0].Value.ToString(), out int messageId);
                                        staticForm.removeMTMsg(messageId);
                                    }
                                    // Returning here leaves the method, so a trace merged into an
                                    // existing entry adds no CacheInfoDGV rows. Only traces that
                                    // create a new entry reach the grid loop below.
                                    return;
                                }
                            }
                            // A new entry has these columns: time, id, an empty binary column and
                            // the message text. The raw value is kept in Tag.
                            object msg = source.Fields[2].Value;
                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            item.Tag = msg;
                            item.SubItems.Add(source.Fields[0].Value.ToString());
                            item.SubItems.Add("");
                            item.SubItems.Add(msg.ToString());
                            staticForm.MTMessagesLV.Items.Add(item);
                        }
                        else
                        {
                            // The same new entry as above, built when the list is still empty.
                            object msg = source.Fields[2].Value;
                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            item.Tag = msg;
                            item.SubItems.Add(source.Fields[0].Value.ToString());
                            item.SubItems.Add("");
                            item.SubItems.Add(msg.ToString());
                            staticForm.MTMessagesLV.Items.Add(item);
                        }
                    }
                    else if (source.Fields[0].Name != null && source.Fields[0].Name.Equals("id") &&
                        source.Fields[1].Name != null && source.Fields[1].Name.Equals("term") &&
                        source.Fields[2].Name != null && source.Fields[2].Name.Equals("bin"))
                    {
                        //GSC id=0, term=0, bin="010000040400000006ce4c5a"
                        //GSC id=0, term=2, bin="8100000abc0000ac02ab001f0300064c"
                        if (staticForm.MTMessagesLV.Items.Count > 0)
                        {
                            for (int itemIdx = 0; itemIdx < staticForm.MTMessagesLV.Items.Count; itemIdx++)
                            {
                                if (staticForm.MTMessagesLV.Items[itemIdx].SubItems[1].Text.Trim().Equals(source.Fields[0].Value.ToString().Trim()))
                                {
                                    // This mirrors the text case. The binary value goes into
                                    // subitem 2, and the pair counts as complete once subitem 3
                                    // already holds text.
                                    staticForm.MTMessagesLV.Items[itemIdx].SubItems[2].Text = source.Fields[2].Value.ToString();
                                    if (!staticForm.MTMessagesLV.Items[itemIdx].SubItems[3].Text.Trim().Equals(string.Empty))
                                    {
                                        int.TryParse(source.Fields[0].Value.ToString(), out int messageId);
                                        staticForm.removeMTMsg(messageId);
                                    }
                                    return;
                                }
                            }
                            // A new binary entry shows the hex text in subitem 2 and, in subitem
                            // 3, the result of passing that text through StringConverter and
                            // CommonUtilities.HexToString.
                            object bin = source.Fields[2].Value;
                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            item.Tag = bin;
                            item.SubItems.Add(source.Fields[0].Value.ToString());
                            item.SubItems.Add(bin.ToString());
                            item.SubItems.Add(CommonUtilities.HexToString((string)new StringConverter().ConvertFromString(bin.ToString())));
                            staticForm.MTMessagesLV.Items.Add(item);
                        }
                        else
                        {
                            // The same binary entry as above, built when the list is still empty.
                            object bin = source.Fields[2].Value;
                            ListViewItem item = new ListViewItem(DateTime.Now.ToLongTimeString());
                            item.Tag = bin;
                            item.SubItems.Add(source.Fields[0].Value.ToString());
                            item.SubItems.Add(bin.ToString());
                            item.SubItems.Add(CommonUtilities.HexToString((string)new StringConverter().ConvertFromString(bin.ToString())));
                            staticForm.MTMessagesLV.Items.Add(item);
                        }
                    }
                }
                // The same reused array as above. A row is added per matched field, even after the MT
                // list has been updated.
                for (int k = 0; k < source.Fields.Length; k++)
                {
                    // This loop runs for any GC trace that did not return early, including ones
                    // without exactly three fields. A field named bin is not in the list, so an
                    // id, term, bin trace adds rows only for id and term.
                    if (source.Fields[k].Name != null)
                    {
                        if (source.Fields[k].Name.Equals("id") ||
                            source.Fields[k].Name.Equals("term") ||
                            source.Fields[k].Name.Equals("msg"))
                        {
                            items[i + 1] = TraceSubclassesDescriptions[source.Subclass];
                            items[i + 2] = source.Fields[k].Name;
                            items[i + 3] = source.Fields[k].Value;
                            staticForm.CacheInfoDGV.Rows.Add(items);
                        }
                    }
                }
            }
            else if (source.Subclass != null && source.Subclass == "CC")
            {
                // Only the id and term fields become grid rows, one per field.
                object[] items = new object[source.Fields.Length + 3];
                int i = 0;
                items[i] = DateTime.Now.ToLongTimeString();
                for (int k = 0; k < source.Fields.Length; k++)
                {
                    if (source.Fields[k].Name != null)
                    {
                        if (source.Fields[k].Name.Equals("id") ||
                            source.Fields[k].Name.Equals("term"))
                        {
                            items[i + 1] = TraceSubclassesDescriptions[source.Subclass];
                            items[i + 2] = source.Fields[k].Name;
                            items[i + 3] = source.Fields[k].Value;
                            staticForm.CacheInfoDGV.Rows.Add(items);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Processing GSM traces
        /// </summary>
        /// <param name="source"></param>
        private static void ProcessGSM(ParsedTraceData source)
        {
        }
        /// <summary>
        /// Processing new measure
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="z"></param>
        /// <param name="hdop"></param>
        /// <param name="sats"></param>
        private static void ProcessNewMeasure(int x, int y, int z, double hdop, int sats) { }
        #endregion

        /// <summary>
        /// This looks only at the direct children of tableLayoutPanel10 and returns the first whose
        /// Name matches, or null. Callers call GetType on the result without a null check. The
        /// controls they then change are found again through a recursive Controls.Find on the whole
        /// form.
        /// </summary>
        private static Control GetControlByName(string name)
        {
            foreach (Control control in staticForm.tableLayoutPanel10.Controls)
            {
                if (control.Name == name)
                {
                    return control;
                }
            }
            return null;
        }

        /// <summary>
        /// The stored row holds the value at the moment editing was enabled. newValue starts empty
        /// and mask is null for every editor type except the checkbox combo. Lookups scan the "idx"
        /// column, so the insert position only affects order. When currControlIdx is greater than
        /// Rows.Count, InsertAt appends the row.
        /// </summary>
        private void AddRow(int currControlIdx, string oldValue, GSatMicroLEDStates mask)
        {
            DataRow row = paramsDatatable.NewRow();
            row["idx"] = currControlIdx;
            row["oldValue"] = oldValue;
            row["newValue"] = string.Empty;
            row["mask"] = mask;
            paramsDatatable.Rows.InsertAt(row, currControlIdx);
        }

        /// <summary>
        /// Returns the stored value of the first row whose idx matches, or null when no row exists.
        /// The cast requires the idx column to hold an int.
        /// </summary>
        private string GetOldValue(int currControlIdx)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    return (string)paramsDatatable.Rows[i]["oldValue"];
                }
            }
            return null;
        }

        /// <summary>
        /// Deletes the stored row for the index after its value has been restored.
        /// </summary>
        private void RemoveOld(int currControlIdx)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    paramsDatatable.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Overwrites the stored value of the rows for the index, leaving newValue and mask
        /// unchanged.
        /// </summary>
        private void ReplaceOldValue(int currControlIdx, string newOldValue)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    paramsDatatable.Rows[i]["oldValue"] = newOldValue;
                }
            }
        }

        /// <summary>
        /// Overwrites the stored LED mask of the rows for the index.
        /// </summary>
        private void ReplaceOldMask(int currControlIdx, GSatMicroLEDStates mask)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    paramsDatatable.Rows[i]["mask"] = mask;
                }
            }
        }

        /// <summary>
        /// The same removal as RemoveOld. The checkbox combo path calls this one after restoring
        /// its mask.
        /// </summary>
        private void RemoveOldMask(int currControlIdx)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    paramsDatatable.Rows.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Returns the stored mask of the first matching row, or null when none exists. Returning
        /// null compiles only because GSatMicroLEDStates is a reference type.
        /// </summary>
        private GSatMicroLEDStates GetOldMask(int currControlIdx)
        {
            for (int i = 0; i < paramsDatatable.Rows.Count; i++)
            {
                if ((int)paramsDatatable.Rows[i]["idx"] == currControlIdx)
                {
                    return (GSatMicroLEDStates)paramsDatatable.Rows[i]["mask"];
                }
            }
            return null;
        }

        /// <summary>
        /// enable true unlocks the editor and saves its current value. enable false locks it and
        /// puts the saved value back, which drops any edits made in between. The editor's kind is
        /// found by comparing the full type name from GetType().ToString(). Any exception, such as
        /// a missing control or no stored row, ends the method silently, and the steps that already
        /// ran stay applied.
        /// </summary>
        private void ChangeParameterLabelBackColorSaveOld(bool enable, int currControlIdx)
        {
            try
            {
                string controlType = GetControlByName("Param" + currControlIdx + "Label").GetType().ToString();
                switch (controlType)
                {
                    case ("System.Windows.Forms.TextBox"):
                        {
                            // This is a recursive search of the whole form, taking the first
                            // control with that name.
                            var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as System.Windows.Forms.TextBox;
                            if (enable)
                            {
                                control.BackColor = SystemColors.Window;
                                control.ReadOnly = false;
                                AddRow(currControlIdx, control.Text, null);
                            }
                            else
                            {
                                control.BackColor = SystemColors.Control;
                                control.ReadOnly = true;
                                // When no row is stored, GetOldValue returns null and that null is
                                // what gets assigned.
                                control.Text = GetOldValue(currControlIdx);
                                RemoveOld(currControlIdx);
                            }
                            break;
                        }
                    case ("System.Windows.Forms.NumericUpDown"):
                        {
                            var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as NumericUpDown;
                            if (enable)
                            {
                                control.BackColor = SystemColors.Window;
                                control.ReadOnly = false;
                                // While editing, the arrow keys are off and the range is widened
                                // to 0 to 214748364, so the pinned range set when the control is
                                // locked no longer blocks input.
                                control.InterceptArrowKeys = false;
                                control.Minimum = 0;
                                control.Maximum = 214748364;
                                AddRow(currControlIdx, control.Value.ToString(), null);
                            }
                            else
                            {
                                control.BackColor = SystemColors.Control;
                                control.ReadOnly = true;
                                control.InterceptArrowKeys = true;
                                // Locking sets Minimum and Maximum both to the stored value, which
                                // pins Value there. For example, a stored "42" gives a range of 42
                                // to 42 and a value of 42. The stored text comes from
                                // Value.ToString(), and int.Parse throws on a decimal such as
                                // "1.5", which the catch below absorbs.
                                control.Minimum = control.Maximum = int.Parse(GetOldValue(currControlIdx));
                                RemoveOld(currControlIdx);
                            }
                            break;
                        }
                    case ("System.Windows.Forms.ComboBox"):
                        {
                            var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as ComboBox;
                            if (enable)
                            {
                                control.BackColor = SystemColors.Window;
                                // Binding reportFormatsList gives the combo its choices while
                                // editing. Disabling restores only the Text.
                                control.DataSource = reportFormatsList;
                                AddRow(currControlIdx, control.Text, null);
                            }
                            else
                            {
                                control.BackColor = SystemColors.Control;
                                control.Text = GetOldValue(currControlIdx);
                                RemoveOld(currControlIdx);
                            }
                            break;
                        }
                    case ("PresentationControls.CheckBoxComboBox"):
                        {
                            var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as CheckBoxComboBox;
                            if (enable)
                            {
                                control.BackColor = SystemColors.Window;
                                // The five items are added only once, and the CheckBoxItems
                                // indices 0 to 4 below rely on this order of GPS, Message, Power,
                                // Satellite, Alarm.
                                if (control.Items.Count == 0)
                                {
                                    control.Items.Add("GPS");
                                    control.Items.Add("Message");
                                    control.Items.Add("Power");
                                    control.Items.Add("Satellite");
                                    control.Items.Add("Alarm");
                                }
                                // This editor saves its state as a GSatMicroLEDStates object in
                                // the mask column. Its display text goes into oldValue.
                                GSatMicroLEDStates oldMask = new GSatMicroLEDStates();
                                oldMask.GPS = control.CheckBoxItems[0].Checked;
                                oldMask.Message = control.CheckBoxItems[1].Checked;
                                oldMask.Power = control.CheckBoxItems[2].Checked;
                                oldMask.Satellite = control.CheckBoxItems[3].Checked;
                                oldMask.Alarm = control.CheckBoxItems[4].Checked;
                                AddRow(currControlIdx, control.Text, oldMask);
                            }
                            else
                            {
                                control.BackColor = SystemColors.Control;
                                // If no row is stored, the mask is null and the next line throws,
                                // which the catch absorbs.
                                GSatMicroLEDStates oldMask = GetOldMask(currControlIdx);
                                control.CheckBoxItems[0].Checked = oldMask.GPS;
                                control.CheckBoxItems[1].Checked = oldMask.Message;
                                control.CheckBoxItems[2].Checked = oldMask.Power;
                                control.CheckBoxItems[3].Checked = oldMask.Satellite;
                                control.CheckBoxItems[4].Checked = oldMask.Alarm;
                                RemoveOldMask(currControlIdx);
                            }
                            break;
                        }
                    case ("JCS.ToggleSwitch"):
                        {
                            var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as JCS.ToggleSwitch;
                            if (enable)
                            {
                                control.BackColor = SystemColors.Window;
                                control.AllowUserChange = true;
                                // Checked.ToString() gives "True" or "False", which bool.Parse
                                // reads back on disable.
                                AddRow(currControlIdx, control.Checked.ToString(), null);
                            }
                            else
                            {
                                control.BackColor = SystemColors.Control;
                                control.AllowUserChange = false;
                                control.Checked = bool.Parse(GetOldValue(currControlIdx));
                                RemoveOld(currControlIdx);
                            }
                            break;
                        }
                }
            }
            catch (Exception) { }
        }

        private void ChangeParameterImage(bool enable, int currControlIdx)
        {
            // A grey LED marks a parameter being edited, and disabling clears the image. If no
            // PictureBox has this name the assignment throws, and nothing here catches it.
            PictureBox control = staticForm.Controls.Find("Param" + currControlIdx + "Image", true).FirstOrDefault() as PictureBox;
            if (enable)
            {
                control.Image = Resources.grey_led;
            }
            else
            {
                control.Image = null;
            }
        }

        private void ParamCheckBoxCheckedChanged(object sender, EventArgs e)
        {
            // The defaults button is turned on by the first checkbox change and is not turned off
            // here.
            if (!setDefaultParamsButton.Enabled)
            {
                setDefaultParamsButton.Enabled = true;
            }

            CheckBox checkBox = (CheckBox)sender;
            // The index is made of every digit in the checkbox name, joined. "Param12CheckBox"
            // gives 12. A name without digits makes int.Parse throw a FormatException.
            int currControlIdx = int.Parse(new string(checkBox.Name.ToCharArray().Where(c => Char.IsDigit(c)).ToArray()));
            bool doEnable = checkBox.Checked;
            ChangeParameterLabelBackColorSaveOld(doEnable, currControlIdx);
            ChangeParameterImage(doEnable, currControlIdx);

            bool isOpen = SerialPortIsOpen();
            // The write button is turned on only when a box is ticked while the port is open.
            // Unticking never turns it off here. The port state is read before the test, so the
            // non-short-circuit & changes nothing.
            if (!writeParamsButton.Enabled & doEnable & isOpen)
            {
                writeParamsButton.Enabled = true;
            }
        }

        //GSP no_file=1 
        //GSP cmd={"channel":{"enable":[true,true,true,true,true,false]},"msg_name":"GET_CHANNEL_ENABLE"}
        //GSP no_default=1 
        //GSP cmd={"mask":3,"msg_name":"GET_LED_MASK"}
        private static void ProcessSP(ParsedTraceData source)
        {
            // Each field is handled in turn and normally adds one ConfigInfoDGV row. Fields named
            // no_file, no_default, status or size are only shown. Any other field name is treated
            // as a parameter, and its value is written into that parameter's editor.
            object[] items = new object[source.Fields.Length + 3];
            int i = 0;
            items[i] = DateTime.Now.ToLongTimeString();
            for (int k = 0; k < source.Fields.Length; k++)
            {
                if (source.Fields[k].Name != null &&
                    (source.Fields[k].Name.Equals("no_file") ||
                     source.Fields[k].Name.Equals("no_default") ||
                     source.Fields[k].Name.Equals("status") ||
                     source.Fields[k].Name.Equals("size")))
                {
                    // i stays 0 as in ProcessC, so slots 1 to 3 are overwritten for every field,
                    // and each row is added at the end of the loop body.
                    items[i + 1] = TraceSubclassesDescriptions[source.Subclass];
                    items[i + 2] = source.Fields[k].Name;
                    items[i + 3] = source.Fields[k].Value;
                }
                else
                {
                    items[i + 1] = TraceSubclassesDescriptions[source.Subclass];
                    items[i + 2] = source.Fields[k].Name;
                    items[i + 3] = source.Fields[k].Value;
                    // An unknown parameter name returns at once, so that field and any later
                    // fields of the same trace add no rows.
                    if (!GSatMicroCmdsDescription.ContainsKey(source.Fields[k].Name.ToString()))
                    {
                        return;
                    }
                    // There are two lookups: field name to command, then command to the control
                    // index used in the "Param{n}" names.
                    int currControlIdx = GSatMicroCmds[GSatMicroCmdsDescription[source.Fields[k].Name.ToString()]];
                    CheckBox currCheckBox = staticForm.Controls.Find("Param" + currControlIdx + "CheckBox", true).FirstOrDefault() as CheckBox;
                    PictureBox image = staticForm.Controls.Find("Param" + currControlIdx + "Image", true).FirstOrDefault() as PictureBox;
                    // The edit marker is cleared, and an editor that was open is closed by
                    // unticking its box. This happens before the reported value is written below,
                    // so anything that reacts to the checkbox change runs first and cannot
                    // overwrite the new value.
                    image.Image = null;
                    if (!staticForm.readParamsButton.Enabled)
                    {
                        // A reported value turns the read button on. It stays on once set.
                        staticForm.readParamsButton.Enabled = true;
                    }
                    if (currCheckBox.Checked)
                    {
                        currCheckBox.Checked = !currCheckBox.Checked;
                    }
                    // The editor's kind is found the same way as in
                    // ChangeParameterLabelBackColorSaveOld, from the control's full type name.
                    string controlType = GetControlByName("Param" + currControlIdx + "Label").GetType().ToString();
                    switch (controlType)
                    {
                        case ("System.Windows.Forms.TextBox"):
                            {
                                var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as System.Windows.Forms.TextBox;
                                control.Text = source.Fields[k].Value.ToString();
                                break;
                            }
                        case ("System.Windows.Forms.NumericUpDown"):
                            {
                                var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as NumericUpDown;
                                // A locked control has Minimum and Maximum pinned to its value, so
                                // the reported value is pinned the same way.
                                control.Minimum = control.Maximum = int.Parse(source.Fields[k].Value.ToString());
                                break;
                            }
                        case ("System.Windows.Forms.ComboBox"):
                            {
                                // The list is bound only when it is empty, so a combo that already
                                // has items keeps them.
                                var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as ComboBox;
                                if (control.Items.Count == 0)
                                {
                                    control.DataSource = reportFormatsList;
                                }
                                // The value is used as a list position, so "2" selects the third
                                // format in reportFormatsList.
                                control.SelectedIndex = int.Parse(source.Fields[k].Value.ToString());
                                break;
                            }
                        case ("PresentationControls.CheckBoxComboBox"):
                            {
                                var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as CheckBoxComboBox;
                                // A null value leaves the checkboxes unchanged, but the grid row
                                // is still added.
                                if (source.Fields[k].Value != null)
                                {
                                    if (control.Items.Count == 0)
                                    {
                                        control.Items.Add("GPS");
                                        control.Items.Add("Message");
                                        control.Items.Add("Power");
                                        control.Items.Add("Satellite");
                                        control.Items.Add("Alarm");
                                    }
                                    // The integer value is turned into the five LED flags by
                                    // GSatMicro.GetLEDStatesFromBitMask. The checkbox positions
                                    // follow the same GPS to Alarm order as the items above.
                                    GSatMicroLEDStates mask = GSatMicro.GetLEDStatesFromBitMask(int.Parse(source.Fields[k].Value.ToString()));
                                    control.CheckBoxItems[0].Checked = mask.GPS;
                                    control.CheckBoxItems[1].Checked = mask.Message;
                                    control.CheckBoxItems[2].Checked = mask.Power;
                                    control.CheckBoxItems[3].Checked = mask.Satellite;
                                    control.CheckBoxItems[4].Checked = mask.Alarm;
                                }
                                break;
                            }
                        case ("JCS.ToggleSwitch"):
                            {
                                var control = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as JCS.ToggleSwitch;
                                // Only "1" turns the switch on. "0" and any other text, such as
                                // "true", turn it off.
                                switch (source.Fields[k].Value.ToString())
                                {
                                    case "0":
                                        control.Checked = false;
                                        break;
                                    case "1":
                                        control.Checked = true;
                                        break;
                                    default:
                                        control.Checked = false;
                                        break;
                                }
                                break;
                            }
                    }
                }
                // The row is added inside the loop, so a trace with three known fields gives three
                // rows that share one time.
                staticForm.ConfigInfoDGV.Rows.Add(items);
            }
        }
    }
}
