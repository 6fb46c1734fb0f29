// Stand-in for ReSharper's actions, data context, options pages and common dialogs.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using JetBrains.ActionManagement;
using JetBrains.ProjectModel;

namespace JetBrains.ActionManagement
{
  public delegate void DelegateExecute();

  public delegate bool DelegateUpdate();

  /// <summary>A typed key of a data context.</summary>
  public sealed class DataConstant<T>
  {
    public DataConstant(string name)
    {
      Name = name;
    }

    public string Name { get; private set; }
  }

  public interface IDataContext
  {
    T GetData<T>(DataConstant<T> constant) where T : class;
  }

  /// <summary>A data context that holds the values it is given.</summary>
  public sealed class DataContext : IDataContext
  {
    private readonly Dictionary<object, object> _data = new Dictionary<object, object>();

    public DataContext Add<T>(DataConstant<T> constant, T value) where T : class
    {
      _data[constant] = value;
      return this;
    }

    public T GetData<T>(DataConstant<T> constant) where T : class
    {
      object value;
      return _data.TryGetValue(constant, out value) ? (T)value : null;
    }
  }

  /// <summary>What a menu shows for an action.</summary>
  public sealed class ActionPresentation
  {
    public string Text { get; set; }
  }

  public interface IActionHandler
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);

    void Execute(IDataContext context, DelegateExecute nextExecute);
  }

  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ActionHandlerAttribute : Attribute
  {
    public ActionHandlerAttribute(string actionId)
    {
      ActionId = actionId;
    }

    public string ActionId { get; private set; }
  }
}

namespace JetBrains.IDE
{
  public static class DataConstants
  {
    public static readonly DataConstant<ISolution> SOLUTION = new DataConstant<ISolution>("SOLUTION");
  }
}

namespace JetBrains.UI.Options
{
  public interface IOptionsPage
  {
    Control Control { get; }

    string Id { get; }

    bool OnOk();

    bool ValidatePage();
  }

  public interface IOptionsDialog
  {
    IDataContext DataContext { get; }
  }

  /// <summary>Names an options page, its image (a manifest resource of the page's assembly) and its parent node.</summary>
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class OptionsPageAttribute : Attribute
  {
    public OptionsPageAttribute(string id, string name, string imageName)
    {
      Id = id;
      Name = name;
      ImageName = imageName;
    }

    public string Id { get; private set; }

    public string Name { get; private set; }

    public string ImageName { get; private set; }

    public string ParentId { get; set; }
  }
}

namespace JetBrains.UI.Options.Helpers
{
  public static class Controls
  {
    /// <summary>The banner that an options page shows while no solution is open.</summary>
    public static Control CreateNoSolutionCueBanner()
    {
      return new Label { Text = "No solution is open.", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };
    }
  }
}

namespace JetBrains.UI.CommonDialogs
{
  /// <summary>Asks for one value; the caller's validation returns null for a good value, else the error to show.</summary>
  public sealed class PromptWinForm : Form
  {
    private readonly TextBox _textBox;
    private readonly Label _errorLabel;
    private readonly Func<string, string> _validate;

    public PromptWinForm(string title, string label, string initialValue, Func<string, string> validate)
    {
      _validate = validate;
      Text = title;
      ClientSize = new Size(320, 110);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      StartPosition = FormStartPosition.CenterParent;
      Controls.Add(new Label { Text = label, Location = new Point(8, 10), AutoSize = true });
      _textBox = new TextBox { Text = initialValue, Location = new Point(8, 30), Width = 300 };
      _errorLabel = new Label { Location = new Point(8, 56), Width = 300, ForeColor = Color.Red };
      var okButton = new Button { Text = "OK", Location = new Point(152, 78) };
      var cancelButton = new Button { Text = "Cancel", Location = new Point(233, 78), DialogResult = DialogResult.Cancel };
      okButton.Click += (sender, e) => Accept();
      Controls.AddRange(new Control[] { _textBox, _errorLabel, okButton, cancelButton });
      AcceptButton = okButton;
      CancelButton = cancelButton;
    }

    public string Value
    {
      get { return _textBox.Text; }
    }

    private void Accept()
    {
      var error = _validate == null ? null : _validate(Value);
      _errorLabel.Text = error ?? string.Empty;
      if (error == null)
        DialogResult = DialogResult.OK;
    }
  }
}
