/*
 * Builds the default settings file location from the solution file: the same directory and base
 * name, with the settings extension. For example, C:\Src\Foo.sln gives C:\Src\Foo plus "." plus
 * that extension.
 */
using System.Globalization;
using System.IO;
using JetBrains.ProjectModel;
using SettingsManager.Properties;

namespace SettingsManager
{
    internal static class SolutionExtensions
    {
        public static string GetSettingsFileName(this ISolution solution)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}.{1}",
                                 solution.SolutionFilePath.NameWithoutExtension, Resources.SettingsFileExtension);
        }

        public static string GetSettingsFilePath(this ISolution solution)
        {
            return Path.Combine(solution.SolutionFilePath.Directory.FullPath, solution.GetSettingsFileName());
        }
    }
}
