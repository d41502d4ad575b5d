/*
 * Feeds receiver values into the shared _micro record and the dashboard labels, and handles the
 * form's tabs, file logging, printing, start-up and shutdown, edit and view menus, USB attach and
 * removal, and the satellite sky plots. The static Update methods reach the form through
 * staticForm. Parsed satellite entries go into one list per constellation. A plot is drawn only
 * after RequestPicturesUpdate or a resize sets an update flag and the PictureBox's Paint handler
 * calls MapsPicturePaint, which lays down the map and grid before the satellites. A new map bitmap
 * is handed over under _mapUpdateLock, and logging state lives in IsLogStarted and _logWriter,
 * which StartLog and StopLog change together.
 */
namespace WELLANO.GSatMicroToolkit
{
    #region
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Drawing.Imaging;
    using System.Drawing.Printing;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Windows.Forms;
    using WELLANO.Shared;

    using WELLANO.GSatMicroToolkit.Properties;
    #endregion

    // ******************************************************************************
    /// <summary>
    /// GSatMicroToolkit Main Form
    /// </summary>
    public partial class GSatMicroToolkitMainForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Stores the heading in _micro and shows it with one decimal and a degree sign in the
        /// current culture, e.g. 123.47 becomes "123.5°". Like the other static Update methods it
        /// writes controls through staticForm, so WinForms requires it to run on the UI thread that
        /// owns the labels.
        /// </summary>
        private static void UpdateHeading(double HeadingDegrees)
        {
            staticForm._micro.HeadingDegrees = HeadingDegrees;
            staticForm.headLabel.Text = string.Format("{0:f1}°", HeadingDegrees);
        }


        /// <summary>
        /// Input is in metres per second. _micro keeps knots through SpdMsToKnots, while the label
        /// shows km/h with no decimals, e.g. 10 m/s is shown as "36". Zero or negative speed leaves
        /// _micro.SpeedKnots as it was and shows "0".
        /// </summary>
        private static void UpdateSpeed(double SpeedMetersPerSecond)
        {
            if (SpeedMetersPerSecond > 0.0)
            {
                staticForm._micro.SpeedKnots = SpeedMetersPerSecond * SpdMsToKnots;
                staticForm.spdLabel.Text = string.Format("{0:f0}", SpeedMetersPerSecond * 3.6);
            }
            else
            {
                staticForm.spdLabel.Text = "0";
            }
        }


        private static void UpdateDatetime(object objDt)
        {
            // The value is parsed from its string form in the current culture. A null value throws
            // inside the try, and unparsable text fails Parse; both fall to the catch, so the
            // record and labels always get a date.
            DateTime dateTime;
            try
            {
                dateTime = DateTime.Parse(objDt.ToString());
            }
            catch
            {
                dateTime = DateTime.ParseExact("01/01/1979 00:00:00.000", "dd/MM/yyyy HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None);
            }

            // The same DateTime goes to _micro and to both labels: the time in long format and the
            // date in short format of the current culture.
            staticForm._micro.Date = dateTime;
            staticForm.timeLabel.Text = dateTime.ToLongTimeString();
            staticForm.dateLabel.Text = dateTime.ToShortDateString();
        }


        private void MessagesLogLV_DoubleClick(object sender, EventArgs e)
        {
            if (this.MessagesLogLV.Items.Count > 0)
            {
                // The third column of the first selected row holds the message as hex text; it
                // goes through CommonUtilities.HexToString and is shown in a modal
                // MessageContentForm.
                var hexMessage = this.MessagesLogLV.SelectedItems[0].SubItems[2].Text;
                var messageForm = new MessageContentForm(CommonUtilities.HexToString(hexMessage));

                messageForm.ShowDialog();
            }
        }


        /// <summary>
        /// The fix counts as valid only when nv parses to 0 or 1 and f parses to 4. For example, nv
        /// "1" with f "4" gives True, while nv "2" or f "3" gives False. Both values go through
        /// int.Parse, so null or non-numeric input throws instead of reporting False.
        /// </summary>
        private static void UpdateFixStatus(object nv, object f)
        {
            // Navigation Valid
            if (int.Parse(nv.ToString()) == 0 || int.Parse(nv.ToString()) == 1)
            {
                if (int.Parse(f.ToString()) == 4)
                {
                    staticForm._micro.FixValid = true;
                    staticForm.fixValidLabel.Text = "True";
                    // Returning here skips the default False written at the end.
                    return;
                }
            }

            staticForm._micro.FixValid = false;
            staticForm.fixValidLabel.Text = "False";
        }


        /// <summary>
        /// Null shows "Unavaliable". Otherwise the value is parsed as a double in the current
        /// culture and shown with one decimal, e.g. "1.27" becomes "1.3"; text that does not parse
        /// throws.
        /// </summary>
        private static void UpdateHDOPInfo(object phdop)
        {
            if (phdop != null)
            {
                staticForm.phdopLabel.Text = string.Format("{0:f1}", double.Parse(phdop.ToString()));
            }
            else
            {
                staticForm.phdopLabel.Text = "Unavaliable";
            }
        }


        /// <summary>
        /// Same handling as UpdateHDOPInfo, for GNSSPtimerLabel.
        /// </summary>
        private static void UpdatePtimer(object ptimer)
        {
            if (ptimer != null)
            {
                staticForm.GNSSPtimerLabel.Text = string.Format("{0:f1}", double.Parse(ptimer.ToString()));
            }
            else
            {
                staticForm.GNSSPtimerLabel.Text = "Unavaliable";
            }
        }

        /// <summary>
        /// Rebuilds the firmware list from every file in GSatMicroFirmwareFiles under the roaming
        /// application data folder, adding full paths, and selects the first entry. If the folder
        /// does not exist, the list is left as it was. It runs each time the FW loader tab is
        /// opened, so files added since then show up.
        /// </summary>
        private void checkLocalFirmwareRepo()
        {
            string firmwareFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\GSatMicroFirmwareFiles";
            if (Directory.Exists(firmwareFolder))
            {
                this.FWFilepath.Items.Clear();
                foreach (string file in Directory.GetFiles(firmwareFolder))
                {
                    this.FWFilepath.Items.Add(file);
                }
                if (this.FWFilepath.Items.Count > 0)
                {
                    this.FWFilepath.SelectedIndex = 0;
                }
            }
        }

        private void MainTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Switches on the tab's Name. The commands menu shows only for Shell and Dashboard,
            // and the progress bar only on the FW loader. Any other name falls to default, which
            // hides both.
            switch (this.MainTabControl.SelectedTab.Name)
            {
                case "ShellPage":
                    this.commandsToolStripMenuItem.Visible = true;
                    fwFlashProgressBar.Visible = false;
                    break;

                case "DashboardPage":
                    this.commandsToolStripMenuItem.Visible = true;
                    fwFlashProgressBar.Visible = false;
                    // Cleared on the first visit to the dashboard; later visits find it already
                    // false.
                    if (this.firstStartMicroShowSat)
                    {
                        this.firstStartMicroShowSat = false;
                    }
                    break;

                case "ConfiguratorPage":
                    this.commandsToolStripMenuItem.Visible = false;
                    fwFlashProgressBar.Visible = false;
                    break;

                case "FWLoaderPage":
                    this.checkLocalFirmwareRepo();
                    this.commandsToolStripMenuItem.Visible = false;
                    fwFlashProgressBar.Visible = true;
                    break;

                default:
                    this.commandsToolStripMenuItem.Visible = false;
                    fwFlashProgressBar.Visible = false;
                    break;
            }
        }

