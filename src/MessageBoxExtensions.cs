/*
 * Builds one error dialog text from a message followed by each exception in the inner-exception
 * chain, with its message and stack trace, and shows it through the JetBrains.Util message box.
 */
namespace SettingsManager
{
  using System;
  using System.Text;
  using JetBrains.Util;

  internal static class MessageBoxExtensions
  {
    public static void ShowError(Exception exception, string caption, string message)
    {
      var errorMessageBuilder = new StringBuilder();
      errorMessageBuilder.AppendLine(message);

      // Walks from the outer exception inward; with a null exception only the message is shown.
      while (exception != null)
      {
        errorMessageBuilder.AppendLine();
        errorMessageBuilder.AppendLine(exception.Message);
        errorMessageBuilder.AppendLine();
        errorMessageBuilder.AppendLine("Stack trace:");
        errorMessageBuilder.AppendLine(exception.StackTrace);

        exception = exception.InnerException;
      }

      MessageBox.ShowError(errorMessageBuilder.ToString(), caption);
    }
  }
}
