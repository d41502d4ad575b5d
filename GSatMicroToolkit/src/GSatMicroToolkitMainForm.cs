/*
 * Declares the state of the toolkit's main window, one part of a partial Form class whose methods
 * live in its other parts. The state covers the links to the unit: a serial port, a Bluetooth LE
 * device and service, and a USB device list, each with its own connected flag. It also holds the
 * telemetry text pane, which per its constants is cut back from 5000 lines to 4500, dropping 500
 * at a time, along with its text attribute flags, scroll lock buffer and Win32 scroll and redraw
 * messages. The rest is map and sky-plot bitmaps for a device view and a simulated view, ephemeris
 * decoders, satellite lists, configuration tables and the designer-generated controls.
 */
using System;
using System.IO;
using System.Data;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Management;
using System.Collections.Generic;
using System.IO.Ports;
using System.ComponentModel;
using System.Runtime.InteropServices;
using InTheHand.Net.Sockets;
using WELLANO.Shared;
using WELLANO.Ephemeris;

using CommandLine;
using CommandLine.Text;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm : Form
    {
        /**
        * Application title
        */
        private const string APP_TITLE = "GSatMicro Toolkit";

        // Static Reference to Form
        /// <summary>
        /// The static handlers reach the form's controls only through this field, so it must be
        /// assigned before any trace is processed.
        /// </summary>
        private static GSatMicroToolkitMainForm staticForm = null;

        // Fonts
        private Font _regularFont;
        /// <summary>
        /// The bold, underscore and combined variants sit beside _regularFont as four separate Font
        /// fields. Each is a GDI+ object that holds a native handle until it is disposed.
        /// </summary>
        private Font _boldFont;
        private Font _underscoreFont;
        private Font _boldUnderscoreFont;

        /// <summary>
        /// ControlledSerial is a project type. serialConnected is a separate flag, so a non-null
        /// _serialPort does not by itself show that the link is up; both fields must be read
        /// together.
        /// </summary>
        private ControlledSerial _serialPort;
        private bool serialConnected = false;
        /// <summary>
        /// BindingList raises ListChanged on every add, remove and reset, so a control bound to it
        /// refreshes without manual calls. MAX_COMMAND_HISTORY sets the history size at 60 entries.
        /// </summary>
        private BindingList<string> _commandHistory;
        /// <summary>
        /// Null until a log file is opened. IsLogStarted is tracked separately, so the flag and
        /// this writer can disagree if only one of them is updated.
        /// </summary>
        private StreamWriter _logWriter = null;

        // Maximum number of lines in the telemetry window
        private const int MAX_LINES = 5000;

        // Number of lines to keep when we reach the maximum
        private const int TRIM_LINES = 4500;

        // Max number of commands stored in history
        private const int MAX_COMMAND_HISTORY = 60;

        // Path to directory containing firmware packages
        private string _packagePath;

        // Telemetry color/bold mode
        private TextColorEnum _textBackgroundColor;
        /// <summary>
        /// Together with _textBackgroundColor, these four flags hold the current text attribute
        /// state. As instance fields they keep their values between calls, so a setting made while
        /// handling one chunk of received text still applies to the next chunk until it is changed.
        /// </summary>
        private bool _textBold;
        private bool _textUnderscore;
        private bool _textNegative;
        private bool _textBright;
        /// <summary>
        /// Starts at 0 for each new form instance.
        /// </summary>
        private int _receiveIndex = 0;
        /// <summary>
        /// Created together with the form, so it can be added to without a null check unless it is
        /// reassigned.
        /// </summary>
        private List<string> _scrollLockBuffer = new List<string>();
        /// <summary>
        /// WM_USER is 0x400, the base of the range for control-specific messages. The two rich edit
        /// messages below are offsets from it: 0x400 + 221 = 0x4DD (1245) and 0x400 + 222 = 0x4DE
        /// (1246).
        /// </summary>
        private const int WM_USER = 0x400;
        /// <summary>
        /// EM_GETSCROLLPOS reads the current scroll offset of a rich edit control, and
        /// EM_SETSCROLLPOS restores one.
        /// </summary>
        private const int EM_GETSCROLLPOS     = WM_USER + 221;
        private const int EM_SETSCROLLPOS     = WM_USER + 222;
        /// <summary>
        /// WM_SETREDRAW with wParam 0 stops the window from repainting, and with wParam 1 allows
        /// repainting again. A suspended window stays frozen until the matching call with 1 is
        /// sent.
        /// </summary>
        private const int WM_SETREDRAW        = 0x000B;
        /// <summary>
        /// WM_VSCROLL with SB_BOTTOM (7) in wParam scrolls the control's vertical bar to its end.
        /// </summary>
        private const int WM_VSCROLL  = 0x0115;
        private const int SB_BOTTOM   = 7;

        /// <summary>
        /// The Win32 SendMessage entry point. It does not return until the target window's
        /// procedure has handled the message, so it must be called for a window owned by the
        /// calling thread's message loop or it blocks. Both parameters are marshalled as 32-bit
        /// ints, and the result comes back as IntPtr.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern IntPtr SendMessage(IntPtr hWnd, uint Msg, int wParam, int lParam);

        /// <summary>
        /// _scrollLock is a plain flag that defaults to false. The two timers and _partialLine
        /// start null and must be created before they are used.
        /// </summary>
        private bool _scrollLock;
        private Timer _scrollLockTimer;
        private Timer _partialLineTimer;
        private string _partialLine;

        // Use to show/hide non-printable characters in the received string
        private bool _showNonprintables = false;

        /// <summary>
        /// A BluetoothDeviceInfo from InTheHand.Net.Sockets. It stays null until a device is
        /// chosen.
        /// </summary>
        private BluetoothDeviceInfo currentBLEDevice;
        /// <summary>
        /// The Guid(string) constructor parses this value once for each form instance. CurrentGuid
        /// is an instance field that can be reassigned, unlike the const values in this class.
        /// </summary>
        private Guid CurrentGuid = new Guid("ebbd2000-120f-11e5-a98d-0002a5d5c50b");

        /// <summary>
        /// A project type. It is null until it is assigned, as are the USB fields that follow.
        /// </summary>
        private BLEService bleService;

        #region USB data connection variables
        private USBDevices USBPort;

        /// <summary>
        /// Each entry is a USBDevices.DeviceProperties record, a type nested in USBDevices.
        /// </summary>
        private List<USBDevices.DeviceProperties> ListOfUSBDevProps;

        /// <summary>
        /// GSatMicroUSBConnected and attachedOnUSB, declared further down, are two independent USB
        /// flags that both start false.
        /// </summary>
        private bool GSatMicroUSBConnected = false;
        #endregion

        /// <summary>
        /// Together with paramsStorage, this is one of two separate DataTables for parameters. Both
        /// are null until they are created.
        /// </summary>
        private DataTable paramsDatatable;

        // USB VID and PID constants for GSatMicro
        private const UInt32 MicroVID = 0x10C4;
        /// <summary>
        /// MicroVID and MicroPID are USB vendor and product IDs. They are held as UInt32 although
        /// USB descriptors carry 16-bit IDs; both values fit, as 0x10C4 is 4292 and 0x8819 is
        /// 34841.
        /// </summary>
        private const UInt32 MicroPID = 0x8819;


        private bool attachedOnUSB = false;

        /// <summary>
        /// Defaults to false. It is kept apart from _logWriter, so code that opens or closes the
        /// log has to set both.
        /// </summary>
        private bool IsLogStarted = false;
        #region GSatMicroToolkit variables and lists

        /// <summary>
        /// These bitmaps come in matching pairs, one for the device view and one with the Simulated
        /// prefix. Each Bitmap holds GDI+ resources until it is disposed.
        /// </summary>
        private Bitmap _mapBitmap;
        private Bitmap _simulatedMapBitmap;
        private Bitmap _newMapBitmap;
        private Bitmap _newSimulatedMapBitmap;
        private Bitmap _dayNightBitmap;
        private Bitmap _simulatedDayNightBitmap;

        /// <summary>
        /// These are two distinct lock objects, one for each map set. They start null and must be
        /// assigned before any lock statement uses them, because lock on a null reference throws
        /// ArgumentNullException.
        /// </summary>
        private Object _mapUpdateLock;
        private Object _simulatedMapUpdateLock;

        /// <summary>
        /// _scopePen is a Pen, a disposable GDI+ object like the images declared below.
        /// </summary>
        private Pen _scopePen;
        private Image _sunImage;
        private Image _simulatedSunImage;
        private Image _moonImage;
        private Image _simulatedMoonImage;
        /// <summary>
        /// Sun azimuth is an int but sun elevation is a double. For the moon, both values are ints,
        /// so a fractional angle stored in the moon fields has to be converted explicitly, and the
        /// cast truncates toward zero: 12.7 becomes 12.
        /// </summary>
        private int _sunAzimuth;
        private int _simulatedSunAzimuth;
        private double _sunElevation;
        private double _simulatedSunElevation;
        /// <summary>
        /// Each position set has its own valid flag, defaulting to false. The numeric fields also
        /// default to 0, so the flag, not the number, tells whether a position was set.
        /// </summary>
        private bool _sunPositionValid;
        private bool _simulatedSunPositionValid;
        private int _moonElevation;
        private int _simulatedMoonElevation;
        private int _moonAzimuth;
        private int _simulatedMoonAzimuth;
        private bool _moonPositionValid;
        private bool _simulatedMoonPositionValid;

        /// <summary>
        /// GSatMicro is a project type held as one instance per form.
        /// </summary>
        private GSatMicro _micro;

        // Different decoders for the ephemeris data
        private GpsEphemeris _gpsEphemeris;
        /// <summary>
        /// Together with the GPS decoder declared just above, there are five decoders: GPS,
        /// GLONASS, Galileo, SBAS and Iridium. Each starts null.
        /// </summary>
        private GlonassEphemeris _glonassEphemeris;
        private GalileoEphemeris _galileoEphemeris;
        private SbasEphemeris _sbasEphemeris;
        private IridiumEphemeris _iridiumEphemeris;

        // GPS Satellite status
        private Image _gpsSatActiveImage;
        /// <summary>
        /// Each constellation has an active and an inactive image, except Iridium, which has only
        /// an inactive one.
        /// </summary>
        private Image _gpsSatInactiveImage;

        // Glonass Satellite status
        private Image _glonassSatActiveImage;
        private Image _glonassSatInactiveImage;

        // Galileo Satellite status
        private Image _galileoSatActiveImage;
        private Image _galileoSatInactiveImage;

        // SBAS Satellite status
        private Image _sbasSatActiveImage;
        private Image _sbasSatInactiveImage;

        // Iridium Satellite status
        private Image _iridiumSatInactiveImage;

        // Signal quality image for Iridium signal
        private Image _signalBar0Image;
        /// <summary>
        /// There are five signal bar images, numbered 0 through 4, including _signalBar0Image
        /// declared just above.
        /// </summary>
        private Image _signalBar1Image;
        private Image _signalBar2Image;
        private Image _signalBar3Image;
        private Image _signalBar4Image;

        /// <summary>
        /// Day and night world bitmaps, one pair for each view.
        /// </summary>
        private Bitmap _worldBitmap;
        private Bitmap _simulatedWorldBitmap;
        private Bitmap _nightWorldBitmap;
        private Bitmap _simulatedNightWorldBitmap;

        /// <summary>
        /// These fonts are separate from the four telemetry fonts declared earlier.
        /// </summary>
        private Font _activeSatelliteFont;
        private Font _inactiveSatelliteFont;

        /// <summary>
        /// Both update flags default to false.
        /// </summary>
        private bool _updateGSatMicroPicture;
        private bool _updateSimulatedSatsPicture;

        /// <summary>
        /// Both coordinates start at 0. Because latitude 0, longitude 0 is a real point on the map,
        /// a zero here cannot stand for "no position yet".
        /// </summary>
        private double GSatMicroLatitude = 0;
        private double GSatMicroLongitude = 0;

        /// <summary>
        /// Defaults to TimeSpan.Zero until it is set.
        /// </summary>
        private TimeSpan _dateOffset;

        /// <summary>
        /// Defaults to DateTime.MinValue until it is first assigned.
        /// </summary>
        private DateTime _dayNightUpdateTime;
        #endregion

        #region GSatMicroToolkit satellite lists.
        /// <summary>
        /// Four lists are declared, for GPS, GLONASS, Galileo and SBAS. There is no Iridium list
        /// here, although an Iridium decoder exists.
        /// </summary>
        private GpsSatelliteList gpsMicroSatelliteList;
        private GlonassSatelliteList glonassMicroSatelliteList;
        private GalileoSatelliteList galileoMicroSatelliteList;
        private SbasSatelliteList sbasMicroSatelliteList;
        #endregion

        // Custom tool tip to show all parameter function information.
        private ToolTip ControlsToolTip = new ToolTip();

        /// <summary>
        /// Defaults to false.
        /// </summary>
        private bool lockMicroSatellites;

        //Physical Constants
        private const double DEGS = (180 / Math.PI);
        /// <summary>
        /// The integer 180 is promoted to double in both expressions, so the results are not
        /// truncated. DEGS is about 57.29578 and RADS is about 0.01745329. For example, 30 degrees
        /// × RADS gives about 0.5236 radians, and 0.5236 × DEGS gives back about 30.
        /// </summary>
        private const double RADS = (Math.PI / 180);

        // Current Latitude and Longitude
        private double _currLatitude;
        /// <summary>
        /// These are kept apart from GSatMicroLatitude and GSatMicroLongitude, so the toolkit holds
        /// two position pairs, all starting at 0.
        /// </summary>
        private double _currLongitude;

        /// <summary>
        /// The second parameter DataTable, independent of paramsDatatable.
        /// </summary>
        private DataTable paramsStorage;

        /// <summary>
        /// One knot is 1852 metres per hour, so 1 m/s equals 3600 / 1852 ≈ 1.94384 knots. Multiply
        /// a speed in m/s by this constant to get knots: 5 m/s × 1.94384 = 9.7192 knots.
        /// </summary>
        private const double SpdMsToKnots = 1.94384;

        /// <summary>
        /// Defaults to false.
        /// </summary>
        private bool _ignoreKeyPress;

        #region Designer controls
        /// <summary>
        /// The designer's container for non-visual components.
        /// </summary>
        private IContainer components;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem fileToolStripMenuItem;
        private ToolStripMenuItem connectToolStripMenuItem;
        private ToolStripMenuItem emptyToolStripMenuItem;
        private ToolStripMenuItem connectToToolStripMenuItem;
        private ToolStripMenuItem disconnectToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem iDPToolStripMenuItem;
        private ToolStripMenuItem loadPackageToolStripMenuItem;
        private ToolStripMenuItem loadUpdatedPackageToolStripMenuItem;
        private ToolStripMenuItem loadRecentPackageToolStripMenuItem;
        private ToolStripMenuItem recentFileToolStripMenuItem;
        private ToolStripMenuItem loadFirmwareToolStripMenuItem;
        private ToolStripMenuItem loadDirectoryToolStripMenuItem;
        private ToolStripMenuItem repeatLoadDirectoryToolStripMenuItem;
        private ToolStripMenuItem retrieveFileToolStripMenuItem;
        private ToolStripMenuItem cancelSendToolStripMenuItem;
        private ToolStripMenuItem StartStopLogToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem1;
        private ToolStripMenuItem exitToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem editToolStripMenuItem;
        private ToolStripMenuItem cutToolStripMenuItem;
        private ToolStripMenuItem copyToolStripMenuItem;
        private ToolStripMenuItem deleteToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem4;
        private ToolStripMenuItem selectAllToolStripMenuItem;
        private ToolStripMenuItem deleteAllToolStripMenuItem;
        private ToolStripMenuItem viewToolStripMenuItem;
        private ToolStripMenuItem fontToolStripMenuItem;
        private ToolStripMenuItem nonprintableCharactersToolStripMenuItem;
        private ToolStripSeparator toolStripMenuItem2;
        private ToolStripMenuItem scrollLockToolStripMenuItem;
        private ToolStripMenuItem helpToolStripMenuItem;
        private ToolStripMenuItem contentsToolStripMenuItem;
        private ToolStripMenuItem aboutToolStripMenuItem;
        /// <summary>
        /// Its pages include Shell, Dashboard, Configurator and FWLoader.
        /// </summary>
        private TabControl MainTabControl;
        private TabPage ShellPage;
        /// <summary>
        /// logRichTextBox is the only public field declared here, so code outside this class can
        /// reach the telemetry pane directly.
        /// </summary>
        public RichTextBox logRichTextBox;
        private ComboBox commandComboBox;
        private TabPage DashboardPage;
        private ToolStripMenuItem serialToolStripMenuItem;
        private ToolStripMenuItem bluetoothToolStripMenuItem;
        private ToolStripMenuItem serialSettingsToolStripMenuItem;
        private ToolStripMenuItem loadBaudToolStripMenuItem;
        private ToolStripMenuItem toolStripMenuItem14;
        private ToolStripMenuItem toolStripMenuItem15;
        private ToolStripMenuItem toolStripMenuItem16;
        private ToolStripMenuItem toolStripMenuItem17;
        private ToolStripMenuItem toolStripMenuItem18;
        private ToolStripMenuItem toolStripMenuItem19;
        private ToolStripMenuItem toolStripMenuItem20;
        private ToolStripMenuItem baudToolStripMenuItem;
        private StatusStrip statusStrip;
        private ToolStripStatusLabel connectToolStripStatusLabel;
        private ToolStripStatusLabel scrollLockStripStatusLabel;
        private ToolStripStatusLabel logToolStripStatusLabel;
        private HelpProvider helpProvider;
        private ToolStripSeparator toolStripMenuItem3;
        private ToolStripMenuItem printToolStripMenuItem;
        private SplitContainer splitContainer1;
        private SplitContainer splitContainer4;
        private Label label6;
        private Label label25;
        private TabControl SatInfoTabControl;
        private TabPage IridiumEventsTabPage;
        /// <summary>
        /// The event grids are protected internal, so any code in the same assembly or in a derived
        /// class can reach them.
        /// </summary>
        protected internal DataGridView IridiumInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn7;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn8;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn9;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn10;
        private TabPage GNSSTabPage;
        private TableLayoutPanel tableLayoutPanel4;
        private Label psettleLabel;
        private Label GNSSPtimerLabel;
        private Label phdopLabel;
        private Label label22;
        private Label label21;
        private Label label20;
        private Label fixValidLabel;
        private Label label19;
        private Label label10;
        private Label dateLabel;
        private Label label1;
        /// <summary>
        /// Some labels are internal rather than private, which makes them visible across the
        /// assembly.
        /// </summary>
        internal Label label13;
        internal Label label14;
        internal Label label15;
        internal Label label16;
        internal Label label17;
        private Label lonLabel;
        private Label latLabel;
        private Label spdLabel;
        private Label headLabel;
        private Label altLabel;
        private Label timeLabel;
        private TableLayoutPanel tableLayoutPanel5;
        private LinkLabel OpenStreetMapLinklabel;
        private LinkLabel GoogleMapLinklabel;
        private LinkLabel BingMapLinklabel;
        private Label label11;
        private Label label18;
        private TabPage IridiumTabPage;
        private TableLayoutPanel tableLayoutPanel1;
        private Label IridiumSignalStateLabel;
        internal Label label57;
        internal Label label58;
        private Label IridiumRadioStateLabel;
        private Label IridiumPowerStateLabel;
        internal Label label46;
        private Label transmissionTypeLabel;
        private Label label27;
        private Label mtQueuedLabel;
        private Label label41;
        private Label mtLengthLabel;
        private Label label24;
        private Label mtMSNLabel;
        private Label label23;
        private Label label49;
        private Label mtStatusLabel;
        private Label moMSNLabel;
        private Label moStatusLabel;
        private Label label28;
        private Label label29;
        private Label label30;
        private Label label35;
        internal Label label36;
        internal Label label37;
        internal Label label38;
        internal Label label39;
        internal Label label40;
        private Label isTimeAvalLabel;
        private Label signalLevelLabel;
        private Label IridiumTimeAwakeLabel;
        private Label queryStatusLabel;
        private Label retriesLabel;
        private Label label47;
        private Label label48;
        private TabPage GNSSEventsTabPage;
        protected internal DataGridView GNSSInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn11;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn12;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn32;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn33;
        private Panel panel5;
        private Label GNSSNotificationLabel;
        private Label label32;
        private Label GNSSPowerStateLabel;
        internal Label label34;
        private Label GNSSStatusLabel;
        internal Label label42;
        internal Label label33;
        private Label GNSSTimeAwakeLabel;
        private Label label44;
        internal Label label43;
        private Label GNSSOutputModeLabel;
        private Label GNSSStateLabel;
        private Label label8;
        private Label GNSSEhpeLabel;
        private Label label31;
        private Label label2;
        private Label GNSSHotStartLabel;
        private SplitContainer splitContainer2;
        private SplitContainer splitContainer3;
        private TabControl DeviceDataTabControl;
        private TabPage DeviceGeneralTabPage;
        protected internal DataGridView MainInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn15;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn29;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn30;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn31;
        private Panel panel8;
        private TableLayoutPanel tableLayoutPanel7;
        private Label MainInfoeLuaVerLabel;
        private Label label61;
        private Label MainInfoAlertLabel;
        private Label label63;
        private TabPage IOEventListTab;
        private Panel panel7;
        private TableLayoutPanel tableLayoutPanel6;
        private Label label59;
        private Label label53;
        private Label GPIOCheckInTimeLabel;
        private Label GPIOConfigTimeLabel;
        private Label label56;
        private Label GPIOPowerTimeLabel;
        private Label GPIOPowerLabel;
        private PictureBox pictureBox3;
        private Label GPIOWakeupResLabel;
        private Label label45;
        private Label GPIOConfigLabel;
        private Label GPIOCheckInLabel;
        private Label GPIOPowerStatLabel;
        private Label label52;
        private Label GPIOAlertStatusLabel;
        private Label label55;
        private PictureBox pictureBox1;
        private PictureBox pictureBox2;
        protected internal DataGridView IOInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn13;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn14;
        private DataGridViewTextBoxColumn Column9;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn16;
        private TabPage BLEEventListTab;
        private Panel panel6;
        private TableLayoutPanel tableLayoutPanel3;
        private Label BLEErrorLabel;
        private Label label54;
        private Label BLEStatusLabel;
        private Label label60;
        protected internal DataGridView BLEInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn23;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn24;
        private DataGridViewTextBoxColumn Column7;
        private DataGridViewTextBoxColumn Column8;
        private TabPage BatteryEventListTab;
        protected internal DataGridView BatteryInfoDGV;
        private DataGridViewTextBoxColumn Column1;
        private DataGridViewTextBoxColumn Column2;
        private DataGridViewTextBoxColumn Column3;
        private DataGridViewTextBoxColumn Column4;
        private DataGridViewTextBoxColumn Column5;
        private DataGridViewTextBoxColumn Column6;
        private Panel panel1;
        private TableLayoutPanel tableLayoutPanel2;
        private Label BatteryErrorLabel;
        private Label label51;
        private Label VRegBatLabel;
        private Label label50;
        private Label PowerStatLabel;
        private Label label12;
        private Label BatteryRCompLabel;
        private Label label4;
        private TabPage CacheEventListTab;
        private TabPage DeviceLEDBtnsTabPage;
        private TabPage AccelEventListTab;
        protected internal DataGridView AccelInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn25;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn26;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn27;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn28;
        private Label label5;
        private TabControl MessagesTabControl;
        private TabPage MOMsgsPage;
        private ListView MOMessagesLV;
        private ColumnHeader columnHeader13;
        private ColumnHeader columnHeader14;
        private TabPage MTMsgsPage;
        private Label label26;
        private Label MainInfoGSatMicroVerLabel;
        private Label label64;
        private Label MainInfoErrorLabel;
        private Label label3;
        private Label MainInfoInitLabel;
        private Label label62;
        private Label MainInfoPswdLabel;
        private Label label65;
        private Panel panel3;
        private TableLayoutPanel tableLayoutPanel8;
        private Label AutorunLastMsgLabel;
        private Label label67;
        private TabPage AESEventsTabPage;
        protected internal DataGridView AESInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn5;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn6;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn34;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn35;
        private TabPage GSatTrackEventListTab;
        protected internal DataGridView GSatTrackInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn36;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn37;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn38;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn39;
        private Panel panel9;
        private TableLayoutPanel tableLayoutPanel9;
        private Label AccelSensorsLabel;
        private Label label71;
        private Label AccelErrorLabel;
        private Label label66;
        private Label AccelStatLabel;
        private Label label69;
        private TabPage ConfiguratorPage;
        private SplitContainer splitContainer5;
        private TableLayoutPanel tableLayoutPanel10;
        internal Label Param17Txt;
        private Label Param16Txt;
        private Label Param13Txt;
        private Label Param10Txt;
        private Label Param9Txt;
        private Label Param8Txt;
        private Label Param7Txt;
        private Label Param5Txt;
        internal Label Param2Txt;
        internal Label Param3Txt;
        internal Label Param1Txt;
        private CheckBox Param2CheckBox;
        private Label label72;
        protected internal DataGridView ConfigInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn40;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn41;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn42;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn43;
        internal Label Param11Txt;
        internal Label Param6Txt;
        private Label Param31Txt;
        private Label Param30Txt;
        private Label Param15Txt;
        private Label Param14Txt;
        private Label Param23Txt;
        private Label Param21Txt;
        private Label Param25Txt;
        private Label Param29Txt;
        private Label Param28Txt;
        private Label Param27Txt;
        private Label Param26Txt;
        private Label Param20Txt;
        private Label Param19Txt;
        private Label Param22Txt;
        private Label Param24Txt;
        private Label Param18Txt;
        private CheckBox Param3CheckBox;
        private CheckBox Param1CheckBox;
        private CheckBox Param17CheckBox;
        private CheckBox Param22CheckBox;
        private CheckBox Param6CheckBox;
        private CheckBox Param24CheckBox;
        private CheckBox Param5CheckBox;
        private CheckBox Param4CheckBox;
        private CheckBox Param12CheckBox;
        private CheckBox Param11CheckBox;
        private CheckBox Param7CheckBox;
        private CheckBox Param19CheckBox;
        private CheckBox Param8CheckBox;
        private CheckBox Param9CheckBox;
        private CheckBox Param13CheckBox;
        private CheckBox Param16CheckBox;
        private CheckBox Param28CheckBox;
        private CheckBox Param29CheckBox;
        private CheckBox Param20CheckBox;
        private CheckBox Param26CheckBox;
        private CheckBox Param27CheckBox;
        private CheckBox Param25CheckBox;
        private CheckBox Param18CheckBox;
        private CheckBox Param21CheckBox;
        private CheckBox Param23CheckBox;
        private CheckBox Param14CheckBox;
        private CheckBox Param15CheckBox;
        private CheckBox Param30CheckBox;
        private CheckBox Param31CheckBox;
        private PictureBox Param1Image;
        private PictureBox Param3Image;
        private PictureBox Param2Image;
        private PictureBox Param17Image;
        private PictureBox Param22Image;
        private PictureBox Param6Image;
        private PictureBox Param11Image;
        private PictureBox Param12Image;
        private PictureBox Param4Image;
        private PictureBox Param5Image;
        private PictureBox Param24Image;
        private PictureBox Param7Image;
        private PictureBox Param8Image;
        private PictureBox Param9Image;
        private PictureBox Param10Image;
        private PictureBox Param13Image;
        private PictureBox Param16Image;
        private PictureBox Param28Image;
        private PictureBox Param29Image;
        private PictureBox Param19Image;
        private PictureBox Param20Image;
        private PictureBox Param26Image;
        private PictureBox Param27Image;
        private PictureBox Param25Image;
        private PictureBox Param18Image;
        private PictureBox Param21Image;
        private PictureBox Param23Image;
        private PictureBox Param14Image;
        private PictureBox Param15Image;
        private PictureBox Param30Image;
        private PictureBox Param31Image;
        /// <summary>
        /// Despite the Label suffix, the ParamNLabel fields are editing controls of several types:
        /// ToggleSwitch, TextBox, CheckBoxComboBox, NumericUpDown and ComboBox. Each type exposes
        /// its value differently.
        /// </summary>
        private JCS.ToggleSwitch Param17Label;
        private JCS.ToggleSwitch Param12Label;
        private JCS.ToggleSwitch Param11Label;
        private JCS.ToggleSwitch Param21Label;
        private JCS.ToggleSwitch Param23Label;
        private JCS.ToggleSwitch Param24Label;
        private JCS.ToggleSwitch Param27Label;
        private JCS.ToggleSwitch Param9Label;
        private JCS.ToggleSwitch Param18Label;
        private JCS.ToggleSwitch Param22Label;
        private TextBox Param2Label;
        private TextBox Param3Label;
        private TextBox Param1Label;
        private TextBox Param4Label;
        private TextBox Param5Label;
        private TextBox Param7Label;
        private TextBox Param8Label;
        private TextBox Param19Label;
        private TextBox Param20Label;
        private TextBox Param26Label;
        private TextBox Param15Label;
        private TextBox Param30Label;
        private TextBox Param31Label;
        /// <summary>
        /// Param10Label is a CheckBoxComboBox from PresentationControls, not a standard WinForms
        /// control.
        /// </summary>
        private PresentationControls.CheckBoxComboBox Param10Label;
        private Panel panel10;
        private TableLayoutPanel dialogTableLayoutPanel;
        private Button readParamsButton;
        private Button writeParamsButton;
        private Label ConfigStatusLabel;
        private Button saveParamsButton;
        private Button loadParamsButton;
        /// <summary>
        /// A BackgroundWorker runs DoWork on a thread-pool thread, so DoWork must not touch
        /// controls directly. ProgressChanged and RunWorkerCompleted are raised through the
        /// synchronization context captured when RunWorkerAsync is called, which is the UI thread
        /// when it is started from there.
        /// </summary>
        private BackgroundWorker writeParamsBackgroundWorker;
        private BackgroundWorker saveParamsBackgroundWorker;
        /// <summary>
        /// One file dialog is for saving settings and one for loading them.
        /// </summary>
        private SaveFileDialog saveSettingsToFileDialog;
        private OpenFileDialog loadSettingsFromFileDialog;
        private BackgroundWorker loadParamsBackgroundWorker;
        private JCS.ToggleSwitch Param28Label;
        private JCS.ToggleSwitch Param29Label;
        private JCS.ToggleSwitch Param13Label;
        private NumericUpDown Param6Label;
        private SplitContainer splitContainer6;
        /// <summary>
        /// Its columns are Parameter, OldValue and NewValue, so each row pairs a parameter with its
        /// value before and after a change.
        /// </summary>
        protected internal DataGridView ConfigNewCmdsDGV;
        private DataGridViewTextBoxColumn ParameterColumn;
        private DataGridViewTextBoxColumn OldValueColumn;
        private DataGridViewTextBoxColumn NewValueColumn;
        private TableLayoutPanel tableLayoutPanel11;
        private Label label70;
        private Button ClearNewConfigButton;
        private TableLayoutPanel tableLayoutPanel12;
        private Label label110;
        private Button ClearLogButton;
        protected internal DataGridView LEDInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn17;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn18;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn19;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn20;
        private TableLayoutPanel tableLayoutPanel13;
        private PictureBox powerLEDImage;
        private PictureBox satLEDImage;
        private PictureBox msgLEDImage;
        private PictureBox emerLEDImage;
        private PictureBox gpsLEDImage;
        protected internal DataGridView CacheInfoDGV;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn21;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn22;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn44;
        private DataGridViewTextBoxColumn dataGridViewTextBoxColumn45;
        private CheckBox Param10CheckBox;
        private JCS.ToggleSwitch Param16Label;
        private ToolStripMenuItem commandsToolStripMenuItem;
        private MenuStrip ConnectivityToolbar;
        private ToolStripMenuItem ConnectToolbarBtn;
        private ToolStripMenuItem DisconnectToolbarBtn;
        private ToolStripMenuItem BleConnectToolbarBtn;
        private ToolStripMenuItem LogToolbarBtn;
        private ToolStripMenuItem showConnectToolbarToolStripMenuItem;
        private ColumnHeader columnHeader4;
        /// <summary>
        /// mapUpdateTimer does not run until it is enabled or started.
        /// </summary>
        private Timer mapUpdateTimer;
        private TabControl SatPicturesTabControls;
        private TabPage GSatMicroGNSSTabPage;
        private PictureBox GNSSSatsPictureBox;
        private GroupBox groupBox1;
        private TableLayoutPanel tableLayoutPanel15;
        private CheckBox ShowGPSSatsCB;
        private CheckBox ShowIridiumSatsCB;
        private CheckBox ShowSBASSatsCB;
        private CheckBox ShowGalileoSatsCB;
        private CheckBox ShowGlonassSatsCB;
        private TabPage TLESatsTabPage;
        private Button selectNoneParamsButton;
        private Button selectAllParamsButton;
        private Button setDefaultParamsButton;
        private GroupBox groupBox2;
        private TableLayoutPanel tableLayoutPanel14;
        private CheckBox ShowSimulatedGPSSatsCB;
        private CheckBox ShowSimulatedIridiumSatsCB;
        private CheckBox ShowSimulatedSBASSatsCB;
        private CheckBox ShowSimulatedGalileoSatsCB;
        private CheckBox ShowSimulatedGlonassSatsCB;
        private ComboBox Param25Label;
        private JCS.ToggleSwitch Param14Label;
        private ToolStripMenuItem GNSSToolStripMenuItem;
        private ToolStripMenuItem turnReceiverONToolStripMenuItem;
        private ToolStripMenuItem turnReceiverOFFToolStripMenuItem;
        private ToolStripMenuItem iridiumToolStripMenuItem;
        private ToolStripMenuItem turnTransceiverONToolStripMenuItem;
        private ToolStripMenuItem turnTransceiverOFFToolStripMenuItem;
        private ToolStripMenuItem testToolStripMenuItem;
        private ToolStripMenuItem peripheralsToolStripMenuItem;
        private ToolStripMenuItem accelerometerToolStripMenuItem;
        private ToolStripMenuItem getOutputToolStripMenuItem;
        private ToolStripMenuItem compassToolStripMenuItem;
        private ToolStripMenuItem getOutputToolStripMenuItem1;
        private ToolStripMenuItem turnRadioONToolStripMenuItem;
        private ToolStripMenuItem turnRadioOFFToolStripMenuItem;
        private ToolStripMenuItem getIMEIToolStripMenuItem;
        private ToolStripMenuItem turnAccelONToolStripMenuItem;
        private ToolStripMenuItem turnAccelOFFToolStripMenuItem;
        private ToolStripMenuItem turnCompassONToolStripMenuItem;
        private ToolStripMenuItem turnCompassOFFToolStripMenuItem;
        private Label AccelOrientLabel;
        private Label label109;
        private Button getAccelOrientButton;
        private ToolStripMenuItem toolStripMenuItem7;
        private ToolStripMenuItem toolStripMenuItem8;
        private ToolStripMenuItem toolStripMenuItem9;
        private ToolStripMenuItem toolStripMenuItem10;
        private ToolStripMenuItem toolStripMenuItem11;
        private ToolStripMenuItem toolStripMenuItem12;
        private ToolStripMenuItem toolStripMenuItem13;
        private ToolStripMenuItem toolStripMenuItem21;
        private ToolStripMenuItem toolStripMenuItem22;
        private TabPage OTAMsgsPage;
        private ListView MessagesLogLV;
        private ColumnHeader columnHeader5;
        private ColumnHeader columnHeader6;
        private ColumnHeader columnHeader7;
        private ColumnHeader columnHeader8;
        private ListView MTMessagesLV;
        private ColumnHeader columnHeader1;
        private ColumnHeader columnHeader9;
        private ColumnHeader columnHeader10;
        private Panel panel12;
        private TableLayoutPanel tableLayoutPanel16;
        private Label label68;
        private TextBox MOMsgContentTB;
        private Button SendMOMsgBtn;
        /// <summary>
        /// Separate timers handle Iridium controls, GNSS controls and map repainting. Each fires on
        /// its own interval once enabled.
        /// </summary>
        private Timer iridiumUpdateCtrlTimer;
        private Timer gnssUpdateCtrlTimer;
        private Label lockoutLabel;
        private Timer mapRepaintTimer;
        private ColumnHeader columnHeader2;
        private TabPage FWLoaderPage;
        private TableLayoutPanel tableLayoutPanel17;
        private TableLayoutPanel tableLayoutPanel18;
        private TableLayoutPanel tableLayoutPanel19;
        /// <summary>
        /// A ToolStripProgressBar defaults to a range of 0 to 100 unless Minimum and Maximum are
        /// changed.
        /// </summary>
        private ToolStripProgressBar fwFlashProgressBar;
        private TableLayoutPanel tableLayoutPanel20;
        private PictureBox pictureBox4;
        private Button startMicroFWUpdateButton;
        private GroupBox groupBox3;
        private RichTextBox firmwareFlashOutputRTB;
        private TableLayoutPanel tableLayoutPanel21;
        private Label label7;
        private TableLayoutPanel tableLayoutPanel22;
        private Label label9;
        private Button browseFWButton;
        private OpenFileDialog browseFWFileDialog;
        /// <summary>
        /// A fourth BackgroundWorker, with the same threading rules as the three configuration
        /// workers.
        /// </summary>
        private BackgroundWorker browseFWBackgroundWorker;
        /// <summary>
        /// FWFilepath is a ComboBox rather than a TextBox, so it can also offer a list of choices.
        /// </summary>
        private ComboBox FWFilepath;
        private TableLayoutPanel tableLayoutPanel23;
        private PictureBox pictureBox5;
        private Label label88;
        private TableLayoutPanel tableLayoutPanel24;
        private PictureBox pictureBox6;
        private Label label104;
        /// <summary>
        /// Two more timers, one for connect and disconnect and one for firmware upload, each idle
        /// until enabled.
        /// </summary>
        private Timer connDisconnectTimer;
        private Timer fwUploadDebounceTimer;
        private ToolStripMenuItem hibernateToolStripMenuItem;
        private Label label105;
        private PictureBox SimulatedSatsPictureBox;
        private PictureBox pictureBox7;
        private PictureBox pictureBox8;
        private TableLayoutPanel tableLayoutPanel25;
        private TableLayoutPanel tableLayoutPanel26;
        private Label label106;
        /// <summary>
        /// A context menu whose one declared item is clearToolStripMenuItem.
        /// </summary>
        private ContextMenuStrip DGVClear;
        private ToolStripMenuItem clearToolStripMenuItem;
        /// <summary>
        /// Param12Txt and Param4Txt are declared apart from the other ParamNTxt labels but are the
        /// same Label type.
        /// </summary>
        private Label Param12Txt;
        private Label Param4Txt;
        #endregion
    }
}
