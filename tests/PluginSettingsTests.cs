/*
 * Reads the manager's settings from an empty element bearing its own tag name and checks that
 * every setting falls back to its default: an empty folder path, no default file, automatic
 * updates off and an update interval of 5.
 */
using System.Xml;
using Xunit;

namespace SettingsManager.Tests
{
    /// <summary>The plug-in settings as the host keeps them between runs.</summary>
    public class PluginSettingsTests
    {
        [Fact]
        public void PluginSettingsReadWithNothingStoredTakeTheirDefaults()
        {
            using (var env = new TestEnvironment())
            {
                env.Manager.ReadFromXml(new XmlDocument().CreateElement(env.Manager.TagName));

                Assert.Equal(string.Empty, env.Manager.SettingsFolderPath);
                Assert.True(string.IsNullOrEmpty(env.Manager.DefaultSettingsFile), "DefaultSettingsFile: " + env.Manager.DefaultSettingsFile);
                Assert.False(env.Manager.UpdateSettingsAutomatically);
                Assert.Equal(5, env.Manager.SettingsAutoUpdateInterval);
            }
        }
    }
}
