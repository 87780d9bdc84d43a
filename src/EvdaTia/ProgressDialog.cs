/*
 * Builds the whole window in code: a fixed 280×100 tool window centred on screen, with the message
 * as both title and label above an endlessly moving progress bar.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvdaTia
{
    // A small modal window shown while a worker runs; the worker's completion closes it.
    public class ProgressDialog : Window
    {
        public ProgressDialog(string message)
        {
            Title = message;
            Width = 280;
            Height = 100;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = false;
            // With Topmost on and ShowInTaskbar off, the dialog stays above the program's windows
            // without adding a taskbar entry. Whether it blocks input depends on the caller using
            // ShowDialog.
            Topmost = true;

            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new Label { Content = message });
            // IsIndeterminate animates the bar without any value, so nothing has to report
            // progress.
            panel.Children.Add(new ProgressBar { IsIndeterminate = true, Height = 14 });
            Content = panel;
        }
    }
}
