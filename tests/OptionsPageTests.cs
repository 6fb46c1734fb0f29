/*
 * Exercises the sharing options page, the per-file options form and the manage-settings form
 * without ever displaying them. Controls are reached by Reflect and handlers are called directly,
 * then the tests check both the controls' state and the XML written to disk. Each test builds its
 * own TestEnvironment in a using block, and any confirmation a dialog would ask for is answered
 * through env.Answer.
 */
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>The options pages and dialogs, built but never shown, driven through their handlers.</summary>
    public class OptionsPageTests
    {
        /// <summary>
        /// Runs twice. With false the dialog gets a null solution, so the no-solution panel must be
        /// visible and the content panel hidden; with true it is the reverse. OnOk must succeed in
        /// both cases.
        /// </summary>
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void SharingPageShowsTheNoSolutionBannerOnlyWithoutASolution(bool withSolution)
        {
            using (var env = new TestEnvironment())
            using (var page = new SettingsSharingOptionsPage(new OptionsDialog(withSolution ? env.OpenSolution() : null)))
            {
                Assert.Equal(!withSolution, Reflect.Get<NoSolutionLoadedPanel>(page, "_noSolutionLoadedPanel").Visible);
                Assert.Equal(withSolution, Reflect.Get<Panel>(page, "_contentPanel").Visible);
                Assert.True(page.OnOk());
            }
        }

        [Fact]
        public void SharingPageAbsolutePathBoxTurnsTheExternalPathAbsoluteOrRelativeToTheSolution()
        {
            using (var env = new TestEnvironment())
            {
                // The container and the solution's Foo.settings.xml both sit under team/sln, so
                // the stored relative path "shared/team.xml" resolves against the solution folder
                // to the full path that Write returns.
                var container = env.Write("team/sln/shared/team.xml", Xml.File(null));
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Sharing("ExternalSettingsFilePath=\"shared/team.xml\"")));
                var solution = env.OpenSolution();
                using (var page = new SettingsSharingOptionsPage(new OptionsDialog(solution)))
                {
                    var absolute = Reflect.Get<CheckBox>(page, "_absolutePathCheckBox");
                    var text = Reflect.Get<TextBox>(page, "_settingsFilePathTextBox");
                    // Checking the box turns the text into the container's absolute path, and
                    // unchecking turns it back into a path relative to the solution folder. The
                    // last toggle leaves it absolute before OK.
                    absolute.Checked = true;
                    Assert.Equal(container, text.Text);
                    absolute.Checked = false;
                    Assert.Equal(Path.Combine("shared", "team.xml"), text.Text);
                    absolute.Checked = true;
                    Assert.True(page.OnOk());
                }

                // After OK, the absolute path is both written into the solution file's
                // SharingSettings attribute and held by the reloaded SharedSettingsFile.
                Assert.Equal(container, TestEnvironment.Read(env.SolutionFile, "//SharingSettings/@ExternalSettingsFilePath"));
                Assert.Equal(container, env.SolutionSettings.SharedSettingsFile.ExternalSettingsContainerAbsoluteFilePath.FullPath);
            }
        }

        [Fact]
        public void SettingsFileOptionsAbsolutePathBoxTurnsTheExternalPathAbsoluteOrRelativeToTheFile()
        {
            using (var env = new TestEnvironment())
            {
                // Here the relative path "ext/team.xml" is resolved against the settings file's
                // own folder, files/, since there is no solution.
                var container = env.Write("files/ext/team.xml", Xml.File(null));
                var path = env.Write("files/Team.settings.xml", Xml.File(Xml.Sharing("ExternalSettingsFilePath=\"ext/team.xml\"")));
                using (var form = new SettingsFileOptionsForm(SettingsFile.Load(path)))
                {
                    var absolute = Reflect.Get<CheckBox>(form, "_absolutePathCheckBox");
                    var text = Reflect.Get<TextBox>(form, "_settingsFilePathTextBox");
                    absolute.Checked = true;
                    Assert.Equal(container, text.Text);
                    absolute.Checked = false;
                    Assert.Equal(Path.Combine("ext", "team.xml"), text.Text);
                    absolute.Checked = true;
                    // The form is never shown, so the OK handler is invoked directly; it writes
                    // the absolute path back into the settings file.
                    Reflect.Click(form, "OnOkButtonClick");
                }

                Assert.Equal(container, TestEnvironment.Read(path, "//SharingSettings/@ExternalSettingsFilePath"));
            }
        }

        [Fact]
        public void ManageSettingsRemoveDeletesTheSelectedFileOnlyWhenConfirmed()
        {
            using (var env = new TestEnvironment())
            {
                var team = env.Write("personal/Team.settings.xml", Xml.File(Xml.Sharing()));
                // Pointing the settings folder at the personal folder puts Team.settings.xml in
                // the tree as its first node.
                env.Manager.SettingsFolderPath = env.PersonalFolder;
                using (var form = env.ManageSettings(out var tree))
                {
                    tree.SelectedNode = tree.Nodes[0];
                    // With the confirmation answered false the file must survive the click. Only
                    // the second click, answered true, deletes it.
                    env.Answer = false;
                    Reflect.Click(form, "DeleteFileButtonClick");
                    Assert.True(File.Exists(team));
                    env.Answer = true;
                    Reflect.Click(form, "DeleteFileButtonClick");
                    Assert.False(File.Exists(team));
                }
            }
        }
    }
}