        private void enableToolStripMenuItem_Click(object sender, EventArgs e)
        {
        }

        private void LogToolbarBtn_Click(object sender, EventArgs e)
        {
            // The flag is flipped before StartLog or StopLog runs. Both set the toolbar image and
            // menu text from it, so they see the new state; StartLog flips it back if its dialog
            // is cancelled.
            IsLogStarted = !IsLogStarted;
            if (IsLogStarted)
            {
                StartLog();
            }
            else
            {
                StopLog();
            }
        }


        /// <summary>
        /// The dialog is seeded from saved settings. On OK the choices are copied back into
        /// Settings.Default, the file is opened, and a StreamWriter over it is kept in _logWriter.
        /// Append keeps the file's existing contents; Create truncates it.
        /// </summary>
        private void StartLog()
        {
            // bring up log setting dialog
            var startLogDialog = new StartLogSettings();
            startLogDialog.LogFileName = Settings.Default.LogFileName;
            startLogDialog.LogAppend = Settings.Default.IsLogToAppend;
            startLogDialog.LogSaveHistory = Settings.Default.IsLogToSaveHistory;
            startLogDialog.LogTimestamp = Settings.Default.IsLogToAddTimestamp;
            if (startLogDialog.ShowDialog() == DialogResult.OK)
            {
                // IsLogStarted is already true here, so this shows the log_off image and the "Stop
                // Log..." text.
                this.LogToolbarBtn.Image = IsLogStarted ? Resources.log_off : Resources.log_on;
                this.StartStopLogToolStripMenuItem.Text = IsLogStarted ? "Stop Log..." : "Start Log...";
                // save settings
                Settings.Default.LogFileName = startLogDialog.LogFileName;
                Settings.Default.IsLogToAppend = startLogDialog.LogAppend;
                Settings.Default.IsLogToSaveHistory = startLogDialog.LogSaveHistory;
                Settings.Default.IsLogToAddTimestamp = startLogDialog.LogTimestamp;
                FileStream logFileStream = null;
                try
                {
                    // open log file for writing
                    logFileStream = new FileStream(Settings.Default.LogFileName, Settings.Default.IsLogToAppend ? FileMode.Append : FileMode.Create);
                    // optionally save existing contents
                    if (Settings.Default.IsLogToSaveHistory)
                    {
                        // With history on, the box's current text is written as plain text first,
                        // so the file begins with what was already on screen and new lines follow
                        // it.
                        logRichTextBox.SaveFile(logFileStream, RichTextBoxStreamType.PlainText);
                    }
                }
                catch (Exception fe)
                {
                    // On failure the stream is closed, logging is shown as stopped and the method
                    // returns.
                    if (logFileStream != null)
                    {
                        logFileStream.Close();
                    }
                    // Clearing the flag before StopLog makes it restore the log_on image and the
                    // "Start Log..." text.
                    IsLogStarted = false;
                    StopLog();
                    MessageBox.Show("Failed to save file.\r\rError: " + fe.Message, "Open Log", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
                // if already logging, close
                if (_logWriter != null)
                {
                    // A writer left from an earlier start is closed before being replaced; closing
                    // a StreamWriter also closes its file.
                    _logWriter.Close();
                    _logWriter = null;
                }
                // create stream writer
                _logWriter = new StreamWriter(logFileStream);
                _logWriter.AutoFlush = true;
                logToolStripStatusLabel.Text = string.Format("Logging to {0}", Path.GetFileName(Settings.Default.LogFileName));
                logToolStripStatusLabel.Visible = true;
            }
            else
            {
                // toggle button back
                IsLogStarted = !IsLogStarted;
            }
        }

        /// <summary>
        /// Can be called when no log is open, as FormClosing and the StartLog failure path do. The
        /// button image and text follow IsLogStarted, so callers set the flag first.
        /// </summary>
        private void StopLog()
        {
            // close file
            if (_logWriter != null)
            {
                _logWriter.Close();
                _logWriter = null;
            }
            this.LogToolbarBtn.Image = IsLogStarted ? Resources.log_off : Resources.log_on;
            this.StartStopLogToolStripMenuItem.Text = IsLogStarted ? "Stop Log..." : "Start Log...";
            logToolStripStatusLabel.Text = string.Empty;
            logToolStripStatusLabel.Visible = false;
        }

        private void printToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Print raises PrintPage once per page until a handler sets HasMorePages to false.
            // Cancelling the dialog only shows a message.
            PrintDocument toPrint = new PrintDocument();
            toPrint.PrintPage += new PrintPageEventHandler(this.PrintPage);
            PrintDialog printDialog = new PrintDialog { Document = toPrint };
            if (printDialog.ShowDialog() == DialogResult.OK)
            {
                toPrint.Print();
            }
            else
            {
                MessageBox.Show("Print Cancelled");
            }
        }

        // The readers are made at the first page of a print job and kept for its next pages, so
        // each page goes on where the previous one stopped; the last page clears them.
        private StringReader streamToPrint, fw_streamToPrint;

        /// <summary>
        /// Fills one page from the log box, or from the firmware output box when tab index 3 is
        /// selected. The first page builds a StringReader over the selected text when more than one
        /// character is selected, and over the whole text otherwise. Later pages reuse that reader
        /// through ??, so each page reads on from where the previous page stopped.
        /// </summary>
        private void PrintPage(object o, PrintPageEventArgs e)
        {
            if (o != null && this.MainTabControl.SelectedIndex != 3)
            {
                // print selected only, or whole text
                if (this.logRichTextBox.SelectedText.Length > 1)
                {
                    streamToPrint = streamToPrint ?? new StringReader(this.logRichTextBox.SelectedText);
                }
                else
                {
                    streamToPrint = streamToPrint ?? new StringReader(this.logRichTextBox.Text);
                }
                // Lines per page is the margin height divided by the font's line height, kept as a
                // float, e.g. 900 / 15 = 60 lines. The loop stops at that count or when the reader
                // runs out.
                float linesPerPage = 0;
                float yPos = 0;
                int count = 0;
                float leftMargin = e.MarginBounds.Left;
                float topMargin = e.MarginBounds.Top;
                string line = null;
                Font printFont = this.logRichTextBox.Font;
                SolidBrush myBrush = new SolidBrush(Color.Black);
                // Calculate the number of lines per page.
                linesPerPage = e.MarginBounds.Height / printFont.GetHeight(e.Graphics);
                // Print each line of the file.
                while (count < linesPerPage && ((line = streamToPrint.ReadLine()) != null))
                {
                    // Each line sits one font height below the previous one, starting at the top
                    // margin; the third line (count 2) goes at topMargin + 2 * 15 for a 15-unit
                    // font.
                    yPos = topMargin + (count * printFont.GetHeight(e.Graphics));
                    e.Graphics.DrawString(line, printFont, myBrush, leftMargin, yPos, new StringFormat());
                    count++;
                }

                // If more lines exist, print another page.
                if (line != null)
                {
                    // When the page filled up, line still holds the last line drawn, so another
                    // page is requested. When ReadLine returned null, the job ends.
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
                myBrush.Dispose();
            }

            // When tab index 3 is selected, the firmware output is printed instead of the log
            // text.
            if (this.MainTabControl.SelectedIndex == 3)
            {
                // print selected only, or whole text
                if (this.firmwareFlashOutputRTB.SelectedText.Length > 1)
                    fw_streamToPrint = fw_streamToPrint ?? new StringReader(this.firmwareFlashOutputRTB.SelectedText);
                else
                    fw_streamToPrint = fw_streamToPrint ?? new StringReader(this.firmwareFlashOutputRTB.Text);

                // Same layout as the log branch above, but using firmwareFlashOutputRTB's text and
                // font and its own reader.
                float fw_linesPerPage = 0;
                float fw_yPos = 0;
                int fw_count = 0;
                float fw_leftMargin = e.MarginBounds.Left;
                float fw_topMargin = e.MarginBounds.Top;
                string fw_line = null;
                Font fw_printFont = this.firmwareFlashOutputRTB.Font;
                SolidBrush fw_myBrush = new SolidBrush(Color.Black);

                // Calculate the number of lines per page.
                fw_linesPerPage = e.MarginBounds.Height / fw_printFont.GetHeight(e.Graphics);

                // Print each line of the file.
                while (fw_count < fw_linesPerPage && ((fw_line = fw_streamToPrint.ReadLine()) != null))
                {
                    fw_yPos = fw_topMargin + (fw_count * fw_printFont.GetHeight(e.Graphics));
                    e.Graphics.DrawString(fw_line, fw_printFont, fw_myBrush, fw_leftMargin, fw_yPos, new StringFormat());
                    fw_count++;
                }

                // If more lines exist, print another page.
                if (fw_line != null)

                {
                    e.HasMorePages = true;
                }
                else
                {
                    e.HasMorePages = false;
                }
                fw_myBrush.Dispose();
            }
            // At the end of a job both readers are dropped, so the next print job builds fresh
            // ones from the boxes' current text.
            if (!e.HasMorePages)
            {
                streamToPrint = fw_streamToPrint = null;
            }
        }

        // #####################################################################
        #region Private Eventhandler Methods
        private void GSatMicroToolkitMainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Switching to tab 0 raises SelectedIndexChanged when another tab is showing, before
            // settings are saved. The serial link is closed next, and any open log file last.
            this.MainTabControl.SelectedIndex = 0;
            SaveSettings();
            serialConnected = DisconnectSerial(false);

            StopLog();
        }

        private void GSatMicroToolkitMainForm_Load(object sender, EventArgs e)
        {
            // default connection settings
            if ((!String.IsNullOrEmpty(_shellCommandLineOptions.SerialPort)))
            {
                // A serial port given on the command line overrides the saved port, and the saved
                // baud if one was given. The connection goes through BeginInvoke, so it runs after
                // Load returns, once the message loop picks it up. Without a port on the command
                // line, nothing connects here.
                Settings.Default.Port = _shellCommandLineOptions.SerialPort;

                if (_shellCommandLineOptions.SerialBaud.HasValue)
                {
                    Settings.Default.Baud = _shellCommandLineOptions.SerialBaud.Value;
                }

                this.BeginInvoke((MethodInvoker)(() => { serialConnected = ConnectSerial(false); }));
            }
            // Images are loaded into their fields, then the map update timer is started.
            LoadImages();
            this.mapUpdateTimer.Start();
        }

        /// <summary>
        /// Encodes the image into a new MemoryStream in the given format. The stream is returned
        /// with its position at the end of the written data, and the caller owns it.
        /// </summary>
        private Stream GetStream(Image img, ImageFormat format)
        {
            var ms = new MemoryStream();
            img.Save(ms, format);
            return ms;
        }
        /// <summary>
        /// Caches the satellite, signal bar, sun, moon and world images in fields. Live and
        /// simulated plots share the sun and moon resources, while each of the four world maps is
        /// its own Bitmap copy, so the live and simulated plots each hold separate bitmaps.
        /// </summary>
        private void LoadImages()
        {
            _gpsSatActiveImage = Resources.gps_active_ico;
            _gpsSatInactiveImage = Resources.gps_inactive_ico;

            _glonassSatActiveImage = Resources.glonass_active_ico;
            _glonassSatInactiveImage = Resources.glonass_inactive_ico;

            _galileoSatActiveImage = Resources.galileo_active_ico;
            _galileoSatInactiveImage = Resources.galileo_inactive_ico;

            _sbasSatActiveImage = Resources.sbas_active_ico;
            _sbasSatInactiveImage = Resources.sbas_inactive_ico;

            _iridiumSatInactiveImage = Resources.iridium_sat;

            _signalBar0Image = Resources.signallevelbar0;
            _signalBar1Image = Resources.signallevelbar1;
            _signalBar2Image = Resources.signallevelbar2;
            _signalBar3Image = Resources.signallevelbar3;
            _signalBar4Image = Resources.signallevelbar4;

            _sunImage = Resources.Sun_ico;
            _simulatedSunImage = Resources.Sun_ico;
            _moonImage = Resources.Moon_ico;
            _simulatedMoonImage = Resources.Moon_ico;
            _worldBitmap = new Bitmap(Resources.WorldDay);
            _nightWorldBitmap = new Bitmap(Resources.WorldNight);
            _simulatedWorldBitmap = new Bitmap(Resources.WorldDay);
            _simulatedNightWorldBitmap = new Bitmap(Resources.WorldNight);
        }

        private void GSatMicroToolkitMainForm_Activated(object sender, EventArgs e)
        {
            // Menu items are re-enabled on every activation, choosing the BLE set when
            // Settings.Default.BLEConnection is true.
            if (Settings.Default.BLEConnection)
            {
                EnableMenuItemsBle();
            }
            else
            {
                EnableMenuItems();
            }
        }

        private void cutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CutSelection();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopySelection();
        }

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DeleteSelection();
        }

        private void selectAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.logRichTextBox.Select(0, this.logRichTextBox.TextLength);
        }

        private void deleteAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.logRichTextBox.Focus();
            this.logRichTextBox.Select(0, this.logRichTextBox.TextLength);
            // The box is made writable only for the replacement and then set back to read-only;
            // focus then returns to the command combo box.
            this.logRichTextBox.ReadOnly = false;
            this.logRichTextBox.SelectedText = string.Empty;
            this.logRichTextBox.ReadOnly = true;
            this.commandComboBox.Focus();
        }

        private void fontToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // create font dialog and initialize from settigs
            var fd = new FontDialog();
            // The dialog starts from the saved family and size, caps the size at 20 points and
            // hides effects. On OK the family name and size are stored, and InitializeFont applies
            // them.
            fd.Font = new Font(Settings.Default.FontFamily, Settings.Default.FontSize);
            fd.FixedPitchOnly = false;
            fd.ShowEffects = false;
            fd.FontMustExist = true;
            fd.MaxSize = 20;
            fd.AllowScriptChange = false;
            if (fd.ShowDialog() == DialogResult.OK)
            {
                // set and save settings
                Settings.Default.FontFamily = fd.Font.FontFamily.Name;
                Settings.Default.FontSize = fd.Font.Size;
                this.InitializeFont();
            }
        }

        private void nonprintableCharactersToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The new state is the opposite of the current check mark; it is stored in
            // _showNonprintables and mirrored back to the check mark.
            _showNonprintables = !nonprintableCharactersToolStripMenuItem.Checked;
            nonprintableCharactersToolStripMenuItem.Checked = _showNonprintables;
        }

        private void scrollLockToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Passes the inverse of the current state to ChangeScrollLock.
            ChangeScrollLock(!_scrollLock);
        }

        private void contentsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Opens the help file named by helpProvider.HelpNamespace at its table of contents.
            this.helpProvider.SetHelpNavigator(this, HelpNavigator.TableOfContents);
            Help.ShowHelp(this, this.helpProvider.HelpNamespace);
        }

        private void showConnectToolbarToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Same toggle pattern: the setting takes the inverse of the check mark, then the check
            // mark and the toolbar's visibility follow the setting.
            Settings.Default.ShowConnectToolbar = !this.showConnectToolbarToolStripMenuItem.Checked;
            this.showConnectToolbarToolStripMenuItem.Checked = Settings.Default.ShowConnectToolbar;
            this.ConnectivityToolbar.Visible = Settings.Default.ShowConnectToolbar;
        }

        private static void UpdatePsettle(object psettle)
        {
            // Same handling as UpdateHDOPInfo, for psettleLabel.
            if (psettle != null)
            {
                staticForm.psettleLabel.Text = string.Format("{0:f1}", double.Parse(psettle.ToString()));
            }
            else
            {
                staticForm.psettleLabel.Text = "Unavaliable";
            }
        }

        /// <summary>
        /// Gets Goolge Maps URL for navigating to specified location identified by its<paramref name="lat"/>&<paramref name="lon"/>.
        /// </summary>
        /// <param name="lat">Latitude of location</param>
        /// <param name="lon">Longitude of location</param>
        /// <returns>URL for Google Maps navigating to the specified location</returns>
        private string GetGoogleMapsUrl(double lat, double lon)
        {
            // Formats through _formatInfo, so the decimal separator comes from that provider, with
            // five decimals per coordinate. With a dot separator, lat 51.5 and lon -0.125 give
            // "q=51.50000,-0.12500".
            return string.Format(_formatInfo, "http://maps.google.com/?t=h&q={0:f5},{1:f5}", lat, lon);
        }

        private void GoogleMapLinklabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Process.Start passes the URL to the shell, which opens it with the default handler;
            // the URL uses the last stored _currLatitude and _currLongitude.
            Process.Start(this.GetGoogleMapsUrl(this._currLatitude, this._currLongitude));
        }

        #endregion

        #region USB Connection
        /// <summary>
        /// Check if USB Device is connected
        /// </summary>
        /// <param name="MyDeviceVID">HEX - USB Device VID</param>
        /// <param name="MyDevicePID">HEX - USB Device PID</param>
        /// <param name="MicroConnected">BOOL - TRUE if connected</param>
        private void CheckUSBDeviceConnected(uint MyDeviceVID, uint MyDevicePID, out bool MicroConnected)
        {
            // Starts false and becomes true only when USBDevices.GetUSBDevice finds a device with
            // the given VID and PID. ListOfUSBDevProps is passed by reference, so the call may
            // replace the list that the attach and remove handlers also read.
            MicroConnected = false;
            // Get List Of Available USB Device
            if (USBDevices.GetUSBDevice(MyDeviceVID, MyDevicePID, ref ListOfUSBDevProps, false, null))
            {
                MicroConnected = true;
            }
        }

        /// <summary>
        /// Process if any USB Device connected
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessUSBDeviceIsAttached(object sender, USBDevices.USBDeviceEventArgs e)
        {
            // Runs only while no device is flagged as connected. After a match, each listed device
            // whose COMPort equals the saved port triggers ConnectSerial(true), but only when
            // there is no _serialPort yet or it equals the saved port.
            if (!this.GSatMicroUSBConnected)
            {
                if (USBDevices.GetUSBDevice(MicroVID, MicroPID, ref ListOfUSBDevProps, true))
                {
                    this.GSatMicroUSBConnected = true;
                    // check selected combo port
                    for (int i = 0; i < ListOfUSBDevProps.Count; i++)
                    {
                        if (ListOfUSBDevProps[i].COMPort.Equals(Settings.Default.Port))
                        {
                            if ((this._serialPort == null) || this._serialPort.Equals(Settings.Default.Port))
                            {
                                // reconnect
                                serialConnected = ConnectSerial(true);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Process if any USB Device REMOVED
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessUSBDeviceIsRemoved(object sender, USBDevices.USBDeviceEventArgs e)
        {
            // Acts only when the lookup no longer finds the VID and PID, the device was flagged
            // connected, a _serialPort exists and attachedOnUSB is set. Both flags are cleared
            // before DisconnectSerial(true), so a repeated removal event does nothing.
            if (!USBDevices.GetUSBDevice(MicroVID, MicroPID, ref ListOfUSBDevProps, false))
            {
                if (this.GSatMicroUSBConnected && this._serialPort != null)
                {
                    // only if attached on USB port
                    if (this.attachedOnUSB)
                    {
                        // mark as disconneted
                        this.GSatMicroUSBConnected = this.attachedOnUSB = false;
                        serialConnected = DisconnectSerial(true);
                    }
                }
            }
        }

        protected override void WndProc(ref Message m)
        {
            bool handled = false;
            // Every window message goes to USBPort.ProcessWindowsMessage. The handled result is
            // not checked, so the base form still processes every message.
            USBPort.ProcessWindowsMessage(m.Msg, m.WParam, m.LParam, ref handled);
            base.WndProc(ref m);
        }
        #endregion
        #region GPS Satellites Map...

        private void PlotMicroVisibleSats(string sats, string parameters)
        {
            // sats is a system letter followed by the SVID, e.g. "G12"; parameters holds
            // comma-separated azimuth, elevation, SUBF and a reserved field. Empty sats does
            // nothing, and a bare letter gives SVID 0. All four parameters are parsed before the
            // letter is checked, so a letter other than G, S, U or L parses them and then adds
            // nothing.
            if (!string.IsNullOrEmpty(sats))
            {
                var strParams = parameters.Split(new Char[] { ',' });
                GnssSatellite.GnssTypes sattype;
                int svid = (sats.Substring(1).Length > 0 ? int.Parse(sats.Substring(1)) : 0);
                int azimuthHeading = int.Parse(strParams[0]);
                int elevation = int.Parse(strParams[1]);
                int SUBF = int.Parse(strParams[2]);
                int RESERVED = int.Parse(strParams[3]);
                if (sats.Substring(0, 1).Equals("G"))
                {
                    sattype = GnssSatellite.GnssTypes.GPS;
                    // Remove if existing before adding
                    foreach (var item in gpsMicroSatelliteList)
                    {
                        if (item.SVID.Equals(svid))
                        {
                            gpsMicroSatelliteList.Remove(item);
                            break;
                        }
                    }
                    gpsMicroSatelliteList.Add(new GnssSatellite(sattype, svid, elevation, azimuthHeading, SUBF));
                }
                else if (sats.Substring(0, 1).Equals("S"))
                {
                    sattype = GnssSatellite.GnssTypes.SBAS;
                    // Remove if existing before adding
                    foreach (var item in sbasMicroSatelliteList)
                    {
                        if (item.SVID.Equals(svid))
                        {
                            sbasMicroSatelliteList.Remove(item);
                            break;
                        }
                    }
                    sbasMicroSatelliteList.Add(new GnssSatellite(sattype, svid, elevation, azimuthHeading, SUBF));
                }
                else if (sats.Substring(0, 1).Equals("U"))
                {
                    sattype = GnssSatellite.GnssTypes.Galileo;
                    // Galileo numbers are shifted down by 300, e.g. "U305" gives SVID 5, and the
                    // duplicate check compares this shifted value.
                    svid -= 300;
                    // Remove if existing before adding
                    foreach (var item in galileoMicroSatelliteList)
                    {
                        if (item.SVID.Equals(svid))
                        {
                            galileoMicroSatelliteList.Remove(item);
                            break;
                        }
                    }
                    galileoMicroSatelliteList.Add(new GnssSatellite(sattype, svid, elevation, azimuthHeading, SUBF));
                }
                else if (sats.Substring(0, 1).Equals("L"))
                {
                    sattype = GnssSatellite.GnssTypes.GLONASS;
                    // GLONASS numbers are shifted down by 64, e.g. "L65" gives SVID 1.
                    svid -= 64;
                    // Remove if existing before adding
                    foreach (var item in glonassMicroSatelliteList)
                    {
                        if (item.SVID.Equals(svid))
                        {
                            glonassMicroSatelliteList.Remove(item);
                            break;
                        }
                    }
                    glonassMicroSatelliteList.Add(new GnssSatellite(sattype, svid, elevation, azimuthHeading, SUBF));
                }
            }
        }

        private void PlotSatellites()
        {
            // Redraws only when an update was requested. The flag is cleared before drawing, so
            // one request gives one redraw.
            if (this._updateGSatMicroPicture)
            {
                this._updateGSatMicroPicture = false;
                this.MapsPicturePaint();
            }
        }

        private void PlotSimulatedSatellites()
        {
            if (this._updateSimulatedSatsPicture)
            {
                this._updateSimulatedSatsPicture = false;
                this.SimulatedMapsPicturePaint();
            }
        }

        private void GNSSSatsPictureBox_Paint(object sender, PaintEventArgs e)
        {
            // Paint redraws the bitmap only when RequestPicturesUpdate set the flag; any other
            // paint leaves the PictureBox showing its last Image.
            if (this._updateGSatMicroPicture)
            {
                this._updateGSatMicroPicture = false;
                this.MapsPicturePaint();
            }
        }

        private void GNSSSatsPictureBox_SizeChanged(object sender, EventArgs e)
        {
            // A resize asks for a redraw, because the plot's centre and diameter are taken from
            // the box size.
            this.RequestPicturesUpdate();
        }

        private void SimulatedSatsPictureBox_Paint(object sender, PaintEventArgs e)
        {
            if (this._updateSimulatedSatsPicture)
            {
                this._updateSimulatedSatsPicture = false;
                this.SimulatedMapsPicturePaint();
            }
        }

        private void SimulatedSatsPictureBox_SizeChanged(object sender, EventArgs e)
        {
            this.RequestSimulatedPicturesUpdate();
        }

        private void RequestPicturesUpdate()
        {
            // The flag must be set before Refresh: Refresh repaints at once, and the Paint handler
            // draws only when the flag is set.
            this._updateGSatMicroPicture = true;
            this.PictureBoxesRefreshThreadSafe();
        }
        private void RequestSimulatedPicturesUpdate()
        {
            this._updateSimulatedSatsPicture = true;
            this.SimulatedPictureBoxesRefreshThreadSafe();
        }

        private void PictureBoxesRefreshThreadSafe()
        {
            try
            {
                // May be called from any thread; off the UI thread it queues itself again through
                // BeginInvoke. An ObjectDisposedException, as when the form is already disposed,
                // is swallowed.
                if (this.InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)PictureBoxesRefreshThreadSafe);
                }
                else
                {
                    this.GNSSSatsPictureBox.Refresh();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        private void SimulatedPictureBoxesRefreshThreadSafe()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke((MethodInvoker)SimulatedPictureBoxesRefreshThreadSafe);
                }
                else
                {
                    this.SimulatedSatsPictureBox.Refresh();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }
        private async void SimulatedMapsPicturePaint()
        {
            // The origin moves to the box centre, and the diameter is the smaller side: a 400 x
            // 300 box puts the origin at (200, 150) with diameter 300. Being async void, the
            // method gives control back to its caller when the await is not already complete, and
            // sets Image and disposes the Graphics only after the satellites are drawn.
            var simulatedSatGraphics = Graphics.FromImage(this._simulatedSatsBitmap);

            simulatedSatGraphics.TranslateTransform(this.SimulatedSatsPictureBox.Width / 2, this.SimulatedSatsPictureBox.Height / 2);
            int diameter = this.SimulatedSatsPictureBox.Height;
            int width = this.SimulatedSatsPictureBox.Height;
            if (this.SimulatedSatsPictureBox.Width < this.SimulatedSatsPictureBox.Height)
            {
                diameter = this.SimulatedSatsPictureBox.Width;
                width = this.SimulatedSatsPictureBox.Width;
            }

            // draw base map
            this.DrawSimulatedMap(simulatedSatGraphics, diameter, width, width);

            await this.DrawSimulatedSatellitesAsync(simulatedSatGraphics, diameter);

            this.SimulatedSatsPictureBox.Image = this._simulatedSatsBitmap;
            simulatedSatGraphics.Dispose();
        }
        private async void MapsPicturePaint()
        {
            // Same steps as SimulatedMapsPicturePaint, using _gnssBitmap and GNSSSatsPictureBox.
            var satGraphics = Graphics.FromImage(this._gnssBitmap);

            satGraphics.TranslateTransform(this.GNSSSatsPictureBox.Width / 2, this.GNSSSatsPictureBox.Height / 2);
            int diameter = this.GNSSSatsPictureBox.Height;
            int width = this.GNSSSatsPictureBox.Height;
            if (this.GNSSSatsPictureBox.Width < this.GNSSSatsPictureBox.Height)
            {
                diameter = this.GNSSSatsPictureBox.Width;
                width = this.GNSSSatsPictureBox.Width;
            }

            // draw base map
            this.DrawMap(satGraphics, diameter, width, width);

            await this.DrawSatellitesAsync(satGraphics, diameter);

            this.GNSSSatsPictureBox.Image = this._gnssBitmap;
            satGraphics.Dispose();
        }

        private void DrawMap(Graphics gnssGraphics, int diameter, int height, int width)
        {
            // Coordinates are relative to the centre origin set by the caller, so an offset of
            // -width/2 with size diameter centres the disc. Callers pass the same value for height
            // and width, giving a circle. With no map bitmap at all, a plain blue disc is drawn.
            gnssGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            gnssGraphics.Clear(SystemColors.Control);

            // draw base map
            if ((this._mapBitmap == null) && (this._newMapBitmap == null))
            {
                gnssGraphics.FillEllipse(Brushes.CornflowerBlue, -width / 2, -height / 2, diameter, diameter);
            }
            else
            {
                // check if new Map Bitmap then copy to active bitmap 
                if (Monitor.TryEnter(_mapUpdateLock))
                {
                    try
                    {
                        // check for new map to be displayed
                        if (_newMapBitmap != null)
                        {
                            if (this._mapBitmap != null)
                            {
                                this._mapBitmap.Dispose();
                            }

                            // copy new map
                            this._mapBitmap = this._newMapBitmap;

                            // clear new map
                            this._newMapBitmap = null;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_mapUpdateLock);
                    }
                }

                if (this._mapBitmap != null)
                {
                    gnssGraphics.DrawImage(this._mapBitmap, -width / 2, -height / 2, diameter, diameter);
                }
                // The day/night bitmap is drawn over the map with the same bounds.
                if (this._dayNightBitmap != null)
                {
                    gnssGraphics.DrawImage(this._dayNightBitmap, -width / 2, -height / 2, diameter, diameter);
                }
            }

            // 1/6, 2/6, ... circles
            for (int i = 1; i <= 5; i++)
            {
                // Rings are drawn at 1/6 to 5/6 of the diameter; for a diameter of 300 the sizes
                // are 50, 100, 150, 200 and 250. Integer division drops any remainder.
                int size = diameter * i / 6;
                gnssGraphics.DrawEllipse(_scopePen, -size / 2, -size / 2, size, size);
            }

            // azimuth lines
            double angleStep = Math.PI / 8;
            // Each of the eight lines runs from angle i * 22.5° to the point 180° opposite, giving
            // 16 spokes 22.5° apart through the centre.
            for (int i = 0; i <= 7; i++)
                gnssGraphics.DrawLine(_scopePen, PolarToXY(diameter / 2, i * angleStep), PolarToXY(diameter / 2, (i + 8) * angleStep));

        }

        private void DrawSimulatedMap(Graphics simulatedGraphics, int diameter, int height, int width)
        {
            // Same drawing as DrawMap, using the simulated bitmaps and _simulatedMapUpdateLock.
            simulatedGraphics.SmoothingMode = SmoothingMode.AntiAlias;
            simulatedGraphics.Clear(SystemColors.Control);

            // draw base map, as DrawMap does for the live plot
            if ((this._simulatedMapBitmap == null) && (this._newSimulatedMapBitmap == null))
            {
                simulatedGraphics.FillEllipse(Brushes.CornflowerBlue, -width / 2, -height / 2, diameter, diameter);
            }
            else
            {
                if (Monitor.TryEnter(_simulatedMapUpdateLock))
                {
                    try
                    {
                        if (_newSimulatedMapBitmap != null)
                        {
                            if (this._simulatedMapBitmap != null)
                            {
                                this._simulatedMapBitmap.Dispose();
                            }
                            this._simulatedMapBitmap = this._newSimulatedMapBitmap;
                            this._newSimulatedMapBitmap = null;
                        }
                    }
                    finally
                    {
                        Monitor.Exit(_simulatedMapUpdateLock);
                    }
                }

                if (this._simulatedMapBitmap != null)
                {
                    simulatedGraphics.DrawImage(this._simulatedMapBitmap, -width / 2, -height / 2, diameter, diameter);
                }
                if (this._simulatedDayNightBitmap != null)
                {
                    simulatedGraphics.DrawImage(this._simulatedDayNightBitmap, -width / 2, -height / 2, diameter, diameter);
                }
            }

            for (int i = 1; i <= 5; i++)
            {
                int size = diameter * i / 6;
                simulatedGraphics.DrawEllipse(_scopePen, -size / 2, -size / 2, size, size);
            }

            double angleStep = Math.PI / 8;
            for (int i = 0; i <= 7; i++)
                simulatedGraphics.DrawLine(_scopePen, PolarToXY(diameter / 2, i * angleStep), PolarToXY(diameter / 2, (i + 8) * angleStep));
        }
        private Point PolarToXY(double radius, double angle)
        {
            // The angle is in radians, measured clockwise from straight up: x = r·sin and y =
            // -r·cos, because screen y grows downward. With r = 100, angle π/2 gives (100, 0) to
            // the right and angle 0 gives (0, -100) straight up. The int casts truncate fractions.
            return new Point((int)(radius * Math.Sin(angle)), (int)(-radius * Math.Cos(angle)));
        }

        private void DrawImage(Graphics graphics, Image image, Point location)
        {
            // Centres the image on location by shifting it back by half its width and half its
            // height.
            graphics.DrawImage(image, location.X - image.Width / 2, location.Y - image.Height / 2);
        }

        private Point SatelliteToXY(double elevation, double azimuth, int diameter)
        {
            // Elevation 90 maps to the centre and elevation 0 to the rim at diameter/2; azimuth
            // degrees become radians. For diameter 300, elevation 30 and azimuth 90, the radius is
            // (90 - 30) / 180 * 300 = 100 and the angle π/2, giving the point (100, 0).
            return PolarToXY((90 - elevation) / 180 * diameter, azimuth / 360 * Math.PI * 2);
        }

        private void DrawGSatellite(Graphics graphics, Point location, string label, double snr)
        {
            // A non-negative snr draws the active icon plus a signal bar 5 px right and 18 px
            // below; a negative snr draws the inactive icon with no bar. Bars are 0 up to 10, 1
            // below 20, 2 below 37, 3 below 45.25 and 4 above that; for example 40 gives bar 3 and
            // exactly 20 gives bar 2. The label is always in _inactiveSatelliteFont, centred above
            // the icon with its bottom 14 px above location.
            Font font = this._inactiveSatelliteFont;
            Image image;
            if (snr >= 0)
            {
                image = this._gpsSatActiveImage;
                // select siganl level
                Image signalBarImage;
                if (snr <= 10)
                {
                    signalBarImage = this._signalBar0Image;
                }
                else if (snr < 20)
                {
                    signalBarImage = this._signalBar1Image;
                }
                else if (snr < 37)
                {
                    signalBarImage = this._signalBar2Image;
                }
                else if (snr < 45.25)
                {
                    signalBarImage = this._signalBar3Image;
                }
                else
                {
                    signalBarImage = this._signalBar4Image;
                }
                this.DrawImage(graphics, signalBarImage, new Point(location.X + 5, location.Y + 18));
            }
            else
            {
                image = this._gpsSatInactiveImage;
            }
            DrawImage(graphics, image, location);

            // draw label
            SizeF size = graphics.MeasureString(label, font);
            this.DrawLabel(graphics, label, font, location.X - (int)size.Width / 2, location.Y - 14 - (int)size.Height);
        }
        #endregion
    }
}
