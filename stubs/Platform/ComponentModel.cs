// Stand-in for ReSharper's component model: the component interfaces and attributes that the plug-in uses.
using System;
using System.Xml;
using JetBrains.Util;

namespace JetBrains.ComponentModel
{
  public interface IComponent : IDisposable
  {
    void Init();
  }

  public interface IShellComponent : IComponent
  {
  }

  public interface IXmlExternalizableComponent : IComponent, IXmlExternalizable
  {
    string TagName { get; }

    XmlExternalizationScope Scope { get; }
  }

  public interface IXmlExternalizableShellComponent : IXmlExternalizableComponent, IShellComponent
  {
  }

  public enum ProgramConfigurations
  {
    ALL
  }

  /// <summary>Marks a class that the shell creates as a shell component.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentImplementationAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentInterfaceAttribute : Attribute
  {
    public ShellComponentInterfaceAttribute(ProgramConfigurations configurations)
    {
    }
  }

  /// <summary>Marks a class that each opened solution creates as a solution component.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SolutionComponentImplementationAttribute : Attribute
  {
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SolutionComponentInterfaceAttribute : Attribute
  {
    public SolutionComponentInterfaceAttribute(ProgramConfigurations configurations)
    {
    }
  }

  /// <summary>
  /// Base of the stand-in components whose settings are plain XML: they keep the XML they read
  /// and write it back.
  /// </summary>
  public abstract class PlainXmlComponent : IXmlExternalizableComponent
  {
    private readonly XmlDocument _document = new XmlDocument();

    protected PlainXmlComponent(string tagName)
    {
      TagName = tagName;
      _document.AppendChild(_document.CreateElement(tagName));
    }

    public string TagName { get; private set; }

    public XmlExternalizationScope Scope
    {
      get { return XmlExternalizationScope.GLOBAL; }
    }

    /// <summary>The settings as last read.</summary>
    public XmlElement Settings
    {
      get { return _document.DocumentElement; }
    }

    public virtual void Init()
    {
    }

    public virtual void Dispose()
    {
    }

    public virtual void ReadFromXml(XmlElement element)
    {
      Settings.RemoveAll();
      foreach (XmlAttribute attribute in element.Attributes)
        Settings.Attributes.Append((XmlAttribute)_document.ImportNode(attribute, true));
      foreach (XmlNode child in element.ChildNodes)
        Settings.AppendChild(_document.ImportNode(child, true));
    }

    public virtual void WriteToXml(XmlElement element)
    {
      var document = element.OwnerDocument;
      foreach (XmlAttribute attribute in Settings.Attributes)
        element.Attributes.Append((XmlAttribute)document.ImportNode(attribute, true));
      foreach (XmlNode child in Settings.ChildNodes)
        element.AppendChild(document.ImportNode(child, true));
    }
  }
}
