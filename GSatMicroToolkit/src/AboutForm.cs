/*
 * Builds a fixed-size About box in code. It shows the given title in bold, a version line read
 * from the assembly that holds this form, and an OK button that closes it.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// About dialog: the title it is given, the program's version and an OK button.
    /// </summary>
    public class AboutForm : Form
    {
        private Label titleLabel;
        private Label versionLabel;
        private Button okButton;

        public AboutForm(string title)
        {
            Text = "About " + title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(320, 130);

            titleLabel = new Label { Text = title, Font = new Font(Font.FontFamily, 12, FontStyle.Bold), Location = new Point(20, 20), AutoSize = true };
            // The version comes from this form's own assembly, so it shows the version that
            // assembly was built with.
            versionLabel = new Label { Text = "Version " + typeof(AboutForm).Assembly.GetName().Version, Location = new Point(20, 55), AutoSize = true };
            okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(225, 90) };
            Controls.AddRange(new Control[] { titleLabel, versionLabel, okButton });
            // Enter and Esc both press OK, and because OK carries DialogResult.OK, either key
            // closes the dialog with OK.
            AcceptButton = CancelButton = okButton;
        }
    }
}
