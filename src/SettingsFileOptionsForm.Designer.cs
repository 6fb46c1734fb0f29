using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SettingsManager
{
    partial class SettingsFileOptionsForm : Form
    {
        IContainer components;
        Button _cancelButton;
        Button _okButton;
        CheckBox _storedInAFileCheckBox;
        CheckBox _absolutePathCheckBox;
        Button _browseButton;
        TextBox _settingsFilePathTextBox;
        CheckBox _autoupdateSettingsCheckBox;
        Label _generalOptionsLabel;
        Label _storedSettingsLabel;
        SettingsGroupsCheckedListBox _settingsGroupsListBox;
        OpenFileDialog _openSettingsFileDialog;
        Button _createExternalFileButton;
        SaveFileDialog _saveFileDialog;
        CheckBox _clearReadOnlyFlag;
        Button _configureSettingsManagerButton;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(SettingsFileOptionsForm));
            _cancelButton = new Button();
            _okButton = new Button();
            _storedInAFileCheckBox = new CheckBox();
            _absolutePathCheckBox = new CheckBox();
            _browseButton = new Button();
            _settingsFilePathTextBox = new TextBox();
            _autoupdateSettingsCheckBox = new CheckBox();
            _generalOptionsLabel = new Label();
            _storedSettingsLabel = new Label();
            _openSettingsFileDialog = new OpenFileDialog();
            _createExternalFileButton = new Button();
            _saveFileDialog = new SaveFileDialog();
            _clearReadOnlyFlag = new CheckBox();
            _settingsGroupsListBox = new SettingsGroupsCheckedListBox();
            _configureSettingsManagerButton = new Button();
            SuspendLayout();
            // 
            // _cancelButton
            // 
            _cancelButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _cancelButton.DialogResult = DialogResult.Cancel;
            _cancelButton.Location = new Point(460, 445);
            _cancelButton.Name = "_cancelButton";
            _cancelButton.Size = new Size(75, 23);
            _cancelButton.TabIndex = 0;
            _cancelButton.Text = "&Cancel";
            _cancelButton.UseVisualStyleBackColor = true;
            // 
            // _okButton
            // 
            _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            _okButton.Location = new Point(379, 445);
            _okButton.Name = "_okButton";
            _okButton.Size = new Size(75, 23);
            _okButton.TabIndex = 1;
            _okButton.Text = "&Ok";
            _okButton.UseVisualStyleBackColor = true;
            _okButton.Click += OnOkButtonClick;
            // 
            // _storedInAFileCheckBox
            // 
            _storedInAFileCheckBox.AutoSize = true;
            _storedInAFileCheckBox.Location = new Point(12, 80);
            _storedInAFileCheckBox.Name = "_storedInAFileCheckBox";
            _storedInAFileCheckBox.Size = new Size(193, 17);
            _storedInAFileCheckBox.TabIndex = 42;
            _storedInAFileCheckBox.Text = "Store R# settings in an external file:";
            _storedInAFileCheckBox.UseVisualStyleBackColor = true;
            _storedInAFileCheckBox.CheckedChanged += OnStoredInAFileCheckBoxCheckedChanged;
            // 
            // _absolutePathCheckBox
            // 
            _absolutePathCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _absolutePathCheckBox.AutoSize = true;
            _absolutePathCheckBox.Location = new Point(12, 129);
            _absolutePathCheckBox.Name = "_absolutePathCheckBox";
            _absolutePathCheckBox.Size = new Size(91, 17);
            _absolutePathCheckBox.TabIndex = 41;
            _absolutePathCheckBox.Text = "Absolute path";
            _absolutePathCheckBox.UseVisualStyleBackColor = true;
            _absolutePathCheckBox.CheckedChanged += OnAbsolutePathCheckBoxCheckedChanged;
            // 
            // _browseButton
            // 
            _browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _browseButton.Location = new Point(379, 100);
            _browseButton.Name = "_browseButton";
            _browseButton.Size = new Size(75, 24);
            _browseButton.TabIndex = 40;
            _browseButton.Text = "&Browse...";
            _browseButton.UseVisualStyleBackColor = true;
            _browseButton.Click += OnBrowseButtonClick;
            // 
            // _settingsFilePathTextBox
            // 
            _settingsFilePathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _settingsFilePathTextBox.Location = new Point(12, 103);
            _settingsFilePathTextBox.Name = "_settingsFilePathTextBox";
            _settingsFilePathTextBox.ReadOnly = true;
            _settingsFilePathTextBox.Size = new Size(361, 20);
            _settingsFilePathTextBox.TabIndex = 39;
            // 
            // _autoupdateSettingsCheckBox
            // 
            _autoupdateSettingsCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _autoupdateSettingsCheckBox.AutoSize = true;
            _autoupdateSettingsCheckBox.Checked = true;
            _autoupdateSettingsCheckBox.CheckState = CheckState.Checked;
            _autoupdateSettingsCheckBox.Location = new Point(12, 34);
            _autoupdateSettingsCheckBox.Name = "_autoupdateSettingsCheckBox";
            _autoupdateSettingsCheckBox.Size = new Size(449, 17);
            _autoupdateSettingsCheckBox.TabIndex = 38;
            _autoupdateSettingsCheckBox.Text = "Update common settings automatically (spell-check dictionaries, abbreviation lists and etc)";
            _autoupdateSettingsCheckBox.UseVisualStyleBackColor = true;
            _autoupdateSettingsCheckBox.CheckedChanged += OnCheckBoxCheckedChanged;
            // 
            // _generalOptionsLabel
            // 
            _generalOptionsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _generalOptionsLabel.AutoEllipsis = true;
            _generalOptionsLabel.AutoSize = true;
            _generalOptionsLabel.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.World);
            _generalOptionsLabel.Location = new Point(12, 9);
            _generalOptionsLabel.Name = "_generalOptionsLabel";
            _generalOptionsLabel.Size = new Size(97, 15);
            _generalOptionsLabel.TabIndex = 46;
            _generalOptionsLabel.Text = "General Options";
            // 
            // _storedSettingsLabel
            // 
            _storedSettingsLabel.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _storedSettingsLabel.AutoEllipsis = true;
            _storedSettingsLabel.AutoSize = true;
            _storedSettingsLabel.Font = new Font("Segoe UI", 12f, FontStyle.Bold, GraphicsUnit.World);
            _storedSettingsLabel.Location = new Point(12, 158);
            _storedSettingsLabel.Name = "_storedSettingsLabel";
            _storedSettingsLabel.Size = new Size(156, 15);
            _storedSettingsLabel.TabIndex = 47;
            _storedSettingsLabel.Text = "Stored ReSharper Settings";
            // 
            // _openSettingsFileDialog
            // 
            _openSettingsFileDialog.DefaultExt = Properties.Resources.SettingsFileExtension;
            _openSettingsFileDialog.Filter = Properties.Resources.SettingsFileExtensionDialogFilter;
            _openSettingsFileDialog.SupportMultiDottedExtensions = true;
            _openSettingsFileDialog.Title = "Open Settings File";
            // 
            // _createExternalFileButton
            // 
            _createExternalFileButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            _createExternalFileButton.Location = new Point(460, 100);
            _createExternalFileButton.Name = "_createExternalFileButton";
            _createExternalFileButton.Size = new Size(75, 24);
            _createExternalFileButton.TabIndex = 49;
            _createExternalFileButton.Text = "&Create...";
            _createExternalFileButton.UseVisualStyleBackColor = true;
            _createExternalFileButton.Click += OnCreateExternalFileButtonClick;
            // 
            // _saveFileDialog
            // 
            _saveFileDialog.DefaultExt = Properties.Resources.SettingsFileExtension;
            _saveFileDialog.Filter = Properties.Resources.SettingsFileExtensionDialogFilter;
            _saveFileDialog.SupportMultiDottedExtensions = true;
            _saveFileDialog.Title = "Create New Settings File";
            // 
            // _clearReadOnlyFlag
            // 
            _clearReadOnlyFlag.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            _clearReadOnlyFlag.AutoSize = true;
            _clearReadOnlyFlag.Location = new Point(12, 57);
            _clearReadOnlyFlag.Name = "_clearReadOnlyFlag";
            _clearReadOnlyFlag.Size = new Size(277, 17);
            _clearReadOnlyFlag.TabIndex = 50;
            _clearReadOnlyFlag.Text = "Clear read only flag on file updates (TFS compatibility)";
            _clearReadOnlyFlag.UseVisualStyleBackColor = true;
            // 
            // _settingsGroupsListBox
            // 
            _settingsGroupsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            _settingsGroupsListBox.FormattingEnabled = true;
            _settingsGroupsListBox.Location = new Point(12, 205);
            _settingsGroupsListBox.Name = "_settingsGroupsListBox";
            _settingsGroupsListBox.Size = new Size(523, 229);
            _settingsGroupsListBox.TabIndex = 48;
            _settingsGroupsListBox.SelectedIndexChanged += OnSettingsGroupsListBoxSelectedIndexChanged;
            // 
            // _configureSettingsManagerButton
            // 
            _configureSettingsManagerButton.Enabled = false;
            _configureSettingsManagerButton.Location = new Point(12, 176);
            _configureSettingsManagerButton.Name = "_configureSettingsManagerButton";
            _configureSettingsManagerButton.Size = new Size(75, 23);
            _configureSettingsManagerButton.TabIndex = 51;
            _configureSettingsManagerButton.Text = "Configure";
            _configureSettingsManagerButton.UseVisualStyleBackColor = true;
            _configureSettingsManagerButton.Click += OnConfigureSettingsManagerButtonClick;
            // 
            // SettingsFileOptionsForm
            // 
            AcceptButton = _okButton;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = _cancelButton;
            ClientSize = new Size(547, 480);
            Controls.Add(_configureSettingsManagerButton);
            Controls.Add(_clearReadOnlyFlag);
            Controls.Add(_createExternalFileButton);
            Controls.Add(_settingsGroupsListBox);
            Controls.Add(_storedSettingsLabel);
            Controls.Add(_generalOptionsLabel);
            Controls.Add(_storedInAFileCheckBox);
            Controls.Add(_absolutePathCheckBox);
            Controls.Add(_browseButton);
            Controls.Add(_settingsFilePathTextBox);
            Controls.Add(_autoupdateSettingsCheckBox);
            Controls.Add(_okButton);
            Controls.Add(_cancelButton);
            Icon = (Icon)resources.GetObject("$this.Icon");
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "SettingsFileOptionsForm";
            ShowInTaskbar = false;
            Text = "Settings File Options";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
