// Stand-in for ReSharper's Options dialog: the plug-in's options pages as a tree by ParentId. A page
// is created when it is first shown; OK validates every created page and then calls OnOk on each.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.UI.Options;

namespace SettingsManager.Host
{
  internal sealed class OptionsDialog : Form, IOptionsDialog
  {
    private readonly List<IOptionsPage> _pages = new List<IOptionsPage>();
    private readonly TreeView _tree = new TreeView { Dock = DockStyle.Left, Width = 200, HideSelection = false };
    private readonly Panel _pagePanel = new Panel { Dock = DockStyle.Fill, AutoScroll = true };

    public OptionsDialog(Assembly plugin, IDataContext dataContext)
    {
      DataContext = dataContext;
      Text = "Options";
      ClientSize = new Size(800, 540);
      StartPosition = FormStartPosition.CenterParent;
      _tree.ImageList = new ImageList();

      var nodes = new Dictionary<string, TreeNode>();
      var pageTypes = plugin.GetTypes().Where(t => t.IsDefined(typeof(OptionsPageAttribute), false)).ToList();
      foreach (var type in pageTypes)
      {
        var attribute = type.GetCustomAttribute<OptionsPageAttribute>();
        using (var stream = plugin.GetManifestResourceStream(attribute.ImageName))
        {
          if (stream != null)
            _tree.ImageList.Images.Add(attribute.ImageName, Image.FromStream(stream));
        }
        nodes[attribute.Id] = new TreeNode(attribute.Name) { Tag = type, ImageKey = attribute.ImageName, SelectedImageKey = attribute.ImageName };
      }
      foreach (var type in pageTypes)
      {
        var attribute = type.GetCustomAttribute<OptionsPageAttribute>();
        var parentId = attribute.ParentId ?? string.Empty;
        TreeNode parent;
        if (!nodes.TryGetValue(parentId, out parent))
        {
          parent = nodes[parentId] = new TreeNode(parentId);
          _tree.Nodes.Add(parent);
        }
        parent.Nodes.Add(nodes[attribute.Id]);
      }
      _tree.ExpandAll();
      _tree.AfterSelect += (sender, e) => ShowPage(e.Node);

      var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
      var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
      var okButton = new Button { Text = "OK" };
      okButton.Click += (sender, e) => Accept();
      buttons.Controls.Add(cancelButton);
      buttons.Controls.Add(okButton);
      AcceptButton = okButton;
      CancelButton = cancelButton;
      Controls.Add(_pagePanel);
      Controls.Add(_tree);
      Controls.Add(buttons);
    }

    public IDataContext DataContext { get; private set; }

    private void ShowPage(TreeNode node)
    {
      _pagePanel.Controls.Clear();
      var type = node.Tag as Type;
      if (type != null)
      {
        var constructor = type.GetConstructor(new[] { typeof(IOptionsDialog) });
        node.Tag = constructor != null ? constructor.Invoke(new object[] { this }) : Activator.CreateInstance(type);
        _pages.Add((IOptionsPage)node.Tag);
      }
      var page = node.Tag as IOptionsPage;
      if (page != null && page.Control != null)
      {
        page.Control.Dock = DockStyle.Fill;
        _pagePanel.Controls.Add(page.Control);
      }
    }

    private void Accept()
    {
      if (_pages.All(p => p.ValidatePage()) && _pages.Select(p => p.OnOk()).ToList().All(ok => ok))
        DialogResult = DialogResult.OK;
    }

    protected override void Dispose(bool disposing)
    {
      if (disposing)
      {
        foreach (var control in _pages.Select(p => p.Control).OfType<Control>())
          control.Dispose();
      }
      base.Dispose(disposing);
    }
  }
}
