using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using JetBrains.ActionManagement;
using JetBrains.Application;
using JetBrains.IDE;
using JetBrains.ProjectModel;
using JetBrains.ReSharper.Daemon;
using JetBrains.ReSharper.Daemon.Impl;
using JetBrains.ReSharper.Feature.Services.CodeCleanup;
using JetBrains.UI.Options;
using SettingsManager.ComponentSettingsManagers;
using Xunit;
using MessageBox = JetBrains.Util.MessageBox;

// The tests share Shell.Instance and MessageBox.TestAnswer.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SettingsManager.Tests
{
    /// <summary>
    /// The host stand-in started with the plug-in over a temporary folder; message boxes are
    /// answered with Answer and recorded as "caption: text".
    /// </summary>
    internal sealed class TestEnvironment : IDisposable
    {
        private readonly List<string> _messages = new List<string>();
        private Shell _shell;

        public TestEnvironment()
        {
            Root = Path.Combine(Path.GetTempPath(), "rsm-tests-" + Guid.NewGuid().ToString("N"));
            PersonalFolder = Folder("personal");
            Answer = true;
            MessageBox.TestAnswer = (text, caption) =>
            {
                lock (_messages)
                    _messages.Add(caption + ": " + text);
                return Answer;
            };
            _shell = Shell.Start(typeof(ResharperSettingsManager).Assembly);
        }

        public string Root { get; private set; }

        /// <summary>Not yet the settings folder: tests write its files first, then set it.</summary>
        public string PersonalFolder { get; private set; }

        public bool Answer { get; set; }

        /// <summary>The messages shown so far; watcher threads may add more.</summary>
        public List<string> Messages
        {
            get
            {
                lock (_messages)
                    return _messages.ToList();
            }
        }

        public ResharperSettingsManager Manager
        {
            get { return ResharperSettingsManager.Instance; }
        }

        public HighlightingSettingsManagerImpl Highlighting
        {
            get { return Shell.Instance.GetComponent<HighlightingSettingsManagerImpl>(); }
        }

        public IEnumerable<string> Profiles
        {
            get { return Shell.Instance.GetComponent<CodeCleanup>().Profiles.Select(p => p.Name).ToList(); }
        }

        public ISolution Solution
        {
            get { return SolutionManager.Instance.CurrentSolution; }
        }

        public SolutionSettingsManager SolutionSettings
        {
            get { return SolutionSettingsManager.GetInstance(Solution); }
        }

        public string SolutionFile
        {
            get { return PathOf("team/sln/Foo.settings.xml"); }
        }

        public string PathOf(string relativePath)
        {
            return Path.Combine(Root, relativePath.Replace('/', Path.DirectorySeparatorChar));
        }

        public string Folder(string relativePath)
        {
            return Directory.CreateDirectory(PathOf(relativePath)).FullName;
        }

        public string Write(string relativePath, string content)
        {
            var path = PathOf(relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Rewrites a file in one step: the solution's watchers reload on the first change event of a
        /// plain write, may read it half written, and miss the rest (a known product weakness).
        /// </summary>
        public static void Replace(string path, string content)
        {
            File.WriteAllText(path + ".tmp", content);
            File.Replace(path + ".tmp", path, null);
        }

        /// <summary>The attribute value or inner text that the XPath selects in the file, or null.</summary>
        public static string Read(string path, string xpath)
        {
            return ReadAll(path, xpath).FirstOrDefault();
        }

        public static List<string> ReadAll(string path, string xpath)
        {
            var document = new XmlDocument();
            document.Load(path);
            return document.SelectNodes(xpath).Cast<XmlNode>().Select(n => n.Value ?? n.InnerText).ToList();
        }

        public static XmlElement Element(string xml)
        {
            var document = new XmlDocument();
            document.LoadXml(xml);
            return document.DocumentElement;
        }

        /// <summary>Opens team/sln/Foo.sln, creating the fake solution file.</summary>
        public ISolution OpenSolution()
        {
            return SolutionManager.Instance.OpenSolution(Write("team/sln/Foo.sln", "Microsoft Visual Studio Solution File"));
        }

        /// <summary>The Manage Settings dialog over the open solution, if any, and its tree of files.</summary>
        public ManageSettingsForm ManageSettings(out TreeView tree)
        {
            var form = new ManageSettingsForm(new DataContext().Add(DataConstants.SOLUTION, Solution)) { SettingsManager = Manager };
            tree = Reflect.Get<TreeView>(Reflect.Get<SettingsFilesTree>(form, "_settingsFilesTree"), "_treeView");
            return form;
        }

        public Severity Severity(string id)
        {
            return Highlighting.Settings.GetSeverity(id);
        }

        /// <summary>Forgets the highlighting settings, as another run of ReSharper would start.</summary>
        public void ResetHighlighting()
        {
            Highlighting.Settings = new HighlightingSettings(Highlighting);
        }

        public IComponentSettingsManager ManagerOf(string tagName)
        {
            return Manager.ComponentSettingsManagers.Single(m => m.ComponentTagName == tagName);
        }

        public void RestartShell()
        {
            _shell = Shell.Start(typeof(ResharperSettingsManager).Assembly);
        }

        /// <summary>While it lives, presses the default button of each file dialog or message box shown modally.</summary>
        public static IDisposable AcceptDialogs()
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                var dialog = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.AcceptButton != null);
                // Pressed after the tick returns, as the box that it may open runs its own loop.
                if (dialog != null)
                    dialog.BeginInvoke(new Action(dialog.AcceptButton.PerformClick));
            };
            timer.Start();
            return timer;
        }

        public static bool WaitUntil(Func<bool> condition)
        {
            for (var waited = 0; !condition(); waited += 100)
            {
                if (waited > 10000)
                    return false;
                Thread.Sleep(100);
            }
            return true;
        }

        public void Dispose()
        {
            // Lets watcher events already raised finish while the shell is still there.
            Thread.Sleep(200);
            _shell.Dispose();
            MessageBox.TestAnswer = null;
            foreach (var file in Directory.GetFiles(Root, "*", SearchOption.AllDirectories))
                File.SetAttributes(file, FileAttributes.Normal);
            Directory.Delete(Root, true);
        }
    }

    /// <summary>Settings file content in the plug-in's format.</summary>
    internal static class Xml
    {
        public static string File(string sharing, params string[] groups)
        {
            return "<SettingsFile>" + sharing + "<ResharperSettings>" + string.Concat(groups) + "</ResharperSettings></SettingsFile>";
        }

        public static string Sharing(string attributes = "", string content = "")
        {
            return "<SharingSettings Version=\"1.0\" " + attributes + ">" + content + "</SharingSettings>";
        }

        /// <summary>A sharing node that excludes every group but the given ones.</summary>
        public static string Only(params string[] storedTagNames)
        {
            var excluded = ResharperSettingsManager.Instance.ComponentSettingsManagers.Select(m => m.ComponentTagName).Except(storedTagNames);
            return Sharing("", "<ExcludedSettingsGroups>" + string.Concat(excluded.Select(t => "<SettingsGroup Name=\"" + t + "\"/>")) + "</ExcludedSettingsGroups>");
        }

        public static string Severity(string id, string severity)
        {
            return "<HighlightingSettings><SeverityTable><" + id + ">" + severity + "</" + id + "></SeverityTable></HighlightingSettings>";
        }

        public static string Profile(string name)
        {
            return "<CodeCleanup><Profile name=\"" + name + "\"/></CodeCleanup>";
        }

        public static string Todo(string pattern)
        {
            return "<TodoManager><Pattern>" + pattern + "</Pattern></TodoManager>";
        }

        public static string Naming(params string[] abbreviations)
        {
            return "<Naming2>" + string.Concat(abbreviations.Select(a => "<Abbreviation>" + a + "</Abbreviation>")) + "</Naming2>";
        }
    }

    /// <summary>Reaches the private controls and handlers of forms that are built but never shown.</summary>
    internal static class Reflect
    {
        private const BindingFlags Flags = BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance;

        public static T Get<T>(object target, string field)
        {
            return (T)target.GetType().GetField(field, Flags).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, Flags).SetValue(target, value);
        }

        /// <summary>Calls an event handler (sender, EventArgs.Empty), rethrowing what it throws.</summary>
        public static void Click(object target, string handler)
        {
            try
            {
                target.GetType().GetMethod(handler, Flags).Invoke(target, new[] { target, EventArgs.Empty });
            }
            catch (TargetInvocationException exception)
            {
                ExceptionDispatchInfo.Capture(exception.InnerException).Throw();
            }
        }
    }

    internal sealed class OptionsDialog : IOptionsDialog
    {
        public OptionsDialog(ISolution solution)
        {
            DataContext = new DataContext().Add(DataConstants.SOLUTION, solution);
        }

        public IDataContext DataContext { get; private set; }
    }
}
