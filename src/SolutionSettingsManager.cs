using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using JetBrains.Annotations;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;

namespace SettingsManager {
  /// <summary>
  /// How the settings of the open solution are shared; it follows from the head of its shared chain.
  /// </summary>
  public enum SettingsSharingMode {
    NotShared,
    Shared,
    SharedPerSolution,
    UserPersonalData = NotShared
  }

  /// <summary>
  /// Per solution R# settings manager.
  /// </summary>
  [SolutionComponentImplementation]
  [SolutionComponentInterface(ProgramConfigurations.ALL)]
  [UsedImplicitly(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign | ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature, ImplicitUseTargetFlags.WithMembers)]
  public sealed class SolutionSettingsManager : ISolutionComponent {
    /// <summary>
    /// Set once in the constructor; every settings path is resolved from this solution's folder.
    /// </summary>
    [NotNull]
    private readonly ISolution _solution;
    /// <summary>
    /// Holds the watchers that are live right now; emptied by DisableFileSystemMonitoring and
    /// refilled by EnableFileSystemMonitoring.
    /// </summary>
    [NotNull]
    private readonly List<FileSystemWatcher> _settingsFileWatchers = new List<FileSystemWatcher>();
    /// <summary>
    /// Created in Init, so Dispose and the interval handler assume Init has already run.
    /// </summary>
    private Timer _commonSettingsAutoUpdateTimer;
    public event EventHandler SharedSettingsChanged;

    /// <summary>
    /// Static, so reloads from every solution's manager run one at a time, not just this
    /// instance's.
    /// </summary>
    static readonly object _syncRoot = new object();

    /// <summary>
    /// Initializes a new instance of the <see cref="SolutionSettingsManager" /> class.
    /// </summary>
    /// <param name="solution">The solution.</param>
    public SolutionSettingsManager([NotNull] ISolution solution) {
      _solution = solution;
      // Defaults to true, so opening a solution applies the shared settings unless a caller turns
      // this off first.
      AutoLoadResharperSettings = true;
    }

    /// <summary>
    /// Gets or sets a value indicating whether R# settings should be loaded automatically.
    /// </summary>
    /// <value>
    ///   <c>true</c> if R# settings should be loaded automatically; otherwise, <c>false</c>.
    /// </value>
    internal bool AutoLoadResharperSettings { get; set; }

    /// <summary>
    /// Gets the shared settings file.
    /// </summary>
    /// <value>
    /// The shared settings file.
    /// </value>
    internal SharedSettingsFile SharedSettingsFile { get; private set; }

    /// <summary>
    /// Gets or sets the sharing mode: no shared file is NotShared, a global one Shared, the
    /// solution's own file SharedPerSolution.
    /// </summary>
    internal SettingsSharingMode SettingsSharingMode {
      get {
        if (SharedSettingsFile == null) {
          return SettingsSharingMode.NotShared;
        }

        return SharedSettingsFile.IsGlobal ? SettingsSharingMode.Shared : SettingsSharingMode.SharedPerSolution;
      }

      set {
        // NotShared removes what the other two modes write: the solution's own file and the global
        // file in the solution's folder. Global files further up the chain stay.
        string globalFilePath = Path.Combine(_solution.SolutionFilePath.Directory.FullPath, SharedSettingsFile.GlobalSettingsFileName);
        if (value == SettingsSharingMode.NotShared) {
          DisableFileSystemMonitoring();
          File.Delete(globalFilePath);
          DisableSettingsSharing();
          return;
        }

        string filePath = _solution.GetSettingsFilePath();
        if (value == SettingsSharingMode.Shared) {
          // The solution's own file would still head the chain, so it goes.
          DeleteSolutionSettingsFile();
          filePath = globalFilePath;
        }

        SharedSettingsFile file = File.Exists(filePath) ? SharedSettingsFile.Load(_solution, filePath) : SharedSettingsFile.Create(_solution, filePath);
        if (file != null) {
          EnableSettingsSharing(file);
        }
        else {
          ReloadSettings();
        }
      }
    }

