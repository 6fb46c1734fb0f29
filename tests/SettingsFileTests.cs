/*
 * Drives SettingsFile directly through Create, Load and its load, save and update methods. Each
 * test then checks both the XML on disk, read back by XPath, and the severity, profile and message
 * state that TestEnvironment exposes. Failures show up as collected messages and false or null
 * results rather than thrown exceptions, so several tests assert on exactly one message.
 */
using System.IO;
using JetBrains.Application;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Psi.Impl.CodeStyle;
using JetBrains.Util;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>The settings file format: external containers, legacy files, errors, the read-only flag, the common settings merge.</summary>
    public class SettingsFileTests
    {
        /// <summary>
        /// Runs once with the container path stored relative to the settings file's folder and once
        /// stored absolute. Either way, loading must resolve it to the same absolute container
        /// path.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ExternalContainerHoldsTheSettingsAtARelativeOrAbsolutePath(bool absolute)
        {
            using (var env = new TestEnvironment())
            {
                var path = env.PathOf("files/Team.settings.xml");
                var container = Path.Combine(env.Folder("files/shared"), "team.xml");
                var stored = absolute ? container : Path.Combine("shared", "team.xml");
                // Create makes a new settings file at the path. The severity change below is what
                // SaveResharperSettings must route into the external container.
                var file = SettingsFile.Create(path);
                file.ExternalSettingsContainerFilePath = new FileSystemPath(stored);
                env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.ERROR);
                Assert.True(file.SaveContents());
                Assert.True(file.SaveResharperSettings());

                Assert.Equal(stored, TestEnvironment.Read(path, "//SharingSettings/@ExternalSettingsFilePath"));
                Assert.Null(TestEnvironment.Read(path, "//ResharperSettings"));
                Assert.Equal("ERROR", TestEnvironment.Read(container, "//SeverityTable/UnusedVariable"));
                // Resetting before the reload means an ERROR severity afterwards can only have
                // come from the container.
                env.ResetHighlighting();
                var loaded = SettingsFile.Load(path);
                Assert.Equal(container, loaded.ExternalSettingsContainerAbsoluteFilePath.FullPath);
                Assert.True(loaded.LoadResharperSettings());
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
            }
        }

        [Fact]
        public void FileWithOnlyTheResharperNodeLoadsEveryGroup()
        {
            using (var env = new TestEnvironment())
            {
                // Xml.File(null, ...) writes a file with no sharing node, only settings groups.
                // Load must still accept it, cover every component settings manager, and apply
                // both groups without any message.
                var path = env.Write("files/Old.settings.xml", Xml.File(null, Xml.Severity("UnusedVariable", "ERROR"), Xml.Profile("Old")));

                var file = SettingsFile.Load(path);

                Assert.NotNull(file);
                Assert.Equal(env.Manager.ComponentSettingsManagers, file.SettingsManagers);
                Assert.True(file.LoadResharperSettings());
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                Assert.Contains("Old", env.Profiles);
                Assert.Empty(env.Messages);
            }
        }

        /// <summary>
        /// Each bad input must make Load return null and record a single message. The inputs are
        /// unparsable text, a root other than SettingsFile, and a sharing node pointing at a
        /// container file that does not exist.
        /// </summary>
        [Theory]
        [InlineData("not XML", "An error occurred while loading shared settings file.")]
        [InlineData("<Other/>", "Invalid file content.")]
        [InlineData("<SettingsFile><SharingSettings ExternalSettingsFilePath=\"missing.xml\"/></SettingsFile>", "could not be found.")]
        public void BadFileGivesNullAndExactlyOneMessage(string content, string message)
        {
            using (var env = new TestEnvironment())
            {
                var path = env.Write("files/Bad.settings.xml", content);

                Assert.Null(SettingsFile.Load(path));

                Assert.Contains(message, Assert.Single(env.Messages));
            }
        }

        [Fact]
        public void GroupThatFailsToLoadShowsTheErrorAndLeavesAnalysisRunning()
        {
            using (var env = new TestEnvironment())
            {
                var solution = env.OpenSolution();
                // "EROR" is not a valid severity, so loading the highlighting group fails. The
                // test requires false, one error message, and the solution's daemon not left
                // suspended.
                var path = env.Write("files/Typo.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "EROR")));

                Assert.False(SettingsFile.Load(path).LoadResharperSettings());

                Assert.Contains("An error occurred while loading settings file.", Assert.Single(env.Messages));
                Assert.False(Daemon.GetInstance(solution).Suspended);
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ReadOnlyFlagIsClearedOnlyWhenAsked(bool clear)
        {
            using (var env = new TestEnvironment())
            {
                // Concatenating the bool writes the attribute as "True" or "False".
                var path = env.Write("files/Team.settings.xml", Xml.File(Xml.Sharing("ClearReadOnlyFlagOnUpdates=\"" + clear + "\"")));
                File.SetAttributes(path, FileAttributes.ReadOnly);
                env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.ERROR);

                // With clearing on, the save removes the read-only attribute and writes the
                // severity into the file. With clearing off the attribute stays, and the save
                // result is not checked.
                var saved = SettingsFile.Load(path).SaveResharperSettings();

                Assert.Equal(!clear, File.GetAttributes(path).HasFlag(FileAttributes.ReadOnly));
                if (clear)
                {
                    Assert.True(saved);
                    Assert.Equal("ERROR", TestEnvironment.Read(path, "//SeverityTable/UnusedVariable"));
                }
            }
        }

        [Fact]
        public void UpdatingCommonSettingsMergesOnlyAbbreviationsAndCustomDictionaries()
        {
            // Template for a CustomDictionaries block, with the dictionary text put in place of
            // {0}.
            const string Dictionary = "<AgentSmithCSharpStyleSettings><CodeStyleSettings><CustomDictionaries><Dictionary>{0}</Dictionary></CustomDictionaries></CodeStyleSettings></AgentSmithCSharpStyleSettings>";
            using (var env = new TestEnvironment())
            {
                var path = env.Write("files/Team.settings.xml", Xml.File(Xml.Sharing(),
                    "<CodeStyleSettings>" + Xml.Naming("AB", "XY") + string.Format(Dictionary, "team") + "<Other>team</Other></CodeStyleSettings>"));
                // In memory the code style holds abbreviations AB and CD, dictionary "mine" and
                // Other "mine"; the file holds AB and XY, "team" and "team".
                Shell.Instance.GetComponent<CodeStyleSettingsManagerImpl>().ReadFromXml(TestEnvironment.Element(
                    "<CodeStyleSettings>" + Xml.Naming("AB", "CD") + string.Format(Dictionary, "mine") + "<Other>mine</Other></CodeStyleSettings>"));

                Assert.True(SettingsFile.Load(path).UpdateCommonResharperSettings());

                // After the update the dictionary becomes "mine" while Other keeps "team". The
                // file's abbreviations end up as AB then CD, so XY is gone and the list matches
                // the in-memory one.
                Assert.Equal("mine", TestEnvironment.Read(path, "//CustomDictionaries/Dictionary"));
                Assert.Equal("team", TestEnvironment.Read(path, "//CodeStyleSettings/Other"));
                Assert.Equal(new[] { "AB", "CD" }, TestEnvironment.ReadAll(path, "//Naming2/Abbreviation"));
            }
        }
    }
}
