using System.Xml;
using JetBrains.Annotations;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.TodoExplorer;

namespace SettingsManager.ComponentSettingsManagers {
  /// <summary>
  /// Responsible for managing todo items settings.
  /// </summary>
  internal sealed class TodoItemsSettingsManager : ResharperComponentSettingsManager {
    /// <summary>
    /// Initializes a new instance of the <see cref="TodoItemsSettingsManager"/> class.
    /// </summary>
    public TodoItemsSettingsManager()
      : base("TodoManager", "Todo Items Settings") {
    }

    /// <summary>
    /// Loads the R# settings.
    /// </summary>
    /// <param name="component">The R# component.</param>
    /// <param name="element">The element.</param>
    /// <param name="options">The options.</param>
    public override void LoadSettings(IXmlExternalizableComponent component, XmlElement element, object options) {
      // The settings are read in first, then the to-do manager is told to refresh.
      base.LoadSettings(component, element, options);

      // Without an open solution there is no to-do manager to notify.
      if (SolutionManager.Instance == null || SolutionManager.Instance.CurrentSolution == null) {
        return;
      }

      TodoManager todoManager = TodoManager.GetInstance(SolutionManager.Instance.CurrentSolution);
      // SettingsChanged is called while holding the platform's read lock.
      JetBrains.Application.ReadLockCookie.Execute(() => todoManager.SettingsChanged(true));
    }
  }
}
