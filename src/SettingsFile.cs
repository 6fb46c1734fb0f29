using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.Util;
using SettingsManager.ComponentSettingsManagers;
using SettingsManager.Properties;

namespace SettingsManager
{
    internal class SettingsFile
    {
        /// <summary>
        /// Path is kept as given. Name is the file name without the settings extension. For
        /// example, with a two-part extension such as ".x.y", "Team.x.y" gives "Team", where
        /// GetFileNameWithoutExtension would give "Team.x".
        /// </summary>
        protected SettingsFile([NotNull] string filePath)
        {
            Path = new FileSystemPath(filePath);
            // The settings file extension has a dot inside it, so the whole of it is taken off.
            string fileName = System.IO.Path.GetFileName(filePath);
            // The dot is added before the resource value, and the match ignores case. A name that
            // lacks this extension falls back to dropping only its last extension.
            string extension = "." + Resources.SettingsFileExtension;
            Name = fileName.EndsWith(extension, StringComparison.OrdinalIgnoreCase)
                       ? fileName.Substring(0, fileName.Length - extension.Length)
                       : System.IO.Path.GetFileNameWithoutExtension(filePath);

            // Every registered manager starts as included. Only LoadContents finding an
            // excluded-groups element, or a caller assigning the property, narrows the set.
            SettingsManagers = ResharperSettingsManager.Instance.ComponentSettingsManagers;
            SettingsManagersOptions = new Dictionary<string, object>();
        }


        public bool AutoUpdateCommonSettings { get; set; }


        public bool ClearReadOnlyFlagOnUpdates { get; set; }


        /// <summary>
        /// A relative external path is resolved against the folder that holds this file. An
        /// absolute one is wrapped in a new FileSystemPath. With no external path, the settings
        /// live in this file itself.
        /// </summary>
        public FileSystemPath ExternalSettingsContainerAbsoluteFilePath
        {
            get
            {
                if (ExternalSettingsContainerFilePath != null)
                {
                    if (!ExternalSettingsContainerFilePath.IsAbsolute)
                    {
                        return Path.Directory.Combine(ExternalSettingsContainerFilePath.FullPath);
                    }
                    return new FileSystemPath(ExternalSettingsContainerFilePath.FullPath);
                }
                return Path;
            }
        }


        /// <summary>
        /// Stored as read from the file or set by a caller, and possibly relative. SaveContents
        /// writes its FullPath back, and the property above resolves it for reads and writes.
        /// </summary>
        public FileSystemPath ExternalSettingsContainerFilePath { get; set; }


        public string Name { get; private set; }


        public virtual string DisplayName
        {
            get
            {
                return Name;
            }
        }


        public FileSystemPath Path { get; private set; }


        /// <summary>
        /// The included managers. After LoadContents this can be a deferred query over the excluded
        /// list, so it is re-evaluated on each enumeration.
        /// </summary>
        [NotNull] public IEnumerable<IComponentSettingsManager> SettingsManagers { get; set; }


        /// <summary>
        /// Keyed by ComponentTagName. Each value is whatever that manager's LoadOptions returned,
        /// and it is handed back to SaveOptions when saving.
        /// </summary>
        public Dictionary<string, object> SettingsManagersOptions { get; private set; }


        /// <summary>
        /// Writes nothing to disk; a later SaveContents call creates the file. It throws if a file
        /// already exists, so an existing file must be opened through Load instead.
        /// </summary>
        [NotNull] public static SettingsFile Create([NotNull] string filePath)
        {
            if (File.Exists(filePath))
            {
                throw new InvalidOperationException("A file at the specified path already exists.");
            }

            var file = new SettingsFile(filePath)
                           {
                               AutoUpdateCommonSettings = true,
                               ClearReadOnlyFlagOnUpdates = false
                           };
            return file;
        }


        /// <summary>
        /// Returns null when LoadContents fails. The error has already been shown to the user by
        /// then.
        /// </summary>
        [CanBeNull] public static SettingsFile Load([NotNull] string filePath)
        {
            var file = new SettingsFile(filePath);
            if (!file.LoadContents())
            {
                return null;
            }
            return file;
        }


