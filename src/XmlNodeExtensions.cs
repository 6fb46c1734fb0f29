using System.Xml;
using JetBrains.Annotations;
using JetBrains.Util;
using SettingsManager.Properties;

namespace SettingsManager {
  /// <summary>
  /// Extension methods for <see cref="XmlNode" />.
  /// </summary>
  internal static class XmlNodeExtensions {
    /// <summary>
    /// Gets the R# settings root node.
    /// </summary>
    /// <param name="xmlDocument">The XML document.</param>
    /// <returns>The R# settings root node or <c>null</c> if it wasn't found.</returns>
    [CanBeNull]
    public static XmlElement GetRootSettingsFileNode([NotNull] this XmlDocument xmlDocument) {
      // The root element name comes from resources, so renaming it there changes what files can be
      // read.
      return xmlDocument.SelectSingleElement(Resources.SettingsFileRootNodeName);
    }

    /// <summary>
    /// Gets the R# settings node.
    /// </summary>
    /// <param name="xmlDocument">The XML document.</param>
    /// <returns>The R# settings node or <c>null</c> if it wasn't found.</returns>
    [CanBeNull]
    public static XmlElement GetResharperSettingsNode([NotNull] this XmlDocument xmlDocument) {
      XmlElement rootNode = xmlDocument.GetRootSettingsFileNode();
      // Returns null when the root is missing or has no such child, so callers must check for both
      // cases.
      return rootNode == null ? null : rootNode[Resources.SettingsFileResharperSettingsNodeName];
    }

    /// <summary>
    /// Gets the sharing setting node.
    /// </summary>
    /// <param name="xmlDocument">The XML document.</param>
    /// <returns>The sharing setting node or <c>null</c> if it wasn't found.</returns>
    [CanBeNull]
    public static XmlElement GetSharingSettingsNode([NotNull] this XmlDocument xmlDocument) {
      XmlElement rootNode = xmlDocument.GetRootSettingsFileNode();
      // Looks up the same root as the settings node; null means the file holds no sharing
      // settings.
      return rootNode == null ? null : rootNode[Resources.SettingsFileSharingSettingsNodeName];
    }
  }
}
