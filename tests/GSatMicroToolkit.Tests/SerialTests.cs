/*
 * Drives the main form's serial paths against a pseudo-terminal pair from Pty: the form opens
 * PortPath, and the test writes and reads the peer end. Connect points the saved Port and Baud
 * settings at the pair, calls ConnectSerial and waits for a carriage return at the peer as sign of
 * a live link; the tests then type commands, feed device output or answer dialogs with
 * ModalDialog. Changed settings are restored, and each form is closed and disposed in finally,
 * before Pty's Dispose stops the pair.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CommandLine;
using WELLANO.GSatMicroToolkit;
using WELLANO.GSatMicroToolkit.Properties;
using WELLANO.Shared;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    public class SerialTests
    {
        static void Connect(GSatMicroToolkitMainForm form, Pty pty)
        {
            // Set first because ConnectSerial receives only a flag, no port or baud of its own.
            Settings.Default.Port = pty.PortPath;
            Settings.Default.Baud = 115200;
            Assert.True((bool)Ui.Call(form, "ConnectSerial", false));
            // A carriage return arriving at the peer shows the form has written through the open
            // port.
            Assert.True(pty.WaitFor("\r"));
        }

        static bool IsOpen(GSatMicroToolkitMainForm form)
        {
            return (bool)Ui.Call(form, "SerialPortIsOpen");
        }

        static RichTextBox Shell(GSatMicroToolkitMainForm form)
        {
            return Ui.Get<RichTextBox>(form, "logRichTextBox");
        }

        [Fact]
        public void ConnectThroughDialogThenRememberedPortMenuAndDisconnect()
        {
            using (var pty = new Pty())
            {
                var form = Ui.NewForm();
                try
                {
                    ModalDialog.Handle(dialog =>
                    {
                        var connect = dialog as SerialConnectDialog;
                        if (connect == null)
                            return false;
                        // An empty port must leave OK disabled; this is checked before the real
                        // port is filled in.
                        connect.portComboBox.Text = string.Empty;
                        Assert.False(connect.okButton.Enabled);
                        connect.portComboBox.Text = pty.PortPath;
                        // SelectedItem is given a boxed int, which is matched against the combo's
                        // items by value.
                        connect.baudComboBox.SelectedItem = 115200;
                        connect.nameTextBox.Text = "bench";
                        connect.okButton.PerformClick();
                        return true;
                    }, () => Ui.Call(form, "serialToolStripMenuItem_Click", form, EventArgs.Empty));
                    Assert.True(IsOpen(form));
                    Assert.True(pty.WaitFor("\r"));
                    // Status text is the port, ' @ ', the baud and the name in brackets.
                    Assert.Equal(pty.PortPath + " @ 115200 (bench)", Ui.Get<ToolStripStatusLabel>(form, "connectToolStripStatusLabel").Text);

                    Ui.Call(form, "disconnectToolStripMenuItem_Click", form, EventArgs.Empty);
                    Assert.False(IsOpen(form));

                    // Rebuilding the Connect menu must list the remembered entry exactly once
                    // under the status text, and clicking it reconnects without the dialog.
                    Ui.Call(form, "connectToolStripMenuItem_DropDownOpening", form, EventArgs.Empty);
                    var item = Ui.Get<ToolStripMenuItem>(form, "connectToolStripMenuItem").DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == pty.PortPath + " @ 115200 (bench)");
                    item.PerformClick();
                    Assert.True(IsOpen(form));
                }
                finally
                {
                    // Removing the entry and saving keeps a stale pty path out of the remembered
                    // ports for later runs.
                    Settings.Default.UserSerialPorts?.RemoveAll(p => p.Port == pty.PortPath);
                    Settings.Default.Save();
                    form.Close();
                    form.Dispose();
                }
            }
        }

        [Fact]
        public void CommandLinePortAndBaudConnectAtStart()
        {
            using (var pty = new Pty())
            {
                // Only start arguments are given; the form must connect by itself and store 9600
                // as the baud.
                var form = Ui.NewForm("--port", pty.PortPath, "--baud", "9600");
                try
                {
                    Assert.True(pty.WaitFor("\r"));
                    Assert.True(IsOpen(form));
                    Assert.Equal(9600, Settings.Default.Baud);
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }

        /// <summary>Parses the given arguments through CommandLineOptions as the toolkit does.</summary>
        class TestOptions : CommandLineOptions
        {
            /// <summary>
            /// Parsing runs in the base constructor, so constructing the object is the whole parse.
            /// </summary>
            public TestOptions(string[] args) : base(args) { }

            /// <summary>
            /// Baud is a nullable int, so 'fast' cannot be converted and counts as one parse error,
            /// while the unknown --bogus option adds none to Errors.
            /// </summary>
            [Option('b', "baud")]
            public int? Baud { get; set; }
        }

        [Theory]
        [InlineData("--bogus 1", "One or more of these options were not recognized.", 0)]
        [InlineData("--baud fast", "The following error occured:", 1)]
        public void CommandLineParseRules(string args, string error, int errorCount)
        {
            TestOptions options = null;
            // Parse problems show a message box; answering No returns its text, and options is
            // assigned inside the delegate so its parser state can be read afterwards.
            string text = ModalDialog.AnswerMessageBox(DialogResult.No, () => options = new TestOptions(args.Split(' ')));
            Assert.Contains(error, text);
            // '--bogus 1' leaves 0 errors, '--baud fast' leaves 1.
            Assert.Equal(errorCount, options.LastParserState.Errors.Count);
        }

        [Fact]
        public void MissingPortGivesNotAvailablePrompt()
        {
            var form = Ui.NewForm();
            try
            {
                // A path that does not exist, so the port cannot be found.
                Settings.Default.Port = "/tmp/gsat-test-no-such-port";
                bool connected = true;
                // Passing true lets ConnectSerial show the not-available prompt; it is answered
                // Cancel, and ConnectSerial must then return false.
                string text = ModalDialog.AnswerMessageBox(DialogResult.Cancel, () => connected = (bool)Ui.Call(form, "ConnectSerial", true));
                Assert.Contains("The /tmp/gsat-test-no-such-port serial port is not available.", text);
                Assert.False(connected);
                Assert.False(IsOpen(form));
            }
            finally
            {
                form.Close();
                form.Dispose();
            }
        }

        [Fact]
        public void TypedCommandsReachThePeerAndHistoryWalks()
        {
            using (var pty = new Pty())
            {
                var form = Ui.NewForm();
                try
                {
                    Connect(form, pty);
                    var combo = Ui.Get<ComboBox>(form, "commandComboBox");
                    combo.Text = "first";
                    // Both '\r' and '\n' send; the expected peer text shows 'first' ended by '\r'
                    // and 'second' ended by '\r\n'.
                    Ui.Call(form, "commandComboBox_KeyPress", combo, new KeyPressEventArgs('\r'));
                    combo.Text = "second";
                    Ui.Call(form, "commandComboBox_KeyPress", combo, new KeyPressEventArgs('\n'));
                    Assert.True(pty.WaitFor("first\rsecond\r\n"));
                    // The command box is emptied after sending.
                    Assert.Equal(string.Empty, combo.Text);

                    // Up walks from newest to oldest ('second', then 'first'), Down walks back to
                    // 'second', and one more Down past the newest gives an empty box.
                    foreach (var step in new[] { Tuple.Create(Keys.Up, "second"), Tuple.Create(Keys.Up, "first"), Tuple.Create(Keys.Down, "second"), Tuple.Create(Keys.Down, "") })
                    {
                        Ui.Call(form, "commandComboBox_KeyDown", combo, new KeyEventArgs(step.Item1));
                        Assert.Equal(step.Item2, combo.Text);
                    }
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }

        [Fact]
        public void DeviceOutputShowsInShellWithColoursAndNonprintables()
        {
            using (var pty = new Pty())
            {
                var form = Ui.NewForm();
                try
                {
                    Connect(form, pty);
                    var shell = Shell(form);
                    // The second line wraps 'red' in the ANSI codes ESC[31m and ESC[0m; the codes
                    // must vanish from the text while the colour stays.
                    pty.Write("S:P g_hdop=20\r\n\x1b[31mred\x1b[0m plain\r\n");
                    Assert.True(Ui.WaitUntil(() => shell.Text.Contains("red plain")));
                    Assert.Contains("S:P g_hdop=20", shell.Text);
                    // Selecting the first character of 'red' exposes the colour it was drawn in,
                    // which must be 224,0,0.
                    shell.Select(shell.Text.IndexOf("red plain", StringComparison.Ordinal), 1);
                    Assert.Equal(Color.FromArgb(224, 0, 0).ToArgb(), shell.SelectionColor.ToArgb());

                    pty.Write("a\u0001b\r\n");
                    Assert.True(Ui.WaitUntil(() => shell.Text.Contains("ab")));
                    Ui.Call(form, "nonprintableCharactersToolStripMenuItem_Click", form, EventArgs.Empty);
                    pty.Write("c\u0002d\r\n");
                    Assert.True(Ui.WaitUntil(() => shell.Text.Contains("c\\x02d")));
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }

        [Fact]
        public void ScrollLockHoldsOutputUntilReleased()
        {
            using (var pty = new Pty())
            {
                var form = Ui.NewForm();
                try
                {
                    Connect(form, pty);
                    var shell = Shell(form);
                    // First click holds output, second releases it; the held line is in the shell
                    // right after release, without further pumping.
                    Ui.Call(form, "scrollLockToolStripMenuItem_Click", form, EventArgs.Empty);
                    pty.Write("held line\r\n");
                    // A full second of pumping gives the line time to arrive, so its absence shows
                    // the hold rather than a slow link.
                    Ui.Pump(1000);
                    Assert.DoesNotContain("held line", shell.Text);
                    Ui.Call(form, "scrollLockToolStripMenuItem_Click", form, EventArgs.Empty);
                    Assert.Contains("held line", shell.Text);
                }
                finally
                {
                    form.Close();
                    form.Dispose();
                }
            }
        }

        [Fact]
        public void FontDialogChangesTheShellFont()
        {
            var form = Ui.NewForm();
            // Font family and size live in shared settings, so they are restored in finally.
            string family = Settings.Default.FontFamily;
            float size = Settings.Default.FontSize;
            try
            {
                ModalDialog.Handle(dialog =>
                {
                    // Mono's common dialogs run in a form whose owner field is the dialog object.
                    var fontDialog = dialog.GetType().GetField("owner", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(dialog) as FontDialog;
                    if (fontDialog == null)
                        return false;
                    fontDialog.Font = new Font(FontFamily.GenericMonospace, 14);
                    // Closing the wrapping form with OK makes the chosen 14-point monospace font
                    // count as picked, and the shell must then use it.
                    dialog.DialogResult = DialogResult.OK;
                    return true;
                }, () => Ui.Call(form, "fontToolStripMenuItem_Click", form, EventArgs.Empty));
                Assert.Equal(14, Shell(form).Font.Size);
                Assert.Equal(FontFamily.GenericMonospace.Name, Shell(form).Font.FontFamily.Name);
            }
            finally
            {
                Settings.Default.FontFamily = family;
                Settings.Default.FontSize = size;
                form.Close();
                form.Dispose();
            }
        }

        [Fact]
        public void EditMenuCutsCopiesDeletesSelectsAllAndClears()
        {
            var form = Ui.NewForm();
            try
            {
                var shell = Shell(form);
                form.AppendText("alpha beta gamma delta\r");
                shell.Select(shell.Text.IndexOf("beta", StringComparison.Ordinal), 4);
                Ui.Call(form, "copyToolStripMenuItem_Click", form, EventArgs.Empty);
                Assert.Equal("beta", Clipboard.GetText());

                shell.Select(shell.Text.IndexOf("gamma", StringComparison.Ordinal), 6);
                Ui.Call(form, "cutToolStripMenuItem_Click", form, EventArgs.Empty);
                // Cut takes 'gamma ' with its trailing space, leaving 'alpha beta delta'.
                Assert.Equal("gamma ", Clipboard.GetText());
                Assert.StartsWith("alpha beta delta", shell.Text);

                // Characters 0 to 5 are 'alpha ', so Delete leaves 'beta delta'.
                shell.Select(0, 6);
                Ui.Call(form, "deleteToolStripMenuItem_Click", form, EventArgs.Empty);
                Assert.StartsWith("beta delta", shell.Text);

                Ui.Call(form, "selectAllToolStripMenuItem_Click", form, EventArgs.Empty);
                Assert.Equal(shell.Text, shell.SelectedText);
                // Delete All must leave the shell empty after Select All covered the whole text.
                Ui.Call(form, "deleteAllToolStripMenuItem_Click", form, EventArgs.Empty);
                Assert.Equal(string.Empty, shell.Text);
            }
            finally
            {
                form.Close();
                form.Dispose();
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void LogFileStartsAndStops(bool timestamp)
        {
            string file = Path.GetTempFileName();
            var form = Ui.NewForm();
            try
            {
                Settings.Default.LogFileName = file;
                // No appending and no saved history, so the file can hold only lines appended
                // while logging runs.
                Settings.Default.IsLogToAppend = false;
                Settings.Default.IsLogToSaveHistory = false;
                ModalDialog.Handle(dialog =>
                {
                    var settings = dialog as StartLogSettings;
                    if (settings == null)
                        return false;
                    settings.AddTimestampCheckBox.Checked = timestamp;
                    // Confirming the settings starts logging; the next LogToolbarBtn_Click stops
                    // it.
                    Ui.Get<Button>(settings, "okBtn").PerformClick();
                    return true;
                }, () => Ui.Call(form, "LogToolbarBtn_Click", form, EventArgs.Empty));

                form.AppendText("logged line\r");
                Ui.Call(form, "LogToolbarBtn_Click", form, EventArgs.Empty);
                // Appended after stop, so it must not reach the file.
                form.AppendText("after stop\r");

                // With timestamps the line is prefixed with date, time and ': '; the '\r' ending
                // is written as '\r\n', and the anchors prove 'after stop' is absent.
                Assert.Matches(timestamp ? @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d: logged line\r\n$" : "^logged line\r\n$", File.ReadAllText(file));
            }
            finally
            {
                form.Close();
                form.Dispose();
                File.Delete(file);
            }
        }
    }
}
