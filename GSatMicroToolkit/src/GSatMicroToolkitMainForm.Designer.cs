using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    public partial class GSatMicroToolkitMainForm
    {
        #region Designer layout
        /// <summary>
        /// Creates and places every control of the "Designer controls" region, names each after its
        /// field (the code finds controls by name) and hooks the handlers.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();

            // Menus, toolbar and status bar
            menuStrip1 = new MenuStrip();
            menuStrip1.Items.AddRange(new ToolStripItem[]
            {
                fileToolStripMenuItem = Item("&File",
                    connectToolStripMenuItem = Item("&Connect", emptyToolStripMenuItem = Item("(empty)")),
                    connectToToolStripMenuItem = Item("Connect &To",
                        serialToolStripMenuItem = Item("&Serial..."),
                        bluetoothToolStripMenuItem = Item("&Bluetooth...")),
                    disconnectToolStripMenuItem = Item("&Disconnect"),
                    serialSettingsToolStripMenuItem = Item("Serial S&ettings",
                        baudToolStripMenuItem = Item("&Baud",
                            toolStripMenuItem7 = Item("1200"), toolStripMenuItem8 = Item("2400"), toolStripMenuItem9 = Item("4800"),
                            toolStripMenuItem10 = Item("9600"), toolStripMenuItem11 = Item("19200"), toolStripMenuItem12 = Item("38400"),
                            toolStripMenuItem13 = Item("57600"), toolStripMenuItem21 = Item("115200"), toolStripMenuItem22 = Item("230400")),
                        loadBaudToolStripMenuItem = Item("&Load Baud",
                            toolStripMenuItem14 = Item("9600"), toolStripMenuItem15 = Item("19200"), toolStripMenuItem16 = Item("38400"),
                            toolStripMenuItem17 = Item("57600"), toolStripMenuItem18 = Item("115200"), toolStripMenuItem19 = Item("230400"),
                            toolStripMenuItem20 = Item("460800"))),
                    toolStripSeparator1 = new ToolStripSeparator(),
                    iDPToolStripMenuItem = Item("&Package",
                        loadPackageToolStripMenuItem = Item("Load &Package..."),
                        loadUpdatedPackageToolStripMenuItem = Item("Load &Updated Package"),
                        loadRecentPackageToolStripMenuItem = Item("Load &Recent Package", recentFileToolStripMenuItem = Item("(none)")),
                        loadFirmwareToolStripMenuItem = Item("Load &Firmware..."),
                        loadDirectoryToolStripMenuItem = Item("Load &Directory..."),
                        repeatLoadDirectoryToolStripMenuItem = Item("Re&peat Load Directory"),
                        retrieveFileToolStripMenuItem = Item("Re&trieve File..."),
                        cancelSendToolStripMenuItem = Item("&Cancel Send")),
                    toolStripSeparator2 = new ToolStripSeparator(),
                    StartStopLogToolStripMenuItem = Item("Start Log..."),
                    toolStripMenuItem3 = new ToolStripSeparator(),
                    printToolStripMenuItem = Item("&Print..."),
                    toolStripMenuItem1 = new ToolStripSeparator(),
                    exitToolStripMenuItem = Item("E&xit")),
                editToolStripMenuItem = Item("&Edit",
                    cutToolStripMenuItem = Item("Cu&t"),
                    copyToolStripMenuItem = Item("&Copy"),
                    deleteToolStripMenuItem = Item("&Delete"),
                    toolStripMenuItem4 = new ToolStripSeparator(),
                    selectAllToolStripMenuItem = Item("Select &All"),
                    deleteAllToolStripMenuItem = Item("Delete A&ll")),
                viewToolStripMenuItem = Item("&View",
                    fontToolStripMenuItem = Item("&Font..."),
                    nonprintableCharactersToolStripMenuItem = Item("&Nonprintable Characters"),
                    toolStripMenuItem2 = new ToolStripSeparator(),
                    scrollLockToolStripMenuItem = Item("&Scroll Lock"),
                    showConnectToolbarToolStripMenuItem = Item("Show Connect &Toolbar")),
                commandsToolStripMenuItem = Item("&Commands",
                    GNSSToolStripMenuItem = Item("&GNSS",
                        turnReceiverONToolStripMenuItem = Item("Turn Receiver ON"),
                        turnReceiverOFFToolStripMenuItem = Item("Turn Receiver OFF"),
                        hibernateToolStripMenuItem = Item("Hibernate")),
                    iridiumToolStripMenuItem = Item("&Iridium",
                        turnTransceiverONToolStripMenuItem = Item("Turn Transceiver ON"),
                        turnTransceiverOFFToolStripMenuItem = Item("Turn Transceiver OFF"),
                        turnRadioONToolStripMenuItem = Item("Turn Radio ON"),
                        turnRadioOFFToolStripMenuItem = Item("Turn Radio OFF"),
                        getIMEIToolStripMenuItem = Item("Get IMEI"),
                        testToolStripMenuItem = Item("Test")),
                    peripheralsToolStripMenuItem = Item("&Peripherals",
                        accelerometerToolStripMenuItem = Item("&Accelerometer",
                            turnAccelONToolStripMenuItem = Item("Turn ON"),
                            turnAccelOFFToolStripMenuItem = Item("Turn OFF"),
                            getOutputToolStripMenuItem = Item("Get Output")),
                        compassToolStripMenuItem = Item("&Compass",
                            turnCompassONToolStripMenuItem = Item("Turn ON"),
                            turnCompassOFFToolStripMenuItem = Item("Turn OFF"),
                            getOutputToolStripMenuItem1 = Item("Get Output")))),
                helpToolStripMenuItem = Item("&Help",
                    contentsToolStripMenuItem = Item("&Contents"),
                    aboutToolStripMenuItem = Item("&About..."))
            });

            ConnectivityToolbar = new MenuStrip();
            ConnectivityToolbar.Items.AddRange(new ToolStripItem[]
            {
                ConnectToolbarBtn = Item("Connect"),
                DisconnectToolbarBtn = Item("Disconnect"),
                BleConnectToolbarBtn = Item("Bluetooth"),
                LogToolbarBtn = Item("Log")
            });
            LogToolbarBtn.Image = Properties.Resources.log_on;

            statusStrip = new StatusStrip();
            statusStrip.Items.AddRange(new ToolStripItem[]
            {
                connectToolStripStatusLabel = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleLeft },
                scrollLockStripStatusLabel = new ToolStripStatusLabel("Scroll Lock") { Visible = false },
                logToolStripStatusLabel = new ToolStripStatusLabel { Visible = false },
                fwFlashProgressBar = new ToolStripProgressBar { Visible = false }
            });

            DGVClear = new ContextMenuStrip(components);
            DGVClear.Items.Add(clearToolStripMenuItem = Item("Clear"));

            helpProvider = new HelpProvider();
            helpProvider.HelpNamespace = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "GSatMicroToolkitHelp.html");

            // Main tabs: the code switches on these names and on index 3 (firmware loader)
            MainTabControl = new TabControl { Dock = DockStyle.Fill };
            MainTabControl.TabPages.AddRange(new[]
            {
                ShellPage = new TabPage("Shell"),
                DashboardPage = new TabPage("Dashboard"),
                ConfiguratorPage = new TabPage("Configurator"),
                FWLoaderPage = new TabPage("Firmware Loader")
            });

            // Shell page
            logRichTextBox = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.Black, ForeColor = Color.FromArgb(224, 224, 224) };
            commandComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDown, BackColor = Color.Black, ForeColor = Color.FromArgb(224, 224, 224) };
            var commandPanel = new Panel { Dock = DockStyle.Bottom, Height = commandComboBox.PreferredHeight };
            commandPanel.Controls.Add(commandComboBox);
            ShellPage.Controls.AddRange(new Control[] { logRichTextBox, commandPanel });

            // Dashboard page: device data and messages on the left, satellites on the right
            splitContainer1 = Split(DashboardPage, Orientation.Vertical, 660);
            splitContainer2 = Split(splitContainer1.Panel1, Orientation.Horizontal, 420);
            splitContainer4 = Split(splitContainer1.Panel2, Orientation.Horizontal, 330);
            splitContainer3 = Split(splitContainer4.Panel2, Orientation.Horizontal, 330);
            splitContainer3.FixedPanel = FixedPanel.Panel2;

            DeviceDataTabControl = new TabControl { Dock = DockStyle.Fill };
            DeviceDataTabControl.TabPages.AddRange(new[]
            {
                DeviceGeneralTabPage = new TabPage("General"),
                IOEventListTab = new TabPage("IO"),
                BLEEventListTab = new TabPage("Bluetooth"),
                BatteryEventListTab = new TabPage("Battery"),
                CacheEventListTab = new TabPage("Cache"),
                DeviceLEDBtnsTabPage = new TabPage("LEDs"),
                AccelEventListTab = new TabPage("Accelerometer"),
                AESEventsTabPage = new TabPage("AES"),
                GSatTrackEventListTab = new TabPage("Track")
            });
            splitContainer2.Panel1.Controls.AddRange(new Control[] { DeviceDataTabControl, label25 = Heading("Device") });

            MessagesTabControl = new TabControl { Dock = DockStyle.Fill };
            MessagesTabControl.TabPages.AddRange(new[]
            {
                OTAMsgsPage = new TabPage("Messages Log"),
                MOMsgsPage = new TabPage("MO Messages"),
                MTMsgsPage = new TabPage("MT Messages")
            });
            splitContainer2.Panel2.Controls.AddRange(new Control[] { MessagesTabControl, label5 = Heading("Messages") });

            SatInfoTabControl = new TabControl { Dock = DockStyle.Fill };
            SatInfoTabControl.TabPages.AddRange(new[]
            {
                GNSSTabPage = new TabPage("Position"),
                GNSSEventsTabPage = new TabPage("GNSS"),
                IridiumTabPage = new TabPage("Iridium"),
                IridiumEventsTabPage = new TabPage("Iridium Events")
            });
            splitContainer4.Panel1.Controls.AddRange(new Control[] { SatInfoTabControl, label6 = Heading("Satellites") });

            SatPicturesTabControls = new TabControl { Dock = DockStyle.Fill };
            SatPicturesTabControls.TabPages.AddRange(new[]
            {
                GSatMicroGNSSTabPage = new TabPage("Device Sky"),
                TLESatsTabPage = new TabPage("Simulated Sky")
            });
            splitContainer3.Panel1.Controls.Add(SatPicturesTabControls);
            tableLayoutPanel25 = Table(DockStyle.Left, 2);
            tableLayoutPanel25.Controls.Add(pictureBox7 = Picture(Properties.Resources.Sun_ico), 0, 0);
            tableLayoutPanel25.Controls.Add(label105 = Caption("Sun"), 1, 0);
            tableLayoutPanel26 = Table(DockStyle.Left, 2);
            tableLayoutPanel26.Controls.Add(pictureBox8 = Picture(Properties.Resources.Moon_ico), 0, 0);
            tableLayoutPanel26.Controls.Add(label106 = Caption("Moon"), 1, 0);
            splitContainer3.Panel2.Controls.AddRange(new Control[] { tableLayoutPanel26, tableLayoutPanel25 });

            // Sky pictures and their constellation check boxes
            GNSSSatsPictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Normal, MaximumSize = new Size(2000, 2000) };
            groupBox1 = new GroupBox { Text = "Show", Dock = DockStyle.Right, Width = 100 };
            groupBox1.Controls.Add(tableLayoutPanel15 = Table(DockStyle.Fill));
            SatChecks(tableLayoutPanel15, ShowGPSSatsCB = new CheckBox(), ShowGlonassSatsCB = new CheckBox(), ShowGalileoSatsCB = new CheckBox(), ShowSBASSatsCB = new CheckBox(), ShowIridiumSatsCB = new CheckBox());
            GSatMicroGNSSTabPage.Controls.AddRange(new Control[] { GNSSSatsPictureBox, groupBox1 });

            SimulatedSatsPictureBox = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Normal, MaximumSize = new Size(2000, 2000) };
            groupBox2 = new GroupBox { Text = "Show", Dock = DockStyle.Right, Width = 100 };
            groupBox2.Controls.Add(tableLayoutPanel14 = Table(DockStyle.Fill));
            SatChecks(tableLayoutPanel14, ShowSimulatedGPSSatsCB = new CheckBox(), ShowSimulatedGlonassSatsCB = new CheckBox(), ShowSimulatedGalileoSatsCB = new CheckBox(), ShowSimulatedSBASSatsCB = new CheckBox(), ShowSimulatedIridiumSatsCB = new CheckBox());
            TLESatsTabPage.Controls.AddRange(new Control[] { SimulatedSatsPictureBox, groupBox2 });

            // Satellite information tabs
            GNSSTabPage.Controls.Add(tableLayoutPanel4 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel4, 1, "Latitude:|Longitude:|Altitude (m):|Heading:|Speed (km/h):|Date:|Time:|Fix valid:|HDOP:|Settle time:|P-timer:",
                label13 = new Label(), latLabel = new Label(), label14 = new Label(), lonLabel = new Label(),
                label15 = new Label(), altLabel = new Label(), label16 = new Label(), headLabel = new Label(),
                label17 = new Label(), spdLabel = new Label(), label1 = new Label(), dateLabel = new Label(),
                label10 = new Label(), timeLabel = new Label(), label19 = new Label(), fixValidLabel = new Label(),
                label20 = new Label(), phdopLabel = new Label(), label21 = new Label(), psettleLabel = new Label(),
                label22 = new Label(), GNSSPtimerLabel = new Label());
            GNSSTabPage.Controls.Add(tableLayoutPanel5 = Table(DockStyle.Bottom, 5));
            tableLayoutPanel5.Controls.Add(label11 = Caption("Show on map:"), 0, 0);
            tableLayoutPanel5.Controls.Add(GoogleMapLinklabel = new LinkLabel { Text = "Google Maps", AutoSize = true, Visible = false }, 1, 0);
            tableLayoutPanel5.Controls.Add(BingMapLinklabel = new LinkLabel { Text = "Bing Maps", AutoSize = true, Visible = false }, 2, 0);
            tableLayoutPanel5.Controls.Add(OpenStreetMapLinklabel = new LinkLabel { Text = "OpenStreetMap", AutoSize = true, Visible = false }, 3, 0);
            tableLayoutPanel5.Controls.Add(label18 = Caption("(after a valid fix)"), 4, 0);

            GNSSEventsTabPage.Controls.Add(GNSSInfoDGV = new DataGridView());
            GNSSEventsTabPage.Controls.Add(panel5 = new Panel { Dock = DockStyle.Top, Height = 110 });
            Pairs(panel5, 2, "GNSS receiver|Power:|Status:|State:|Output mode:|Hot start:|EHPE:|Time awake:|Notification:",
                label2 = new Label(), null, label32 = new Label(), GNSSPowerStateLabel = new Label(),
                label34 = new Label(), GNSSStatusLabel = new Label(), label8 = new Label(), GNSSStateLabel = new Label(),
                label42 = new Label(), GNSSOutputModeLabel = new Label(), label31 = new Label(), GNSSHotStartLabel = new Label(),
                label33 = new Label(), GNSSEhpeLabel = new Label(), label44 = new Label(), GNSSTimeAwakeLabel = new Label(),
                label43 = new Label(), GNSSNotificationLabel = new Label());

            IridiumTabPage.Controls.Add(tableLayoutPanel1 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel1, 2, "Transceiver||Power:|Radio:|Signal:|Signal level:|Time available:|Time awake:|Query status:|Lockout:|Transmission:|Retries:|Mobile originated|Mobile terminated|MO status:|MT status:|MO MSN:|MT MSN:||MT length:||MT queued:",
                label40 = new Label(), null, null, null,
                label57 = new Label(), IridiumPowerStateLabel = new Label(), label58 = new Label(), IridiumRadioStateLabel = new Label(),
                label46 = new Label(), IridiumSignalStateLabel = new Label(), label27 = new Label(), signalLevelLabel = new Label(),
                label41 = new Label(), isTimeAvalLabel = new Label(), label24 = new Label(), IridiumTimeAwakeLabel = new Label(),
                label23 = new Label(), queryStatusLabel = new Label(), label49 = new Label(), lockoutLabel = new Label(),
                label28 = new Label(), transmissionTypeLabel = new Label(), label29 = new Label(), retriesLabel = new Label(),
                label47 = new Label(), null, label48 = new Label(), null,
                label30 = new Label(), moStatusLabel = new Label(), label36 = new Label(), mtStatusLabel = new Label(),
                label35 = new Label(), moMSNLabel = new Label(), label37 = new Label(), mtMSNLabel = new Label(),
                null, null, label38 = new Label(), mtLengthLabel = new Label(),
                null, null, label39 = new Label(), mtQueuedLabel = new Label());
            // Value columns share the tab's width, so a long status wraps instead of pushing the right column out
            foreach (SizeType sizeType in new[] { SizeType.AutoSize, SizeType.Percent, SizeType.AutoSize, SizeType.Percent })
                tableLayoutPanel1.ColumnStyles.Add(new ColumnStyle(sizeType, 50));
            IridiumEventsTabPage.Controls.Add(IridiumInfoDGV = new DataGridView());

            // Device data tabs
            DeviceGeneralTabPage.Controls.Add(MainInfoDGV = new DataGridView());
            DeviceGeneralTabPage.Controls.Add(panel3 = new Panel { Dock = DockStyle.Top, Height = 26 });
            panel3.Controls.Add(tableLayoutPanel8 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel8, 1, "Last autorun message:", label67 = new Label(), AutorunLastMsgLabel = new Label());
            DeviceGeneralTabPage.Controls.Add(panel8 = new Panel { Dock = DockStyle.Top, Height = 80 });
            panel8.Controls.Add(tableLayoutPanel7 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel7, 2, "Main information||Firmware version:|eLua version:|Init:|Error:|Alert:|Password:",
                label26 = new Label(), null, null, null, label64 = new Label(), MainInfoGSatMicroVerLabel = new Label(),
                label61 = new Label(), MainInfoeLuaVerLabel = new Label(), label62 = new Label(), MainInfoInitLabel = new Label(),
                label3 = new Label(), MainInfoErrorLabel = new Label(), label63 = new Label(), MainInfoAlertLabel = new Label(),
                label65 = new Label(), MainInfoPswdLabel = new Label());

            IOEventListTab.Controls.Add(IOInfoDGV = new DataGridView());
            IOEventListTab.Controls.Add(panel7 = new Panel { Dock = DockStyle.Top, Height = 124 });
            panel7.Controls.Add(tableLayoutPanel6 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel6, 2, "Wake-up reason:|Alert:|Power:|Check-in:",
                label59 = new Label(), GPIOWakeupResLabel = new Label(), label53 = new Label(), GPIOAlertStatusLabel = new Label(),
                label56 = new Label(), GPIOPowerStatLabel = new Label(), label45 = new Label(), GPIOCheckInLabel = new Label());
            tableLayoutPanel6.Controls.Add(label55 = Caption("Buttons held"), 0, 2);
            tableLayoutPanel6.Controls.Add(pictureBox1 = Picture(Properties.Resources.PowerBtn), 0, 3);
            tableLayoutPanel6.Controls.Add(GPIOPowerLabel = Caption("Power"), 1, 3);
            tableLayoutPanel6.Controls.Add(GPIOPowerTimeLabel = Caption("-"), 2, 3);
            tableLayoutPanel6.Controls.Add(pictureBox2 = Picture(Properties.Resources.CheckBtn), 0, 4);
            tableLayoutPanel6.Controls.Add(label52 = Caption("Check-in"), 1, 4);
            tableLayoutPanel6.Controls.Add(GPIOCheckInTimeLabel = Caption("-"), 2, 4);
            tableLayoutPanel6.Controls.Add(pictureBox3 = Picture(Properties.Resources.ConfigFtn), 0, 5);
            tableLayoutPanel6.Controls.Add(GPIOConfigLabel = Caption("Config"), 1, 5);
            tableLayoutPanel6.Controls.Add(GPIOConfigTimeLabel = Caption("-"), 2, 5);

            BLEEventListTab.Controls.Add(BLEInfoDGV = new DataGridView());
            BLEEventListTab.Controls.Add(panel6 = new Panel { Dock = DockStyle.Top, Height = 26 });
            panel6.Controls.Add(tableLayoutPanel3 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel3, 2, "Status:|Error:", label60 = new Label(), BLEStatusLabel = new Label(), label54 = new Label(), BLEErrorLabel = new Label());

            BatteryEventListTab.Controls.Add(BatteryInfoDGV = new DataGridView());
            BatteryEventListTab.Controls.Add(panel1 = new Panel { Dock = DockStyle.Top, Height = 48 });
            panel1.Controls.Add(tableLayoutPanel2 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel2, 2, "Power:|Voltage:|RComp:|Error:",
                label12 = new Label(), PowerStatLabel = new Label(), label50 = new Label(), VRegBatLabel = new Label(),
                label4 = new Label(), BatteryRCompLabel = new Label(), label51 = new Label(), BatteryErrorLabel = new Label());

            CacheEventListTab.Controls.Add(CacheInfoDGV = new DataGridView());

            DeviceLEDBtnsTabPage.Controls.Add(LEDInfoDGV = new DataGridView());
            DeviceLEDBtnsTabPage.Controls.Add(tableLayoutPanel13 = Table(DockStyle.Top, 5));
            tableLayoutPanel13.Controls.AddRange(new Control[]
            {
                powerLEDImage = Picture(Properties.Resources.powerOffLED),
                satLEDImage = Picture(Properties.Resources.satOffLED),
                msgLEDImage = Picture(Properties.Resources.msgOffLED),
                emerLEDImage = Picture(Properties.Resources.emergOffLED),
                gpsLEDImage = Picture(Properties.Resources.gpsOffLED)
            });

            AccelEventListTab.Controls.Add(AccelInfoDGV = new DataGridView());
            AccelEventListTab.Controls.Add(panel9 = new Panel { Dock = DockStyle.Top, Height = 60 });
            panel9.Controls.Add(tableLayoutPanel9 = Table(DockStyle.Fill));
            Pairs(tableLayoutPanel9, 2, "Status:|Sensors:|Error:|Orientation:",
                label69 = new Label(), AccelStatLabel = new Label(), label71 = new Label(), AccelSensorsLabel = new Label(),
                label66 = new Label(), AccelErrorLabel = new Label(), label109 = new Label(), AccelOrientLabel = new Label());
            tableLayoutPanel9.Controls.Add(getAccelOrientButton = new Button { Text = "Get orientation", AutoSize = true }, 0, 2);

            AESEventsTabPage.Controls.Add(AESInfoDGV = new DataGridView());
            GSatTrackEventListTab.Controls.Add(GSatTrackInfoDGV = new DataGridView());

            // Event grids: Time, Type, Field, Value
            const string eventColumns = "Time|Type|Field|Value";
            Grid(IridiumInfoDGV, eventColumns, dataGridViewTextBoxColumn7 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn8 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn9 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn10 = new DataGridViewTextBoxColumn());
            Grid(GNSSInfoDGV, eventColumns, dataGridViewTextBoxColumn11 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn12 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn32 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn33 = new DataGridViewTextBoxColumn());
            // The battery branch of ProcessB reuses its row array, so rows of up to six values reach this grid.
            Grid(MainInfoDGV, eventColumns + "|Value 2|Value 3", dataGridViewTextBoxColumn15 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn29 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn30 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn31 = new DataGridViewTextBoxColumn(), new DataGridViewTextBoxColumn(), new DataGridViewTextBoxColumn());
            Grid(IOInfoDGV, eventColumns, dataGridViewTextBoxColumn13 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn14 = new DataGridViewTextBoxColumn(), Column9 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn16 = new DataGridViewTextBoxColumn());
            Grid(BLEInfoDGV, eventColumns, dataGridViewTextBoxColumn23 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn24 = new DataGridViewTextBoxColumn(), Column7 = new DataGridViewTextBoxColumn(), Column8 = new DataGridViewTextBoxColumn());
            Grid(BatteryInfoDGV, "Time|Value 1|Value 2|Value 3|Value 4|Value 5", Column1 = new DataGridViewTextBoxColumn(), Column2 = new DataGridViewTextBoxColumn(), Column3 = new DataGridViewTextBoxColumn(), Column4 = new DataGridViewTextBoxColumn(), Column5 = new DataGridViewTextBoxColumn(), Column6 = new DataGridViewTextBoxColumn());
            Grid(CacheInfoDGV, eventColumns, dataGridViewTextBoxColumn21 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn22 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn44 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn45 = new DataGridViewTextBoxColumn());
            Grid(LEDInfoDGV, eventColumns, dataGridViewTextBoxColumn17 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn18 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn19 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn20 = new DataGridViewTextBoxColumn());
            Grid(AccelInfoDGV, eventColumns, dataGridViewTextBoxColumn25 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn26 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn27 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn28 = new DataGridViewTextBoxColumn());
            Grid(AESInfoDGV, eventColumns, dataGridViewTextBoxColumn5 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn6 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn34 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn35 = new DataGridViewTextBoxColumn());
            Grid(GSatTrackInfoDGV, eventColumns, dataGridViewTextBoxColumn36 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn37 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn38 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn39 = new DataGridViewTextBoxColumn());

            // Message lists
            OTAMsgsPage.Controls.Add(MessagesLogLV = List(columnHeader5 = new ColumnHeader(), "Time", columnHeader6 = new ColumnHeader(), "Type", columnHeader7 = new ColumnHeader(), "Hex", columnHeader8 = new ColumnHeader(), "Text"));
            MTMsgsPage.Controls.Add(MTMessagesLV = List(columnHeader1 = new ColumnHeader(), "Time", columnHeader9 = new ColumnHeader(), "Id", columnHeader10 = new ColumnHeader(), "Binary", columnHeader2 = new ColumnHeader(), "Message"));
            MOMsgsPage.Controls.Add(MOMessagesLV = List(columnHeader13 = new ColumnHeader(), "Time", columnHeader14 = new ColumnHeader(), "Value", columnHeader4 = new ColumnHeader(), "Text"));
            MOMsgsPage.Controls.Add(panel12 = new Panel { Dock = DockStyle.Bottom, Height = 32 });
            panel12.Controls.Add(tableLayoutPanel16 = Table(DockStyle.Fill, 3));
            tableLayoutPanel16.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            tableLayoutPanel16.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            tableLayoutPanel16.Controls.Add(label68 = Caption("Message:"), 0, 0);
            tableLayoutPanel16.Controls.Add(MOMsgContentTB = new TextBox { Dock = DockStyle.Fill }, 1, 0);
            tableLayoutPanel16.Controls.Add(SendMOMsgBtn = new Button { Text = "Send", AutoSize = true }, 2, 0);

            // Configurator page: the 31 parameters on the left, new values and device log on the right
            splitContainer5 = Split(ConfiguratorPage, Orientation.Vertical, 760);
            splitContainer6 = Split(splitContainer5.Panel2, Orientation.Horizontal, 330);

            tableLayoutPanel10 = Table(DockStyle.Fill, 8);
            tableLayoutPanel10.AutoScroll = true;
            // A 17th, empty row takes the spare height, so the 16 parameter rows keep their size.
            tableLayoutPanel10.RowCount = 17;
            var paramTexts = new Label[]
            {
                Param1Txt = new Label(), Param2Txt = new Label(), Param3Txt = new Label(), Param4Txt = new Label(), Param5Txt = new Label(),
                Param6Txt = new Label(), Param7Txt = new Label(), Param8Txt = new Label(), Param9Txt = new Label(), Param10Txt = new Label(),
                Param11Txt = new Label(), Param12Txt = new Label(), Param13Txt = new Label(), Param14Txt = new Label(), Param15Txt = new Label(),
                Param16Txt = new Label(), Param17Txt = new Label(), Param18Txt = new Label(), Param19Txt = new Label(), Param20Txt = new Label(),
                Param21Txt = new Label(), Param22Txt = new Label(), Param23Txt = new Label(), Param24Txt = new Label(), Param25Txt = new Label(),
                Param26Txt = new Label(), Param27Txt = new Label(), Param28Txt = new Label(), Param29Txt = new Label(), Param30Txt = new Label(),
                Param31Txt = new Label()
            };
            var paramCheckBoxes = new CheckBox[]
            {
                Param1CheckBox = new CheckBox(), Param2CheckBox = new CheckBox(), Param3CheckBox = new CheckBox(), Param4CheckBox = new CheckBox(), Param5CheckBox = new CheckBox(),
                Param6CheckBox = new CheckBox(), Param7CheckBox = new CheckBox(), Param8CheckBox = new CheckBox(), Param9CheckBox = new CheckBox(), Param10CheckBox = new CheckBox(),
                Param11CheckBox = new CheckBox(), Param12CheckBox = new CheckBox(), Param13CheckBox = new CheckBox(), Param14CheckBox = new CheckBox(), Param15CheckBox = new CheckBox(),
                Param16CheckBox = new CheckBox(), Param17CheckBox = new CheckBox(), Param18CheckBox = new CheckBox(), Param19CheckBox = new CheckBox(), Param20CheckBox = new CheckBox(),
                Param21CheckBox = new CheckBox(), Param22CheckBox = new CheckBox(), Param23CheckBox = new CheckBox(), Param24CheckBox = new CheckBox(), Param25CheckBox = new CheckBox(),
                Param26CheckBox = new CheckBox(), Param27CheckBox = new CheckBox(), Param28CheckBox = new CheckBox(), Param29CheckBox = new CheckBox(), Param30CheckBox = new CheckBox(),
                Param31CheckBox = new CheckBox()
            };
            var paramImages = new PictureBox[]
            {
                Param1Image = new PictureBox(), Param2Image = new PictureBox(), Param3Image = new PictureBox(), Param4Image = new PictureBox(), Param5Image = new PictureBox(),
                Param6Image = new PictureBox(), Param7Image = new PictureBox(), Param8Image = new PictureBox(), Param9Image = new PictureBox(), Param10Image = new PictureBox(),
                Param11Image = new PictureBox(), Param12Image = new PictureBox(), Param13Image = new PictureBox(), Param14Image = new PictureBox(), Param15Image = new PictureBox(),
                Param16Image = new PictureBox(), Param17Image = new PictureBox(), Param18Image = new PictureBox(), Param19Image = new PictureBox(), Param20Image = new PictureBox(),
                Param21Image = new PictureBox(), Param22Image = new PictureBox(), Param23Image = new PictureBox(), Param24Image = new PictureBox(), Param25Image = new PictureBox(),
                Param26Image = new PictureBox(), Param27Image = new PictureBox(), Param28Image = new PictureBox(), Param29Image = new PictureBox(), Param30Image = new PictureBox(),
                Param31Image = new PictureBox()
            };
            Param10Label = new PresentationControls.CheckBoxComboBox();
            Param10Label.Items.AddRange(new object[] { "GPS", "Message", "Power", "Satellite", "Alarm" });
            var paramEditors = new Control[]
            {
                Param1Label = new TextBox(), Param2Label = new TextBox(), Param3Label = new TextBox(), Param4Label = new TextBox(), Param5Label = new TextBox(),
                Param6Label = new NumericUpDown { Minimum = 0, Maximum = 10 }, Param7Label = new TextBox(), Param8Label = new TextBox(), Param9Label = new JCS.ToggleSwitch(), Param10Label,
                Param11Label = new JCS.ToggleSwitch(), Param12Label = new JCS.ToggleSwitch(), Param13Label = new JCS.ToggleSwitch(), Param14Label = new JCS.ToggleSwitch(), Param15Label = new TextBox(),
                Param16Label = new JCS.ToggleSwitch(), Param17Label = new JCS.ToggleSwitch(), Param18Label = new JCS.ToggleSwitch(), Param19Label = new TextBox(), Param20Label = new TextBox(),
                Param21Label = new JCS.ToggleSwitch(), Param22Label = new JCS.ToggleSwitch(), Param23Label = new JCS.ToggleSwitch(), Param24Label = new JCS.ToggleSwitch(), Param25Label = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList },
                Param26Label = new TextBox(), Param27Label = new JCS.ToggleSwitch(), Param28Label = new JCS.ToggleSwitch(), Param29Label = new JCS.ToggleSwitch(), Param30Label = new TextBox(),
                Param31Label = new TextBox()
            };
            // Two blocks of four columns (check box, LED, caption, editor): parameters 1-16 left, 17-31 right.
            for (int i = 0; i < paramEditors.Length; i++)
            {
                int column = i / 16 * 4, row = i % 16;
                var editor = paramEditors[i];
                paramTexts[i].Text = GSatMicroCmds.First(x => x.Value == i + 1).Key;
                paramTexts[i].AutoSize = true;
                paramTexts[i].Anchor = AnchorStyles.Left;
                paramCheckBoxes[i].AutoSize = true;
                paramCheckBoxes[i].Anchor = AnchorStyles.Left;
                paramImages[i].Size = new Size(16, 16);
                paramImages[i].SizeMode = PictureBoxSizeMode.Zoom;
                paramImages[i].Anchor = AnchorStyles.Left;
                editor.Width = editor is JCS.ToggleSwitch ? 50 : 130;
                editor.Anchor = AnchorStyles.Left;
                editor.BackColor = SystemColors.Control;
                if (editor is TextBox)
                {
                    ((TextBox)editor).ReadOnly = true;
                    editor.KeyPress += ParamLabel_KeyPress;
                }
                if (editor is NumericUpDown)
                    ((NumericUpDown)editor).ReadOnly = true;
                if (editor is JCS.ToggleSwitch)
                {
                    editor.Height = 22;
                    ((JCS.ToggleSwitch)editor).AllowUserChange = false;
                }
                editor.MouseEnter += ParamLabel_MouseEnter;
                paramCheckBoxes[i].CheckedChanged += ParamCheckBoxCheckedChanged;
                tableLayoutPanel10.Controls.Add(paramCheckBoxes[i], column, row);
                tableLayoutPanel10.Controls.Add(paramImages[i], column + 1, row);
                tableLayoutPanel10.Controls.Add(paramTexts[i], column + 2, row);
                tableLayoutPanel10.Controls.Add(editor, column + 3, row);
            }

            panel10 = new Panel { Dock = DockStyle.Bottom, Height = 64 };
            panel10.Controls.Add(dialogTableLayoutPanel = Table(DockStyle.Fill, 7));
            dialogTableLayoutPanel.Controls.AddRange(new Control[]
            {
                readParamsButton = new Button { Text = "Read" },
                writeParamsButton = new Button { Text = "Write", Enabled = false },
                saveParamsButton = new Button { Text = "Save..." },
                loadParamsButton = new Button { Text = "Load..." },
                selectAllParamsButton = new Button { Text = "Select All" },
                selectNoneParamsButton = new Button { Text = "Select None", Enabled = false },
                setDefaultParamsButton = new Button { Text = "Set Defaults", Enabled = false }
            });
            dialogTableLayoutPanel.Controls.Add(ConfigStatusLabel = Caption(string.Empty), 0, 1);
            dialogTableLayoutPanel.SetColumnSpan(ConfigStatusLabel, 7);
            splitContainer5.Panel1.Controls.AddRange(new Control[] { tableLayoutPanel10, panel10, label72 = Heading("Parameters") });

            splitContainer6.Panel1.Controls.Add(ConfigNewCmdsDGV = new DataGridView());
            Grid(ConfigNewCmdsDGV, "Parameter|Old value|New value", ParameterColumn = new DataGridViewTextBoxColumn(), OldValueColumn = new DataGridViewTextBoxColumn(), NewValueColumn = new DataGridViewTextBoxColumn());
            splitContainer6.Panel1.Controls.Add(tableLayoutPanel11 = Table(DockStyle.Top, 2));
            tableLayoutPanel11.Controls.Add(label70 = Caption("New values"), 0, 0);
            tableLayoutPanel11.Controls.Add(ClearNewConfigButton = new Button { Text = "Clear" }, 1, 0);
            splitContainer6.Panel2.Controls.Add(ConfigInfoDGV = new DataGridView());
            Grid(ConfigInfoDGV, eventColumns, dataGridViewTextBoxColumn40 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn41 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn42 = new DataGridViewTextBoxColumn(), dataGridViewTextBoxColumn43 = new DataGridViewTextBoxColumn());
            splitContainer6.Panel2.Controls.Add(tableLayoutPanel12 = Table(DockStyle.Top, 2));
            tableLayoutPanel12.Controls.Add(label110 = Caption("Device log"), 0, 0);
            tableLayoutPanel12.Controls.Add(ClearLogButton = new Button { Text = "Clear" }, 1, 0);

            writeParamsBackgroundWorker = new BackgroundWorker();
            saveParamsBackgroundWorker = new BackgroundWorker();
            loadParamsBackgroundWorker = new BackgroundWorker();
            saveSettingsToFileDialog = new SaveFileDialog();
            loadSettingsFromFileDialog = new OpenFileDialog();

            // Firmware loader page: file choice and warnings above, flash output below
            tableLayoutPanel17 = Table(DockStyle.Fill);
            tableLayoutPanel17.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            tableLayoutPanel17.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            tableLayoutPanel17.Controls.Add(tableLayoutPanel18 = Table(DockStyle.Fill, 2), 0, 0);
            tableLayoutPanel17.Controls.Add(groupBox3 = new GroupBox { Text = "Output", Dock = DockStyle.Fill }, 0, 1);
            groupBox3.Controls.Add(firmwareFlashOutputRTB = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, BackColor = Color.Black, ForeColor = Color.FromArgb(224, 224, 224) });
            FWLoaderPage.Controls.Add(tableLayoutPanel17);

            tableLayoutPanel18.Controls.Add(tableLayoutPanel19 = Table(DockStyle.Fill), 0, 0);
            tableLayoutPanel18.Controls.Add(tableLayoutPanel20 = Table(DockStyle.Fill), 1, 0);
            tableLayoutPanel19.Controls.Add(tableLayoutPanel21 = Table(DockStyle.Fill), 0, 0);
            tableLayoutPanel21.Controls.Add(label7 = Caption("Select the firmware file, then start the update."), 0, 0);
            tableLayoutPanel19.Controls.Add(tableLayoutPanel22 = Table(DockStyle.Fill, 3), 0, 1);
            tableLayoutPanel22.Controls.Add(label9 = Caption("Firmware file:"), 0, 0);
            tableLayoutPanel22.Controls.Add(FWFilepath = new ComboBox { Width = 600 }, 1, 0);
            tableLayoutPanel22.Controls.Add(browseFWButton = new Button { Text = "Browse..." }, 2, 0);
            tableLayoutPanel19.Controls.Add(tableLayoutPanel23 = Table(DockStyle.Fill, 2), 0, 2);
            tableLayoutPanel23.Controls.Add(pictureBox5 = Picture(Properties.Resources.attention_icon), 0, 0);
            tableLayoutPanel23.Controls.Add(label88 = Caption("Connect the device over USB before starting the update."), 1, 0);
            tableLayoutPanel19.Controls.Add(tableLayoutPanel24 = Table(DockStyle.Fill, 2), 0, 3);
            tableLayoutPanel24.Controls.Add(pictureBox6 = Picture(Properties.Resources.do_not_disconnect), 0, 0);
            tableLayoutPanel24.Controls.Add(label104 = Caption("Do not disconnect the device while the firmware is being flashed."), 1, 0);
            tableLayoutPanel20.Controls.Add(pictureBox4 = Picture(Properties.Resources.usb_icons_52214), 0, 0);
            tableLayoutPanel20.Controls.Add(startMicroFWUpdateButton = new Button { Text = "Start Update", AutoSize = true }, 0, 1);
            browseFWFileDialog = new OpenFileDialog();
            browseFWBackgroundWorker = new BackgroundWorker();

            // Timers
            mapUpdateTimer = new Timer(components) { Interval = 60000 };
            iridiumUpdateCtrlTimer = new Timer(components);
            gnssUpdateCtrlTimer = new Timer(components);
            mapRepaintTimer = new Timer(components);
            connDisconnectTimer = new Timer(components);
            fwUploadDebounceTimer = new Timer(components);

            // Form
            ClientSize = new Size(1184, 761);
            Text = APP_TITLE;
            MainMenuStrip = menuStrip1;
            Controls.AddRange(new Control[] { MainTabControl, statusStrip, ConnectivityToolbar, menuStrip1 });

            // Event handlers
            Load += GSatMicroToolkitMainForm_Load;
            Activated += GSatMicroToolkitMainForm_Activated;
            FormClosing += GSatMicroToolkitMainForm_FormClosing;
            connectToolStripMenuItem.DropDownOpening += connectToolStripMenuItem_DropDownOpening;
            serialToolStripMenuItem.Click += serialToolStripMenuItem_Click;
            ConnectToolbarBtn.Click += serialToolStripMenuItem_Click;
            bluetoothToolStripMenuItem.Click += bluetoothToolStripMenuItem_Click;
            BleConnectToolbarBtn.Click += bluetoothToolStripMenuItem_Click;
            disconnectToolStripMenuItem.Click += disconnectToolStripMenuItem_Click;
            DisconnectToolbarBtn.Click += disconnectToolStripMenuItem_Click;
            StartStopLogToolStripMenuItem.Click += LogToolbarBtn_Click;
            LogToolbarBtn.Click += LogToolbarBtn_Click;
            loadPackageToolStripMenuItem.Click += loadPackageToolStripMenuItem_Click;
            printToolStripMenuItem.Click += printToolStripMenuItem_Click;
            exitToolStripMenuItem.Click += (sender, e) => Close();
            cutToolStripMenuItem.Click += cutToolStripMenuItem_Click;
            copyToolStripMenuItem.Click += copyToolStripMenuItem_Click;
            deleteToolStripMenuItem.Click += deleteToolStripMenuItem_Click;
            selectAllToolStripMenuItem.Click += selectAllToolStripMenuItem_Click;
            deleteAllToolStripMenuItem.Click += deleteAllToolStripMenuItem_Click;
            fontToolStripMenuItem.Click += fontToolStripMenuItem_Click;
            nonprintableCharactersToolStripMenuItem.Click += nonprintableCharactersToolStripMenuItem_Click;
            scrollLockToolStripMenuItem.Click += scrollLockToolStripMenuItem_Click;
            showConnectToolbarToolStripMenuItem.Click += showConnectToolbarToolStripMenuItem_Click;
            contentsToolStripMenuItem.Click += contentsToolStripMenuItem_Click;
            aboutToolStripMenuItem.Click += aboutToolStripMenuItem_Click;
            commandComboBox.KeyPress += commandComboBox_KeyPress;
            commandComboBox.KeyDown += commandComboBox_KeyDown;
            commandComboBox.KeyUp += commandComboBox_KeyUp;
            commandComboBox.Enter += commandComboBox_Enter;
            commandComboBox.Leave += commandComboBox_Leave;
            commandComboBox.SelectedIndexChanged += commandComboBox_SelectedIndexChanged;
            logRichTextBox.KeyDown += logRichTextBox_KeyDown;
            logRichTextBox.KeyPress += logRichTextBox_KeyPress;
            MainTabControl.SelectedIndexChanged += MainTabControl_SelectedIndexChanged;
            MessagesLogLV.DoubleClick += MessagesLogLV_DoubleClick;
            GoogleMapLinklabel.LinkClicked += GoogleMapLinklabel_LinkClicked;
            GNSSSatsPictureBox.Paint += GNSSSatsPictureBox_Paint;
            GNSSSatsPictureBox.SizeChanged += GNSSSatsPictureBox_SizeChanged;
            SimulatedSatsPictureBox.Paint += SimulatedSatsPictureBox_Paint;
            SimulatedSatsPictureBox.SizeChanged += SimulatedSatsPictureBox_SizeChanged;
            mapUpdateTimer.Tick += mapUpdateTimer_Tick;
            foreach (var box in new[] { ShowGPSSatsCB, ShowGlonassSatsCB, ShowGalileoSatsCB, ShowSBASSatsCB, ShowIridiumSatsCB })
                box.CheckedChanged += SatsCB_CheckedChanged;
            foreach (var box in new[] { ShowSimulatedGPSSatsCB, ShowSimulatedGlonassSatsCB, ShowSimulatedGalileoSatsCB, ShowSimulatedSBASSatsCB, ShowSimulatedIridiumSatsCB })
                box.CheckedChanged += SimulatedSatsCB_CheckedChanged;
            readParamsButton.Click += readParamsButton_Click;
            writeParamsButton.Click += writeParamsButton_Click;
            saveParamsButton.Click += saveParamsButton_Click;
            loadParamsButton.Click += loadParamsButton_Click;
            selectAllParamsButton.Click += selectAllParamsButton_Click;
            selectNoneParamsButton.Click += selectNoneParamsButton_Click;
            setDefaultParamsButton.Click += setDefaultParamsButton_Click;
            ClearNewConfigButton.Click += ClearNewConfigButton_Click;
            ClearLogButton.Click += ClearLogButton_Click;
            writeParamsBackgroundWorker.RunWorkerCompleted += writeParamsBackgroundWorker_RunWorkerCompleted;
            saveParamsBackgroundWorker.RunWorkerCompleted += saveParamsBackgroundWorker_RunWorkerCompleted;
            loadParamsBackgroundWorker.RunWorkerCompleted += loadParamsBackgroundWorker_RunWorkerCompleted;
            browseFWButton.Click += async (sender, e) => await BrowseFirmwareFileAsync();

            // Every control, menu item, column and list column is named after its field.
            foreach (var field in typeof(GSatMicroToolkitMainForm).GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public))
            {
                object value = field.GetValue(this);
                if (value is Control) ((Control)value).Name = field.Name;
                else if (value is ToolStripItem) ((ToolStripItem)value).Name = field.Name;
                else if (value is DataGridViewColumn) ((DataGridViewColumn)value).Name = field.Name;
                else if (value is ColumnHeader) ((ColumnHeader)value).Name = field.Name;
            }
        }

        private static ToolStripMenuItem Item(string text, params ToolStripItem[] dropDownItems)
        {
            var item = new ToolStripMenuItem(text);
            item.DropDownItems.AddRange(dropDownItems);
            return item;
        }

        private static SplitContainer Split(Control parent, Orientation orientation, int distance)
        {
            var split = new SplitContainer { Orientation = orientation, Size = new Size(1180, 700), Dock = DockStyle.Fill };
            split.SplitterDistance = distance;
            parent.Controls.Add(split);
            return split;
        }

        private static TableLayoutPanel Table(DockStyle dock, int columns = 1)
        {
            return new TableLayoutPanel { Dock = dock, ColumnCount = columns, AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink };
        }

        private static Label Caption(string text)
        {
            return new Label { Text = text, AutoSize = true, Anchor = AnchorStyles.Left };
        }

        private static Label Heading(string text)
        {
            return new Label { Text = text, Dock = DockStyle.Top, Height = 18, Font = new Font(Control.DefaultFont, FontStyle.Bold) };
        }

        private static PictureBox Picture(Image image)
        {
            return new PictureBox { Image = image, Size = new Size(16, 16), SizeMode = PictureBoxSizeMode.Zoom, Anchor = AnchorStyles.Left };
        }

        /// <summary>
        /// Lays out caption/value label pairs, perRow pairs to a row; a null value makes the caption
        /// a section heading and a null pair leaves its place empty. Inside a plain panel the labels
        /// are placed by location.
        /// </summary>
        private static void Pairs(Control parent, int perRow, string captions, params Label[] labels)
        {
            string[] texts = captions.Split('|');
            if (parent is TableLayoutPanel)
                ((TableLayoutPanel)parent).ColumnCount = perRow * 2;
            for (int i = 0; i < labels.Length; i += 2)
            {
                int pair = i / 2, row = pair / perRow, column = pair % perRow * 2;
                if (labels[i] == null)
                    continue;
                labels[i].Text = texts[pair];
                labels[i].AutoSize = true;
                if (labels[i + 1] == null)
                    labels[i].Font = new Font(Control.DefaultFont, FontStyle.Bold);
                else
                {
                    labels[i + 1].Text = "-";
                    labels[i + 1].AutoSize = true;
                }
                for (int k = 0; k < 2 && labels[i + k] != null; k++)
                {
                    if (parent is TableLayoutPanel)
                        ((TableLayoutPanel)parent).Controls.Add(labels[i + k], column + k, row);
                    else
                    {
                        labels[i + k].Location = new Point(4 + (column + k) * 120, 4 + row * 20);
                        parent.Controls.Add(labels[i + k]);
                    }
                }
            }
        }

        private void SatChecks(TableLayoutPanel table, params CheckBox[] boxes)
        {
            string[] texts = { "GPS", "GLONASS", "Galileo", "SBAS", "Iridium" };
            for (int i = 0; i < boxes.Length; i++)
            {
                boxes[i].Text = texts[i];
                boxes[i].AutoSize = true;
                boxes[i].Checked = true;
                table.Controls.Add(boxes[i], 0, i);
            }
        }

        private void Grid(DataGridView grid, string headers, params DataGridViewTextBoxColumn[] columns)
        {
            string[] texts = headers.Split('|');
            for (int i = 0; i < columns.Length; i++)
                columns[i].HeaderText = texts[i];
            grid.Columns.AddRange(columns);
            grid.Dock = DockStyle.Fill;
            grid.ReadOnly = true;
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.RowHeadersVisible = false;
            grid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            grid.BackgroundColor = SystemColors.Window;
            grid.ContextMenuStrip = DGVClear;
        }

        private static ListView List(params object[] headersAndTexts)
        {
            var list = new ListView { View = View.Details, Dock = DockStyle.Fill, FullRowSelect = true };
            for (int i = 0; i < headersAndTexts.Length; i += 2)
            {
                var header = (ColumnHeader)headersAndTexts[i];
                header.Text = (string)headersAndTexts[i + 1];
                header.Width = 150;
                list.Columns.Add(header);
            }
            return list;
        }
        #endregion
    }
}
