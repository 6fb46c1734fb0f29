using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.Annotations;
using JetBrains.IDE;
using JetBrains.UI.CommonDialogs;
using JetBrains.Util;
using SettingsManager.ComponentSettingsManagers;
using MessageBox = JetBrains.Util.MessageBox;

namespace SettingsManager
{
  internal sealed class ManageSettingsForm : Form
  {
    #region Fields

    private System.ComponentModel.IContainer components;
    private SettingsFilesTree _settingsFilesTree;
    private Button _okButton;
    private ToolStrip _toolStrip;
    private ToolStripDropDownButton _addFileButton;
    private ToolStripButton _deleteFileButton;
    private ToolStripSplitButton _loadFileSplitButton;
    private ToolStripMenuItem _loadAdvancedToolStripMenuItem;
    private ToolStripSeparator toolStripSeparator1;
    private ToolStripButton _saveButton;
    private ToolStripMenuItem _addPersonalSettingsMenuItem;
    private ToolStripMenuItem _addSolutionSettingsMenuItem;
    private ToolStripMenuItem _addGlobalSettingsMenuItem;
    private FolderBrowserDialog _folderBrowserDialog;
    private ToolStripButton _configureButton;

    private readonly IDataContext _dataContext;

    /// <summary>
    /// Static, so these are shared by every instance in the process. OnClosed records the last
    /// bounds and the next constructor reapplies them. Both stay null until a form has closed once.
    /// </summary>
    private static Point? _location;
    private static Size? _size;

    /// <summary>
    /// Null until the SettingsManager setter runs. The solution manager stays null when no solution
    /// is open, which disables the solution and global add items and turns both monitoring helpers
    /// into no-ops.
    /// </summary>
    private ResharperSettingsManager _settingsManager;
    private SolutionSettingsManager _solutionSettingsManager;

    #endregion

    #region Constructors and Destructors

    /// <summary>
    /// UpdateControls runs here before any manager is assigned, so Add and every file action start
    /// disabled until the setter runs.
    /// </summary>
    public ManageSettingsForm([NotNull] IDataContext dataContext)
    {
      _dataContext = dataContext;
      InitializeComponent();

      if (_location != null)
        Location = _location.Value;

      if (_size != null)
        Size = _size.Value;

      UpdateControls();
    }
    #endregion

    #region Properties

    /// <summary>
    /// Write-only property. The tree gets the same manager instances this form uses, so the tree's
    /// SelectedItem and the form's actions refer to one set of files.
    /// </summary>
    public ResharperSettingsManager SettingsManager
    {
      set
      {
        _settingsManager = value;
        _settingsFilesTree.SettingsManager = value;
        _settingsFilesTree.Focus();

        _settingsManager.GetSettingsFiles();

        var solution = _dataContext.GetData(DataConstants.SOLUTION);
        if (solution != null)
        {
          _solutionSettingsManager = SolutionSettingsManager.GetInstance(solution);
          // Auto-load stays off for the life of the dialog. OnClosed restores it only when a
          // solution manager was obtained here.
          _solutionSettingsManager.AutoLoadResharperSettings = false;

          _settingsFilesTree.SolutionSettingsManager = _solutionSettingsManager;
        }

        // This recomputes button states now that the managers are known.
        UpdateControls();
      }
    }

    private bool IsSharedSettingsFileSelected
    {
      get { return SelectedFile is SharedSettingsFile; }
    }

    private SettingsFile SelectedFile
    {
      get { return _settingsFilesTree.SelectedItem; }
    } 
    #endregion

    #region Windows Form Designer generated code

