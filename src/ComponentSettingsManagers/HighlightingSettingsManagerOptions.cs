/*
 * Plain mutable holder for two boolean flags, with no logic of its own.
 */
namespace SettingsManager.ComponentSettingsManagers
{
  internal sealed class HighlightingSettingsManagerOptions
  {
    public bool ForceEnableCodeAnalysis { get; set; }

    public bool ForceEnableSolutionWideAnalysis { get; set; }
  }
}