    /// <summary>
    /// Gets the solution.
    /// </summary>
    /// <value>
    /// The solution.
    /// </value>
    internal ISolution Solution {
      get { return _solution; }
    }

    /// <summary>
    /// Called after solution is opened.
    /// </summary>
    public void AfterSolutionOpened() {
      ReloadSettings();
    }

    /// <summary>
    /// Called before solution is closed.
    /// </summary>
    public void BeforeSolutionClosed() {
      // Writes the common settings back before close, even when the auto-update timer is off.
      UpdateCommonSettings();
    }

    /// <summary>
    /// Disables file system monitoring.
    /// </summary>
    public void DisableFileSystemMonitoring() {
      // Watchers are detached and disposed here, and the list is cleared afterwards, so no
      // watcher is kept around to fire again.
      foreach (FileSystemWatcher watcher in _settingsFileWatchers) {
        DisposeFileSystemWatcher(watcher);
      }

      _settingsFileWatchers.Clear();
    }

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose() {
      ResharperSettingsManager resharperSettingsManager = ResharperSettingsManager.Instance;
      resharperSettingsManager.SettingsAutoUpdateIntervalChanged -= SettingsAutoUpdateIntervalChanged;

      // Stop the timer before disposing it so a tick cannot start an update during teardown.
      _commonSettingsAutoUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
      _commonSettingsAutoUpdateTimer.Dispose();

      DisableFileSystemMonitoring();
    }

    /// <summary>
    /// Makes the file head the solution's shared chain: saves its options, and the current R#
    /// settings when their container does not exist yet.
    /// </summary>
    /// <returns><c>false</c> when a save fails.</returns>
    internal bool EnableSettingsSharing([NotNull] SharedSettingsFile file) {
      DisableFileSystemMonitoring();

      bool containerExists = File.Exists(file.ExternalSettingsContainerAbsoluteFilePath.FullPath);
      bool result = file.SaveContents() && (containerExists || file.SaveResharperSettings(false));

      ReloadSettings();
      return result;
    }

    /// <summary>
    /// Deletes the solution's own settings file; global files up the folder chain may serve other
    /// solutions, so they stay.
    /// </summary>
    internal void DisableSettingsSharing() {
      DeleteSolutionSettingsFile();
      ReloadSettings();
    }

    /// <summary>
    /// Saves the current R# settings into the shared chain, when there is one.
    /// </summary>
    internal void UpdateSharedSettingsFile() {
      if (SharedSettingsFile == null) {
        return;
      }

      DisableFileSystemMonitoring();
      SharedSettingsFile.SaveResharperSettings();
      EnableFileSystemMonitoring();
    }

    /// <summary>
    /// Enables the file system monitoring.
    /// </summary>
    public void EnableFileSystemMonitoring() {
      // Start from an empty list so repeated calls never stack watchers on the same file.
      DisableFileSystemMonitoring();

      string path = _solution.SolutionFilePath.Directory.FullPath;
      string filter = _solution.GetSettingsFileName();

      CreateFileSystemWatcher(path, filter);

      // Follow the parent chain, because any file in it may keep its settings in an external
      // container that can appear or change later.
      for (SharedSettingsFile settingsFile = SharedSettingsFile; settingsFile != null; settingsFile = settingsFile.ParentSettingsFile) {
        if (settingsFile.ExternalSettingsContainerFilePath != null) {
          var externalSettingsFilePath = settingsFile.ExternalSettingsContainerAbsoluteFilePath;
          CreateFileSystemWatcher(externalSettingsFilePath.Directory.FullPath, externalSettingsFilePath.Name);
        }
      }

      // Global settings file is located somewhere in solution folder hierarchy.
      for (var directory = _solution.SolutionFilePath.Directory; directory != JetBrains.Util.FileSystemPath.Empty; directory = directory.Directory) {
        path = directory.FullPath;
        filter = SharedSettingsFile.GlobalSettingsFileName;

        CreateFileSystemWatcher(path, filter);
      }
    }

