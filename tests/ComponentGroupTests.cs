/*
 * Loads settings files into the platform inside a TestEnvironment that each test disposes, and
 * checks how a load treats the component groups. A repeated load must not append cleanup profiles
 * again. A file's severity table changes severities but not the highlighting flags. An excluded
 * group is skipped while the highlighting group's options force analysis on.
 */
using JetBrains.ReSharper.Daemon;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>What the settings groups do to ReSharper's components when a file is loaded.</summary>
    public class ComponentGroupTests
    {
        [Fact]
        public void CodeCleanupProfilesAreNotDuplicatedAfterTwoLoads()
        {
            using (var env = new TestEnvironment())
            {
                var path = env.Write("files/Team.settings.xml", Xml.File(Xml.Sharing(), Xml.Profile("Team")));

                Assert.True(SettingsFile.Load(path).LoadResharperSettings());
                Assert.True(SettingsFile.Load(path).LoadResharperSettings());

                // Team follows the two profiles already listed and appears once, although the same
                // file is loaded twice, so a second load replaces what the first added.
                Assert.Equal(new[] { "Full Cleanup", "Reformat Code", "Team" }, env.Profiles);
            }
        }

        [Fact]
        public void HighlightingFlagsAreKeptAcrossALoad()
        {
            using (var env = new TestEnvironment())
            {
                var first = env.Write("files/First.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "ERROR")));
                var second = env.Write("files/Second.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "HINT")));
                Assert.True(SettingsFile.Load(first).LoadResharperSettings());
                var settings = env.Highlighting.Settings;
                settings.IdentifierHighlightingEnabled = false;
                settings.AnalysisEnabled = false;
                settings.ShowAnalysisOptionsInActionList = true;
                settings.ShowImportPopup = false;

                Assert.True(SettingsFile.Load(second).LoadResharperSettings());

                // Fetched again because HighlightingSettingsManagerImpl.ReadFromXml puts a new
                // HighlightingSettings object in place, so the earlier reference could miss the
                // second load.
                settings = env.Highlighting.Settings;
                Assert.Equal(Severity.HINT, settings.GetSeverity("UnusedVariable"));
                // The four flags set by hand are not in the severity table that the files carry,
                // so the load must keep them while UnusedVariable moves from ERROR to HINT.
                Assert.False(settings.IdentifierHighlightingEnabled);
                Assert.False(settings.AnalysisEnabled);
                Assert.True(settings.ShowAnalysisOptionsInActionList);
                Assert.False(settings.ShowImportPopup);
                Assert.Empty(env.Messages);
            }
        }

        [Fact]
        public void ExcludedGroupIsNotLoadedAndHighlightingOptionsForceTheAnalysis()
        {
            using (var env = new TestEnvironment())
            {
                const string Options = "<SettingsGroupsOptions><HighlightingSettings><ForceEnableCodeAnalysis>True</ForceEnableCodeAnalysis>"
                    + "<ForceEnableSolutionWideAnalysis>True</ForceEnableSolutionWideAnalysis></HighlightingSettings></SettingsGroupsOptions>";
                var path = env.Write("files/Team.settings.xml", Xml.File(
                    Xml.Sharing("", "<ExcludedSettingsGroups><SettingsGroup Name=\"CodeCleanup\"/></ExcludedSettingsGroups>" + Options),
                    Xml.Severity("UnusedVariable", "ERROR"), Xml.Profile("Excluded")));
                // Opened first because SolutionAnalysisService is a solution component and exists
                // only while a solution is open.
                var solution = env.OpenSolution();
                // Turned off so that the True checked afterwards can only come from the
                // ForceEnableCodeAnalysis option.
                env.Highlighting.Settings.AnalysisEnabled = false;

                Assert.True(SettingsFile.Load(path).LoadResharperSettings());

                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                // The Excluded profile belongs to the excluded CodeCleanup group, while the
                // severity in the same file still loads.
                Assert.DoesNotContain("Excluded", env.Profiles);
                Assert.True(env.Highlighting.Settings.AnalysisEnabled);
                Assert.True(SolutionAnalysisService.GetInstance(solution).AnalysisEnabledOption);
            }
        }
    }
}
