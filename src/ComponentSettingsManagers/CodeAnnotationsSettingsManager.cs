/*
 * Adds no behavior of its own; it only passes the "CodeAnnotations" tag and a display name to its
 * base class.
 */
namespace SettingsManager.ComponentSettingsManagers {
    internal sealed class CodeAnnotationsSettingsManager : ResharperComponentSettingsManager {
        public CodeAnnotationsSettingsManager()
            : base("CodeAnnotations", "Code Annotations Settings") {}
    }
}
