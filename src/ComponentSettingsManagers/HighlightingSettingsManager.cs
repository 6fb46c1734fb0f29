/*
 * Moves highlighting settings between the running IDE and XML. Loading replaces the settings
 * object of the global highlighting manager with one read from XML, carries four runtime flags
 * over from the previous object, then applies options that can force code analysis and
 * solution-wide analysis on. Saving writes a ValueAnalysisMode element and a SeverityTable whose
 * entries start from each severity configuration's default and take any explicitly set severity
 * instead. LoadOptions and SaveOptions round-trip the two force flags as child elements, and
 * GetOptionsForm supplies the form for editing them.
 */
namespace SettingsManager.ComponentSettingsManagers {
    using System.Collections.Generic;
    using System.Globalization;
    using System.Xml;

    using JetBrains.Annotations;
    using JetBrains.ComponentModel;
    using JetBrains.ProjectModel;
    using JetBrains.ReSharper.Daemon;
    using JetBrains.ReSharper.Daemon.Impl;
    using JetBrains.Util;

    internal sealed class HighlightingSettingsManager : ResharperComponentSettingsManager {
        public HighlightingSettingsManager() : base("HighlightingSettings", "Highlighting Settings") {}

        /// <summary>
        /// Works on the global HighlightingSettingsManager.Instance rather than the component
        /// argument; only when that instance is not the Impl type does the base class handle the
        /// load.
        /// </summary>
        public override void LoadSettings(IXmlExternalizableComponent component, XmlElement element, object options)
        {
            var highlightingSettingsManager = JetBrains.ReSharper.Daemon.HighlightingSettingsManager.Instance as HighlightingSettingsManagerImpl;
            if (highlightingSettingsManager != null)
            {
                // The clone is taken before Settings is replaced below, so it keeps the values
                // that were in effect before this load.
                var settings = highlightingSettingsManager.Settings.Clone();

                // A fresh object is filled from XML and swapped in whole, so settings absent from
                // element take whatever a new HighlightingSettings starts with rather than the
                // previous values.
                var newSettings = new HighlightingSettings(highlightingSettingsManager);
                newSettings.ReadFromXml(element);
                highlightingSettingsManager.Settings = newSettings;

                if (settings != null)
                {
                    // These four settings are not stored or loaded to component settings file, but they still can't be erased when settings are applied.
                    // So we have to ajust them manually to keep them as before or recently user changed.
                    highlightingSettingsManager.Settings.IdentifierHighlightingEnabled = settings.IdentifierHighlightingEnabled;
                    highlightingSettingsManager.Settings.AnalysisEnabled = settings.AnalysisEnabled;
                    highlightingSettingsManager.Settings.ShowAnalysisOptionsInActionList = settings.ShowAnalysisOptionsInActionList;
                    highlightingSettingsManager.Settings.ShowImportPopup = settings.ShowImportPopup;
                }

                // Without options of this type the load stops here, after the four flags have been
                // restored.
                var highlightingOptions = options as HighlightingSettingsManagerOptions;
                if (highlightingOptions == null)
                {
                    return;
                }

                // Check if forceEnableCodeAnalysis is true. If so, set the solution analysis setting to true
                // so the setting can be correctly updated
                if (highlightingOptions.ForceEnableCodeAnalysis)
                {
                    // This runs after the flags were restored, so forcing overrides the previous
                    // AnalysisEnabled value; a false flag leaves the restored value alone.
                    highlightingSettingsManager.Settings.AnalysisEnabled = true;
                }

                // Solution-wide analysis belongs to the open solution, so it is skipped when no
                // solution is loaded; the general analysis flag set above still applies.
                var solutionManager = SolutionManager.Instance;
                if (solutionManager == null || solutionManager.CurrentSolution == null)
                {
                    return;
                }

                var analysisService = SolutionAnalysisService.GetInstance(solutionManager.CurrentSolution);
                if (analysisService != null)
                {
                    // We don't have to revert to SameAsIDEOptionSetting if forceEnableSolutionWideAnalysis is false
                    // since that is the default setting anyway
                    if (highlightingOptions.ForceEnableSolutionWideAnalysis)
                    {
                        analysisService.AnalysisEnabledOption = true;
                    }
                }
            }
            else
            {
                base.LoadSettings(component, element, options);
            }
        }

