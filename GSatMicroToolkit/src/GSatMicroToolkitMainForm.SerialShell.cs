using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using InTheHand.Net.Sockets;

using System.Diagnostics;
using System.Threading;
using System.IO;
using System.IO.Compression;
using System.IO.Ports;
using System.Linq;
using WELLANO.GSatMircoTraceParser;
using WELLANO.Shared;
using Timer = System.Windows.Forms.Timer;

namespace WELLANO.GSatMicroToolkit
{
    /// <summary>
    /// GSatMicroToolkitMainForm class inherits Form
    /// </summary>
    public partial class GSatMicroToolkitMainForm : Form
    {
        /// <summary>
        /// Function for closing serialport, passed flag in input, and closes serial port
        /// </summary>
        /// <param name="wait">boolean flag to signal wait</param>
        private void CloseSerialPort(bool wait)
        {
            // Safe to call repeatedly, because once the port is disposed and nulled, later calls
            // do nothing.
            if (_serialPort != null)
            {
                if (_serialPort.IsOpen)
                {
                    // Closing the port makes the next Read in SerialReadThread fail, which ends
                    // that loop through its catches or through SerialPortIsOpen. The close waits
                    // for a Read under way, so the port's descriptor is not closed, and taken by
                    // the next file opened, while that Read still uses it.
                    lock (_serialPort)
                        _serialPort.Close();

                    // wait for read thread to die
                    if (wait)
                    {
                        // Waits about three seconds (30 x 100 ms) while still pumping messages.
                        // The read thread marshals text to the UI with BeginInvoke, and those
                        // queued calls must be able to run while it winds down.
                        for (int i = 0; i < 30; i++)
                        {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }
                    }
                }

                // Dispose runs even when the port was already closed, so a port that dropped by
                // itself is still released and the menus are still refreshed.
                _serialPort.Dispose();
                _serialPort = null;

                EnableMenuItems();
            }
        }

        /// <summary>
        /// Function for starting a thread for serial read
        /// </summary>
        private void StartSerialReadThread()
        {
            Thread serialReadThread = new Thread(SerialReadThread);
            serialReadThread.Name = "SerialRead";
            // As a background thread it does not keep the process alive if the form closes while a
            // read is blocked.
            serialReadThread.IsBackground = true;
            serialReadThread.Start();
        }

        /// <summary>
        /// Serial read thread body: reads until the port closes and passes received text on
        /// </summary>
        private void SerialReadThread()
        {
            // The port is read through a local copy, because a disconnect on the UI thread can
            // null _serialPort at any moment.
            ControlledSerial serialPort = _serialPort;
            while (SerialPortIsOpen())
                try
                {
                    // read as much as it can because text consumes one byte per char
                    // ignore timeout errors — will also get zero bytes sometimes when receive buffer is momentarily empty

                    // If we know when the buffer is full then just Read/ProcessReceivedData,
                    // no timeout, Else assume that when Read times out all available data
                    // has been read, and that buffering may be more efficient.

                    serialPort.ReadTimeout = 100;
                    // Reads into the free tail of _receiveBytes, so _receiveIndex is always the
                    // count of unprocessed bytes held at the front of the buffer. A read that
                    // returns zero bytes leaves _receiveIndex unchanged.
                    int length;
                    lock (serialPort)
                        length = serialPort.Read(_receiveBytes, _receiveIndex, _receiveBytes.Length - _receiveIndex);

                    _receiveIndex += length;

                    // When the buffer is full the whole of it is handed on even without a newline,
                    // otherwise the next Read would be asked for zero bytes and the loop could
                    // never drain.
                    if (_receiveIndex == _receiveBytes.Length)
                        ProcessReceivedData(_receiveIndex);
                    else
                    {
                        // Only text up to and including the first LF (byte 10) is passed on, so
                        // each call normally hands over whole lines. For example, with 12 bytes
                        // held and an LF at index 4, five bytes are processed and seven are kept
                        // for the next pass.
                        int newLineIndex = Array.IndexOf(_receiveBytes, (byte)10, 0, _receiveIndex);
                        if (newLineIndex >= 0)
                        {
                            ProcessReceivedData(newLineIndex + 1);
                        }
                    }
                }
                catch (TimeoutException)
                {
                    // A timeout means the device has gone quiet, so whatever partial line is held
                    // is flushed rather than waiting for a newline that may never come.
                    if (_receiveIndex > 0)
                        ProcessReceivedData(_receiveIndex);
                }
                catch (IOException)
                {
                    // port must have closed
                    break;
                }
                catch (InvalidOperationException)
                {
                    // the port was closed or disposed by a disconnect
                    break;
                }
        }

