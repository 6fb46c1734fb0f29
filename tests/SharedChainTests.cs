/*
 * Opens solutions in a TestEnvironment whose folders hold Global.settings.xml files at several
 * levels and a solution-level Foo.settings.xml. The tests check which file each settings group is
 * read from and saved back to, which files each sharing mode produces, and when the manager's
 * default settings file applies. They also check whether common settings are written back on
 * close. The last test runs reloads and the close handler on two threads at once and expects
 * neither to throw.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using JetBrains.Application;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Feature.Services.CodeCleanup;
using JetBrains.ReSharper.Psi.Impl.CodeStyle;
using JetBrains.ReSharper.TodoExplorer;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>The shared settings of a solution: its file, the global files up the folder chain, sharing modes, the default file.</summary>
    public class SharedChainTests
    {
        [Fact]
        public void EachGroupComesFromTheNearestFileUpTheFolderChain()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("team/Global.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "HINT"), Xml.Profile("Far"), Xml.Todo("far")));
                env.Write("team/sln/Global.settings.xml", Xml.File(Xml.Only("CodeCleanup"), Xml.Severity("UnusedVariable", "DO_NOT_SHOW"), Xml.Profile("Near")));
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Only("HighlightingSettings", "TodoManager"), Xml.Severity("UnusedVariable", "ERROR"), Xml.Todo("own")));

                var solution = env.OpenSolution();

                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                Assert.Contains("Near", env.Profiles);
                Assert.DoesNotContain("Far", env.Profiles);
                var todo = solution.GetComponent<TodoManager>();
                Assert.Equal("own", todo.Settings.InnerText);
                Assert.Equal(1, todo.SettingsChangedCount);
                Assert.Empty(env.Messages);
            }
        }

        /// <summary>
        /// The middle file cannot be parsed, so it produces the single message and is skipped. The
        /// severity still comes from the nearest file, and the Far profile from the root file still
        /// applies.
        /// </summary>
        [Fact]
        public void BadGlobalFileInTheChainIsSkippedAndTheNearerFileStillApplies()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("Global.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "HINT"), Xml.Profile("Far")));
                env.Write("team/Global.settings.xml", "not XML");
                env.Write("team/sln/Global.settings.xml", Xml.File(Xml.Only("HighlightingSettings"), Xml.Severity("UnusedVariable", "ERROR")));

                env.OpenSolution();

                Assert.Single(env.Messages);
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                Assert.Contains("Far", env.Profiles);
            }
        }

        [Fact]
        public void UpdatingTheChainSavesEachGroupIntoTheNearestFileThatStoresIt()
        {
            using (var env = new TestEnvironment())
            {
                // team/Global stores every group, while Foo stores only highlighting. After
                // opening, the severity is changed to ERROR and a New cleanup profile is added in
                // memory.
                var global = env.Write("team/Global.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "DO_NOT_SHOW"), Xml.Profile("Old")));
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Only("HighlightingSettings")));
                env.OpenSolution();
                env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.ERROR);
                Shell.Instance.GetComponent<CodeCleanup>().Profiles.Add(new CodeCleanupProfile("New", false));

                using (var form = env.ManageSettings(out var tree))
                {
                    tree.SelectedNode = tree.Nodes[0];
                    // Saving the first tree node writes each group into the nearest file that
                    // stores it. The severity goes to Foo, and the cleanup profiles go to
                    // team/Global, whose own DO_NOT_SHOW severity is left untouched.
                    Reflect.Click(form, "SaveButtonClick");
                }

                Assert.Equal("ERROR", TestEnvironment.Read(env.SolutionFile, "//SeverityTable/UnusedVariable"));
                Assert.Null(TestEnvironment.Read(env.SolutionFile, "//CodeCleanup"));
                Assert.Equal("DO_NOT_SHOW", TestEnvironment.Read(global, "//SeverityTable/UnusedVariable"));
                Assert.Equal(new[] { "Old", "New" }, TestEnvironment.ReadAll(global, "//CodeCleanup/Profile/@name"));
                // The save pauses the solution's watchers, so no reload reads a file half written and shows an error.
                Assert.Equal(new[] { "Update selected settings?", "Success" }, env.Messages.Select(m => m.Substring(0, m.IndexOf(':'))));
            }
        }

        /// <summary>
        /// Each case gives the starting mode, the new mode, and whether the solution file and the
        /// team/sln Global file must exist afterwards. For example, moving from SharedPerSolution
        /// to Shared leaves only the global file, and NotShared leaves neither.
        /// </summary>
        [Theory]
        [InlineData(SettingsSharingMode.SharedPerSolution, SettingsSharingMode.Shared, false, true)]
        [InlineData(SettingsSharingMode.Shared, SettingsSharingMode.SharedPerSolution, true, true)]
        [InlineData(SettingsSharingMode.SharedPerSolution, SettingsSharingMode.NotShared, false, false)]
        [InlineData(SettingsSharingMode.Shared, SettingsSharingMode.NotShared, false, false)]
        public void SharingModeGivesItsFilesAndReadsBack(SettingsSharingMode from, SettingsSharingMode mode, bool solutionFile, bool globalFile)
        {
            using (var env = new TestEnvironment())
            {
                env.OpenSolution();
                // PESSIMISTIC is set before the mode changes so that it goes into whichever file
                // the new mode writes. After reopening, NotShared must give OPTIMISTIC back
                // instead, since nothing was kept.
                env.Highlighting.Settings.ValueAnalysisMode = ValueAnalysisMode.PESSIMISTIC;
                env.SolutionSettings.SettingsSharingMode = from;
                env.SolutionSettings.SettingsSharingMode = mode;

                Assert.Equal(solutionFile, File.Exists(env.SolutionFile));
                Assert.Equal(globalFile, File.Exists(env.PathOf("team/sln/Global.settings.xml")));
                Assert.Equal(mode, env.SolutionSettings.SettingsSharingMode);
                // Resetting and reopening forces both the mode and the value analysis setting to
                // be read back from disk.
                env.ResetHighlighting();
                env.OpenSolution();
                Assert.Equal(mode, env.SolutionSettings.SettingsSharingMode);
                var expected = mode == SettingsSharingMode.NotShared ? ValueAnalysisMode.OPTIMISTIC : ValueAnalysisMode.PESSIMISTIC;
                Assert.Equal(expected, env.Highlighting.Settings.ValueAnalysisMode);
            }
        }

        [Fact]
        public void SolutionWithoutSharedFileUsesTheDefaultSettingsFile()
        {
            using (var env = new TestEnvironment())
            {
                // No Foo or Global file exists, so SharedSettingsFile is null and the ERROR
                // severity can only have come from the default file set on the manager.
                env.Manager.DefaultSettingsFile = env.Write("personal/Default.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "ERROR")));

                env.OpenSolution();

                Assert.Null(env.SolutionSettings.SharedSettingsFile);
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void CommonSettingsAreSavedBackOnCloseOnlyWithAutoUpdate(bool autoUpdate)
        {
            using (var env = new TestEnvironment())
            {
                // The file holds abbreviation AB, and the solution's code style is then given AB
                // and CD. Closing writes AB and CD back only when AutoUpdateCommonSettings is
                // True; otherwise the file keeps just AB.
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Sharing("AutoUpdateCommonSettings=\"" + autoUpdate + "\""), "<CodeStyleSettings>" + Xml.Naming("AB") + "</CodeStyleSettings>"));
                var solution = env.OpenSolution();
                solution.GetComponent<SolutionCodeStyleSettingsImpl>().ReadFromXml(TestEnvironment.Element("<CodeStyleSettings>" + Xml.Naming("AB", "CD") + "</CodeStyleSettings>"));

                SolutionManager.Instance.CloseSolution();

                var expected = autoUpdate ? new[] { "AB", "CD" } : new[] { "AB" };
                Assert.Equal(expected, TestEnvironment.ReadAll(env.SolutionFile, "//Naming2/Abbreviation"));
            }
        }

        [Fact]
        public void CommonSettingsUpdateWaitsForAReloadOnAnotherThread()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Sharing("AutoUpdateCommonSettings=\"True\""), "<CodeStyleSettings>" + Xml.Naming("AB") + "</CodeStyleSettings>"));
                env.OpenSolution();
                var manager = env.SolutionSettings;
                var errors = new List<Exception>();
                // Both threads loop until the same deadline two seconds ahead. Any exception from
                // either thread is collected and fails the test at the end.
                var deadline = DateTime.UtcNow.AddSeconds(2);

                // BeforeSolutionClosed runs the auto-update timer's update; a watcher's event runs ReloadSettings.
                var reloads = new Thread(() => Repeat(manager.ReloadSettings, deadline, errors));
                reloads.Start();
                Repeat(manager.BeforeSolutionClosed, deadline, errors);
                reloads.Join();

                Assert.Empty(errors);
            }
        }

        /// <summary>
        /// Calls the action repeatedly until the deadline passes. The first exception ends the loop
        /// and is recorded under a lock, because both threads add to the same list.
        /// </summary>
        private static void Repeat(Action action, DateTime deadline, List<Exception> errors)
        {
            try
            {
                while (DateTime.UtcNow < deadline)
                    action();
            }
            catch (Exception exception)
            {
                lock (errors)
                    errors.Add(exception);
            }
        }
    }
}
