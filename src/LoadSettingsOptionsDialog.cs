/*
 * Shows a checked list of settings groups above OK and Cancel buttons. Each button closes the form
 * with its own DialogResult, and the caller then reads SelectedSettingsManagers, which is passed
 * straight through from the list box.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SettingsManager.ComponentSettingsManagers;

namespace SettingsManager
{
  /// <summary>
  /// Asks which settings groups to load from the selected file.
  /// </summary>
  internal sealed class LoadSettingsOptionsDialog : Form
  {
    private readonly SettingsGroupsCheckedListBox _settingsGroupsListBox = new SettingsGroupsCheckedListBox();

    public LoadSettingsOptionsDialog()
    {
      // Sized before the anchored controls are placed, so they keep their places.
      ClientSize = new Size(304, 275);
      // With the default button width of 75, the buttons end at x 211 and 292, which lines Cancel
      // up with the list box's right edge (12 + 280). Anchoring them bottom-right keeps them in
      // that corner when the form is resized.
      var okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new Point(136, 240), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
      var cancelButton = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 240), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
      _settingsGroupsListBox.Location = new Point(12, 12);
      _settingsGroupsListBox.Size = new Size(280, 220);
      _settingsGroupsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      // One click toggles an item's check instead of first only selecting it.
      _settingsGroupsListBox.CheckOnClick = true;

      Controls.AddRange(new Control[] { _settingsGroupsListBox, okButton, cancelButton });
      // Enter presses OK and Esc presses Cancel, and the button's DialogResult ends ShowDialog.
      AcceptButton = okButton;
      CancelButton = cancelButton;
      MinimizeBox = false;
      MaximizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Load Settings";
    }

    /// <summary>
    /// Keeps no copy of the choice; each read asks the list box, so it reflects the checks as they
    /// stand at that moment.
    /// </summary>
    public IEnumerable<IComponentSettingsManager> SelectedSettingsManagers
    {
      get { return _settingsGroupsListBox.SelectedSettingsManagers; }
    }
  }
}
