using System.Collections.Generic;
using JetBrains.ReSharper.Feature.Services.CodeCleanup;
using System.Xml;
using JetBrains.Annotations;
using JetBrains.ComponentModel;

namespace SettingsManager.ComponentSettingsManagers {
  /// <summary>
  /// Responsible for managing CodeCleanup settings.
  /// </summary>
  internal sealed class CodeCleanupSettingsManager : ResharperComponentSettingsManager {
    /// <summary>
    /// Initializes a new instance of the <see cref="CodeCleanupSettingsManager"/> class.
    /// </summary>
    public CodeCleanupSettingsManager()
      : base("CodeCleanup", "Code Cleanup Settings") {
    }

    /// <summary>
    /// Loads the R# settings.
    /// </summary>
    /// <param name="component">The R# component.</param>
    /// <param name="element">The element.</param>
    /// <param name="options">The options.</param>
    public override void LoadSettings(IXmlExternalizableComponent component, XmlElement element, object options) {
      var codeCleanup = component as CodeCleanup;
      if (codeCleanup == null) {
        return;
      }

      ICollection<CodeCleanupProfile> profiles = codeCleanup.Profiles;

      var profilesToRemove = new List<CodeCleanupProfile>();

      foreach (CodeCleanupProfile profile in profiles) {
        // Every profile except the default ones is removed before loading, so only profiles from
        // the file remain and none are duplicated.
        if (!profile.IsDefault) {
          profilesToRemove.Add(profile);
        }
      }

      // Removal happens in a second loop because the collection cannot change while it is being
      // walked.
      foreach (CodeCleanupProfile profile in profilesToRemove) {
        profiles.Remove(profile);
      }

      // The collection is assigned back so the component takes the trimmed list.
      codeCleanup.Profiles = profiles;

      base.LoadSettings(component, element, options);
    }
  }
}