        /// <summary>
        /// Function to process received data, converting bytes to a string using the default encoding
        /// </summary>
        /// <param name="length"></param>
        private void ProcessReceivedData(int length)
        {
            // The bytes are decoded before _receiveIndex is reduced and the remainder shifted
            // down, because the shift overwrites the front of the buffer.
            string text = Encoding.Default.GetString(_receiveBytes, 0, length);

            // length must not exceed _receiveIndex. The leftover bytes are moved to index 0 so the
            // reader can keep appending after them. With 12 held and length 5, the seven bytes at
            // 5..11 move to 0..6 and _receiveIndex becomes 7.
            _receiveIndex -= length;
            if (_receiveIndex > 0)
                Array.Copy(_receiveBytes, length, _receiveBytes, 0, _receiveIndex);

            AppendTextThreadSafe(text);
            // Whitespace-only chunks are still shown and logged but are never passed to the trace
            // parser.
            if (text.Trim().Length > 0)
                ParseTraceDataThreadSafe(text);
        }

        /// <summary>
        /// Function that handles change in scrl lock status
        /// </summary>
        /// <param name="value"></param>
        void ChangeScrollLock(bool value)
        {
            // Does nothing when the state is unchanged, so repeated Scroll Lock key-ups do not
            // flush the buffer or restart the timer twice.
            if (_scrollLock != value)
            {
                _scrollLock = value;

                scrollLockToolStripMenuItem.Checked = _scrollLock;
                scrollLockStripStatusLabel.Visible = _scrollLock;

                if (!_scrollLock)
                {
                    // Text held back while scroll lock was on is drawn before normal output
                    // resumes, which keeps the order of the log.
                    EmptyScrollLockBuffer();

                    // if a partial line is waiting for more text, start the timer
                    if (_partialLine != null)
                        _partialLineTimer.Start();
                }
            }
        }

        /// <summary>
        /// Function that appends text to logger, replaces VT-100 escape sequences, non-printable chars
        /// </summary>
        /// <param name="text">string text</param>
        private void LogText(string text)
        {
            if (_logWriter != null)
            {
                // strip vt100 escape sequences
                while (true)
                {
                    // Escape sequences are removed one at a time until none remain. Each pass
                    // removes at least the two-character introducer, so the loop always ends.
                    int escapeIndex = text.IndexOf("\x1B[", StringComparison.Ordinal);
                    if (escapeIndex < 0)
                        break;

                    // format is "\x1B [ arg (; arg)* function"
                    // where is arg is [0..255] and function is // [A-Z | a-z] 

                    // remove the escape seqeunce
                    // m = m.arg0.arg1. ... .argn.function
                    int parseLength = 2;
                    // When the regex does not match after the introducer, only "\x1B[" is removed
                    // and the rest is kept as ordinary text.
                    Match m = _vt100Regex.Match(text, escapeIndex + 2);
                    if (m.Success)
                        parseLength += m.Length;

                    // remove the sequence and look for the next one
                    text = text.Remove(escapeIndex, parseLength);
                }

                // replace non-printables with "\x##"
                text = _nonprintableRegex.Replace(text, delegate (Match m) { return $"\\x{(byte)m.Value[0]:X2}"; });

                // Change \r to \r\n
                text = text.Replace("\r", "\r\n");
                // write
                if (Properties.Settings.Default.IsLogToAddTimestamp)
                {
                    // With timestamps on, every write ends with a line break so the next write's
                    // timestamp starts on a new line. The stamp is in UTC.
                    if (!text.EndsWith("\n", StringComparison.CurrentCulture)) text += "\r\n";
                    _logWriter.Write($"{DateTime.UtcNow:yyyy-MM-dd HH:mm:ss:} {text}");
                }
                else
                    _logWriter.Write(text);
            }
        }

