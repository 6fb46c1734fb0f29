using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using JetBrains.ProjectModel;
using JetBrains.UI.Options;
using JetBrains.IDE;

namespace SettingsManager {
	[OptionsPage(_id, "Settings Manager", "SettingsManager.SettingsPageIcon.png", ParentId = "Tools")]
	public class SettingsPage : UserControl, IOptionsPage {
		const string _id = "SettingsManagerPage";
		/// <summary>
		/// Working copy that the page edits; the global instance changes only when OnOk copies
		/// these values back.
		/// </summary>
		readonly ResharperSettingsManager _settingsManager;
		readonly IOptionsDialog _optionsUI;
		IContainer components;
		Button _addButton;
		Button _browseButton;
		Button _removeButton;
		SaveFileDialog _saveSettingsFileDialog;
		FolderBrowserDialog _settingsFolderBrowserDialog;
		TextBox _settingsFolderTextBox;
		SettingsFilesList _settingsListBox;
		Button _updateButton;
		RadioButton _notSharedRadioButton;
		RadioButton _sharedRadioButton;
		RadioButton _sharedPerSolutionRadioButton;
		SettingsFileComboBox _defaultSettingFileComboBox;

		public SettingsPage(IOptionsDialog optionsUI) {
			_optionsUI = optionsUI;
			InitializeComponent();
			var resharperSettingsManager = ResharperSettingsManager.Instance;
			_settingsManager = new ResharperSettingsManager();
			_settingsManager.Init();
			// Runs after Init, so the values copied from the global instance override whatever
			// Init left in the copy.
			ConfigureSettingsManager(resharperSettingsManager, _settingsManager);
			// Assigning Text fires SettingsFolderTextBoxTextChanged, which writes the same path
			// back into the copy and calls UpdateControls.
			_settingsFolderTextBox.Text = _settingsManager.SettingsFolderPath;
			_saveSettingsFileDialog.InitialDirectory = _settingsManager.SettingsFolderPath;
			_settingsListBox.SettingsManager = _settingsManager;
			_defaultSettingFileComboBox.SettingsManager = _settingsManager;
			_defaultSettingFileComboBox.SelectedFilePath = _settingsManager.DefaultSettingsFile;
			// Not shared is checked in InitializeComponent, so it stays selected unless the
			// solution's mode is one of the two shared modes.
			if(CurrentSolution != null) {
				var solutionSettingsManager = SolutionSettingsManager.GetInstance(CurrentSolution);
				if(solutionSettingsManager.SettingsSharingMode == SettingsSharingMode.SharedPerSolution) {
					_sharedPerSolutionRadioButton.Checked = true;
				}
				if(solutionSettingsManager.SettingsSharingMode == SettingsSharingMode.Shared) {
					_sharedRadioButton.Checked = true;
				}
			}
			UpdateControls();
		}

		#region IOptionsPage Members

		public Control Control {
			get { return this; }
		}

		public string Id {
			get { return _id; }
		}

		/// <summary>
		/// Returns null when there is no dialog or data context, which disables the sharing radio
		/// buttons.
		/// </summary>
		ISolution CurrentSolution {
			get {
				if(_optionsUI == null || _optionsUI.DataContext == null) {
					return null;
				}
				return _optionsUI.DataContext.GetData(DataConstants.SOLUTION);
			}
		}

		public bool OnOk() {
			// An empty string is stored when no default file is selected in the combo box.
			_settingsManager.DefaultSettingsFile = _defaultSettingFileComboBox.SelectedFile != null ? _defaultSettingFileComboBox.SelectedFile.Path.FullPath : string.Empty;
			var resharperSettingsManager = ResharperSettingsManager.Instance;
			ConfigureSettingsManager(_settingsManager, resharperSettingsManager);
			if(CurrentSolution != null) {
				var solutionSettingsManager = SolutionSettingsManager.GetInstance(CurrentSolution);
				var settingsSharingMode = GetSettingsSharingMode();
				// If the mode is unchanged, only the shared file is refreshed; otherwise assigning
				// the new mode is left to handle the switch.
				if(solutionSettingsManager.SettingsSharingMode == settingsSharingMode) {
					solutionSettingsManager.UpdateSharedSettingsFile();
				}
				else {
					solutionSettingsManager.SettingsSharingMode = settingsSharingMode;
				}
			}
			return true;
		}

