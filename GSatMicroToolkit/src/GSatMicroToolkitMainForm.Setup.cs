/*
 * Sets up the main form and its connection handling. The constructor loads settings, fonts and
 * timers, registers for USB attach and removal notices, and creates the device model, ephemeris
 * objects and satellite lists. Callbacks from other threads are re-posted to the UI thread with
 * BeginInvoke. Incoming text is turned into CR-terminated lines that are either held while scroll
 * lock is on or drawn and logged, and an unterminated tail waits in _partialLine until the rest
 * arrives or a timer flushes it. Menu state follows either an open serial port or the BLE setting,
 * and write sends over whichever link is active.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.IO.Ports;
using System.Windows.Forms;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.Drawing;
using System.Drawing.Text;
using System.Management;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Windows.Forms.PropertyGridInternal;

using WELLANO.Shared;
using WELLANO.Ephemeris;
using WELLANO.GSatMicroLibrary;
using WELLANO.GSatMircoTraceParser;
using WELLANO.GSatMicroToolkit.Properties;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        /// <summary>
        /// Builds an empty four-column table: an int index, old and new values as strings, and an
        /// LED-state mask. The constructor stores it in paramsDatatable.
        /// </summary>
        private static DataTable GetTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("idx", typeof(int));
            table.Columns.Add("oldValue", typeof(string));
            table.Columns.Add("newValue", typeof(string));
            table.Columns.Add("mask", typeof(GSatMicroLEDStates));
            return table;
        }

        /// <summary>
        /// Builds a table whose three columns default to string type. It is given a table name
        /// because DataTable XML serialization needs a non-empty TableName.
        /// </summary>
        private static DataTable GetParamsStorage()
        {
            DataTable table = new DataTable();
            table.TableName = "GSatMicroSettings";
            table.Columns.Add("parameterId");
            table.Columns.Add("parameterName");
            table.Columns.Add("parameterValue");
            return table;
        }

        /// <summary>
        /// A value of -1 means no history entry is selected, and commandComboBoxEnterPressed resets
        /// it to -1 after each command.
        /// </summary>
        int _historyIndex = -1;
        PrivateFontCollection _fontCollection = new PrivateFontCollection();

        /// <summary>
        /// The menu code compares the package file's last UTC write time against this value. While
        /// it is still MinValue, any existing package file counts as updated.
        /// </summary>
        DateTime _packageDate = DateTime.MinValue;

        TextColorEnum _textForegroundColor = TextColorEnum.White;

        byte[] _receiveBytes = new byte[1000];

        ShellLineOptions _shellCommandLineOptions = new ShellLineOptions();
        /// <summary>
        /// Matches one control character from 0x00 to 0x1F, except tab (0x09), LF (0x0A) and CR
        /// (0x0D), so line breaks and tabs never match.
        /// </summary>
        Regex _nonprintableRegex = new Regex(@"[\x00\x01\x02\x03\x04\x05\x06\x07\x08\x0B\x0C\x0E\x0F\x10\x11\x12\x13\x14\x15\x16\x17\x18\x19\x1A\x1B\x1C\x1D\x1E\x1F]");
        ParsedTraceData? parsedData = new ParsedTraceData();

        /// <summary>
        /// Both bitmaps are allocated once at 2000 x 2000 pixels when the form is created.
        /// </summary>
        private Bitmap _gnssBitmap = new Bitmap(2000, 2000);
        private Bitmap _simulatedSatsBitmap = new Bitmap(2000, 2000);

        private bool firstStartMicroShowSat = true;

        /// <summary>
        /// Eight colours in ANSI order: black, red, green, yellow, blue, magenta, cyan, white. They
        /// are indexed 0 to 7, like SGR colour codes 30 to 37.
        /// </summary>
        private Color[] _textNormalColors = new Color[]
        {
            Color.FromArgb(0, 0, 0),
            Color.FromArgb(224, 0, 0),
            Color.FromArgb(0, 224, 0),
            Color.FromArgb(224, 224, 0),
            Color.FromArgb(128, 128, 255),
            Color.FromArgb(224, 0, 224),
            Color.FromArgb(0, 224, 224),
            Color.FromArgb(224, 224, 224)
        };

        /// <summary>
        /// Bright counterparts in the same index order. Index 4 uses the same RGB value as in the
        /// normal table.
        /// </summary>
        private Color[] _textBrightColors = new Color[]
        {
            Color.FromArgb(85, 85, 85),
            Color.FromArgb(255, 85, 85),
            Color.FromArgb(85, 255, 85),
            Color.FromArgb(255, 255, 85),
            Color.FromArgb(128, 128, 255),
            Color.FromArgb(255, 85, 255),
            Color.FromArgb(85, 255, 255),
            Color.FromArgb(255, 255, 255)
        };

        /// <summary>
        /// Matches CRLF or a bare LF. AppendText replaces each match with CR, so "a\r\nb\n" becomes
        /// "a\rb\r".
        /// </summary>
        Regex _endOfLine = new Regex(@"\r?\n");
        /// <summary>
        /// Parses an escape-sequence body into numeric "arg" captures and a one-character
        /// "function". For "0;1m", the repeated group captures 0, the optional digits capture 1,
        /// and the function is "m".
        /// </summary>
        Regex _vt100Regex = new Regex(@"((?<arg>\d+);)*(?<arg>\d+)*(?<function>.)");

        /// <summary>
        /// Maps a command name to a handler. A field initializer cannot use instance members, so
        /// SendToMicroCmd must be static.
        /// </summary>
        Dictionary<string, ToMicroCommandsDelegate> ToMicroCommands = new Dictionary<string, ToMicroCommandsDelegate>
        {
            { "writeToSerial", x => SendToMicroCmd(x) }
        };

        string cmdArgs = string.Empty;

        /// <summary>
        /// Keys are matched exactly, so "G", "GS" and "GSM" are separate entries and are not prefix
        /// matches. Like the handler above, every ProcessX target must be static.
        /// </summary>
        Dictionary<string, TraceProcessorDelegate> TraceProcessor = new Dictionary<string, TraceProcessorDelegate>
        {
            { "G", x => ProcessG(x) },
            { "B", x => ProcessB(x) },
            { "BT", x => ProcessBT(x) },
            { "IO", x => ProcessIO(x) },
            { "M", x => ProcessM(x) },
            { "U", x => ProcessU(x) },
            { "A", x => ProcessA(x) },
            { "I", x => ProcessI(x) },
            { "GS", x => ProcessGS(x) },
            { "E", x => ProcessE(x) },
            { "S", x => ProcessS(x) },
            { "L", x => ProcessL(x) },
            { "C", x => ProcessC(x) },
            { "GSM", x => ProcessGSM(x) }
        };

        /// <summary>
        /// A NumberFormatInfo created with new is culture-independent (invariant), so it parses and
        /// formats with '.' as the decimal separator whatever the user's culture.
        /// </summary>
        NumberFormatInfo _formatInfo = new NumberFormatInfo();

        public GSatMicroToolkitMainForm()
        {
            Utilities.CheckUpdate();        //Lets check for update first and check the settings after

            // Controls must exist before LoadSettings, because it sets Width and Height and checks
            // items in the load-baud menu.
            InitializeComponent();
            // LoadSettings creates _commandHistory, so it must run before the combo box is bound
            // to that list below.
            LoadSettings();
            InitializeFont();
            // The timers and the scroll-lock buffer must exist before any text is appended,
            // because AppendText starts and stops them.
            InitializeTimers();
            // Menu state is set from whether a serial port is open at this point.
            EnableMenuItems();
            commandComboBox.DataSource = _commandHistory;
            commandComboBox.Dock = DockStyle.Fill;
            // Binding a DataSource selects the first item, so the selection is cleared to start
            // with an empty command line.
            commandComboBox.SelectedIndex = -1;

            staticForm = this;
            // Both tables come from the static builders above.
            paramsDatatable = GetTable();
            paramsStorage = GetParamsStorage();

            USBPort = new USBDevices();
            ListOfUSBDevProps = new List<USBDevices.DeviceProperties>();

            // subscribe to the events
            USBPort.USBDeviceIsAttached += new USBDevices.USBDeviceEventHandler(ProcessUSBDeviceIsAttached);
            // Attach and remove events from USBPort are routed to this form's handlers.
            USBPort.USBDeviceIsRemoved += new USBDevices.USBDeviceEventHandler(ProcessUSBDeviceIsRemoved);

            //alert windows to dev change
            USBPort.RegisterForDeviceChange(true, Handle);
            // Registration uses this form's window handle as the target for device-change
            // messages. The out argument then records whether a device with MicroVID and MicroPID
            // is already present.
            CheckUSBDeviceConnected(MicroVID, MicroPID, out GSatMicroUSBConnected);

            _mapUpdateLock = new Object();
            _simulatedMapUpdateLock = new Object();

            // The pen is dark blue (0, 0, 139) with alpha 120 of 255, so it is partly transparent.
            _scopePen = new Pen(Color.FromArgb(120, 0, 0, 139));

            _micro = new GSatMicro();
            _gpsEphemeris = new GpsEphemeris();
            _glonassEphemeris = new GlonassEphemeris();
            _galileoEphemeris = new GalileoEphemeris();
            _sbasEphemeris = new SbasEphemeris();
            _iridiumEphemeris = new IridiumEphemeris();

            _activeSatelliteFont = new Font("Ariel", 8, FontStyle.Bold);
            _inactiveSatelliteFont = new Font("Ariel", 8, FontStyle.Regular);

            _dateOffset = TimeSpan.MaxValue;

            // These take the lists from _micro, so they must come after _micro is created.
            gpsMicroSatelliteList = _micro.gpsSatelliteList;
            glonassMicroSatelliteList = _micro.glonassSatelliteList;
            galileoMicroSatelliteList = _micro.galileoSatelliteList;
            sbasMicroSatelliteList = _micro.sbasSatelliteList;

            _updateGSatMicroPicture = true;
            _updateSimulatedSatsPicture = true;

            ControlsToolTip = new ToolTip();
            ControlsToolTip.ToolTipIcon = ToolTipIcon.Info;
            ControlsToolTip.IsBalloon = true;
            ControlsToolTip.ShowAlways = true;
        }

        private void InitializeFont()
        {
            logRichTextBox.Font = new Font(Settings.Default.FontFamily, Settings.Default.FontSize);
            // After Font is set, SelectionFont gives the font at the caret. The four style
            // variants below take its family and size, so they match the configured log font.
            Font logRtbFont = logRichTextBox.SelectionFont;

            // The firmware flash output box uses the same configured family and size as the log.
            firmwareFlashOutputRTB.Font = new Font(Settings.Default.FontFamily, Settings.Default.FontSize);

            _regularFont = new Font(logRtbFont.FontFamily, logRtbFont.Size, FontStyle.Regular);
            _boldFont = new Font(logRtbFont.FontFamily, logRtbFont.Size, FontStyle.Bold);
            _underscoreFont = new Font(logRtbFont.FontFamily, logRtbFont.Size, FontStyle.Underline);
            _boldUnderscoreFont = new Font(logRtbFont.FontFamily, logRtbFont.Size, FontStyle.Bold | FontStyle.Underline);
        }

        private void InitializeTimers()
        {
            _scrollLockBuffer = new List<string>();

            _scrollLockTimer = new System.Windows.Forms.Timer();
            // Every 500 ms, this timer checks whether buffered scroll-lock lines can be drawn.
            _scrollLockTimer.Interval = 500;
            _scrollLockTimer.Tick += _scrollLockTimer_Tick;

            _partialLine = null;
            _partialLineTimer = new System.Windows.Forms.Timer();
            // A tail with no CR is drawn on the first tick after 250 ms, unless the timer is
            // stopped first by more text or by scroll-lock buffering.
            _partialLineTimer.Interval = 250;
            _partialLineTimer.Tick += _partialLineTimer_Tick;
        }

        void ProgressEvent(int percent)
        {
            // BeginInvoke throws ObjectDisposedException once the form is gone, so a callback that
            // arrives during shutdown is dropped instead of raising an error.
            try
            {
                if (this.InvokeRequired)
                {
                    // On a worker thread, this re-posts itself to the UI thread with the same
                    // percentage.
                    this.BeginInvoke(new ProgressDelegate(ProgressEvent), new object[] { percent });
                }
                else
                {
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Plain device text goes through the same thread-safe path as other output.
        /// </summary>
        void TextEvent(string text)
        {
            AppendTextThreadSafe(text);
        }

        void AppendTextThreadSafe(string text)
        {
            try
            {
                // Empty text is dropped before any marshalling, so no UI work is queued for it.
                if (text.Length > 0)
                {
                    if (this.InvokeRequired)
                    {
                        // BeginInvoke returns without waiting, so the sending thread is not
                        // blocked while the text is drawn.
                        this.BeginInvoke(new AppendTextDelegate(AppendTextThreadSafe), new[] { text });
                    }
                    else
                    {
                        AppendText(text);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Status messages appear in bold through the bold thread-safe path.
        /// </summary>
        void StatusEvent(string text)
        {
            AppendTextBoldThreadSafe(text);
        }

        void AppendTextBoldThreadSafe(string text)
        {
            try
            {
                if (text.Length > 0)
                {
                    if (this.InvokeRequired)
                    {
                        // Same marshalling as AppendTextThreadSafe, ending in AppendTextBold on
                        // the UI thread.
                        this.BeginInvoke(new AppendTextDelegate(AppendTextBoldThreadSafe), new[] { text });
                    }
                    else
                    {
                        AppendTextBold(text);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Refreshes the title bar and status label on the UI thread after the baud changes.
        /// </summary>
        void BaudEvent()
        {
            try
            {
                if (this.InvokeRequired)
                {
                    this.BeginInvoke(new BaudDelegate(BaudEvent));
                }
                else
                {
                    UpdateConnectStatus();
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// The BLE version of EnableMenuItems treats Settings.Default.BLEConnection as the
        /// connection state. Unlike the serial version, it leaves selectAllParamsButton and
        /// MOMsgContentTB text alone and clears the command text only when disconnected.
        /// </summary>
        void EnableMenuItemsBle()
        {
            bool connected = Settings.Default.BLEConnection;
            connectToolStripMenuItem.Enabled = !connected;
            connectToToolStripMenuItem.Enabled = !connected;
            baudToolStripMenuItem.Enabled = connected;
            loadBaudToolStripMenuItem.Enabled = connected;
            disconnectToolStripMenuItem.Enabled = connected;
            loadPackageToolStripMenuItem.Enabled = connected;
            // Enabled only when connected, a package path is set, the file exists and it was
            // written after _packageDate.
            loadUpdatedPackageToolStripMenuItem.Enabled = connected && _packagePath != null && File.Exists(_packagePath) && File.GetLastWriteTimeUtc(_packagePath) > _packageDate;
            loadRecentPackageToolStripMenuItem.Enabled = connected;
            // Each recent-package entry is enabled or disabled along with its parent menu.
            foreach (ToolStripMenuItem item in loadRecentPackageToolStripMenuItem.DropDownItems)
                item.Enabled = connected;
            loadFirmwareToolStripMenuItem.Enabled = connected;
            loadDirectoryToolStripMenuItem.Enabled = connected;
            retrieveFileToolStripMenuItem.Enabled = connected;
            cancelSendToolStripMenuItem.Enabled = connected;
            GNSSToolStripMenuItem.Enabled = connected;
            iridiumToolStripMenuItem.Enabled = connected;
            peripheralsToolStripMenuItem.Enabled = connected;
            readParamsButton.Enabled = connected;
            commandComboBox.Enabled = connected;
            MOMsgContentTB.Enabled = connected;
            SendMOMsgBtn.Enabled = connected;
            startMicroFWUpdateButton.Enabled = connected;
            if (!connected)
            {
                commandComboBox.Text = string.Empty;
            }

            if (connected)
            {
                commandComboBox.Focus();
            }

            UpdateConnectStatusBle();

            // Toolbar images mirror the state: when connected, the connect buttons show their off
            // images and the disconnect button shows its on image.
            ConnectToolbarBtn.Image = connected ? Properties.Resources.connected_off : Properties.Resources.connect_on;
            BleConnectToolbarBtn.Image = connected ? Properties.Resources.ble_off : Properties.Resources.ble_on;
            DisconnectToolbarBtn.Image = connected ? Properties.Resources.disconnected_on : Properties.Resources.disconnected_off;

            // Toolbar visibility is read from settings again on every call.
            showConnectToolbarToolStripMenuItem.Checked = Settings.Default.ShowConnectToolbar;
            ConnectivityToolbar.Visible = Settings.Default.ShowConnectToolbar;
        }

        void EnableMenuItems()
        {
            // Serial connection state means the port object exists and is open.
            bool connected = SerialPortIsOpen();
            connectToolStripMenuItem.Enabled = !connected;
            connectToToolStripMenuItem.Enabled = !connected;
            baudToolStripMenuItem.Enabled = connected;
            loadBaudToolStripMenuItem.Enabled = connected;
            disconnectToolStripMenuItem.Enabled = connected;
            loadPackageToolStripMenuItem.Enabled = connected;
            loadUpdatedPackageToolStripMenuItem.Enabled = connected && _packagePath != null && File.Exists(_packagePath) && File.GetLastWriteTimeUtc(_packagePath) > _packageDate;
            loadRecentPackageToolStripMenuItem.Enabled = connected;
            foreach (ToolStripMenuItem item in loadRecentPackageToolStripMenuItem.DropDownItems)
                item.Enabled = connected;
            loadFirmwareToolStripMenuItem.Enabled = connected;
            loadDirectoryToolStripMenuItem.Enabled = connected;
            retrieveFileToolStripMenuItem.Enabled = connected;
            cancelSendToolStripMenuItem.Enabled = connected;
            GNSSToolStripMenuItem.Enabled = connected;
            iridiumToolStripMenuItem.Enabled = connected;
            peripheralsToolStripMenuItem.Enabled = connected;
            readParamsButton.Enabled = connected;
            selectAllParamsButton.Enabled = connected;
            commandComboBox.Enabled = connected;
            // Command and MO message text are cleared on every call, whether connected or not.
            commandComboBox.Text = string.Empty;
            MOMsgContentTB.Enabled = connected;
            MOMsgContentTB.Text = String.Empty;
            SendMOMsgBtn.Enabled = connected;
            startMicroFWUpdateButton.Enabled = connected;

            if (connected)
            {
                commandComboBox.Focus();
            }

            // Refreshes the title and status label to match the new state.
            UpdateConnectStatus();

            ConnectToolbarBtn.Image = connected ? Properties.Resources.connected_off : Properties.Resources.connect_on;
            BleConnectToolbarBtn.Image = connected ? Properties.Resources.ble_off : Properties.Resources.ble_on;
            DisconnectToolbarBtn.Image = connected ? Properties.Resources.disconnected_on : Properties.Resources.disconnected_off;

            showConnectToolbarToolStripMenuItem.Checked = Settings.Default.ShowConnectToolbar;
            ConnectivityToolbar.Visible = Settings.Default.ShowConnectToolbar;
        }

        void UpdateConnectStatus()
        {
            if (SerialPortIsOpen())
            {
                // The format puts the port first, giving for example "COM3 - " followed by the app
                // title.
                Text = String.Format("{1} - {0}", APP_TITLE, _serialPort.PortName);
                string serialConfigName = null;
                if (Settings.Default.UserSerialPorts != null)
                {
                    // Looks up a saved port by both name and baud. A match adds its name to the
                    // status label, for example "COM3 @ 115200 (Board)".
                    UserSerialPort userSerialPort = Settings.Default.UserSerialPorts.Find(_serialPort.PortName, _serialPort.BaudRate);
                    if (userSerialPort != null)
                    {
                        serialConfigName = userSerialPort.Name;
                    }
                }
                if (serialConfigName != null)
                {
                    connectToolStripStatusLabel.Text = string.Format("{0} @ {1} ({2})", _serialPort.PortName, _serialPort.BaudRate, serialConfigName);
                }
                else
                {
                    connectToolStripStatusLabel.Text = string.Format("{0} @ {1}", _serialPort.PortName, _serialPort.BaudRate);
                }
                // Checks the baud menu entry that matches the open port's rate.
                SelectBaudMenuItem(baudToolStripMenuItem, _serialPort.BaudRate);
            }
            else
            {
                Text = APP_TITLE;
                connectToolStripStatusLabel.Text = string.Empty;
            }
        }

        void UpdateConnectStatusBle()
        {
            if (Settings.Default.BLEConnection)
            {
                // When connected, the title shows the BLE device name, and the status label is
                // left as it is.
                Text = String.Format("{1} - {0}", APP_TITLE, currentBLEDevice.DeviceName);
            }
            else
            {
                Text = APP_TITLE;
                connectToolStripStatusLabel.Text = string.Empty;
            }
        }


        private void UpdateDownloadBaud()
        {
            // Checks the download-baud entry that matches the saved LoadBaud value.
            SelectBaudMenuItem(loadBaudToolStripMenuItem, Settings.Default.LoadBaud);
        }

        private void SelectBaudMenuItem(ToolStripMenuItem toolStripMenuItem, int baud)
        {
            string baudText = baud.ToString();
            foreach (ToolStripMenuItem item in toolStripMenuItem.DropDownItems)
            {
                // Entries are compared by text, so 115200 checks the item labelled "115200". If no
                // text matches, every item ends up unchecked.
                item.Checked = item.Text == baudText;
            }
        }

        void serialToolStripMenuItem_Click(object sender, EventArgs e)
        {
            SerialConnectDialog connectDialog = new SerialConnectDialog();
            // Connects only if the dialog returns OK. The dialog is disposed either way.
            if (connectDialog.ShowDialog() == DialogResult.OK)
            {
                serialConnected = ConnectSerial(true);
            }
            connectDialog.Dispose();
        }

        bool ConnectSerial(bool retry)
        {
            // Any existing port is closed first. DisconnectSerial returns false when it closed a
            // port and true when none existed.
            serialConnected = DisconnectSerial(true);
            while (true)
            {
                try
                {
                    // OpenSerialPort throws if the port cannot be opened, which sends control to
                    // the catch block below.
                    OpenSerialPort();
                    USBDevices.GetUSBDevice(MicroVID, MicroPID, ref ListOfUSBDevProps);//deviceData can be used to fill out device information from the SetupAPI

                    // attachedOnUSB becomes true when any listed USB device with the micro's VID
                    // and PID reports the configured COM port. It is reset only in
                    // DisconnectSerial.
                    if (USBDevices.GetUSBDevice(MicroVID, MicroPID, ref ListOfUSBDevProps, true))//deviceData can be used to fill out device information from the SetupAPI
                    {
                        for (int i = 0; i < ListOfUSBDevProps.Count; i++)
                        {
                            if (ListOfUSBDevProps[i].COMPort.Equals(Settings.Default.Port))
                            {
                                attachedOnUSB = true;
                            }
                        }
                    }
                    AppendTextBold(String.Format("Opening {0} at {1} baud\r", Settings.Default.Port, Settings.Default.Baud));
                    // A single CR is sent once the port is open.
                    _serialPort.Write("\r");
                    break;
                }
                catch
                {
                    // Closes whatever was partly opened before asking the user what to do.
                    CloseSerialPort(false);
                    // With retry false, the method gives up after the first failure. Otherwise
                    // Retry loops to try again and Cancel returns false.
                    if (!retry || MessageBox.Show(String.Format("The {0} serial port is not available.\nPlease close any other application using this port.", Settings.Default.Port), APP_TITLE, MessageBoxButtons.RetryCancel, MessageBoxIcon.Exclamation) == DialogResult.Cancel)
                    {
                        return false;
                    }
                }
            }
            return true;
        }
        bool DisconnectSerial(bool wait)
        {
            // A port object counts as connected here even if it is not open. Its menus are
            // updated, then it is closed using the caller's wait choice.
            if (_serialPort != null)
            {
                AppendTextBold("\rClosing COM port\r");
                EnableMenuItems();
                CloseSerialPort(wait);
                attachedOnUSB = false;
                return false;
            }
            return true;
        }

        void LoadSettings()
        {
            // ApplicationSettingsBase.Upgrade copies settings saved by a previous application
            // version. Clearing the flag limits this to one run once the settings are saved.
            if (Settings.Default.UpgradeSettings)
            {
                Settings.Default.Upgrade();
                Settings.Default.UpgradeSettings = false;
            }

            Width = Settings.Default.WindowWidth;
            Height = Settings.Default.WindowHeight;

            // The history is rebuilt from saved settings. With none saved, a single empty entry is
            // added so the bound list is not empty.
            _commandHistory = new BindingList<string>();
            if (Settings.Default.CommandHistory != null && Settings.Default.CommandHistory.Count > 0)
            {
                foreach (string command in Settings.Default.CommandHistory)
                {
                    _commandHistory.Add(command);
                }
            }
            else
            {
                _commandHistory.Add("");
            }

            UpdateDownloadBaud();
        }

        void SaveSettings()
        {
            // Size is saved only in the Normal state, so a maximized or minimized size is never
            // stored.
            if (WindowState == FormWindowState.Normal)
            {
                Settings.Default.WindowWidth = Width;
                Settings.Default.WindowHeight = Height;
            }
            // Records whether a port object exists at exit.
            Settings.Default.Connect = _serialPort != null;
            // A new collection replaces the saved one, so the stored history matches
            // _commandHistory exactly.
            Settings.Default.CommandHistory = new StringCollection();
            foreach (string command in _commandHistory)
            {
                Settings.Default.CommandHistory.Add(command);
            }

            //lets not remeber BLE pairing
            Settings.Default.BLEConnection = false;

            Settings.Default.Save();
        }

        void commandComboBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Ignore input when drop list is visible.
            if (commandComboBox.DroppedDown)
            {
                return;
            }

            // Ignore key presses when flag indicates
            if (_ignoreKeyPress)
            {
                // Marking the key as handled stops the character from reaching the combo box text.
                e.Handled = true;
                return;
            }

            // If Enter key is pressed, send command.
            if (e.KeyChar == '\r')
            {
                commandComboBoxEnterPressed(false);
                e.Handled = true;
            }
            else if (e.KeyChar == '\n')
            {
                // A '\n' key char, as produced by Ctrl+Enter, sends the command with CRLF instead
                // of CR only.
                commandComboBoxEnterPressed(true);
                e.Handled = true;
            }
        }

        private void commandComboBoxEnterPressed(bool linefeed = false)
        {
            string command = commandComboBox.Text;

            if (SerialPortIsOpen() || Settings.Default.BLEConnection)
            {
                // An empty command still sends a bare CR. The empty byte array is not used because
                // the string is never empty.
                write(command + (linefeed ? "\r\n" : "\r"), new Byte[] { });
            }

            if (command.Length > 0)
            {
                // Add command to beginning of history list.
                if (_commandHistory.Count == 0 || _commandHistory[0] != command)
                {
                    _commandHistory.Insert(0, command);

                    // Removing at index MAX_COMMAND_HISTORY drops the oldest entries until the
                    // list holds MAX_COMMAND_HISTORY items.
                    while (_commandHistory.Count > MAX_COMMAND_HISTORY)
                    {
                        _commandHistory.RemoveAt(MAX_COMMAND_HISTORY);
                    }
                }
            }

            // Reset history.
            _historyIndex = -1;

            // Clear command input.
            commandComboBox.Text = string.Empty;

            // Sending a command turns scroll lock off, so output that follows is shown.
            ChangeScrollLock(false);
        }


        void UpdateRecentFileMenu(ToolStripMenuItem recentMenu, ToolStripMenuItem recentSubMenu, StringCollection recentFilenames)
        {
            // Needs four menu items placed directly after recentSubMenu, which are filled from the
            // first four file names.
            int index = recentMenu.DropDownItems.IndexOf(recentSubMenu);
            for (int i = 0; i <= 3; ++i)
            {
                ToolStripMenuItem recentFileCommand = (ToolStripMenuItem) recentMenu.DropDownItems[index + i + 1];
                if (i >= recentFilenames.Count)
                {
                    // Slots beyond the number of names are hidden.
                    recentFileCommand.Visible = false;
                }
                else
                {
                    recentFileCommand.Visible = true;
                    recentFileCommand.Text = AbbreviateFilename(recentFilenames[i], 35);
                    // ReSharper disable once BitwiseOperatorOnEnumWithoutFlags
                    recentFileCommand.ShortcutKeys = Keys.Control | (Keys.D1 + i);
                    // recentSubMenu is hidden as soon as at least one file name is shown.
                    recentSubMenu.Visible = false;
                }
                recentFileCommand.MergeIndex = i;
            }
        }

        public string AbbreviateFilename(string filename, int length)
        {
            // Keeps the first and last path parts and adds middle parts from the end while they
            // fit. For "C:\a\bb\file.txt" with length 12, the check for "bb" is 2+2+8+2 = 14 > 12,
            // giving "C:\...\file.txt".
            string[] parts = filename.Split('\\');

            if (parts.Length == 0)
            {
                return filename;
            }

            int n = parts.Length - 1;
            string result = parts[n];
            --n;
            for (; n > 0; n--)
            {
                // The limit only decides which middle parts are kept. The first and last parts
                // always appear in full, so the result can be longer than length.
                if (parts[0].Length + parts[n].Length + result.Length + 2 > length)
                {
                    result = @"...\" + result;
                    break;
                }
                result = parts[n] + @"\" + result;
            }
            result = parts[0] + @"\" + result;
            return result;
        }

        void _scrollLockTimer_Tick(object sender, EventArgs e)
        {
            // Buffered lines are flushed only when scroll lock is off and the left mouse button is
            // up, for example after a text selection is finished.
            if (!_scrollLock && (Control.MouseButtons & MouseButtons.Left) == 0)
            {
                EmptyScrollLockBuffer();
                if (_partialLine != null)
                {
                    // A pending tail is left for the partial-line timer, so it appears about 250
                    // ms after the flush.
                    _partialLineTimer.Start();
                }
            }
        }

        void _partialLineTimer_Tick(object sender, EventArgs e)
        {
            if (_partialLine != null)
            {
                // The tail is drawn and logged, then cleared so it is not added to the front of
                // the next text.
                DrawText(_partialLine);
                LogText(_partialLine);
                _partialLine = null;
            }
        }

        /// <summary>
        /// Ensures the next output starts on a fresh line by appending '\r' when the visible text
        /// does not already end with a line break (drawn as '\n').
        /// </summary>
        private void AppendText()
        {
            // Make sure there is a newline.
            if (logRichTextBox.TextLength > 0 && !logRichTextBox.Text.EndsWith("\n"))
            {
                AppendText("\r");
            }
            // The firmware flash output box is checked the same way, but only while the tab at
            // index 3 is selected.
            if (MainTabControl.SelectedIndex == 3 && firmwareFlashOutputRTB.TextLength > 0 && !firmwareFlashOutputRTB.Text.EndsWith("\n"))
            {
                AppendText("\r");
            }
        }

        private void AppendTextBold(string text)
        {
            // Uses ANSI SGR codes: ESC[0;1m resets attributes and sets bold, and ESC[0m resets
            // them after the text.
            AppendText("\x1b[0;1m" + text + "\x1b[0m");
        }

        public void AppendText(string text)
        {
            // Convert end-of-lines to CR-only.
            text = _endOfLine.Replace(text, "\r");

            // && binds tighter than ||, so text is buffered when scroll lock is on, or when the
            // left button is held while this form contains focus.
            if (_scrollLock || ((Control.MouseButtons & MouseButtons.Left) != 0) && ContainsFocus)
            {
                // Buffer input while scroll lock active.
                _scrollLockTimer.Start();
                // Stopping the partial-line timer keeps a tail from being drawn while output is
                // held.
                _partialLineTimer.Stop();
                List<string> lines = GetLinesFromText(text);
                _scrollLockBuffer.AddRange(lines);
                if (_logWriter != null)
                {
                    // Buffered lines are still logged at once, so the log file is not delayed by
                    // scroll lock.
                    foreach (string line in lines)
                    {
                        LogText(line);
                    }
                }
                // The buffer keeps at most MAX_LINES lines, dropping the oldest first.
                while (_scrollLockBuffer.Count > MAX_LINES)
                {
                    _scrollLockBuffer.RemoveAt(0);
                }
            }
            else
            {
                // Write buffered input.
                EmptyScrollLockBuffer();
                List<string> lines = GetLinesFromText(text);
                // The timer runs only while splitting left a tail without CR.
                if (_partialLine == null)
                {
                    _partialLineTimer.Stop();
                }
                else
                {
                    _partialLineTimer.Start();
                }
                foreach (string line in lines)
                {
                    DrawText(line);
                    LogText(line);
                }
            }
        }

        /// <summary>
        /// Splits text into complete CR-terminated lines, each keeping its trailing '\r'. Any
        /// unterminated tail is held in _partialLine and prepended to the next call's text, so a
        /// line split across two reads is shown as two lines only if the partial-line timer
        /// flushes it first.
        /// </summary>
        private List<string> GetLinesFromText(string text)
        {
            if (_partialLine != null)
            {
                text = _partialLine + text;
                _partialLine = null;
            }
            List<string> lines = new List<string>();
            for (int i = 0; i < text.Length;)
            {
                // Example: "ab\rcd" gives the line "ab\r" and keeps "cd". If the next call gets
                // "e\r", it returns "cde\r".
                int n = text.IndexOf('\r', i);
                if (n < 0)
                {
                    // Partial line found.
                    _partialLine = text.Substring(i);
                    break;
                }
                // Otherwise, we have a line.
                string line = text.Substring(i, n - i + 1);
                lines.Add(line);
                i = n + 1;
                // When the text ends exactly on a CR, no tail is kept.
                if (i >= text.Length)
                {
                    break;
                }
            }

            return lines;
        }

        private void EmptyScrollLockBuffer()
        {
            // Stopping the timer first keeps a tick from flushing again while this runs.
            _scrollLockTimer.Stop();
            foreach (string line in _scrollLockBuffer)
            {
                DrawText(line);
            }
            _scrollLockBuffer.Clear();
        }

        /// <summary>
        /// Over BLE the string content is sent and the result is returned; over serial the string
        /// is written if non-empty, otherwise rawData[offset..offset+count) is written, and the result is
        /// always false.
        /// </summary>
        bool write(string content, byte[] rawData, int offset = 0, int count = 0)
        {
            bool ret = false;
            if (Settings.Default.BLEConnection)
            {
                if (!content.Equals(string.Empty))
                {
                    rawData = System.Text.Encoding.UTF8.GetBytes(content);
                }
                // On the BLE path the string is passed to bleService.Write, and its result is
                // returned.
                ret = bleService.Write(content);
            }
            else
            {  // Is it over serial?

                // On this path _serialPort must be set. commandComboBoxEnterPressed checks that a
                // link exists before calling.
                if (!content.Equals(string.Empty))
                {
                    _serialPort.Write(content);
                }
                else
                {
                    // Writes count bytes from rawData starting at offset. With the default count
                    // of 0, nothing is sent.
                    _serialPort.Write(rawData, offset, count);
                }
            }

            return ret;
        }

        bool SerialPortIsOpen()
        {
            // Returns true only when the port object exists and is open.
            return _serialPort != null && _serialPort.IsOpen;
        }

        /// <summary>
        /// Port settings come from Settings and must be applied before Open.
        /// </summary>
        void OpenSerialPort()
        {
            // Each call creates a new port object, which replaces the _serialPort reference.
            _serialPort = new ControlledSerial();

            _serialPort.PortName = Settings.Default.Port;
            // RTS is asserted, with 8 data bits, one stop bit and the saved port name and baud.
            _serialPort.RtsEnable = true;
            _serialPort.StopBits = StopBits.One;
            _serialPort.DataBits = 8;
            _serialPort.BaudRate = Settings.Default.Baud;

            // If Open throws, the menus and read thread are not touched, and the exception reaches
            // ConnectSerial's catch.
            _serialPort.Open();
            // Menus are updated after Open, so they show the connected state.
            EnableMenuItems();

            // The read thread starts last, so it only ever reads from an open port.
            StartSerialReadThread();
        }
    }
}
