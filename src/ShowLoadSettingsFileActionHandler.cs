using System.Linq;
using JetBrains.ActionManagement;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Daemon;
using JetBrains.Util;
using System.Windows.Forms;

namespace SettingsManager
{
    [ActionHandler("RSM.LoadSettingsFile")]
    internal class ShowLoadSettingsFileActionHandler : IActionHandler
    {
        public void Execute(IDataContext context, DelegateExecute nextExecute)
        {
            var settingsManager = ResharperSettingsManager.Instance;
            using (var selector = new SettingsSelector { SettingsManager = settingsManager })
            {
                DialogResult result = selector.ShowDialog();
                SettingsFile selectedFile = selector.SelectedFile;

                // A selection made without pressing OK is ignored, and so is OK without a selected
                // file.
                if (result == DialogResult.OK && selectedFile != null)
                {
                    var solution = context.GetData(DataConstants.SOLUTION);
                    if (solution != null)
                    {
                        var solutionSettingsManager = SolutionSettingsManager.GetInstance(solution);
                        // Only shared modes prompt; in the personal-data mode the file loads
                        // without asking.
                        if (solutionSettingsManager.SettingsSharingMode != SettingsSharingMode.UserPersonalData)
                        {
                            bool isConfirmed = JetBrains.Util.MessageBox.ShowYesNo(
								"Are you sure you want to override the shared solution settings " +
								"with the settings from the selected file?",
                                "Override Shared Settings?", selector.Handle);

                            if (!isConfirmed)
                            {
                                // Declining loads nothing and skips invalidation.
                                return;
                            }
                        }
                    }

                    selectedFile.LoadResharperSettings(selector.SelectedSettingsManagers);

                    // With no open solution the settings still load, but no daemon is invalidated.
                    if (solution != null)
                    {
                        Daemon.GetInstance(solution).Invalidate();
                    }
                }
            }
        }

        public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
        {
            // Returns false when no settings files are known; nextUpdate is never consulted.
            return ResharperSettingsManager.Instance.SettingsFiles.Any();
        }
    }
}
