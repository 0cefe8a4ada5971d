// Test-only double of WPF's System.Windows.MessageBox (WPF does not run on Linux):
// it shows nothing and records each message it is asked to show.
using System.Collections.Generic;

namespace System.Windows
{
    public enum MessageBoxButton { OK }

    public enum MessageBoxImage { Hand, Error, Warning }

    public enum MessageBoxResult { OK }

    public static class MessageBox
    {
        public static readonly List<string> Shown = new List<string>();

        public static MessageBoxResult Show(string text, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage image = MessageBoxImage.Hand)
        {
            Shown.Add(caption + ": " + text);
            return MessageBoxResult.OK;
        }
    }
}