        public bool LoadResharperSettings()
        {
            return LoadResharperSettings(ResharperSettingsManager.Instance.ComponentSettingsManagers);
        }


        /// <summary>
        /// Up to three attempts. An IOException, such as a file held by another process, waits
        /// three seconds and retries. Any other exception stops at once. If all three attempts hit
        /// IOException, the last one is reported after about nine seconds of waiting.
        /// </summary>
        public virtual bool LoadResharperSettings([NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            Exception exception = null;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var document = new XmlDocument();
                    document.Load(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                    XmlElement settingsNode = document.GetResharperSettingsNode();

                    if (settingsNode == null)
                    {
                        return true;
                    }
                    // Only managers that are both requested and included in this file are loaded.
                    settingsManagers = settingsManagers.Where(m => SettingsManagers.Contains(m));
                    ResharperSettingsManager.Instance.LoadResharperSettings(settingsNode,
                                                                            settingsManagers,
                                                                            SettingsManagersOptions);

                    // Clears an IOException kept from an earlier failed attempt, so that a later
                    // success returns true.
                    exception = null;
                }
                catch (IOException ex)
                {
                    exception = ex;
                    Thread.Sleep(new TimeSpan(0, 0, 0, 3));
                    continue;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                // Reached after a success or a non-IO exception. Only the IOException path loops
                // again.
                break;
            }

            if (exception == null)
            {
                return true;
            }
            MessageBoxExtensions.ShowError(exception, "Error", "An error occurred while loading settings file.");
            return false;
        }


        public bool SaveContents()
        {
            try
            {
                var document = new XmlDocument();
                if (File.Exists(Path.FullPath))
                {
                    document.Load(Path.FullPath);
                }
                // The helper empties an existing sharing node, so the attributes appended below
                // replace the old ones instead of duplicating them.
                XmlElement sharedSettingsNode = GetSharingSettingsNode(document);

                XmlAttribute versionAttribute = document.CreateAttribute(Resources.SettingsFileRootNodeVersionAttributeName);
                versionAttribute.Value = Resources.SettingsFileVersion;
                sharedSettingsNode.Attributes.Append(versionAttribute);

                XmlAttribute autoUpdateCommonSettingsAttribute =
                    document.CreateAttribute(Resources.AutoUpdateCommonSettingsAttributeName);
                autoUpdateCommonSettingsAttribute.Value = AutoUpdateCommonSettings.ToString();
                sharedSettingsNode.Attributes.Append(autoUpdateCommonSettingsAttribute);

                XmlAttribute clearReadOnlyFlagOnUpdatesAttribute =
                    document.CreateAttribute(Resources.ClearReadOnlyFlagOnUpdatesAttributeName);
                clearReadOnlyFlagOnUpdatesAttribute.Value = ClearReadOnlyFlagOnUpdates.ToString();
                sharedSettingsNode.Attributes.Append(clearReadOnlyFlagOnUpdatesAttribute);

                if (ExternalSettingsContainerFilePath != null)
                {
                    XmlAttribute externalSettingsFilePathAttribute =
                        document.CreateAttribute(Resources.ExternalSettingsFilePathAttributeName);
                    externalSettingsFilePathAttribute.Value = ExternalSettingsContainerFilePath.FullPath;
                    sharedSettingsNode.Attributes.Append(externalSettingsFilePathAttribute);
                }

                // Stored as the inverse of the included set: every registered manager missing from
                // SettingsManagers is written by its ComponentTagName. LoadContents reads these
                // names back to rebuild SettingsManagers.
                IEnumerable<IComponentSettingsManager> excludedManagers =
                    ResharperSettingsManager.Instance.ComponentSettingsManagers.Where(m => !SettingsManagers.Contains(m));

                if (excludedManagers.Any())
                {
                    var excludedGroupsNode = document.CreateElement(Resources.SettingsFileExcludedSettingsGroupsElementName);
                    sharedSettingsNode.AppendChild(excludedGroupsNode);
                    foreach (IComponentSettingsManager excludedManager in excludedManagers)
                    {
                        var excludedGroupNode = document.CreateElement(Resources.SettingsFileExcludedSettingsGroupElementName);
                        excludedGroupsNode.AppendChild(excludedGroupNode);
                        var attribute = document.CreateAttribute(Resources.SettingsFileExcludedSettingsGroupNameAttribute);
                        attribute.Value = excludedManager.ComponentTagName;
                        excludedGroupNode.Attributes.Append(attribute);
                    }
                }

                // Each options entry becomes a child element named after its key. An entry whose
                // key matches no included manager is dropped from the file.
                if (SettingsManagersOptions.Any())
                {
                    XmlElement optionsNode = document.CreateElement(
                        Resources.SettingsFileSettingsGroupsOptionsElementName);
                    sharedSettingsNode.AppendChild(optionsNode);

                    foreach (var options in SettingsManagersOptions)
                    {
                        IComponentSettingsManager manager =
                            SettingsManagers.Where(m => m.ComponentTagName == options.Key).FirstOrDefault();
                        if (manager != null)
                        {
                            XmlElement optionNode = document.CreateElement(options.Key);
                            optionsNode.AppendChild(optionNode);
                            manager.SaveOptions(optionNode, options.Value);
                        }
                    }
                }
                // Clears the read-only attribute, when the flag asks for it, before Save tries to
                // write over the file.
                UpdateReadOnlyFlag(Path.FullPath);
                document.Save(Path.FullPath);
            }
            catch (Exception ex)
            {
                MessageBoxExtensions.ShowError(ex, "Error", "An error occurred while saving the settings file.");
                return false;
            }
            return true;
        }


        public bool SaveResharperSettings()
        {
            return SaveResharperSettings(ResharperSettingsManager.Instance.ComponentSettingsManagers);
        }


        public virtual bool SaveResharperSettings([NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            try
            {
                var document = new XmlDocument();
                if (File.Exists(ExternalSettingsContainerAbsoluteFilePath.FullPath))
                {
                    document.Load(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                }

                XmlElement settingsRoot = GetResharperSettingsNode(document);
                settingsManagers = settingsManagers.Where(
                    m => SettingsManagers.Contains(m));
                ResharperSettingsManager.Instance.SaveResharperSettings(document,
                                                                        settingsRoot,
                                                                        settingsManagers,
                                                                        SettingsManagersOptions);
                UpdateReadOnlyFlag(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                document.Save(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                return true;
            }
            catch (Exception ex)
            {
                // Walks the InnerException chain and adds a message and stack trace block for each
                // level, outermost first.
                var builder = new StringBuilder();
                builder.AppendLine("An error occurred while saving settings file.");
                Exception exception = ex;
                while (exception != null)
                {
                    builder.AppendLine();
                    builder.AppendLine(exception.Message);
                    builder.AppendLine();
                    builder.AppendLine("Stack trace:");
                    builder.AppendLine(exception.StackTrace);
                    exception = exception.InnerException;
                }
                MessageBox.ShowError(builder.ToString(), "Error");
            }
            return false;
        }


        public override string ToString()
        {
            return Name;
        }


        public bool UpdateCommonResharperSettings()
        {
            return UpdateCommonResharperSettings(ResharperSettingsManager.Instance.ComponentSettingsManagers);
        }


        public virtual bool UpdateCommonResharperSettings(
            [NotNull] IEnumerable<IComponentSettingsManager> settingsManagers)
        {
            try
            {
                if (File.Exists(ExternalSettingsContainerAbsoluteFilePath.FullPath))
                {
                    var document = new XmlDocument();
                    document.Load(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                    XmlElement settingsElement = document.GetResharperSettingsNode();
                    if (settingsElement != null)
                    {
                        settingsManagers = settingsManagers.Where(
                            m => SettingsManagers.Contains(m));
                        // A false result from the update means nothing changed, so the file is
                        // left untouched and still reported as success.
                        if (!ResharperSettingsManager.Instance.UpdateResharperSettings(
                            settingsElement,
                            settingsManagers,
                            SettingsManagersOptions))
                        {
                            return true;
                        }
                        UpdateReadOnlyFlag(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                        document.Save(ExternalSettingsContainerAbsoluteFilePath.FullPath);
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                var builder = new StringBuilder();
                builder.AppendLine("An error occurred while saving settings file.");
                Exception exception = ex;
                while (exception != null)
                {
                    builder.AppendLine();
                    builder.AppendLine(exception.Message);
                    builder.AppendLine();
                    builder.AppendLine("Stack trace:");
                    builder.AppendLine(exception.StackTrace);
                    exception = exception.InnerException;
                }
                MessageBox.ShowError(builder.ToString(), "Error");
            }
            return false;
        }


        protected bool LoadContents()
        {
            // Try multiple times because we have encountered System.IO.IOException:
            // 'The process cannot access the file ... because it is being used by another process.' exceptions.
            Exception exception = null;
            for (var attempt = 0; attempt < 3; attempt++)
            {
                try
                {
                    var document = new XmlDocument();
                    document.Load(Path.FullPath);
                    // Extract reference to the shared settings node.
                    XmlElement sharedSettingsNode = document.GetSharingSettingsNode();
                    if (sharedSettingsNode == null)
                    {
                        XmlElement resharperNode = document.GetResharperSettingsNode();
                        if (resharperNode == null)
                        {
                            // Invalid file content.
                            string errorMessage = string.Format(CultureInfo.InvariantCulture,
                                                                "Failed to load settings file '{0}'. Invalid file content.",
                                                                Path);
                            MessageBox.ShowError(errorMessage, "Error");
                            return false;
                        }
                        // Legacy ReSharper's settings.
                        return true;
                    }

                    // Parse settings.
                    // -- Flags ------------------------------------------------------
                    if (sharedSettingsNode.HasAttribute(Resources.AutoUpdateCommonSettingsAttributeName))
                    {
                        string value = sharedSettingsNode.GetAttribute(Resources.AutoUpdateCommonSettingsAttributeName);
                        // Case-insensitive check; any value other than "true" sets the flag to
                        // false.
                        AutoUpdateCommonSettings = value.ToLower() == "true";
                    }

                    if (sharedSettingsNode.HasAttribute(Resources.ClearReadOnlyFlagOnUpdatesAttributeName))
                    {
                        string value = sharedSettingsNode.GetAttribute(
                            Resources.ClearReadOnlyFlagOnUpdatesAttributeName);
                        ClearReadOnlyFlagOnUpdates = value.ToLower() == "true";
                    }

                    if (sharedSettingsNode.HasAttribute(Resources.ExternalSettingsFilePathAttributeName))
                    {
                        string value = sharedSettingsNode.GetAttribute(Resources.ExternalSettingsFilePathAttributeName);
                        ExternalSettingsContainerFilePath = new FileSystemPath(value);
                        // The external container must already exist. Otherwise loading fails,
                        // because the settings could not be read later.
                        if (!File.Exists(ExternalSettingsContainerAbsoluteFilePath.FullPath))
                        {
                            string errorMessage = string.Format(
                                CultureInfo.InvariantCulture,
                                "Failed to load solution settings. The external settings file '{0}' could not be found.",
                                ExternalSettingsContainerAbsoluteFilePath.FullPath);
                            MessageBox.ShowError(errorMessage, "Error");
                            return false;
                        }
                    }

                    // -- Excluded Settings Groups -----------------------------------
                    var excludedManagers = new List<IComponentSettingsManager>();
                    IEnumerable<IComponentSettingsManager> allManagers =
                        ResharperSettingsManager.Instance.ComponentSettingsManagers;
                    XmlElement excludedGroupsNode =
                        sharedSettingsNode[Resources.SettingsFileExcludedSettingsGroupsElementName];
                    // SettingsManagers is replaced only when this element is present. Group names
                    // that match no registered manager are ignored.
                    if (excludedGroupsNode != null)
                    {
                        // A comment or text node inside this element is skipped.
                        foreach (XmlElement groupNode in excludedGroupsNode.ChildNodes.OfType<XmlElement>())
                        {
                            // Child elements with another name are skipped, as are entries without
                            // the name attribute.
                            if (groupNode.LocalName == Resources.SettingsFileExcludedSettingsGroupElementName)
                            {
                                XmlAttribute attribute =
                                    groupNode.Attributes[Resources.SettingsFileExcludedSettingsGroupNameAttribute];
                                if (attribute != null)
                                {
                                    IComponentSettingsManager manager = allManagers.Where(
                                        m => m.ComponentTagName == attribute.Value).FirstOrDefault();
                                    if (manager != null)
                                    {
                                        excludedManagers.Add(manager);
                                    }
                                }
                            }
                        }
                        // A deferred query over the local excluded list, so managers registered
                        // later are included unless they were listed as excluded.
                        SettingsManagers = allManagers.Where(m => !excludedManagers.Contains(m));
                    }

                    // -- Optional component settings --------------------------------
                    XmlElement optionalSettingsNode =
                        sharedSettingsNode[Resources.SettingsFileSettingsGroupsOptionsElementName];
                    if (optionalSettingsNode != null)
                    {
                        // Existing options are cleared only when the options element exists.
                        // Options are then read only for included managers, matched by tag name,
                        // and a null result from LoadOptions adds no entry.
                        SettingsManagersOptions.Clear();
                        foreach (IComponentSettingsManager manager in SettingsManagers)
                        {
                            XmlElement optionalSettingNode = optionalSettingsNode[manager.ComponentTagName];
                            if (optionalSettingNode != null)
                            {
                                object options = manager.LoadOptions(optionalSettingNode);

                                if (options != null)
                                {
                                    SettingsManagersOptions.Add(manager.ComponentTagName, options);
                                }
                            }
                        }
                    }

                    // Clears an IOException kept from an earlier attempt, so this success returns
                    // true.
                    exception = null;
                }
                catch (IOException ex)
                {
                    exception = ex;
                    Thread.Sleep(new TimeSpan(0, 0, 0, 3));
                    continue;
                }
                catch (Exception ex)
                {
                    exception = ex;
                }
                break;
            }

            if (exception == null)
            {
                return true;
            }
            MessageBoxExtensions.ShowError(exception, "Error", "An error occurred while loading shared settings file.");
            return false;
        }


        [NotNull] private static XmlElement GetResharperSettingsNode([NotNull] XmlDocument document)
        {
            XmlElement rootNode = document.GetRootSettingsFileNode();
            if (rootNode == null)
            {
                XmlComment headerComment = document.CreateComment(Resources.SettingsFileHeaderComment);
                document.AppendChild(headerComment);
                rootNode = document.CreateElement(Resources.SettingsFileRootNodeName);
                document.AppendChild(rootNode);
            }
            XmlElement settingsNode = document.GetResharperSettingsNode();
            if (settingsNode == null)
            {
                settingsNode = XmlUtil.CreateElement(rootNode, Resources.SettingsFileResharperSettingsNodeName);
                rootNode.AppendChild(settingsNode);
            }
            return settingsNode;
        }


        [NotNull] private static XmlElement GetSharingSettingsNode([NotNull] XmlDocument document)
        {
            XmlElement rootNode = document.GetRootSettingsFileNode();
            if (rootNode == null)
            {
                rootNode = document.CreateElement(Resources.SettingsFileRootNodeName);
                document.AppendChild(rootNode);
            }
            XmlElement settingsNode = document.GetSharingSettingsNode();
            if (settingsNode != null)
            {
                settingsNode.RemoveAll();
            }
            else
            {
                settingsNode = XmlUtil.CreateElement(rootNode, Resources.SettingsFileSharingSettingsNodeName);
                rootNode.AppendChild(settingsNode);
            }
            return settingsNode;
        }


        /// <summary>
        /// Does nothing unless the option is on and the file exists. Only the ReadOnly bit is
        /// cleared, and the other attributes are written back unchanged.
        /// </summary>
        private void UpdateReadOnlyFlag([NotNull] string filePath)
        {
            if (!File.Exists(filePath) || !ClearReadOnlyFlagOnUpdates)
            {
                return;
            }
            FileAttributes fileAttributes = File.GetAttributes(filePath);

            if (fileAttributes.HasAny(FileAttributes.ReadOnly))
            {
                fileAttributes &= ~FileAttributes.ReadOnly;
            }
            File.SetAttributes(filePath, fileAttributes);
        }
    }
}
