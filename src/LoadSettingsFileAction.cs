/*
 * Shows a settings-selection dialog and, when the user confirms with a file chosen, loads the
 * selected settings from that file, then asks the solution's daemon to re-analyse. The action is
 * enabled only while at least one settings file is known.
 */
using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Daemon;
using JetBrains.Util;

namespace SettingsManager
{
  [ActionHandler("SettingsManager.LoadSettingsFile")]
  class LoadSettingsFileAction : IActionHandler
  {
    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var settingsManager = ResharperSettingsManager.Instance;

      var selector = new SettingsSelector();
      selector.SettingsManager = settingsManager;
      var result = selector.ShowDialog();
      var selectedFile = selector.SelectedFile;

      // Cancelling, or confirming with no file chosen, leaves the settings unchanged.
      if (result == System.Windows.Forms.DialogResult.OK && selectedFile != null)
      {
        selectedFile.LoadResharperSettings(selector.SelectedSettingsManagers);
        //Force a redraw to apply the severity changes
        ISolution solution = context.GetData<ISolution>(JetBrains.IDE.DataConstants.SOLUTION);
        // With no solution open there is nothing to re-analyse, so only the load takes effect.
        if (solution != null)
        {
          Daemon.GetInstance(solution).InvalidateAll();
        }
      }
      selector.Dispose();
		}

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return ResharperSettingsManager.Instance.SettingsFiles.Any();
    }
  }
}
