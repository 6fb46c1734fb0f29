/*
 * Builds a WinForms tree node that describes one settings file. Its label is the file's display
 * name, its icon depends on whether it is a global shared file, and its Tag holds the file. Child
 * nodes show the file's path, its auto-update flag and where its R# settings are stored. A "Stored
 * settings" child lists every registered component settings manager by name, green when this file
 * stores it and gray otherwise. For a shared file, each entry also walks the parent chain to
 * report which ancestor it overrides or inherits from.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using JetBrains.Annotations;
using SettingsManager.ComponentSettingsManagers;

namespace SettingsManager {
  /// <summary>
  /// Represents a shared settings file tree node.
  /// </summary>
  [Serializable]
  internal sealed class SettingsFileTreeNode : TreeNode {
    public SettingsFileTreeNode([NotNull] SettingsFile settingsFile) {
      Text = GetText(settingsFile);

      int imageIndex = GetImageIndex(settingsFile);
      ImageIndex = imageIndex;
      SelectedImageIndex = imageIndex;
      // All three indices get the same value, so the icon stays the same when the node is
      // selected.
      StateImageIndex = imageIndex;

      Tag = settingsFile;

      CreateInfoNodes(settingsFile);
    }

    /// <summary>
    /// Deserialization constructor needed by the Serializable attribute; the base restores the
    /// node's state and none of the info nodes are rebuilt.
    /// </summary>
    [UsedImplicitly]
    public SettingsFileTreeNode([NotNull] SerializationInfo serializationInfo, StreamingContext context)
      : base(serializationInfo, context) {
    }

    private static int GetImageIndex([NotNull] SettingsFile settingsFile) {
      var sharedSettingsFile = settingsFile as SharedSettingsFile;
      if (sharedSettingsFile != null) {
        return sharedSettingsFile.IsGlobal ? (int) ImageType.GlobalSettingsFile : (int) ImageType.SharedSettingsFile;
      }

      // Files that are not SharedSettingsFile instances reuse the shared-file icon.
      return (int) ImageType.SharedSettingsFile;
    }

    [NotNull]
    private static string GetText([NotNull] SettingsFile settingsFile) {
      return settingsFile.DisplayName;
    }

    private void CreateInfoNodes([NotNull] SettingsFile settingsFile) {
      string text = string.Format(CultureInfo.InvariantCulture, "Path: {0}", settingsFile.Path.FullPath);
      CreateInformationNode(text, settingsFile);

      text = string.Format(CultureInfo.InvariantCulture, "Update common R# settings: {0}", settingsFile.AutoUpdateCommonSettings);
      CreateInformationNode(text, settingsFile);

      // A null external container path means the R# settings are embedded in the settings file
      // itself.
      string value = settingsFile.ExternalSettingsContainerFilePath == null ? "stored inside the file." : "stored externally.";
      text = string.Format(CultureInfo.InvariantCulture, "R# settings location: {0}", value);
      TreeNode externalContainerNode = CreateInformationNode(text, settingsFile);

      if (settingsFile.ExternalSettingsContainerFilePath != null) {
        value = settingsFile.ExternalSettingsContainerFilePath.FullPath;
        // A relative path is shown together with its resolved absolute form, e.g. "Path: x.xml
        // (C:\s\x.xml)".
        if (!settingsFile.ExternalSettingsContainerFilePath.IsAbsolute) {
          value = string.Format("{0} ({1})", value, settingsFile.ExternalSettingsContainerAbsoluteFilePath.FullPath);
        }

        text = string.Format(CultureInfo.InvariantCulture, "Path: {0}", value);
        CreateInformationNode(text, settingsFile, externalContainerNode);
      }

      TreeNode componentsNode = CreateInformationNode("Stored settings", settingsFile);

      var sharedSettingsFile = settingsFile as SharedSettingsFile;

      // Managers are sorted by Name so the list shows in alphabetical order, whatever the
      // registration order.
      foreach (IComponentSettingsManager componentSettingsManager in ResharperSettingsManager.Instance.ComponentSettingsManagers.OrderBy(m => m.Name)) {
        bool storedInFile = settingsFile.SettingsManagers.Contains(componentSettingsManager);
        int imageIndex = storedInFile ? (int) ImageType.GreenBullet : (int) ImageType.GrayBullet;

        text = componentSettingsManager.Name;

        if (sharedSettingsFile != null) {
          SharedSettingsFile parentSettingsFile = sharedSettingsFile.ParentSettingsFile;
          // Stops at the nearest ancestor that stores this component; if no ancestor does,
          // parentSettingsFile ends as null and no suffix is added.
          while (parentSettingsFile != null) {
            if (parentSettingsFile.SettingsManagers.Contains(componentSettingsManager)) {
              break;
            }

            parentSettingsFile = parentSettingsFile.ParentSettingsFile;
          }

          if (parentSettingsFile != null) {
            if (storedInFile) {
              text += string.Format(CultureInfo.InvariantCulture, " (Overrides '{0}' settings)", GetText(parentSettingsFile));
            }
            else {
              text += string.Format(CultureInfo.InvariantCulture, " (Inherits '{0}' settings)", GetText(parentSettingsFile));
            }
          }
        }

        CreateInformationNode(text, settingsFile, componentsNode, imageIndex);
      }
    }

    [NotNull]
    private TreeNode CreateInformationNode([NotNull] string text, SettingsFile settingsFile, [CanBeNull] TreeNode parentNode = null, int imageIndex = 5) {
      var node = new TreeNode(text, imageIndex, imageIndex) {Tag = settingsFile};
      // With no explicit parent the node goes directly under this file node.
      if (parentNode == null) {
        parentNode = this;
      }

      parentNode.Nodes.Add(node);

      return node;
    }
  }
}