        /// <summary>
        /// Function to Draw Text
        /// </summary>
        /// <param name="text"></param>
        private void DrawText(string text)
        {
            // Draw into primary logRichTextBox
            if (!text.Equals(string.Empty))
            {
                // look for VT-100 escape sequence
                int escapeIndex = text.IndexOf("\x1B[", StringComparison.Ordinal);
                // Text is split around the first escape. The prefix is drawn with the current
                // attributes, the attributes are changed, and then the suffix is drawn by
                // recursion. Each call handles one sequence, so the nesting depth grows with the
                // number of sequences in a chunk.
                if (escapeIndex >= 0)
                {
                    // draw text up to escape sequence
                    DrawText(text.Substring(0, escapeIndex));

                    // set attribute from escape sequence (m functions only)
                    Match m = _vt100Regex.Match(text, escapeIndex + 2);
                    // Every numeric argument is applied in order to the same function, so
                    // "\x1B[1;31m" sets bold and bright, then red foreground.
                    if (m.Success)
                    {
                        string function = m.Result("${function}");
                        foreach (var arg in m.Groups["arg"].Captures)
                        {
                            SetVt100Attribute(function, int.Parse(arg.ToString()));
                        }

                        // draw remaining text using new attribute
                        DrawText(text.Substring(escapeIndex + 2 + m.Length));
                    }

                    // else invalid escape sequence so throw it away
                    return;
                }

                // look for backspace
                int backspaceIndex = text.IndexOf("\x8", StringComparison.Ordinal);
                // Backspaces erase characters that were already drawn in the box, which is how the
                // device redraws a line in place.
                if (backspaceIndex >= 0)
                {
                    // draw text before backspace(s)
                    DrawText(text.Substring(0, backspaceIndex));

                    // count number of consecutive backspaces
                    int count = 0;
                    // A run of backspaces is counted and handled in one step. The erase is clamped
                    // to the current text length, so extra backspaces at the start of the box are
                    // dropped.
                    for (int i = backspaceIndex; i < text.Length; i += 1)
                    {
                        if (text[i] != 8)
                            break;
                        ++count;
                    }

                    // trim backspaces if larger than caret position
                    int trimLength = Math.Min(count, logRichTextBox.Text.Length);
                    if (trimLength > 0)
                    {
                        logRichTextBox.Select(logRichTextBox.Text.Length - trimLength, trimLength);
                        // The box is read-only to the user, so it is unlocked only for the moment
                        // of the edit.
                        logRichTextBox.ReadOnly = false;
                        logRichTextBox.SelectedText = string.Empty;
                        logRichTextBox.ReadOnly = true;
                    }

                    // draw text after backspace(s)
                    DrawText(text.Substring(backspaceIndex + count));
                    return;
                }

                if (_showNonprintables)
                {
                    // replace nonprintables
                    text = _nonprintableRegex.Replace(text, delegate (Match m) { return $"\\x{(byte)m.Value[0]:X2}"; });
                }
                else
                {
                    // replace nonprintables
                    text = _nonprintableRegex.Replace(text, delegate (Match m) { return string.Empty; });
                }

                // Selecting at MaxLength places an empty selection at the end of the text, so the
                // font and colours set next apply to the appended text.
                logRichTextBox.Select(logRichTextBox.MaxLength, 0);
                logRichTextBox.SelectionFont = GetTextFont();
                logRichTextBox.SelectionColor = GetTextForegroundColor();
                logRichTextBox.SelectionBackColor = GetTextBackgroundColor();

                // https://stackoverflow.com/questions/2106706/how-to-disable-text-highlighting-when-richtextbox-loses-focus
                HideSelection(false);
                // The appended text takes the font and colours of the caret selection set just
                // above, which is how VT-100 attributes reach the screen.
                // The box starts a new line at \n only, so the CR-only lines are drawn with \n.
                logRichTextBox.AppendText(text.Replace("\r", "\n"));

                // limit size
                int lineCount = logRichTextBox.GetLineFromCharIndex(int.MaxValue);
                // Once the box passes MAX_LINES, the oldest lines are cut so that about TRIM_LINES
                // remain. This keeps the RichTextBox from growing without limit.
                if (lineCount > MAX_LINES)
                {
                    int charIndex = logRichTextBox.GetFirstCharIndexFromLine(lineCount - TRIM_LINES);
                    if (charIndex > 0)
                    {
                        logRichTextBox.Select(0, charIndex);
                        logRichTextBox.ReadOnly = false;
                        logRichTextBox.SelectedText = string.Empty;
                        logRichTextBox.ReadOnly = true;
                    }
                }
            }

            // Draw into firmwareFlashOutputRTB
            if (MainTabControl.SelectedIndex == 3)
            {
                // look for VT-100 escape sequence
                int escapeIndex = text.IndexOf("\x1B[", StringComparison.Ordinal);
                if (escapeIndex >= 0)
                {
                    // draw text up to escape sequence
                    DrawText(text.Substring(0, escapeIndex));

                    // set attribute from escape sequence (m functions only)
                    Match m = _vt100Regex.Match(text, escapeIndex + 2);
                    if (m.Success)
                    {
                        string function = m.Result("${function}");
                        foreach (var arg in m.Groups["arg"].Captures)
                        {
                            SetVt100Attribute(function, int.Parse(arg.ToString()));
                        }

                        // draw remaining text using new attribute
                        DrawText(text.Substring(escapeIndex + 2 + m.Length));
                    }

                    // else invalid escape sequence so throw it away
                    return;
                }

                // look for backspace
                int backspaceIndex = text.IndexOf("\x8", StringComparison.Ordinal);
                if (backspaceIndex >= 0)
                {
                    // draw text before backspace(s)
                    DrawText(text.Substring(0, backspaceIndex));

                    // count number of consecutive backspaces
                    int count = 0;
                    for (int i = backspaceIndex; i < text.Length; i += 1)
                    {
                        if (text[i] != 8)
                            break;
                        ++count;
                    }

                    // trim backspaces if larger than caret position
                    int trimLength = Math.Min(count, firmwareFlashOutputRTB.Text.Length);
                    if (trimLength > 0)
                    {
                        firmwareFlashOutputRTB.Select(firmwareFlashOutputRTB.Text.Length - trimLength, trimLength);
                        firmwareFlashOutputRTB.ReadOnly = false;
                        firmwareFlashOutputRTB.SelectedText = string.Empty;
                        firmwareFlashOutputRTB.ReadOnly = true;
                    }

                    // draw text after backspace(s)
                    DrawText(text.Substring(backspaceIndex + count));
                    return;
                }

                if (_showNonprintables)
                {
                    // replace nonprintables
                    text = _nonprintableRegex.Replace(text, delegate (Match m) { return $"\\x{(byte)m.Value[0]:X2}"; });
                }
                else
                {
                    // replace nonprintables
                    text = _nonprintableRegex.Replace(text, delegate (Match m) { return string.Empty; });
                }

                firmwareFlashOutputRTB.Select(firmwareFlashOutputRTB.MaxLength, 0);
                firmwareFlashOutputRTB.SelectionFont = GetTextFont();
                firmwareFlashOutputRTB.SelectionColor = GetTextForegroundColor();
                firmwareFlashOutputRTB.SelectionBackColor = GetTextBackgroundColor();

                // https://stackoverflow.com/questions/2106706/how-to-disable-text-highlighting-when-richtextbox-loses-focus
                HideSelection(false);
                firmwareFlashOutputRTB.AppendText(text.Replace("\r", "\n"));

                // limit size
                int lineCount = firmwareFlashOutputRTB.GetLineFromCharIndex(int.MaxValue);
                if (lineCount > MAX_LINES)
                {
                    int charIndex = firmwareFlashOutputRTB.GetFirstCharIndexFromLine(lineCount - TRIM_LINES);
                    if (charIndex > 0)
                    {
                        firmwareFlashOutputRTB.Select(0, charIndex);
                        firmwareFlashOutputRTB.ReadOnly = false;
                        firmwareFlashOutputRTB.SelectedText = string.Empty;
                        firmwareFlashOutputRTB.ReadOnly = true;
                    }
                }
            }
        }

