/*
 * Checks the main form's tab order and the hooks its trace parsing and parameter editors rest on,
 * calling private members through Ui.Call and finding controls by name with Ui.Get. Position
 * traces reach the dashboard only once its tab is selected, parameter checkboxes lock and unlock
 * their editors, a battery trace fills two dashboard grids, and the baud, nonprintable and exit
 * menus behave.
 */
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>The main window's layout and the hooks the jobs rest on.</summary>
    public class LayoutTests
    {
        [Fact]
        public void PositionTracesPassOnceTheDashboardTabIsOpened()
        {
            using (var form = Ui.NewForm())
            {
                var tabs = Ui.Get<TabControl>(form, "MainTabControl");
                // Names and order both count: setting SelectedIndex to 1 below relies on
                // DashboardPage being second.
                Assert.Equal(new[] { "ShellPage", "DashboardPage", "ConfiguratorPage", "FWLoaderPage" }, tabs.TabPages.Cast<TabPage>().Select(p => p.Name));
                var latitude = Ui.Get<Label>(form, "latLabel");

                // Fed while the first tab is selected, the position trace leaves the latitude
                // label at its '-' placeholder.
                Ui.Call(form, "ParseTraceData", "G:P lat=47.5, lon=8.25");
                Assert.Equal("-", latitude.Text);

                // Index 1 is DashboardPage; the same trace now sets the label to 47.5.
                tabs.SelectedIndex = 1;
                Ui.Call(form, "ParseTraceData", "G:P lat=47.5, lon=8.25");
                Assert.Equal("47.5", latitude.Text);
                form.Close();
            }
        }

        [Theory]
        [InlineData(1)]
        [InlineData(6)]
        [InlineData(9)]
        public void TickingAParameterUnlocksItsEditorAndUntickingLocksIt(int index)
        {
            using (var form = Ui.NewForm())
            {
                var checkBox = Ui.Get<CheckBox>(form, "Param" + index + "CheckBox");
                var editor = Ui.Get<Control>(form, "Param" + index + "Label");
                // Each sampled editor must sit directly in tableLayoutPanel10.
                Assert.Same(Ui.Get<TableLayoutPanel>(form, "tableLayoutPanel10"), editor.Parent);
                Assert.True(Locked(editor));

                checkBox.Checked = true;
                Assert.False(Locked(editor));
                // Ticking also gives the row's picture box an image.
                Assert.NotNull(Ui.Get<PictureBox>(form, "Param" + index + "Image").Image);

                checkBox.Checked = false;
                Assert.True(Locked(editor));
                form.Close();
            }
        }

        /// <summary>
        /// Maps each editor kind to its lock: ReadOnly for TextBox and NumericUpDown, a false
        /// AllowUserChange for a ToggleSwitch; any other control type fails the cast and so fails
        /// the test.
        /// </summary>
        static bool Locked(Control editor)
        {
            if (editor is TextBox) return ((TextBox)editor).ReadOnly;
            if (editor is NumericUpDown) return ((NumericUpDown)editor).ReadOnly;
            return !((JCS.ToggleSwitch)editor).AllowUserChange;
        }

        [Fact]
        public void BatteryTraceFitsTheDashboardGrids()
        {
            using (var form = Ui.NewForm())
            {
                // The rows after the battery part reuse its array and carry six values; a grid
                // with fewer columns throws, and the rest of the trace is lost.
                Ui.Call(form, "ParseTraceData", "B:T pwr=1, pct=50, v=3.9, err=0, vregin=4100");
                // One battery row and two main-info rows show the whole trace was parsed, and
                // vregin reaching VRegBatLabel shows its last field was read.
                Assert.Equal(1, Ui.Get<DataGridView>(form, "BatteryInfoDGV").Rows.Count);
                Assert.Equal(2, Ui.Get<DataGridView>(form, "MainInfoDGV").Rows.Count);
                Assert.Equal("4100", Ui.Get<Label>(form, "VRegBatLabel").Text);
                form.Close();
            }
        }

        [Fact]
        public void MenusMarkTheBaudRateFlipTheirOwnChecksAndExitCloses()
        {
            // Not in a using block: Exit closes the form, and Visible is still read afterwards
            // before the form is disposed.
            var form = Ui.NewForm();
            foreach (var name in new[] { "baudToolStripMenuItem", "loadBaudToolStripMenuItem" })
            {
                var menu = Ui.Get<ToolStripMenuItem>(form, name);
                // 57600 must end up as the only checked item in each of the two baud menus.
                Ui.Call(form, "SelectBaudMenuItem", menu, 57600);
                Assert.Equal(new[] { "57600" }, menu.DropDownItems.Cast<ToolStripMenuItem>().Where(i => i.Checked).Select(i => i.Text));
            }

            var nonprintable = Ui.Get<ToolStripMenuItem>(form, "nonprintableCharactersToolStripMenuItem");
            nonprintable.PerformClick();
            Assert.True(nonprintable.Checked);
            Assert.True(Ui.Get<bool>(form, "_showNonprintables"));
            // Toggling nonprintables leaves the log menu item at its idle text.
            Assert.Equal("Start Log...", Ui.Get<ToolStripMenuItem>(form, "StartStopLogToolStripMenuItem").Text);

            Ui.Get<ToolStripMenuItem>(form, "exitToolStripMenuItem").PerformClick();
            // Pumping messages lets the close begun by Exit take effect before Visible is checked.
            Ui.Pump();
            Assert.False(form.Visible);
            form.Dispose();
        }
    }
}
