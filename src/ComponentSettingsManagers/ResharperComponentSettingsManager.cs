using System;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.ComponentModel;

namespace SettingsManager.ComponentSettingsManagers {
  /// <summary>
  /// Responsible for managing a R# component settings.
  /// </summary>
  internal class ResharperComponentSettingsManager : IComponentSettingsManager {
    /// <summary>
    /// Initializes a new instance of the <see cref="ResharperComponentSettingsManager" /> class.
    /// </summary>
    /// <param name="componentTagName">The name of the XML element of the R# configuration file that corresponds to a R# component.</param>
    /// <param name="name">The name.</param>
    public ResharperComponentSettingsManager([NotNull] string componentTagName, [NotNull] string name) {
      ComponentTagName = componentTagName;
      Name = name;
    }

    /// <summary>
    /// Gets the name of the XML element of the R# configuration file that corresponds to a R# component.
    /// </summary>
    /// <value>
    /// The name of the XML element of the R# configuration file that corresponds to a R# component.
    /// </value>
    public string ComponentTagName { get; private set; }

    /// <summary>
    /// Gets the name.
    /// </summary>
    /// <value>
    /// The name.
    /// </value>
    public string Name { get; private set; }

    /// <summary>
    /// Gets the options form.
    /// </summary>
    /// <returns>The options form, or <c>null</c> if it doesn't exists.</returns>
    public virtual SettingsManagerOptionsForm GetOptionsForm() {
      return null;
    }

    /// <summary>
    /// Loads the options.
    /// </summary>
    /// <param name="optionsElement">The options XML element.</param>
    /// <returns>The loaded options.</returns>
    public virtual object LoadOptions(XmlElement optionsElement) {
      // The base manager keeps no options; subclasses that keep options must override this and
      // SaveOptions together.
      throw new NotSupportedException();
    }

    /// <summary>
    /// Loads the R# settings.
    /// </summary>
    /// <param name="component">The R# component.</param>
    /// <param name="element">The element.</param>
    /// <param name="options">The options.</param>
    public virtual void LoadSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement element, [CanBeNull] object options) {
      component.ReadFromXml(element);
    }

    /// <summary>
    /// Saves the options.
    /// </summary>
    /// <param name="optionsElement">The options XML element.</param>
    /// <param name="options">The options.</param>
    public virtual void SaveOptions(XmlElement optionsElement, [NotNull] object options) {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Saves the R# settings into <see cref="XmlElement" />.
    /// </summary>
    /// <param name="component">The R# component.</param>
    /// <param name="element">The element.</param>
    /// <param name="options">The options.</param>
    public virtual void SaveSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement element, [CanBeNull] object options) {
      component.WriteToXml(element);
    }

    public override string ToString() {
      // Tree and list controls show the manager by this display name.
      return Name;
    }

    /// <summary>
    /// Updates the settings.
    /// </summary>
    /// <param name="component">The R# component.</param>
    /// <param name="componentSettingsNode">The XML node of the R# component settings.</param>
    /// <param name="options">The options.</param>
    /// <returns>Value indicating whether R# settings was changed after the update process.</returns>
    public virtual bool UpdateSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement componentSettingsNode, [CanBeNull] object options) {
      // The base update never changes anything and reports no change.
      return false;
    }
  }
}
