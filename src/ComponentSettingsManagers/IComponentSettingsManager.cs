/*
 * Contract for a per-component settings handler: the tag and display name that identify it, an
 * optional form for its options, and reading and writing those options as XML.
 */
namespace SettingsManager.ComponentSettingsManagers {
    using System.Xml;

    using JetBrains.Annotations;

    internal interface IComponentSettingsManager {
        string ComponentTagName { get; }
        string Name { get; }

        [CanBeNull]
        SettingsManagerOptionsForm GetOptionsForm();

        object LoadOptions([NotNull] XmlElement optionsElement);
        void SaveOptions([NotNull] XmlElement optionsElement, [NotNull] object options);
    }
}
