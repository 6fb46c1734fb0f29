/*
 * Drop-down that lists a settings manager's files and keeps the user's choice across refreshes.
 * Assigning a manager subscribes to its list-changed event and rebuilds the items, and each event
 * runs a rebuild on the control's thread. A file can be picked by object or by full path.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using JetBrains.Annotations;

namespace SettingsManager
{
    internal sealed class SettingsFileComboBox : ComboBox
    {
        private delegate void ListRefreshDelegate();

        /// <summary>
        /// Null until a manager is assigned. While it is null the list stays empty and selecting by
        /// path does nothing.
        /// </summary>
        [CanBeNull] private ResharperSettingsManager _settingsManager;

        private IContainer components;

        public SettingsFileComboBox()
        {
            InitializeComponent();
            RefreshList();
        }

        [CanBeNull]
        public SettingsFile SelectedFile
        {
            get { return SelectedItem as SettingsFile; }
            set { SelectedItem = value; }
        }

        public string SelectedFilePath
        {
            set
            {
                if (_settingsManager == null)
                    return;

                foreach (var settingsFile in _settingsManager.SettingsFiles)
                {
                    // If several files share the path, the last match wins. If none match, the
                    // selection is left unchanged.
                    if (settingsFile.Path.FullPath == value)
                        SelectedFile = settingsFile;
                }
            }
        }

        public ResharperSettingsManager SettingsManager
        {
            set
            {
                // Unsubscribing from the old manager first stops it from refreshing this box after
                // it has been replaced.
                if (_settingsManager != null)
                    _settingsManager.SettingsFileListChanged -= SettingsManagerSettingsFileListChanged;

                _settingsManager = value;

                if (_settingsManager != null)
                    _settingsManager.SettingsFileListChanged += SettingsManagerSettingsFileListChanged;

                RefreshList();
            }
        }

        private void RefreshList()
        {
            // The selection is captured before clearing, because clearing the items drops it. It
            // is then matched by path to the rebuilt item, so the choice survives a rebuild.
            var currentFile = SelectedFile;
            Items.Clear();

            if (_settingsManager == null)
                return;

            SettingsFile selectedItem = null;
            foreach (var settingsFile in _settingsManager.SettingsFiles)
            {
                if (currentFile != null && settingsFile.Path == currentFile.Path)
                    selectedItem = settingsFile;

                Items.Add(settingsFile);
            }
            if (selectedItem != null)
                SelectedFile = selectedItem;
        }

        private void SettingsManagerSettingsFileListChanged([NotNull] object sender, [NotNull] EventArgs e)
        {
            try
            {
                var refreshDelegate = new ListRefreshDelegate(RefreshList);
                // Invoke runs the rebuild on the thread that owns the control, since the event may
                // be raised on another thread. Any exception from Invoke is ignored.
                Invoke(refreshDelegate);
            }
            catch
            {
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The settings manager outlives this box, so its list-changed event lets go of it here.
            if (disposing && _settingsManager != null)
                _settingsManager.SettingsFileListChanged -= SettingsManagerSettingsFileListChanged;
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
