/*
 * Drives the main form's dialog paths without a real desktop: About and Help through menu clicks,
 * printing by feeding bitmap pages to the form's page handler, the map link under a German
 * culture, and firmware Browse and Load Package by answering modal dialogs through ModalDialog.
 * Each test builds its own form with Ui.NewForm and closes it. Tests that change process-wide
 * state (environment variables, the current culture, saved settings) put the old value back in a
 * finally block, so later tests in the same process see it unchanged.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using WELLANO.GSatMicroToolkit.Properties;
using Xunit;

namespace GSatMicroToolkit.Tests
{
    /// <summary>About, Help contents, printing the shell text, the map link, firmware Browse and Load Package.</summary>
    public class DialogTests
    {
        [Fact]
        public void AboutShowsTheTitle()
        {
            using (var form = Ui.NewForm())
            {
                string shown = null;
                // The callback returns false for any form it does not claim; only the form whose
                // type is named AboutForm is read, closed and claimed.
                ModalDialog.Handle(about =>
                {
                    if (about.GetType().Name != "AboutForm")
                        return false;
                    // The texts of all top-level controls are joined with '|', so the later
                    // Contains check needs the title and the version text on neighbouring controls
                    // in that order.
                    shown = string.Join("|", about.Controls.Cast<Control>().Select(c => c.Text));
                    about.Close();
                    return true;
                }, () => Ui.Get<ToolStripMenuItem>(form, "aboutToolStripMenuItem").PerformClick());
                Assert.Contains("GSatMicro Toolkit|Version ", shown);
                form.Close();
            }
        }

        [Fact]
        public void HelpContentsShowsTheShippedPage()
        {
            // Mono's Help.ShowHelp starts the program named by MONO_HELP_VIEWER with the page.
            string folder = Path.Combine(Path.GetTempPath(), "helptest-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string viewer = Path.Combine(folder, "viewer.sh"), shownFile = Path.Combine(folder, "shown.txt");
            // The stub viewer writes its first argument, the page path, into shown.txt, so the
            // test can read back which page was asked for without opening a browser.
            File.WriteAllText(viewer, "#!/bin/sh\necho \"$1\" > " + shownFile + "\n");
            // Without the execute bit the stub could not be started as the help viewer.
            Process.Start("chmod", "+x " + viewer).WaitForExit();
            Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", viewer);
            try
            {
                using (var form = Ui.NewForm())
                {
                    Ui.Get<ToolStripMenuItem>(form, "contentsToolStripMenuItem").PerformClick();
                    // The viewer runs as a separate process, so the test waits until shown.txt
                    // exists and is non-empty instead of reading it straight after the click.
                    Assert.True(Ui.WaitUntil(() => File.Exists(shownFile) && File.ReadAllText(shownFile).Length > 0));
                    string page = File.ReadAllText(shownFile).Trim();
                    // The page must be the help file beside the test binaries, and its content is
                    // checked for the Tabs heading of the shipped help.
                    Assert.Equal(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GSatMicroToolkitHelp.html"), page);
                    Assert.Contains("<h2>Tabs</h2>", File.ReadAllText(page));
                    form.Close();
                }
            }
            finally
            {
                // Cleared so the stub viewer does not stay set for other tests in the same
                // process.
                Environment.SetEnvironmentVariable("MONO_HELP_VIEWER", null);
                Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Mono's PrintDocument.Print needs an installed printer, so the pages of one job are
        /// driven as it drives them: Letter paper, one-inch margins, until no more pages (at most
        /// five).
        /// </summary>
        static List<byte[]> Print(Form form)
        {
            var document = new PrintDocument();
            var pages = new List<byte[]>();
            bool morePages = true;
            // Stops when the handler reports no more pages, or after five pages, so a handler that
            // always sets HasMorePages cannot loop forever.
            while (morePages && pages.Count < 5)
            {
                using (var page = new Bitmap(850, 1100))
                using (var graphics = Graphics.FromImage(page))
                using (var png = new MemoryStream())
                {
                    graphics.Clear(Color.White);
                    // 850 by 1100 pixels is Letter (8.5 by 11 inches) at 100 pixels per inch; the
                    // margin box starts at 100,100 and is 650 by 900, leaving one inch on every
                    // side (850 − 2·100 = 650, 1100 − 2·100 = 900).
                    var e = new PrintPageEventArgs(graphics, new Rectangle(100, 100, 650, 900), new Rectangle(0, 0, 850, 1100), null);
                    Ui.Call(form, "PrintPage", document, e);
                    // HasMorePages is read back from the same event args that were handed to
                    // PrintPage.
                    morePages = e.HasMorePages;
                    // Each page is kept as PNG bytes, so whole jobs can be compared by value with
                    // Assert.Equal.
                    page.Save(png, ImageFormat.Png);
                    pages.Add(png.ToArray());
                }
            }
            return pages;
        }

        [Fact]
        public void PrintingTwoPagesOfShellTextGivesTwoDifferentPages()
        {
            using (var form = Ui.NewForm())
            {
                var shell = Ui.Get<RichTextBox>(form, "logRichTextBox");
                // Ninety numbered lines, enough that the job needs a second page; the assert
                // expects exactly two.
                shell.Text = string.Join("\n", Enumerable.Range(1, 90).Select(i => "line " + i));
                var pages = Print(form);
                Assert.Equal(2, pages.Count);
                // Different PNG bytes show the second page holds other lines rather than a copy of
                // the first.
                Assert.NotEqual(pages[0], pages[1]);

                // On the firmware tab its output is printed, and the shell text is not.
                var tabs = Ui.Get<TabControl>(form, "MainTabControl");
                tabs.SelectedTab = tabs.TabPages["FWLoaderPage"];
                Ui.Get<RichTextBox>(form, "firmwareFlashOutputRTB").Text = "flashing done";
                var firmwarePages = Print(form);
                // Emptying the shell and printing again gives identical pages only if the shell
                // text had no part in the firmware-tab job.
                shell.Text = "";
                Assert.Equal(Print(form), firmwarePages);
                form.Close();
            }
        }

        [Fact]
        public void MapAddressHoldsThePositionWithDotDecimals()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // German formatting uses a comma as decimal separator, so culture-dependent formatting
            // would produce 47,50000 and break the query.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var form = Ui.NewForm())
                {
                    // Both coordinates carry five decimals with a dot, the negative longitude
                    // included.
                    Assert.Equal("http://maps.google.com/?t=h&q=47.50000,-8.25000", Ui.Call(form, "GetGoogleMapsUrl", 47.5, -8.25));
                    form.Close();
                }
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void BrowsedFirmwareIsCopiedIntoTheLocalRepositoryAndListed()
        {
            // The repository lies under the application data folder, which Mono takes from XDG_CONFIG_HOME.
            string folder = Path.Combine(Path.GetTempPath(), "fwtest-" + Guid.NewGuid().ToString("N"));
            string firmware = Path.Combine(folder, "gsat-3.2.1.bin");
            Directory.CreateDirectory(folder);
            File.WriteAllText(firmware, "firmware");
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // Redirecting XDG_CONFIG_HOME into the temp folder keeps the copy out of the real
            // configuration and puts it where the test looks, under config/GSatMicroFirmwareFiles.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            try
            {
                using (var form = Ui.NewForm())
                {
                    var tabs = Ui.Get<TabControl>(form, "MainTabControl");
                    tabs.SelectedTab = tabs.TabPages["FWLoaderPage"];
                    // Both a Yes/No message box and the file dialog raised by Browse are answered:
                    // the message box with Yes, the file dialog with the firmware path.
                    ModalDialog.AnswerMessageBox(DialogResult.Yes, () => ModalDialog.Handle(dialog => ModalDialog.AnswerFileDialog(dialog, firmware),
                        () => Ui.Get<Button>(form, "browseFWButton").PerformClick()));

                    var box = Ui.Get<ComboBox>(form, "FWFilepath");
                    Assert.Equal(firmware, box.Text);
                    // The copy keeps its file name and content inside the redirected repository
                    // folder.
                    Assert.Equal("firmware", File.ReadAllText(Path.Combine(folder, "config", "GSatMicroFirmwareFiles", "gsat-3.2.1.bin")));
                    // Assert.Single also proves the list holds nothing but this file, since the
                    // repository starts empty under the fresh temp folder.
                    Assert.Equal("gsat-3.2.1.bin", Path.GetFileName((string)Assert.Single(box.Items)));
                    form.Close();
                }
            }
            finally
            {
                // Setting it back to the saved value also removes the variable again when it was
                // unset (null) before.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void LoadPackageKeepsTheChosenPath()
        {
            string package = Path.Combine(Path.GetTempPath(), "pkg" + Guid.NewGuid().ToString("N") + ".gsepack");
            File.WriteAllText(package, "package");
            // Settings.Default is shared by all tests, so the previous PackageFile is kept and
            // restored in finally.
            string saved = Settings.Default.PackageFile;
            try
            {
                using (var form = Ui.NewForm())
                {
                    ModalDialog.Handle(dialog => ModalDialog.AnswerFileDialog(dialog, package),
                        () => Ui.Call(form, "loadPackageToolStripMenuItem_Click", form, EventArgs.Empty));
                    Assert.Equal(package, Settings.Default.PackageFile);
                    // Opening the Connect menu reloads the settings.
                    Ui.Call(form, "connectToolStripMenuItem_DropDownOpening", form, EventArgs.Empty);
                    // Checked again after the reload, so the chosen path must survive it rather
                    // than live only in memory.
                    Assert.Equal(package, Settings.Default.PackageFile);
                    form.Close();
                }
            }
            finally
            {
                Settings.Default.PackageFile = saved;
                // The temp package was created by this test, so it is removed with it.
                File.Delete(package);
            }
        }
    }
}
