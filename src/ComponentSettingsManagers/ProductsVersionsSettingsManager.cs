using System.Reflection;
using System.Xml;
using JetBrains.Application;
using JetBrains.Util;

namespace SettingsManager.ComponentSettingsManagers
{
  /// <summary>
  /// Records in the file the name and version of the products it was written with, the R# platform
  /// and this plug-in, for whoever reads a shared file. Loading has nothing to apply to R#.
  /// </summary>
  internal sealed class ProductsVersionsSettingsManager : CustomSettingsManager
  {
    public ProductsVersionsSettingsManager()
      : base("ProductsVersions", "Products Versions")
    {
    }

    public override void LoadSettings(XmlElement element, object options)
    {
    }

    public override void SaveSettings(XmlElement element, object options)
    {
      foreach (var assembly in new[] { typeof(Shell).Assembly, typeof(ProductsVersionsSettingsManager).Assembly })
      {
        AssemblyName name = assembly.GetName();
        XmlElement product = XmlUtil.CreateElement(element, "Product");
        product.SetAttribute("Name", name.Name);
        product.SetAttribute("Version", name.Version.ToString());
      }
    }
  }
}