        /// <summary>
        /// function to set VT-100 attributes
        /// </summary>
        /// <param name="function"></param>
        /// <param name="attribute"></param>
        void SetVt100Attribute(string function, int attribute)
        {
            // Only SGR ("m") sequences change attributes. Cursor movement and other functions are
            // parsed and then dropped.
            if (function == "m")
            {
                if (attribute == 0) // default
                {
                    _textForegroundColor = TextColorEnum.White;
                    _textBackgroundColor = TextColorEnum.Black;
                    _textBold = false;
                    _textBright = false;
                    _textUnderscore = false;
                    _textNegative = false;
                }
                else if (attribute == 1) // bold + bright
                {
                    _textBold = true;
                    _textBright = true;
                }
                else if (attribute == 4) // underscore
                {
                    _textUnderscore = true;
                }
                else if (attribute == 7) // negative
                {
                    _textNegative = true;
                }
                else if (attribute >= 30 && attribute <= 37) // foreground color
                {
                    // Subtracting the base maps codes 30-37 onto indexes 0-7, which must match the
                    // order of TextColorEnum and of the colour arrays. For example, 31 maps to
                    // index 1.
                    _textForegroundColor = (TextColorEnum)(attribute - 30);
                }
                else if (attribute >= 40 && attribute <= 47) // background color
                {
                    _textBackgroundColor = (TextColorEnum)(attribute - 40);
                }
                else if (attribute >= 90 && attribute <= 97) // bright foreground color
                {
                    // The bright range 90-97 reuses the same eight colours and switches on bright.
                    // 94 gives index 4 with the bright palette.
                    _textForegroundColor = (TextColorEnum)(attribute - 90);
                    _textBold = true;
                    _textBright = true;
                }
                else if (attribute >= 100 && attribute <= 107) // background color
                {
                    _textBackgroundColor = (TextColorEnum)(attribute - 100);
                }
            }
        }