    protected override void Dispose(bool disposing)
    {
      if (disposing && components != null)
        components.Dispose();

      base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
      var resources = new System.ComponentModel.ComponentResourceManager(typeof(ManageSettingsForm));
      _okButton = new Button();
      _toolStrip = new ToolStrip();
      _addFileButton = new ToolStripDropDownButton();
      _addPersonalSettingsMenuItem = new ToolStripMenuItem();
      _addSolutionSettingsMenuItem = new ToolStripMenuItem();
      _addGlobalSettingsMenuItem = new ToolStripMenuItem();
      _deleteFileButton = new ToolStripButton();
      toolStripSeparator1 = new ToolStripSeparator();
      _saveButton = new ToolStripButton();
      _loadFileSplitButton = new ToolStripSplitButton();
      _loadAdvancedToolStripMenuItem = new ToolStripMenuItem();
      _configureButton = new ToolStripButton();
      _settingsFilesTree = new SettingsFilesTree();
      _folderBrowserDialog = new FolderBrowserDialog();
      _toolStrip.SuspendLayout();
      SuspendLayout();
      // 
      // _okButton
      // 
      _okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      _okButton.DialogResult = DialogResult.OK;
      _okButton.Location = new Point(387, 259);
      _okButton.Name = "_okButton";
      _okButton.Size = new Size(75, 23);
      _okButton.TabIndex = 2;
      _okButton.Text = "OK";
      _okButton.UseVisualStyleBackColor = true;
      // 
      // _toolStrip
      // 
      _toolStrip.GripStyle = ToolStripGripStyle.Hidden;
      _toolStrip.Items.AddRange(new ToolStripItem[]
                                  {
                                    _addFileButton, _deleteFileButton, toolStripSeparator1, _saveButton,
                                    _loadFileSplitButton, _configureButton
                                  });
      _toolStrip.Location = new Point(0, 0);
      _toolStrip.Name = "_toolStrip";
      _toolStrip.Size = new Size(474, 25);
      _toolStrip.Stretch = true;
      _toolStrip.TabIndex = 4;
      _toolStrip.Text = "toolStrip1";
      // 
      // _addFileButton
      // 
      _addFileButton.DropDownItems.AddRange(new ToolStripItem[]
                                              {
                                                _addPersonalSettingsMenuItem, _addSolutionSettingsMenuItem,
                                                _addGlobalSettingsMenuItem
                                              });
      _addFileButton.Image = global::SettingsManager.Properties.Resources.AddFileIcon;
      _addFileButton.ImageTransparentColor = Color.Magenta;
      _addFileButton.Name = "_addFileButton";
      _addFileButton.Size = new Size(58, 22);
      _addFileButton.Text = "&Add";
      _addFileButton.ToolTipText = "Add a settings file";
      // 
      // _addPersonalSettingsMenuItem
      // 
      _addPersonalSettingsMenuItem.Name = "_addPersonalSettingsMenuItem";
      _addPersonalSettingsMenuItem.Size = new Size(164, 22);
      _addPersonalSettingsMenuItem.Text = "Personal Settings";
      _addPersonalSettingsMenuItem.ToolTipText = "Add new settings file to the personal settings folder.";
      _addPersonalSettingsMenuItem.Click += OnAddPersonalFileButtonClick;
      // 
      // _addSolutionSettingsMenuItem
      // 
      _addSolutionSettingsMenuItem.Name = "_addSolutionSettingsMenuItem";
      _addSolutionSettingsMenuItem.Size = new Size(164, 22);
      _addSolutionSettingsMenuItem.Text = "Solution Settings";
      _addSolutionSettingsMenuItem.ToolTipText = "Create shared settings file for the current solution";
      _addSolutionSettingsMenuItem.Click += OnAddSolutionSettingsMenuItemClick;
      // 
      // _addGlobalSettingsMenuItem
      // 
      _addGlobalSettingsMenuItem.Name = "_addGlobalSettingsMenuItem";
      _addGlobalSettingsMenuItem.Size = new Size(164, 22);
      _addGlobalSettingsMenuItem.Text = "Global Settings";
      _addGlobalSettingsMenuItem.ToolTipText = "Create shared settings file at the specified location";
      _addGlobalSettingsMenuItem.Click += OnAddGlobalSettingsMenuItemClick;
      // 
      // _deleteFileButton
      // 
      _deleteFileButton.Image = global::SettingsManager.Properties.Resources.DeleteFileIcon;
      _deleteFileButton.ImageTransparentColor = Color.Magenta;
      _deleteFileButton.Name = "_deleteFileButton";
      _deleteFileButton.Size = new Size(70, 22);
      _deleteFileButton.Text = "&Remove";
      _deleteFileButton.ToolTipText = "Remove the selected settings file";
      _deleteFileButton.Click += DeleteFileButtonClick;
      // 
      // toolStripSeparator1
      // 
      toolStripSeparator1.Name = "toolStripSeparator1";
      toolStripSeparator1.Size = new Size(6, 25);
      // 
      // _saveButton
      // 
      _saveButton.Image = global::SettingsManager.Properties.Resources.SaveFileIcon;
      _saveButton.ImageTransparentColor = Color.Magenta;
      _saveButton.Name = "_saveButton";
      _saveButton.Size = new Size(127, 22);
      _saveButton.Text = "&Update R# Settings";
      _saveButton.ToolTipText = "Save current R# settings to the selected file";
      _saveButton.Click += SaveButtonClick;
      // 
      // _loadFileSplitButton
      // 
      _loadFileSplitButton.DropDownItems.AddRange(new ToolStripItem[] { _loadAdvancedToolStripMenuItem });
      _loadFileSplitButton.Image = global::SettingsManager.Properties.Resources.LoadFileIcon;
      _loadFileSplitButton.ImageTransparentColor = Color.Magenta;
      _loadFileSplitButton.Name = "_loadFileSplitButton";
      _loadFileSplitButton.Size = new Size(127, 22);
      _loadFileSplitButton.Text = "&Load R# Settings";
      _loadFileSplitButton.ToolTipText = "Load R# settings from the selected file";
      _loadFileSplitButton.ButtonClick += LoadFileButtonClick;
      // 
      // _loadAdvancedToolStripMenuItem
      // 
      _loadAdvancedToolStripMenuItem.Name = "_loadAdvancedToolStripMenuItem";
      _loadAdvancedToolStripMenuItem.Size = new Size(152, 22);
      _loadAdvancedToolStripMenuItem.Text = "&Advanced...";
      _loadAdvancedToolStripMenuItem.ToolTipText = "Load specific R# settings from the selected file";
      _loadAdvancedToolStripMenuItem.Click += LoadAdvancedMenuItemClick;
      // 
      // _configureButton
      // 
      _configureButton.Image = global::SettingsManager.Properties.Resources.ConfigureSettingsFile;
      _configureButton.ImageTransparentColor = Color.Magenta;
      _configureButton.Name = "_configureButton";
      _configureButton.Size = new Size(80, 22);
      _configureButton.Text = "&Configure";
      _configureButton.Click += OnConfigureButtonClick;
      // 
      // _settingsFilesTree
      // 
      _settingsFilesTree.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _settingsFilesTree.Location = new Point(0, 28);
      _settingsFilesTree.Name = "_settingsFilesTree";
      _settingsFilesTree.SettingsManager = null;
      _settingsFilesTree.Size = new Size(474, 225);
      _settingsFilesTree.SolutionSettingsManager = null;
      _settingsFilesTree.TabIndex = 0;
      _settingsFilesTree.SelectedIndexChanged += SettingsFilesListSelectedIndexChanged;
      // 
      // _folderBrowserDialog
      // 
      _folderBrowserDialog.Description = "Select Global Settings File Folder";
      _folderBrowserDialog.ShowNewFolderButton = false;
      // 
      // ManageSettingsForm
      // 
      AcceptButton = _okButton;
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      CancelButton = _okButton;
      ClientSize = new Size(474, 294);
      Controls.Add(_toolStrip);
      Controls.Add(_okButton);
      Controls.Add(_settingsFilesTree);
      Icon = (Icon)resources.GetObject("$this.Icon");
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "ManageSettingsForm";
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Manage Settings";
      _toolStrip.ResumeLayout(false);
      _toolStrip.PerformLayout();
      ResumeLayout(false);
      PerformLayout();
    }