        public override void SaveSettings(IXmlExternalizableComponent component, XmlElement element, [CanBeNull] object options)
        {
            // Save the whole HighlightingSettingsManagerImpl component manually
            // because by default ReSharper doesn't save value analysis mode option
            // (("RunValueAnalysisMode" property in the "InspectCodeValueAnalysisSettings1" extra item)
            // into the component settings file while ReSharper applies and saves settings.
            // As a result "ValueAnalysisMode" setting has incorrect value in applied settings file.

            var highlightingSettingsManagerImpl = component as HighlightingSettingsManagerImpl;
            // Any other component type writes nothing.
            if (highlightingSettingsManagerImpl == null)
            {
                return;
            }
            // Starts every configured Id at its default severity; Add throws ArgumentException if
            // two configurations share an Id.
            var severityConfigurations = new Dictionary<string, string>();
            foreach (var severityConfiguration in highlightingSettingsManagerImpl.SeverityConfigurations)
            {
                severityConfigurations.Add(severityConfiguration.Id, severityConfiguration.DefaultSeverity.ToString());
            }

            var settings = highlightingSettingsManagerImpl.Settings;
            foreach (var id in settings.SeverityIds)
            {
                // Explicit severities replace the defaults only for Ids that have a configuration;
                // other Ids in settings are left out of the table. For example, an Id with default
                // WARNING and an explicit ERROR is written as ERROR.
                if (severityConfigurations.ContainsKey(id))
                {
                    severityConfigurations[id] = settings.GetSeverity(id).ToString();
                }
            }

            // The table is already built at this point, but with no owner document the method
            // returns having written nothing.
            var ownerDocument = element.OwnerDocument;
            if (ownerDocument == null)
            {
                return;
            }

            var valueAnalysisModeElement = ownerDocument.CreateElement("ValueAnalysisMode");
            valueAnalysisModeElement.InnerText = settings.ValueAnalysisMode.ToString();
            // ValueAnalysisMode is appended before SeverityTable, after any children element
            // already has.
            element.AppendChild(valueAnalysisModeElement);

            var severityTableElement = ownerDocument.CreateElement("SeverityTable");
            foreach (var item in severityConfigurations)
            {
                // Each Id becomes an element name directly, with the severity's enum name as its
                // text.
                var child = ownerDocument.CreateElement(item.Key);
                child.InnerText = item.Value;
                severityTableElement.AppendChild(child);
            }
            element.AppendChild(severityTableElement);
        }

        /// <summary>
        /// Supplies the form used to edit the two force flags.
        /// </summary>
        public override SettingsManagerOptionsForm GetOptionsForm()
        {
            return new HighlightingSettingsManagerOptionsForm();
        }

        /// <summary>
        /// Each flag is read only if its element exists and its text parses as a bool, so a missing
        /// or malformed element leaves that flag null.
        /// </summary>
        public override object LoadOptions(XmlElement optionsElement)
        {
            bool? forceEnableCodeAnalysis = null;
            bool? forceEnableSolutionWideAnalysis = null;

            var forceEnableCodeAnalysisElement = optionsElement["ForceEnableCodeAnalysis"];
            if (forceEnableCodeAnalysisElement != null)
            {
                bool forceEnable;
                if (bool.TryParse(forceEnableCodeAnalysisElement.InnerText, out forceEnable))
                {
                    forceEnableCodeAnalysis = forceEnable;
                }
            }

            var forceEnableSolutionWideAnalysisElement = optionsElement["ForceEnableSolutionWideAnalysis"];
            if (forceEnableSolutionWideAnalysisElement != null)
            {
                bool forceEnable;
                if (bool.TryParse(forceEnableSolutionWideAnalysisElement.InnerText, out forceEnable))
                {
                    forceEnableSolutionWideAnalysis = forceEnable;
                }
            }

            // Options are built only when ForceEnableCodeAnalysis was read; a lone
            // ForceEnableSolutionWideAnalysis is ignored and null is returned. With only
            // ForceEnableCodeAnalysis set to true, the result has that flag true and the other at
            // the options type's default.
            if (forceEnableCodeAnalysis != null)
            {
                var options = new HighlightingSettingsManagerOptions { ForceEnableCodeAnalysis = forceEnableCodeAnalysis.Value };

                if (forceEnableSolutionWideAnalysis != null)
                {
                    options.ForceEnableSolutionWideAnalysis = forceEnableSolutionWideAnalysis.Value;
                }

                return options;
            }

            return null;
        }

        public override void SaveOptions(XmlElement optionsElement, object options)
        {
            // We know that options is going to be of type HighlightingSettingsManagerOptions
            var highlightingOptions = (HighlightingSettingsManagerOptions)options;

            // Invariant ToString writes True or False, which bool.TryParse in LoadOptions reads
            // back.
            XmlUtil.CreateLeafElementWithValue(optionsElement, "ForceEnableCodeAnalysis", highlightingOptions.ForceEnableCodeAnalysis.ToString(CultureInfo.InvariantCulture));
            XmlUtil.CreateLeafElementWithValue(optionsElement, "ForceEnableSolutionWideAnalysis", highlightingOptions.ForceEnableSolutionWideAnalysis.ToString(CultureInfo.InvariantCulture));
        }
    }
}
