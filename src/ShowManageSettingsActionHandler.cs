using JetBrains.ActionManagement;

namespace SettingsManager
{
  /// <summary>
  /// Menu action that opens the Manage Settings dialog for the action's data context.
  /// </summary>
  [ActionHandler("RSM.ManageSettings")]
  internal class ShowManageSettingsActionHandler : IActionHandler
  {
    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      using (var form = new ManageSettingsForm(context) { SettingsManager = ResharperSettingsManager.Instance })
      {
        form.ShowDialog();
      }
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      return true;
    }
  }
}
