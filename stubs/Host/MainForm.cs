// Stand-in for ReSharper inside Visual Studio: the main window, whose menu offers the plug-in's
// actions by id and the Options dialog.
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.IDE;
using JetBrains.ProjectModel;

namespace SettingsManager.Host
{
  internal sealed class MainForm : Form
  {
    private readonly Assembly _plugin;

    public MainForm(Assembly plugin)
    {
      _plugin = plugin;
      Text = "Settings Manager Host";
      ClientSize = new Size(640, 400);

      var menu = new MenuStrip();
      var commands = new ToolStripMenuItem("&ReSharper");
      foreach (var type in plugin.GetTypes().Where(t => t.IsDefined(typeof(ActionHandlerAttribute), false)).OrderBy(t => t.Name))
      {
        var handler = (IActionHandler)Activator.CreateInstance(type, true);
        var item = new ToolStripMenuItem(type.GetCustomAttribute<ActionHandlerAttribute>().ActionId);
        item.Click += (sender, e) => handler.Execute(CreateDataContext(), () => { });
        item.Tag = handler;
        commands.DropDownItems.Add(item);
      }
      commands.DropDownItems.Add(new ToolStripSeparator());
      commands.DropDownItems.Add("&Options...", null, (sender, e) => ShowOptions());
      commands.DropDownOpening += (sender, e) => UpdateCommands(commands);
      menu.Items.Add(commands);
      MainMenuStrip = menu;

      var solution = SolutionManager.Instance.CurrentSolution;
      Controls.Add(new Label
      {
        Dock = DockStyle.Fill,
        TextAlign = ContentAlignment.MiddleCenter,
        Text = solution == null ? "No solution is open." : "Solution: " + solution.SolutionFilePath.FullPath
      });
      Controls.Add(menu);
    }

    private static IDataContext CreateDataContext()
    {
      return new DataContext().Add(DataConstants.SOLUTION, SolutionManager.Instance.CurrentSolution);
    }

    private static void UpdateCommands(ToolStripMenuItem commands)
    {
      foreach (var item in commands.DropDownItems.OfType<ToolStripMenuItem>().Where(i => i.Tag is IActionHandler))
        item.Enabled = ((IActionHandler)item.Tag).Update(CreateDataContext(), new ActionPresentation { Text = item.Text }, () => true);
    }

    private void ShowOptions()
    {
      using (var dialog = new OptionsDialog(_plugin, CreateDataContext()))
        dialog.ShowDialog(this);
    }
  }
}
