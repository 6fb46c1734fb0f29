using System;
using System.Drawing;
using System.Windows.Forms;

namespace SettingsManager
{
  /// <summary>
  /// Image indexes of the settings files tree; the information nodes use index 5.
  /// </summary>
  internal enum ImageType
  {
    SharedSettingsFile,
    GlobalSettingsFile,
    GreenBullet,
    GrayBullet
  }

  /// <summary>
  /// The tree form of SettingsFilesList: the open solution's shared settings files, nearest first,
  /// then the personal files, each with its information nodes.
  /// </summary>
  internal sealed class SettingsFilesTree : UserControl
  {
    private readonly TreeView _treeView = new TreeView();
    private ResharperSettingsManager _settingsManager;
    private SolutionSettingsManager _solutionSettingsManager;

    public SettingsFilesTree()
    {
      // Blank placeholder images, one for each image index the nodes use.
      var imageList = new ImageList();
      for (var index = 0; index <= 5; index++)
      {
        imageList.Images.Add(new Bitmap(16, 16));
      }

      _treeView.ImageList = imageList;
      _treeView.Dock = DockStyle.Fill;
      _treeView.HideSelection = false;
      _treeView.AfterSelect += TreeViewAfterSelect;
      Controls.Add(_treeView);
    }

    public event EventHandler SelectedIndexChanged;

    /// <summary>
    /// The file of the selected node; information nodes carry their file in Tag as well.
    /// </summary>
    public SettingsFile SelectedItem
    {
      get { return _treeView.SelectedNode == null ? null : _treeView.SelectedNode.Tag as SettingsFile; }
    }

    public ResharperSettingsManager SettingsManager
    {
      get { return _settingsManager; }
      set
      {
        if (_settingsManager != null)
        {
          _settingsManager.SettingsFileListChanged -= SettingsChanged;
        }
        _settingsManager = value;
        if (_settingsManager != null)
        {
          _settingsManager.SettingsFileListChanged += SettingsChanged;
        }
        RefreshTree();
      }
    }

    public SolutionSettingsManager SolutionSettingsManager
    {
      get { return _solutionSettingsManager; }
      set
      {
        if (_solutionSettingsManager != null)
        {
          _solutionSettingsManager.SharedSettingsChanged -= SettingsChanged;
        }
        _solutionSettingsManager = value;
        if (_solutionSettingsManager != null)
        {
          _solutionSettingsManager.SharedSettingsChanged += SettingsChanged;
        }
        RefreshTree();
      }
    }

    private void RefreshTree()
    {
      _treeView.Nodes.Clear();

      if (_settingsManager != null)
      {
        if (_solutionSettingsManager != null)
        {
          for (var file = _solutionSettingsManager.SharedSettingsFile; file != null; file = file.ParentSettingsFile)
          {
            _treeView.Nodes.Add(new SettingsFileTreeNode(file));
          }
        }

        foreach (var file in _settingsManager.SettingsFiles)
        {
          _treeView.Nodes.Add(new SettingsFileTreeNode(file));
        }
      }

      TreeViewAfterSelect(this, EventArgs.Empty);
    }

    private void SettingsChanged(object sender, EventArgs e)
    {
      try
      {
        // The events come from file watchers on other threads.
        Invoke(new MethodInvoker(RefreshTree));
      }
      catch
      {
      }
    }

    private void TreeViewAfterSelect(object sender, EventArgs e)
    {
      if (SelectedIndexChanged != null)
      {
        SelectedIndexChanged(this, EventArgs.Empty);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        SettingsManager = null;
        SolutionSettingsManager = null;
      }

      base.Dispose(disposing);
    }
  }
}
