/*
 * Each test feeds trace text either to GSatMicroTraceParser or to the main form's private
 * ParseTraceData, then reads back label texts, grid row counts and list items through Ui's
 * reflection helpers. Dashboard opens a fresh window on its dashboard tab, so every row count
 * starts from an empty grid. Snapshot records every label and count, which lets a test show that
 * input changed nothing. One test connects the form to a Pty and checks the command the form
 * writes back to the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WELLANO.GSatMicroToolkit;
using WELLANO.GSatMicroToolkit.Properties;
using WELLANO.GSatMircoTraceParser;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>The trace parser and the dashboard jobs the device's traces drive.</summary>
    public class TraceTests
    {
        /// <summary>
        /// Each record prints as "Class:Subclass" followed by its fields joined by "|", with "-"
        /// for a null subclass or field name; for example, a quoted msg keeps its inner comma, a
        /// bare "internal" gets an empty value, and the unterminated "I:RX" line and the non-trace
        /// lines give no record.
        /// </summary>
        [Theory]
        [InlineData("C:GC id=0, term=1, msg=\"Done, in 340 ms\"\r\n", "C:GC id=0|term=1|msg=Done, in 340 ms")]
        [InlineData("G:F internal, f=4\r\n", "G:F internal=|f=4")]
        [InlineData("U: \"autorun done\", 42\r\n", "U:- -=autorun done|-=42")]
        [InlineData("G:S G12=45,30,42,0, L65=10,20,30,0\r\n", "G:S G12=45,30,42,0|L65=10,20,30,0")]
        [InlineData("G:P\r\nB:S pct=50\r\nI:RX buf=0x48", "G:P \nB:S pct=50")]
        [InlineData("> settings.listflash()\r\nGps: fix\r\n", "")]
        public void ParserSplitsLinesIntoClassSubclassAndFields(string text, string expected)
        {
            var records = GSatMicroTraceParser.ParseTraceString(text);
            // Records are joined with "\n", so a record with no fields prints as "G:P " with a
            // trailing space.
            Assert.Equal(expected, string.Join("\n", records.Select(r => r.Class + ":" + (r.Subclass ?? "-") + " "
                + string.Join("|", r.Fields.Select(f => (f.Name ?? "-") + "=" + f.Value)))));
        }

        /// <summary>Opens the window with its dashboard tab selected, as a user would.</summary>
        static GSatMicroToolkitMainForm Dashboard()
        {
            var form = Ui.NewForm();
            var tabs = Ui.Get<TabControl>(form, "MainTabControl");
            // Selecting the dashboard tab before any trace arrives matches how a user sees the
            // grids and labels being filled.
            tabs.SelectedTab = tabs.TabPages["DashboardPage"];
            // Pumping lets the tab change be handled before the caller parses its first trace.
            Ui.Pump();
            return form;
        }

        /// <summary>
        /// Looks up the control by its form field name, so both labels and other controls can be
        /// read.
        /// </summary>
        static string Text(Form form, string label)
        {
            return Ui.Get<Control>(form, label).Text;
        }

        [Fact]
        public void PositionTraceFillsThePositionLabels()
        {
            using (var form = Dashboard())
            {
                // The expected texts show that altitude 372.4 is shown as 372, heading gets a
                // degree sign, speed 2.5 is shown as 9 (a factor of 3.6), and nv=1 is shown as
                // True.
                Ui.Call(form, "ParseTraceData", "G:P lat=46.5191, lon=6.6323, a=372.4, c=56.3, s=2.5, d=2026-12-13 14:35:07, nv=1, f=4");
                Assert.Equal(new[] { "46.5191", "6.6323", "372", "56.3°", "9", "True" },
                    new[] { "latLabel", "lonLabel", "altLabel", "headLabel", "spdLabel", "fixValidLabel" }.Select(l => Text(form, l)));
                // The time label is compared with the local long-time format of the same moment,
                // so the test holds under any culture.
                Assert.Equal(new DateTime(2026, 12, 13, 14, 35, 7).ToLongTimeString(), Text(form, "timeLabel"));
                form.Close();
            }
        }

        /// <summary>
        /// Each case gives a trace, the grid it should fill, that grid's expected row count, and
        /// optionally a label with its text; for example, wk_reason=3 is shown as "RTC", mt=1 as a
        /// full sentence, and a nameless U: message adds no row but sets the autorun label.
        /// </summary>
        [Theory]
        [InlineData("G:N sub=1, code=0", "GNSSInfoDGV", 2, "GNSSNotificationLabel", "0")]
        [InlineData("G:S gps=on, G12=45,30,42,0", "GNSSInfoDGV", 2, "GNSSStatusLabel", "on")]
        [InlineData("B:S pct=120, v=4.05, pwr=1", "BatteryInfoDGV", 1, null, null)]
        [InlineData("B:T vregin=5.02, err=none", "MainInfoDGV", 2, "BatteryErrorLabel", "none")]
        [InlineData("BT:T bluetooth=on, module_configured=1", "BLEInfoDGV", 2, "BLEStatusLabel", "on")]
        [InlineData("IO:T wk_reason=3", "IOInfoDGV", 1, "GPIOWakeupResLabel", "RTC")]
        [InlineData("M:I gs_version=3.2.0, init=settings", "MainInfoDGV", 2, "MainInfoInitLabel", "Settings")]
        [InlineData("U: \"autorun.lua: report sent\"", "MainInfoDGV", 0, "AutorunLastMsgLabel", "autorun.lua: report sent")]
        [InlineData("A: err=i2c_timeout", "AccelInfoDGV", 1, "AccelErrorLabel", "i2c_timeout")]
        [InlineData("I:T signal=4, mt=1", "IridiumInfoDGV", 2, "mtStatusLabel", "SBD message successfully received from the GSS")]
        [InlineData("GS:DCM aes_ccm=ok, seq=4, len=32", "GSatTrackInfoDGV", 2, null, null)]
        [InlineData("GS:EP pos_enc=1a2b, seq=4", "GSatTrackInfoDGV", 1, null, null)]
        [InlineData("GS:HC warn=low, seq=4", "GSatTrackInfoDGV", 1, null, null)]
        [InlineData("E:SHK key=\"2b7e1516\", seq=4", "AESInfoDGV", 1, null, null)]
        [InlineData("E:T invalidKey=1, seq=4", "AESInfoDGV", 1, null, null)]
        [InlineData("L:S mask=5, seq=4", "LEDInfoDGV", 1, null, null)]
        [InlineData("G:T 42, strat=1", "GNSSInfoDGV", 1, null, null)]
        [InlineData("I:TX 42, msg=0x41", "IridiumInfoDGV", 1, null, null)]
        [InlineData("C:SC id=3, term=1, l=2, e=0", "CacheInfoDGV", 4, null, null)]
        public void EachTraceFamilyAddsItsRowsAndLabels(string trace, string grid, int rows, string label, string text)
        {
            using (var form = Dashboard())
            {
                Ui.Call(form, "ParseTraceData", trace);
                // The window is new for each case, so the count comes from this one trace alone.
                Assert.Equal(rows, Ui.Get<DataGridView>(form, grid).Rows.Count);
                if (label != null)
                    Assert.Equal(text, Text(form, label));
                form.Close();
            }
        }

        [Fact]
        public void IridiumMessagesFillTheListsAndDoubleClickShowsTheText()
        {
            using (var form = Dashboard())
            {
                // The three lines arrive in one chunk, and each must be handled on its own.
                Ui.Call(form, "ParseTraceData", "I:RX buf=0x48656c6c6f2c2062617365\r\nI:TX msg=0x706f73203436\r\nI:RX err=timeout");
                var log = Ui.Get<ListView>(form, "MessagesLogLV");
                // Time, description, name, value.
                var error = Ui.Get<DataGridView>(form, "IridiumInfoDGV").Rows[1];
                // Cells 1 to 3 of the error row hold the subclass, field name and value; cell 0
                // holds the time, which is clock-dependent and is only checked as non-empty.
                Assert.Equal(new object[] { "RX", "err", "timeout" }, new[] { 1, 2, 3 }.Select(i => error.Cells[i].Value));
                Assert.False(string.IsNullOrEmpty(error.Cells[0].Value as string));
                // The hex buf payload appears decoded as text in the messages log, and the sent
                // msg payload appears decoded in the MO list.
                Assert.Equal("Hello, base", log.Items[0].SubItems[3].Text);
                Assert.Equal("pos 46", Ui.Get<ListView>(form, "MOMessagesLV").Items[0].SubItems[2].Text);

                string shown = null;
                // The item is selected first, as a user's click would do before the double-click.
                log.Items[0].Selected = true;
                // The handler declines any other modal form, so only the MessageContentForm is
                // read and closed while the double-click call runs.
                ModalDialog.Handle(dialog =>
                {
                    if (!(dialog is MessageContentForm))
                        return false;
                    shown = dialog.Controls.OfType<TextBox>().Single().Text;
                    dialog.Close();
                    return true;
                }, () => Ui.Call(form, "MessagesLogLV_DoubleClick", log, EventArgs.Empty));
                Assert.Equal("Hello, base", shown);
                form.Close();
            }
        }

        [Fact]
        public void NegativeMagnetometerAndAccelerometerReadingsAreScaled()
        {
            using (var form = Dashboard())
            {
                // The expected values give -550 / 1100 = -0.5 gauss and -8192 / 16384 = -0.5 G;
                // they are compared via ToString so the decimal separator follows the current
                // culture.
                Ui.Call(form, "ParseTraceData", "A:T mx=-550, ax=-8192");
                var rows = Ui.Get<DataGridView>(form, "AccelInfoDGV").Rows;
                Assert.Equal(new object[] { (-0.5).ToString() + " gauss", (-0.5).ToString() + " G" }, new[] { 0, 1 }.Select(i => rows[i].Cells[3].Value));
                form.Close();
            }
        }

        [Fact]
        public void MtMessageIsClearedOnTheDeviceOnceTextAndBinaryHaveArrived()
        {
            using (var pty = new Pty())
            using (var form = Ui.NewForm())
            {
                // The port and baud settings are set before ConnectSerial, which opens the
                // configured port.
                Settings.Default.Port = pty.PortPath;
                Settings.Default.Baud = 115200;
                Assert.True((bool)Ui.Call(form, "ConnectSerial", false));
                var mt = Ui.Get<ListView>(form, "MTMessagesLV");

                // The first part (term=0) carries only the text and must already add the MT list
                // item.
                pty.Write("C:GC id=7, term=0, msg=\"Return to camp\"\r\n");
                Assert.True(Ui.WaitUntil(() => mt.Items.Count == 1));
                // The second part (term=1) completes the message with its binary, and only then is
                // the clear command for id 7 expected on the device.
                pty.Write("C:GC id=7, term=1, bin=0x52657475726e\r\n");
                Assert.True(pty.WaitFor("cache.clearcache(cache.MT,7)\n"));
                // Sub-items 1 to 3 of the single MT item hold the id, the binary and the text, so
                // both parts were merged into one entry.
                Assert.Equal(new[] { "7", "0x52657475726e", "Return to camp" }, new[] { 1, 2, 3 }.Select(i => mt.Items[0].SubItems[i].Text));
                // Only the second part triggered the command.
                Assert.Equal(1, pty.Received.Split(new[] { "cache.clearcache" }, StringSplitOptions.None).Length - 1);
                form.Close();
            }
        }

        /// <summary>Every label's text and every grid's and list's row count in the window.</summary>
        static List<string> Snapshot(Control parent)
        {
            var state = new List<string>();
            // The walk is depth-first in Controls order, so two snapshots of an unchanged window
            // compare equal item by item.
            foreach (Control c in parent.Controls)
            {
                if (c is Label) state.Add(c.Name + "=" + c.Text);
                if (c is DataGridView) state.Add(c.Name + "#" + ((DataGridView)c).Rows.Count);
                if (c is ListView) state.Add(c.Name + "#" + ((ListView)c).Items.Count);
                state.AddRange(Snapshot(c));
            }
            return state;
        }

        [Fact]
        public void TwoTracesInOneChunkBothArriveAndOtherLinesChangeNothing()
        {
            using (var form = Dashboard())
            {
                var before = Snapshot(form);
                // An echoed command, an "ERROR:" line and a lower-case "gp:p" line must all leave
                // every label and count as it was.
                Ui.Call(form, "ParseTraceData", "settings.listflash()\r\nERROR: lat=1, lon=2\r\ngp:p lat=1, lon=2\r\n");
                Assert.Equal(before, Snapshot(form));

                // Two traces of different families in one chunk must each set their own label.
                Ui.Call(form, "ParseTraceData", "B:R rcomp=92\r\nBT:P err=timeout\r\n");
                Assert.Equal("92", Text(form, "BatteryRCompLabel"));
                Assert.Equal("timeout", Text(form, "BLEErrorLabel"));
                form.Close();
            }
        }
    }
}
