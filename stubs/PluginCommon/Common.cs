// Stand-in for the host maker's shared plugin libraries: the small helpers that the plugin calls
// (theme, message box, text validation, relay command, window activation).
using System;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Input;
using PluginCommon.DataTypes;

namespace PluginCommon
{
    public static class ThemeHelper
    {
        /// <summary>
        /// The host's theme; the plain host has only the light one.
        /// </summary>
        public static bool IsLightTheme => true;
    }

    public static class PluginMessageBoxWrapper
    {
        /// <summary>
        /// A WPF message box where WPF runs; elsewhere the title and message go to standard error.
        /// </summary>
        public static void ShowModal(IntPtr ownerHwnd, string title, string heading, string message, MessageBoxImageType image,
            string button1Text, string button2Text = null, string button3Text = null, string hyperlink = null)
        {
            var text = hyperlink == null ? message : message + Environment.NewLine + hyperlink;
            if (OperatingSystem.IsWindows())
                ShowWpf(title, text, image);
            else
                Console.Error.WriteLine(title + ": " + text);
        }

        // Kept apart so that the WPF assembly is loaded only where WPF runs.
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowWpf(string title, string text, MessageBoxImageType image) =>
            MessageBox.Show(text, title, MessageBoxButton.OK, image == MessageBoxImageType.Error ? MessageBoxImage.Error : MessageBoxImage.Information);
    }
}

namespace PluginCommon.DataTypes
{
    public enum MessageBoxImageType
    {
        Information,
        Error
    }
}

namespace PluginCommon.ValidationRules
{
    /// <summary>
    /// A view model that asks its view whether the text boxes hold valid text.
    /// </summary>
    public interface ITextValidationOperation
    {
        event EventHandler<TextValidationEventArgs> RequestUpdateTextValidation;
    }

    public class TextValidationEventArgs : EventArgs
    {
        public bool IsValid { get; set; }
    }
}

namespace WPFCommonViewModel.Command
{
    public class RelayCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public RelayCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        /// <summary>
        /// WPF asks again whenever the user acts.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add => CommandManager.RequerySuggested += value;
            remove => CommandManager.RequerySuggested -= value;
        }

        public bool CanExecute(object parameter) => _canExecute?.Invoke() ?? true;

        public void Execute(object parameter) => _execute();
    }
}

namespace OutputUtils
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Brings the window to the front of the others and activates it.
        /// </summary>
        public static void ForegroundAndActivate(this Window window)
        {
            if (window.WindowState == WindowState.Minimized)
                window.WindowState = WindowState.Normal;
            window.Topmost = true;
            window.Topmost = false;
            window.Activate();
        }
    }
}
