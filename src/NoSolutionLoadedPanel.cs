using System.ComponentModel;
using System.Windows.Forms;
using JetBrains.UI.Options;

namespace SettingsManager
{
  /// <summary>
  /// Fills the options page in place of its content while no solution is open.
  /// </summary>
  public sealed class NoSolutionLoadedPanel : UserControl
  {
    /// <summary>
    /// Releases unmanaged and - optionally - managed resources
    /// </summary>
    /// <param name="disposing"><c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }

      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      components = new Container();
      AutoScaleMode = AutoScaleMode.Font;
    }

    #endregion

    private IContainer components;

    public NoSolutionLoadedPanel()
    {
      InitializeComponent();
      // Added after InitializeComponent so the banner sits on the already configured panel.
      Controls.Add(JetBrains.UI.Options.Helpers.Controls.CreateNoSolutionCueBanner());
    }
  }
}
