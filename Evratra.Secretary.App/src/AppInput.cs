using System.Windows;
using System.Windows.Controls;

namespace Evratra.Secretary.App
{
    /// <summary>
    /// A small modal box asking for one line of text, such as a group or file name.
    /// </summary>
    public static class AppInput
    {
        /// <summary>
        /// Opens centred on the main window, which is disabled (and so dimmed) meanwhile.
        /// Returns the text entered, or null on cancel.
        /// </summary>
        public static string ShowInputBox(string prompt, string defaultText)
        {
            return Show(prompt, defaultText, null, false);
        }

        /// <summary>
        /// Opens with its top left corner at screenPos (screen pixels). With keepMainWindowLook
        /// the main window is left enabled, so a highlight it shows for the question (e.g. the
        /// frame over the tabs to be saved) stays undimmed. Returns null on cancel.
        /// </summary>
        public static string ShowInputBox(string prompt, string defaultText, Point screenPos, bool keepMainWindowLook)
        {
            return Show(prompt, defaultText, screenPos, keepMainWindowLook);
        }

        private static string Show(string prompt, string defaultText, Point? screenPos, bool keepMainWindowLook)
        {
            Window owner = Application.Current.MainWindow;

            TextBox input = new TextBox { Text = defaultText ?? "", Margin = new Thickness(0, 6, 0, 6) };
            Button ok = new Button { Content = "OK", Width = 75, IsDefault = true, Margin = new Thickness(0, 0, 6, 0) };
            Button cancel = new Button { Content = "Cancel", Width = 75, IsCancel = true };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(ok);
            buttons.Children.Add(cancel);
            StackPanel panel = new StackPanel { Margin = new Thickness(10) };
            panel.Children.Add(new TextBlock { Text = prompt });
            panel.Children.Add(input);
            panel.Children.Add(buttons);

            Window box = new Window
            {
                Content = panel,
                Width = 350,
                SizeToContent = SizeToContent.Height,
                WindowStyle = WindowStyle.ToolWindow,
                ResizeMode = ResizeMode.NoResize,
                ShowInTaskbar = false,
                Title = "Secretary"
            };
            if (owner != null && owner.IsLoaded)
            {
                box.Owner = owner;
            }
            if (screenPos.HasValue)
            {
                Point p = screenPos.Value;
                PresentationSource source = owner == null ? null : PresentationSource.FromVisual(owner);
                if (source != null && source.CompositionTarget != null)
                {
                    p = source.CompositionTarget.TransformFromDevice.Transform(p);
                }
                box.WindowStartupLocation = WindowStartupLocation.Manual;
                box.Left = p.X;
                box.Top = p.Y;
            }
            else
            {
                box.WindowStartupLocation = box.Owner != null ? WindowStartupLocation.CenterOwner : WindowStartupLocation.CenterScreen;
            }
            ok.Click += delegate { box.DialogResult = true; };
            box.Loaded += delegate { input.SelectAll(); input.Focus(); };

            bool disable = box.Owner != null && !keepMainWindowLook && owner.IsEnabled;
            if (disable)
            {
                owner.IsEnabled = false;
            }
            try
            {
                return box.ShowDialog() == true ? input.Text : null;
            }
            finally
            {
                if (disable)
                {
                    owner.IsEnabled = true;
                }
            }
        }
    }
}
