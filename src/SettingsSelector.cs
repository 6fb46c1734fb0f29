/*
 * Shows a drop-down of settings files above a checked list of settings groups, with OK and Cancel
 * buttons. The caller sets SettingsManager, which goes only to the combo box, shows the form, and
 * then reads SelectedFile and SelectedSettingsManagers, each passed through from its control. This
 * form wires no event between the two controls, so the chosen file does not change which groups
 * are listed.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using SettingsManager.ComponentSettingsManagers;

namespace SettingsManager
{
  /// <summary>
  /// Picks a file of the settings folder and the settings groups to load from it.
  /// </summary>
  internal sealed class SettingsSelector : Form
  {
    private readonly SettingsFileComboBox _settingsFileComboBox = new SettingsFileComboBox();
    private readonly SettingsGroupsCheckedListBox _settingsGroupsListBox = new SettingsGroupsCheckedListBox();

    public SettingsSelector()
    {
      // Sized before the anchored controls are placed, so they keep their places.
      ClientSize = new Size(304, 311);
      // The layout is the load dialog's plus 36 pixels of height for the combo box. The buttons
      // sit at 311 - 35 = 276, the list box starts at 44 (combo at 12, plus 21, plus an 11-pixel
      // gap), and it ends at 44 + 224 = 268, 8 pixels above the buttons.
      var okButton = new Button { Text = "&OK", DialogResult = DialogResult.OK, Location = new Point(136, 276), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
      var cancelButton = new Button { Text = "&Cancel", DialogResult = DialogResult.Cancel, Location = new Point(217, 276), Anchor = AnchorStyles.Bottom | AnchorStyles.Right };
      // DropDownList allows no typed text, so SelectedFile can only come from the listed items.
      _settingsFileComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
      _settingsFileComboBox.Location = new Point(12, 12);
      _settingsFileComboBox.Size = new Size(280, 21);
      // The combo box grows only in width, while the list box, anchored on all four sides, takes
      // any extra height.
      _settingsFileComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
      _settingsGroupsListBox.Location = new Point(12, 44);
      _settingsGroupsListBox.Size = new Size(280, 224);
      _settingsGroupsListBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
      _settingsGroupsListBox.CheckOnClick = true;

      Controls.AddRange(new Control[] { _settingsFileComboBox, _settingsGroupsListBox, okButton, cancelButton });
      AcceptButton = okButton;
      CancelButton = cancelButton;
      MinimizeBox = false;
      MaximizeBox = false;
      ShowInTaskbar = false;
      StartPosition = FormStartPosition.CenterParent;
      Text = "Load Settings File";
    }

    /// <summary>
    /// Write-only, and the form keeps no reference of its own: the manager goes straight to the
    /// combo box.
    /// </summary>
    public ResharperSettingsManager SettingsManager
    {
      set { _settingsFileComboBox.SettingsManager = value; }
    }

    public SettingsFile SelectedFile
    {
      get { return _settingsFileComboBox.SelectedFile; }
    }

    public IEnumerable<IComponentSettingsManager> SelectedSettingsManagers
    {
      get { return _settingsGroupsListBox.SelectedSettingsManagers; }
    }
  }
}
