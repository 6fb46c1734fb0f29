/*
 * Shell-level component that keeps its own settings as global XML and applies settings XML to
 * other components. Init registers the component settings managers in a fixed order and builds the
 * first list of settings files. Setting SettingsFolderPath points a file watcher at that folder,
 * and each change or deletion it reports rebuilds that list and raises SettingsFileListChanged.
 * Loading, saving and updating match each child XML element to a manager by tag name, then to a
 * shell or solution component with the same tag, while custom managers read and write their
 * elements directly. The settings file list is shared with watcher callbacks and guarded by a
 * lock.
 */
namespace SettingsManager
{
  using System;
  using System.Collections.Generic;
  using System.IO;
  using System.Linq;
  using System.Threading;
  using System.Xml;
  using ComponentSettingsManagers;
  using JetBrains.Annotations;
  using JetBrains.Application;
  using JetBrains.ComponentModel;
  using JetBrains.ProjectModel;
  using JetBrains.ProjectModel.Impl;
  using JetBrains.ReSharper.Daemon;
  using JetBrains.Util;

  [ShellComponentImplementation]
  [UsedImplicitly(ImplicitUseKindFlags.Access | ImplicitUseKindFlags.Assign | ImplicitUseKindFlags.InstantiatedWithFixedConstructorSignature, ImplicitUseTargetFlags.Itself | ImplicitUseTargetFlags.Members)]
  [ShellComponentInterface(ProgramConfigurations.ALL)]
  public sealed class ResharperSettingsManager : IXmlExternalizableShellComponent
  {
    /// <summary>
    /// Filled by Init in registration order and used whenever a caller passes null managers;
    /// lookups by tag take the first match, so with two managers for one tag the earlier one wins.
    /// </summary>
    private readonly List<IComponentSettingsManager> _componentSettingsManagers = new List<IComponentSettingsManager>();

    /// <summary>
    /// Raises events only while SettingsFolderPath names an existing folder; its filter is the same
    /// one GetSettingsFiles uses when scanning.
    /// </summary>
    private readonly FileSystemWatcher _fileSystemWatcher = new FileSystemWatcher();

    /// <summary>
    /// Guarded by locking on the list itself, because watcher callbacks rebuild it while other
    /// callers read it through SettingsFiles.
    /// </summary>
    private readonly List<SettingsFile> _settingsFiles = new List<SettingsFile>();

    private string _settingsFolderPath;

    private int _settingsAutoUpdateInterval;

    /// <summary>
    /// Changes and deletions both go to one full rescan; no Path is set here, so the watcher stays
    /// disabled until SettingsFolderPath is assigned an existing folder.
    /// </summary>
    public ResharperSettingsManager()
    {
      this._fileSystemWatcher.Changed += this.FileSystemChanged;
      this._fileSystemWatcher.Filter = Properties.Resources.SettingsFileExtensionFilter;
      this._fileSystemWatcher.Deleted += this.FileSystemChanged;
    }

    public event EventHandler SettingsFileListChanged;

    public event EventHandler SettingsAutoUpdateIntervalChanged;

    [UsedImplicitly]
    [XmlExternalizable("", SettingName = "DefaultSettingsFile")]
    public string DefaultSettingsFile { get; set; }

    /// <summary>
    /// The attribute supplies 5 as the default interval when nothing is stored.
    /// </summary>
    [UsedImplicitly]
    [XmlExternalizable(5, SettingName = "SettingsAutoUpdateInterval")]
    public int SettingsAutoUpdateInterval
    {
      get
      {
        return this._settingsAutoUpdateInterval;
      }

      set
      {
        // Listeners hear only real changes: assigning the current value again returns before the
        // event is raised.
        if (this._settingsAutoUpdateInterval == value)
        {
          return;
        }

        this._settingsAutoUpdateInterval = value;
        if (this.SettingsAutoUpdateIntervalChanged != null)
        {
          this.SettingsAutoUpdateIntervalChanged(this, EventArgs.Empty);
        }
      }
    }

    public XmlExternalizationScope Scope
    {
      get
      {
        return XmlExternalizationScope.GLOBAL;
      }
    }

    [XmlExternalizable("", SettingName = "SettingsFolderPath")]
    [UsedImplicitly]
    public string SettingsFolderPath
    {
      get
      {
        return this._settingsFolderPath;
      }

      // The path is stored even when the folder does not exist; null, empty or missing paths
      // disable the watcher. Every assignment then rescans synchronously and raises
      // SettingsFileListChanged, including an empty list for a missing folder.
      set
      {
        this._settingsFolderPath = value;
        if (Directory.Exists(value))
        {
          this._fileSystemWatcher.Path = value;
          this._fileSystemWatcher.EnableRaisingEvents = true;
        }
        else
        {
          this._fileSystemWatcher.EnableRaisingEvents = false;
        }

        this.GetSettingsFiles();
      }
    }

