using System;
using System.Windows.Forms;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.ComponentModel;

namespace SettingsManager.ComponentSettingsManagers
{
  /// <summary>
  /// Base handler for one settings section, keyed by ComponentTagName and shown to the user by
  /// Name. The default members pass XML straight to the component, so subclasses override only
  /// where a section needs different handling.
  /// </summary>
  internal class ComponentSettingsManager
  {
    public ComponentSettingsManager([NotNull] string componentTagName, [NotNull] string name)
    {
      Name = name;
      ComponentTagName = componentTagName;
    }

    [NotNull]
    public string ComponentTagName { get;  private set; }

    [NotNull]
    public string Name { get; private set; }

    public override String ToString()
    {
      // Returning Name lets list controls and similar UI show this handler by its display name
      // without a custom formatter.
      return Name;
    }

    #region Overridable members

    /// <summary>Loads a component's settings from a specified XML element.</summary>
    /// <param name="component">A component whose settings are to be loaded.</param>
    /// <param name="element">A <see cref="T:System.Xml.XmlElement"/> that contains XML to be loaded.</param>
    public virtual void LoadSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement element)
    {
      // The component reads the element itself, so this handler adds no checks of the XML shape.
      component.ReadFromXml(element);
    }

    /// <summary>Saves a component's settings to a specified XML element.</summary>
    /// <param name="component">A component whose settings are to be saved.</param>
    /// <param name="element">An <see cref="T:System.Xml.XmlElement"/> to be saved.</param>
    public virtual void SaveSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement element)
    {
      component.WriteToXml(element);
    }

    /// <summary>Updates a component's settings.</summary>
    /// <param name="component">A component whose settings are to be updated.</param>
    /// <param name="componentSettingsNode">An <see cref="T:System.Xml.XmlElement"/> that contains component's settings to be updated.</param>
    public virtual void UpdateSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement componentSettingsNode)
    {
    }

    #endregion
  }
}
