// Stand-in for ReSharper's code analysis (daemon) and its highlighting settings component.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Daemon.Impl;
using JetBrains.Util;

namespace JetBrains.ReSharper.Daemon
{
  public enum Severity
  {
    DO_NOT_SHOW,
    HINT,
    SUGGESTION,
    WARNING,
    ERROR
  }

  public enum ValueAnalysisMode
  {
    OPTIMISTIC,
    PESSIMISTIC
  }

  /// <summary>A highlighting that can be configured, with the severity it has by default.</summary>
  public sealed class SeverityConfiguration
  {
    public SeverityConfiguration(string id, Severity defaultSeverity)
    {
      Id = id;
      DefaultSeverity = defaultSeverity;
    }

    public string Id { get; private set; }

    public Severity DefaultSeverity { get; private set; }
  }

  public abstract class HighlightingSettingsManager
  {
    public static HighlightingSettingsManager Instance
    {
      get { return Shell.Instance.GetComponent<HighlightingSettingsManager>(); }
    }
  }

  /// <summary>The severities the user set, the value analysis mode and the analysis flags.</summary>
  public sealed class HighlightingSettings : IXmlExternalizable
  {
    private readonly HighlightingSettingsManagerImpl _manager;
    private readonly Dictionary<string, Severity> _severities = new Dictionary<string, Severity>();

    public HighlightingSettings(HighlightingSettingsManagerImpl manager)
    {
      _manager = manager;
      AnalysisEnabled = true;
      IdentifierHighlightingEnabled = true;
      ShowImportPopup = true;
    }

    public bool IdentifierHighlightingEnabled { get; set; }

    public bool AnalysisEnabled { get; set; }

    public bool ShowAnalysisOptionsInActionList { get; set; }

    public bool ShowImportPopup { get; set; }

    public ValueAnalysisMode ValueAnalysisMode { get; set; }

    public IEnumerable<string> SeverityIds
    {
      get { return _severities.Keys.ToList(); }
    }

    public Severity GetSeverity(string id)
    {
      Severity severity;
      if (_severities.TryGetValue(id, out severity))
        return severity;
      var configuration = _manager.SeverityConfigurations.FirstOrDefault(c => c.Id == id);
      return configuration != null ? configuration.DefaultSeverity : Severity.WARNING;
    }

    public void SetSeverity(string id, Severity severity)
    {
      _severities[id] = severity;
    }

    public HighlightingSettings Clone()
    {
      var clone = new HighlightingSettings(_manager)
      {
        IdentifierHighlightingEnabled = IdentifierHighlightingEnabled,
        AnalysisEnabled = AnalysisEnabled,
        ShowAnalysisOptionsInActionList = ShowAnalysisOptionsInActionList,
        ShowImportPopup = ShowImportPopup,
        ValueAnalysisMode = ValueAnalysisMode
      };
      foreach (var pair in _severities)
        clone._severities[pair.Key] = pair.Value;
      return clone;
    }

    public void ReadFromXml(XmlElement element)
    {
      var mode = element["ValueAnalysisMode"];
      if (mode != null)
        ValueAnalysisMode = (ValueAnalysisMode)System.Enum.Parse(typeof(ValueAnalysisMode), mode.InnerText);
      var table = element["SeverityTable"];
      if (table == null)
        return;
      foreach (XmlElement item in table.ChildNodes.OfType<XmlElement>())
        SetSeverity(item.Name, (Severity)System.Enum.Parse(typeof(Severity), item.InnerText));
    }

    public void WriteToXml(XmlElement element)
    {
      XmlUtil.CreateLeafElementWithValue(element, "ValueAnalysisMode", ValueAnalysisMode.ToString());
      var table = XmlUtil.CreateElement(element, "SeverityTable");
      foreach (var pair in _severities)
        XmlUtil.CreateLeafElementWithValue(table, pair.Key, pair.Value.ToString());
    }
  }

  /// <summary>Solution-wide analysis; keeps the option it is given.</summary>
  [SolutionComponentImplementation]
  public sealed class SolutionAnalysisService : IComponent
  {
    public bool AnalysisEnabledOption { get; set; }

    public static SolutionAnalysisService GetInstance(ISolution solution)
    {
      return solution.GetComponent<SolutionAnalysisService>();
    }

    public void Init()
    {
    }

    public void Dispose()
    {
    }
  }

  /// <summary>Code analysis of the open solution; keeps whether it is suspended and counts the invalidations.</summary>
  [SolutionComponentImplementation]
  public sealed class Daemon : IComponent
  {
    public bool Suspended { get; set; }

    public int InvalidationCount { get; private set; }

    public static Daemon GetInstance(ISolution solution)
    {
      return solution.GetComponent<Daemon>();
    }

    public void Invalidate()
    {
      InvalidationCount++;
    }

    public void InvalidateAll()
    {
      InvalidationCount++;
    }

    public void Init()
    {
    }

    public void Dispose()
    {
    }
  }

  /// <summary>Which files and folders the analysis skips; plain XML.</summary>
  [SolutionComponentImplementation]
  public sealed class DaemonSolutionSettings : PlainXmlComponent, ISolutionComponent
  {
    public DaemonSolutionSettings()
      : base("Daemon.SolutionSettings")
    {
    }

    public void AfterSolutionOpened()
    {
    }

    public void BeforeSolutionClosed()
    {
    }
  }
}

namespace JetBrains.ReSharper.Daemon.Impl
{
  [ShellComponentImplementation]
  public sealed class HighlightingSettingsManagerImpl : HighlightingSettingsManager, IXmlExternalizableShellComponent
  {
    public HighlightingSettingsManagerImpl()
    {
      SeverityConfigurations = new List<SeverityConfiguration>
      {
        new SeverityConfiguration("UnusedVariable", Severity.WARNING),
        new SeverityConfiguration("RedundantUsingDirective", Severity.WARNING),
        new SeverityConfiguration("PossibleNullReferenceException", Severity.WARNING),
        new SeverityConfiguration("ConvertToAutoProperty", Severity.SUGGESTION),
        new SeverityConfiguration("InconsistentNaming", Severity.WARNING)
      };
      Settings = new HighlightingSettings(this);
    }

    public IList<SeverityConfiguration> SeverityConfigurations { get; private set; }

    public HighlightingSettings Settings { get; set; }

    public string TagName
    {
      get { return "HighlightingSettings"; }
    }

    public XmlExternalizationScope Scope
    {
      get { return XmlExternalizationScope.GLOBAL; }
    }

    public void ReadFromXml(XmlElement element)
    {
      var settings = new HighlightingSettings(this);
      settings.ReadFromXml(element);
      Settings = settings;
    }

    public void WriteToXml(XmlElement element)
    {
      Settings.WriteToXml(element);
    }

    public void Init()
    {
    }

    public void Dispose()
    {
    }
  }
}
