/*
 * Fills the dialog with the message in a read-only text box that wraps lines and scrolls
 * vertically, with a Close button docked at its bottom.
 */
using System.Drawing;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// Read-only dialog showing the text of one Iridium message, with a Close button.
    /// </summary>
    public class MessageContentForm : Form
    {
        private TextBox messageTextBox;
        private Button closeButton;

        public MessageContentForm(string message)
        {
            Text = "Message content";
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = ShowInTaskbar = false;
            ClientSize = new Size(480, 240);

            messageTextBox = new TextBox { Text = message, Multiline = true, ReadOnly = true, WordWrap = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
            closeButton = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            // The Fill text box goes in before the bottom-docked button because WinForms docks
            // from the end of the collection first, so the button keeps its strip.
            Controls.Add(messageTextBox);
            Controls.Add(closeButton);
            // Enter and Escape both press Close, whose OK result ends the dialog.
            AcceptButton = CancelButton = closeButton;
        }
    }
}
