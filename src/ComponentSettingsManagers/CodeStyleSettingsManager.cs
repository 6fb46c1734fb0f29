/*
 * Reads and writes code style settings as XML for two kinds of component: the global code style
 * settings manager and solution-level code style settings, the latter only when its sharing mode
 * is not ForceDoNotShareWithOtherProjectsAndUsers. UpdateSettings drives the merge: it first calls
 * SaveSettings into a detached temporary element, then copies two parts of that snapshot into the
 * stored component node. Those parts are the custom dictionaries under
 * AgentSmithCSharpStyleSettings/CodeStyleSettings and the Abbreviation children of Naming2, both
 * at the root and inside the CSharp, VB, Web and Xaml sections. It reports true when either part
 * changed the stored node.
 */
namespace SettingsManager.ComponentSettingsManagers {
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml;

    using JetBrains.Annotations;
    using JetBrains.ComponentModel;
    using JetBrains.ReSharper.Psi.CodeStyle;
    using JetBrains.ReSharper.Psi.Impl.CodeStyle;

    internal sealed class CodeStyleSettingsManager : ResharperComponentSettingsManager {
        public CodeStyleSettingsManager() : base("CodeStyleSettings", "Code Style Settings") {}

        /// <summary>
        /// Only the two known component types are handled; any other component passes both checks
        /// and nothing is read.
        /// </summary>
        public override void LoadSettings(IXmlExternalizableComponent component, XmlElement element, object options)
        {
            var codeStyleSettingsManager = component as JetBrains.ReSharper.Psi.CodeStyle.CodeStyleSettingsManager;
            if (codeStyleSettingsManager != null) {
                component.ReadFromXml(element);

                //Ensure that settings are reread from disk. This is particularly important for team code style setting
                //which is sometimes not read correctly even after a complete ReSharper restart
                codeStyleSettingsManager.CodeStyleSettings = null;
                return;
            }

            var solutionCodeStyleSettings = component as SolutionCodeStyleSettingsImpl;
            if (solutionCodeStyleSettings != null)
            {
                // A solution component that is forced not to share keeps its current values, and
                // the XML in element is ignored for it.
                if (solutionCodeStyleSettings.Sharing.Value != CodeStyleSettingsSharing.ForceDoNotShareWithOtherProjectsAndUsers)
                {
                    solutionCodeStyleSettings.ReadFromXml(element);
                }
            }
        }

        /// <summary>
        /// A sharable solution component writes itself. In every other case, including a
        /// non-sharing solution component or an unrelated one, the global instance is written
        /// instead, so the component argument is not what gets serialized there.
        /// </summary>
        public override void SaveSettings(IXmlExternalizableComponent component, XmlElement element, object options)
        {
            var solutionCodeStyleSettings = component as SolutionCodeStyleSettingsImpl;
            if (solutionCodeStyleSettings != null)
            {
                if (solutionCodeStyleSettings.Sharing.Value != CodeStyleSettingsSharing.ForceDoNotShareWithOtherProjectsAndUsers)
                {
                    solutionCodeStyleSettings.WriteToXml(element);
                    return;
                }
            }

            // The global Instance is used here, not the passed component, and nothing is written
            // if it is not the Impl type.
            var codeStyleSettingsManager = JetBrains.ReSharper.Psi.CodeStyle.CodeStyleSettingsManager.Instance as CodeStyleSettingsManagerImpl;
            if (codeStyleSettingsManager != null)
            {
                codeStyleSettingsManager.WriteToXml(element);
            }
        }

        /// <summary>
        /// Builds the current state fresh from the component and compares it section by section
        /// with componentSettingsNode, which it edits in place; everything outside the dictionaries
        /// and abbreviations stays as stored.
        /// </summary>
        public override bool UpdateSettings(IXmlExternalizableComponent component, XmlElement componentSettingsNode, [CanBeNull] object options)
        {
            if (componentSettingsNode.OwnerDocument == null)
            {
                return false;
            }

            // We need to write settings to a temporary node first, because this is the only way to apply modification
            // rules to those settings.
            var dummyElement = componentSettingsNode.OwnerDocument.CreateElement("temp");
            // The temporary element comes from the same document but is never appended, so it
            // holds the snapshot without changing the stored tree, and nodes cloned from it need
            // no import.
            this.SaveSettings(component, dummyElement, options);

            var dictionariesUpdated = UpdateCustomDictionaries(dummyElement, componentSettingsNode);
            var abbreviationsUpdated = UpdateAbbreviationSettings(dummyElement, componentSettingsNode);

            // Both updates are evaluated into variables first so that the abbreviation merge still
            // runs when the dictionaries already changed; an inline || would skip it.
            return dictionariesUpdated || abbreviationsUpdated;
        }

