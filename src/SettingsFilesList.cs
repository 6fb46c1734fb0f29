using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SettingsManager
{
  internal class SettingsFilesList : UserControl
  {
    #region Implementation

    /// <summary>
    /// Source of all listed files except the shared one; this control is subscribed to its
    /// SettingsFileListChanged only while it is assigned here.
    /// </summary>
    private ResharperSettingsManager _settingsManager;
    /// <summary>
    /// Supplies only the shared file shown at the top. No event is hooked on it, so a change to its
    /// shared file appears only on the next rebuild.
    /// </summary>
    private SolutionSettingsManager _solutionSettingsManager;
    private IContainer components;
    private ListBox _listBox;

    /// <summary>
    /// Re-raises with this control as sender, so owners never see the inner ListBox.
    /// </summary>
    private void ListBoxSelectedIndexChanged(object sender, EventArgs e)
    {
      if (SelectedIndexChanged != null)
      {
        SelectedIndexChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// With no settings manager the list stays empty, even when a solution manager with a shared
    /// file is set.
    /// </summary>
    private void RefreshList()
    {
      _listBox.Items.Clear();

      if (_settingsManager != null)
      {
        // Added before the manager's files, so when present the shared file is always at index 0.
        if (SolutionSettingsManager != null && SolutionSettingsManager.SharedSettingsFile != null)
        {
          _listBox.Items.Add(SolutionSettingsManager.SharedSettingsFile);
        }
        var settingsFiles = _settingsManager.SettingsFiles;
        foreach (var settingsFile in settingsFiles)
        {
          _listBox.Items.Add(settingsFile);
        }
      }

      // Raised after every rebuild so listeners re-read SelectedItem, which is null here because
      // nothing is selected after Clear.
      ListBoxSelectedIndexChanged(this, EventArgs.Empty);
    }

    private delegate void ListRefreshDelegate();

    private void SettingsManagerSettingsFileListChanged(object sender, EventArgs e)
    {
      // Any exception from Invoke is discarded, for example when the control has no window handle
      // yet or has been disposed.
      try
      {
        // Events happens in a different theard, so Invoke is required here.
        var refreshCallback = new ListRefreshDelegate(RefreshList);
        // Invoke blocks the raising thread until RefreshList has finished on the UI thread.
        Invoke(refreshCallback);
      }
      catch
      {
      }
    }

    #endregion

    #region Public interface

    public SettingsFilesList()
    {
      InitializeComponent();
      // No manager is set yet, so this yields an empty list and a SelectedIndexChanged with a null
      // selection.
      RefreshList();
    }

    public event EventHandler SelectedIndexChanged;

    public SettingsFile SelectedItem
    {
      // Null when nothing is selected.
      get { return _listBox.SelectedItem as SettingsFile; }
      set { _listBox.SelectedItem = value; }
    }

    public ResharperSettingsManager SettingsManager
    {
      get { return _settingsManager; }
      set
      {
        // The old manager is unsubscribed before the swap; assigning the same instance again
        // leaves exactly one handler attached.
        if (_settingsManager != null)
        {
          _settingsManager.SettingsFileListChanged -= SettingsManagerSettingsFileListChanged;
        }
        _settingsManager = value;
        if (_settingsManager != null)
        {
          _settingsManager.SettingsFileListChanged += SettingsManagerSettingsFileListChanged;
        }
        RefreshList();
      }
    }

    public SolutionSettingsManager SolutionSettingsManager
    {
      get { return _solutionSettingsManager; }
      set
      {
        _solutionSettingsManager = value;
        RefreshList();
      }
    }

    #endregion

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

      // The settings manager outlives this control, so its list-changed event lets go of it here.
      if (disposing && _settingsManager != null)
      {
        _settingsManager.SettingsFileListChanged -= SettingsManagerSettingsFileListChanged;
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
      _listBox = new ListBox();
      SuspendLayout();
      // 
      // _listBox
      // 
      _listBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _listBox.FormattingEnabled = true;
      _listBox.Location = new Point(3, 3);
      _listBox.Name = "_listBox";
      _listBox.Size = new Size(271, 251);
      _listBox.TabIndex = 0;
      _listBox.SelectedIndexChanged += ListBoxSelectedIndexChanged;
      // 
      // SettingsFilesList
      // 
      AutoScaleDimensions = new SizeF(6F, 13F);
      AutoScaleMode = AutoScaleMode.Font;
      Controls.Add(_listBox);
      Name = "SettingsFilesList";
      Size = new Size(277, 255);
      ResumeLayout(false);
    }

    #endregion
  }
}