    public string TagName
    {
      get
      {
        return "SettingsManager.Settings";
      }
    }

    [XmlExternalizable(false, SettingName = "UpdateSettingsAutomatically")]
    [UsedImplicitly]
    public bool UpdateSettingsAutomatically { get; set; }

    /// <summary>
    /// Resolved through the shell's component container on every access rather than cached.
    /// </summary>
    [NotNull]
    internal static ResharperSettingsManager Instance
    {
      get
      {
        return Shell.Instance.GetComponent<ResharperSettingsManager>();
      }
    }

    /// <summary>
    /// Returns the live registration list, not a copy, unlike SettingsFiles.
    /// </summary>
    [NotNull]
    internal IEnumerable<IComponentSettingsManager> ComponentSettingsManagers
    {
      get
      {
        return this._componentSettingsManagers;
      }
    }

    /// <summary>
    /// Checks up to three times with two-second pauses in between, so a missing folder blocks the
    /// caller for about four seconds: index 0 fails and sleeps, index 1 fails and sleeps, index 2
    /// fails and returns false. A null or empty path returns false at once.
    /// </summary>
    internal bool IsSettingsFolderValid
    {
      get
      {
        if (string.IsNullOrEmpty(this.SettingsFolderPath))
        {
          return false;
        }

        for (var index = 0; index <= 2; index++)
        {
          if (Directory.Exists(this.SettingsFolderPath))
          {
            return true;
          }

          if (index != 2)
          {
            Thread.Sleep(TimeSpan.FromSeconds(2));
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Hands out a copy taken under the lock, so callers can enumerate it while a watcher-triggered
    /// rebuild replaces the contents.
    /// </summary>
    [NotNull]
    internal IEnumerable<SettingsFile> SettingsFiles
    {
      get
      {
        lock (this._settingsFiles)
        {
          return new List<SettingsFile>(this._settingsFiles);
        }
      }
    }

    /// <summary>
    /// The watcher is the only owned resource released here.
    /// </summary>
    public void Dispose()
    {
      this._fileSystemWatcher.Dispose();
    }

    /// <summary>
    /// Registration order fixes which manager wins for a shared tag and the order in which custom
    /// managers load and save; the file list is built last so listeners see it once managers exist.
    /// </summary>
    public void Init()
    {
      this.AddComponentSettingsManager(new ComponentSettingsManagers.HighlightingSettingsManager());

      this.AddComponentSettingsManager(new CodeCleanupSettingsManager());

      this.AddComponentSettingsManager(new ResharperComponentSettingsManager("AgentJohnson.IntroduceStringConstant", "Agent Johnson Introduce String Constant Settings"));

      this.AddComponentSettingsManager(new ResharperComponentSettingsManager("AgentJohnson", "Agent Johnson Settings"));

      this.AddComponentSettingsManager(new CodeAnnotationsSettingsManager());

      this.AddComponentSettingsManager(new CodeStyleSettingsManager());

      this.AddComponentSettingsManager(new TodoItemsSettingsManager());

      this.AddComponentSettingsManager(new ResharperComponentSettingsManager("Daemon.SolutionSettings", "Solution Files\\Folders Analysis Settings"));

      this.AddComponentSettingsManager(new TemplatesSettingsManager());

      this.AddComponentSettingsManager(new ProductsVersionsSettingsManager());

      this.GetSettingsFiles();
    }

    /// <summary>
    /// Reads the properties marked XmlExternalizable; if the reader assigns SettingsFolderPath, its
    /// setter rescans the folder and retargets the watcher.
    /// </summary>
    public void ReadFromXml(XmlElement element)
    {
      XmlExternalizationUtil.ReadFromXml(element, this);
    }

    public void WriteToXml(XmlElement element)
    {
      XmlExternalizationUtil.WriteToXml(element, this);
    }

    /// <summary>
    /// Runs both on direct calls and on the watcher's threads, so SettingsFileListChanged handlers
    /// can be called from a background thread.
    /// </summary>
    internal void GetSettingsFiles()
    {
      // Clearing first means readers see an empty list during the rescan rather than stale
      // entries.
      lock (this._settingsFiles)
      {
        this._settingsFiles.Clear();
      }

      if (string.IsNullOrEmpty(this.SettingsFolderPath) || !Directory.Exists(this.SettingsFolderPath))
      {
        if (this.SettingsFileListChanged != null)
        {
          this.SettingsFileListChanged(this, EventArgs.Empty);
        }

        return;
      }

      // Each file is loaded as it is found; an exception from SettingsFile.Load stops the rebuild.
      // A file that Load rejects is left out of the list. Watcher events can rebuild at the same
      // time, so the list is swapped in whole, under a lock, and no file is listed twice.
      var files = new List<SettingsFile>();
      var settingsFiles = Directory.GetFiles(this.SettingsFolderPath, Properties.Resources.SettingsFileExtensionFilter);
      foreach (var settingsFile in settingsFiles)
      {
        var file = SettingsFile.Load(settingsFile);
        if (file != null)
        {
          files.Add(file);
        }
      }

      lock (this._settingsFiles)
      {
        this._settingsFiles.Clear();
        this._settingsFiles.AddRange(files);
      }

      // Raised only after the new list is in place, so handlers reading SettingsFiles get the
      // rebuilt set.
      if (this.SettingsFileListChanged != null)
      {
        this.SettingsFileListChanged(this, EventArgs.Empty);
      }
    }

    /// <summary>
    /// The settings node's children must all be elements with distinct names: Cast throws on any
    /// other node type, such as a comment, and ToDictionary throws on a repeated tag. A null
    /// manager list means every registered manager; null options become an empty map, so each
    /// manager receives null options.
    /// </summary>
    internal void LoadResharperSettings([NotNull] XmlNode resharperSettingsNode, [CanBeNull] IEnumerable<IComponentSettingsManager> settingsManagers, [CanBeNull] IDictionary<string, object> settingsManagersOptions)
    {
      var elements = resharperSettingsNode.ChildNodes.Cast<XmlElement>().ToDictionary(element => element.Name);

      if (settingsManagers == null)
      {
        settingsManagers = this._componentSettingsManagers;
      }

      if (settingsManagersOptions == null)
      {
        settingsManagersOptions = new Dictionary<string, object>();
      }

      IEnumerable<ResharperComponentSettingsManager> resharperComponentSettingsManagers = settingsManagers.OfType<ResharperComponentSettingsManager>();

      // Code analysis is suspended while component settings are applied, then resumed and
      // invalidated so everything is reanalysed with the new settings, even when a manager throws.
      StopSolutionAnalysis();
      try
      {
        // Shell components are loaded before solution components; a tag present in both is loaded
        // into each, and the solution component receives it last.
        var components = GetComponents();
        LoadResharperSettings(resharperComponentSettingsManagers, elements, components, settingsManagersOptions);

        var solutionComponents = GetSolutionComponents();
        LoadResharperSettings(resharperComponentSettingsManagers, elements, solutionComponents, settingsManagersOptions);
      }
      finally
      {
        StartSolutionAnalysis();
      }

      // Custom managers run after analysis has been resumed, outside the suspended section.
      IEnumerable<CustomSettingsManager> customSettingsManagers = settingsManagers.OfType<CustomSettingsManager>();
      LoadCustomSettings(customSettingsManagers, settingsManagersOptions, elements);
    }

    /// <summary>
    /// Existing elements for the chosen managers are emptied first, which drops stale content and
    /// lets the private overload write each tag once. Solution components are saved before shell
    /// components, so when both expose tag X the solution one fills X and the shell one then finds
    /// X non-empty and is skipped.
    /// </summary>
    internal void SaveResharperSettings([NotNull] XmlDocument xmlDocument, [NotNull] XmlElement settingsElement, [CanBeNull] IEnumerable<IComponentSettingsManager> componentSettingsManagers, [CanBeNull] IDictionary<string, object> settingsManagersOptions)
    {
      if (componentSettingsManagers == null)
      {
        componentSettingsManagers = this._componentSettingsManagers;
      }

      // Elements whose tags belong to no chosen manager are left untouched.
      foreach (var settingsManager in componentSettingsManagers)
      {
        XmlElement element = settingsElement[settingsManager.ComponentTagName];
        if (element != null)
        {
          element.RemoveAll();
        }
      }

      IEnumerable<ResharperComponentSettingsManager> resharperComponentSettingsManagers = componentSettingsManagers.OfType<ResharperComponentSettingsManager>();

      var solutionComponents = GetSolutionComponents();
      SaveResharperSettings(xmlDocument, solutionComponents, resharperComponentSettingsManagers, settingsManagersOptions, settingsElement);

      var components = GetComponents();
      SaveResharperSettings(xmlDocument, components, resharperComponentSettingsManagers, settingsManagersOptions, settingsElement);

      IEnumerable<CustomSettingsManager> customSettingsManagers = componentSettingsManagers.OfType<CustomSettingsManager>();
      SaveCustomSettings(customSettingsManagers, settingsManagersOptions, settingsElement);
    }

    internal bool UpdateResharperSettings([NotNull] XmlNode settingsNode, [CanBeNull] IEnumerable<IComponentSettingsManager> componentSettingsManagers, [CanBeNull] IDictionary<string, object> settingsManagersOptions)
    {
      if (componentSettingsManagers == null)
      {
        componentSettingsManagers = this._componentSettingsManagers;
      }

      // Materialised once so each element's lookup searches the same snapshot instead of
      // re-enumerating the containers.
      var solutionXmlExternalizableComponents = GetSolutionComponents().Where(c => c is IXmlExternalizableComponent).Cast<IXmlExternalizableComponent>().ToList();
      var xmlExternalizableComponents = GetComponents().Where(c => c is IXmlExternalizableComponent).Cast<IXmlExternalizableComponent>().ToList();

      var updated = false;
      var resharperSettingsManagers = componentSettingsManagers.OfType<ResharperComponentSettingsManager>();

      foreach (XmlElement element in settingsNode.ChildNodes)
      {
        var tagName = element.Name;
        var manager = resharperSettingsManagers.Where(m => m.ComponentTagName == tagName).FirstOrDefault();
        if (manager != null)
        {
          // A solution component takes precedence over a shell component with the same tag.
          var component = solutionXmlExternalizableComponents.FirstOrDefault(c => c.TagName == manager.ComponentTagName) ??
                          xmlExternalizableComponents.FirstOrDefault(c => c.TagName == manager.ComponentTagName);

          if (component != null)
          {
            var options = GetSettingsManagerOptions(settingsManagersOptions, component.TagName);

            // The non-short-circuit |= still calls UpdateSettings for every later element after
            // one returns true.
            updated |= manager.UpdateSettings(component, element, options);
          }
        }
      }

      return updated;
    }

    [NotNull]
    private static IEnumerable<IComponent> GetComponents()
    {
      return Shell.Instance.GetInitializedComponentsInStableOrder();
    }

    /// <summary>
    /// Yields nothing when no solution is open or the current solution is not a SolutionBase, so
    /// loads, saves and updates then reach shell components only.
    /// </summary>
    [NotNull]
    private static IEnumerable<IComponent> GetSolutionComponents()
    {
      if (SolutionManager.Instance == null || SolutionManager.Instance.CurrentSolution == null)
      {
        return new List<IComponent>();
      }

      var solution = SolutionManager.Instance.CurrentSolution as SolutionBase;
      if (solution != null)
      {
        return solution.GetInitializedComponentsInStableOrder();
      }

      return new List<IComponent>();
    }

    /// <summary>
    /// A component is loaded only when the XML holds an element with its tag and a manager claims
    /// that tag; all other components keep their current settings.
    /// </summary>
    private static void LoadResharperSettings([NotNull] IEnumerable<ResharperComponentSettingsManager> settingsManagers, [NotNull] IDictionary<string, XmlElement> settingsXmlElements, [NotNull] IEnumerable<IComponent> components, [NotNull] IDictionary<string, object> settingsManagersOptions)
    {
      ResharperComponentSettingsManager settingsManager;
      object options;
      XmlElement xmlElement;

      foreach (var component in components)
      {
        var externalizable = component as IXmlExternalizableComponent;
        if (externalizable != null && settingsXmlElements.ContainsKey(externalizable.TagName))
        {
          settingsManager = settingsManagers.Where(m => m.ComponentTagName == externalizable.TagName).FirstOrDefault();
          if (settingsManager != null)
          {
            options = GetSettingsManagerOptions(settingsManagersOptions, externalizable.TagName);
            xmlElement = settingsXmlElements[externalizable.TagName];
            settingsManager.LoadSettings(externalizable, xmlElement, options);
          }
        }
      }
    }

    /// <summary>
    /// Managers whose tag has no element in the XML are skipped and keep their current state.
    /// </summary>
    private static void LoadCustomSettings(IEnumerable<CustomSettingsManager> customSettingsManagers, IDictionary<string, object> settingsManagersOptions, IDictionary<string, XmlElement> elements)
    {
      XmlElement xmlElement;
      object options;

      foreach (var customSettingsManager in customSettingsManagers)
      {
        if (elements.ContainsKey(customSettingsManager.ComponentTagName))
        {
          xmlElement = elements[customSettingsManager.ComponentTagName];
          options = GetSettingsManagerOptions(settingsManagersOptions, customSettingsManager.ComponentTagName);
          customSettingsManager.LoadSettings(xmlElement, options);
        }
      }
    }

    /// <summary>
    /// Looks up options by component tag: with a null map, or a map lacking the tag, the result is
    /// null, so managers must accept null options.
    /// </summary>
    [CanBeNull]
    private static object GetSettingsManagerOptions([CanBeNull] IDictionary<string, object> settingsManagersOptions, string componentTagName)
    {
      object options = null;
      if (settingsManagersOptions != null && settingsManagersOptions.ContainsKey(componentTagName))
      {
        options = settingsManagersOptions[componentTagName];
      }

      return options;
    }

    /// <summary>
    /// Creates a missing element for a claimed tag and appends it to the settings element before
    /// deciding whether to write.
    /// </summary>
    private static void SaveResharperSettings([NotNull] XmlDocument xmlDocument, [NotNull] IEnumerable<IComponent> components, [NotNull] IEnumerable<ResharperComponentSettingsManager> componentSettingsManagers, [CanBeNull] IDictionary<string, object> settingsManagersOptions, [NotNull] XmlNode settingsElement)
    {
      ResharperComponentSettingsManager settingsManager;
      XmlElement xmlElement;
      object options;

      foreach (var component in components)
      {
        var externalizable = component as IXmlExternalizableComponent;
        if (externalizable != null)
        {
          settingsManager = componentSettingsManagers.Where(m => m.ComponentTagName == externalizable.TagName).FirstOrDefault();
          if (settingsManager != null)
          {
            xmlElement = settingsElement[externalizable.TagName];
            if (xmlElement == null)
            {
              xmlElement = xmlDocument.CreateElement(externalizable.TagName);
              settingsElement.AppendChild(xmlElement);
            }

            // Writes only into an empty element, so the first component saved for a tag wins and
            // later ones with the same tag leave it as is.
            if (xmlElement.Attributes.Count == 0 && xmlElement.ChildNodes.Count == 0)
            {
              options = GetSettingsManagerOptions(settingsManagersOptions, externalizable.TagName);
              settingsManager.SaveSettings(externalizable, xmlElement, options);
            }
          }
        }
      }
    }

    /// <summary>
    /// Every custom manager writes, whether or not the XML held its element before; a missing
    /// element is created first.
    /// </summary>
    private static void SaveCustomSettings([NotNull] IEnumerable<CustomSettingsManager> customSettingsManagers, [CanBeNull] IDictionary<string, object> settingsManagersOptions, [NotNull] XmlNode settingsElement)
    {
      XmlElement xmlElement;
      object options;

      foreach (var customSettingsManager in customSettingsManagers)
      {
        xmlElement = settingsElement[customSettingsManager.ComponentTagName] ?? XmlUtil.CreateElement(settingsElement, customSettingsManager.ComponentTagName);
        options = GetSettingsManagerOptions(settingsManagersOptions, customSettingsManager.ComponentTagName);

        customSettingsManager.SaveSettings(xmlElement, options);
      }
    }

    /// <summary>
    /// Clearing the suspension alone would not refresh existing results; Invalidate forces
    /// reanalysis under the new settings. Does nothing when no solution is open.
    /// </summary>
    private static void StartSolutionAnalysis()
    {
      if (SolutionManager.Instance == null || SolutionManager.Instance.CurrentSolution == null)
      {
        return;
      }

      Daemon.GetInstance(SolutionManager.Instance.CurrentSolution).Suspended = false;
      Daemon.GetInstance(SolutionManager.Instance.CurrentSolution).Invalidate();
    }

    private static void StopSolutionAnalysis()
    {
      if (SolutionManager.Instance != null && SolutionManager.Instance.CurrentSolution != null)
      {
        Daemon.GetInstance(SolutionManager.Instance.CurrentSolution).Suspended = true;
      }
    }

    /// <summary>
    /// No duplicate check: adding the same manager twice lists it twice.
    /// </summary>
    private void AddComponentSettingsManager([NotNull] IComponentSettingsManager componentSettingsManager)
    {
      this._componentSettingsManagers.Add(componentSettingsManager);
    }

    /// <summary>
    /// Any matching change or deletion rescans the whole folder rather than updating one entry, so
    /// a single edit that raises several events causes several full rescans.
    /// </summary>
    private void FileSystemChanged([NotNull] object sender, [NotNull] FileSystemEventArgs e)
    {
      this.GetSettingsFiles();
    }
  }
}