        [NotNull]
        private static IEnumerable<XmlNode> GetAbbreviationNodes([NotNull] XmlNode xmlElement)
        {
            // ToList materializes the matches so the caller can remove these nodes from their
            // parent while iterating, and so repeated Count calls don't rescan ChildNodes. Only
            // direct children are matched, by exact name.
            return xmlElement.ChildNodes.Cast<XmlNode>().Where(childNode => childNode.Name == "Abbreviation").ToList();
        }

        [CanBeNull]
        private static XmlElement GetCustomDictionariesElement([NotNull] XmlNode element)
        {
            // Each indexer step returns the first child element with that name, or null, so a
            // missing level anywhere in the chain yields null.
            XmlElement agentsSmithNode = element["AgentSmithCSharpStyleSettings"];
            if (agentsSmithNode == null)
            {
                return null;
            }
            XmlNode codeStyleSettingsNode = agentsSmithNode["CodeStyleSettings"];
            if (codeStyleSettingsNode == null)
            {
                return null;
            }
            return codeStyleSettingsNode["CustomDictionaries"];
        }

        [CanBeNull]
        private static XmlElement GetNamingElement([NotNull] XmlNode xmlElement)
        {
            return xmlElement["Naming2"];
        }

        private static bool UpdateAbbreviationSettings([NotNull] XmlNode currentSettings, [NotNull] XmlNode componentSettingsNode)
        {
            var updated = false;

            // Uses |= rather than || so every section is processed even after an earlier one
            // reports a change; this first call handles Naming2 directly under the root.
            updated |= UpdateAbbreviations(currentSettings, componentSettingsNode);
            updated |= UpdateAbbreviations("CSharp", currentSettings, componentSettingsNode);
            updated |= UpdateAbbreviations("VB", currentSettings, componentSettingsNode);
            updated |= UpdateAbbreviations("Web", currentSettings, componentSettingsNode);
            updated |= UpdateAbbreviations("Xaml", currentSettings, componentSettingsNode);

            return updated;
        }

        private static bool UpdateAbbreviations([CanBeNull] XmlNode currentSettings, [CanBeNull] XmlNode componentSettingsNode)
        {
            if (currentSettings == null || componentSettingsNode == null)
            {
                return false;
            }

            var currentNamingElement = GetNamingElement(currentSettings);
            var componentNamingElement = GetNamingElement(componentSettingsNode);
            if (currentNamingElement == null || componentNamingElement == null)
            {
                return false;
            }

            // existingNodes comes from the stored node, newNodes from the temporary snapshot.
            var existingNodes = GetAbbreviationNodes(componentNamingElement);
            var newNodes = GetAbbreviationNodes(currentNamingElement);

            // Short circuit check for Abbreviation XmlNodes. Because we know these will, for the most part,
            // stay the same during day to day usage, we can save a lot of work by checking this.
            if (!AbbreviationsChanged(existingNodes, newNodes))
            {
                return false;
            }

            // Children of Naming2 other than Abbreviation stay in place; the new abbreviations are
            // appended after them, so their position among siblings can differ from before.
            foreach (var existing in existingNodes)
            {
                componentNamingElement.RemoveChild(existing);
            }

            foreach (var toAdd in newNodes)
            {
                // A deep clone leaves the snapshot intact; appending the original node would move
                // it out of its parent.
                var nodeToAdd = toAdd.CloneNode(true);
                componentNamingElement.AppendChild(nodeToAdd);
            }

            return true;
        }

        /// <summary>
        /// Order is ignored and each node is matched only by its InnerXml, the content inside the
        /// Abbreviation element: existing [X, Y] against new [Y, X] counts as unchanged, while a
        /// different count is always a change.
        /// </summary>
        private static bool AbbreviationsChanged(IEnumerable<XmlNode> existingNodes, IEnumerable<XmlNode> newAbbreviations)
        {
            if (existingNodes.Count() != newAbbreviations.Count())
            {
                return true;
            }

            return
                newAbbreviations.Any(
                    newAbbreviation => !existingNodes.Where(n => n.InnerXml == newAbbreviation.InnerXml).Any());
        }

        /// <summary>
        /// A missing language section on either side gives null from the indexer, which the
        /// overload turns into false.
        /// </summary>
        private static bool UpdateAbbreviations([NotNull] string element, [NotNull] XmlNode currentSettings, [NotNull] XmlNode componentSettingsNode)
        {
            var currentElement = currentSettings[element];
            var componentElement = componentSettingsNode[element];

            return UpdateAbbreviations(currentElement, componentElement);
        }

        private static bool UpdateCustomDictionaries(
              [NotNull] XmlNode currentSettings
            , [NotNull] XmlNode componentSettingsNode)
        {
            var currentDict = GetCustomDictionariesElement(currentSettings);
            var existingDict = GetCustomDictionariesElement(componentSettingsNode);

            // The dictionaries are replaced only when both sides have the element; if the stored
            // node lacks it, nothing is added and false is returned.
            if (existingDict != null && currentDict != null && existingDict.InnerXml != currentDict.InnerXml)
            {
                existingDict.InnerXml = currentDict.InnerXml;
                return true;
            }
            return false;
        }
    }
}
