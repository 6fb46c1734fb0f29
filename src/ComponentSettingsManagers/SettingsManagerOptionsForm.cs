/*
 * Base dialog whose nullable Options object is handed in, edited and read back.
 */
using System.Windows.Forms;
using JetBrains.Annotations;

namespace SettingsManager.ComponentSettingsManagers
{
    public class SettingsManagerOptionsForm : Form
    {
        [CanBeNull]
        public virtual object Options { get; set; }
    }
}
