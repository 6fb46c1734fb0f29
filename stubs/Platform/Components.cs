// Stand-ins for ReSharper's settings components that the plug-in's settings groups save and load:
// code cleanup, code style, code annotations, to-do items and shared templates.
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Psi.CodeStyle;
using JetBrains.Util;

namespace JetBrains.ReSharper.Feature.Services.CodeCleanup
{
  public sealed class CodeCleanupProfile
  {
    public CodeCleanupProfile(string name, bool isDefault)
    {
      Name = name;
      IsDefault = isDefault;
    }

    public string Name { get; private set; }

    public bool IsDefault { get; private set; }
  }

  /// <summary>The code cleanup profiles: the default ones and the user's. Reading XML adds the file's profiles.</summary>
  [ShellComponentImplementation]
  public sealed class CodeCleanup : IXmlExternalizableShellComponent
  {
    public CodeCleanup()
    {
      Profiles = new List<CodeCleanupProfile> { new CodeCleanupProfile("Full Cleanup", true), new CodeCleanupProfile("Reformat Code", true) };
    }

    public ICollection<CodeCleanupProfile> Profiles { get; set; }

    public string TagName
    {
      get { return "CodeCleanup"; }
    }

    public XmlExternalizationScope Scope
    {
      get { return XmlExternalizationScope.GLOBAL; }
    }

    public void ReadFromXml(XmlElement element)
    {
      foreach (var profile in element.ChildNodes.OfType<XmlElement>().Where(e => e.Name == "Profile"))
        Profiles.Add(new CodeCleanupProfile(profile.GetAttribute("name"), false));
    }

    public void WriteToXml(XmlElement element)
    {
      foreach (var profile in Profiles.Where(p => !p.IsDefault))
        XmlUtil.CreateElement(element, "Profile").SetAttribute("name", profile.Name);
    }

    public void Init()
    {
    }

    public void Dispose()
    {
    }
  }
}

namespace JetBrains.ReSharper.Psi.CodeStyle
{
  public enum CodeStyleSettingsSharing
  {
    ShareWithOtherUsers,
    ForceDoNotShareWithOtherProjectsAndUsers
  }

  public abstract class CodeStyleSettingsManager : PlainXmlComponent
  {
    private XmlElement _codeStyleSettings;

    protected CodeStyleSettingsManager()
      : base("CodeStyleSettings")
    {
    }

    public static CodeStyleSettingsManager Instance
    {
      get { return Shell.Instance.GetComponent<CodeStyleSettingsManager>(); }
    }

    /// <summary>The settings in use; null makes the next read take them again from the stored XML.</summary>
    public XmlElement CodeStyleSettings
    {
      get { return _codeStyleSettings ?? (_codeStyleSettings = (XmlElement)Settings.CloneNode(true)); }
      set { _codeStyleSettings = value; }
    }
  }
}

namespace JetBrains.ReSharper.Psi.Impl.CodeStyle
{
  /// <summary>The global code style settings, plain XML (naming rules with abbreviations, custom dictionaries).</summary>
  [ShellComponentImplementation]
  public sealed class CodeStyleSettingsManagerImpl : CodeStyleSettingsManager, IXmlExternalizableShellComponent
  {
  }

  /// <summary>The code style settings of the open solution, and whether they are shared.</summary>
  [SolutionComponentImplementation]
  public sealed class SolutionCodeStyleSettingsImpl : PlainXmlComponent, ISolutionComponent
  {
    public SolutionCodeStyleSettingsImpl()
      : base("CodeStyleSettings")
    {
      Sharing = new Property<CodeStyleSettingsSharing>(CodeStyleSettingsSharing.ShareWithOtherUsers);
    }

    public Property<CodeStyleSettingsSharing> Sharing { get; private set; }

    public void AfterSolutionOpened()
    {
    }

    public void BeforeSolutionClosed()
    {
    }
  }
}

namespace JetBrains.ReSharper.TodoExplorer
{
  /// <summary>The to-do patterns of the open solution; counts how often it was told that they changed.</summary>
  [SolutionComponentImplementation]
  public sealed class TodoManager : PlainXmlComponent, ISolutionComponent
  {
    public TodoManager()
      : base("TodoManager")
    {
    }

    public int SettingsChangedCount { get; private set; }

    public static TodoManager GetInstance(ISolution solution)
    {
      return solution.GetComponent<TodoManager>();
    }

    public void SettingsChanged(bool refresh)
    {
      SettingsChangedCount++;
    }

    public void AfterSolutionOpened()
    {
    }

    public void BeforeSolutionClosed()
    {
    }
  }
}

namespace JetBrains.ReSharper.LiveTemplates
{
  /// <summary>The live templates shared in the solution; plain XML, closed and reopened around a load.</summary>
  [SolutionComponentImplementation]
  public sealed class SharedSolutionTemplateManager : PlainXmlComponent, ISolutionComponent
  {
    public SharedSolutionTemplateManager()
      : base("SharedSolutionTemplateManager")
    {
    }

    public bool IsOpen { get; private set; }

    public void AfterSolutionOpened()
    {
      IsOpen = true;
    }

    public void BeforeSolutionClosed()
    {
      IsOpen = false;
    }
  }
}

namespace JetBrains.ReSharper.Psi.CodeAnnotations
{
  /// <summary>The code annotation namespaces; plain XML.</summary>
  [ShellComponentImplementation]
  public sealed class CodeAnnotationsCache : PlainXmlComponent, IXmlExternalizableShellComponent
  {
    public CodeAnnotationsCache()
      : base("CodeAnnotations")
    {
    }
  }
}
