/*
 * Moves device settings between the form's parameter controls, XML settings files and the
 * GSatMicro serial link, and updates the position and LED widgets from decoded device data. Each
 * parameter n is handled through three controls found by name: Param{n}Label (the value editor),
 * Param{n}CheckBox (marks it for writing) and Param{n}Image (its status LED), with n running from
 * 1 to GSatMicroCmds.Count. Button clicks disable their button and start a BackgroundWorker, and
 * the save, load or write runs in that worker's completed handler, which awaits the matching
 * method. SaveParameters and LoadParameters share the paramsStorage table, and PopulateControls
 * ticks each loaded parameter so that a later WriteParameters sends it.
 */
namespace WELLANO.GSatMicroToolkit
{
    using System;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Windows.Forms;
    using System.Data;
    using InTheHand.Net;
    using InTheHand.Net.Sockets;

    using WELLANO.GSatMicroLibrary;

    using WELLANO.GSatMicroToolkit.Properties;

    using System.Threading.Tasks;
    using System.Net.Http;
    using System.Management;

    using WELLANO.GSatMircoTraceParser;

    public partial class GSatMicroToolkitMainForm
    {
        #region Private Methods

        /// <summary>
        /// Save all control values to a settings file
        /// </summary>
        /// <returns></returns>
        private async Task SaveParameters()
        {
            // Empties paramsStorage so the file holds only the values read in this pass. The
            // table's parameterId, parameterName and parameterValue columns must already exist,
            // because the row indexers below throw for an unknown column.
            paramsStorage.Clear();

            // Builds one row per control of a recognised type. For any other type the default
            // branch's continue skips the index, so the row made by NewRow for it is never added.
            for (int currControlIdx = 1; currControlIdx <= GSatMicroCmds.Count; currControlIdx++)
            {
                // Awaiting a short delay on each index hands control back to the message loop
                // between controls, so the form can keep repainting while many controls are read.
                await Task.Delay(1);

                // Uses two reverse lookups. The first finds the GSatMicroCmds entry whose value
                // equals the index, and the second finds the GSatMicroCmdsDescription entry whose
                // value equals that entry's key. For example, if GSatMicroCmds maps K to 3 and
                // GSatMicroCmdsDescription maps D to K, index 3 yields D. WriteParameters computes
                // the name the same way and uses it in device commands.
                string cmdName = GSatMicroCmdsDescription.FirstOrDefault(x => x.Value == GSatMicroCmds.FirstOrDefault(y => y.Value == currControlIdx).Key).Key;
                // Dispatch is on the exact runtime type name of the value control, so a control
                // derived from one of these types falls to the default branch.
                Type objType = GetControlByName("Param" + currControlIdx + "Label").GetType();

                DataRow row = paramsStorage.NewRow();

                switch (objType.ToString())
                {
                    case "System.Windows.Forms.TextBox":
                        TextBox tb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as TextBox;

                        row["parameterId"] = currControlIdx;
                        row["parameterName"] = cmdName;
                        row["parameterValue"] = tb.Text;
                        paramsStorage.Rows.Add(row);
                        break;

                    case "System.Windows.Forms.NumericUpDown":
                        NumericUpDown nd = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as NumericUpDown;

                        row["parameterId"] = currControlIdx;
                        row["parameterName"] = cmdName;
                        row["parameterValue"] = nd.Value;
                        paramsStorage.Rows.Add(row);
                        break;

                    case "System.Windows.Forms.ComboBox":
                        ComboBox cb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as ComboBox;

                        row["parameterId"] = currControlIdx;
                        row["parameterName"] = cmdName;
                        // The selected index is stored rather than the text, so a reload restores
                        // the choice by position; nothing selected is stored as -1.
                        row["parameterValue"] = cb.SelectedIndex;
                        paramsStorage.Rows.Add(row);
                        break;

                    // The five LED items are read in the fixed order GPS, Message, Power,
                    // Satellite, Alarm and packed into one integer by GetLEDBitMaskFromStates.
                    // PopulateControls and WriteParameters use the same item order, so changing it
                    // here alone would put the flags on the wrong items.
                    case "PresentationControls.CheckBoxComboBox":
                        PresentationControls.CheckBoxComboBox ccb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as PresentationControls.CheckBoxComboBox;

                        GSatMicroLEDStates newStates = new GSatMicroLEDStates();
                        newStates.GPS = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[0]).Checked;
                        newStates.Message = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[1]).Checked;
                        newStates.Power = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[2]).Checked;
                        newStates.Satellite = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[3]).Checked;
                        newStates.Alarm = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[4]).Checked;

                        row["parameterId"] = currControlIdx;
                        row["parameterName"] = cmdName;
                        row["parameterValue"] = GSatMicro.GetLEDBitMaskFromStates(newStates);
                        paramsStorage.Rows.Add(row);
                        break;

                    case "JCS.ToggleSwitch":
                        JCS.ToggleSwitch toggleSwitch = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as JCS.ToggleSwitch;

                        row["parameterId"] = currControlIdx;
                        row["parameterName"] = cmdName;
                        // The toggle is stored as 1 or 0, and 1 is the only value PopulateControls
                        // turns back into an on state.
                        row["parameterValue"] = toggleSwitch.Checked ? 1 : 0;
                        paramsStorage.Rows.Add(row);
                        break;
                    default:
                        continue;
                }
            }

            // When no row was built, the method returns without opening a dialog or setting any
            // status message.
            if (paramsStorage.Rows.Count != 0)
            {
                staticForm.saveSettingsToFileDialog.DefaultExt = "wellanoMicroStngs"; // Default file extension
                // The default name is the number of seconds from the Unix epoch to now, rounded to
                // a whole number, followed by a suffix. For example, 1700000000.4 seconds gives
                // 1700000000_GSatMicoSettings.
                staticForm.saveSettingsToFileDialog.FileName = Convert.ToInt64((DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds) + "_GSatMicoSettings"; //Default file name
                staticForm.saveSettingsToFileDialog.Filter = "GSatMicro Settings File | *.wellanoMicroStngs"; // Filter files by extension
                // With AddExtension and DefaultExt set, the dialog appends .wellanoMicroStngs to a
                // name typed without an extension, so such names pass the check below.
                staticForm.saveSettingsToFileDialog.AddExtension = true;

                if (DialogResult.OK == staticForm.saveSettingsToFileDialog.ShowDialog())
                {
                    // Get the extension of specified file
                    string fileExtension = Path.GetExtension(staticForm.saveSettingsToFileDialog.FileName);

                    // Only the exact extension .wellanoMicroStngs leads to a write. The success
                    // text is set only after WriteXml returns, and an exception from either branch
                    // propagates to saveParamsBackgroundWorker_RunWorkerCompleted.
                    switch (fileExtension)
                    {
                        case ".wellanoMicroStngs":
                            {
                                paramsStorage.WriteXml(staticForm.saveSettingsToFileDialog.FileName, true);

                                break;
                            }
                        default:
                            {
                                // Reached when the chosen name has a different extension; thrown
                                // after the dialog, it is shown in the status label.
                                throw new ArgumentOutOfRangeException(fileExtension);
                            }
                    }

                    ConfigStatusLabel.Text = "Successfully saved settings to file...";
                }
                else
                {
                    ConfigStatusLabel.Text = "Save operation cancelled by user...";
                }
            }
        }

        /// <summary>
        /// loads parameters from a settings file and populate controls
        /// </summary>
        /// <returns></returns>
        private async Task LoadParameters()
        {
            // The table is cleared before the dialog opens, so a cancelled or rejected load still
            // leaves paramsStorage empty.
            paramsStorage.Clear();

            staticForm.loadSettingsFromFileDialog.DefaultExt = "wellanoMicroStngs";
            staticForm.loadSettingsFromFileDialog.Filter = "GSatMicro Settings File | *.wellanoMicroStngs";
            staticForm.loadSettingsFromFileDialog.AddExtension = true;

            if (DialogResult.OK == staticForm.loadSettingsFromFileDialog.ShowDialog())
            {
                // Get the extension of specified file
                string fileExtension = Path.GetExtension(staticForm.loadSettingsFromFileDialog.FileName);

                // A file with any other extension only changes the status text, and the controls
                // keep their current values.
                switch (fileExtension)
                {
                    case ".wellanoMicroStngs":
                        {
                            // ReadXml fills paramsStorage from the chosen file. A file it cannot
                            // read throws here, and the message reaches the status label through
                            // loadParamsBackgroundWorker_RunWorkerCompleted.
                            paramsStorage.ReadXml(staticForm.loadSettingsFromFileDialog.FileName);

                            // PopulateControls returns false only for an empty table. That case is
                            // turned into an exception so the completed handler reports it.
                            if (!PopulateControls(paramsStorage))
                            {
                                throw new ArgumentOutOfRangeException("Error occured while populating controls");
                            }

                            break;
                        }
                    default:
                        {
                            ConfigStatusLabel.Text = "Incorrect or correpted storage file selected...";
                            break;
                        }
                }
            }
            else
            {
                ConfigStatusLabel.Text = "Load operation cancelled by user...";
            }
        }

        /// <summary>
        /// populate controls with parameters loaded from a settings file
        /// </summary>
        /// <param name="source">DataTable with parameters loaded from a settings file</param>
        /// <returns></returns>
        private bool PopulateControls(DataTable source)
        {
            // An empty table returns false at once, leaving every control and the status label
            // untouched.
            if (source.Rows.Count > 0)
            {
                // One buffer is reused for every log row. The time in slot 0 is taken once, so all
                // rows from one load share the same timestamp.
                object[] outitems = new object[4];
                outitems[0] = DateTime.Now.ToLongTimeString();

                for (int currRowIdx = 0; currRowIdx < source.Rows.Count; currRowIdx++)
                {
                    // Slots 1 to 3 hold the source tag and this row's name and value. After the
                    // control is filled, the array is added to ConfigInfoDGV as one row.
                    outitems[1] = "SettingsFile";
                    outitems[2] = source.Rows[currRowIdx]["parameterName"];
                    outitems[3] = source.Rows[currRowIdx]["parameterValue"];

                    // The id is parsed from its text form and selects which Param{id} controls
                    // this row fills.
                    int currControlIdx = int.Parse(source.Rows[currRowIdx]["parameterId"].ToString());
                    PictureBox currControlIcon = staticForm.Controls.Find("Param" + currControlIdx + "Image", true).FirstOrDefault() as PictureBox;
                    CheckBox currControlCheckbox = staticForm.Controls.Find("Param" + currControlIdx + "CheckBox", true).FirstOrDefault() as CheckBox;

                    // Clearing the status image and ticking the checkbox marks every loaded
                    // parameter as pending, so the next WriteParameters sends all of them to the
                    // device.
                    currControlIcon.Image = null;

                    //Check checkbox
                    currControlCheckbox.Checked = true;

                    Type objType = GetControlByName("Param" + currControlIdx + "Label").GetType();

                    switch (objType.ToString())
                    {
                        case "System.Windows.Forms.TextBox":
                            TextBox tb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as TextBox;
                            tb.Text = source.Rows[currRowIdx]["parameterValue"].ToString();

                            break;

                        case "System.Windows.Forms.NumericUpDown":
                            NumericUpDown nd = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as NumericUpDown;
                            // Setting Value outside the control's Minimum to Maximum range throws,
                            // which ends the load with later rows not applied. Setting
                            // SelectedIndex to an index beyond the item list below behaves the
                            // same way.
                            nd.Value = int.Parse(source.Rows[currRowIdx]["parameterValue"].ToString());

                            break;

                        case "System.Windows.Forms.ComboBox":
                            ComboBox cb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as ComboBox;
                            cb.SelectedIndex = int.Parse(source.Rows[currRowIdx]["parameterValue"].ToString());

                            break;

                        case "PresentationControls.CheckBoxComboBox":
                            PresentationControls.CheckBoxComboBox ccb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as PresentationControls.CheckBoxComboBox;

                            if (source.Rows[currRowIdx]["parameterValue"] != null)
                            {
                                // GetLEDStatesFromBitMask unpacks the stored integer into five
                                // flags, which are written back to the items in the same order
                                // SaveParameters reads them.
                                GSatMicroLEDStates currState = GSatMicro.GetLEDStatesFromBitMask(int.Parse(source.Rows[currRowIdx]["parameterValue"].ToString()));

                                ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[0]).Checked = currState.GPS;
                                ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[1]).Checked = currState.Message;
                                ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[2]).Checked = currState.Power;
                                ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[3]).Checked = currState.Satellite;
                                ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[4]).Checked = currState.Alarm;
                            }

                            break;

                        case "JCS.ToggleSwitch":
                            JCS.ToggleSwitch toggleSwitch = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as JCS.ToggleSwitch;
                            // Only the string 1 switches the toggle on; 0 and any other text
                            // switch it off.
                            switch (source.Rows[currRowIdx]["parameterValue"].ToString())
                            {
                                case "0":
                                    toggleSwitch.Checked = false;
                                    break;

                                case "1":
                                    toggleSwitch.Checked = true;
                                    break;

                                default:
                                    toggleSwitch.Checked = false;
                                    break;
                            }

                            break;
                        default:
                            break;
                    }

                    //New cmd created - write log
                    staticForm.ConfigInfoDGV.Rows.Add(outitems);
                }

                // Success is reported only after every row has been applied without an exception.
                ConfigStatusLabel.Text = "Successfully loaded settings from file...";
                return true;
            }

            return false;
        }

        /// <summary>
        /// generates microAPI commands from control values and sends them to GSatMicro via serial port
        /// </summary>
        ///
        /// <returns></returns>
        private async Task WriteParameters()
        {
            // All device traffic goes through the writeToSerial delegate in ToMicroCommands.
            // Without that entry the method does nothing and leaves the status label unchanged.
            string cmdKey = "writeToSerial";
            // Declared outside the loop so that the catch block can set the LED of the parameter
            // being handled when the exception occurred.
            PictureBox parameterPictureBox = null; 
            bool anyChanges = false;
            if (ToMicroCommands.ContainsKey(cmdKey))
            {
                try
                {
                    // Each ticked parameter is sent as one line,
                    // settings.flash(settings.name,value), followed by a newline. For a text box
                    // whose cmdName is foo and which holds 30, the line is
                    // settings.flash(settings.foo,30). Unticked parameters send nothing but still
                    // wait the 100 ms below.
                    for (int currControlIdx = 1; currControlIdx <= GSatMicroCmds.Count; currControlIdx++)
                    {
                        CheckBox parameterCheckbox = staticForm.Controls.Find("Param" + currControlIdx + "CheckBox", true).FirstOrDefault() as CheckBox;
                        parameterPictureBox = staticForm.Controls.Find("Param" + currControlIdx + "Image", true).FirstOrDefault() as PictureBox;

                        string cmdName = GSatMicroCmdsDescription.FirstOrDefault(x => x.Value == GSatMicroCmds.FirstOrDefault(y => y.Value == currControlIdx).Key).Key;

                        Type objType = GetControlByName("Param" + currControlIdx + "Label").GetType();

                        switch (objType.ToString())
                        {
                            case "System.Windows.Forms.TextBox":
                                TextBox tb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as TextBox;

                                if (parameterCheckbox.Checked)
                                {
                                    // The value from GetOldValue and the new value are logged to
                                    // ConfigNewCmdsDGV before sending, and ReplaceOldValue is then
                                    // given the sent text. Unticking the box, turning the LED
                                    // green and making the field read-only mark the parameter as
                                    // written.
                                    var oldVal = GetOldValue(currControlIdx);
                                    ConfigNewCmdsDGV.Rows.Add(cmdName, oldVal, tb.Text);
                                    ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + "," + tb.Text + ")\n");
                                    ReplaceOldValue(currControlIdx, tb.Text);
                                    parameterCheckbox.Checked = false;

                                    parameterPictureBox.Image = Properties.Resources.green_led; //Set LED to green state
                                    tb.BackColor = SystemColors.Control;
                                    tb.ReadOnly = true;

                                    anyChanges = true;
                                }

                                break;

                            case "System.Windows.Forms.NumericUpDown":
                                NumericUpDown nd = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as NumericUpDown;

                                if (parameterCheckbox.Checked)
                                {
                                    var oldVal = GetOldValue(currControlIdx);
                                    ConfigNewCmdsDGV.Rows.Add(cmdName, oldVal, nd.Value);
                                    ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + "," + nd.Value + ")\n");
                                    ReplaceOldValue(currControlIdx, nd.Value.ToString());
                                    parameterCheckbox.Checked = false;

                                    parameterPictureBox.Image = Properties.Resources.green_led; //Set LED to green state
                                    nd.BackColor = SystemColors.Control;
                                    nd.ReadOnly = true;
                                    nd.InterceptArrowKeys = true;

                                    anyChanges = true;
                                }

                                break;

                            case "System.Windows.Forms.ComboBox":
                                ComboBox cb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as ComboBox;

                                if (parameterCheckbox.Checked)
                                {
                                    var oldVal = GetOldValue(currControlIdx);
                                    ConfigNewCmdsDGV.Rows.Add(cmdName, oldVal, cb.SelectedIndex);
                                    ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + "," + cb.SelectedIndex + ")\n");
                                    ReplaceOldValue(currControlIdx, cb.Text);
                                    parameterCheckbox.Checked = false;

                                    parameterPictureBox.Image = Properties.Resources.green_led; //Set LED to green state
                                    cb.BackColor = SystemColors.Control;

                                    anyChanges = true;
                                }

                                break;

                            case "PresentationControls.CheckBoxComboBox":
                                PresentationControls.CheckBoxComboBox ccb = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as PresentationControls.CheckBoxComboBox;

                                if (parameterCheckbox.Checked)
                                {
                                    GSatMicroLEDStates newStates = new GSatMicroLEDStates();
                                    newStates.GPS = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[0]).Checked;
                                    newStates.Message = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[1]).Checked;
                                    newStates.Power = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[2]).Checked;
                                    newStates.Satellite = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[3]).Checked;
                                    newStates.Alarm = ((System.Windows.Forms.CheckBox)ccb.CheckBoxItems[4]).Checked;

                                    // Both the old and the new states are packed to integers, so
                                    // the log shows two masks. The mask sent is computed from the
                                    // same new states, so it equals the logged new value.
                                    var oldValStates = GetOldMask(currControlIdx);
                                    var oldBitMask = GSatMicro.GetLEDBitMaskFromStates(oldValStates);
                                    ConfigNewCmdsDGV.Rows.Add(cmdName, oldBitMask, GSatMicro.GetLEDBitMaskFromStates(newStates));

                                    ReplaceOldMask(currControlIdx, newStates);

                                    int newBitMask = GSatMicro.GetLEDBitMaskFromStates(newStates);
                                    ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + "," + newBitMask + ")\n");

                                    parameterCheckbox.Checked = false;

                                    parameterPictureBox.Image = Properties.Resources.green_led; //Set LED to green state
                                    ccb.BackColor = SystemColors.Control;

                                    anyChanges = true;
                                }

                                break;

                            case "JCS.ToggleSwitch":
                                JCS.ToggleSwitch toggleSwitch = staticForm.Controls.Find("Param" + currControlIdx + "Label", true).FirstOrDefault() as JCS.ToggleSwitch;

                                if (parameterCheckbox.Checked)
                                {
                                    var currVal = GetOldValue(currControlIdx);

                                    // Parameter 14 is logged with INPUT1 and INPUT0 labels instead
                                    // of Yes and No. bool.Parse needs GetOldValue to return True
                                    // or False, which is the Checked.ToString() form passed to
                                    // ReplaceOldValue below.
                                    if (currControlIdx == 14)
                                    {
                                        ConfigNewCmdsDGV.Rows.Add(cmdName, bool.Parse(currVal) ? "INPUT1" : "INPUT0", toggleSwitch.Checked ? "INPUT1" : "INPUT0");
                                    }
                                    else
                                    {
                                        ConfigNewCmdsDGV.Rows.Add(cmdName, bool.Parse(currVal) ? "Yes" : "No", toggleSwitch.Checked ? "Yes" : "No");
                                    }

                                    // The device is sent 1 or 0, the same encoding used for
                                    // toggles in settings files.
                                    if (toggleSwitch.Checked)
                                    {
                                        ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + ",1)\n");
                                    }
                                    else
                                    {
                                        ToMicroCommands[cmdKey]("settings.flash(settings." + cmdName + ",0)\n");
                                    }

                                    ReplaceOldValue(currControlIdx, toggleSwitch.Checked.ToString());
                                    parameterCheckbox.Checked = false;
                                    parameterPictureBox.Image = Properties.Resources.green_led; //Set LED to green state
                                    // Setting AllowUserChange to false locks the toggle after a
                                    // write, in the same way ReadOnly locks the other editors.
                                    toggleSwitch.AllowUserChange = false;

                                    anyChanges = true;
                                }

                                break;
                            default:
                                // An unrecognised control type turns its LED red and still sets
                                // anyChanges, so the run reports success rather than no changes.
                                parameterPictureBox.Image = Properties.Resources.red_led;
                                anyChanges = true;

                                break;
                        }

                        // The pause after every index spaces out the serial commands and hands
                        // control back to the message loop. With N parameters a run takes at least
                        // N times 100 ms, even when nothing is ticked.
                        await Task.Delay(100);
                    }

                    // No changes is reported only when no box was ticked and every control type
                    // was recognised.
                    if (!anyChanges)
                    {
                        ConfigStatusLabel.Text = "No changes made by user...";
                        return;
                    }
                    else
                    {
                        ConfigStatusLabel.Text = "Successfully applied...";
                    }
                }
                catch (Exception e)
                {
                    // An exception stops the loop, so later parameters are not sent. The message
                    // is shown both in a message box and in the status label.
                    MessageBox.Show(e.Message);
                    ConfigStatusLabel.Text = e.Message;
                    parameterPictureBox.Image = Properties.Resources.red_led;
                }
            }
        }

        /// <summary>
        /// generates microAPI command for polling control values from GSatMicro via serial port
        /// </summary>
        private void readParamsButton_Click(object sender, EventArgs e)
        {
            // The read button is left disabled here. The status reports the poll as sent even when
            // no writeToSerial delegate exists.
            this.readParamsButton.Enabled = false;
            string cmdKey = "writeToSerial";
            try
            {
                if (ToMicroCommands.ContainsKey(cmdKey))
                {
                    // The command line is sent without awaiting or parsing any reply.
                    ToMicroCommands[cmdKey]("settings.listflash()\n");
                }

                ConfigStatusLabel.Text = "Poll request sent to GSatMicro";

                //Enable load default param button to allow man load default or preconfigured GSatMicro params stored in files
                this.setDefaultParamsButton.Enabled = true;
                // The select-all and default-parameter buttons are enabled only when the poll step
                // completes without an exception.
                this.selectAllParamsButton.Enabled = true;
            }
            catch (Exception x)
            {
                this.ConfigStatusLabel.Text = x.Message;
            }
        }

        private void writeParamsButton_Click(object sender, EventArgs e)
        {
            // Disabling the button keeps a second click from calling RunWorkerAsync on a busy
            // worker, which throws. Select-none is turned off and select-all on.
            this.writeParamsButton.Enabled = false;

            if (selectNoneParamsButton.Enabled)
            {
                selectNoneParamsButton.Enabled = false;
            }

            if (!selectAllParamsButton.Enabled)
            {
                selectAllParamsButton.Enabled = true;
            }

            // The write itself runs in writeParamsBackgroundWorker_RunWorkerCompleted once the
            // worker finishes.
            staticForm.writeParamsBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// sends changed control values to GSatMicro
        /// </summary>
        private async void writeParamsBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            // WriteParameters catches exceptions raised in its loop, so this handler has no catch,
            // and it does not re-enable the write button.
            await WriteParameters();
        }

        /// <summary>
        /// save controls values to a settings file
        /// </summary>
        private void saveParamsButton_Click(object sender, EventArgs e)
        {
            // Disabling first keeps a second click from starting the worker while it is still
            // busy.
            saveParamsButton.Enabled = false;
            staticForm.saveParamsBackgroundWorker.RunWorkerAsync();
        }

        private async void saveParamsBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Errors from the dialog, the extension check or WriteXml are caught and shown as
                // status text. The button is re-enabled after both success and failure.
                await SaveParameters();
            }
            catch (Exception x)
            {
                ConfigStatusLabel.Text = x.Message;
            }

            saveParamsButton.Enabled = true;
        }

        private void loadParamsButton_Click(object sender, EventArgs e)
        {
            loadParamsButton.Enabled = false;
            // The load runs in loadParamsBackgroundWorker_RunWorkerCompleted once the worker
            // finishes.
            staticForm.loadParamsBackgroundWorker.RunWorkerAsync();
        }

        private async void loadParamsBackgroundWorker_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            try
            {
                // Errors from ReadXml, the empty-table check or setting a control value end here
                // as status text. The load button is then re-enabled.
                await LoadParameters();
            }
            catch (Exception x)
            {
                ConfigStatusLabel.Text = x.Message;
            }

            loadParamsButton.Enabled = true;
        }

        private void ParamLabel_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Lets through control characters such as Backspace, the digits and the dot. Any other
            // typed character, such as a minus sign or a letter, is suppressed.
            if (!char.IsControl(e.KeyChar) && !char.IsDigit(e.KeyChar) && (e.KeyChar != '.'))
                e.Handled = true;
        }

        private void ClearNewConfigButton_Click(object sender, EventArgs e)
        {
            // Empties the log of values sent by WriteParameters.
            this.ConfigNewCmdsDGV.Rows.Clear();
        }

        private void ClearLogButton_Click(object sender, EventArgs e)
        {
            // Empties the log of rows applied from settings files by PopulateControls.
            this.ConfigInfoDGV.Rows.Clear();
        }

        /// <summary>
        /// Static, so it works through staticForm rather than this. It decodes the mask with
        /// GetLEDStatesFromBitMask and switches each of the five LED pictures between its on and
        /// off image.
        /// </summary>
        private static void ProcessLEDMask(int mask)
        {
            GSatMicroLEDStates states = GSatMicro.GetLEDStatesFromBitMask(mask);

            staticForm.powerLEDImage.Image = states.Power ? WELLANO.GSatMicroToolkit.Properties.Resources.powerOnLED : WELLANO.GSatMicroToolkit.Properties.Resources.powerOffLED;
            staticForm.gpsLEDImage.Image = states.GPS ? WELLANO.GSatMicroToolkit.Properties.Resources.gpsOnLED : WELLANO.GSatMicroToolkit.Properties.Resources.gpsOffLED;
            staticForm.satLEDImage.Image = states.Satellite ? WELLANO.GSatMicroToolkit.Properties.Resources.satOnLED : WELLANO.GSatMicroToolkit.Properties.Resources.satOffLED;
            staticForm.msgLEDImage.Image = states.Message ? WELLANO.GSatMicroToolkit.Properties.Resources.msgOnLED : WELLANO.GSatMicroToolkit.Properties.Resources.msgOffLED;
            staticForm.emerLEDImage.Image = states.Alarm ? WELLANO.GSatMicroToolkit.Properties.Resources.emergOnLED : WELLANO.GSatMicroToolkit.Properties.Resources.emergOffLED;
        }

        /// <summary>
        /// Stores the position on _micro and in the form's current-position fields, then shows it.
        /// The map links are visible unless both coordinates are exactly zero, so (0, 12.5) shows
        /// them while (0, 0) hides them.
        /// </summary>
        private static void UpdatePositionInfo(double Latitude, double Longitude)
        {
            staticForm._micro.Latitude = Latitude;
            staticForm._micro.Longitude = Longitude;
            staticForm._currLatitude = Latitude;
            staticForm._currLongitude = Longitude;
            staticForm.latLabel.Text = Latitude.ToString();
            staticForm.lonLabel.Text = Longitude.ToString();
            bool hasPosition = (Latitude != 0) || (Longitude != 0);

            staticForm.OpenStreetMapLinklabel.Visible = hasPosition;

            staticForm.GoogleMapLinklabel.Visible = hasPosition;

            staticForm.BingMapLinklabel.Visible = hasPosition;
        }

        private static void UpdateAltitude(double AltitudeMeters)
        {
            // Altitudes of -1000 or lower are ignored, which leaves the previous value and label
            // in place. Accepted values are shown rounded to whole meters, so 123.6 becomes 124.
            if (AltitudeMeters > -1000)
            {
                staticForm._micro.AltitudeMeters = AltitudeMeters;
                staticForm.altLabel.Text = string.Format("{0:f0}", AltitudeMeters);
            }
        }
        #endregion Private Methods
    }
}