    #endregion

    #region Methods

    /// <summary>
    /// Bounds are stored before the early return, so they are remembered even when no solution is
    /// open.
    /// </summary>
    protected override void OnClosed([NotNull] EventArgs e)
    {
      _location = Location;
      _size = Size;

      if (_solutionSettingsManager == null)
        return;

      _solutionSettingsManager.AutoLoadResharperSettings = true;
    }

    /// <summary>
    /// Only a SharedSettingsFile adds its ParentSettingsFile chain; any other file lists just its
    /// own name. Example: shared file A with parent B, whose parent is C, gives
    /// "message\nA,\nB,\nC\n\nconfirmation".
    /// </summary>
    private static string GetSaveLoadSettingsConfirmationMessage(
      [NotNull] SettingsFile settingsFile, [NotNull] string message, [NotNull] string confirmationText)
    {
      message = message + "\n" + settingsFile.DisplayName;
      var sharedSettingsFile = settingsFile as SharedSettingsFile;
      if (sharedSettingsFile != null)
      {
        sharedSettingsFile = sharedSettingsFile.ParentSettingsFile;
        while (sharedSettingsFile != null)
        {
          message = message + ",\n" + sharedSettingsFile.DisplayName;
          sharedSettingsFile = sharedSettingsFile.ParentSettingsFile;
        }
      }

      message = message + "\n\n" + confirmationText;
      return message;
    }

