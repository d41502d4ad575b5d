using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using WELLANO.GSatMicroToolkit.Properties;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// Dialog for choosing the serial port (picked from the system's ports or typed), its baud rate
    /// and an optional name. OK stays disabled while the port name is empty; on OK the choice goes
    /// into Settings (Port, Baud, UserSerialPorts) and is saved, so the Connect menu lists it.
    /// </summary>
    public class SerialConnectDialog : Form
    {
        private static readonly int[] BaudRates = { 9600, 19200, 38400, 57600, 115200, 230400, 460800, 921600 };

        internal ComboBox portComboBox;
        internal ComboBox baudComboBox;
        internal TextBox nameTextBox;
        internal Button okButton;
        private Button cancelButton;

        public SerialConnectDialog()
        {
            Text = "Connect to serial port";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 150);

            portComboBox = new ComboBox { Location = new Point(90, 15), Width = 190, DropDownStyle = ComboBoxStyle.DropDown };
            portComboBox.Items.AddRange(SerialPort.GetPortNames());
            portComboBox.Text = Settings.Default.Port;
            portComboBox.TextChanged += (sender, e) => okButton.Enabled = portComboBox.Text.Length > 0;

            baudComboBox = new ComboBox { Location = new Point(90, 45), Width = 190, DropDownStyle = ComboBoxStyle.DropDownList };
            foreach (int baud in BaudRates)
                baudComboBox.Items.Add(baud);
            if (!baudComboBox.Items.Contains(Settings.Default.Baud))
                baudComboBox.Items.Add(Settings.Default.Baud);
            baudComboBox.SelectedItem = Settings.Default.Baud;

            nameTextBox = new TextBox { Location = new Point(90, 75), Width = 190 };

            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(120, 110), Enabled = portComboBox.Text.Length > 0 };
            okButton.Click += okButton_Click;
            cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(205, 110) };

            Controls.AddRange(new Control[]
            {
                new Label { Text = "Port:", Location = new Point(15, 18), AutoSize = true }, portComboBox,
                new Label { Text = "Baud:", Location = new Point(15, 48), AutoSize = true }, baudComboBox,
                new Label { Text = "Name:", Location = new Point(15, 78), AutoSize = true }, nameTextBox,
                okButton, cancelButton
            });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// Stores the port and baud, remembers them in UserSerialPorts (a typed name replaces the
        /// entry's name) and saves the settings.
        /// </summary>
        private void okButton_Click(object sender, EventArgs e)
        {
            string port = portComboBox.Text;
            int baud = (int)baudComboBox.SelectedItem;
            Settings.Default.Port = port;
            Settings.Default.Baud = baud;

            if (Settings.Default.UserSerialPorts == null)
                Settings.Default.UserSerialPorts = new UserSerialPorts();
            UserSerialPort userSerialPort = Settings.Default.UserSerialPorts.Find(port, baud);
            if (userSerialPort == null)
            {
                userSerialPort = new UserSerialPort { Port = port, Baud = baud };
                Settings.Default.UserSerialPorts.Add(userSerialPort);
            }
            if (nameTextBox.Text.Length > 0)
                userSerialPort.Name = nameTextBox.Text;
            userSerialPort.Access();
            Settings.Default.Save();
        }
    }
}
