// Stand-in for ReSharper inside Visual Studio: it loads the plug-in's components through the platform
// stand-in, keeps the global settings between runs, opens the solution given on the command line and
// offers the plug-in's commands and options pages.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using JetBrains.Application;
using JetBrains.ComponentModel;
using JetBrains.ProjectModel;

namespace SettingsManager.Host
{
  internal static class Program
  {
    /// <summary>Usage: Host.exe [--settings GlobalSettings.xml] [Solution.sln]</summary>
    [STAThread]
    private static void Main(string[] args)
    {
      var settingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "SettingsManagerHost", "GlobalSettings.xml");
      string solutionPath = null;
      for (var index = 0; index < args.Length; index++)
      {
        if (args[index] == "--settings" && index + 1 < args.Length)
          settingsPath = args[++index];
        else
          solutionPath = args[index];
      }

      Application.EnableVisualStyles();
      Assembly plugin = typeof(ResharperSettingsManager).Assembly;
      using (var shell = Shell.Start(plugin))
      {
        ReadGlobalSettings(shell, settingsPath);
        if (solutionPath != null)
          SolutionManager.Instance.OpenSolution(Path.GetFullPath(solutionPath));

        Application.Run(new MainForm(plugin));

        SolutionManager.Instance.CloseSolution();
        WriteGlobalSettings(shell, settingsPath);
      }
    }

    /// <summary>Hands each settings component its element of the file, an empty one when the file has none.</summary>
    private static void ReadGlobalSettings(Shell shell, string path)
    {
      var document = new XmlDocument();
      if (File.Exists(path))
        document.Load(path);
      else
        document.AppendChild(document.CreateElement("GlobalSettings"));
      foreach (var component in shell.GetInitializedComponentsInStableOrder().OfType<IXmlExternalizableShellComponent>())
        component.ReadFromXml(document.DocumentElement[component.TagName] ?? document.CreateElement(component.TagName));
    }

    private static void WriteGlobalSettings(Shell shell, string path)
    {
      var document = new XmlDocument();
      var root = document.AppendChild(document.CreateElement("GlobalSettings"));
      foreach (var component in shell.GetInitializedComponentsInStableOrder().OfType<IXmlExternalizableShellComponent>())
        component.WriteToXml((XmlElement)root.AppendChild(document.CreateElement(component.TagName)));
      Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
      document.Save(path);
    }
  }
}
