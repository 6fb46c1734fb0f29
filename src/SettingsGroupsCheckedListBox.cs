/*
 * A checked list box that lists every registered component settings manager, sorted by name and
 * checked by default, and lets a caller read or replace which of them are checked.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using JetBrains.Annotations;
using SettingsManager.ComponentSettingsManagers;

namespace SettingsManager
{
    [UsedImplicitly(ImplicitUseKindFlags.Default, ImplicitUseTargetFlags.WithMembers)]
    public sealed class SettingsGroupsCheckedListBox : CheckedListBox
    {
        /// <summary>
        /// If the manager registry throws, the exception is swallowed and the list is left empty or
        /// partly filled.
        /// </summary>
        public SettingsGroupsCheckedListBox()
        {
            try
            {
                foreach (IComponentSettingsManager manager in ResharperSettingsManager.Instance.ComponentSettingsManagers.OrderBy(
                    m => m.Name))
                {
                    Items.Add(manager, true);
                }
            }
            catch
            {
                // Ignore IDE exceptions.
            }
        }


        /// <summary>
        /// The highlighted item, not the checked ones. This is null when nothing is selected.
        /// </summary>
        internal IComponentSettingsManager SelectedSettingsManager
        {
            get
            {
                return (IComponentSettingsManager) SelectedItem;
            }
        }


        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [NotNull]
        internal IEnumerable<IComponentSettingsManager> SelectedSettingsManagers
        {
            get
            {
                // ToList takes a snapshot, so later check changes do not alter a list already
                // returned.
                return CheckedItems.Cast<IComponentSettingsManager>().ToList();
            }
            set
            {
                // Rebuilds the whole list from the registered managers, checking only those in the
                // given value. Managers in the value that are not registered are ignored.
                Items.Clear();
                foreach (
                    IComponentSettingsManager manager in
                        ResharperSettingsManager.Instance.ComponentSettingsManagers.OrderBy(
                            m => m.Name))
                {
                    Items.Add(manager, value.Contains(manager));
                }
            }
        }
    }
}
