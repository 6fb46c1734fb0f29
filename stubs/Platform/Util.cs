// Stand-in for ReSharper's utility API (JetBrains.Util): XML externalization, XML helpers and message boxes.
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace JetBrains.Util
{
  public interface IXmlExternalizable
  {
    void ReadFromXml(XmlElement element);

    void WriteToXml(XmlElement element);
  }

  public enum XmlExternalizationScope
  {
    GLOBAL,
    SOLUTION
  }

  /// <summary>Marks a property that XmlExternalizationUtil reads and writes, with its default value.</summary>
  [AttributeUsage(AttributeTargets.Property)]
  public sealed class XmlExternalizableAttribute : Attribute
  {
    public XmlExternalizableAttribute(object defaultValue)
    {
      DefaultValue = defaultValue;
    }

    public object DefaultValue { get; private set; }

    public string SettingName { get; set; }
  }

  public static class XmlExternalizationUtil
  {
    /// <summary>Sets each [XmlExternalizable] property from its element, or to its default when the element is missing.</summary>
    public static void ReadFromXml(XmlElement element, object target)
    {
      foreach (var property in GetProperties(target))
      {
        var attribute = property.GetCustomAttribute<XmlExternalizableAttribute>();
        var child = element[attribute.SettingName ?? property.Name];
        var value = child != null
          ? TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(child.InnerText)
          : attribute.DefaultValue == null || property.PropertyType.IsInstanceOfType(attribute.DefaultValue)
            ? attribute.DefaultValue
            : Convert.ChangeType(attribute.DefaultValue, property.PropertyType, CultureInfo.InvariantCulture);
        property.SetValue(target, value, null);
      }
    }

    public static void WriteToXml(XmlElement element, object source)
    {
      foreach (var property in GetProperties(source))
      {
        var attribute = property.GetCustomAttribute<XmlExternalizableAttribute>();
        var value = Convert.ToString(property.GetValue(source, null), CultureInfo.InvariantCulture);
        XmlUtil.CreateLeafElementWithValue(element, attribute.SettingName ?? property.Name, value);
      }
    }

    private static PropertyInfo[] GetProperties(object target)
    {
      return target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
        .Where(p => p.IsDefined(typeof(XmlExternalizableAttribute), true)).ToArray();
    }
  }

  public static class XmlUtil
  {
    public static XmlElement CreateElement(XmlNode parent, string name)
    {
      var document = parent as XmlDocument ?? parent.OwnerDocument;
      var element = document.CreateElement(name);
      parent.AppendChild(element);
      return element;
    }

    public static XmlElement CreateLeafElementWithValue(XmlNode parent, string name, string value)
    {
      var element = CreateElement(parent, name);
      element.InnerText = value ?? string.Empty;
      return element;
    }

    public static XmlElement SelectSingleElement(this XmlNode node, string xpath)
    {
      return node.SelectSingleNode(xpath) as XmlElement;
    }
  }

  public static class EnumExtensions
  {
    public static bool HasAny<T>(this T value, T flags) where T : struct, IConvertible
    {
      return (Convert.ToUInt64(value) & Convert.ToUInt64(flags)) != 0;
    }
  }

  /// <summary>A value holder, as ReSharper's settings expose them.</summary>
  public sealed class Property<T>
  {
    public Property(T value)
    {
      Value = value;
    }

    public T Value { get; set; }
  }

  /// <summary>Real message boxes; a test answers them through TestAnswer instead of a person.</summary>
  public static class MessageBox
  {
    /// <summary>Set by tests only: receives each box's text and caption and gives the Yes/No answer.</summary>
    public static Func<string, string, bool> TestAnswer { get; set; }

    public static void ShowError(string text, string caption)
    {
      ShowError(text, caption, IntPtr.Zero);
    }

    public static void ShowError(string text, string caption, IntPtr owner)
    {
      Show(text, caption, owner, MessageBoxButtons.OK, MessageBoxIcon.Error);
    }

    public static void ShowInfo(string text, string caption, IntPtr owner)
    {
      Show(text, caption, owner, MessageBoxButtons.OK, MessageBoxIcon.Information);
    }

    public static bool ShowYesNo(string text, string caption, IntPtr owner)
    {
      return Show(text, caption, owner, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
    }

    private static DialogResult Show(string text, string caption, IntPtr owner, MessageBoxButtons buttons, MessageBoxIcon icon)
    {
      var answer = TestAnswer;
      if (answer != null)
        return answer(text, caption) ? DialogResult.Yes : DialogResult.No;
      return System.Windows.Forms.MessageBox.Show(Control.FromHandle(owner), text, caption, buttons, icon);
    }
  }
}

namespace JetBrains.Application
{
  /// <summary>Runs an action under the platform's read lock.</summary>
  public static class ReadLockCookie
  {
    private static readonly ReaderWriterLockSlim Lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

    public static void Execute(Action action)
    {
      Lock.EnterReadLock();
      try
      {
        action();
      }
      finally
      {
        Lock.ExitReadLock();
      }
    }
  }
}
