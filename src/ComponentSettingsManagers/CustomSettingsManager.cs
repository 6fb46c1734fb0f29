using System;
using System.Xml;
using JetBrains.Annotations;

namespace SettingsManager.ComponentSettingsManagers
{
  /// <summary>
  /// A settings group that is tied to no R# component: it reads and writes its own element of the
  /// R# settings node.
  /// </summary>
  internal abstract class CustomSettingsManager : IComponentSettingsManager
  {
    protected CustomSettingsManager([NotNull] string componentTagName, [NotNull] string name)
    {
      ComponentTagName = componentTagName;
      Name = name;
    }

    public string ComponentTagName { get; private set; }

    public string Name { get; private set; }

    public virtual SettingsManagerOptionsForm GetOptionsForm()
    {
      return null;
    }

    public virtual object LoadOptions(XmlElement optionsElement)
    {
      throw new NotSupportedException();
    }

    public virtual void SaveOptions(XmlElement optionsElement, object options)
    {
      throw new NotSupportedException();
    }

    public abstract void LoadSettings([NotNull] XmlElement element, [CanBeNull] object options);

    public abstract void SaveSettings([NotNull] XmlElement element, [CanBeNull] object options);

    public override string ToString()
    {
      return Name;
    }
  }
}
