/*
 * Registers a "Settings Manager" page under Tools that serves as the parent of the Settings
 * Sharing page; it has no content of its own and always accepts OK and validation.
 */
using System.Windows.Forms;
using JetBrains.UI.Options;

namespace SettingsManager
{
  [OptionsPage(_id, "Settings Manager", "SettingsManager.SettingsPageIcon.png", ParentId = "Tools")]
  public sealed class SettingsManagerOptionsPage : UserControl, IOptionsPage
  {
    private const string _id = "SettingsManagerOptionsPage";
    #region IOptionsPage Members

    /// <summary>
    /// Null: the page supplies no control of its own.
    /// </summary>
    public Control Control
    {
      get { return null; }
    }

    public string Id
    {
      get { return _id; }
    }

    public bool OnOk()
    {
      return true;
    }

    public bool ValidatePage()
    {
      return true;
    }

    #endregion
  }
}