		public bool ValidatePage() {
			return true;
		}

		#endregion

		/// <summary>
		/// Copies one way only; the constructor passes global-to-copy and OnOk passes
		/// copy-to-global.
		/// </summary>
		static void ConfigureSettingsManager(ResharperSettingsManager sourceSettingsManager, ResharperSettingsManager destinationSettingsManager) {
			destinationSettingsManager.SettingsFolderPath = sourceSettingsManager.SettingsFolderPath;
			destinationSettingsManager.UpdateSettingsAutomatically = sourceSettingsManager.UpdateSettingsAutomatically;
			destinationSettingsManager.DefaultSettingsFile = sourceSettingsManager.DefaultSettingsFile;
		}

		void AddButtonClick(object sender, EventArgs e) {
			var dialogResult = _saveSettingsFileDialog.ShowDialog(this);
			if(dialogResult != DialogResult.OK) {
				return;
			}
			// The dialog has already asked before overwriting, and Create refuses an existing file.
			File.Delete(_saveSettingsFileDialog.FileName);
			var settings = SettingsFile.Create(_saveSettingsFileDialog.FileName);
			settings.SaveResharperSettings();
			UpdateControls();
		}

		void BrowseButtonClick(object sender, EventArgs e) {
			var dialogResult = _settingsFolderBrowserDialog.ShowDialog();
			if(dialogResult == DialogResult.OK) {
				_settingsFolderTextBox.Text = _settingsFolderBrowserDialog.SelectedPath;
			}
		}

		SettingsSharingMode GetSettingsSharingMode() {
			if(_sharedPerSolutionRadioButton.Checked) {
				return SettingsSharingMode.SharedPerSolution;
			}
			if(_sharedRadioButton.Checked) {
				return SettingsSharingMode.Shared;
			}
			return SettingsSharingMode.NotShared;
		}