    /// <summary>
    /// Called after solution is loaded.
    /// </summary>
    public void Init() {
      // The timer starts disabled; the interval handler call below arms it with the current
      // interval.
      _commonSettingsAutoUpdateTimer = new Timer(o => UpdateCommonSettings());

      ResharperSettingsManager resharperSettingsManager = ResharperSettingsManager.Instance;
      resharperSettingsManager.SettingsAutoUpdateIntervalChanged += SettingsAutoUpdateIntervalChanged;
      // Call once by hand so the timer takes the interval already configured, not only later
      // changes.
      SettingsAutoUpdateIntervalChanged(resharperSettingsManager, EventArgs.Empty);

      // SharedSettingsFile is still null at this point, so only the solution file and ancestor
      // folders are watched until the first reload.
      EnableFileSystemMonitoring();
    }

    /// <summary>
    /// Gets the instance of the <see cref="SolutionSettingsManager" />.
    /// </summary>
    /// <param name="solution">The solution.</param>
    /// <returns>The instance of the <see cref="SolutionSettingsManager" />.</returns>
    [NotNull]
    internal static SolutionSettingsManager GetInstance([NotNull] ISolution solution) {
      return solution.GetComponent<SolutionSettingsManager>();
    }

    /// <summary>
    /// Reloads settings.
    /// </summary>
    internal void ReloadSettings() {
      // Watcher events and the timer arrive on thread-pool threads, so reloads are serialised
      // here.
      lock (_syncRoot) {
        ReloadSettingsFiles();

        // Raised before the auto-load check, so listeners hear about every reload even when
        // settings are not applied.
        if (SharedSettingsChanged != null) {
          SharedSettingsChanged(this, EventArgs.Empty);
        }

        if (!AutoLoadResharperSettings) {
          return;
        }

        // Use shared R# settings.
        // If failed it means that settings file includes external container but the file was not found.
        // So start monitoring the file system for creation of the external container.
        if (Load(SharedSettingsFile)) {
          return;
        }

        // If we cannot load the shared settings then use default settings for current R# version.
        DisableFileSystemMonitoring();

        var resharperSettingsManager = ResharperSettingsManager.Instance;
        if (File.Exists(resharperSettingsManager.DefaultSettingsFile)) {
          var settingsFile = SettingsFile.Load(resharperSettingsManager.DefaultSettingsFile);
          if (settingsFile != null) {
            settingsFile.LoadResharperSettings();
          }
        }

        // Watchers are rebuilt afterwards so that creating a missing external container makes the
        // load run again.
        EnableFileSystemMonitoring();
      }
    }

    private static bool Load([CanBeNull] SettingsFile settingsFile) {
      // A null file counts as a failed load, so the default settings are used when no shared file
      // exists.
      return settingsFile != null && settingsFile.LoadResharperSettings(ResharperSettingsManager.Instance.ComponentSettingsManagers);
    }

    private void SettingsAutoUpdateIntervalChanged(object sender, EventArgs e) {
      ResharperSettingsManager resharperSettingsManager = ResharperSettingsManager.Instance;
      // A value of zero or less turns auto-update off; for example 30 makes the save run every 30
      // minutes.
      if (resharperSettingsManager.SettingsAutoUpdateInterval > 0) {
        TimeSpan interval = TimeSpan.FromMinutes(resharperSettingsManager.SettingsAutoUpdateInterval);
        _commonSettingsAutoUpdateTimer.Change(interval, interval);
      }
      else {
        _commonSettingsAutoUpdateTimer.Change(Timeout.Infinite, Timeout.Infinite);
      }
    }

    private void CreateFileSystemWatcher([NotNull] string path, [NotNull] string filter) {
      // Avoid duplicates.
      if (_settingsFileWatchers.Where(w => w.Filter == filter && w.Path == path).Any()) {
        return;
      }

      var fileSystemWatcher = new FileSystemWatcher(path, filter) {
        NotifyFilter = (NotifyFilters.FileName | NotifyFilters.LastWrite | NotifyFilters.Size),
        IncludeSubdirectories = false,
        EnableRaisingEvents = true
      };

      fileSystemWatcher.Changed += OnFileSystemChanged;
      fileSystemWatcher.Created += OnFileSystemChanged;
      fileSystemWatcher.Deleted += OnFileSystemChanged;
      fileSystemWatcher.Renamed += OnFileSystemChanged;

      _settingsFileWatchers.Add(fileSystemWatcher);
    }