        /// <summary>
        /// Function that sets the selection highlight behaviour of the output boxes
        /// https://stackoverflow.com/questions/2106706/how-to-disable-text-highlighting-when-richtextbox-loses-focus
        /// </summary>
        /// <param name="hide"></param>
        public void HideSelection(bool hide)
        {
            // The condition is always true, so the log box is always updated and only the flash
            // box depends on the tab.
            if (hide || !hide)
            {
                // WM_USER + 63 is EM_HIDESELECTION, the rich edit message that keeps the selection
                // visible when the control loses focus.
                SendMessage(logRichTextBox.Handle, WM_USER + 63, hide ? 1 : 0, 0);
            }
            if (MainTabControl.SelectedIndex == 3)
            {
                SendMessage(firmwareFlashOutputRTB.Handle, WM_USER + 63, hide ? 1 : 0, 0);
            }
        }

        /// <summary>
        /// Function to get text foreground color
        /// </summary>
        /// <returns></returns>
        Color GetTextForegroundColor()
        {
            // Negative mode swaps foreground and background. Bright only affects the foreground,
            // and the background always uses the normal palette.
            int colorIndex = (int)(_textNegative ? _textBackgroundColor : _textForegroundColor);
            return _textBright ? _textBrightColors[colorIndex] : _textNormalColors[colorIndex];
        }

        /// <summary>
        /// Function to get text background color
        /// </summary>
        /// <returns></returns>
        Color GetTextBackgroundColor()
        {
            int colorIndex = (int)(_textNegative ? _textForegroundColor : _textBackgroundColor);
            return _textNormalColors[colorIndex];
        }

        /// <summary>
        /// Event Handler for Disconnecting Serial Port
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void disconnectToolStripMenuItem_Click(object sender, EventArgs e)
        {
            DisconnectSerial(false);
        }