    /// <summary>
    /// Settings are written only when the options dialog returns OK and the file has no
    /// ExternalSettingsContainerFilePath. Shared files use the overload taking false. Monitoring is
    /// re-enabled whether or not anything was saved.
    /// </summary>
    private void ConfigureFileAndSaveResharperSettings([NotNull] SettingsFile settingsFile)
    {
      DisableFileSystemMonitoring();

      DialogResult result = ConfigureSettingsFile(settingsFile);

      if (result == DialogResult.OK && settingsFile.ExternalSettingsContainerFilePath == null)
      {
        var sharedSettingsFile = settingsFile as SharedSettingsFile;
        if (sharedSettingsFile != null)
        {
          sharedSettingsFile.SaveResharperSettings(false);
        }
        else
        {
          settingsFile.SaveResharperSettings();
        }
      }
      
      EnableFileSystemMonitoring();
    }

    /// <summary>
    /// Re-enabling is done by asking the solution manager to reload its settings.
    /// </summary>
    private void EnableFileSystemMonitoring()
    {
      if (_solutionSettingsManager == null)
        return;

      _solutionSettingsManager.ReloadSettings();
    }

    private void DisableFileSystemMonitoring()
    {
      if (_solutionSettingsManager != null)
        _solutionSettingsManager.DisableFileSystemMonitoring();
    }

    /// <summary>
    /// The options form is disposed as soon as ShowDialog returns, and its result is passed back to
    /// the caller.
    /// </summary>
    private DialogResult ConfigureSettingsFile([NotNull] SettingsFile settingsFile)
    {
      using (var dialog = new SettingsFileOptionsForm(settingsFile))
        return dialog.ShowDialog(this);
    }

    /// <summary>
    /// The button is disabled while nothing is selected, so SelectedItem is non-null here. Only the
    /// file on disk is deleted; this handler does not touch the tree or the managers.
    /// </summary>
    private void DeleteFileButtonClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      bool isConfirmed = MessageBox.ShowYesNo("Are you sure you want to remove the selected settings file?",
        "Confirm Remove", Handle);

      if (!isConfirmed)
        return;

      SettingsFile settingsFile = _settingsFilesTree.SelectedItem;
      File.Delete(settingsFile.Path.FullPath);
    }

