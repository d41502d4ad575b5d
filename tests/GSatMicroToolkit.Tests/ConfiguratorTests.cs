using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WELLANO.GSatMicroToolkit;
using WELLANO.GSatMicroToolkit.Properties;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>The Configurator tab's jobs, through the real window and its handlers.</summary>
    public class ConfiguratorTests
    {
        /// <summary>
        /// Number of parameter editors, Param1 to Param31; every loop and every all-ticked check
        /// below runs over 1..Count.
        /// </summary>
        const int Count = 31;

        /// <summary>Opens the window on the Configurator tab, connected to the pty's port.</summary>
        static GSatMicroToolkitMainForm Open(Pty pty = null)
        {
            var form = Ui.NewForm();
            // Index 2 is the Configurator tab, from the tab order that LayoutTests checks. Pumping
            // lets the switch take effect before the editors are used.
            Ui.Get<TabControl>(form, "MainTabControl").SelectedIndex = 2;
            Ui.Pump();
            if (pty != null)
            {
                Settings.Default.Port = pty.PortPath;
                Settings.Default.Baud = 115200;
                // Fails at once if the pty port cannot be opened, rather than later in a wait.
                Assert.True((bool)Ui.Call(form, "ConnectSerial", false));
            }
            return form;
        }

        static Control Editor(Form form, int i) => Ui.Get<Control>(form, "Param" + i + "Label");
        static CheckBox Tick(Form form, int i) => Ui.Get<CheckBox>(form, "Param" + i + "CheckBox");
        static Button Button(Form form, string name) => Ui.Get<Button>(form, name);
        static DataGridView Grid(Form form, string name) => Ui.Get<DataGridView>(form, name);

        /// <summary>The editor's value in the form the device reports it.</summary>
        static string Shown(Control c)
        {
            // Bit n stands for the nth of the first five items. For example, items 0 and 2 give 5,
            // and adding item 4 gives 5 + 16 = 21.
            if (c is PresentationControls.CheckBoxComboBox box)
            {
                int mask = 0;
                for (int bit = 0; bit < 5; bit++)
                    if (box.CheckBoxItems[bit].Checked)
                        mask |= 1 << bit;
                return mask.ToString();
            }
            // A combo box reports the index of its choice, not its text.
            if (c is ComboBox combo)
                return combo.SelectedIndex.ToString();
            if (c is NumericUpDown number)
                return number.Value.ToString();
            if (c is JCS.ToggleSwitch toggle)
                return toggle.Checked ? "1" : "0";
            return c.Text;
        }

        /// <summary>Device name of parameter i, as WriteParameters picks it.</summary>
        static string Name(Form form, int i)
        {
            // Two lookups: GSatMicroCmds gives the command for parameter i, and the description
            // table gives the device name for that command. First throws if either has no entry.
            string cmd = Ui.Get<Dictionary<string, int>>(form, "GSatMicroCmds").First(x => x.Value == i).Key;
            return Ui.Get<Dictionary<string, string>>(form, "GSatMicroCmdsDescription").First(x => x.Value == cmd).Key;
        }

        /// <summary>Values unlike the defaults, each valid for its editor type.</summary>
        static Dictionary<int, string> DeviceValues(Form form, int offset = 0)
        {
            var values = new Dictionary<int, string>();
            for (int i = 1; i <= Count; i++)
            {
                Control c = Editor(form, i);
                // Each value is valid for its editor and unlike the defaults. Text editors get 100
                // + i, so Param1 gets 101. Toggles alternate with i: at offset 0, i = 1 gives 0
                // and i = 2 gives 1. The offset shifts every value, so a second read differs from
                // the first everywhere.
                values[i] = c is PresentationControls.CheckBoxComboBox ? (5 + offset).ToString()
                    : c is ComboBox ? (1 + offset).ToString()
                    : c is NumericUpDown ? (7 + offset).ToString()
                    : c is JCS.ToggleSwitch ? ((1 + i + offset) % 2).ToString()
                    : (100 + i + offset).ToString();
            }
            return values;
        }

        /// <summary>Clicks Read and answers settings.listflash() from the pty's peer end as the device does.</summary>
        static void Read(Form form, Pty pty, Dictionary<int, string> values)
        {
            // Only text received after this point counts, so a listflash from an earlier read
            // cannot satisfy the wait. Here the command ends in "\n".
            int before = pty.Received.Length;
            Button(form, "readParamsButton").PerformClick();
            Assert.True(Ui.WaitUntil(() => pty.Received.Substring(before).Contains("settings.listflash()\n")));
            // One "S:P name=value\r\n" line per parameter, as the device reports.
            pty.Write(string.Concat(values.Select(v => "S:P " + Name(form, v.Key) + "=" + v.Value + "\r\n")));
            // The wait's result is ignored: AssertShown below names the first parameter that
            // differs, rather than failing on a bare false.
            Ui.WaitUntil(() => values.All(v => Shown(Editor(form, v.Key)) == v.Value));
            AssertShown(form, values);
        }

        static void AssertShown(Form form, Dictionary<int, string> values)
        {
            foreach (var v in values)
                Assert.True(v.Value == Shown(Editor(form, v.Key)), "Param" + v.Key + ": expected " + v.Value + ", shown " + Shown(Editor(form, v.Key)));
        }

        /// <summary>
        /// Answers the file dialog once the program shows it, which is after the click has
        /// returned, as a user would.
        /// </summary>
        static void AnswerFileDialog(FileDialog dialog, string path)
        {
            // Polls every 100 ms on the window's thread, so it ticks while the program pumps
            // messages for the dialog.
            var timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // The shown window is read from FileDialog's non-public field "form"; it is null
                // or hidden until the dialog opens.
                var shown = (Form)typeof(FileDialog).GetField("form", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(dialog);
                if (shown == null || !shown.Visible)
                    return;
                // Stopped at the first hit, so the dialog is answered once.
                timer.Dispose();
                ModalDialog.AnswerFileDialog(shown, path);
            };
            timer.Start();
        }

        [Fact]
        public void ReadFillsEveryEditorAndWriteSendsEachTickedChange()
        {
            using (var pty = new Pty())
            using (var form = Open(pty))
            {
                Read(form, pty, DeviceValues(form));
                // One row per parameter.
                Assert.Equal(Count, Grid(form, "ConfigInfoDGV").Rows.Count);

                // Ticking is what unlocks an editor; the write sends only ticked parameters.
                Tick(form, 1).Checked = true;
                Assert.False(((TextBox)Editor(form, 1)).ReadOnly);
                Editor(form, 1).Text = "600";
                Tick(form, 6).Checked = true;
                ((NumericUpDown)Editor(form, 6)).Value = 9;
                Tick(form, 10).Checked = true;
                ((PresentationControls.CheckBoxComboBox)Editor(form, 10)).CheckBoxItems[4].Checked = true;
                Tick(form, 14).Checked = true;
                ((JCS.ToggleSwitch)Editor(form, 14)).Checked = false;
                Tick(form, 25).Checked = true;
                ((ComboBox)Editor(form, 25)).SelectedIndex = 3;
                Button(form, "writeParamsButton").PerformClick();

                Assert.True(Ui.WaitUntil(() => Ui.Get<Label>(form, "ConfigStatusLabel").Text == "Successfully applied...", 10000));
                // led_mask is 21 because item 4 (16) is added to the 5 that was read. The toggle
                // switched off gives 0, and the combo gives its index, 3.
                foreach (string line in new[] { "g_timeout,600", "i_tx_retries,9", "led_mask,21", "t_adc_id,0", "report_format,3" })
                    Assert.Contains("settings.flash(settings." + line + ")\n", pty.Received);
                // One row for each of the five ticked changes.
                Assert.Equal(5, Grid(form, "ConfigNewCmdsDGV").Rows.Count);
                // After the write, the editor keeps the written value instead of falling back to
                // the read one.
                Assert.Equal("600", Editor(form, 1).Text);

                Button(form, "ClearNewConfigButton").PerformClick();
                Button(form, "ClearLogButton").PerformClick();
                Assert.Equal(0, Grid(form, "ConfigNewCmdsDGV").Rows.Count);
                Assert.Equal(0, Grid(form, "ConfigInfoDGV").Rows.Count);
                form.Close();
            }
        }

        [Fact]
        public void SaveToFileAndLoadBackIntoTheEditors()
        {
            // A unique name in the temp folder, with the ending the save accepts.
            string path = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N") + ".wellanoMicroStngs");
            using (var pty = new Pty())
            using (var form = Open(pty))
            {
                var saved = DeviceValues(form);
                Read(form, pty, saved);
                AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveSettingsToFileDialog"), path);
                Button(form, "saveParamsButton").PerformClick();
                // Both conditions are needed: the button comes back only when saving has finished,
                // and the file alone could still be half written.
                Assert.True(Ui.WaitUntil(() => File.Exists(path) && Button(form, "saveParamsButton").Enabled));

                // Offset 1 makes every editor differ from the saved values, so the load is visible
                // in every editor.
                var other = DeviceValues(form, 1);
                Read(form, pty, other);
                AnswerFileDialog(Ui.Get<OpenFileDialog>(form, "loadSettingsFromFileDialog"), path);
                Button(form, "loadParamsButton").PerformClick();
                Assert.True(Ui.WaitUntil(() => Button(form, "loadParamsButton").Enabled));
                AssertShown(form, saved);
                // Loading ticks every parameter it fills.
                Assert.All(Enumerable.Range(1, Count), i => Assert.True(Tick(form, i).Checked));

                // Unticking a loaded parameter gives back the device's value; a later read shows
                // in full and the next tick and untick keeps it.
                Tick(form, 1).Checked = false;
                // other[1] is 102, the device value from the second read, not the loaded 101.
                Assert.Equal(other[1], Editor(form, 1).Text);
                var again = DeviceValues(form, 2);
                Read(form, pty, again);
                Tick(form, 1).Checked = true;
                Tick(form, 1).Checked = false;
                Assert.Equal(again[1], Editor(form, 1).Text);
                form.Close();
            }
            File.Delete(path);
        }

        [Fact]
        public void SaveUnderAnotherEndingAndLoadOfABrokenFileAreReportedAndTheButtonsComeBack()
        {
            string folder = Path.Combine(Path.GetTempPath(), "cfg" + Guid.NewGuid().ToString("N"));
            string text = Path.Combine(folder, "settings.txt"), broken = Path.Combine(folder, "broken.wellanoMicroStngs");
            Directory.CreateDirectory(folder);
            // Content that does not form a whole settings file, so the load must fail.
            File.WriteAllText(broken, "<settings");
            // No serial connection; saving and loading work on the editors alone.
            using (var form = Open())
            {
                var status = Ui.Get<Label>(form, "ConfigStatusLabel");
                AnswerFileDialog(Ui.Get<SaveFileDialog>(form, "saveSettingsToFileDialog"), text);
                Button(form, "saveParamsButton").PerformClick();
                Assert.True(Ui.WaitUntil(() => Button(form, "saveParamsButton").Enabled));
                Assert.Contains(".txt", status.Text);
                // A save under another ending is refused: the status names the ending and no file
                // is written.
                Assert.False(File.Exists(text));

                // Cleared so that the check below sees only what the load reports.
                status.Text = "";
                AnswerFileDialog(Ui.Get<OpenFileDialog>(form, "loadSettingsFromFileDialog"), broken);
                Button(form, "loadParamsButton").PerformClick();
                Assert.True(Ui.WaitUntil(() => Button(form, "loadParamsButton").Enabled));
                Assert.NotEqual("", status.Text);
                form.Close();
            }
            Directory.Delete(folder, true);
        }

        [Fact]
        public void SetDefaultsFillsEveryTickedEditor()
        {
            using (var pty = new Pty())
            using (var form = Open(pty))
            {
                var read = DeviceValues(form);
                Read(form, pty, read);
                Button(form, "selectAllParamsButton").PerformClick();
                // Parameter 2 is unticked, so it keeps the read value while every other parameter
                // takes its default.
                Tick(form, 2).Checked = false;
                Button(form, "setDefaultParamsButton").PerformClick();

                // Copied, so the form's own table of defaults is left unchanged.
                var expected = Ui.Get<Dictionary<int, string>>(form, "GSatMicroCmdsDefaults").ToDictionary(x => x.Key, x => x.Value);
                expected[2] = read[2];
                AssertShown(form, expected);
                form.Close();
            }
        }

        [Fact]
        public void SelectAllUnlocksEveryEditorAndSelectNoneRestoresThem()
        {
            using (var pty = new Pty())
            using (var form = Open(pty))
            {
                var read = DeviceValues(form);
                Read(form, pty, read);
                var param1 = (TextBox)Editor(form, 1);

                Button(form, "selectAllParamsButton").PerformClick();
                Assert.All(Enumerable.Range(1, Count), i => Assert.True(Tick(form, i).Checked));
                Assert.False(param1.ReadOnly);
                // This edit is dropped by Select None and must not show again.
                param1.Text = "999";

                Button(form, "selectNoneParamsButton").PerformClick();
                Assert.All(Enumerable.Range(1, Count), i => Assert.False(Tick(form, i).Checked));
                Assert.True(param1.ReadOnly);
                AssertShown(form, read);

                // The abandoned edit must not come back on the next tick and untick.
                Tick(form, 1).Checked = true;
                Tick(form, 1).Checked = false;
                Assert.Equal(read[1], param1.Text);
                form.Close();
            }
        }

        [Fact]
        public void EditorHelpShowsTheRangeAndNumericEditorsRefuseLetters()
        {
            using (var form = Open())
            {
                Control param1 = Editor(form, 1);
                // The tooltip is filled on mouse enter. Param1's range is 0 to 86400.
                Ui.Call(param1, "OnMouseEnter", EventArgs.Empty);
                string tip = Ui.Get<ToolTip>(form, "ControlsToolTip").GetToolTip(param1);
                Assert.Contains("Minimum:  0", tip);
                Assert.Contains("Maximum:  86400", tip);

                var letter = new KeyPressEventArgs('a');
                var digit = new KeyPressEventArgs('7');
                // Handled true means the key is swallowed: letters are refused, digits pass.
                Ui.Call(param1, "OnKeyPress", letter);
                Ui.Call(param1, "OnKeyPress", digit);
                Assert.True(letter.Handled);
                Assert.False(digit.Handled);
                form.Close();
            }
        }
    }
}