        /// <summary>
        /// Event Handler for loading a WELLANO package in the toolkit.
        /// The package selected by the user is saved in the settings.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void loadPackageToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "Package files (*.gsepack)|*.gsepack|All files (*.*)|*.*";
            openFileDialog.DefaultExt = "gsepack";
            // The dialog opens in the folder of the last package. Otherwise it looks in a Packages
            // folder beside the executable's parent folder.
            if (!string.IsNullOrEmpty(Properties.Settings.Default.PackageFile))
            {
                openFileDialog.InitialDirectory = Path.GetDirectoryName(Properties.Settings.Default.PackageFile);
            }
            else
            {
                var exeFolder = Path.GetDirectoryName(Path.GetDirectoryName(Application.ExecutablePath));
                // in case running back in debug mode, to get back to the folder where the pkg file exists.
                var path = Path.Combine(exeFolder, "Packages");
                if (Directory.Exists(path)) openFileDialog.InitialDirectory = path;
            }
            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The path is saved at once, so the settings reload when the Connect menu opens
                // keeps it.
                Properties.Settings.Default.PackageFile = openFileDialog.FileName;
                Properties.Settings.Default.Save();
            }

        }


        /// <summary>
        /// Function to get text font
        /// </summary>
        /// <returns></returns>
        Font GetTextFont()
        {
            if (_textBold)
            {
                return _textUnderscore ? _boldUnderscoreFont : _boldFont;
            }
            return _textUnderscore ? _underscoreFont : _regularFont;
        }

        /// <summary>
        /// Event Handler function that builds up the Connect menu drop-down.
        /// The drop down lists the saved user serial ports.
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void connectToolStripMenuItem_DropDownOpening(object sender, EventArgs e)
        {
            // Settings are reloaded first so the list shows ports saved since the form opened.
            Properties.Settings.Default.Reload();

            connectToolStripMenuItem.DropDownItems.Clear();

            var userSerialPorts = Properties.Settings.Default.UserSerialPorts;
            if (userSerialPorts != null)
            {
                // The most recently used ports sort first. A click calls Access, which changes
                // this order for the next time the menu opens.
                userSerialPorts.SortByAccessTime();
                foreach (UserSerialPort userSerialPort in userSerialPorts)
                {
                    ToolStripMenuItem item = new ToolStripMenuItem(userSerialPort.ToString());
                    item.Tag = userSerialPort;
                    item.Click += serialPortToolStripMenuItem_Click;
                    connectToolStripMenuItem.DropDownItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Event Handler for clicking a saved serial port in the Connect menu
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void serialPortToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var userSerialPort = (UserSerialPort)((ToolStripMenuItem)sender).Tag;
            userSerialPort.Access();
            Properties.Settings.Default.Port = userSerialPort.Port;
            Properties.Settings.Default.Baud = userSerialPort.Baud;
            Properties.Settings.Default.Save();
            serialConnected = ConnectSerial(true);
        }

        #region helper
        /// <summary>
        /// Event Handler that moves the caret to the end of the command text after an item is selected
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void commandComboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The caret is moved later through BeginInvoke, because the combo box sets its own
            // selection after this event, which would override a direct call.
            if (IsHandleCreated) BeginInvoke(new SetCaretDelegate(CommandSetCaretAtEnd));
        }

        /// <summary>
        /// Function that sets the caret to the end of the command text
        /// </summary>
        private void CommandSetCaretAtEnd()
        {
            commandComboBox.SelectionStart = commandComboBox.Text.Length;
            commandComboBox.SelectionLength = 0;
        }

        /// <summary>
        /// Event Handler methods copied from https://stackoverflow.com/questions/8094292/grey-hint-text-in-textbox
        /// Source: https://stackoverflow.com/questions/8094292/grey-hint-text-in-textbox
        /// 
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void commandComboBox_Enter(object sender, EventArgs e)
        {
            // White foreground marks the "Enter Command" hint set in commandComboBox_Leave. On
            // entry the hint is cleared, and real text keeps its caret at the end.
            if (commandComboBox.ForeColor == Color.White)
            {
                commandComboBox.Text = string.Empty;
                commandComboBox.ForeColor = Color.FromArgb(224, 224, 224);
            }
            else
            {
                CommandSetCaretAtEnd();
            }
        }

        /// <summary>
        /// Event Handler methods copied from https://stackoverflow.com/questions/8094292/grey-hint-text-in-textbox
        /// Source: https://stackoverflow.com/questions/8094292/grey-hint-text-in-textbox
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void commandComboBox_Leave(object sender, EventArgs e)
        {
            if (commandComboBox.Text.Length == 0)
            {
                commandComboBox.Text = "Enter Command";
                commandComboBox.ForeColor = Color.White;
            }
        }

        /// <summary>
        /// Event handler method that checks for key event.
        /// Events used is keydown and keypress.
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void commandComboBox_KeyDown(object sender, KeyEventArgs e)
        {
            // normal control characters are handled by form control characters are handled here
            _ignoreKeyPress = false;

            // While the drop-down is open its own list handles the arrow keys, so history
            // navigation is skipped.
            if (commandComboBox.DroppedDown)
                return;

            if (e.Control)
            {
                if (SerialPortIsOpen() || Properties.Settings.Default.BLEConnection)
                {
                        switch (e.KeyCode)
                        {
                            case Keys.D0: // ^@ - NUL
                                _ignoreKeyPress = true;
                                break;
                        }
                }
            }

            switch (e.KeyCode)
            {
                case Keys.Escape: // ^[- ESC
                    // Shift+Esc sends a raw ESC byte (27) to the device, while plain Esc only
                    // clears the box.
                    if (e.Shift) // shift-escape passes as <esc> character
                        write("", new byte[] { 27 }, 0, 1);
                    else 
                        commandComboBox.Text = string.Empty; // clears the command box if user hits Esc
                    _ignoreKeyPress = true;
                    e.Handled = true;
                    break;

                // Index 0 is the newest command, so Up moves to older entries and Down moves to
                // newer ones. Going below 0 to -1 clears the box, and going past either end only
                // beeps.
                case Keys.Down:  // newer command in history
                    GetCommandFromHistory(_historyIndex - 1);
                    e.Handled = true;
                    break;

                case Keys.Up: // older command in history
                    GetCommandFromHistory(_historyIndex + 1);
                    e.Handled = true;
                    break;
            }
       }

        /// <summary>
        /// Function that puts the command at the given history index into the command box
        /// </summary>
        /// <param name="historyIndex"></param>
        void GetCommandFromHistory(int historyIndex)
        {
            // -1 means "no history entry", a blank line for new input. It is the only out-of-range
            // value that is accepted.
            if (historyIndex == -1)
            {
                _historyIndex = -1;
                commandComboBox.Text = string.Empty;
            }
            else if (historyIndex >= 0 && historyIndex < _commandHistory.Count)
            {
                _historyIndex = historyIndex;
                commandComboBox.Text = _commandHistory[_historyIndex];
                CommandSetCaretAtEnd();
            }
            else
            {
                System.Media.SystemSounds.Beep.Play();
            }
        }
        #endregion

        /// <summary>
        /// Function for Cutting Selection
        /// </summary>
        private void CutSelection()
        {
            if (MainTabControl.SelectedIndex == 0)
            {
                logRichTextBox.Focus();
                logRichTextBox.ReadOnly = false;
                var data = new DataObject();
                data.SetData(DataFormats.Text, logRichTextBox.SelectedText);
                Clipboard.SetDataObject(data);
                logRichTextBox.SelectedText = string.Empty;
                logRichTextBox.ReadOnly = true;
                commandComboBox.Focus();
            }
            else if (MainTabControl.SelectedIndex == 3)
            {
                firmwareFlashOutputRTB.Focus();
                firmwareFlashOutputRTB.ReadOnly = false;
                var data = new DataObject();
                data.SetData(DataFormats.Text, firmwareFlashOutputRTB.SelectedText);
                Clipboard.SetDataObject(data);
                firmwareFlashOutputRTB.SelectedText = string.Empty;
                firmwareFlashOutputRTB.ReadOnly = true;
            }

        }

        /// <summary>
        /// Function for deleting Selection
        /// </summary>
        private void DeleteSelection()
        {
            logRichTextBox.Focus();
            logRichTextBox.ReadOnly = false;
            logRichTextBox.SelectedText = string.Empty;
            logRichTextBox.ReadOnly = true;
            commandComboBox.Focus();
        }

        /// <summary>
        /// Function for Copying Selections
        /// </summary>
        private void CopySelection()
        {
            DataObject data = new DataObject();
            string text = logRichTextBox.SelectedText;
            if (text.Length > 0)
            {
                // The RichTextBox stores line breaks as LF only, so they are widened to CRLF for
                // other Windows programs.
                data.SetData(DataFormats.Text, text.Replace("\n", "\r\n"));
                Clipboard.SetDataObject(data);
            }
            commandComboBox.Focus();
        }

        /// <summary>
        /// Event Handler function for logRichTextBox for keyboard events
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void logRichTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (commandComboBox.Enabled)
            {
                switch (e.KeyCode)
                {
                    case Keys.Return:
                        commandComboBox.Focus();
                        commandComboBoxEnterPressed(false);
                        e.SuppressKeyPress = true;
                        break;

                    case Keys.Escape:
                        commandComboBox.Focus();
                        commandComboBox.Text = string.Empty;
                        e.SuppressKeyPress = true;
                        break;

                    case Keys.Down:  // newer command in history
                        commandComboBox.Focus();
                        GetCommandFromHistory(_historyIndex - 1);
                        e.SuppressKeyPress = true;
                        break;

                    case Keys.Up: // older command in history
                        commandComboBox.Focus();
                        GetCommandFromHistory(_historyIndex + 1);
                        e.SuppressKeyPress = true;
                        break;

                    case Keys.Delete:
                        DeleteSelection();
                        e.SuppressKeyPress = true;
                        break;
                }
            }

            // local actions
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.X:
                        CutSelection();
                        e.SuppressKeyPress = true;
                        break;

                    case Keys.C:
                        CopySelection();
                        e.SuppressKeyPress = true;
                        break;
                }
            }

            // remote actions
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.B: // ctrl-B
                    case Keys.D: // ctrl-D
                    case Keys.Z: // ctrl-Z
                        if (SerialPortIsOpen() || Properties.Settings.Default.BLEConnection)
                        {
                            byte[] controlCode = new byte[1];
                            // Turns a letter key into its control code: Ctrl+B is 2, Ctrl+D is 4
                            // and Ctrl+Z is 26. This works because Keys.A through Keys.Z are
                            // consecutive.
                            controlCode[0] = (byte)(e.KeyCode - Keys.A + 1);
                            write("", controlCode, 0, 1);
                        }
                        // Sending a control character turns scroll lock off, so the device's reply
                        // is shown straight away.
                        ChangeScrollLock(false);
                        commandComboBox.Focus();
                        e.SuppressKeyPress = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Event Handler for key presses in logRichTextBox; letters and digits go to the command box
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void logRichTextBox_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (char.IsLetterOrDigit(e.KeyChar))
            {
                if (commandComboBox.Enabled)
                {
                    commandComboBox.Focus();
                    commandComboBox.Text += e.KeyChar;
                    CommandSetCaretAtEnd();
                }
                e.Handled = true;
            }
        }

        /// <summary>
        /// Event Handler method that follows the Scroll Lock key state
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void commandComboBox_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Scroll)
            {
                ChangeScrollLock(Control.IsKeyLocked(Keys.Scroll));
            }
        }

        /// <summary>
        /// Event Handler for connect to a Bluetooth device
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void bluetoothToolStripMenuItem_Click(object sender, EventArgs e)
        {
            using (BLEConnectDialog connectDialog = new BLEConnectDialog(this))
            {
                if (connectDialog.ShowDialog() == DialogResult.OK)
                {
                    Properties.Settings.Default.BLEConnection = true;
                    currentBLEDevice = connectDialog.CurrentDevice;
                    CurrentGuid = connectDialog.CurrentGuid;
                    bleService = new BLEService(currentBLEDevice, CurrentGuid);
                    serialConnected = ConnectSerial(true);
                }
            }
        }

        /// <summary>
        /// Event Handler for "about" from toolstrip
        /// </summary>
        /// <param name="sender">Object that was clicked.</param>
        /// <param name="e">EventArgs that contains the event data.</param>
        private void aboutToolStripMenuItem_Click(object sender, EventArgs e)
        {
            AboutForm about = new AboutForm(APP_TITLE);
            about.ShowDialog();
            about.Dispose();
        }


        /// <summary>
        /// Function to Parse Trace Data
        /// </summary>
        /// <param name="text"></param>
        private void ParseTraceData(string text)
        {
            try
            {
                // A CRLF is added because the parser is given one trimmed chunk at a time and
                // expects line-terminated input.
                ParsedTraceData[] parsedDataArray = GSatMicroTraceParser.ParseTraceString(text.Trim() + "\r\n");

                if (parsedDataArray != null && parsedDataArray.Length > 0)
                {
                    for (int index = 0; index < parsedDataArray.Length; index++)
                    {
                        parsedData = parsedDataArray[index];
                        // Only records whose Class has a registered handler are dispatched.
                        // Records without one are dropped.
                        if (!parsedData.Value.Equals(null) && !parsedData.Value.Class.Equals(null)
                            && !parsedData.Value.Class.Equals(string.Empty)
                            && TraceProcessor.ContainsKey(parsedData.Value.Class))
                        {
                            TraceProcessor[parsedData.Value.Class](parsedData.Value);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parser or handler error is written to a file in the common application data
                // folder together with the text that caused it, and is never rethrown. One bad
                // line cannot stop the UI from processing.
                File.AppendAllText(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\GSatTrackTrace.txt", ex + "\n" + text);
            }
        }


        /// <summary>
        /// Function to parse trace data from any thread; off the UI thread it re-posts itself
        /// </summary>
        /// <param name="text"></param>
        private void ParseTraceDataThreadSafe(string text)
        {
            try
            {
                if (text.Length > 0)
                {
                    // Called from the serial read thread, so the parse is moved to the UI thread
                    // because handlers may touch controls.
                    if (InvokeRequired)
                    {
                        BeginInvoke(new ParseTraceDataDelegate(ParseTraceDataThreadSafe), text);
                    }
                    else
                        ParseTraceData(text);
                }
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private static void SendToMicroCmd(string payload)
        {
            // A payload can be sent over an open serial port or over Bluetooth. With neither
            // connection it throws instead of dropping the command.
            if (staticForm.SerialPortIsOpen() || Properties.Settings.Default.BLEConnection)
            {
                staticForm.write(payload, null, 0, 0);
            } else
            {
                throw new ArgumentException("Connection with GSatMicro is not established");
            }
        }

    }
}
