using System;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using JetBrains.ProjectModel;
using SettingsManager.ComponentSettingsManagers;
using SettingsManager.Properties;

namespace SettingsManager
{
    /// <summary>
    /// Represents a single shared settings file, and provides control over how it reads and writes to the Resharper
    /// settings manager.
    /// </summary>
    internal sealed class SharedSettingsFile : SettingsFile
    {
        // The file contents will be relative to this solution.
        [NotNull] private readonly ISolution _solution;

        [CanBeNull] private SharedSettingsFile _parentSettingsFile;

        /// <summary>
        /// Constructor for a new settings file in an existing solution, using default file name [solutionName].[settings file extension].
        /// </summary>
        private SharedSettingsFile([NotNull] ISolution solution)
            : this(solution, solution.GetSettingsFilePath())
        {
        }

        /// <summary>
        /// Constructor for settings file with arbitrary file name.
        /// </summary>
        private SharedSettingsFile([NotNull] ISolution solution, [NotNull] string filePath)
            : base(filePath)
        {
            _solution = solution;
        }

        public static string GlobalSettingsFileName
        {
            get { return Resources.GlobalSettingsFileName + "." + Resources.SettingsFileExtension; }
        }

        public override string DisplayName
        {
            get
            {
                if (!IsGlobal)
                    return "Current solution settings";

                // Just display the name of the directory holding the settings file to improve readibility.
                return (Path.Directory.Name);
            }
        }

        /// <summary>
        /// If the settings file name differs from the solution's default settings file name, then we
        /// treat it as a global settings file.
        /// </summary>
        public bool IsGlobal
        {
            // Any file name other than the solution's default name counts as global, whatever its
            // directory.
            get { return (Path.Name != _solution.GetSettingsFileName()); }
        }

        public SharedSettingsFile ParentSettingsFile
        {
            get { return _parentSettingsFile; }
            set { _parentSettingsFile = value; }
        }

        [NotNull]
        public static SharedSettingsFile Create([NotNull] ISolution solution, [CanBeNull] string filePath = null)
        {
            // File.Exists returns false for a null path, so a null path always reaches the
            // default-path constructor.
            if (System.IO.File.Exists(filePath))
                throw new InvalidOperationException("A file at the specified path already exists.");

            return (filePath != null) ? new SharedSettingsFile(solution, filePath) : new SharedSettingsFile(solution);
        }

        [CanBeNull]
        public static SharedSettingsFile Load([NotNull] ISolution solution, [CanBeNull] string filePath = null)
        {
            var settingsFile = (filePath == null) ? new SharedSettingsFile(solution) : new SharedSettingsFile(solution, filePath);
            // A null result means the contents could not be read, and callers must handle it.
            if (!settingsFile.LoadContents())
                return null;

            return settingsFile;
        }

        /// <summary>
        /// Loads settings file contents using the supplied settings managers.
        /// </summary>
        public override bool LoadResharperSettings([NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            // First, load this settings file. Return if there's a problem (indicised by return value),
            // since we don't want to add anything to Resharper until we have confirmation that the contents
            // are consistent.
            if (!base.LoadResharperSettings(settingsManagers))
                return false;

            // Second, check the parent (if it exists), if any settings managers that aren't already managed
            // by the child file exist. If they do, load settings from the parent. Again, return if there's a problem.
            if (ParentSettingsFile != null)
            {
                // The query is lazy and is evaluated after this file's load, so it uses the
                // managers this file now claims, and the parent gets only what is left.
                var remainingSettingsManagers = settingsManagers.Where(m => !SettingsManagers.Contains(m));
                // When the child covers every manager, the parent is never read.
                if (remainingSettingsManagers.Any())
                {
                    // The parent recurses through its own parent, so each manager is served by the
                    // nearest file in the chain that holds it.
                    if (!ParentSettingsFile.LoadResharperSettings(remainingSettingsManagers))
                        return false;
                }
            }

            return true;
        }

        public override bool SaveResharperSettings([NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            if (!base.SaveResharperSettings(settingsManagers))
                return false;

            if (ParentSettingsFile != null)
            {
                // Saving follows the same split as loading, and the parent is written only after
                // this file's save succeeds.
                var remainingSettingsManagers = settingsManagers.Where(m => !SettingsManagers.Contains(m));
                if (remainingSettingsManagers.Any())
                {
                    if (!ParentSettingsFile.SaveResharperSettings(remainingSettingsManagers))
                        return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Saves resharper settings in the settings file, and optionally updates settings files that override the current file.
        /// </summary>
        public bool SaveResharperSettings(bool updateOverriddenFiles,
                                          [NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            // Without updateOverriddenFiles only this file is written, and the parent chain is
            // left untouched.
            if (!updateOverriddenFiles)
                return base.SaveResharperSettings(settingsManagers);

            return SaveResharperSettings(settingsManagers);
        }

        public bool SaveResharperSettings(bool updateOverriddenFiles)
        {
            // This overload always saves every manager registered with the singleton.
            var settingsManagers = ResharperSettingsManager.Instance.ComponentSettingsManagers;
            if (!updateOverriddenFiles)
                return base.SaveResharperSettings(settingsManagers);

            return SaveResharperSettings(settingsManagers);
        }

        public override string ToString()
        {
            return string.Format("{0} Shared Settings", _solution.Name);
        }

        public override bool UpdateCommonResharperSettings(
            [NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            if (!base.UpdateCommonResharperSettings(settingsManagers))
                return false;

            if (ParentSettingsFile != null)
            {
                // A failure anywhere in the chain returns false, but updates already made in
                // earlier files are not rolled back.
                var remainingSettingsManagers = settingsManagers.Where(m => !SettingsManagers.Contains(m));
                if (remainingSettingsManagers.Any())
                {
                    if (!ParentSettingsFile.UpdateCommonResharperSettings(remainingSettingsManagers))
                        return false;
                }
            }

            return true;
        }
    }
}
