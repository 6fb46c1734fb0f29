/*
 * Reloads the shared template settings while the component is told the solution has closed and
 * reopened. It calls the component's BeforeSolutionClosed method by reflection, loads the XML
 * through the base class, then calls AfterSolutionOpened.
 */
using System.Xml;
using JetBrains.Annotations;
using JetBrains.ComponentModel;

namespace SettingsManager.ComponentSettingsManagers
{
    internal sealed class TemplatesSettingsManager : ResharperComponentSettingsManager
    {
        public TemplatesSettingsManager()
            : base("SharedSolutionTemplateManager", "Shared Templates")
        {
        }

        public override void LoadSettings([NotNull] IXmlExternalizableComponent component, [NotNull] XmlElement element,
                                          [CanBeNull] object options)
        {
            var type = component.GetType();
            try
            {
                var method = type.GetMethod("BeforeSolutionClosed");
                method.Invoke(component, null);
            }
            catch
            {
                // If the closing call fails for any reason, including the method not being found,
                // nothing is loaded.
                return;
            }

            base.LoadSettings(component, element, options);

            try
            {
                var method = type.GetMethod("AfterSolutionOpened");
                method.Invoke(component, null);
            }
            catch
            {
            }
        }
    }
}
