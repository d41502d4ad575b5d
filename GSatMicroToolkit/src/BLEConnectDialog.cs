/*
 * Builds a dialog that lists the Bluetooth devices found when it loads. On OK or a double-click,
 * it hands the selected device back through CurrentDevice. Discovery runs once, on the UI thread,
 * inside the Load handler.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using InTheHand.Net.Sockets;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// Lists the Bluetooth devices in range and lets the user pick one. A result of OK always
    /// comes with a CurrentDevice; Cancel, or OK with nothing picked, returns Cancel.
    /// </summary>
    public class BLEConnectDialog : Form
    {
        private Label label1;
        private ListBox deviceListBox;
        private Button okBtn;
        private Button cancelBtn;

        public BLEConnectDialog(Form owner)
        {
            InitializeComponent();
            Owner = owner;
        }

        /// <summary>
        /// The device picked, or null.
        /// </summary>
        public BluetoothDeviceInfo CurrentDevice { get; private set; }

        /// <summary>
        /// Id of the device's serial service, the same the main window starts with.
        /// </summary>
        public Guid CurrentGuid { get; } = new Guid("ebbd2000-120f-11e5-a98d-0002a5d5c50b");

        private void BLEConnectDialog_Load(object sender, EventArgs e)
        {
            using (BluetoothClient client = new BluetoothClient())
            {
                // DisplayMember is DeviceName, so each entry shows the device name. The item
                // itself stays the BluetoothDeviceInfo that okBtn_Click casts back.
                deviceListBox.Items.AddRange(client.DiscoverDevices());
            }
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            CurrentDevice = deviceListBox.SelectedItem as BluetoothDeviceInfo;
            // With no selection, for example after a double-click on an empty list, the dialog
            // still closes, but with Cancel. OK therefore always comes with a non-null device.
            DialogResult = CurrentDevice != null ? DialogResult.OK : DialogResult.Cancel;
        }

        private void InitializeComponent()
        {
            label1 = new Label();
            deviceListBox = new ListBox();
            okBtn = new Button();
            cancelBtn = new Button();
            SuspendLayout();
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(12, 9);
            label1.Name = "label1";
            label1.Text = "Devices in range:";
            // 
            // deviceListBox
            // 
            deviceListBox.DisplayMember = "DeviceName";
            deviceListBox.Location = new Point(12, 28);
            deviceListBox.Name = "deviceListBox";
            deviceListBox.Size = new Size(250, 108);
            deviceListBox.TabIndex = 0;
            deviceListBox.DoubleClick += okBtn_Click;
            // 
            // okBtn
            // 
            okBtn.Location = new Point(106, 146);
            okBtn.Name = "okBtn";
            okBtn.Size = new Size(75, 23);
            okBtn.TabIndex = 1;
            okBtn.Text = "OK";
            okBtn.Click += okBtn_Click;
            // 
            // cancelBtn
            // 
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(187, 146);
            cancelBtn.Name = "cancelBtn";
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.TabIndex = 2;
            cancelBtn.Text = "Cancel";
            // 
            // BLEConnectDialog
            // 
            AcceptButton = okBtn;
            CancelButton = cancelBtn;
            ClientSize = new Size(274, 181);
            Controls.Add(label1);
            Controls.Add(deviceListBox);
            Controls.Add(okBtn);
            Controls.Add(cancelBtn);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "BLEConnectDialog";
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Connect via Bluetooth";
            Load += BLEConnectDialog_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
