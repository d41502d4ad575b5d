/*
 * A modal settings dialog that collects a log file path and three yes/no options before logging
 * starts. The caller sets LogFileName and the three boolean properties, shows the form, and reads
 * the same properties back once it returns DialogResult.OK. OK stays disabled until a non-empty
 * file name is present. That check runs only on Load and after a file is picked with the "..."
 * button, so set LogFileName before showing the form, because setting it later does not refresh
 * the OK button.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace WELLANO.GSatMicroToolkit
{
    public class StartLogSettings : Form
    {
        private IContainer components;
        internal GroupBox GroupBox2;
        private Label label1;
        internal Button createLogFileBtn;
        private TableLayoutPanel dialogTableLayoutPanel;
        private Button okBtn;
        private Button cancelBtn;
        public Label FileNameLabel;
        public CheckBox AppendContentCheckBox;
        public CheckBox AddTimestampCheckBox;
        public CheckBox WriteExistingContentCheckBox;

        public StartLogSettings()
        {
            InitializeComponent();
        }

        private void StartLogSettings_Load(object sender, EventArgs e)
        {
            ValidateForm();
        }

        public bool LogSaveHistory
        {
            get { return WriteExistingContentCheckBox.Checked; }
            set { WriteExistingContentCheckBox.Checked = value; }
        }

        /// <summary>
        /// Holds the full path as chosen; FileNameLabel shows only its file-name part.
        /// </summary>
        private string _logFileName;

        public string LogFileName
        {
            get { return _logFileName; }
            set
            {
                _logFileName = value;
                // For example "C:\logs\run.txt" is shown as "run.txt"; null or empty clears the
                // label.
                FileNameLabel.Text = string.IsNullOrEmpty(value) ? string.Empty : Path.GetFileName(value);
            }
        }

        public bool LogAppend
        {
            get { return AppendContentCheckBox.Checked; }
            set { AppendContentCheckBox.Checked = value; }
        }

        public bool LogTimestamp
        {
            get { return AddTimestampCheckBox.Checked; }
            set { AddTimestampCheckBox.Checked = value; }
        }

        private void ValidateForm()
        {
            // A null or empty name keeps OK disabled, so the dialog can only close with OK once a
            // path exists.
            okBtn.Enabled = ValidateFile();
        }

        private bool ValidateFile()
        {
            return !string.IsNullOrEmpty(_logFileName);
        }

        private void okBtn_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            Close();
        }

        private void cancelBtn_Click(object sender, EventArgs e)
        {
            // cancelBtn is also the form's CancelButton, so pressing Esc ends here with Cancel as
            // well.
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void CreateLogFileBtn_Click(object sender, EventArgs e)
        {
            var dialog = new SaveFileDialog();
            dialog.FileName = _logFileName;
            dialog.Filter = @"Text files|*.txt|All files|*.*";
            // New names are accepted and an existing file can be chosen without a replace prompt;
            // what happens to its contents is governed by AppendContentCheckBox.
            dialog.CheckFileExists = false;
            dialog.OverwritePrompt = false;
            // Cancelling the picker leaves the current name and the OK state unchanged.
            if (dialog.ShowDialog() == DialogResult.OK)
            {
                LogFileName = dialog.FileName;
                ValidateForm();
            }
            dialog.Dispose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            GroupBox2 = new GroupBox();
            FileNameLabel = new Label();
            AppendContentCheckBox = new CheckBox();
            label1 = new Label();
            AddTimestampCheckBox = new CheckBox();
            WriteExistingContentCheckBox = new CheckBox();
            createLogFileBtn = new Button();
            dialogTableLayoutPanel = new TableLayoutPanel();
            okBtn = new Button();
            cancelBtn = new Button();
            GroupBox2.SuspendLayout();
            dialogTableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // GroupBox2
            // 
            GroupBox2.Controls.Add(FileNameLabel);
            GroupBox2.Controls.Add(AppendContentCheckBox);
            GroupBox2.Controls.Add(label1);
            GroupBox2.Controls.Add(AddTimestampCheckBox);
            GroupBox2.Controls.Add(WriteExistingContentCheckBox);
            GroupBox2.Controls.Add(createLogFileBtn);
            GroupBox2.Location = new Point(12, 12);
            GroupBox2.Name = "GroupBox2";
            GroupBox2.Size = new Size(253, 130);
            GroupBox2.TabIndex = 1;
            GroupBox2.TabStop = false;
            GroupBox2.Text = "Log File Settings";
            // 
            // FileNameLabel
            // 
            FileNameLabel.BorderStyle = BorderStyle.Fixed3D;
            FileNameLabel.Location = new Point(40, 21);
            FileNameLabel.Name = "FileNameLabel";
            FileNameLabel.Size = new Size(170, 22);
            FileNameLabel.TabIndex = 1;
            FileNameLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // AppendContentCheckBox
            // 
            AppendContentCheckBox.AutoSize = true;
            AppendContentCheckBox.Location = new Point(10, 78);
            AppendContentCheckBox.Name = "AppendContentCheckBox";
            AppendContentCheckBox.Size = new Size(192, 17);
            AppendContentCheckBox.TabIndex = 3;
            AppendContentCheckBox.Text = "Append content if file already exists";
            AppendContentCheckBox.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new Point(9, 26);
            label1.Name = "label1";
            label1.Size = new Size(26, 13);
            label1.TabIndex = 0;
            label1.Text = "File:";
            // 
            // AddTimestampCheckBox
            // 
            AddTimestampCheckBox.AutoSize = true;
            AddTimestampCheckBox.Location = new Point(10, 101);
            AddTimestampCheckBox.Name = "AddTimestampCheckBox";
            AddTimestampCheckBox.Size = new Size(153, 17);
            AddTimestampCheckBox.TabIndex = 5;
            AddTimestampCheckBox.Text = "Add timestamp to each line";
            AddTimestampCheckBox.UseVisualStyleBackColor = true;
            // 
            // WriteExistingContentCheckBox
            // 
            WriteExistingContentCheckBox.AutoSize = true;
            WriteExistingContentCheckBox.Location = new Point(10, 55);
            WriteExistingContentCheckBox.Name = "WriteExistingContentCheckBox";
            WriteExistingContentCheckBox.Size = new Size(152, 17);
            WriteExistingContentCheckBox.TabIndex = 4;
            WriteExistingContentCheckBox.Text = "Write existing shell content";
            WriteExistingContentCheckBox.UseVisualStyleBackColor = true;
            // 
            // createLogFileBtn
            // 
            createLogFileBtn.Font = new Font("Microsoft Sans Serif", 6.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            createLogFileBtn.ImageIndex = 1;
            createLogFileBtn.Location = new Point(216, 21);
            createLogFileBtn.Name = "createLogFileBtn";
            createLogFileBtn.Size = new Size(22, 22);
            createLogFileBtn.TabIndex = 2;
            createLogFileBtn.Text = "...";
            createLogFileBtn.Click += CreateLogFileBtn_Click;
            // 
            // dialogTableLayoutPanel
            // 
            dialogTableLayoutPanel.Anchor = AnchorStyles.Bottom;
            dialogTableLayoutPanel.ColumnCount = 2;
            dialogTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            dialogTableLayoutPanel.ColumnStyles.Add(new ColumnStyle());
            dialogTableLayoutPanel.Controls.Add(okBtn, 0, 0);
            dialogTableLayoutPanel.Controls.Add(cancelBtn, 1, 0);
            dialogTableLayoutPanel.Location = new Point(58, 147);
            dialogTableLayoutPanel.Name = "dialogTableLayoutPanel";
            dialogTableLayoutPanel.RowCount = 1;
            dialogTableLayoutPanel.RowStyles.Add(new RowStyle());
            dialogTableLayoutPanel.Size = new Size(162, 29);
            dialogTableLayoutPanel.TabIndex = 14;
            // 
            // okBtn
            // 
            okBtn.Location = new Point(3, 3);
            okBtn.Name = "okBtn";
            okBtn.Size = new Size(75, 23);
            okBtn.TabIndex = 0;
            okBtn.Text = "OK";
            okBtn.UseVisualStyleBackColor = true;
            okBtn.Click += okBtn_Click;
            // 
            // cancelBtn
            // 
            cancelBtn.DialogResult = DialogResult.Cancel;
            cancelBtn.Location = new Point(84, 3);
            cancelBtn.Name = "cancelBtn";
            cancelBtn.Size = new Size(75, 23);
            cancelBtn.TabIndex = 1;
            cancelBtn.Text = "Cancel";
            cancelBtn.UseVisualStyleBackColor = true;
            cancelBtn.Click += cancelBtn_Click;
            // 
            // StartLogSettings
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = cancelBtn;
            ClientSize = new Size(279, 181);
            Controls.Add(dialogTableLayoutPanel);
            Controls.Add(GroupBox2);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StartLogSettings";
            Text = "Start Log Settings";
            Load += StartLogSettings_Load;
            GroupBox2.ResumeLayout(false);
            GroupBox2.PerformLayout();
            dialogTableLayoutPanel.ResumeLayout(false);
            ResumeLayout(false);
        }
    }
}