		/// <summary>
		/// Remove is enabled only when the list has a selection, so SelectedItem is expected to be
		/// non-null here.
		/// </summary>
		void RemoveButtonClick(object sender, EventArgs e) {
			var dialogResult = MessageBox.Show("Are you sure you want to remove selected settings?", "Confirm Remove", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
			if(dialogResult != DialogResult.Yes) {
				return;
			}
			SettingsFile selectedSetting = _settingsListBox.SelectedItem;
			File.Delete(selectedSetting.Path.FullPath);
			UpdateControls();
		}

		/// <summary>
		/// The text box is read-only, so only the constructor and the Browse dialog change it; each
		/// change retargets the working copy and the save dialog's start folder.
		/// </summary>
		void SettingsFolderTextBoxTextChanged(object sender, EventArgs e) {
			var text = _settingsFolderTextBox.Text;
			_settingsManager.SettingsFolderPath = text;
			_saveSettingsFileDialog.InitialDirectory = text;
			UpdateControls();
		}

		void SettingsListBoxSelectedIndexChanged(object sender, EventArgs e) {
			UpdateControls();
		}

		void UpdateButtonClick(object sender, EventArgs e) {
			// Overwrites the selected file with the current settings; the button is disabled while
			// nothing is selected.
			_settingsListBox.SelectedItem.SaveResharperSettings();
		}

		void UpdateControls() {
			var hasSelectedItem = _settingsListBox.SelectedItem != null;
			_removeButton.Enabled = hasSelectedItem;
			_updateButton.Enabled = hasSelectedItem;
			var hasCurrentSolution = CurrentSolution != null;
			_notSharedRadioButton.Enabled = hasCurrentSolution;
			_sharedRadioButton.Enabled = hasCurrentSolution;
			_sharedPerSolutionRadioButton.Enabled = hasCurrentSolution;
		}

		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		void InitializeComponent() {
			_browseButton = new Button();
			_settingsFolderTextBox = new TextBox();
			_notSharedRadioButton = new RadioButton();
			_sharedRadioButton = new RadioButton();
			_sharedPerSolutionRadioButton = new RadioButton();
			_updateButton = new Button();
			_removeButton = new Button();
			_addButton = new Button();
			_settingsFolderBrowserDialog = new FolderBrowserDialog();
			_saveSettingsFileDialog = new SaveFileDialog();
			_defaultSettingFileComboBox = new SettingsFileComboBox();
			_settingsListBox = new SettingsFilesList();
			var settingsFolderGroupBox = new GroupBox();
			var settingsGroupBox = new GroupBox();
			var defaultSettingsFileLabel = new Label();
			var sharingLabel = new Label();
			settingsFolderGroupBox.SuspendLayout();
			settingsGroupBox.SuspendLayout();
			SuspendLayout();
			// settings folder group box
			settingsFolderGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			settingsFolderGroupBox.Controls.Add(_browseButton);
			settingsFolderGroupBox.Controls.Add(_settingsFolderTextBox);
			settingsFolderGroupBox.Location = new Point(4, 4);
			settingsFolderGroupBox.Name = "_settingsFolderGroupBox";
			settingsFolderGroupBox.Size = new Size(551, 54);
			settingsFolderGroupBox.TabIndex = 0;
			settingsFolderGroupBox.TabStop = false;
			settingsFolderGroupBox.Text = "Settings Folder:";
			// browse button
			_browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			_browseButton.Location = new Point(470, 18);
			_browseButton.Name = "_browseButton";
			_browseButton.Size = new Size(75, 23);
			_browseButton.TabIndex = 2;
			_browseButton.Text = "&Browse...";
			_browseButton.UseVisualStyleBackColor = true;
			_browseButton.Click += BrowseButtonClick;
			// settings folder text box
			_settingsFolderTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			_settingsFolderTextBox.Location = new Point(7, 20);
			_settingsFolderTextBox.Name = "_settingsFolderTextBox";
			_settingsFolderTextBox.ReadOnly = true;
			_settingsFolderTextBox.Size = new Size(457, 20);
			_settingsFolderTextBox.TabIndex = 1;
			_settingsFolderTextBox.TextChanged += SettingsFolderTextBoxTextChanged;
			// settings group box
			settingsGroupBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			settingsGroupBox.Controls.Add(_defaultSettingFileComboBox);
			settingsGroupBox.Controls.Add(defaultSettingsFileLabel);
			settingsGroupBox.Controls.Add(sharingLabel);
			settingsGroupBox.Controls.Add(_notSharedRadioButton);
			settingsGroupBox.Controls.Add(_sharedRadioButton);
			settingsGroupBox.Controls.Add(_sharedPerSolutionRadioButton);
			settingsGroupBox.Controls.Add(_updateButton);
			settingsGroupBox.Controls.Add(_settingsListBox);
			settingsGroupBox.Controls.Add(_removeButton);
			settingsGroupBox.Controls.Add(_addButton);
			settingsGroupBox.Location = new Point(4, 65);
			settingsGroupBox.Name = "_settingsGroupBox";
			settingsGroupBox.Size = new Size(551, 410);
			settingsGroupBox.TabIndex = 3;
			settingsGroupBox.TabStop = false;
			settingsGroupBox.Text = "Available Settings:";
			// default settings file label
			defaultSettingsFileLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			defaultSettingsFileLabel.AutoSize = true;
			defaultSettingsFileLabel.Location = new Point(7, 253);
			defaultSettingsFileLabel.Name = "label2";
			defaultSettingsFileLabel.Size = new Size(99, 13);
			defaultSettingsFileLabel.TabIndex = 12;
			defaultSettingsFileLabel.Text = "Default settings file:";
			// sharing label
			sharingLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			sharingLabel.AutoEllipsis = true;
			sharingLabel.AutoSize = true;
			sharingLabel.Location = new Point(7, 293);
			sharingLabel.Name = "label1";
			sharingLabel.Size = new Size(226, 13);
			sharingLabel.TabIndex = 5;
			sharingLabel.Text = "Settngs sharing for current solution and scope:";
			// not shared radio button
			_notSharedRadioButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_notSharedRadioButton.AutoSize = true;
			_notSharedRadioButton.Checked = true;
			_notSharedRadioButton.Location = new Point(10, 312);
			_notSharedRadioButton.Name = "_notSharedRadioButton";
			_notSharedRadioButton.Size = new Size(77, 17);
			_notSharedRadioButton.TabIndex = 6;
			_notSharedRadioButton.TabStop = true;
			_notSharedRadioButton.Text = "&Not shared";
			_notSharedRadioButton.UseVisualStyleBackColor = true;
			// shared radio button
			_sharedRadioButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_sharedRadioButton.AutoSize = true;
			_sharedRadioButton.Location = new Point(10, 335);
			_sharedRadioButton.Name = "_sharedRadioButton";
			_sharedRadioButton.Size = new Size(119, 17);
			_sharedRadioButton.TabIndex = 7;
			_sharedRadioButton.Text = "&Shared across team";
			_sharedRadioButton.UseVisualStyleBackColor = true;
			// shared per solution radio button
			_sharedPerSolutionRadioButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_sharedPerSolutionRadioButton.AutoSize = true;
			_sharedPerSolutionRadioButton.Location = new Point(10, 358);
			_sharedPerSolutionRadioButton.Name = "_sharedPerSolutionRadioButton";
			_sharedPerSolutionRadioButton.Size = new Size(179, 17);
			_sharedPerSolutionRadioButton.TabIndex = 8;
			_sharedPerSolutionRadioButton.Text = "Shared across team, &per solution";
			_sharedPerSolutionRadioButton.UseVisualStyleBackColor = true;
			// update button
			_updateButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_updateButton.Location = new Point(173, 381);
			_updateButton.Name = "_updateButton";
			_updateButton.Size = new Size(75, 23);
			_updateButton.TabIndex = 11;
			_updateButton.Text = "&Update";
			_updateButton.UseVisualStyleBackColor = true;
			_updateButton.Click += UpdateButtonClick;
			// remove button
			_removeButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_removeButton.Location = new Point(92, 381);
			_removeButton.Name = "_removeButton";
			_removeButton.Size = new Size(75, 23);
			_removeButton.TabIndex = 10;
			_removeButton.Text = "&Remove";
			_removeButton.UseVisualStyleBackColor = true;
			_removeButton.Click += RemoveButtonClick;
			// add button
			_addButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_addButton.Location = new Point(10, 381);
			_addButton.Name = "_addButton";
			_addButton.Size = new Size(75, 23);
			_addButton.TabIndex = 9;
			_addButton.Text = "&Add...";
			_addButton.UseVisualStyleBackColor = true;
			_addButton.Click += AddButtonClick;
			// settings folder browser dialog
			_settingsFolderBrowserDialog.Description = "Select Settings Location";
			// save settings file dialog
			_saveSettingsFileDialog.DefaultExt = Properties.Resources.SettingsFileExtension;
			_saveSettingsFileDialog.Filter = Properties.Resources.SettingsFileExtensionDialogFilter;
			_saveSettingsFileDialog.SupportMultiDottedExtensions = true;
			_saveSettingsFileDialog.Title = "Create New Settings File";
			// default settings file combo box
			_defaultSettingFileComboBox.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			_defaultSettingFileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
			_defaultSettingFileComboBox.FormattingEnabled = true;
			_defaultSettingFileComboBox.Location = new Point(10, 269);
			_defaultSettingFileComboBox.Name = "_defaultSettingFileComboBox";
			_defaultSettingFileComboBox.SelectedFile = null;
			_defaultSettingFileComboBox.SettingsManager = null;
			_defaultSettingFileComboBox.Size = new Size(238, 21);
			_defaultSettingFileComboBox.TabIndex = 13;
			// settings list box
			_settingsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_settingsListBox.Location = new Point(7, 20);
			_settingsListBox.Name = "_settingsListBox";
			_settingsListBox.SelectedItem = null;
			_settingsListBox.SettingsManager = null;
			_settingsListBox.Size = new Size(538, 230);
			_settingsListBox.TabIndex = 4;
			_settingsListBox.SelectedIndexChanged += SettingsListBoxSelectedIndexChanged;
			// settings page
			AutoScaleMode = AutoScaleMode.Inherit;
			AutoScroll = true;
			AutoSize = true;
			AutoSizeMode = AutoSizeMode.GrowAndShrink;
			Controls.Add(settingsGroupBox);
			Controls.Add(settingsFolderGroupBox);
			Name = "SettingsPage";
			Size = new Size(558, 478);
			settingsFolderGroupBox.ResumeLayout(false);
			settingsFolderGroupBox.PerformLayout();
			settingsGroupBox.ResumeLayout(false);
			settingsGroupBox.PerformLayout();
			ResumeLayout(false);
		}
	}

	/// <summary>
	/// Pairs a settings file name with a solution name; this file has no code that reads or writes
	/// it.
	/// </summary>
	public class DefaultSolutionSettingsFile {
		public string SettingsFileName { get; set; }

		public string SolutionName { get; set; }
	}
}
