/*
 * Runs each job the plug-in offers from where a user would start it, in a fresh TestEnvironment
 * per test. The jobs are keeping the plug-in's own options across a shell restart, the settings
 * and sharing options pages, and the manage-settings tree. They also cover the settings-file
 * options form, the load commands' enabled state, per-solution loading and reloading, loading and
 * saving every group, and writing a settings file. Private controls and click handlers are reached
 * through Reflect, so forms are driven without user input. Results are checked in the written
 * files, read back by XPath, and in component state; watcher-driven changes are awaited with
 * WaitUntil or a fixed sleep.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.LiveTemplates;
using JetBrains.ReSharper.Psi.CodeAnnotations;
using JetBrains.ReSharper.Psi.Impl.CodeStyle;
using JetBrains.ReSharper.TodoExplorer;
using SettingsManager.ComponentSettingsManagers;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>One test for each job the plug-in offers, run from its start in the host stand-in.</summary>
    public class JobTests
    {
        [Fact]
        public void PluginSettingsAreKeptBetweenRunsAndTheFileListFollowsTheFolder()
        {
            using (var env = new TestEnvironment())
            {
                var team = env.Write("personal/Team.settings.xml", Xml.File(Xml.Sharing()));
                env.Manager.SettingsFolderPath = env.PersonalFolder;
                env.Manager.DefaultSettingsFile = team;
                env.Manager.UpdateSettingsAutomatically = true;
                env.Manager.SettingsAutoUpdateInterval = 7;
                // The manager's options go into a detached element named by its TagName, standing
                // for what the shell stores between runs.
                var stored = new XmlDocument().CreateElement(env.Manager.TagName);
                env.Manager.WriteToXml(stored);

                env.RestartShell();
                // manager is fetched after RestartShell, so the values checked below can reach it
                // only through ReadFromXml of the stored element.
                var manager = env.Manager;
                manager.ReadFromXml(stored);

                Assert.Equal(env.PersonalFolder, manager.SettingsFolderPath);
                Assert.Equal(team, manager.DefaultSettingsFile);
                Assert.True(manager.UpdateSettingsAutomatically);
                Assert.Equal(7, manager.SettingsAutoUpdateInterval);
                // The file list is built from the folder, which holds only Team.settings.xml.
                Assert.Equal(new[] { team }, manager.SettingsFiles.Select(f => f.Path.FullPath));
                File.Delete(team);
                // Deleting the file must drop it from SettingsFiles with no call on the manager;
                // WaitUntil polls because the folder watcher reacts later.
                Assert.True(TestEnvironment.WaitUntil(() => !manager.SettingsFiles.Any()));
            }
        }

        [Fact]
        public void SettingsPageOkAppliesFolderDefaultFileAndSharingModeAndUpdateSavesTheSelectedFile()
        {
            using (var env = new TestEnvironment())
            {
                var team = env.Write("personal/Team.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "HINT")));
                // Starting from an empty folder makes the later change of the folder text box
                // something OnOk must apply, as checked at the end.
                env.Manager.SettingsFolderPath = env.Folder("empty");
                var solution = env.OpenSolution();
                using (var page = new SettingsPage(new OptionsDialog(solution)))
                {
                    // The page never disposes its own copy of the plug-in settings, whose folder watcher would outlive the shell.
                    using (var copy = Reflect.Get<ResharperSettingsManager>(page, "_settingsManager"))
                    {
                        Reflect.Get<TextBox>(page, "_settingsFolderTextBox").Text = env.PersonalFolder; // what Browse does
                        // The page is not shown, so the list-changed event cannot be marshalled: refresh as the UI thread would.
                        var list = Reflect.Get<SettingsFilesList>(page, "_settingsListBox");
                        var comboBox = Reflect.Get<SettingsFileComboBox>(page, "_defaultSettingFileComboBox");
                        list.SettingsManager = copy;
                        comboBox.SettingsManager = copy;
                        // Single asserts that the folder yields exactly one file, and the chained
                        // assignment selects it in both the list and the default-file combo box.
                        list.SelectedItem = comboBox.SelectedFile = copy.SettingsFiles.Single();
                        env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.ERROR);
                        // Update writes the current in-memory settings into the file selected in
                        // the list, so the ERROR set just above must reach Team.settings.xml.
                        Reflect.Click(page, "UpdateButtonClick");
                        Assert.Equal("ERROR", TestEnvironment.Read(team, "//SeverityTable/UnusedVariable"));
                        // Add onto the existing file, agreeing to overwrite it.
                        env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.SUGGESTION);
                        // The save dialog is not shown; setting its FileName gives Add the path
                        // the dialog would have returned.
                        Reflect.Get<SaveFileDialog>(page, "_saveSettingsFileDialog").FileName = team;
                        using (TestEnvironment.AcceptDialogs())
                            Reflect.Click(page, "AddButtonClick");
                        // Listed once when the folder's watcher events, which arrive together, have been handled.
                        Thread.Sleep(1000);
                        Assert.Equal(new[] { team }, copy.SettingsFiles.Select(f => f.Path.FullPath));
                        // Choosing shared per solution makes OnOk apply that sharing mode to the
                        // open solution.
                        Reflect.Get<RadioButton>(page, "_sharedPerSolutionRadioButton").Checked = true;

                        Assert.True(page.OnOk());
                    }
                }

                // The team file keeps SUGGESTION from Add; OnOk does not write the older ERROR
                // back.
                Assert.Equal("SUGGESTION", TestEnvironment.Read(team, "//SeverityTable/UnusedVariable"));
                Assert.Equal(env.PersonalFolder, env.Manager.SettingsFolderPath);
                Assert.Equal(team, env.Manager.DefaultSettingsFile);
                Assert.Equal(SettingsSharingMode.SharedPerSolution, env.SolutionSettings.SettingsSharingMode);
                // The solution's own settings file also holds SUGGESTION, the in-memory value when
                // OK was pressed, so applying shared per solution writes the current settings
                // there.
                Assert.Equal("SUGGESTION", TestEnvironment.Read(env.SolutionFile, "//SeverityTable/UnusedVariable"));
            }
        }

        [Fact]
        public void SharingOptionsPageShowsAndSavesSharingAutoUpdateAndExternalFile()
        {
            using (var env = new TestEnvironment())
            {
                // The external file has no sharing node, only a severity table. Foo.settings.xml
                // names it as shared/team.xml, which resolves against team/sln, its own folder, to
                // the file written here.
                env.Write("team/sln/shared/team.xml", Xml.File(null, Xml.Severity("UnusedVariable", "ERROR")));
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Sharing("AutoUpdateCommonSettings=\"False\" ExternalSettingsFilePath=\"shared/team.xml\"")));
                var solution = env.OpenSolution();
                // ERROR on opening can only come from the external file, since Foo.settings.xml
                // holds nothing but its sharing node.
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));

                using (var page = new SettingsSharingOptionsPage(new OptionsDialog(solution)))
                {
                    Assert.True(Reflect.Get<CheckBox>(page, "_enableSharingCheckBox").Checked);
                    Assert.True(Reflect.Get<CheckBox>(page, "_storedInAFileCheckBox").Checked);
                    // Path.Combine gives the platform's separator, which FileSystemPath puts in
                    // place of both kinds of slash, so the page shows shared/team.xml in that
                    // form.
                    Assert.Equal(Path.Combine("shared", "team.xml"), Reflect.Get<TextBox>(page, "_settingsFilePathTextBox").Text);
                    var autoUpdate = Reflect.Get<CheckBox>(page, "_autoupdateSettingsCheckBox");
                    Assert.False(autoUpdate.Checked);
                    autoUpdate.Checked = true;

                    Assert.True(page.OnOk());
                }

                // Only the auto-update flag was changed; the external path is written back still
                // relative, and the sharing mode ends up SharedPerSolution.
                Assert.Equal("True", TestEnvironment.Read(env.SolutionFile, "//SharingSettings/@AutoUpdateCommonSettings"));
                Assert.Equal(Path.Combine("shared", "team.xml"), TestEnvironment.Read(env.SolutionFile, "//SharingSettings/@ExternalSettingsFilePath"));
                Assert.Equal(SettingsSharingMode.SharedPerSolution, env.SolutionSettings.SettingsSharingMode);
            }
        }

        [Fact]
        public void ManageSettingsTreeListsSharedAndPersonalFilesAndLoadAppliesTheSelectedOne()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("personal/Team.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "ERROR")));
                env.Write("team/Global.settings.xml", Xml.File(Xml.Sharing(), Xml.Profile("Team")));
                // The solution's own file carries only the CodeCleanup group, so its highlighting
                // settings come from team/Global.settings.xml one folder up.
                env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Only("CodeCleanup"), Xml.Profile("Own")));
                env.Manager.SettingsFolderPath = env.PersonalFolder;
                env.OpenSolution();

                using (var form = env.ManageSettings(out var tree))
                {
                    // Root nodes run Current solution settings, team, Team (checked below), so
                    // index 2 selects the personal Team.settings.xml.
                    tree.SelectedNode = tree.Nodes[2];
                    Reflect.Click(form, "LoadFileButtonClick");

                    Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                    // Loading a personal file over shared settings asks first and then reports;
                    // each message is compared by the part before its first colon.
                    Assert.Equal(new[] { "Override Shared Settings?", "Settings Loaded" }, env.Messages.Select(m => m.Split(':')[0]));
                    // The first child of the solution node names the solution's settings file.
                    Assert.Equal("Path: " + env.SolutionFile, tree.Nodes[0].Nodes[0].Text);
                    var stored = tree.Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == "Stored settings").Nodes.Cast<TreeNode>().Select(n => n.Text);
                    Assert.Contains("Code Cleanup Settings (Overrides 'team' settings)", stored);
                    Assert.Contains("Highlighting Settings (Inherits 'team' settings)", stored);
                    Assert.Equal(new[] { "Current solution settings", "team", "Team" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                }
            }
        }

        [Fact]
        public void SettingsFileOptionsOkStoresFlagsExternalFileGroupsAndGroupOptions()
        {
            using (var env = new TestEnvironment())
            {
                var path = env.PathOf("files/New.settings.xml");
                // The ext folder exists before OK, when the external file New.xml is written into
                // it.
                env.Folder("files/ext");
                var file = SettingsFile.Create(path);
                using (var form = new SettingsFileOptionsForm(file))
                {
                    Reflect.Get<CheckBox>(form, "_autoupdateSettingsCheckBox").Checked = false;
                    Reflect.Get<CheckBox>(form, "_clearReadOnlyFlag").Checked = true;
                    Reflect.Get<CheckBox>(form, "_storedInAFileCheckBox").Checked = true;
                    // What Create does once its file dialog returns.
                    Reflect.Get<TextBox>(form, "_settingsFilePathTextBox").Text = Path.Combine("ext", "New.xml");
                    Reflect.Set(form, "_isNewExternalFileCreated", true);
                    var groups = Reflect.Get<SettingsGroupsCheckedListBox>(form, "_settingsGroupsListBox");
                    // Unchecking CodeCleanup keeps that group out of the file's managers and out
                    // of the external file.
                    groups.SetItemChecked(groups.Items.IndexOf(env.ManagerOf("CodeCleanup")), false);
                    // What Configure does once the group's options dialog returns OK.
                    using (var optionsForm = env.ManagerOf("HighlightingSettings").GetOptionsForm())
                    {
                        Reflect.Get<CheckBox>(optionsForm, "_forceEnableCodeAnalysisCheckBox").Checked = false;
                        Reflect.Get<CheckBox>(optionsForm, "_forceEnableSolutionWideAnalysisCheckBox").Checked = true;
                        Reflect.Click(optionsForm, "OnOkButtonClick");
                        // The options form's result goes into the form's per-group options under
                        // the group's name, which OK then stores with the file.
                        Reflect.Get<Dictionary<string, object>>(form, "_settingsManagersOptions")["HighlightingSettings"] = optionsForm.Options;
                    }

                    Reflect.Click(form, "OnOkButtonClick");
                    Assert.Equal(DialogResult.OK, form.DialogResult);
                }

                // Everything below is read back from disk through a fresh Load, not from the
                // in-memory file.
                var loaded = SettingsFile.Load(path);
                Assert.False(loaded.AutoUpdateCommonSettings);
                Assert.True(loaded.ClearReadOnlyFlagOnUpdates);
                Assert.Equal(Path.Combine("ext", "New.xml"), loaded.ExternalSettingsContainerFilePath.FullPath);
                Assert.DoesNotContain(env.ManagerOf("CodeCleanup"), loaded.SettingsManagers);
                Assert.Contains(env.ManagerOf("HighlightingSettings"), loaded.SettingsManagers);
                var options = (HighlightingSettingsManagerOptions)loaded.SettingsManagersOptions["HighlightingSettings"];
                Assert.False(options.ForceEnableCodeAnalysis);
                Assert.True(options.ForceEnableSolutionWideAnalysis);
                // The relative ext/New.xml resolves against files/, the folder of
                // New.settings.xml, and the external file holds only the groups left checked.
                var external = env.PathOf("files/ext/New.xml");
                Assert.NotNull(TestEnvironment.Read(external, "/SettingsFile/ResharperSettings/HighlightingSettings"));
                Assert.Null(TestEnvironment.Read(external, "/SettingsFile/ResharperSettings/CodeCleanup"));
            }
        }

        [Fact]
        public void LoadSettingsFileCommandsAreEnabledOnlyWhileTheFolderHoldsAFile()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("personal/Team.settings.xml", Xml.File(Xml.Sharing()));
                var commands = new IActionHandler[] { new ShowLoadSettingsFileActionHandler(), new LoadSettingsFileAction() };

                env.Manager.SettingsFolderPath = env.Folder("empty");
                // Both calls pass an empty DataContext and a null nextUpdate, so each handler must
                // decide from the settings folder alone; calling the null delegate would throw.
                Assert.All(commands, c => Assert.False(c.Update(new DataContext(), new ActionPresentation(), null)));
                env.Manager.SettingsFolderPath = env.PersonalFolder;
                Assert.All(commands, c => Assert.True(c.Update(new DataContext(), new ActionPresentation(), null)));
            }
        }

        [Fact]
        public void SolutionTakesEachGroupFromTheNearestFileAndReloadsWhenOneChanges()
        {
            using (var env = new TestEnvironment())
            {
                env.Write("team/Global.settings.xml", Xml.File(Xml.Sharing(), Xml.Severity("UnusedVariable", "HINT"), Xml.Profile("Team")));
                // Foo.settings.xml is the solution's own file and carries only
                // HighlightingSettings, so its severity loads but its Own profile does not.
                var own = env.Write("team/sln/Foo.settings.xml", Xml.File(Xml.Only("HighlightingSettings"), Xml.Severity("UnusedVariable", "ERROR"), Xml.Profile("Own")));
                env.OpenSolution();

                // ERROR from the nearer file wins over HINT from team/Global.settings.xml. The
                // Team profile still comes from the farther file, which alone supplies
                // CodeCleanup.
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                Assert.Contains("Team", env.Profiles);
                Assert.DoesNotContain("Own", env.Profiles);
                TestEnvironment.Replace(own, Xml.File(Xml.Only("HighlightingSettings"), Xml.Severity("UnusedVariable", "SUGGESTION")));
                // Rewriting the solution's file must reload it with no further call; WaitUntil
                // polls until the watcher's reload shows SUGGESTION.
                Assert.True(TestEnvironment.WaitUntil(() => env.Severity("UnusedVariable") == Severity.SUGGESTION));
            }
        }

        [Fact]
        public void EverySettingsGroupIsLoadedIntoItsComponentAndSaved()
        {
            using (var env = new TestEnvironment())
            {
                // One file holds every group, including AgentJohnson and an empty ProductsVersions
                // node.
                var path = env.Write("files/All.settings.xml", Xml.File(Xml.Sharing(),
                    "<HighlightingSettings><ValueAnalysisMode>PESSIMISTIC</ValueAnalysisMode><SeverityTable><UnusedVariable>ERROR</UnusedVariable></SeverityTable></HighlightingSettings>",
                    Xml.Profile("Team"), "<CodeStyleSettings>" + Xml.Naming("AB") + "</CodeStyleSettings>", Xml.Todo("BUG"),
                    "<SharedSolutionTemplateManager><Template/></SharedSolutionTemplateManager>", "<CodeAnnotations><Namespace/></CodeAnnotations>",
                    "<Daemon.SolutionSettings><Skip/></Daemon.SolutionSettings>", "<AgentJohnson><Option/></AgentJohnson>", "<ProductsVersions/>"));
                var solution = env.OpenSolution();
                var codeStyle = Shell.Instance.GetComponent<CodeStyleSettingsManagerImpl>();
                // The code style settings start empty, so the abbreviation found later comes from
                // this load.
                Assert.Empty(codeStyle.CodeStyleSettings.ChildNodes);

                Assert.True(SettingsFile.Load(path).LoadResharperSettings());

                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
                Assert.Equal(ValueAnalysisMode.PESSIMISTIC, env.Highlighting.Settings.ValueAnalysisMode);
                Assert.Contains("Team", env.Profiles);
                Assert.NotNull(codeStyle.CodeStyleSettings.SelectSingleNode("Naming2/Abbreviation[.='AB']"));
                // The abbreviation also reaches the solution's code style component, which the
                // solution opened above provides.
                Assert.NotNull(solution.GetComponent<SolutionCodeStyleSettingsImpl>().Settings.SelectSingleNode("Naming2/Abbreviation"));
                var todo = solution.GetComponent<TodoManager>();
                Assert.Equal(1, todo.SettingsChangedCount);
                Assert.Equal("BUG", todo.Settings.InnerText);
                var templates = solution.GetComponent<SharedSolutionTemplateManager>();
                Assert.True(templates.IsOpen);
                Assert.NotNull(templates.Settings["Template"]);
                Assert.NotNull(Shell.Instance.GetComponent<CodeAnnotationsCache>().Settings["Namespace"]);
                Assert.NotNull(solution.GetComponent<DaemonSolutionSettings>().Settings["Skip"]);
                // After the load the daemon is left running and is invalidated exactly once,
                // though the file changed many groups.
                Assert.False(solution.GetComponent<Daemon>().Suspended);
                Assert.Equal(1, solution.GetComponent<Daemon>().InvalidationCount);
                Assert.Empty(env.Messages);

                var saved = env.PathOf("files/Saved.settings.xml");
                Assert.True(SettingsFile.Create(saved).SaveResharperSettings());
                // Five is the number of highlightings HighlightingSettingsManagerImpl configures,
                // while the file set only UnusedVariable, so saving writes a severity for every
                // configured id.
                Assert.Equal(5, TestEnvironment.ReadAll(saved, "//HighlightingSettings/SeverityTable/*").Count);
                Assert.Equal(new[] { "JetBrains.Platform.Stub", "SettingsManager" }, TestEnvironment.ReadAll(saved, "//ProductsVersions/Product/@Name"));
                // AgentJohnson was present in the loaded file but is not written back on save.
                Assert.Null(TestEnvironment.Read(saved, "//AgentJohnson"));
                Assert.Equal("BUG", TestEnvironment.Read(saved, "//TodoManager/Pattern"));
            }
        }

        [Fact]
        public void SettingsFileWritesSharingAndResharperNodesAndReadsThemBack()
        {
            using (var env = new TestEnvironment())
            {
                var path = env.PathOf("files/Team.settings.xml");
                env.Folder("files");
                var file = SettingsFile.Create(path);
                file.ClearReadOnlyFlagOnUpdates = true;
                env.Highlighting.Settings.SetSeverity("UnusedVariable", Severity.ERROR);
                Assert.True(file.SaveContents());
                Assert.True(file.SaveResharperSettings());

                Assert.Equal("1.0", TestEnvironment.Read(path, "/SettingsFile/SharingSettings/@Version"));
                // AutoUpdateCommonSettings was never set and is written as True;
                // ClearReadOnlyFlagOnUpdates is True because it was set above.
                Assert.Equal("True", TestEnvironment.Read(path, "/SettingsFile/SharingSettings/@AutoUpdateCommonSettings"));
                Assert.Equal("True", TestEnvironment.Read(path, "/SettingsFile/SharingSettings/@ClearReadOnlyFlagOnUpdates"));
                Assert.Equal("ERROR", TestEnvironment.Read(path, "/SettingsFile/ResharperSettings/HighlightingSettings/SeverityTable/UnusedVariable"));
                // Resetting highlighting before the load means the ERROR checked last can only
                // come from the file.
                env.ResetHighlighting();
                var loaded = SettingsFile.Load(path);
                Assert.True(loaded.AutoUpdateCommonSettings);
                Assert.True(loaded.ClearReadOnlyFlagOnUpdates);
                // No external file was named, so the loaded path is null rather than an empty
                // path.
                Assert.Null(loaded.ExternalSettingsContainerFilePath);
                Assert.True(loaded.LoadResharperSettings());
                Assert.Equal(Severity.ERROR, env.Severity("UnusedVariable"));
            }
        }
    }
}