    /// <summary>
    /// The folder must be the solution directory or one of its ancestors. For a solution in C:\a\b,
    /// both C:\a\b and C:\a pass, while C:\a\b\c and D:\x are rejected. The folder also must not
    /// already hold a global settings file. Each failure shows an error and returns false.
    /// </summary>
    private bool IsValidGlobalSettingsPathSelected()
    {
      var solutionDirectory = new FileSystemPath(_solutionSettingsManager.Solution.SolutionFilePath.Directory.FullPath);
      var selectedPath = new FileSystemPath(_folderBrowserDialog.SelectedPath);

      if (solutionDirectory != selectedPath &&
          !solutionDirectory.GetParentDirectories().Contains(selectedPath))
      {
        MessageBox.ShowError(
          "Invalid folder selected: the global settings file will be unaccessible by the current solution.", "Error",
          Handle);
        return false;
      }

      var path = Path.Combine(_folderBrowserDialog.SelectedPath, SharedSettingsFile.GlobalSettingsFileName);
      if (File.Exists(path))
      {
        MessageBox.ShowError("The global settings file already exists at the specified folder.", "Error", Handle);
        return false;
      }

      return true;
    }

    /// <summary>
    /// Only Cancel aborts. Any other result loads the managers the user picked in the dialog.
    /// </summary>
    private void LoadAdvancedMenuItemClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      using (var dialog = new LoadSettingsOptionsDialog())
      {
        DialogResult result = dialog.ShowDialog(this);
        if (result == DialogResult.Cancel)
          return;

        LoadSettings(dialog.SelectedSettingsManagers);
      }
    }

    private void LoadFileButtonClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      // A plain click loads every component settings manager.
      LoadSettings(_settingsManager.ComponentSettingsManagers);
    }

    private void LoadSettings(
      [NotNull] IEnumerable<IComponentSettingsManager> selectedSettingsManagers)
    {
      string title = "Load selected settings?";
      string message = "The following settings file(s) will be loaded:";
      string confirmationText = "Are you sure you want to continue?";


      // With a solution shared file present and a non-shared file selected, the prompt is reworded
      // to warn that shared solution settings will be overridden.
      if (_solutionSettingsManager != null && !IsSharedSettingsFileSelected && _solutionSettingsManager.SharedSettingsFile != null)
      {
        title = "Override Shared Settings?";
        confirmationText = "Are you sure you want to override the shared solution settings with the settings from the selected file(s)?";
      }

      message = GetSaveLoadSettingsConfirmationMessage(SelectedFile, message, confirmationText);

      bool isConfirmed = MessageBox.ShowYesNo(message, title, Handle);

      if (!isConfirmed)
        return;

      bool result = SelectedFile.LoadResharperSettings(selectedSettingsManagers);

      // The success message appears only when LoadResharperSettings returns true. A false result
      // shows nothing here.
      if (result)
        MessageBox.ShowInfo("The file was successfully loaded.", "Settings Loaded", Handle);
    }

    private void OnAddGlobalSettingsMenuItemClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      if (_solutionSettingsManager == null)
        return;

      // The browser opens at the solution directory, which is itself a valid choice for
      // IsValidGlobalSettingsPathSelected.
      _folderBrowserDialog.SelectedPath = _solutionSettingsManager.Solution.SolutionFilePath.Directory.FullPath;

      DialogResult result = _folderBrowserDialog.ShowDialog(this);

      if (result != DialogResult.OK)
        return;

      if (!IsValidGlobalSettingsPathSelected())
        return;

      var path = Path.Combine(_folderBrowserDialog.SelectedPath, SharedSettingsFile.GlobalSettingsFileName);
      SharedSettingsFile settingsFile = SharedSettingsFile.Create(_solutionSettingsManager.Solution, path);

      ConfigureFileAndSaveResharperSettings(settingsFile);
    }

    private void OnAddPersonalFileButtonClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      // The prompt runs this check on the entered name: it returns an error message, or null to
      // accept. Names are compared with SettingsFile.Name before the extension is added, and any
      // character from Path.GetInvalidFileNameChars is rejected.
      Func<string, string> validationFunc = value =>
                                              {
                                                if (_settingsManager.SettingsFiles.
                                                    Where(f => f.Name == value).
                                                    Any())
                                                  return
                                                    "A personal settings file with the same name already exists.";

                                                char[] fileNameInvalidChars = Path.GetInvalidFileNameChars();
                                                if (value.ToCharArray().Where(
                                                  c => fileNameInvalidChars.Contains(c)).Any())
                                                  return
                                                    "The specified file name contains invalid characters.";

                                                return null;
                                              };

      using (var form = new PromptWinForm("New Personal Settings File", "File name:", "Personal", validationFunc))
      {
        DialogResult result = form.ShowDialog(this);

        if (result != DialogResult.OK)
          return;

        // For example, an input of "Team" becomes "Team." plus the resource extension, placed in
        // SettingsFolderPath.
        string name = string.Format(CultureInfo.InvariantCulture, "{0}.{1}", form.Value,
          Properties.Resources.SettingsFileExtension);

        name = Path.Combine(_settingsManager.SettingsFolderPath, name);
        SettingsFile file = SettingsFile.Create(name);

        ConfigureFileAndSaveResharperSettings(file);

        // This is the only add path that refreshes button states afterwards.
        UpdateControls();
      }
    }

    private void OnAddSolutionSettingsMenuItemClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      if (_solutionSettingsManager == null)
        return;

      // The shared file is created for the solution with a null path, unlike the global case,
      // which passes an explicit folder path.
      var file = SharedSettingsFile.Create(_solutionSettingsManager.Solution, null);
      ConfigureFileAndSaveResharperSettings(file);
    }

    /// <summary>
    /// The options dialog result is ignored. Nothing is saved here; monitoring is only paused while
    /// the dialog is open.
    /// </summary>
    private void OnConfigureButtonClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      SettingsFile settingsFile = SelectedFile;
      if (settingsFile == null)
        return;

      DisableFileSystemMonitoring();

      ConfigureSettingsFile(settingsFile);

      EnableFileSystemMonitoring();
    }

    private void SaveButtonClick([NotNull] object sender, [NotNull] EventArgs e)
    {
      SettingsFile file = _settingsFilesTree.SelectedItem;
      if (file == null)
        return;

      string message = GetSaveLoadSettingsConfirmationMessage(file,
        "The following settings file(s) will be updated:", "Are you sure you want to continue?");

      bool isConfirmed = MessageBox.ShowYesNo(message,
        "Update selected settings?", Handle);

      if (!isConfirmed)
        return;

      // Monitoring stays off while the chain is written, so no reload reads a file half written.
      DisableFileSystemMonitoring();

      bool result = file.SaveResharperSettings();

      EnableFileSystemMonitoring();

      // The confirmation appears only when SaveResharperSettings returns true, after monitoring
      // has already been re-enabled.
      if (result)
        MessageBox.ShowInfo("The file was successfully updated.", "Success", Handle);
    }

    private void SettingsFilesListSelectedIndexChanged([NotNull] object sender, [NotNull] EventArgs e)
    {
      UpdateControls();
    }

    /// <summary>
    /// Add Solution Settings stays enabled when a solution exists and either has no shared file or
    /// its shared file is global.
    /// </summary>
    private void UpdateControls()
    {
      bool isSettingsFileSelected = SelectedFile != null;

      _deleteFileButton.Enabled = isSettingsFileSelected;
      _saveButton.Enabled = isSettingsFileSelected;
      _loadFileSplitButton.Enabled = isSettingsFileSelected;
      _configureButton.Enabled = isSettingsFileSelected;

      _addFileButton.Enabled = _settingsManager != null;
      _addPersonalSettingsMenuItem.Enabled = _settingsManager != null && _settingsManager.IsSettingsFolderValid;
      _addGlobalSettingsMenuItem.Enabled = _solutionSettingsManager != null;
      _addSolutionSettingsMenuItem.Enabled = _solutionSettingsManager != null &&
        (_solutionSettingsManager.SharedSettingsFile == null || _solutionSettingsManager.SharedSettingsFile.IsGlobal);
    }
    #endregion
  }
}
