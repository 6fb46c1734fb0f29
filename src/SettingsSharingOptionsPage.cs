/*
 * Edits how the current solution shares its settings: whether sharing is on, whether common
 * settings update automatically, and an optional external settings file whose path is shown
 * relative to the solution folder or as an absolute path. The constructor loads the solution's
 * current shared settings file into the check boxes, then UpdateControls shows either the content
 * panel or the no-solution banner and enables dependent controls. Path edits go through the Browse
 * dialog and UpdateSettingsFilePath. OnOk builds a new shared settings file from the controls and
 * turns sharing on or off. The solution is looked up from the dialog's data context on every
 * access.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.Util;
using JetBrains.UI.Options;
using SettingsManager.Properties;

namespace SettingsManager
{
  [OptionsPage(_id, "Settings Sharing", "SettingsManager.SettingsSharingPageIcon.png", ParentId = "SettingsManagerOptionsPage")]
  public sealed class SettingsSharingOptionsPage : UserControl, IOptionsPage
  {
    private const string _id = "SettingsManagerSettingsSharingPage";
    /// <summary>
    /// Provides the current solution through its data context; when it is null the page behaves as
    /// if no solution is loaded.
    /// </summary>
    private readonly IOptionsDialog _optionsUI;

    /// <summary>
    /// True only while the constructor loads saved values, so setting Checked there opens no file
    /// dialog and does not rewrite the loaded path.
    /// </summary>
    private readonly bool _isInitializing;

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      _contentPanel = new Panel();
      _storedInAFileCheckBox = new CheckBox();
      _absolutePathCheckBox = new CheckBox();
      _browseButton = new Button();
      _settingsFilePathTextBox = new TextBox();
      _autoupdateSettingsCheckBox = new CheckBox();
      _enableSharingCheckBox = new CheckBox();
      _openSettingsFileDialog = new OpenFileDialog();
      _noSolutionLoadedPanel = new NoSolutionLoadedPanel();
      _contentPanel.SuspendLayout();
      SuspendLayout();
      // 
      // _contentPanel
      // 
      _contentPanel.Controls.Add(_storedInAFileCheckBox);
      _contentPanel.Controls.Add(_absolutePathCheckBox);
      _contentPanel.Controls.Add(_browseButton);
      _contentPanel.Controls.Add(_settingsFilePathTextBox);
      _contentPanel.Controls.Add(_autoupdateSettingsCheckBox);
      _contentPanel.Controls.Add(_enableSharingCheckBox);
      _contentPanel.Dock = DockStyle.Fill;
      _contentPanel.Location = new Point(0, 0);
      _contentPanel.Name = "_contentPanel";
      _contentPanel.Size = new Size(558, 478);
      _contentPanel.TabIndex = 24;
      // 
      // _storedInAFileCheckBox
      // 
      _storedInAFileCheckBox.AutoSize = true;
      _storedInAFileCheckBox.Location = new Point(6, 50);
      _storedInAFileCheckBox.Name = "_storedInAFileCheckBox";
      _storedInAFileCheckBox.Size = new Size(96, 17);
      _storedInAFileCheckBox.TabIndex = 37;
      _storedInAFileCheckBox.Text = "Stored in a file:";
      _storedInAFileCheckBox.UseVisualStyleBackColor = true;
      _storedInAFileCheckBox.CheckedChanged += StoredInAFileCheckBoxCheckedChanged;
      // 
      // _absolutePathCheckBox
      // 
      _absolutePathCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _absolutePathCheckBox.AutoSize = true;
      _absolutePathCheckBox.Location = new Point(6, 73);
      _absolutePathCheckBox.Name = "_absolutePathCheckBox";
      _absolutePathCheckBox.Size = new Size(91, 17);
      _absolutePathCheckBox.TabIndex = 34;
      _absolutePathCheckBox.Text = "Absolute path";
      _absolutePathCheckBox.UseVisualStyleBackColor = true;
      _absolutePathCheckBox.CheckedChanged += AbsolutePathCheckBoxCheckedChanged;
      // 
      // _browseButton
      // 
      _browseButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
      _browseButton.Location = new Point(480, 47);
      _browseButton.Name = "_browseButton";
      _browseButton.Size = new Size(75, 24);
      _browseButton.TabIndex = 33;
      _browseButton.Text = "&Browse...";
      _browseButton.UseVisualStyleBackColor = true;
      _browseButton.Click += BrowseButtonClick;
      // 
      // _settingsFilePathTextBox
      // 
      _settingsFilePathTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _settingsFilePathTextBox.Location = new Point(111, 48);
      _settingsFilePathTextBox.Name = "_settingsFilePathTextBox";
      _settingsFilePathTextBox.ReadOnly = true;
      _settingsFilePathTextBox.Size = new Size(363, 20);
      _settingsFilePathTextBox.TabIndex = 32;
      // 
      // _autoupdateSettingsCheckBox
      // 
      _autoupdateSettingsCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _autoupdateSettingsCheckBox.AutoSize = true;
      _autoupdateSettingsCheckBox.Location = new Point(6, 27);
      _autoupdateSettingsCheckBox.Name = "_autoupdateSettingsCheckBox";
      _autoupdateSettingsCheckBox.Size = new Size(449, 17);
      _autoupdateSettingsCheckBox.TabIndex = 29;
      _autoupdateSettingsCheckBox.Text = "Update common settings automatically (spell-check dictionaries, abbreviation lists and etc)";
      _autoupdateSettingsCheckBox.UseVisualStyleBackColor = true;
      _autoupdateSettingsCheckBox.CheckedChanged += CheckBoxCheckedChanged;
      // 
      // _enableSharingCheckBox
      // 
      _enableSharingCheckBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _enableSharingCheckBox.AutoSize = true;
      _enableSharingCheckBox.Location = new Point(6, 3);
      _enableSharingCheckBox.Name = "_enableSharingCheckBox";
      _enableSharingCheckBox.Size = new Size(225, 17);
      _enableSharingCheckBox.TabIndex = 28;
      _enableSharingCheckBox.Text = "Enable settings sharing for current solution";
      _enableSharingCheckBox.UseVisualStyleBackColor = true;
      _enableSharingCheckBox.CheckedChanged += CheckBoxCheckedChanged;
      // 
      // _openSettingsFileDialog
      // 
      _openSettingsFileDialog.CheckFileExists = false;
      _openSettingsFileDialog.DefaultExt = Resources.SettingsFileExtension;
      _openSettingsFileDialog.Filter = Resources.SettingsFileExtensionDialogFilter;
      _openSettingsFileDialog.SupportMultiDottedExtensions = true;
      _openSettingsFileDialog.Title = "Create New Settings File";
      // 
      // _noSolutionLoadedPanel
      // 
      _noSolutionLoadedPanel.Dock = DockStyle.Fill;
      _noSolutionLoadedPanel.Location = new Point(0, 0);
      _noSolutionLoadedPanel.Name = "_noSolutionLoadedPanel";
      _noSolutionLoadedPanel.Size = new Size(558, 478);
      _noSolutionLoadedPanel.TabIndex = 25;
      // 
      // SettingsSharingOptionsPage
      // 
      AutoScaleMode = AutoScaleMode.Inherit;
      AutoScroll = true;
      AutoSizeMode = AutoSizeMode.GrowAndShrink;
      Controls.Add(_contentPanel);
      Controls.Add(_noSolutionLoadedPanel);
      Name = "SettingsSharingOptionsPage";
      Size = new Size(558, 478);
      _contentPanel.ResumeLayout(false);
      _contentPanel.PerformLayout();
      ResumeLayout(false);
    }

    #endregion

    private System.ComponentModel.IContainer components;

    private System.Windows.Forms.Panel _contentPanel;
    /// <summary>
    /// Shown in place of _contentPanel when no solution is loaded.
    /// </summary>
    private NoSolutionLoadedPanel _noSolutionLoadedPanel;

    private System.Windows.Forms.CheckBox _absolutePathCheckBox;
    private System.Windows.Forms.Button _browseButton;
    private System.Windows.Forms.TextBox _settingsFilePathTextBox;
    private System.Windows.Forms.CheckBox _autoupdateSettingsCheckBox;
    private System.Windows.Forms.CheckBox _enableSharingCheckBox;
    private System.Windows.Forms.CheckBox _storedInAFileCheckBox;
    /// <summary>
    /// CheckFileExists is false, so the user can name a settings file that does not exist yet.
    /// </summary>
    private OpenFileDialog _openSettingsFileDialog;

    public SettingsSharingOptionsPage(IOptionsDialog optionsUI)
    {
      _optionsUI = optionsUI;
      InitializeComponent();

      // Set after InitializeComponent, because the handlers it guards are only wired there.
      _isInitializing = true;
      var settingsManager = SolutionSettingsManager;
      if (settingsManager != null && settingsManager.SharedSettingsFile != null)
      {
        _enableSharingCheckBox.Checked = true;
        _autoupdateSettingsCheckBox.Checked = settingsManager.SharedSettingsFile.AutoUpdateCommonSettings;

        var file = settingsManager.SharedSettingsFile.ExternalSettingsContainerFilePath;
        if (file != null)
        {
          // Fires StoredInAFileCheckBoxCheckedChanged, which returns early because _isInitializing
          // is true.
          _storedInAFileCheckBox.Checked = true;
          _absolutePathCheckBox.Checked = file.IsAbsolute;
          _settingsFilePathTextBox.Text = file.FullPath;
        }
      }
      _isInitializing = false;
      // Needed even when nothing was loaded, because then no CheckedChanged handler ran to set
      // panel visibility.
      UpdateControls();
    }

    public Control Control { get { return this; } }

    public string Id { get { return _id; } }

    private ISolution CurrentSolution
    {
      get
      {
        // Returns null when the dialog, its data context or a loaded solution is missing.
        return _optionsUI == null || _optionsUI.DataContext == null
          ? null
            : _optionsUI.DataContext.GetData(DataConstants.SOLUTION);
      }
    }

    private SolutionSettingsManager SolutionSettingsManager
    {
      get
      {
        return CurrentSolution == null
          ? null
            : SolutionSettingsManager.GetInstance(CurrentSolution);
      }
    }

    /// <summary>
    /// Without a solution nothing is saved and OK is accepted.
    /// </summary>
    public bool OnOk()
    {
      if (CurrentSolution != null)
      {
        var settingsManager = SolutionSettingsManager.GetInstance(CurrentSolution);
        if (_enableSharingCheckBox.Checked)
        {
          // A new object is built on each OK; only the auto-update flag and the optional path come
          // from the controls.
          var file = SharedSettingsFile.Create(settingsManager.Solution);
          file.AutoUpdateCommonSettings = _autoupdateSettingsCheckBox.Checked;
          if (_storedInAFileCheckBox.Checked)
          {
            // The text is saved as shown, so it may be relative to the solution's folder when
            // Absolute path is unchecked.
            file.ExternalSettingsContainerFilePath = new FileSystemPath(_settingsFilePathTextBox.Text);
          }
          // The result of EnableSettingsSharing decides whether OK is accepted.
          return settingsManager.EnableSettingsSharing(file);
        }

        // Sharing unchecked always ends in DisableSettingsSharing and an accepted OK.
        settingsManager.DisableSettingsSharing();
      }

      return true;
    }

    public bool ValidatePage()
    {
      return true;
    }

    /// <summary>
    /// Rewrites the shown path between absolute and relative forms when the user toggles the box.
    /// </summary>
    private void AbsolutePathCheckBoxCheckedChanged(object sender, EventArgs e)
    {
      if (_isInitializing)
      {
        return;
      }
      UpdateSettingsFilePath();
    }

    private void BrowseButtonClick(object sender, EventArgs e)
    {
      GetSettingsFilePath();
    }

    private void CheckBoxCheckedChanged(object sender, EventArgs e)
    {
      UpdateControls();
    }

    /// <summary>
    /// UpdateControls runs first, so control enablement follows the box even during loading or
    /// without a solution. When the user checks the box, the file dialog opens. Cancelling sets
    /// Checked back to false, which re-enters this handler and clears the text. Unchecking by the
    /// user also clears the path.
    /// </summary>
    private void StoredInAFileCheckBoxCheckedChanged(object sender, EventArgs e)
    {
      UpdateControls();
      if (CurrentSolution == null)
      {
        return;
      }
      if (_isInitializing)
      {
        return;
      }

      if (_storedInAFileCheckBox.Checked)
      {
        var dialogResult = GetSettingsFilePath();
        if (dialogResult == DialogResult.OK)
        {
          return;
        }
        _storedInAFileCheckBox.Checked = false;
      }
      _settingsFilePathTextBox.Text = string.Empty;
    }

    /// <summary>
    /// The dialog returns an absolute name, which UpdateSettingsFilePath turns into a relative path
    /// unless Absolute path is checked. The result is returned so the caller can undo the check.
    /// </summary>
    private DialogResult GetSettingsFilePath()
    {
      var dialogResult = _openSettingsFileDialog.ShowDialog();
      if (dialogResult == DialogResult.OK)
      {
        _settingsFilePathTextBox.Text = _openSettingsFileDialog.FileName;
        UpdateSettingsFilePath();
      }

      return dialogResult;
    }

    /// <summary>
    /// The auto-update box and stored-in-a-file box need sharing on; Browse and Absolute path also
    /// need stored-in-a-file checked.
    /// </summary>
    private void UpdateControls()
    {
      var isSolutionLoaded = CurrentSolution != null;
      _contentPanel.Visible = isSolutionLoaded;
      _noSolutionLoadedPanel.Visible = !isSolutionLoaded;
      if (!isSolutionLoaded)
      {
        return;
      }

      var isSharingEnabled = _enableSharingCheckBox.Checked;
      var isStoredInAFile = _storedInAFileCheckBox.Checked;
      _autoupdateSettingsCheckBox.Enabled = isSharingEnabled;
      _storedInAFileCheckBox.Enabled = isSharingEnabled;
      _browseButton.Enabled = isSharingEnabled && isStoredInAFile;
      _absolutePathCheckBox.Enabled = isSharingEnabled && isStoredInAFile;
    }

    /// <summary>
    /// Needs a loaded solution, because CurrentSolution is dereferenced. Example: with the solution
    /// in C:\Work\App and text "Shared\team.settings", checking Absolute path gives
    /// C:\Work\App\Shared\team.settings, and unchecking turns it back into the relative form.
    /// </summary>
    private void UpdateSettingsFilePath()
    {
      var solutionDirectory = CurrentSolution.SolutionFilePath.Directory;
      if (_absolutePathCheckBox.Checked)
      {
        var filePath = new FileSystemPath(_settingsFilePathTextBox.Text);
        // An already absolute path, such as one picked with Browse, is left unchanged.
        if (filePath.IsAbsolute)
        {
          return;
        }

        // Relative text is combined with the solution's folder, as SharedSettingsFile resolves it.
        var absoluteFilePath = solutionDirectory.Combine(filePath);
        _settingsFilePathTextBox.Text = absoluteFilePath.FullPath;
        return;
      }

      // Converts the shown text to a path relative to the solution folder.
      var settingsFilePath = new FileSystemPath(_settingsFilePathTextBox.Text);
      var relativeSettingsFilePath = settingsFilePath.ConvertToRelativePath(solutionDirectory);
      _settingsFilePathTextBox.Text = relativeSettingsFilePath.FullPath;
    }
  }
}
