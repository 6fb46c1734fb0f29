/*
 * Edits a SettingsFile through a modal dialog. The constructor copies the file's flags, external
 * path, selected managers and per-manager options into the controls and a private dictionary, and
 * nothing goes back until Ok is clicked. Browse and Create fill the path text, and
 * UpdateSettingsFilePath then rewrites it as absolute or relative to the settings file's
 * directory, following the checkbox. Selecting a manager in the list loads that manager's own
 * options form, and Configure edits that manager's entry in the dictionary. Ok copies everything
 * back and saves the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using SettingsManager.ComponentSettingsManagers;
using JetBrains.Util;
using MessageBox = JetBrains.Util.MessageBox;

namespace SettingsManager
{
    internal sealed partial class SettingsFileOptionsForm
    {
        readonly SettingsFile _settingsFile;
        bool _isNewExternalFileCreated;
        /// <summary>
        /// Options form of the currently selected manager, or null; it is disposed and replaced on
        /// each list selection change.
        /// </summary>
        SettingsManagerOptionsForm _settingsManagerOptionsForm;
        /// <summary>
        /// Working copy of the per-manager options, keyed by component tag name, so Cancel leaves
        /// the settings file's own dictionary unchanged.
        /// </summary>
        Dictionary<string, object> _settingsManagersOptions;

        public SettingsFileOptionsForm([NotNull]SettingsFile settingsFile)
        {
            _settingsFile = settingsFile;

            InitializeComponent();

            // Assigned after InitializeComponent so the stored values override the designer state,
            // which starts with auto-update checked.
            _autoupdateSettingsCheckBox.Checked = settingsFile.AutoUpdateCommonSettings;
            _clearReadOnlyFlag.Checked = settingsFile.ClearReadOnlyFlagOnUpdates;

            var settingsFilePath = settingsFile.ExternalSettingsContainerFilePath;
            _settingsGroupsListBox.SelectedSettingsManagers = settingsFile.SettingsManagers;
            if (settingsFilePath != null)
            {
                // Checking fires UpdateControls through CheckedChanged; the absolute box is set
                // before the text, so its handler still sees an empty path and skips conversion.
                _storedInAFileCheckBox.Checked = true;
                _absolutePathCheckBox.Checked = settingsFilePath.IsAbsolute;
                _settingsFilePathTextBox.Text = settingsFilePath.FullPath;
            }

            _settingsManagersOptions = _settingsFile.SettingsManagersOptions.ToDictionary(p => p.Key, p => p.Value);

            // Needed when there is no external file: no CheckedChanged fired, so the path buttons
            // would keep their designer default of enabled.
            UpdateControls();
        }

        void OnAbsolutePathCheckBoxCheckedChanged ([NotNull]object sender, [NotNull]EventArgs e)
        {
            // There is nothing to convert until a path has been chosen or loaded.
            if (string.IsNullOrEmpty(_settingsFilePathTextBox.Text))
                return;

            UpdateSettingsFilePath();
        }

        void OnBrowseButtonClick ([NotNull]object sender, [NotNull]EventArgs e)
        {
            var dialogResult = _openSettingsFileDialog.ShowDialog(this);
            if (dialogResult != DialogResult.OK)
                return;

            _settingsFilePathTextBox.Text = _openSettingsFileDialog.FileName;
            _isNewExternalFileCreated = false;
            UpdateSettingsFilePath();
        }

        void OnCheckBoxCheckedChanged([NotNull]object sender, [NotNull]EventArgs e)
        {
            UpdateControls();
        }

        void OnConfigureSettingsManagerButtonClick ([NotNull]object sender, [NotNull]EventArgs e)
        {
            // Returns if there is no options form or no manager is selected.
            if (_settingsManagerOptionsForm == null || _settingsGroupsListBox.SelectedSettingsManager == null)
                return;

            // A manager with no stored entry passes null to its form.
            object options = null;
            string componentTagName = _settingsGroupsListBox.SelectedSettingsManager.ComponentTagName;
            if (_settingsManagersOptions.ContainsKey(componentTagName))
            {
                options = _settingsManagersOptions[componentTagName];
            }
            _settingsManagerOptionsForm.Options = options;

            var dialogResult = _settingsManagerOptionsForm.ShowDialog(this);
            if (dialogResult != DialogResult.OK)
                return;

            // When the form hands back null options, the entry is removed rather than stored as a
            // null value.
            if (_settingsManagerOptionsForm.Options == null)
            {
                _settingsManagersOptions.Remove(componentTagName);
            }
            else
            {
                _settingsManagersOptions[componentTagName] = _settingsManagerOptionsForm.Options;
            }
        }

        void OnCreateExternalFileButtonClick ([NotNull]object sender, [NotNull]EventArgs e)
        {
            var dialogResult = _saveFileDialog.ShowDialog(this);
            if (dialogResult != DialogResult.OK)
                return;

            _settingsFilePathTextBox.Text = _saveFileDialog.FileName;
            _isNewExternalFileCreated = true;
            UpdateSettingsFilePath();

        }

        void OnOkButtonClick ([NotNull]object sender, [NotNull]EventArgs e)
        {
            _settingsFile.AutoUpdateCommonSettings = _autoupdateSettingsCheckBox.Checked;
            _settingsFile.ClearReadOnlyFlagOnUpdates = _clearReadOnlyFlag.Checked;
            if (_storedInAFileCheckBox.Checked)
            {
                var settingsFilePath = _settingsFilePathTextBox.Text;
                if (string.IsNullOrEmpty(settingsFilePath))
                {
                    MessageBox.ShowError("Invalid external settings file path.", "Error", Handle);
                    // Returns before DialogResult is set, so the dialog stays open for another
                    // path.
                    return;
                }

                _settingsFile.ExternalSettingsContainerFilePath = new FileSystemPath(settingsFilePath);
            }
            else
            {
                _settingsFile.ExternalSettingsContainerFilePath = null;
            }
            _settingsFile.SettingsManagers = _settingsGroupsListBox.SelectedSettingsManagers;
            // The file's dictionary is cleared and refilled, so the file keeps its own instance
            // but with the edited entries.
            _settingsFile.SettingsManagersOptions.Clear();
            foreach (var pair in _settingsManagersOptions)
            {
                _settingsFile.SettingsManagersOptions.Add(pair.Key, pair.Value);
            }
            _settingsFile.SaveContents();

            // Only a file made here with Create triggers this; a file picked with Browse skips it.
            if (_storedInAFileCheckBox.Checked && _isNewExternalFileCreated)
            {
                var sharedSettingsFile = _settingsFile as SharedSettingsFile;
                if (sharedSettingsFile != null)
                {
                    sharedSettingsFile.SaveResharperSettings(false);
                }
                else
                {
                    _settingsFile.SaveResharperSettings();
                }
            }

            // The Ok button has no DialogResult of its own, so the dialog closes only here and the
            // early return above can keep it open.
            DialogResult = DialogResult.OK;
        }

        void OnSettingsGroupsListBoxSelectedIndexChanged([NotNull]object sender, [NotNull]EventArgs e)
        {
            if (_settingsManagerOptionsForm != null)
            {
                // Each selection gets a fresh form from the manager, so the previous form is
                // disposed first.
                _settingsManagerOptionsForm.Dispose();
                _settingsManagerOptionsForm = null;
            }

            IComponentSettingsManager selectedSettingsManager = _settingsGroupsListBox.SelectedSettingsManager;
            if (selectedSettingsManager != null)
            {
                _settingsManagerOptionsForm = selectedSettingsManager.GetOptionsForm();
            }
            // Configure is usable only when the selected manager supplies an options form.
            _configureSettingsManagerButton.Enabled = _settingsManagerOptionsForm != null;
        }

        void OnStoredInAFileCheckBoxCheckedChanged([NotNull]object sender, [NotNull]EventArgs e)
        {
            UpdateControls();
        }

        void UpdateControls()
        {
            // The path text box is always read-only; only the two buttons and the absolute
            // checkbox follow the external-file checkbox.
            bool controlsEnabled = _storedInAFileCheckBox.Checked;
            _browseButton.Enabled = controlsEnabled;
            _createExternalFileButton.Enabled = controlsEnabled;
            _absolutePathCheckBox.Enabled = controlsEnabled;
        }

        void UpdateSettingsFilePath()
        {
            // For a settings file in directory D and the text sub\x, checking gives D combined
            // with sub\x, while text that is already absolute is left unchanged.
            if (_absolutePathCheckBox.Checked)
            {
                var settingsFilePath = new FileSystemPath(_settingsFilePathTextBox.Text);
                if (settingsFilePath.IsAbsolute)
                    return;
                var absolutePath = _settingsFile.Path.Directory.Combine(settingsFilePath);
                _settingsFilePathTextBox.Text = absolutePath.FullPath;
            }
            else
            {
                var settingsFilePath = new FileSystemPath(_settingsFilePathTextBox.Text);
                // Unchecking rewrites the path relative to the settings file's directory, the
                // reverse of the branch above.
                FileSystemPath relativeSettingsFilePath = settingsFilePath.ConvertToRelativePath(_settingsFile.Path.Directory);
                _settingsFilePathTextBox.Text = relativeSettingsFilePath.FullPath;
            }
        }
    }
}