    private void DeleteSolutionSettingsFile() {
      DisableFileSystemMonitoring();
      File.Delete(_solution.GetSettingsFilePath());
    }

    private void DisposeFileSystemWatcher([NotNull] FileSystemWatcher fileSystemWatcher) {
      fileSystemWatcher.EnableRaisingEvents = false;
      fileSystemWatcher.Changed -= OnFileSystemChanged;
      fileSystemWatcher.Created -= OnFileSystemChanged;
      fileSystemWatcher.Deleted -= OnFileSystemChanged;
      fileSystemWatcher.Renamed -= OnFileSystemChanged;
      fileSystemWatcher.Dispose();
    }

    [CanBeNull]
    private SharedSettingsFile LoadGlobalSettingsFile() {
      SharedSettingsFile currentSettingsFile = null;
      SharedSettingsFile firstSettingsFile = null;

      // Global settings file is located somewhere in solution folder hierarchy.
      for (var directory = _solution.SolutionFilePath.Directory; directory != JetBrains.Util.FileSystemPath.Empty; directory = directory.Directory) {
        // Get full path to the global settings file.
        string globalSettingsFilePath = Path.Combine(directory.FullPath, SharedSettingsFile.GlobalSettingsFileName);
        if (File.Exists(globalSettingsFilePath)) {
          var settingsFile = SharedSettingsFile.Load(Solution, globalSettingsFilePath);
          // A file that fails to load is left out, so the files around it stay joined.
          if (settingsFile == null) {
            continue;
          }

          if (currentSettingsFile == null) {
            currentSettingsFile = settingsFile;
            firstSettingsFile = settingsFile;
          }
          else {
            currentSettingsFile.ParentSettingsFile = settingsFile;
            currentSettingsFile = settingsFile;
          }
        }
      }

      return firstSettingsFile;
    }

    /// <summary>
    /// Loads the solution settings file.
    /// </summary>
    /// <returns>The <see cref="SharedSettingsFile" /> instance.</returns>
    [CanBeNull]
    private SharedSettingsFile LoadSolutionSettingsFile() {
      string solutionSettingsFilePath = _solution.GetSettingsFilePath();
      if (File.Exists(solutionSettingsFilePath)) {
        // A null path passed to Load here stands for the solution's own settings file, whose
        // existence is checked just above.
        return SharedSettingsFile.Load(Solution, null);
      }

      return null;
    }

    private void OnFileSystemChanged([NotNull] object sender, [NotNull] FileSystemEventArgs e) {
      ReloadSettings();
    }

    private void ReloadSettingsFiles() {
      // Watching is paused while the files are read so that reading them cannot trigger a reload
      // of its own.
      DisableFileSystemMonitoring();

      SharedSettingsFile solutionSettingsFile = LoadSolutionSettingsFile();
      SharedSettingsFile globalSettingsFile = LoadGlobalSettingsFile();

      if (solutionSettingsFile != null) {
        // The solution file, if there is one, heads the chain and the global files hang off it;
        // otherwise the chain starts at the nearest global file.
        solutionSettingsFile.ParentSettingsFile = globalSettingsFile;
        SharedSettingsFile = solutionSettingsFile;
      }
      else {
        SharedSettingsFile = globalSettingsFile;
      }

      EnableFileSystemMonitoring();
    }

    private bool UpdateCommonSettings() {
      // The timer's thread-pool thread takes the reloads' lock, as it rebuilds the same watchers.
      lock (_syncRoot) {
        // If auto update is enabled then save settings into settings file.
        if (SharedSettingsFile != null && SharedSettingsFile.AutoUpdateCommonSettings) {
          // Watching is paused while saving so that the file this process writes does not set off a
          // reload.
          DisableFileSystemMonitoring();

          bool result = SharedSettingsFile.UpdateCommonResharperSettings();

          EnableFileSystemMonitoring();

          return result;
        }

        // Nothing to save counts as success.
        return true;
      }
    }
  }
}
