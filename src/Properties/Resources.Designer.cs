namespace SettingsManager.Properties
{
  using System.Drawing;
  using System.Globalization;
  using System.Resources;

  /// <summary>
  /// Strongly typed access to Resources.resx: the settings file format's names and the toolbar images.
  /// </summary>
  internal static class Resources
  {
    private static ResourceManager _resourceManager;

    internal static ResourceManager ResourceManager
    {
      get { return _resourceManager ?? (_resourceManager = new ResourceManager("SettingsManager.Properties.Resources", typeof(Resources).Assembly)); }
    }

    internal static CultureInfo Culture { get; set; }

    internal static string SettingsFileExtension
    {
      get { return ResourceManager.GetString("SettingsFileExtension", Culture); }
    }

    internal static string SettingsFileExtensionFilter
    {
      get { return ResourceManager.GetString("SettingsFileExtensionFilter", Culture); }
    }

    internal static string SettingsFileExtensionDialogFilter
    {
      get { return ResourceManager.GetString("SettingsFileExtensionDialogFilter", Culture); }
    }

    internal static string GlobalSettingsFileName
    {
      get { return ResourceManager.GetString("GlobalSettingsFileName", Culture); }
    }

    internal static string SettingsFileRootNodeName
    {
      get { return ResourceManager.GetString("SettingsFileRootNodeName", Culture); }
    }

    internal static string SettingsFileResharperSettingsNodeName
    {
      get { return ResourceManager.GetString("SettingsFileResharperSettingsNodeName", Culture); }
    }

    internal static string SettingsFileSharingSettingsNodeName
    {
      get { return ResourceManager.GetString("SettingsFileSharingSettingsNodeName", Culture); }
    }

    internal static string SettingsFileRootNodeVersionAttributeName
    {
      get { return ResourceManager.GetString("SettingsFileRootNodeVersionAttributeName", Culture); }
    }

    internal static string SettingsFileVersion
    {
      get { return ResourceManager.GetString("SettingsFileVersion", Culture); }
    }

    internal static string AutoUpdateCommonSettingsAttributeName
    {
      get { return ResourceManager.GetString("AutoUpdateCommonSettingsAttributeName", Culture); }
    }

    internal static string ClearReadOnlyFlagOnUpdatesAttributeName
    {
      get { return ResourceManager.GetString("ClearReadOnlyFlagOnUpdatesAttributeName", Culture); }
    }

    internal static string ExternalSettingsFilePathAttributeName
    {
      get { return ResourceManager.GetString("ExternalSettingsFilePathAttributeName", Culture); }
    }

    internal static string SettingsFileExcludedSettingsGroupsElementName
    {
      get { return ResourceManager.GetString("SettingsFileExcludedSettingsGroupsElementName", Culture); }
    }

    internal static string SettingsFileExcludedSettingsGroupElementName
    {
      get { return ResourceManager.GetString("SettingsFileExcludedSettingsGroupElementName", Culture); }
    }

    internal static string SettingsFileExcludedSettingsGroupNameAttribute
    {
      get { return ResourceManager.GetString("SettingsFileExcludedSettingsGroupNameAttribute", Culture); }
    }

    internal static string SettingsFileSettingsGroupsOptionsElementName
    {
      get { return ResourceManager.GetString("SettingsFileSettingsGroupsOptionsElementName", Culture); }
    }

    internal static string SettingsFileHeaderComment
    {
      get { return ResourceManager.GetString("SettingsFileHeaderComment", Culture); }
    }

    internal static Bitmap AddFileIcon
    {
      get { return (Bitmap)ResourceManager.GetObject("AddFileIcon", Culture); }
    }

    internal static Bitmap DeleteFileIcon
    {
      get { return (Bitmap)ResourceManager.GetObject("DeleteFileIcon", Culture); }
    }

    internal static Bitmap SaveFileIcon
    {
      get { return (Bitmap)ResourceManager.GetObject("SaveFileIcon", Culture); }
    }

    internal static Bitmap LoadFileIcon
    {
      get { return (Bitmap)ResourceManager.GetObject("LoadFileIcon", Culture); }
    }

    internal static Bitmap ConfigureSettingsFile
    {
      get { return (Bitmap)ResourceManager.GetObject("ConfigureSettingsFile", Culture); }
    }
  }
}
